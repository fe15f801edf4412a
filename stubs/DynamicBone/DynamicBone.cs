// Stand-in for the Dynamic Bone asset (bone jiggle physics, visual only): the scripts only switch it off.
using UnityEngine;

public class DynamicBone : MonoBehaviour { }
