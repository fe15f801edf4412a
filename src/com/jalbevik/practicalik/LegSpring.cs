/*
 * Moves a spring point on each calculation. It takes x and z from the given world position, keeps
 * its own height, and then shifts vertically by a force built from a terrain raycast and decayed
 * by SpringDamping. Setup registers the spring with its SpringBed, if one is set.
 */
using jalbevik.creatures;
using jalbevik.creatures.lifeblock;
using UnityEngine;
namespace com.jalbevik.practicalik
{
    public class LegSpring : BaseSpring
    {
        public SpringBed SpringBed;
        public bool IgnoreCentron;
        Vector3 localPositionInCentronOnStart;
        bool invertedContact;
        public void ResetCentron()
        {
            // Records the spring's horizontal offset in the centron's local space, dropping y,
            // then moves the spring under the centron's parent.
            localPositionInCentronOnStart = SpringBed.SpringCentronObject.transform.InverseTransformPoint(transform.position);
            localPositionInCentronOnStart.y = 0;
            transform.parent = SpringBed.SpringCentronObject.transform.parent;

        }

        protected override void Setup()
        {
            CastCompensation = Vector3.up * 2;

            if (SpringBed != null)
                SpringBed.AddSpring(this);
        }

        public override void Calculate(Vector3 worldPosition = default(Vector3))
        {
            // TouchPoint is taken before the move, so the gizmo line shows the reach from the
            // previous position.
            TouchPoint = transform.position - Vector3.up * SpringDistance;
            transform.rotation = Quaternion.identity;
            var dist = worldPosition;
            var me = transform.position;
            var ay = me.y;
            dist.y = ay;
            transform.position = dist;
            RaycastHit hit = new RaycastHit();
            float diffWeight = 1f;

            // The ray starts 2 units up and reaches SpringDistance below the spring. For example,
            // SpringDistance 1 with ground 0.6 below gives push 0.4, weight 1.03, and about 0.019
            // added to the force.
            if (Physics.Raycast(transform.position + CastCompensation, Vector3.down, out hit, SpringDistance + CastCompensation.magnitude, Mask))
            {
                var diff = transform.position.y - hit.point.y;
                var push = SpringDistance - diff;
                diffWeight += Mathf.Abs(diff) * 0.05f;

                SpringCompressionForce += push * 0.05f / diffWeight;

            }
            else
            {
                // Without ground under it, the force draws the spring toward the target's height
                // instead.
                var diff = worldPosition.y - transform.position.y;
                var push = diff;
                diffWeight += Mathf.Abs(diff) * 0.05f;
                SpringCompressionForce += push * 0.05f / diffWeight;
            }



            transform.position += Vector3.up * SpringCompressionForce;
            // The applied force decays on each call by SpringDamping times 0.9, so it fades only
            // while SpringDamping is below about 1.11.
            SpringCompressionForce *= SpringDamping * 0.9f;
        }


        private void OnDrawGizmos()
        {
            if (invertedContact)
                Gizmos.color = Color.red;
            else
                Gizmos.color = Color.green;
            Gizmos.DrawLine(transform.position, TouchPoint);
        }
    }
}
