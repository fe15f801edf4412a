// Stand-in for Unity Standard Assets' ProtectCameraFromWallClip: only enabled/disabled by the rig; no screen here,
// the camera is not pulled in front of walls.
using UnityEngine;

public class ProtectCameraFromWallClip : MonoBehaviour { }
