/*
 * Holds the per-object state the pool relies on and the hooks it calls at each stage. PooledInit
 * runs once after cloning; it records the pool name and parking container and deactivates the
 * object. PooledAwake activates the object and detaches it to the scene root when it is handed
 * out. PooledDestroy reparents it to the container, lowers it and deactivates it when it comes
 * back. ParticlePoolObject extends each hook after calling the base version.
 */
namespace jalbevik.creatures.util.resourcePool
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class PoolObject : MonoBehaviour
    {
        #region variables
        private string poolName;
        /// <summary>
        /// True only for objects taken from a category's idle list; clones built on demand when
        /// that list was empty keep false, and ReturnObject destroys them instead of keeping them.
        /// </summary>
        private bool pooled;

        private Transform container;
        #endregion variables

        #region properties

        public bool Pooled
        {
            get
            {
                return this.pooled;
            }

            set
            {
                this.pooled = value;
            }
        }

        public string PoolName
        {
            get
            {
                return this.poolName;
            }

            set
            {
                this.poolName = value;
            }
        }

        #endregion properties

        #region implmentation
        public virtual void PooledAwake()
        {
            gameObject.SetActive(true);
            gameObject.transform.SetParent(null);
        }

        public virtual void PooledDestroy()
        {
            gameObject.transform.SetParent(container);

            // The drop is cumulative and PooledAwake never restores a position, so whoever gets
            // the object must place it.
            gameObject.transform.position -= Vector3.up * 50f;
            gameObject.SetActive(false);
        }

        IEnumerator Move()
        {
            yield return new WaitForFixedUpdate();
            yield return null;

            Vector3 r = Random.insideUnitSphere;
            gameObject.transform.position = r + (Vector3.down * 500f);
        }

        public virtual void PooledInit(string name, Transform container)
        {
            this.poolName = name;
            this.pooled = false;
            gameObject.SetActive(false);

            this.container = container;
            this.gameObject.transform.SetParent(container);
        }
        #endregion implmentation
    }
}
