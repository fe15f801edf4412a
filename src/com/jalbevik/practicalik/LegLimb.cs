/*
 * Poses a two-node leg on every update. It follows its parent's offset, blends the current pose
 * pair by sequence time, aims the nodes at the blended points and drops the foot target onto
 * terrain with a downward raycast. Attach must run first, because it builds the terrain mask,
 * finds the SpringBed ancestor whose transform UpdateSelf waits for, and registers the leg with
 * the manager that later switches its mood; OnDestroy unregisters it. The foot tip from one update
 * feeds the ground check of the next, which calls PropagadeImpulse when the foot sinks toward the
 * ground.
 */
using jalbevik.creatures.lifeblock;
using UnityEngine;
using jalbevik.creatures;
namespace com.jalbevik.practicalik
{
    public class LegLimb : BaseLimb
    {

        public bool footContact = false;
        public float Phase = 0.5f;
        public float StepHeight = 1f;
        public Vector3 TipOfKnee;
        public Vector3 TipOfFoot;
        public Vector3 TipOfFootNonKinetic;

        private LineRenderer renderer;
        public bool TouchingGround = false;
        private LayerMask mask;
        string preIdleEmtion = "normal";
        private float yCorrect;
        private Vector3 footKinematic;

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (Manager != null)
                Manager.RemoveLimb(this);
        }

        public override void Attach(GameObject parent, Vector3 pos, Quaternion rot, float zAngle = 0, float yAngle = 0)
        {
            mask = LayerMaskExtensions.Create(new string[] { App.Layers.Terrain });
            base.Attach(parent, pos, rot, zAngle, yAngle);
            transform.position = pos;
            transform.rotation = rot;

            GameObject cObj = parent;

            // Climbs transform parents and, at a scene root, jumps to the Draggable's Parent
            // instead. It stops at the first object carrying a SpringBed.
            while (cObj != null)
            {
                var sb = cObj.GetComponent<SpringBed>();

                if (sb != null)
                {

                    OrientationTransform = cObj.transform;
                    float d = pos.y - cObj.transform.position.y;


                    break;
                }
                else
                {
                    if (cObj.transform.parent == null)
                    {
                        if (cObj.GetComponent<Draggable>() != null)
                            cObj = cObj.GetComponent<Draggable>().Parent;
                        else
                            cObj = null;
                    }
                    else
                    {
                        cObj = cObj.transform.parent.gameObject;
                    }
                }
            }

            Manager.AddLimb(this);
        }


        public override void UpdateSelf(int skipFrameFactor)
        {

            if (OrientationTransform == null)
                return;
            transform.position = Parent.transform.position + Parent.transform.TransformVector(LocalOffsetFromParent);
            var QuatRotation = Quaternion.LookRotation(Parent.transform.TransformDirection(LocalForwardFromParent), Parent.transform.TransformDirection(LocalUpFromParent));
            transform.rotation = QuatRotation;
            UpdateSequence(skipFrameFactor);
            // The weight 1 - sequenceTime gives the old pose at sequenceTime 1 and the new pose at
            // 0. For example, sequenceTime 0.25 puts each point 75 percent of the way to
            // newPositions.
            Vector3[] t_positions = new Vector3[positions.Length];

            for (int i = 0; i < positions.Length; i++)
                t_positions[i] = Vector3.Lerp(positions[i], newPositions[i], 1f - sequenceTime);

            Vector3 point1 = transform.TransformPoint(t_positions[0]);
            Vector3 point2 = transform.TransformPoint(t_positions[1]);

            // Each node sits at the middle of its segment: it is aimed from the joint, then moved
            // forward by half a node length.
            float l = NodeLength * 0.5f;

            var dir = Parent.transform.TransformDirection(LocalForwardFromParent);
            var dir2 = dir;
            Target = point2;

            if (!skipImpulsePropagation)
            {

                RaycastHit hit2 = new RaycastHit();

                // Casts from 5 units above the pose foot point and down 100 units, so terrain is
                // found whether the pose point lies above or below the surface.
                if (Physics.Raycast(point2 + Vector3.up * 5, Vector3.down, out hit2, 100f, mask))
                {
                    Target = hit2.point;

                    // TipOfFoot still holds the previous update's value here, because it is
                    // rewritten further down.
                    var _diff = TipOfFoot - Target;

                    float distMod = 1f;

                    float diffY = _diff.y;

                    // mod = 1 - diffY grows as the old foot tip drops toward or below the hit
                    // point. For example, diffY 0.2 gives mod 0.8, which means an impulse of 0.2
                    // for legs longer than 1 and 0.096 otherwise.
                    if (diffY < 1f)
                    {
                        float mod = -(diffY - 1f);

                        if (NodeLength > 1f)
                            PropagadeImpulse(mod * 0.25f, 5f);
                        else
                            PropagadeImpulse(mod * 0.12f, 5f);

                    }


                }

            }

            // The foot aims 65 percent of the way from the pose point to the ground hit. With no
            // hit, Target is still point2, so the foot follows the pose alone.
            footKinematic = Vector3.Lerp(point2, Target, 0.65f);

            nodes[0].transform.position = transform.position;
            nodes[0].transform.LookAt(point1, dir);
            nodes[0].transform.position += nodes[0].transform.forward * l;
            nodes[1].transform.position = nodes[0].transform.position + nodes[0].transform.forward * l;
            nodes[1].transform.LookAt(point2, dir2);
            nodes[1].transform.position += nodes[1].transform.forward * l;
            // This first pass aims the lower node at the raw pose point to record an unplanted
            // foot tip. The next lines rebuild the lower node toward footKinematic, so this order
            // must stay.
            TipOfFootNonKinetic = nodes[1].transform.position - Vector3.up * 0.3f + Vector3.up * -footLength;


            nodes[1].transform.position = nodes[0].transform.position + nodes[0].transform.forward * l;
            nodes[1].transform.LookAt(footKinematic, dir2);
            nodes[1].transform.position += nodes[1].transform.forward * l;
            Draggable nodeObj = nodes[1].GetComponent<Draggable>();
            TipOfKnee = nodes[0].transform.position + nodes[0].transform.forward * NodeLength;
            TipOfFoot = nodes[1].transform.position + nodes[1].transform.forward * NodeLength * 0.95f + Vector3.up * -footLength;


            // An optional third node copies the lower node's rotation and is rolled by PI/2 about
            // its own forward axis, with the sign set by HorizontalInverted.
            if (nodes[2] != null)
            {

                var node3 = nodes[2].GetComponent<Draggable>();
                nodes[2].transform.position = nodes[1].transform.position + nodes[1].transform.forward * l;
                nodes[2].transform.rotation = nodes[1].transform.rotation;
                if (HorizontalInverted)
                    nodes[2].transform.RotateAround(nodes[2].transform.forward, Mathf.PI * 0.5f);
                else
                    nodes[2].transform.RotateAround(nodes[2].transform.forward, Mathf.PI * -0.5f);
            }

            RaycastHit hit = new RaycastHit();
            if (Physics.Raycast(TipOfFootNonKinetic + Vector3.up * 5, Vector3.down, out hit, 100f, mask))
            {
                // Stores the unplanted foot tip's offset from the terrain directly beneath it. The
                // value is left unchanged when nothing is hit.
                LastRaycastPoint = TipOfFootNonKinetic - hit.point;
            }

        }

        public override void OnFootSequence()
        {
            TouchedGround();


        }

    }
}
