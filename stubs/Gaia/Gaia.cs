// Stand-in for the Gaia terrain tool's spawner types (Gaia: Spawner, SpawnInfo, SpawnInstance, ResourceProtoDNA),
// which src names only in interface signatures; nothing spawns from them here.
using System;
using UnityEngine;

namespace Gaia
{
	public class Spawner : MonoBehaviour { }

	public class SpawnInfo { }

	public class SpawnInstance { }

	[Serializable]
	public class ResourceProtoDNA { }
}
