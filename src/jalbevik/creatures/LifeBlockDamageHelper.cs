/*
 * Shakes a body part when it is hit and passes the health ratio to an optional mesh helper. Setup,
 * run from Awake, records the part's local start position. TakeDamage adds the damage to a shake
 * amount capped at 4, spawns dark dust, and starts UpdateShake only if no shake was already
 * running. That coroutine lowers the amount by 0.2 each physics step until it reaches 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace jalbevik.creatures
{
    public class LifeBlockDamageHelper : MonoBehaviour
    {
        GameObject[] objects;
        Vector3[] starts;

        float shakeAmount = 0;
        Vector3 direction;

        float healthRatio;

        MeshRenderer[] damageRenderers;

        int damageState = 0;

        public LifeBlockMeshHelper mh;

        void Awake()
        {
            Setup();
        }

        public void Setup()
        {
            // Only the first call builds the one-object list. Later calls just record the current
            // local position again as the rest point.
            if (objects == null)
            {
                objects = new GameObject[1];
                objects[0] = gameObject;
                starts = new Vector3[objects.Length];
            }

            for (int i = 0; i < starts.Length; i++)
            {
                starts[i] = objects[i].transform.localPosition;
            }
        }

        public void TakeDamage(Vector3 direction, float damage, float healthRatio = 1f)
        {
            if (mh != null)
            {
                mh.SetMesh(healthRatio);
            }

            direction.Normalize();
            this.healthRatio = healthRatio;
            this.direction = direction;

            bool updateShake = false;
            if (shakeAmount <= 0)
                updateShake = true;

            shakeAmount += damage;
            if (shakeAmount > 4)
                shakeAmount = 4;

            App.ParticleSpawner.SpawnParticle(client.ParticleSpawner.ParticleType.DustDark, transform.position - direction, -direction);

            if (updateShake)
                StartCoroutine("UpdateShake");
        }

        IEnumerator UpdateShake()
        {
            while (shakeAmount > 0)
            {
                shakeAmount -= 0.2f; if (shakeAmount < 0) shakeAmount = 0;
                for (int i = 0; i < objects.Length; i++)
                {
                    // At amount 4 the jitter is at most 0.02 on x and y and a fifth of that on z.
                    // The next line then pushes the part 0.2 along the hit direction in world
                    // space. From 4 the shake lasts about 20 steps.
                    objects[i].transform.localPosition = starts[i] + new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f) * .2f) * shakeAmount * .005f;
                    objects[i].transform.position += direction.normalized * shakeAmount * .05f;
                }
                yield return new WaitForFixedUpdate();
            }
        }
    }
}
