/*
 * Builds concrete channel requirements for CAN-type resources. TransformRequirements deep-copies
 * the abstract requirement tree, gives each atom in the copy a ChannelRole named after that atom,
 * and then fills in the role's pin roles through AddPinRoles.
 */
using System;
using torneTec.HostCoreServer.HwResourceManagement;
using torneTec.HostCoreServer.IOFunctionLibrary.HilSystem;

namespace torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin
{
	class CANMMHWTransformer : BaseTransformer
	{
		public override ConcreteRequirements TransformRequirements(ResourceRequirement abstractRequirements, ChannelType channelType)
		{
			ConcreteRequirements result = new ConcreteRequirements();
			result.InternalTree = abstractRequirements.DeepCopy();
			foreach (AtomicResourceRequirement atomic in result.InternalTree.DeepAtoms)
			{				
				// Create roles & pins for each foreign signal
				ChannelRole role = new ChannelRole(atomic.Name);
				// The role is attached before its pin roles are filled in, so the same role object
				// is changed after it has been registered.
				result.AttachRole(atomic, role);

                string transceiverType = String.Empty;

				// The transceiver type is read from the original requirements, not the copy, and
				// the search does not depend on the current atom, so every atom gets the same
				// value. It is the Unit of the first ChannelType property found, or empty if there
				// is none.
				if (abstractRequirements.Atomics != null)
				{
					foreach (AtomicResourceRequirement atomicRequirement in abstractRequirements.Atomics)
					{
						foreach (RequiredProperty NamedValue in atomicRequirement.RequiredProperties)
						{
							if (NamedValue.Name == PropertyKeys.ChannelType)
							{
                                transceiverType = NamedValue.Unit;
								break;
							}
						}
						if (!string.IsNullOrEmpty(transceiverType))
						{
							// The inner break only leaves the property loop, so this check stops
							// the outer loop too once a value has been found.
							break;
						}
					}
				}

				AddPinRoles(role, atomic.Type, transceiverType);
			}

			return result;
		}

		internal static void AddPinRoles(ChannelRole role, string channelType, string transceiverType)
		{
			if (channelType == ChannelTypeNames.CAN)
			{
				role.PinRoles.Add(PinRoleKeys.PinA, PinRoleValues.PinA);
				role.PinRoles.Add(PinRoleKeys.PinB, PinRoleValues.PinB);
				role.PinRoles.Add(PinRoleKeys.Reference, PinRoleValues.Reference);
			}
			else
			{
				// An empty transceiver type does not end in "_FT" and falls through to the
				// three-pin layout below.
				if (transceiverType.EndsWith("_FT"))
				{
					role.PinRoles.Add(PinRoleKeys.PinA, PinRoleValues.PinA);
					role.PinRoles.Add(PinRoleKeys.PinB, PinRoleValues.PinB);
					role.PinRoles.Add(PinRoleKeys.PinC, PinRoleValues.PinC);
					role.PinRoles.Add(PinRoleKeys.PinD, PinRoleValues.PinD);
				}
				else
				{
					role.PinRoles.Add(PinRoleKeys.PinA, PinRoleValues.PinA);
					role.PinRoles.Add(PinRoleKeys.PinB, PinRoleValues.PinB);
					// In this layout the PinD key carries the Reference pin value.
					role.PinRoles.Add(PinRoleKeys.PinD, PinRoleValues.Reference);
				}
			}
		}

	}
}
