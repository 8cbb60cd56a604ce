using System;

using UnityEngine;

/// <summary>
/// Turns this object to face the target each late update, either easing toward it or snapping.
/// </summary>
[AddComponentMenu("Camera-Control/Smooth Look At")]
[Serializable]
public class SmoothLookAt : MonoBehaviour
{
	public Transform target;
	public float damping = 6.0f;
	public bool smooth = true;

	public virtual void LateUpdate()
	{
		if (target)
		{
			if (smooth)
			{
				// Look at and dampen the rotation
				var rotation = Quaternion.LookRotation(target.position - transform.position);
				// The slerp fraction is deltaTime times damping, so at 60 fps with damping 6 it
				// closes about a tenth of the gap per frame.
				transform.rotation = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime * damping);
			}
			else
			{
				// Just lookat
				transform.LookAt(target);
			}
		}
	}

	public virtual void  Start()
	{
		// Make the rigid body not change rotation
		if(rigidbody)
			rigidbody.freezeRotation = true;
	}

	public virtual void  Main()
	{
	}
}
