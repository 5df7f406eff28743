using System;

using torneTec.HostCoreServer;


namespace torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin
{
	/// <summary>
	/// Builds signal ports, functions, function signals and function events from serialize nodes.
	/// With useProxy they go to the proxy, otherwise straight into the block.
	/// </summary>
	static class BlockBuilder
	{
		/// <summary>
		/// Adds a port to the specified parentBlockElement using an ICoreSerializeNode.
		/// </summary>
		/// <param name="parent">The plugin function block to which the port shall be added.</param>
		/// <param name="portNode">The Serialize Node which contains the port settings.</param>
		/// <param name="useProxy">Set true if the port should be added to the proxy.
		/// Set this to false only if the port gets added to the working RootNode/>.
		/// </param>
		internal static void AddSignalPort(IPluginFunctionBlock parent, ICoreSerializeNode portNode, bool useProxy)
		{
			if (portNode == null)
				throw new ArgumentNullException("portNode");

			string portName = SerializeAccess.ReadStringFromNode(portNode, "Name", false);
         // Every signal port created here gets the data tap usage "Device".
         string dataTapUsage = "Device";
         SignalFlowDirection flowDir = ExtractDirectionFromNode(portNode);
         // Outer ports keep the direction as written. Only inner ports (function signals) are
         // inverted by ConvertDir.
         SignalFlowDirection direction = ConvertDir(flowDir, false);
			string role = SerializeAccess.ReadStringFromSelectionNode(portNode, "Role", true);
			string wiringLabel = SerializeAccess.ReadStringFromNode(portNode, "WiringLabel", true);
			int sortIndex = SerializeAccess.ReadIntFromNode(portNode, "SortingIndex", true);
			string logicalSignal = SerializeAccess.ReadStringFromNode(portNode, "LogicalSignal", true);

			// determine port type
			SignalPortType portType;
			// A missing or empty Role yields an Undefined port type.
			if (string.IsNullOrEmpty(role))
			{
				portType = SignalPortType.Undefined;
			}
			else
			{
				portType = EnumOperator.CreateEnumValue<SignalPortType>(role);
			}

		   IPluginSignalPort port;
			if (useProxy)
			{
				// In proxy mode a block without a ProxyManager gets no port and no error.
				if (parent.ProxyManager == null)
					return;
            port = parent.AddToProxyNewSignalPort(portName, dataTapUsage, direction, sortIndex, portType);
			}
			else
			{
            port = parent.AddNewSignalPort(portName, dataTapUsage, direction, sortIndex, portType);
			}

			if (wiringLabel != null)
				port.Potential = new Potential(logicalSignal, wiringLabel);

			// other settings
			string channelType = SerializeAccess.ReadStringFromSelectionNode(portNode, "ChannelType", true);
			// Without a ChannelType the port gets no FIU configuration and no e-fuse settings.
			if (string.IsNullOrEmpty(channelType))
			{
				return;
			}
			// The CAN channel type name is parsed as the Bus name, so CAN ports become
			// FIUChannelType.Bus and reach the e-fuse branch below.
			FIUChannelType fiuChannelType = EnumOperator.CreateEnumValue<FIUChannelType>((channelType == ChannelTypeNames.CAN ? ChannelTypeNames.Bus : channelType));
			// Only Data ports receive an FIU configuration.
			if (portType == SignalPortType.Data)
			{
            if (useProxy)
            {
               port.AddToProxyFIUConfiguration(parent.ProxyManager, fiuChannelType);
            }
            else
            {
               port.AddFIUConfiguration(fiuChannelType);
            }

				// potential e-fuse parameter set, only for ECAN
				if (fiuChannelType == FIUChannelType.Bus)
				{
				   if (useProxy)
				   {
				      // If CreateWorking does not return an IWorkingNode, both Enabled flags stay
				      // unchanged.
				      IWorkingNode workingNode = parent.ProxyManager.CreateWorking() as IWorkingNode;
				      if (workingNode != null)
				      {
				         // Paths have the form OuterPorts\<port>\ConfigParameters\..., so a
				         // backslash in the port name would add a level to the path. The e-fuse
				         // current is disabled and dropping the bus signal is enabled.
				         workingNode.GetValue(DataModelStrings.OuterPorts + "\\" + portName + "\\" +
				                              DataModelStrings.ConfigParameters + "\\" + DataModelStrings.PluginSection + "\\" +
				                              DataModelStrings.EFuseMaxRMSCurrent).Enabled = false;
                     workingNode.GetValue(DataModelStrings.OuterPorts + "\\" + portName + "\\" +
                                          DataModelStrings.ConfigParameters + "\\FIU\\" +
                                          DataModelStrings.FIU_DropBusSignal).Enabled = true;
				      }
				   }
				   else
				   {
               parent.RootNode.GetValue(DataModelStrings.OuterPorts + "\\" + portName + "\\" +
                                    DataModelStrings.ConfigParameters + "\\" + DataModelStrings.PluginSection + "\\" +
                                    DataModelStrings.EFuseMaxRMSCurrent).Enabled = false;

                     IConsistentNode reset = port.Properties.GetNode(DataModelStrings.ConfigParameters + "\\FIU");
                     IConsistentValue resetvalue = reset.GetValue(DataModelStrings.FIU_DropBusSignal);
                     resetvalue.Enabled = true;
				   }
				}
			}
		}


		/// <summary>
		/// Adds a function to the specified parentBlockElement using an ICoreSerializeNode.
		/// </summary>
		/// <param name="parent">The plugin function block to which the port shall be added.</param>
		/// <param name="functionNode">The Serialize Node of the function.</param>
		/// <param name="useProxy">Set true if the port should be added to the proxy.
		/// Set this to false only if the ports gets added to the working RootNode.
		/// </param>
		internal static void AddFunction(IPluginFunctionBlock parent, ICoreSerializeNode functionNode, bool useProxy)
		{
			if (functionNode == null)
				throw new ArgumentNullException("functionNode");

			string name = SerializeAccess.ReadStringFromNode(functionNode, "Name", false);
			int sortIndex = SerializeAccess.ReadIntFromNode(functionNode, "SortingIndex", false);

			IPluginFunction function;
			if (useProxy)
			{
				if (parent.ProxyManager == null)
					return;

				function = parent.AddToProxyNewFunction(name, sortIndex);
			}
			else
			{
				function = parent.AddNewFunction(name, sortIndex);
			}

			// Other settings
			string allowMultipleTriggersMode = SerializeAccess.ReadStringFromSelectionNode(functionNode, "AllowMultipleTriggers", true);
			// Convert.ToBoolean turns a null string into false. Any text other than "True" or
			// "False" (case and surrounding spaces ignored) throws a FormatException.
			function.AddOrSetConfigParameter("AllowMultipleTriggers", Convert.ToBoolean(allowMultipleTriggersMode));

			// Add functionsignals
			ICoreSerializeNode functionSignals = SerializeAccess.GetChildSerializeNode(functionNode, "FunctionSignals");
			if (functionSignals != null)
			{
				// Function signals are added before function events. Their order within the
				// function comes from each SortingIndex.
				foreach (ICoreSerializeNode portSettings in functionSignals.Nodes)
				{
					AddFunctionSignal(parent, function, portSettings, useProxy);
				}
			}

			// Add functionevents
			ICoreSerializeNode functionEvents = SerializeAccess.GetChildSerializeNode(functionNode, "FunctionEvents");
			if (functionEvents != null)
			{
				foreach (ICoreSerializeNode portSettings in functionEvents.Nodes)
				{
					AddFunctionEvent(parent, function, portSettings, useProxy);
				}
			}

		}


		/// <summary>
		/// Adds a functionsignal to the specified parent using an ICoreSerializeNode.
		/// </summary>
		/// <param name="parentFunctionBlock">Plugin functionblock that is the owner of the port 
		/// (must be parent of functionblock 'parent')</param>
		/// <param name="parent">Function to which the port shall be added.</param>
		/// <param name="portNode">The Serialize Node which contains the port settings.</param>
		/// <param name="useProxy">Set true if the port should be added to the proxy.
		/// Set this to false only if the ports gets added to the working RootNode.
		/// </param>
		private static void AddFunctionSignal(IPluginFunctionBlock parentFunctionBlock, IPluginFunction parent, ICoreSerializeNode portNode, bool useProxy)
		{
			if (portNode == null)
				throw new ArgumentNullException("portNode");

			string name = SerializeAccess.ReadStringFromNode(portNode, "Name", false);
			int sortIndex = SerializeAccess.ReadIntFromNode(portNode, "SortingIndex", false);
			string dataType = SerializeAccess.ReadStringFromSelectionNode(portNode, "DataType", false);
			string comment = "";
			double rangeMax = SerializeAccess.ReadDoubleFromNode(portNode, "RangeMax", false);
			double rangeMin = SerializeAccess.ReadDoubleFromNode(portNode, "RangeMin", false);
         // A new signal's max and min defaults equal RangeMax and RangeMin.
         double maxDefault = rangeMax;
         double minDefault = rangeMin;
			SignalFlowDirection flowDir = ExtractDirectionFromNode(portNode);
			SignalFlowDirection direction = ConvertDir(flowDir, true);

         IPluginFunctionSignal funcSignal;
			if (useProxy)
			{
                if (parentFunctionBlock.MainBlock.ProxyManager == null)
					return;
                    funcSignal = parent.AddToProxyNewFunctionSignal(parentFunctionBlock.ProxyManager, name, direction, dataType, maxDefault, minDefault, rangeMin, rangeMax, comment, sortIndex);
			}
			else
			{
				funcSignal = parent.AddNewFunctionSignal(name, direction, dataType, maxDefault, minDefault, rangeMin, rangeMax, comment, sortIndex);
			}
         int width = SerializeAccess.ReadIntFromNode(portNode, "Width", true);
         // A Width of 1 or less keeps the signal's default width.
         if (width > 1)
         {
            funcSignal.Width = width;
         }

			funcSignal.Unit = SerializeAccess.ReadStringFromNode(portNode, "Unit", true);
			double scale = SerializeAccess.ReadDoubleFromNode(portNode, "Scale", true);
			// A Scale of 0 is stored as 1.
			if (scale == 0.0)
			{
				scale = 1.0;
			}
			funcSignal.Scale = scale;
			funcSignal.Offset = SerializeAccess.ReadDoubleFromNode(portNode, "Offset", true);
		}

		/// <summary>
		/// Adds a functionevent to the specified parent using an ICoreSerializeNode.
		/// </summary>
		/// <param name="parentFunctionBlock">Plugin functionblock that is the owner of the port 
		/// (must be parent of functionblock 'parent')</param>
		/// <param name="parent">Function to which the port shall be added.</param>
		/// <param name="portNode">The Serialize Node which contains the port settings.</param>
		/// <param name="useProxy">Set true if the port should be added to the proxy.
		/// Set this to false only if the ports gets added to the working RootNode.</param>
		private static void AddFunctionEvent(IPluginFunctionBlock parentFunctionBlock, IPluginFunction parent, ICoreSerializeNode portNode, bool useProxy)
		{
			if (portNode == null)
				throw new ArgumentNullException("portNode");

			string name = SerializeAccess.ReadStringFromNode(portNode, "Name", false);
			int sortIndex = SerializeAccess.ReadIntFromNode(portNode, "SortingIndex", false);

         IPluginFunctionEventPort funcEvent;
			if (useProxy)
			{
                if (parent.MainBlock.ProxyManager == null)
					return;
				funcEvent = parent.AddToProxyNewFunctionEvent(parentFunctionBlock.ProxyManager, name, sortIndex);
			}
			else
			{
				funcEvent = parent.AddNewFunctionEvent(name, sortIndex);
			}
			// EventType is optional and is parsed ignoring case. A name that is not an IOEventType
			// member makes Enum.Parse throw.
			funcEvent.IOEventIdentifier = SerializeAccess.ReadStringFromNode(portNode, "EventIdentifier", false);
			string eventType = SerializeAccess.ReadStringFromSelectionNode(portNode, "EventType", true);
			if (!string.IsNullOrEmpty(eventType))
			{
				bool ignoreCase = true;
				funcEvent.EventType = (IOEventType)Enum.Parse(typeof(IOEventType), eventType, ignoreCase);
			}
		}

		#region helper methods

		/// <summary>
		/// Both a missing direction and "bidirectional" (any case) give None. Any other text must
		/// name a SignalFlowDirection member, case ignored, or Enum.Parse throws.
		/// </summary>
		private static SignalFlowDirection ExtractDirectionFromNode(ICoreSerializeNode node)
		{
			string dir = SerializeAccess.ReadStringFromSelectionNode(node, "Direction", true);
			if (string.IsNullOrEmpty(dir))
			{
				return SignalFlowDirection.None;
			}
			if (String.Compare(dir, "bidirectional", true) == 0)
			{
				return SignalFlowDirection.None;
			}
			return (SignalFlowDirection)Enum.Parse(typeof(SignalFlowDirection), dir, true);
		}

		/// <summary>
		/// Converts the direction according the XML port description to
		/// to corresponding SignalFlowDirection value.
		/// </summary>
		private static SignalFlowDirection ConvertDir(SignalFlowDirection viewDir, bool isInnerPort)
		{
			// Inner ports see the flow from inside the block: Out becomes In, In becomes Out, and
			// everything else becomes None.
			if (isInnerPort)
			{
				if (viewDir == SignalFlowDirection.Out)
				{
					return SignalFlowDirection.In;
				}
				if (viewDir == SignalFlowDirection.In)
				{
					return SignalFlowDirection.Out;
				}
				return SignalFlowDirection.None;
			}
			// For outer ports the round trip through the name returns the same value.
			string dir = viewDir.ToString();
			return (SignalFlowDirection)Enum.Parse(typeof(SignalFlowDirection), dir, true);
		}

		#endregion

	}
}
