using torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin.Messages;
using System.Collections.Generic;
using MessageWrapper = torneTec.Common.MessageHandler.MessageWrapper;

namespace torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin
{
  /// <summary>
  /// Represents a piggyback configuration check
  /// </summary>
  public class PiggybackConfigurationCheck : CheckBase
  {
    /// <summary>
    /// The functionblock name
    /// </summary>
    readonly string FunctionBlockName;
    /// <summary>
    /// A list for piggyback
    /// </summary>
    readonly IList<string> PiggybackItemlist;

    /// <summary>
    /// Initializes a new instance of the <see cref="PiggybackConfigurationCheck"/> class.
    /// </summary>
    /// <param name="toBeChecked">The to be checked.</param>
    /// <param name="references">The references.</param>
    /// <param name="functionBlockName">Name of the function block.</param>
    /// <param name="piggybackItemlist">The piggyback itemlist.</param>
    public PiggybackConfigurationCheck(IConsistentElement toBeChecked, string[] references, string functionBlockName, IList<string> piggybackItemlist)
      : base(toBeChecked, references)
    {
      FunctionBlockName = functionBlockName;
      // A null list becomes empty, so every value other than the marker then fails the lookup
      // below and yields Change.
      if (null == piggybackItemlist)
        PiggybackItemlist = new List<string>();
      else
        PiggybackItemlist = piggybackItemlist;
    }

    /// <summary>
    /// Checks the specified element.
    /// </summary>
    /// <param name="element">The element.</param>
    /// <returns>Returns a check message</returns>
    public override CheckResultCode Check(IWorkingElement element)
    {
      if (null != element)
      {
        IWorkingValue value = element as IWorkingValue;
        // Elements that carry no single value are not checked and pass.
        if (null == value)
          return CheckResultCode.OK;

        // Tested before the list lookup, so the marker gives Error even if the list happens to
        // contain it.
        if (value.Value.ToString() == "_%_NoPiggybackConfigFiles_%_")
        {
          // If no piggyback configuration is available for the Plugin Entry raise a notification message
          NO_PIGGYBACK_CONFIGURATIONS noPiggybackConfigurationsMessage =
                              new NO_PIGGYBACK_CONFIGURATIONS(FunctionBlockName);

          MessageWrapper.MessageWrapper noPiggybackConfigurationsMessageWrapper =
            new MessageWrapper.MessageWrapper(noPiggybackConfigurationsMessage.MainModuleNumber, noPiggybackConfigurationsMessage.SubModuleNumber,
            noPiggybackConfigurationsMessage.ModuleName);

          using (MessageWrapper.IContext noPiggybackConfigurationsContext = noPiggybackConfigurationsMessageWrapper.CreateContext(noPiggybackConfigurationsMessage))
          {
            // The message is taken out before the context is disposed at the end of the block.
            LastCheckMessage = noPiggybackConfigurationsContext.ContextMessage;
          }
          return CheckResultCode.Error;
        }

        if (!PiggybackItemlist.Contains(value.Value.ToString()))
        {
          // If the piggyback configuration value in Working is not in the list of available completer configurations for 
          // the matching input port create an error message
          PIGGYBACK_XML_CONFIGURATION_NOT_FOUND pbConfNotFoundMessage =
                                new PIGGYBACK_XML_CONFIGURATION_NOT_FOUND(value.Value.ToString(), FunctionBlockName);

          MessageWrapper.MessageWrapper pbConfNotFoundMessageWrapper =
            new MessageWrapper.MessageWrapper(pbConfNotFoundMessage.MainModuleNumber, pbConfNotFoundMessage.SubModuleNumber, pbConfNotFoundMessage.ModuleName);

          using (MessageWrapper.IContext pbConfNotFoundContext = pbConfNotFoundMessageWrapper.CreateContext(pbConfNotFoundMessage))
          {
            LastCheckMessage = pbConfNotFoundContext.ContextMessage;
          }
          // A configuration missing from the list yields Change rather than Error, unlike the
          // marker case.
          return CheckResultCode.Change;
        }
      }
      // A null element also passes.
      return CheckResultCode.OK;
    }
  }
}
