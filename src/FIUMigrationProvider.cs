using torneTec.HostCoreServer;
using torneTec.HostCoreServer.IOFunctionLibrary.HilSystem;
namespace torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin
{
	[MigrationProvider("TypeACANMMPlugin", PluginStrings.Versions.London010.InternalVersionNumber, PluginStrings.Versions.DropBusSignal012.InternalVersionNumber)]
	public class FIUMigrationProvider : MigrationProviderBase<ICoreSerializeNode>
	{
		public FIUMigrationProvider(Migrator<ICoreSerializeNode> migrator)
			: base(migrator)
		{
		}

		public override ICoreSerializeNode MigrateItem(ICoreSerializeNode item)
		{
			var signalPortsNode = SerializationHelper.GetNode(item, "SignalPorts");
			// Stays false when the config node, plugin section or element is absent or its value
			// is null.
			bool feedThroughMode = false;

			var configParentNode = SerializationHelper.GetNode(item, DataModelStrings.ConfigParameters);
			if (configParentNode != null)
			{
				var pluginNode = SerializationHelper.GetNode(configParentNode, DataModelStrings.PluginSection);
				if (pluginNode != null)
				{
					var elementFeedThroughMode = SerializationHelper.GetElement(pluginNode, "FeedThroughMode");
					if (elementFeedThroughMode != null && elementFeedThroughMode.Value != null)
					{
						// The unboxing cast expects the element to hold a bool.
						feedThroughMode = (bool)elementFeedThroughMode.Value;
					}
				}
			}

			foreach (ICoreSerializeNode portNode in signalPortsNode.Nodes)
			{
				MigrateSignalPort(portNode, feedThroughMode);
			}

			return MigrateHelper.Finish(item, "1.1.0.1", "1.1.0.2", "TypeACANMMPlugin");
		}

		private static void MigrateSignalPort(ICoreSerializeNode port, bool feedThroughMode)
		{
			var portRO = SerializationHelper.GetNode(port, "PortReadOnlyParameters");
			// Each port is expected to carry read-only parameters with AssignedChannelType; only
			// "Bus" ports receive the FIU change.
			string assignedChannelType = SerializationHelper.GetElementValue(portRO, "AssignedChannelType").ToString();
			if (assignedChannelType == "Bus")
			{
				var portPar = SerializationHelper.GetNode(port, DataModelStrings.ConfigParameters);
				var fiuParNode = SerializationHelper.GetNode(portPar, "FIU");
				if (fiuParNode != null)
				{
					var dropBusSignal = SerializationHelper.GetElement(fiuParNode, DataModelStrings.FIU_DropBusSignal);
					if (dropBusSignal != null)
					{
						// The value and its Enabled attribute are both set, the attribute as the
						// text "True"; only the first Enabled attribute is changed.
						dropBusSignal.Value = true;
						foreach (var attr in dropBusSignal.Attributes)
						{
							if (attr.Name == "Enabled")
							{
								attr.Value = "True";
								break;
							}
						}
					}
				}
			}

			if (!feedThroughMode)
			{
				var physInt = SerializationHelper.GetNode(port, "PhysicalInterface");
				if (physInt != null)
				{
					var potential = SerializationHelper.GetNode(physInt, "Potential");
					if (potential != null)
					{
						var wiringLabel = SerializationHelper.GetElement(potential, "WiringLabel");
						if (wiringLabel != null)
						{
							// Only the label "PinD" is rewritten; every other label is kept as it
							// is.
							switch (wiringLabel.Value.ToString())
							{
								case "PinD":
									wiringLabel.Value = PinRoleValues.Reference;
									break;
							}
						}
					}
				}
			}
		}
	}
}
