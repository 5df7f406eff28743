using torneTec.HostCoreServer;
namespace torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin
{
	[MigrationProvider("TypeACANMMPlugin", PluginStrings.Versions.DropBusSignal012.InternalVersionNumber, PluginStrings.Versions.TruckAndTrailer015.InternalVersionNumber)]
	public class TruckAndTrailerCANMMMigrationProvider : MigrationProviderBase<ICoreSerializeNode>
	{
		public TruckAndTrailerCANMMMigrationProvider(Migrator<ICoreSerializeNode> migrator)
			: base(migrator)
		{
		}

		/// <summary>
		/// Besides MigrateHelper.Finish with these fixed version strings, this provider makes no
		/// other change to the item.
		/// </summary>
		public override ICoreSerializeNode MigrateItem(ICoreSerializeNode item)
		{
			return MigrateHelper.Finish(item, "1.1.0.2", "1.1.1", "TypeACANMMPlugin");
		}
	}
}
