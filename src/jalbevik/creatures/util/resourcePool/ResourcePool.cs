/*
 * A scene-wide singleton that keeps named categories of prebuilt clones of prefabs.
 * CreatePoolFromPrefab preloads a category and GetPrefab hands out a clone. ReturnPrefab uses the
 * name stored on the clone's PoolObject to send it back to the category that made it. Awake builds
 * the dictionary, so it must have run before any other call.
 */
namespace jalbevik.creatures.util.resourcePool
{
    using System.Collections.Generic;
    using UnityEngine;

    public class ResourcePool : MonoBehaviour
    {
        #region variables
        private Dictionary<string, PoolCategory> pool;

        private Transform PooledTransform;

        private static ResourcePool instance;
        #endregion variables

        #region initialization
        /// <summary>
        /// Returns the cached instance, else one found in the scene, else a new GameObject with the
        /// component added; Awake runs during AddComponent, so the dictionary exists before this
        /// returns.
        /// </summary>
        public static ResourcePool Create()
        {
            if (instance == null)
            {
                instance = FindObjectOfType(typeof(ResourcePool)) as ResourcePool;
                if (instance == null)
                {
                    GameObject resourcePoolGameObject = new GameObject();
                    resourcePoolGameObject.AddComponent<ResourcePool>();
                    resourcePoolGameObject.name = "Resource Pool";
                    instance = FindObjectOfType(typeof(ResourcePool)) as ResourcePool;
                }
            }

            return instance;
        }

        private void Awake()
        {
            PooledTransform = gameObject.transform;
            pool = new Dictionary<string, PoolCategory>();
        }

        public void CreatePoolFromPrefab(string name, GameObject sourcePrefab, int numOfClones)
        {
            if (!pool.ContainsKey(name))
            {
                // Moves the source prefab itself far below the world, so every clone Instantiate
                // makes starts at that height.
                sourcePrefab.transform.position = new Vector3(0, -99999, 0);
                pool.Add(name, new PoolCategory(name, sourcePrefab, numOfClones));
            }
        }

        public void AssignGenericPool(string name, int genericId)
        {
            if (this.pool.ContainsKey("Generic" + genericId))
            {
                // Registers name as a second key for the same category object, so both names share
                // one idle list. Dictionary.Add throws if name is already a key. Clones keep the
                // generic name, so returns go through that key.
                this.pool.Add(name, this.pool["Generic" + genericId]);
            }
            else
            {
                Debug.Log("Generic Pool " + genericId + " does not exist");
            }
        }

        public bool PrefabExists(string name)
        {
            return this.pool.ContainsKey(name);
        }
        #endregion initialization

        #region exposing
        public GameObject GetPrefab(string name)
        {
            if (this.pool.ContainsKey(name))
            {
                PoolObject poolObject = this.pool[name].GetObject();
                return poolObject.gameObject;
            }
            else
            {
                Debug.LogError("No pooled category of type " + name);
            }
            // Unknown names only log an error, so callers get null and must check it.
            return null;
        }

        public void ReturnPrefab(GameObject objectToReturn)
        {
            PoolObject poolObject = objectToReturn.GetComponent<PoolObject>();
            // Objects without a PoolObject, or never initialised by a category, are only logged
            // and left as they are; a PoolName that is not a key throws KeyNotFoundException
            // below.
            if (!poolObject || poolObject.PoolName == null)
            {
                Debug.LogError("Error returning " + objectToReturn.name + " gameobject to pool");
                return;
            }

            this.pool[poolObject.PoolName].ReturnObject(objectToReturn);
        }

        public bool ContainsPool(string name)
        {
            return this.pool.ContainsKey(name);
        }
        #endregion exposing

        /// <summary>
        /// One named set of clones of a single prefab, where max is both the preload count and the
        /// cap on idle objects kept. Example with max 3: three clones are built up front and handed
        /// out one by one. A fourth request while all three are out builds a new clone marked not
        /// pooled, and returning it destroys it.
        /// </summary>
        public class PoolCategory
        {
            #region variables
            private string name;
            private int max;
            private List<PoolObject> objects;
            private GameObject sourcePrefab;
            private Transform container;
            #endregion variables

            #region implentation
            public PoolCategory(string sourceName, GameObject sourcePrefab, int max)
            {
                this.name = sourceName;
                this.max = max;
                this.sourcePrefab = sourcePrefab;

                // Every clone is parked under this container, which itself sits under App.Pool's
                // transform.
                this.container = new GameObject(sourceName).transform;
                this.container.transform.parent = App.Pool.transform;

                this.objects = new List<PoolObject>();
                for (int i = 0; i < max; i++)
                {
                    objects.Add(InstantiateObject());
                }
            }

            public PoolObject GetObject()
            {

                if (objects.Count > 0)
                {
                    // The object leaves the idle list while in use, so it cannot be handed out
                    // again until it is returned.
                    PoolObject go = objects[0];
                    objects.Remove(go);
                    go.PooledAwake();
                    go.Pooled = true;
                    return go;
                }
                else
                {
                    PoolObject newObject = InstantiateObject();
                    newObject.PooledAwake();
                    newObject.Pooled = false;
                    return newObject;
                }
            }

            PoolObject InstantiateObject()
            {
                GameObject go = (GameObject)GameObject.Instantiate(sourcePrefab);
                PoolObject po = go.GetComponent<PoolObject>();
                if (po == null)
                {
                    po = go.AddComponent<PoolObject>();
                }
                po.PooledInit(name, container);
                return po;
            }

            public void ReturnObject(GameObject go)
            {
                PoolObject po = go.GetComponent<PoolObject>();

                if (po.Pooled)
                {
                    // Kept in the idle list only while that list holds fewer than max entries; it
                    // is parked and deactivated either way.
                    if (objects.Count < max) objects.Add(po);
                    po.PooledDestroy();
                    return;
                }
                else
                {
                    // Object.Destroy removes overflow clones at the end of the frame.
                    Destroy(go);
                }

            }
            #endregion implementation
        }
    }
}
