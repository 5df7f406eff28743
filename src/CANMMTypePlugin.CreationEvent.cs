using System;
using torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin;
using torneTec.Common.MessageHandler;
using torneTec.Common.MessageHandler.MessageWrapper;
using torneTec.HostCoreServer.IOFunctionLibrary.HilSystem;
using torneTec.HostCoreServer.HwResourceManagement;
using torneTec.HostCoreServer.SystemConfiguration;
using torneTec.HostCoreServer.PluginIOFunctionLibrary;
using torneTec.HostCoreServer;
using torneTec.HostCoreServer.ApplicationFrame;
using torneTec.HostCoreServer.SignalChainGenerator;
using IOFunctionLibrary.Plugin.TypeA.Annotations;
using IIOChangeListener = torneTec.HostCoreServer.SystemConfiguration.IIOChangeListener;
using ILink = torneTec.HostCoreServer.SystemConfiguration.ILink;

namespace torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin
{
  /// <summary>
  /// Represents a global lib entry (to store the corresponding block in there)
  /// </summary>
  public partial class CANMMTypePlugin : TypeAPluginBase
  {
    #region IPluginIOFunction Members

    /// <summary>
    /// Called by the application framework when the plug-in needs to construct
    /// his belonging block configuration.
    /// </summary>
    /// <param name="request">
    /// The wrapped interface request argument giving access to needed parameters for
    /// block creation; active type is <see cref="CreateBlockAtCreationEventRequest"/>.
    /// </param>
    /// <param name="parentFunctionBlock">
    /// The wrapped IPluginFunctionBlock interface argument hosting needed parameters.
    /// </param>
    /// <returns>
    /// The configuration block's support interface context. If the configuration is a complex
    /// block with tool driven configurability, the application framework supports a creation
    /// at this time. The returned object is than injected into the returned configuration
    /// object. The method may return <c> null </c>.
    /// </returns>
    /// <exception cref="System.InvalidOperationException">
    /// throws if method is called with false structure.
    /// </exception>
    protected override object DoCreateBlockStructureAtCreationEvent([NotNull] CreateBlockAtCreationEventRequest request, [NotNull] IPluginFunctionBlock parentFunctionBlock)
    {
      /* Create CAN Multi Message extension object */
      CANMMBlockExtension Extension = new CANMMBlockExtension(parentFunctionBlock);

      /* Create CANMM main block */
      System.Diagnostics.Debug.Assert(null != parentFunctionBlock.Parent);
      // Debug.Assert is compiled out of release builds, so there a null Parent reaches CreateBlock
      // unchecked.
      Extension.CANMMBlock.CreateBlock(parentFunctionBlock.Parent);

      /* Set main block information */
      ICoreMessage DescriptionText = MessageHelper.GetMessage(MessageId.DESCRIPTION, new object[] { });
      MainBlockInformation extension_description = new MainBlockInformation(DescriptionText.Message);

      Guid extension_guid;
      MessageHelper.GetMessage(MessageId.TYPEID, new object[] { });
      try
      {
        // The GUID is a fixed literal, so every block created here is given the same main-block
        // id.
        extension_guid = new Guid("E49EB0B5-E99C-4dfd-9C33-C92FC569472E");
      }
      catch (ArgumentOutOfRangeException)
      {
        throw new ArgumentOutOfRangeException("Main block information", MessageHelper.GetMessage(MessageId.MAINBLOCKID, new object[] { }).Message);
      }
      // This runs only after the main block exists under the parent. The description is the
      // DESCRIPTION message text read above.
      parentFunctionBlock.SetMainBlockInformation(extension_guid, extension_description);

      /* Return the created block */
      return Extension.CANMMBlock;
    }

    #endregion
  }
}
