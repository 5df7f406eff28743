/*
 * Builds a hardware resource requirement tree from serialized configuration nodes.
 * CreateHwRequirementGroup walks a group node's children. HWResource children become atomic
 * requirements through CreateHwRequirement, Constraint children become mapping constraints, and
 * SubGroup children become nested groups through a recursive call. The returned group holds
 * everything read at that level and below.
 */
using torneTec.HostCoreServer;
using torneTec.HostCoreServer.HwResourceManagement;

namespace torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin {
    internal class HwResourceHelper {

        internal static ResourceRequirement CreateHwRequirementGroup(ICoreSerializeNode groupNode, string id) {
            var group = new ResourceRequirement(id);
            int subgroupCounter = 0;
            // Children are handled in document order; children with any other name are ignored.
            foreach (ICoreSerializeNode node in groupNode.Nodes) {
                if (node.Name == "HWResource") {
                    var requirement = CreateHwRequirement(node);
                    group.AddAtomicResourceRequirement(requirement);
                }
                else if (node.Name == "Constraint") {
                    var constraint = node.Attributes.Item("Selection").Value;
                    // Selections other than these two values add no constraint.
                    if (constraint == "ConsecutiveChannels") {
                        group.AddConstraint(new MappingConstraint(MappingConstraints.ConsecutiveSequence));
                    }
                    else if (constraint == "SameBoard") {
                        group.AddConstraint(new MappingConstraint(MappingConstraints.SameParent));
                    }
                }
                else if (node.Name == "SubGroup") {
                    // The counter is local to each call. Siblings get Subgroup_1, Subgroup_2 and
                    // so on, and numbering restarts at 1 inside each nested group, so ids are
                    // unique only among siblings.
                    ++subgroupCounter;
                    string subGroupId = "Subgroup_" + subgroupCounter;
                    var subRequirement = CreateHwRequirementGroup(node, subGroupId);
                    group.AddSubgroup(subRequirement);
                }
            }
            return group;
        }

        private static AtomicResourceRequirement CreateHwRequirement(ICoreSerializeNode resourceNode) {
            var id = SerializeAccess.ReadStringFromNode(resourceNode, "Name", false);
            var requirement = new AtomicResourceRequirement(id);
            foreach (ICoreSerializeNode node in resourceNode.Nodes) {
                if (node.Name == "RequiredProperty") {
                    // A placeholder is filled by Read, then its name, value and comparison are
                    // copied into the requirement.
                    var nvp = new RequiredProperty("", null);
                    nvp.Read(node);
                    requirement.AddProperty(nvp.Name, nvp.Value, nvp.Comparison);
                }
            }
            return requirement;
        }
    }
}
