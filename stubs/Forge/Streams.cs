// Stands in for Forge Networking (a small working replacement): the stream types that the game's interfaces
// (IBRPCIntercept, INetworkingSerialized) name. The replacement encodes its messages itself (Wire), so these carry nothing.
namespace BeardedManStudios.Network
{
	public class BMSByte { }

	public class NetworkingStream { }

	public class NetworkingStreamRPC : NetworkingStream { }
}
