// Stand-in for Unity Standard Assets' first-person MouseLook, in the form the scripts call it: turns the character
// (yaw) and camera (pitch) target rotations by the mouse axes, pitch clamped to MinimumX..MaximumX and, with
// clampHorzontalRotation, yaw to MinimumY..MaximumY; the caller applies the rotations it gets back.
using System;
using UnityEngine;

[Serializable]
public class MouseLook
{
	public float XSensitivity = 2f;
	public float YSensitivity = 2f;
	public bool clampVerticalRotation = true;
	public float MinimumX = -90f, MaximumX = 90f;
	public bool clampHorzontalRotation;
	public float MinimumY = -90f, MaximumY = 90f;

	Quaternion characterTargetRot = Quaternion.identity;
	Quaternion cameraTargetRot = Quaternion.identity;

	public void Init(Transform character, Transform camera)
	{
		characterTargetRot = character.localRotation;
		cameraTargetRot = camera.localRotation;
	}

	public void ResetCharacterRotation(Quaternion rotation)
	{
		characterTargetRot = rotation;
	}

	public void LookRotation(Transform character, Transform camera, out Quaternion characterRotation, out Quaternion cameraLocalRotation)
	{
		float yRot = Input.GetAxis("Mouse X") * XSensitivity;
		float xRot = Input.GetAxis("Mouse Y") * YSensitivity;
		characterTargetRot *= Quaternion.Euler(0f, yRot, 0f);
		cameraTargetRot *= Quaternion.Euler(-xRot, 0f, 0f);
		if (clampVerticalRotation) cameraTargetRot = Clamp(cameraTargetRot, 0, MinimumX, MaximumX);
		if (clampHorzontalRotation) characterTargetRot = Clamp(characterTargetRot, 1, MinimumY, MaximumY);
		characterRotation = characterTargetRot;
		cameraLocalRotation = cameraTargetRot;
	}

	static Quaternion Clamp(Quaternion q, int axis, float min, float max)
	{
		Vector3 e = q.eulerAngles;
		float a = Mathf.DeltaAngle(0f, e[axis]);
		e[axis] = Mathf.Clamp(a, min, max);
		return Quaternion.Euler(e);
	}
}
