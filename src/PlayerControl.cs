using System;

using UnityEngine;

/// <summary>
/// Moves the player by input, punches and kicks, fires the gun while it is held and hands touched
/// pickups to the GameController.
/// </summary>
[Serializable]
public class PlayerControl : MonoBehaviour
{
	CharacterController controller;
	Animator animator;
	GameController gameController;
	bool dead;
	
	public bool hasGun;
	public float punchTime;
	public float kickTime;
	public float walkSpeed = 4;
	public Transform bullet;
	
	public virtual void  Start()
	{
		gameController = (GameController)GameObject.Find("GameController").GetComponent(typeof(GameController));
		controller = (CharacterController)GetComponent(typeof(CharacterController));
		animator = (Animator)GetComponent(typeof(Animator));
	}

	public virtual void  Update()
	{
		if(dead)
			return;
		
		if(punchTime > 0)
		{
			punchTime -= Time.deltaTime;
			if(punchTime <= 0)
				animator.SetBool("Punch", false);
		}
		if(kickTime > 0)
		{
			kickTime -= Time.deltaTime;
			if(kickTime <= 0)
				animator.SetBool("Kick", false);
		}
		
		Vector3 move = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));
		if(move.x != 0 || move.z != 0)
		{
			transform.rotation = Quaternion.LookRotation(move);
			controller.Move(move * walkSpeed * Time.deltaTime);
		}
		
		// A punch or kick lasts as long as an enemy's punch, and no new one starts while one runs.
		if(Input.GetButtonDown("Fire1") && hasGun)
			Instantiate(bullet, transform.Find("gun").position, transform.rotation);
		else if(Input.GetButtonDown("Fire1") && punchTime <= 0 && kickTime <= 0)
		{
			punchTime = 0.6f;
			animator.SetBool("Punch", true);
		}
		else if(Input.GetButtonDown("Fire2") && punchTime <= 0 && kickTime <= 0)
		{
			kickTime = 0.6f;
			animator.SetBool("Kick", true);
		}
	}

	public virtual void  OnTriggerEnter( Collider other  )
	{
		gameController.PickedUpItem(other.transform);
	}

	public virtual void  Death()
	{
		animator.SetBool("Death", true);
		dead = true;
	}

	public virtual void  ResetGame()
	{
		dead = false;
		hasGun = false;
		punchTime = 0;
		kickTime = 0;
		animator.SetBool("Punch", false);
		animator.SetBool("Kick", false);
		animator.SetBool("Death", false);
	}

	public virtual void  Main()
	{
	}
}
