using torneTec.HostCoreServer;
using System.Collections.Generic;
namespace torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin
{
	[MigrationProvider("TypeACANMMPlugin", PluginStrings.Versions.Initial001.InternalVersionNumber, PluginStrings.Versions.London010.InternalVersionNumber)]
	public class LondonCANMMMigrationProvider : MigrationProviderBase<ICoreSerializeNode>
	{
		public LondonCANMMMigrationProvider(Migrator<ICoreSerializeNode> migrator)
			: base(migrator)
		{
		}

		public override ICoreSerializeNode MigrateItem(ICoreSerializeNode item)
		{
			// The entries cover ISO 11898-2 and ISO 11898-3 variants, with feed-through on or off,
			// and are passed to MigrateHelper as listed.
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
