/*
 * Defines a combinable set of option flags and two plain enumerations of amplitude and timing-edge
 * identifiers.
 */
using System;

namespace AFE_JalbeniaFrontEnd
{
[Flags] public enum DaqOptions
	{
		None = 0,
		ResetFifo = 1<<0,
		RamCheckOnly = 1<<1,
		TimeoutErrorChecks = 1<<2,
		ResetCounters = 1<<3,
		ResetSigStartReadout = 1<<4,
		/// <summary>
		/// 0x1F is 31, the sum of the five single-bit flags above, so any new flag must also be
		/// added here.
		/// </summary>
		All = 0x1F
	}

public enum AmplitudeId
{
	ComputeHG =0x00,
	ComputeLG = 0x01,
	CompareHG = 0x02,
	CompareLG = 0x03,
	BaselineHG =0x04,
	BaselineLG = 0x05,
	CompareTempHV = 0x06,
	Error = 0x7
}

public enum TimingEdgeType
{
	RisingEdge = 0x00,
	FallingEdge = 0x01,
	TimeDiff = 0x02
}
}
