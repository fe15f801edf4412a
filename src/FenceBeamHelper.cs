/*
 * Stretches the beam forward toward the nearest block hit within 3 units and hides it otherwise;
 * it runs at Start and can be called again.
 */
using UnityEngine;
using jalbevik.creatures.lifeblock;

public class FenceBeamHelper : MonoBehaviour {

    void Start () {
        CastBeams();
    }

    public void CastBeams() {
        RaycastHit hit = new RaycastHit();
        if (Physics.Raycast(transform.position + transform.forward * 0.1f, transform.forward, out hit, 3)) {
            // Only colliders whose parent carries a LifeBlock count; any other hit hides the beam.
            if (hit.collider.transform.parent != null && hit.collider.transform.parent.GetComponent<LifeBlock>() != null) {
                // Targets 0.4 units out from the hit block's centre along the normal; converted to
                // local space, 80% of that length sets the Z scale.
                Vector3 size = (hit.collider.transform.position + hit.normal * 0.4f) - transform.position;
                gameObject.SetActive(true);
                transform.localScale = new Vector3(1, 1, transform.InverseTransformVector(size).magnitude * 0.8f);
                transform.GetComponentInChildren<Collider>().enabled = true;
            } else {
                gameObject.SetActive(false);
            }
        } else {
            gameObject.SetActive(false);
        }
    }
}
