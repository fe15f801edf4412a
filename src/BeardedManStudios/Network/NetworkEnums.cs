/*
 * Who may invoke a networked call and which peers receive it, including buffered, proximity,
 * message-group and server-plus-owner targets.
 */
namespace BeardedManStudios.Network
{
    public enum NetworkCallers
    {
        Everyone,
        Owner,
        Others
    }

    public enum NetworkReceivers
    {
        All,
        AllBuffered,
        Others,
        OthersBuffered,
        Server,
        AllProximity,
        OthersProximity,
        Owner,
        MessageGroup,
        ServerAndOwner
    }
}
