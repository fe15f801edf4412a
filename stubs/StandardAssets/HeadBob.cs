// Stand-in for Unity Standard Assets' HeadBob: holds the motor it would follow; no screen here, the camera is not bobbed.
using jalbevik.creatures.entity;
using UnityEngine;

public class HeadBob : MonoBehaviour
{
	public CharacterMotor motor;
}
