/*
 * Pairs the name of a generated runtime function call with the access point it belongs to, taken
 * from a fixed set of access points.
 */
namespace torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin
{
    internal struct RunTimeFunctionCall
    {
        public string name;
        public pb_AccessPointId accessPoint;
    }

    /// <summary>
    /// Access points of the generated runtime function calls
    /// </summary>
    internal enum pb_AccessPointId
    {
        /// <summary>
        /// Zero, so a default RunTimeFunctionCall starts with accessPoint None.
        /// </summary>
        None            = 0,
        Creation        = 1,
        Entry           = 2,
        Exit            = 3,
        Init            = 4,
        Stop            = 5,
        OneTimeInit     = 6,
        Read            = 7,
        Write           = 8
    };
}
