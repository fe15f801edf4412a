/*
 * Null test for engine objects and the interfaces they implement. A destroyed object still exists
 * as a C# reference, so it is compared with the engine's own equality, which reports it as null.
 */
using UnityEngine;

namespace jalbevik.creatures.utility
{
	public static class ObjectUtility
	{
		public static bool IsNullOrDestroyed(this object obj)
		{
			if (ReferenceEquals(obj, null))
			{
				return true;
			}
			Object unityObject = obj as Object;
			return !ReferenceEquals(unityObject, null) && unityObject == null;
		}
	}
}
