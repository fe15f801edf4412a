/*
 * Fills a leg's mood pose table once, when the limb sets itself up, and picks one of two sets by
 * whether the creature's limb data marks it as arachnid. Every pose is a pair of leg-local points
 * scaled by NodeLength, so the same table fits legs of any size. LegLimb.UpdateSelf later blends
 * between pose pairs, aiming the upper segment at the first point and the foot at the second. Both
 * sets size positions and newPositions to two entries to match these pairs, and both set
 * MaxSpringDistanceAddition to zero.
 */
using jalbevik.creatures.lifeblock;
using UnityEngine;
namespace com.jalbevik.practicalik
{
    public class ForwardLegLimb : LegLimb
    {

        /// <summary>
        /// Needs a LifeBlock on the same GameObject with Model.Data.LimbData filled in. The set
        /// chosen here stays fixed for the life of the limb.
        /// </summary>
        protected override void Setup()
        {
            var lifeBlock = gameObject.GetComponent<LifeBlock>();

            if (lifeBlock.Model.Data.LimbData.isArachnid)
            {
                MaxSpringDistanceAddition = 0;
                // Both arrays must hold exactly two entries, because UpdateSelf reads indexes 0
                // and 1 of each pose.
                positions = new Vector3[2];
                newPositions = new Vector3[2];
                // In the arachnid set the points move along the leg's local forward (z) axis
                // rather than sideways. For example, with NodeLength 2 the first normal pose aims
                // at (0, 0.4, 2) and (0, -2, 2).
                sequence.Add("normal", new Vector3[2] { new Vector3(0, 0.2f, 1) * NodeLength, new Vector3(0, -1, 1) * NodeLength }, 0.3f, -4f);
                sequence.Add("normal", new Vector3[2] { new Vector3(0, -0.2f, 1) * NodeLength, new Vector3(0, -0.6f, 1.5f) * NodeLength }, 0.3f, -4f);
                sequence.Add("normal", new Vector3[2] { new Vector3(0, 0.5f, 0.5f) * NodeLength, new Vector3(0, 0f, 0.5f) * NodeLength }, 0.3f, -4f);
                sequence.Add("normal", new Vector3[2] { new Vector3(0, -0.4f, 1) * NodeLength, new Vector3(0, -1, 1) * NodeLength }, 0.3f, -4f);
                // Kneel, idle, happy and angry all alternate the same two poses here, so an
                // arachnid leg shows no difference between these moods.
                sequence.Add("kneel", new Vector3[2] { new Vector3(0, 0.1f, 1) * NodeLength, new Vector3(0, -0.4f, -1) * NodeLength }, 0.3f, -5f);
                sequence.Add("kneel", new Vector3[2] { new Vector3(0, 0.2f, 1) * NodeLength, new Vector3(0, -0.2f, -1) * NodeLength }, 0.3f, -5f);
                sequence.Add("kneel", new Vector3[2] { new Vector3(0, 0.1f, 1) * NodeLength, new Vector3(0, -0.4f, -1) * NodeLength }, 0.3f, -5f);
                sequence.Add("kneel", new Vector3[2] { new Vector3(0, 0.2f, 1) * NodeLength, new Vector3(0, -0.2f, -1) * NodeLength }, 0.3f, -5f);
                sequence.Add("idle", new Vector3[2] { new Vector3(0, 0.1f, 1) * NodeLength, new Vector3(0, -0.4f, -1) * NodeLength }, 0.3f, -5f);
                sequence.Add("idle", new Vector3[2] { new Vector3(0, 0.2f, 1) * NodeLength, new Vector3(0, -0.2f, -1) * NodeLength }, 0.3f, -5f);
                sequence.Add("idle", new Vector3[2] { new Vector3(0, 0.1f, 1) * NodeLength, new Vector3(0, -0.4f, -1) * NodeLength }, 0.3f, -5f);
                sequence.Add("idle", new Vector3[2] { new Vector3(0, 0.2f, 1) * NodeLength, new Vector3(0, -0.2f, -1) * NodeLength }, 0.3f, -5f);
                sequence.Add("happy", new Vector3[2] { new Vector3(0, 0.1f, 1) * NodeLength, new Vector3(0, -0.4f, -1) * NodeLength }, 0.3f, -5f);
                sequence.Add("happy", new Vector3[2] { new Vector3(0, 0.2f, 1) * NodeLength, new Vector3(0, -0.2f, -1) * NodeLength }, 0.3f, -5f);
                sequence.Add("happy", new Vector3[2] { new Vector3(0, 0.1f, 1) * NodeLength, new Vector3(0, -0.4f, -1) * NodeLength }, 0.3f, -5f);
                sequence.Add("happy", new Vector3[2] { new Vector3(0, 0.2f, 1) * NodeLength, new Vector3(0, -0.2f, -1) * NodeLength }, 0.3f, -5f);
                sequence.Add("angry", new Vector3[2] { new Vector3(0, 0.1f, 1) * NodeLength, new Vector3(0, -0.4f, -1) * NodeLength }, 0.3f, -5f);
                sequence.Add("angry", new Vector3[2] { new Vector3(0, 0.2f, 1) * NodeLength, new Vector3(0, -0.2f, -1) * NodeLength }, 0.3f, -5f);
                sequence.Add("angry", new Vector3[2] { new Vector3(0, 0.1f, 1) * NodeLength, new Vector3(0, -0.4f, -1) * NodeLength }, 0.3f, -5f);
                sequence.Add("angry", new Vector3[2] { new Vector3(0, 0.2f, 1) * NodeLength, new Vector3(0, -0.2f, -1) * NodeLength }, 0.3f, -5f);
            }
            else
            {
                MaxSpringDistanceAddition = 0;
                positions = new Vector3[2];
                newPositions = new Vector3[2];
                // position 0 = start tween position
                // position 1 = stop tween position
                sequence.Add("idle", new Vector3[2] { new Vector3(0.2f, -1, 0) * NodeLength, new Vector3(0, -2, 0) * NodeLength }, 0.3f, 0);
                sequence.Add("idle", new Vector3[2] { new Vector3(0.2f, -1, 0) * NodeLength, new Vector3(0, -2, 0) * NodeLength }, 0.3f, 0);

                // In this set the x axis carries the stride: across the four normal frames the
                // foot target moves through x = -1, 0, 1 and 0 times NodeLength. The idle pose
                // above is added twice unchanged.
                sequence.Add("normal", new Vector3[2] { new Vector3(-0.5f, -1, 0) * NodeLength, new Vector3(-1, -2, 0) * NodeLength }, 0.3f, -4);
                sequence.Add("normal", new Vector3[2] { new Vector3(1, -1, 0) * NodeLength, new Vector3(0, -1, 0) * NodeLength }, 0.3f, -4);
                sequence.Add("normal", new Vector3[2] { new Vector3(1, -0.5f, 0) * NodeLength, new Vector3(1, -2, 0) * NodeLength }, 0.3f, 4);
                sequence.Add("normal", new Vector3[2] { new Vector3(1, -1, 0) * NodeLength, new Vector3(0, -1, 0) * NodeLength }, 0.3f, 4);

                // Worked example for the first happy pose: (down + 0.5 forward) normalized is
                // about (0, -0.894, 0.447). With NodeLength 1 the foot target therefore sits about
                // 1.79 down and 0.89 ahead, twice the node length from the hip.
                sequence.Add("happy", new Vector3[2] { Vector3.forward * 0.5f * NodeLength,
(Vector3.down + Vector3.forward * 0.5f).normalized * NodeLength * 2 }, 0.4f, -2f);
                // Normalizing removes the 0.5 scale, so this foot target lies straight ahead at
                // twice NodeLength, while the first point sits 45 degrees forward and down.
                sequence.Add("happy", new Vector3[2] { (Vector3.forward - Vector3.up).normalized * NodeLength,
(Vector3.forward * 0.5f).normalized * NodeLength * 2 }, 0.4f, -2f);
                sequence.Add("happy", new Vector3[2] { (Vector3.forward - Vector3.up).normalized * NodeLength,
(Vector3.forward * 0.5f).normalized * NodeLength * 2 }, 0.4f, -2f);
                sequence.Add("happy", new Vector3[2] { Vector3.forward.normalized * NodeLength,
(Vector3.forward + Vector3.up).normalized * NodeLength * 2 }, 0.4f, -2f);

                // (forward + left) normalized is about (-0.707, 0, 0.707). Each angry pose aims
                // the upper segment forward-left and the foot forward-right at twice NodeLength,
                // and all four frames are the same.
                sequence.Add("angry", new Vector3[2] { (Vector3.forward + Vector3.left).normalized * NodeLength,
(Vector3.forward + Vector3.right).normalized * NodeLength * 2 }, 1f, 0f);
                sequence.Add("angry", new Vector3[2] { (Vector3.forward + Vector3.left).normalized * NodeLength,
(Vector3.forward + Vector3.right).normalized * NodeLength * 2 }, 1f, 0f);
                sequence.Add("angry", new Vector3[2] { (Vector3.forward + Vector3.left).normalized * NodeLength,
(Vector3.forward + Vector3.right).normalized * NodeLength * 2 }, 1f, 0f);
                sequence.Add("angry", new Vector3[2] { (Vector3.forward + Vector3.left).normalized * NodeLength,
(Vector3.forward + Vector3.right).normalized * NodeLength * 2 }, 1f, 0f);

                // Kneel flips the x sign between the two points: the upper segment aims toward +x
                // slightly above hip height, and the foot target aims toward -x slightly below it.
                sequence.Add("kneel", new Vector3[2] { new Vector3(1, 0.1f, 0) * NodeLength, new Vector3(-1, -0.4f, 0) * NodeLength }, 0.3f, -5f);
                sequence.Add("kneel", new Vector3[2] { new Vector3(1, 0.2f, 0) * NodeLength, new Vector3(-1, -0.2f, 0) * NodeLength }, 0.3f, -5f);
                sequence.Add("kneel", new Vector3[2] { new Vector3(1, 0.1f, 0) * NodeLength, new Vector3(-1, -0.4f, 0) * NodeLength }, 0.3f, -5f);
                sequence.Add("kneel", new Vector3[2] { new Vector3(1, 0.2f, 0) * NodeLength, new Vector3(-1, -0.2f, 0) * NodeLength }, 0.3f, -5f);

            }

        }

    }
}
