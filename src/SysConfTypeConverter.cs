/*
 * Maps direction and status enums between the system configuration model and the plugin's own
 * types, in both directions. Each switch pairs members with matching names and sends everything
 * else to a fallback: Output for directions, InHardware for port states, and Physical or
 * Configured for block states. Some pairs are not inverses, so a round trip can change a value.
 */
using System;
using SysConf = torneTec.HostCoreServer.SystemConfiguration;

namespace torneTec.HostCoreServer.PluginIOFunctionLibrary.SmartHilCANMMPlugin
{
	public static class SysConfTypeConverter
	{
		public static SignalFlowDirection Convert(SysConf.SignalDirection dir)
		{
			switch (dir)
			{
				case SysConf.SignalDirection.Input: return SignalFlowDirection.Input;
				case SysConf.SignalDirection.Dynamic: return SignalFlowDirection.Dynamic;
				case SysConf.SignalDirection.Inout: return SignalFlowDirection.Inout;
				case SysConf.SignalDirection.LowPowerInput: return SignalFlowDirection.LowPowerInput;
				// Output and any member without a case of its own become Output.
				default: return SignalFlowDirection.Output;
			}
		}

		public static SysConf.SignalDirection Convert(SignalFlowDirection dir)
		{
			switch (dir)
			{
				case SignalFlowDirection.Input: return SysConf.SignalDirection.Input;
				case SignalFlowDirection.Dynamic: return SysConf.SignalDirection.Dynamic;
				case SignalFlowDirection.Inout: return SysConf.SignalDirection.Inout;
				case SignalFlowDirection.LowPowerInput: return SysConf.SignalDirection.LowPowerInput;
				default: return SysConf.SignalDirection.Output;
			}
		}

		public static PortStatus Convert(SysConf.PortState state)
		{
			switch (state)
			{
				case SysConf.PortState.Normal: return PortStatus.Normal;
				// Any port state other than Normal becomes InHardware.
				default: return PortStatus.InHardware;
			}
		}

		public static SysConf.PortState Convert(PortStatus state)
		{
			switch (state)
			{
				// InSim and Normal both become Normal, so InSim comes back as PortStatus.Normal
				// after a round trip.
				case PortStatus.InSim: return SysConf.PortState.Normal;
				case PortStatus.Normal: return SysConf.PortState.Normal;
				default: return SysConf.PortState.InHardware;
			}
		}

		public static SignalFlowDirection Convert(SysConf.PortDirection dir)
		{
			switch (dir)
			{
				case SysConf.PortDirection.Input: return SignalFlowDirection.Input;
				case SysConf.PortDirection.Inout: return SignalFlowDirection.Inout;
				case SysConf.PortDirection.LowPowerInput: return SignalFlowDirection.LowPowerInput;
				// Port directions not listed here become Output.
				default: return SignalFlowDirection.Output;
			}
		}

		public static BlockStatus Convert(SysConf.BlockState state)
		{
			switch (state)
			{
				case SysConf.BlockState.Virtual: return BlockStatus.Virtual;
				case SysConf.BlockState.Comment: return BlockStatus.Comment;
				// Configured, and any other state, becomes Physical, which the reverse mapping
				// turns back into Configured.
				default: return BlockStatus.Physical;
			}
		}

		public static SysConf.BlockState Convert(BlockStatus state)
		{
			switch (state)
			{
				case BlockStatus.Comment: return SysConf.BlockState.Comment;
				case BlockStatus.Virtual: return SysConf.BlockState.Virtual;
				default: return SysConf.BlockState.Configured;
			}
		}
	}
}
