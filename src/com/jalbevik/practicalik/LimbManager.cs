/*
 * Holds the limbs that register through their own Attach and OnDestroy, and switches all of them
 * to one mood at a time. The list exists only after Awake, so limbs must register later.
 */
using System.Collections.Generic;
using UnityEngine;
namespace com.jalbevik.practicalik
{
    public class LimbManager : MonoBehaviour
    {
        public List<BaseLimb> limbs;
        public void SetLimbSpeed(float speed)
        {
            Speed = speed;
        }

        public void AddLimb(BaseLimb limb)
        {
            limbs.Add(limb);
        }

        void Awake()
        {

            limbs = new List<BaseLimb>();
        }

        public void RemoveLimb(LegLimb limb)
        {

            limbs.Remove(limb);
        }
        public float Speed = 1f;
        public string currentAnimation;
        public void SetAnimation(string animation)
        {
            // Repeating the current mood is ignored, so SetEmotion reaches the limbs only on an
            // actual change. currentAnimation must not be null here.
            if (!currentAnimation.Equals(animation))
            {
                this.currentAnimation = animation;

                for (int i = 0; i < limbs.Count; i++)
                {
                    limbs[i].SetEmotion(animation);
                }

            }

        }

    }
}
