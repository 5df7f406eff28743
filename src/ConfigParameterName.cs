using System;

namespace torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin
{
  /// <summary>
  /// The name of the configuration
  /// </summary>
  internal struct ConfigParameterName
  {
    /// <summary>
    /// ChannelType
    /// </summary>
    public const String ChannelType = "ChannelType";
    /// <summary>
    /// ChannelName
    /// </summary>
    public const String ChannelName = "ChannelName";
    /// <summary>
    /// TransceiverType
    /// </summary>
    public const String TransceiverType = "TransceiverType";
    /// <summary>
    /// BaudRate
    /// </summary>
    public const String BaudRate = "BaudRate";
    /// <summary>
    /// Termination
    /// </summary>
    public const String Termination = "Termination";

    /// <summary>
    /// Feedthrough Mode
    /// </summary>
    public const String FeedThroughMode = "FeedThroughMode";
    /// <summary>
    /// Current selection of configured piggyback configuration for the CAN channel
    /// </summary>
    public const String PiggybackConfiguration = "PiggyBackConfiguration";
    /// <summary>
    /// GChanAddress prefix
    /// </summary>
    public const String GChanAddressPrefix = "GChanAddressPrefix";
    /// <summary>
    /// POST
    /// </summary>
    public const String GChanAddressPostfix = "GchanAddressPostfix";
    /// <summary>
    /// Type
    /// </summary>
    public const String GChanAddressType = "GChanAddressType";
    /// <summary>
    /// Mid
    /// </summary>
    public const String GChanAddressInfix = "GChanAddressMiddle";
  }
}
