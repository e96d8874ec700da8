using System.Collections.Generic;

namespace UFE_DramedorFrontEnd.USB
{
	/// <summary>
	/// Provides Friendly Name and access to the root Endpoint, if any,
	/// as well as a collection of child nodes. This facility is supplied to group
	/// individual TX/RX (which are device EndPoints) streams together.
	/// </summary>
	public interface UFE_IUsbTreeNode
	{
		string FriendlyName { get; }
		UFE_ICyUsbEndPoint EndPoint { get; }
		/// <summary>
		/// Child nodes, e.g. the interfaces and endpoints under a device.
		/// </summary>
		IReadOnlyCollection<UFE_IUsbTreeNode> Nodes { get; }
	}
}
