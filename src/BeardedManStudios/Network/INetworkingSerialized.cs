/*
 * Contract for types that write themselves to a BMSByte and read back from a stream.
 */
namespace BeardedManStudios.Network
{
    public interface INetworkingSerialized
    {
        BMSByte Serialized();
        void Deserialize(NetworkingStream stream);
    }
}
