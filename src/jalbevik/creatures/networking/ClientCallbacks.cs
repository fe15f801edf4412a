/*
 * Declares a client-side networked behaviour with no members of its own; all its behaviour comes
 * from SimpleNetworkedMonoBehavior.
 */
using jalbevik.creatures.entity;
using jalbevik.creatures.items;
using jalbevik.creatures.networking;
using BeardedManStudios.Network;
using UnityEngine;

namespace jalbevik.creatures.networking
{
	public class ClientCallbacks : SimpleNetworkedMonoBehavior
	{
	}
}
