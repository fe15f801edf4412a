// Stands in for Forge Networking (a small working replacement): HostInfo, one game as the server list shows it.
namespace BeardedManStudios.Network
{
	public class HostInfo
	{
		public string ipAddress = string.Empty;
		public ushort port;
		public string name = string.Empty;
		public string comment = string.Empty;
		/// <summary>Players besides the host, and how many the host lets in.</summary>
		public int connectedPlayers;
		public int maxPlayers;
		/// <summary>Listed by the lobby server.</summary>
		public bool DiscoveredGame;
		/// <summary>Found by Networking.LanDiscovery.</summary>
		public bool LANGame;
	}
}
