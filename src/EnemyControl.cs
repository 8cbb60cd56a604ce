/*
 * Drives one enemy that chases the player, punches when within one unit, and reports each contact
 * to GameController, which decides whether to call Stunned. Update runs one of four timer-driven
 * modes in priority order: dying, stunned, mid-punch or chasing. Stunned starts either the stun
 * timer or the death timer. When the death timer runs out, GameController.RemoveEnemy destroys the
 * enemy.
 */
using System;

using UnityEngine;

[Serializable]
public class EnemyControl : MonoBehaviour
{
	Transform player;
	CharacterController controller;
	Animator animator;
	GameController gameController;
	
	float stunTime;
	float deathTime;
	float punchTime;
	
	/// <summary>
	/// Stunned decrements this and starts death only when it reaches exactly zero. With 2 lives,
	/// the first hit stuns and the second kills.
	/// </summary>
	public float lives;
	public float walkSpeed = 1.2f;
	
	public AudioClip hitSound;
	public Transform hitEffect;
	public AudioClip attackSound;
	
	public virtual void  Start()
	{
		gameController = (GameController)GameObject.Find("GameController").GetComponent(typeof(GameController));
		player = GameObject.Find("Player").transform;
		controller = (CharacterController)GetComponent(typeof(CharacterController));
		animator = (Animator)GetComponent(typeof(Animator));
	}

	public virtual void  Update()
	{
		if(deathTime > 0)
		{
			deathTime -= Time.deltaTime;
			if(deathTime <= 0)
				gameController.RemoveEnemy(transform);
		}
		else if(stunTime > 0)
		{
			stunTime -= Time.deltaTime;
			if(stunTime <= 0)
				animator.SetBool("Hit", false);
		}
		else
		{
			if(punchTime > 0)
			{
				punchTime -= Time.deltaTime;
				if(punchTime <= 0.3f)
					animator.SetBool("Punch", false);
				// This branch is entered only while punchTime was positive at the start of the
				// frame. So the damage check runs once per punch, on the frame the 0.6 s timer
				// crosses zero, and only if the player is still within one unit.
				if(punchTime <= 0 && Vector3.Distance(player.position, transform.position) < 1)
					gameController.EnemyHitPlayer();
			}
			else
			{
				transform.LookAt(player);
				Quaternion rotation = transform.rotation;
				rotation.z = 0;
				transform.rotation = rotation;
				if(Vector3.Distance(player.position, transform.position) < 1)
				{
					animator.SetBool("Ready", true);
					punchTime = 0.6f;
					animator.SetBool("Punch", true);
						
					AudioSource.PlayClipAtPoint(attackSound, transform.position);
				}
				else
				{
					transform.Translate(Vector3.forward * Time.deltaTime * walkSpeed);
					animator.SetBool("Ready", false);
					animator.SetBool("Punch", false);
				}
			}
		}
	}
	public virtual void  OnCollisionStay( Collision collision  )
	{
		gameController.EnemyHitSomething(transform, collision.transform);
	}

	public virtual void  OnTriggerStay( Collider other  )
	{
		gameController.EnemyHitSomething(transform, other.transform);
	}

	/// <summary>
	/// A hit during stun or dying is ignored, so one stun costs at most one life.
	/// </summary>
	public virtual void  Stunned()
	{
		if(stunTime > 0 || deathTime > 0)
			return;
		AudioSource.PlayClipAtPoint(hitSound, transform.position);
		//particle effect
		Instantiate(hitEffect, transform.position, transform.rotation);
		lives--;
		if(lives == 0) //if enemy runs out of hit points
		{
			deathTime = 2;
			animator.SetBool("Death", true);
		}
		else
		{
			stunTime = 1;
			animator.SetBool("Hit", true);
		}
	}

	public virtual void  Main()
	{
	}
}
