/*
 * Destroys its game object three seconds after Start, counting the time down frame by frame.
 */
using System;

using UnityEngine;

[Serializable]
public class ParticleControl : MonoBehaviour
{
	private float deathTimer;
	
	public virtual void  Start()
	{
		deathTimer = 3;
	}

	public virtual void  Update()
	{
		deathTimer -= Time.deltaTime;
		if(deathTimer <= 0)
			Destroy(gameObject);
	}

	public virtual void  Main()
	{
	}
}
