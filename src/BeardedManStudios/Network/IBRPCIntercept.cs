/*
 * Hook for vetting remote calls, given either a stream call or a reflected method.
 */
namespace BeardedManStudios.Network
{
    using System.Reflection;

    public interface IBRPCIntercept
    {
        bool ValidateRPC(NetworkingStreamRPC method);
        bool ValidateRPC(MethodInfo method);
    }
}
