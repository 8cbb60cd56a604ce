/*
 * Orbits the camera around the world origin while either mouse button is held, unless the pointer
 * is over a GUITexture under guiObject. Vertical drag moves it up or down within a height of 0 to
 * 5, and it always looks at (0, 1, 0).
 */
using System;

using UnityEngine;

[Serializable]
public class cameraViewObject : MonoBehaviour
{
	public GameObject guiObject;
	Vector2 rotationVelocity;

	public virtual void  Start()
	{
	}

	public virtual void  Update()
	{
		bool overGUI= false;
		
		if(guiObject != null)
		{
			GUITexture[] buttons = guiObject.GetComponentsInChildren<GUITexture>();
			
			for(int i = 0; i < buttons.Length;i ++)
			{
				if(buttons[i].HitTest(Input.mousePosition))
					overGUI = true;
			}
		}
			
		if(!overGUI)
		{
			if(Input.GetMouseButton(0) || Input.GetMouseButton(1)) //gets input from either right or left mouse button
			{
				// Horizontal drag is raised to the power 1.5 and keeps its sign, so an axis value
				// of 4 adds 8 degrees per frame.
				rotationVelocity.x += Mathf.Pow(Mathf.Abs(Input.GetAxis("Mouse X")), 1.5f) * Mathf.Sign(Input.GetAxis("Mouse X"));
				rotationVelocity.y -= Input.GetAxis("Mouse Y") * 0.04f;
			}
		}

		Vector3 position = transform.position;
		position.y = transform.position.y + rotationVelocity.y;
		transform.position = position;
		transform.RotateAround(Vector3.zero, Vector3.up, rotationVelocity.x);
		// The velocity decays every frame. At 60 fps the lerp fraction is about 0.17, so the spin
		// fades out smoothly after the button is released.
		rotationVelocity = Vector2.Lerp(rotationVelocity, Vector2.zero, Time.deltaTime * 10);
		
		position = transform.position;
		position.y = Mathf.Clamp(transform.position.y, 0, 5);
		transform.position = position;
		transform.LookAt(new Vector3(0,1,0));
	}

	public virtual void  Main()
	{
	}
}
