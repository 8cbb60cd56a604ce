using System;

using UnityEngine;

/// <summary>
/// Keeps the camera a set distance behind and above the target, easing height and yaw toward it.
/// </summary>
[AddComponentMenu("Camera-Control/Smooth Follow")]
[Serializable]
public class SmoothFollow : MonoBehaviour
{
	public Transform target;
	public float distance = 2.75f;
	public float height = 2.5f;
	public float heightDamping = 2.0f;
	/// <summary>
	/// With rotation damping at zero the lerp fraction is zero, so the yaw never moves toward the
	/// target's heading turned by lookAtAngle.
	/// </summary>
	public float rotationDamping = 0.0f;
	public float lookAtAngle;

	public virtual void LateUpdate()
	{
		// Early out if we don't have a target
		if (!target)
			return;
		
		// Calculate the current rotation angles
		float wantedAngle = target.eulerAngles.y + lookAtAngle;
		float wantedHeight = target.position.y + height;
		
		float currAngle = transform.eulerAngles.y;
		float currHeight = transform.position.y;
		
		// Dampen the rotation around the y-axis
		currAngle = Mathf.LerpAngle(currAngle, wantedAngle, rotationDamping * Time.deltaTime);
		
		// Dampen the height
		currHeight = Mathf.Lerp(currHeight, wantedHeight, heightDamping * Time.deltaTime);
		
		// Convert the angle into a rotation
		Quaternion currRotation = Quaternion.Euler(0, currAngle, 0);
		
		// Set the position of the camera on the x-z plane to:
		// distance meters behind the target
		transform.position = target.position;
		// Places the camera distance metres behind the target along the eased yaw; height is
		// replaced next.
		transform.position -= currRotation * Vector3.forward * distance;
		
		// Set the height of the camera
		Vector3 position = transform.position;
		// Only y is eased; x and z follow the target exactly each frame.
		position.y = currHeight;
		transform.position = position;
		
		// Always look at the target
		transform.LookAt(target);
	}

	public virtual void  Main()
	{
	}
}
