using torneTec.HostCoreServer;
using torneTec.HostCoreServer.IOFunctionLibrary.HilSystem;


namespace torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin
{
  /// <summary>
  /// Provide migration for deserialize process of nodes for extension of io function library blocks 
  /// </summary>
  public class CANMMMigrator : Migrator<ICoreSerializeNode>
  {
    #region Migrator<ICoreSerializeNode> Member

    /// <summary>
    /// returns the unique id for plugins of this migrator.
    /// </summary>
    /// <param name="item">The item for get item migrate id.</param>
    /// <returns>unique id for blocks managed by this migrator</returns>
    protected override string GetItemMigrateId(ICoreSerializeNode item)
    {
      // Every node gets the same id, which is also listed in the FuncLibPluginAttribute and in
      // ResourceFileNames of CANMMTypePlugin.
      return "TypeACANMMPlugin";
    }
   
    /// <summary>
    /// returns the version of the current block which is being deserialize 
    /// </summary>
    /// <param name="item">variable to dserialise</param>
    /// <returns>the current version of this block</returns>
    protected override int GetItemVersion(ICoreSerializeNode item)
    {
      /* get version value by  internal version value
       * 1.0 -> 1
       * 1.1.0.1 -> 10
       * 1.1.0.2 -> 12
       * 1.1.1 -> 15
       */

      int version = 0;
      switch (SerializationHelper.GetInternalVersion(item))
      {
        case "1.0":
          version = PluginStrings.Versions.Initial001.InternalVersionNumber;
          break;
        case "1.1.0.1":
          version = PluginStrings.Versions.London010.InternalVersionNumber;
          break;
        case "1.1.0.2":
          version = PluginStrings.Versions.DropBusSignal012.InternalVersionNumber;
          break;
        case "1.1.1":
          version = PluginStrings.Versions.TruckAndTrailer015.InternalVersionNumber;
          break;
        default:
          break;
      }

      return version;
    }

    #endregion

  }
}
