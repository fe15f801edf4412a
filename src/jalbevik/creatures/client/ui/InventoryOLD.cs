/*
 * Declares a component with no members.
 */
using UnityEngine;

namespace jalbevik.creatures.client.ui
{
	public class InventoryOLD : MonoBehaviour
	{ }
}
