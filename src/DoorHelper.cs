/*
 * Swings a door, and mirrors it on an optional Secondary leaf, between 0 and 90 degrees about
 * local Y. It moves 10 degrees per physics step through coroutines started by OpenDoor or
 * CloseDoor.
 */
using System.Collections;
using System.Security.Policy;
using UnityEngine;

public class DoorHelper : MonoBehaviour {
    public float angle;
    public GameObject Secondary;

    /// <summary>
    /// Holds the running swing so a new request can stop it first; the shared angle lets a reversal
    /// resume from the current position.
    /// </summary>
    private IEnumerator routine;

    public void OpenDoor() {
        if (!this.gameObject.activeInHierarchy) return;

        if (routine != null) this.StopCoroutine(routine);
        
        routine = OpenDoorCR();
        StartCoroutine(routine);
    }

    public void CloseDoor() {
        if (!this.gameObject.activeInHierarchy) return;

        if (routine != null) this.StopCoroutine(routine);

        routine = CloseDoorCR();
        StartCoroutine(routine);
    }

    private IEnumerator OpenDoorCR() {
        // From 0, steps of 10 stop exactly at 90; a start of 85 would end at 95.
        while (angle < 90) {
            angle += 10;
            transform.localRotation = Quaternion.AngleAxis(angle, Vector3.up);
            // Negating the angle swings the second leaf the opposite way.
            if (Secondary != null) Secondary.transform.localRotation = Quaternion.AngleAxis(-angle, Vector3.up);
            yield return new WaitForFixedUpdate();
        }
    }

    private IEnumerator CloseDoorCR() {
        while (angle > 0) {
            angle -= 10;
            transform.localRotation = Quaternion.AngleAxis(angle, Vector3.up);
            if (Secondary != null) Secondary.transform.localRotation = Quaternion.AngleAxis(-angle, Vector3.up);
            yield return new WaitForFixedUpdate();
        }
    }
}
