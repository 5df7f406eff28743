using torneTec.HostCoreServer;
using System.Collections.Generic;
namespace torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin
{
	[global::torneTec.HostCoreServer.MigrationProviderAttribute("TypeACANMMPlugin", 1, 10)]
	public class LondonCANMMMigrationProvider : global::torneTec.HostCoreServer.MigrationProviderBase<global::torneTec.HostCoreServer.ICoreSerializeNode>
	{
		public LondonCANMMMigrationProvider(global::torneTec.HostCoreServer.Migrator<global::torneTec.HostCoreServer.ICoreSerializeNode> migrator)
			: base(migrator)
		{
		}

		public override global::torneTec.HostCoreServer.ICoreSerializeNode MigrateItem(global::torneTec.HostCoreServer.ICoreSerializeNode item)
		{
			IList<string> useCases = new List<string> { "CAN_ISO11898-2_FEEDTHROUGH_OFF", 
									   "CAN_ISO11898-3_OFF", 
									   "BUS_ISO11898-2_FEEDTHROUGH_OFF", 
									   "BUS_ISO11898-2_FEEDTHROUGH_ON", 
									   "BUS_ISO11898-3_FEEDTHROUGH_OFF" };
			item = MigrateHelper.SetEquivalentCircuitUseCases(item, useCases);
			return MigrateHelper.Finish(item, "1.0", "1.1.0.1", "TypeACANMMPlugin");
		}
	}
}
