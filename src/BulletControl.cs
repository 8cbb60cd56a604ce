/*
 * Moves the bullet forward at 20 units per second and destroys it once it is more than 30 units
 * from the Player object.
 */
using System;

using UnityEngine;

[Serializable]
public class BulletControl : MonoBehaviour
{
	Transform player;

	public virtual void  Start()
	{
		player = GameObject.Find("Player").transform;
	}

	public virtual void  Update()
	{
		transform.Translate(Vector3.forward * 20 * Time.deltaTime);
		
		if(Vector3.Distance(transform.position, player.position) > 30)
			Destroy(gameObject);
	}

	public virtual void  Main()
	{
	}
}
