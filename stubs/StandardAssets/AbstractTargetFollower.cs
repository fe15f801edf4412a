// Stand-in for Unity Standard Assets' AbstractTargetFollower (camera rigs): holds the target and calls the rig's
// FollowTarget once a frame, after Update.
using UnityEngine;

public abstract class AbstractTargetFollower : MonoBehaviour
{
	[SerializeField] protected Transform target;

	protected abstract void FollowTarget(float deltaTime);

	public virtual void SetTarget(Transform newTransform)
	{
		target = newTransform;
	}

	protected virtual void LateUpdate()
	{
		if (target != null && target.gameObject.activeInHierarchy) FollowTarget(Time.deltaTime);
	}
}
