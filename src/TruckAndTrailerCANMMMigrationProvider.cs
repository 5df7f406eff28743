using torneTec.HostCoreServer;
namespace torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin
{
	[global::torneTec.HostCoreServer.MigrationProviderAttribute("TypeACANMMPlugin", 12, 15)]
	public class TruckAndTrailerCANMMMigrationProvider : global::torneTec.HostCoreServer.MigrationProviderBase<global::torneTec.HostCoreServer.ICoreSerializeNode>
	{
		public TruckAndTrailerCANMMMigrationProvider(global::torneTec.HostCoreServer.Migrator<global::torneTec.HostCoreServer.ICoreSerializeNode> migrator)
			: base(migrator)
		{
		}

		public override global::torneTec.HostCoreServer.ICoreSerializeNode MigrateItem(global::torneTec.HostCoreServer.ICoreSerializeNode item)
		{
			return MigrateHelper.Finish(item, "1.1.0.2", "1.1.1", "TypeACANMMPlugin");
		}
	}
}
