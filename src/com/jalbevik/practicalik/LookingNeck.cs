/*
 * Bends a chain of creature blocks toward Target like a neck. Attach gives the neck a new id,
 * registers it with the attach manager and records the blocks it will later release. SelfUpdate,
 * called on each update, walks up from its own block, claims unowned blocks with that id and
 * counts the non-voxel ones into Depth; it then sets each block's Target and RigidityModifyer,
 * head first. Detatch and OnDestroy undo the claims through RestoreBlocks, and the static method
 * applies similar stopping rules to any block and returns the chain it walked.
 */
using jalbevik;
using jalbevik.creatures;
using jalbevik.creatures.lifeblock;
using System.Collections.Generic;
using UnityEngine;

namespace com.jalbevik.practicalik
{
    public class LookingNeck : MonoBehaviour
    {

        public int Depth = 5;
        public float WeightDropoff = 1;
        public float NeckLength;
        /// <summary>
        /// Shared counter: each Attach takes the next value, so ids start at 1 and a block Nid of 0
        /// means no neck owns it.
        /// </summary>
        public static int neckId = 0;
        public bool Frozen = false;
        public float Length = 1f;
        public Attachable Attachable;
        public GameObject TargetTransform;
        public Vector3 Target;
        Attachable restore;
        Vector3 lastNodePosition;
        public GameObject go;
        public int Nid;
        List<Draggable> activeBlocks;
        public void Attach()
        {
            neckId++;
            Nid = neckId;
            Attachable = GetComponent<Attachable>();
            var current = Attachable;

            activeBlocks = new List<Draggable>();
            int depth = 0;
            Attachable prevAttachable = null;
            // Limb blocks never become necks; this returns before the neck registers with the
            // manager.
            if (current.IsPartOfLimb)
            {
                return;
            }
                current.AttachManager.AddNeck(this);
            while (current != null && depth < Depth)
            {

                if (current.GetComponent<LifeBlock>() == null)
                {
                    break;

                }

                // Voxel blocks are recorded but not counted. A counted block past the first whose
                // parent is a voxel is recorded and ends the walk. For example, with Depth 5,
                // non-voxel blocks A and B, and B's parent a voxel, the list is A, B.
                if (current.IsVoxel == false)
                {
                    depth += 1;
                    if (depth > 1 && current.Parent != null && current.Parent.GetComponent<Draggable>() != null && current.Parent.GetComponent<Draggable>().IsVoxel)
                    {
                        activeBlocks.Add((Draggable)current);
                        depth += 1;
                    break;
                    }

                }
                activeBlocks.Add((Draggable)current);

                prevAttachable = current;

                current = current.Parent != null ? current.Parent.GetComponent<Attachable>() : null;

            }
        }

        public void Detatch(bool keep = false)
        {
            Debug.Log("DETACHING NECK");
            RestoreBlocks();
        if(!keep)
            Destroy(this);
        }

        /// <summary>
        /// Clears the neck marks from the recorded blocks, stopping at the first one that no longer
        /// exists.
        /// </summary>
        private void RestoreBlocks()
        {

            var cr = Attachable;
            for (int i = 0; i < activeBlocks.Count; i++)
            {
                cr = activeBlocks[i];
                if (cr == null)
                    break;
                cr.RigidityModifyer = 0f;
                cr.Target = Vector3.zero;
                cr.Nid = 0;
                cr.IsPartOfNeck = false;
                cr.GetComponent<LifeBlock>().SynthesizeHelperBools();

            }
        }

        /// <summary>
        /// Also runs after Detatch destroys the component, so the blocks are restored again and the
        /// neck leaves the manager.
        /// </summary>
        private void OnDestroy()
        {
            RestoreBlocks();
            Attachable.AttachManager.RemoveNeck(this);
        }
        /// <summary>
        /// Walks up to 6 depth steps from the given block and returns the chain. If the start
        /// belongs to a neck, it follows parents with the same Nid and returns when that run ends.
        /// Otherwise it returns on reaching a limb block, or a neck block once a counted block has
        /// been passed, with that block included. It also stops after a counted block whose parent
        /// is a voxel, with that voxel included. For example, a start block and its parent with Nid
        /// 3, under a non-neck block, give [start, parent].
        /// </summary>
        public static List<Attachable> CheckDepthNonNeckBlocksOnly(Attachable attachable)
        {
            var cr = attachable;
            int depth = 0;
            var dep = new List<Attachable>();
            var assigned = -1;
            while (cr != null && depth < 6)
            {

                if (cr.IsPartOfNeck)
                {
                    if (depth == 0 || assigned != -1)
                    {

                        assigned = cr.Nid;

                        if (cr.Parent != null && cr.Parent.GetComponent<Attachable>() != null && cr.Parent.GetComponent<Attachable>().IsPartOfNeck && cr.Parent.GetComponent<Attachable>().Nid == assigned)
                        {
                            dep.Add(cr);
                            depth += 1;
                            cr = cr.Parent.GetComponent<Attachable>();
                            continue;
                        }
                    }
                    dep.Add(cr);
                    return dep;
                }
                else
                {
                    if (cr.IsPartOfLimb)
                    {
                        dep.Add(cr);
                        return dep;
                    }
                    if (cr.GetComponent<LifeBlock>() == null)
                    {
                        break;
                    }
                    if (cr.IsVoxel == false)
                    {
                        depth += 1;
                        if (cr.Parent != null && cr.Parent.GetComponent<Draggable>() != null && cr.Parent.GetComponent<Draggable>().IsVoxel)
                        {
                            //add the last voxel to the depth check as well
                            dep.Add(cr);
                            if (cr.Parent != null)
                                dep.Add((Attachable)cr.Parent.GetComponent<Draggable>());
                          depth+=1;
                            break;
                        }
                    }
                    dep.Add(cr);
                    cr = cr.Parent != null ? cr.Parent.GetComponent<Attachable>() : null;

                }
            }

            return dep;
        }
        public void SelfUpdate()
        {
            float neckGradeWorldPushDown = 1f;
            // A frozen neck clears only its own block's Target; the other blocks keep the values
            // from the last update.
            if (Frozen)
            {

                Attachable.Target = Vector3.zero;

                return;
            }
            var current = GetComponent<Attachable>();
            int depth = 0;
            int voxeld = 0;
            var isVoxel = false;
            var wasVoxel = false;
            // The first pass measures the neck. It stops at the root, at a block owned by another
            // neck, at a voxel reached after a non-voxel that followed earlier voxels, or at a
            // counted block past the first whose parent is a voxel, which still counts. Unowned
            // blocks passed on the way are claimed with this Nid.
            while (current != null && depth < 5)
            {
                if (current == null || current.GetComponent<LifeBlock>() == null)
                {
                    break;

                }
                if (current.Parent == null)
                {
                    break;

                }
                if (current.Nid == 0)
                {
                    current.Nid = Nid;
                }
                else if (current.Nid != Nid)
                {

                    break;
                }
                if (current.GetComponent<LifeBlock>().IsVoxel)
                {

                    if (wasVoxel && !isVoxel)
                    {
                        break;
                    }
                    voxeld += 1;
                    isVoxel = true;
                    wasVoxel = true;

                }
                else
                {
                    isVoxel = false;
                    depth += 1;
                    if (depth > 1 && current.Parent != null && current.Parent.GetComponent<Draggable>() != null && current.Parent.GetComponent<Draggable>().IsVoxel)
                    {

                        break;

                    }
                }
                current = current.Parent.GetComponent<Attachable>();

            }


            // Depth is replaced by the measured count on every update.
            Depth = depth;

            // A single non-voxel block with no voxel in the chain keeps more of its rigidity,
            // because the reduction is scaled by 0.65.
            if (depth == 1 && Depth==1 && voxeld == 0)
            {
                neckGradeWorldPushDown = 0.65f;
            }

            if (Depth < 1)
                return;


            var node = Attachable.gameObject;


            Draggable parent = null;

            // The head aims at a point one unit above Target, while later blocks aim along the
            // chain.
            var lastTarget = Target + Vector3.up;
            int di = 0;
            Draggable before = null;
            // The head-to-target distance pO later blends two rigidity curves.
            float pO = Vector3.Distance(node.transform.position, Target);
            NeckLength = 0;
            while (di < Depth)
            {

                var nodeObj = node.GetComponent<Draggable>();
                if (nodeObj == null)
                {

                    return;
                }

                if (nodeObj.Nid != 0 && nodeObj.Nid != Nid)
                {

                    break;
                }
                // Each visited block, voxels included, is marked as neck and given zero mass on
                // every update.
                nodeObj.IsPartOfNeck = true;
                nodeObj.GetComponent<LifeBlock>().SynthesizeHelperBools();


                nodeObj.Mass = 0;

                // Voxels are passed through without aiming. di counts only non-voxel blocks, so
                // the loop ends after Depth of them.
                if (nodeObj.IsVoxel == false)
                {
                    // gradeDepth runs from 0 at the head to (Depth-1)/Depth at the last counted
                    // block; for example, Depth 4 gives 0, 0.25, 0.5 and 0.75.
                    float gradeDepth = ((float)di / (float)Depth);
                    di += 1;
                    if (before != null)
                    {

                        if (di>1 && nodeObj.Parent != null && nodeObj.Parent.GetComponent<Draggable>() != null && nodeObj.Parent.GetComponent<Draggable>().IsVoxel)
                        {


                            break;

                        }
                        var dir = nodeObj.transform.TransformDirection(before.LocalForwardFromParent);

                        // Each later block blends its Target toward a point built from the
                        // previous block's forward direction. That direction is expressed in this
                        // block's space and rotated by the turn from forward to the previous
                        // block's LocalForwardFromParent. lerpPower shrinks by 0.93 per block, so
                        // the bend fades down the chain.
                        var inv = Quaternion.FromToRotation(Vector3.forward, before.LocalForwardFromParent);
                        var inpoint = before.transform.forward;
                        inpoint = inv * nodeObj.transform.InverseTransformPoint(inpoint);
                        inpoint = nodeObj.transform.TransformPoint(inpoint);

                        lerpPower *= 0.93f;
                        nodeObj.Target = Vector3.Lerp(nodeObj.Target, inpoint * 1, lerpPower);

                        var l = Vector3.Distance(nodeObj.transform.position, before.transform.position);
                        // NeckLength sums the distances between successive counted blocks and
                        // starts from zero on each update.
                        NeckLength += l;
                    }
                    else
                    {
                        var toAimPoint = lastTarget - nodeObj.transform.position;

                        float angleTo = Vector3.Angle(nodeObj.transform.forward, toAimPoint);


                        // The head's blend weight follows its angle to the aim direction. For
                        // example, 20 degrees gives lerpPower 0.5 and a blend of 0.225, and 40
                        // degrees gives 1 and 0.45. Vector3.Lerp caps the weight at 1, which is
                        // reached near 89 degrees.
                        lerpPower = angleTo * 0.025f;

                        nodeObj.Target = Vector3.Lerp(nodeObj.Target, (lastTarget - nodeObj.transform.position) * 1, lerpPower * 0.45f
                            );

                        if (lerpPower > 0.5f)
                            lerpPower = 0.5f;
                    }


                    // pOInFunc falls from 1 at the target to 0 at 20 units or more. Far away, the
                    // push follows sqrt(gradeDepth); close up, it follows 0.35 times gradeDepth
                    // squared. For example, gradeDepth 0.25 at pO 10 gives pOInFunc 0.5, a push of
                    // about 0.261 and a RigidityModifyer of about -0.80 times Rigidity. The head,
                    // at grade 0, always gets -Rigidity times the push-down factor.
                    var pOInFunc = 1f - (pO * 0.05f);

                    if (pOInFunc < 0f)
                        pOInFunc = 0f;

                    var pushWeightedByGrade = Mathf.Sqrt(gradeDepth) * (1f - pOInFunc) + gradeDepth * gradeDepth * 0.35f * (pOInFunc);

                    nodeObj.RigidityModifyer = -(1f - pushWeightedByGrade * 0.75f) * nodeObj.Rigidity * neckGradeWorldPushDown;


                    lastTarget = nodeObj.transform.position;
                    before = nodeObj;
                }
                node = nodeObj.Parent;

            }

        }




        /// <summary>
        /// Kept between updates; the head resets it on each update before the chain decays it.
        /// </summary>
        float lerpPower;
        private void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(Target, 1f);
        }

    }
}
