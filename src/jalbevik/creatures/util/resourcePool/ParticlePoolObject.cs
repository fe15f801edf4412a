/*
 * Pool object for effects that also carry a RemoveAfterTime component. That component is switched
 * off when the clone is first parked and on every return, and switched on when the clone is handed
 * out. The clone's scale is reset to originalScale on return. Each hook runs the base pool
 * behaviour first, and a clone without the component is simply skipped.
 */
namespace jalbevik.creatures.util.resourcePool
{
    using jalbevik.creatures.client;
    using UnityEngine;

    public class ParticlePoolObject : PoolObject
    {
        /// <summary>
        /// Nothing in these files assigns this, so the scale restored on return is whatever value
        /// the prefab serialised.
        /// </summary>
        public Vector3 originalScale;

        public override void PooledAwake()
        {
            base.PooledAwake();

            RemoveAfterTime removeAfterTime = gameObject.GetComponent<RemoveAfterTime>();
            if (removeAfterTime)
            {
                removeAfterTime.enabled = true;
            }
        }

        public override void PooledDestroy()
        {
            base.PooledDestroy();

            RemoveAfterTime removeAfterTime = gameObject.GetComponent<RemoveAfterTime>();
            if (removeAfterTime)
            {
                removeAfterTime.enabled = false;
            }

            gameObject.transform.localScale = this.originalScale;
        }

        public override void PooledInit(string name, Transform container)
        {
            base.PooledInit(name, container);

            RemoveAfterTime removeAfterTime = gameObject.GetComponent<RemoveAfterTime>();
            if (removeAfterTime)
            {
                removeAfterTime.enabled = false;
            }
        }
    }
}
