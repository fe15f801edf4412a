/*
 * Declares a client-side networked behaviour with no members of its own; all its behaviour comes
 * from SimpleNetworkedMonoBehavior.
 */
using jalbevik.creatures.entity;
using jalbevik.creatures.game;
using jalbevik.creatures.game.events;
using jalbevik.creatures.inventory;
using jalbevik.creatures.items;
using jalbevik.creatures.networking;
using BeardedManStudios.Network;
using jalbevik.creatures.structures;
using UnityEngine;
using jalbevik.creatures.world;

namespace jalbevik.creatures.networking
{
	public class ClientCallbacks : SimpleNetworkedMonoBehavior
	{
	}
}
