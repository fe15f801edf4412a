/*
 * Removes its object removeTime seconds after it starts or is re-enabled. Objects carrying a
 * PoolObject go back to App.Pool, and all others are destroyed.
 */
using UnityEngine;
using jalbevik.creatures.util.resourcePool; 

namespace jalbevik.creatures.client{
public class RemoveAfterTime : MonoBehaviour {
	private float actualRemoveTime;
	public float removeTime = 2.0f;

	// Use this for initialization
	void Start () {
		actualRemoveTime = Time.time + removeTime;
	}

	void OnEnable() { 
		// Resetting the deadline here gives every reactivation a full removeTime.
		actualRemoveTime = Time.time + removeTime;
	}

	// Update is called once per frame
	void Update () {
		if (Time.time > actualRemoveTime) {
			if (GetComponent<PoolObject>()!=null) {
				App.Pool.ReturnPrefab(gameObject);
			}else {
				Destroy(gameObject);
			}
		}
	}
}
}
