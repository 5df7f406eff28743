namespace torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin
{
   #region DebugOut

   /// <summary>
   /// This class is to ease debugging issues
   /// </summary>
   /// <remarks>
   /// This class implements the debug and trace functionality for this file.
   /// If this file moves, the namespace/class has to be adopted.
   /// </remarks>
   class DebugOut
   {

      /// <summary>
      /// The message is a composite format string. A placeholder index beyond args throws
      /// FormatException.
      /// </summary>
      internal static void WriteLine(string message, params object[] args)
      {
         message = string.Format(message, args);
      }
   }

   #endregion

}
