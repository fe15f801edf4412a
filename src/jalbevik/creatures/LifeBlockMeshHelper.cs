/*
 * Swaps a part's mesh by health. Start subscribes HealthUpdated to the parent's health attribute
 * and OnDestroy removes it. SetMesh picks the mesh for the first damage level the health is above.
 */
using UnityEngine;

using jalbevik.creatures.entity;

namespace jalbevik.creatures
{
    public class LifeBlockMeshHelper : MonoBehaviour
    {
        public Mesh[] meshes;
        public MeshFilter target;

        public float[] damageLevels;
        private int curMesh;

        private void Start()
        {
            if (transform.parent != null && transform.parent.GetComponent<AttributeSystem>() != null)
            {
                transform.parent.GetComponent<AttributeSystem>().GetAttribute(entity.AttributeSystem.AttributeType.Health).AttributeChanged += HealthUpdated;
            }
        }

        public void HealthUpdated(float health, float normalizedHealth)
        {
            SetMesh(normalizedHealth);
        }

        /// <summary>
        /// With levels 0.66, 0.33 and 0 and a health of 0.5, index 1 is chosen, so the levels must
        /// run from high to low, with meshes indexed the same way. curMesh starts at 0, so mesh 0
        /// is taken as the one already shown. A health at or below every level, or a null mesh,
        /// leaves the mesh unchanged.
        /// </summary>
        public void SetMesh(float health)
        {
            for (int i = 0; i < damageLevels.Length; i++)
            {
                if (health > damageLevels[i])
                {
                    if (curMesh == i || meshes[i] == null)
                        return;

                    target.mesh = meshes[i];
                    curMesh = i;
                    return;
                }
            }
        }

        private void OnDestroy()
        {
            if (transform.parent != null && transform.parent.GetComponent<AttributeSystem>() != null)
            {
                transform.parent.GetComponent<AttributeSystem>().GetAttribute(entity.AttributeSystem.AttributeType.Health).AttributeChanged -= HealthUpdated;
            }
        }
    }
}
