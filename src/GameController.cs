/*
 * Runs the round: it gathers spawn and pickup points, spawns enemies and pickups on timers, keeps
 * score, lives and the high score, and draws the title, play, pause and game-over screens with the
 * immediate-mode GUI. gameState becomes "demo" when ResetGame runs and "play" after the
 * three-second instruction fade. The pause button switches between "play" and "paused", and the
 * state becomes "gameover" three seconds after lives run out. EnemyControl reports contacts
 * through EnemyHitSomething and punches through EnemyHitPlayer. Pickups arrive through
 * PickedUpItem, and ResetWorld destroys everything tracked in enemies and spawnedItems.
 */
using System;

using Boo.Lang.Runtime;
using Boo.Lang;
using UnityEngine;
using UnityScript.Lang;
using System.Collections;

[Serializable]
public class GameController : MonoBehaviour
{
	Transform player;
	PlayerControl playerControl;
	
	public Transform[] enemyPrefabs;
	public int lives;
	
	public Transform spawnPoints;
	public Transform pickupPoints;
	
	/// <summary>
	/// Start fills this with the child transforms of spawnPoints, and FindSpawnPoint picks from it
	/// at random.
	/// </summary>
	public UnityScript.Lang.Array spawnLocations = new UnityScript.Lang.Array();
	/// <summary>
	/// Start fills this with the child transforms of pickupPoints, and FindItemSpawnPoint picks
	/// from it at random.
	/// </summary>
	public UnityScript.Lang.Array pickupLocations = new UnityScript.Lang.Array();
	
	/// <summary>
	/// Every spawned enemy is added here so that ResetWorld can destroy it later. RemoveEnemy takes
	/// out the entry of an enemy that dies.
	/// </summary>
	public UnityScript.Lang.Array enemies = new UnityScript.Lang.Array();
	public UnityScript.Lang.Array spawnedItems = new UnityScript.Lang.Array();
	/// <summary>
	/// Sets the seconds between enemy waves. Each wave spawns two enemies, and the countdown then
	/// restarts from this value.
	/// </summary>
	public float initialEnemySpawnTime;
	private float enemySpawnTime;
	public Transform bulletExplosionEffect;
	
	public Transform[] pickupPrefabs;
	/// <summary>
	/// Holds the seconds left with the gun. PickedUpItem sets it to 15, and when it reaches zero
	/// Update hides the gun and clears hasGun.
	/// </summary>
	private float gunTimer = 0.0f;
	public AudioClip gunPickupSound;
	
	/// <summary>
	/// Counts the seconds until the next pickup appears. ResetGame and every spawn set it back to
	/// 10.
	/// </summary>
	public float gunSpawnTimer;
	
	public AudioClip itemSpawnSound;
	
	public string gameState;
	/// <summary>
	/// While this is positive, Update only counts it down and skips all other logic. This lets the
	/// death play for 3 seconds before ActualEndGame runs.
	/// </summary>
	public float endGameTimer;
	
	public GUIStyle instructionsStyle;
	public GUIStyle pauseButtonStyle;
	private float instructionsFadeTime = 3;
	
	public GUIStyle titleStyle;
	public GUIStyle playButtonStyle;
	public GUIStyle moreGamesButtonStyle;
	public GUIStyle musicToggleButtonStyle;
	
	public GUIStyle gameOverStyle;
	public GUIStyle playAgainButtonStyle;
	public GUIStyle freeGamesButtonStyle;
	public GUIStyle customPlayAgainButton;
	public GUIStyle customFreeGamesButton;
	public GUIStyle customHomeButton;
	public GUIStyle playerLifeStyle;
	
	/// <summary>
	/// The endless loop at the end of Start flips this every 0.5 s, which makes the game-over score
	/// blink.
	/// </summary>
	private bool displayLabel;
	private int highScore;
	private int score;
	public GUIStyle customScoreLabel;
	public Vector3 playerOriginalPosition;
	
	public Transform instructions;
	
	public AudioClip loseLifeSound;
	public AudioClip clickSound;
	public AudioClip deathSound;
	public AudioClip lifeSound;
	public AudioClip gameStartSound;
		
	public virtual void  Awake()
	{
		Application.targetFrameRate = 60;
	}

	/// <summary>
	/// Runs as a coroutine. It does all setup first, shows an interstitial 3 seconds later, and
	/// then loops forever.
	/// </summary>
	public virtual IEnumerator Start()
	{
		player = GameObject.Find("Player").transform;
		playerControl = (PlayerControl)player.GetComponent(typeof(PlayerControl));
		
		{
			// Enumerating a Transform yields its direct children, so each child of spawnPoints
			// becomes a spawn location. The coerce step casts each element to Transform.
			var enumerator = UnityRuntimeServices.GetEnumerator(spawnPoints);
			while (enumerator.MoveNext())
			{
				object current = enumerator.Current;
				if (!(current is Transform))
				{
					current = RuntimeServices.Coerce(current, typeof(Transform));
				}
				var spawnLocation = current as Transform;
				spawnLocations.Add(spawnLocation);
				UnityRuntimeServices.Update(enumerator, spawnLocation);
			}
		}
		
		{
			var enumerator = UnityRuntimeServices.GetEnumerator(pickupPoints);
			while (enumerator.MoveNext())
			{
				object current = enumerator.Current;
				if (!(current is Transform))
				{
					current = RuntimeServices.Coerce(current, typeof(Transform));
				}
				var pickupLocation = current as Transform;
				pickupLocations.Add(pickupLocation);
				UnityRuntimeServices.Update(enumerator, pickupLocation);
			}
		}
		
		// Scales the font once against a 1024-pixel-wide screen: a size of 40 becomes 80 at width
		// 2048.
		customScoreLabel.fontSize = (int)(customScoreLabel.fontSize * (Screen.width / 1024f));
		
		playerOriginalPosition = player.position;
		
		// pixelInset is a struct, so the copy is changed and then assigned back. This stretches
		// the instructions overlay to the full screen.
		Rect pixels = instructions.guiTexture.pixelInset;
		pixels.width = Screen.width;
		instructions.guiTexture.pixelInset = pixels;
		
		pixels.height = Screen.height;
		instructions.guiTexture.pixelInset = pixels;
	
		// A stored mute value of 1 pauses this object's audio source. If the key is missing, the
		// audio keeps playing.
		if(PlayerPrefs.HasKey("mute") && PlayerPrefs.GetInt("mute") == 1)
			((AudioSource)GetComponent(typeof(AudioSource))).Pause();
		
		highScore = PlayerPrefs.GetInt("HighScore");
		gameState = "title";
		
		AppLovin.InitializeSdk();
		
		yield return new WaitForSeconds(3);
		AppLovin.ShowInterstitial();
		
		while(true)
		{
			displayLabel = true;
			yield return new WaitForSeconds(0.5f);
			displayLabel = false;
			yield return new WaitForSeconds(0.5f);
		}
	}

	public virtual void  ResetWorld()
	{
		{
			// slice(0) iterates over a copy, so removing each entry from enemies inside the loop
			// does not disturb the enumeration.
			var enumerator = UnityRuntimeServices.GetEnumerator(enemies.slice(0));
			while (enumerator.MoveNext())
			{
				object current = enumerator.Current;
				if (!(current is Transform))
				{
					current = RuntimeServices.Coerce(current, typeof(Transform));
				}
				var enemy = current as Transform;
				enemies.Remove(enemy);
				UnityRuntimeServices.Update(enumerator, enemy);
				Destroy(enemy.gameObject);
				UnityRuntimeServices.Update(enumerator, enemy);
			}
		}
		
		{
			var enumerator = UnityRuntimeServices.GetEnumerator(spawnedItems.slice(0));
			while (enumerator.MoveNext())
			{
				object current = enumerator.Current;
				if (!(current is Transform))
				{
					current = RuntimeServices.Coerce(current, typeof(Transform));
				}
				var item = current as Transform;
				spawnedItems.Remove(item);
				UnityRuntimeServices.Update(enumerator, item);
				Destroy(item.gameObject);
				UnityRuntimeServices.Update(enumerator, item);
			}
		}
		
		playerControl.ResetGame();
	}

	/// <summary>
	/// Both the title play button and the game-over play-again button call this. It clears the
	/// world and starts a fresh round in "demo" with 3 lives, a score of 0, the gun hidden and the
	/// player moved to this object's position.
	/// </summary>
	public virtual void  ResetGame()
	{
		ResetWorld();
		
		instructions.active = true;
		gameState = "demo";
		score = 0;
		lives = 3;
		gunTimer = 0;
		gunSpawnTimer = 10;
		instructionsFadeTime = 3;
		enemySpawnTime = initialEnemySpawnTime;
		AudioSource.PlayClipAtPoint(gameStartSound, transform.position);
		//spawn player at center
		player.position = transform.position;
		player.Find("gun").active = false;
	}

	public virtual void  Update()
	{
		// The instructions count down only in "demo". When they expire, the overlay is hidden and
		// play begins.
		if(instructionsFadeTime > 0 && gameState == "demo")
		{
			instructionsFadeTime -= Time.deltaTime;
			if(instructionsFadeTime <= 0)
			{
				instructions.active = false;
				gameState = "play";
			}
		}
		
		if(endGameTimer > 0)
		{
			endGameTimer -= Time.deltaTime;
			if(endGameTimer <= 0)
			{
				ActualEndGame();
			}
			return;
		}
		
		// Pickups, gun expiry and enemy waves advance only in "play". Pausing also sets timeScale
		// to 0, which stops deltaTime.
		if(gameState != "play")
			return;
		
		if(gunSpawnTimer > 0)
		{
			gunSpawnTimer -= Time.deltaTime;
			// When the timer crosses zero, one random pickup prefab appears one unit above the
			// chosen point, and the timer restarts at 10.
			if(gunSpawnTimer <= 0)
			{
				//spawn items at random places
				Transform item = (Transform)UnityEngine.Object.Instantiate(pickupPrefabs[UnityEngine.Random.Range(0, pickupPrefabs.Length)], FindItemSpawnPoint().position + Vector3.up, transform.rotation);
				
				spawnedItems.Add(item);
				AudioSource.PlayClipAtPoint(itemSpawnSound, transform.position); //play sound effect
				gunSpawnTimer = 10;
			}
		}
		
		if(gunTimer > 0)
		{
			gunTimer -= Time.deltaTime;
			if(gunTimer <= 0)
			{
				playerControl.hasGun = false;
				player.Find("gun").active = false;
			}
		}
		
		if(enemySpawnTime > 0)
		{
			enemySpawnTime -= Time.deltaTime;
			// Each time the countdown expires, two enemies spawn at once and the countdown starts
			// again from initialEnemySpawnTime.
			if(enemySpawnTime <= 0)
			{
				//spawn 2 enemies
				SpawnEnemy();
				SpawnEnemy();
				
				enemySpawnTime = initialEnemySpawnTime;
			}
		}
	}

	public virtual void  EnemyHitSomething( Transform enemy, Transform thingHit )
	{
		// By C# precedence this reads as (player contact while kicking or punching) or any bullet
		// contact, so a plain touch of the player does nothing here.
		if(thingHit.tag == "Player" && (playerControl.kickTime > 0 || playerControl.punchTime > 0) || thingHit.tag == "bullet")
		{
			((EnemyControl)enemy.GetComponent("EnemyControl")).Stunned();
			// The negative force pushes the enemy backward along its own forward axis. A bullet
			// pushes half as hard and also leaves an explosion effect.
			if(thingHit.tag == "Player")
				enemy.rigidbody.AddRelativeForce(Vector3.forward * -10000);
			
			if(thingHit.tag == "bullet")
			{
				enemy.rigidbody.AddRelativeForce(Vector3.forward * -5000);
				Instantiate(bulletExplosionEffect, enemy.position, transform.rotation);
			}
			
			score += 10;
		}
	}

	public virtual Transform FindItemSpawnPoint()
	{
		Transform randomLocation = pickupLocations[UnityEngine.Random.Range(0, pickupLocations.length)] as Transform;
		// A pickup point within 10 units of the player is replaced by the result of
		// FindSpawnPoint, which draws from the enemy spawn locations.
		if(Vector3.Distance(randomLocation.position, player.position) < 10) //inelegant!
			randomLocation = FindSpawnPoint();
		
		return randomLocation;
	}

	public virtual Transform FindSpawnPoint()
	{
		Transform randomLocation = spawnLocations[UnityEngine.Random.Range(0, spawnLocations.length)] as Transform;
		// If the pick is within 10 units of the player, it draws again by recursion until the
		// chosen point is at least 10 units away.
		if(Vector3.Distance(randomLocation.position, player.position) < 10) //inelegant!
			randomLocation = FindSpawnPoint();
		
		return randomLocation;
	}

	public virtual void  SpawnEnemy()
	{
		Transform spawnLocation = FindSpawnPoint();
		Transform enemy = (Transform)UnityEngine.Object.Instantiate(enemyPrefabs[UnityEngine.Random.Range(0, enemyPrefabs.Length)], spawnLocation.position, transform.rotation);
		
		enemies.Add(enemy);
	}

	/// <summary>
	/// EnemyControl calls this when its death timer runs out.
	/// </summary>
	public virtual void  RemoveEnemy( Transform enemy )
	{
		enemies.Remove(enemy);
		UnityEngine.Object.Destroy(enemy.gameObject);
	}

	public virtual void  PickedUpItem( Transform item )
	{
		// A "gun" pickup gives 15 seconds with the gun and a "life" pickup gives an extra life.
		// Both add 10 points. Items with any other tag are ignored and stay in the scene.
		if(item.tag == "gun")
		{
			gunTimer = 15;
			playerControl.hasGun = true;
			player.Find("gun").active = true;
			
			AudioSource.PlayClipAtPoint(gunPickupSound, transform.position);
			
			spawnedItems.Remove(item);
			Destroy(item.gameObject);
			score += 10;
		}
		else if(item.tag == "life")
		{
			score += 10;
			lives++;
			
			AudioSource.PlayClipAtPoint(lifeSound, transform.position);
			
			spawnedItems.Remove(item);
			Destroy(item.gameObject);
		}
	}

	public virtual void  EnemyHitPlayer()
	{
		lives--;
		AudioSource.PlayClipAtPoint(loseLifeSound, transform.position);
		// Every punch takes a life, but EndGame starts only once. The endGameTimer check blocks
		// repeats during the 3 s countdown, and the state check blocks it outside "play".
		if(lives <= 0 && endGameTimer <= 0 && gameState == "play")
		{
			EndGame();
		}
	}

	public virtual void  EndGame()
	{
		endGameTimer = 3;
		playerControl.Death();
		
		AudioSource.PlayClipAtPoint(deathSound, transform.position); //play sound effect
	}

	public virtual void  ActualEndGame()
	{
		gameState = "gameover";
		ResetWorld();
		// Writes the score when no high score is stored or when the stored one is lower. A tie
		// keeps the old value.
		if((PlayerPrefs.HasKey("HighScore") && PlayerPrefs.GetInt("HighScore") < score) || !PlayerPrefs.HasKey("HighScore"))
		{
			PlayerPrefs.SetInt("HighScore", score);
			highScore = score;
		}
		PlayerPrefs.Save();
		AppLovin.ShowInterstitial();
	}

	public virtual void  OnGUI()
	{
		if(gameState == "paused" || gameState == "play")
		{
			// Sizes are scaled from a 2048×1536 reference layout. Screen.width is an int, so 191 *
			// Screen.width / 2048 uses integer division: at width 1000 the button is 93 pixels
			// wide.
			if(GUI.Button(new Rect(Screen.width - 210.1f * Screen.width / 2048, 9.4f * Screen.height / 1536, 191 * Screen.width / 2048, 188 * Screen.height / 1536), string.Empty, pauseButtonStyle))
			{
				if(gameState == "paused")
				{
					gameState = "play";
					Time.timeScale = 1;
					instructions.active = false;
					AudioListener.pause = false;
				}
				else if(gameState == "play")
				{
					gameState = "paused";
					instructions.active = true;
					// Time.timeScale 0 freezes every deltaTime-driven timer and movement, and
					// AudioListener.pause silences all audio until play resumes.
					Time.timeScale = 0;
					AudioListener.pause = true;
				}
				AudioSource.PlayClipAtPoint(clickSound, transform.position);
			}
			
			//label
			GUI.Box(new Rect(Screen.width * 0.02f,  Screen.height * 0.02f, 400 * Screen.width / 1024f, 60 * Screen.width / 1024f), "SCORE: " + score, customScoreLabel);
		
			for(int i = 0; i < lives;i ++)
			{
				// Life icons start at the screen centre and step right by 165 reference units. At
				// width 2048, the third life (i = 2) sits at x = 1024 + 330 = 1354.
				Rect destination = new Rect(Screen.width/2f + i * 110 * 1.5f * Screen.width/2048, 0 * Screen.width/2048, 160 * Screen.width/2048, 160 * Screen.height/1536);
				GUI.Box(destination, string.Empty, playerLifeStyle);
			}
			
			// The instructions overlay is drawn while paused or while the fade timer is still
			// positive.
			if(gameState == "paused" || instructionsFadeTime > 0 )
				GUI.Box(new Rect(0, 0, Screen.width, Screen.height), string.Empty, instructionsStyle);
		}
		
		if(gameState == "title")
		{
			GUI.Box(new Rect(0, 0, Screen.width * 2 / 3, Screen.height * 2 / 3), string.Empty, titleStyle);
			
			if(GUI.Button(new Rect(1217 * Screen.width/2048, 1072 * Screen.height/1536, 300 * Screen.width/1024, 66 * Screen.height/768), string.Empty, playButtonStyle))
			{
				ResetGame();
				AudioSource.PlayClipAtPoint(clickSound, transform.position);
			}
				
			if(GUI.Button(new Rect(1217 * Screen.width/2048, 1280 * Screen.height /1536, 300 * Screen.width/1024, 66 * Screen.height/768), string.Empty, moreGamesButtonStyle))
			{
				AudioSource.PlayClipAtPoint(clickSound, transform.position);
				AppLovin.ShowInterstitial();
			}
			
			if(GUI.Button(new Rect(Screen.width - 132f * Screen.width/2048, 7.8f * Screen.height /1536, 120 * Screen.width/2048, 156 * Screen.height/1536), string.Empty, musicToggleButtonStyle))
			{
				// A value of 1 means muted. A missing key counts as unmuted, so the first press
				// mutes.
				if(PlayerPrefs.HasKey("mute") && PlayerPrefs.GetInt("mute") == 1)
				{
					PlayerPrefs.SetInt("mute", 0);
					PlayerPrefs.Save();
					((AudioSource)GetComponent(typeof(AudioSource))).Play();
				}
				else if(PlayerPrefs.HasKey("mute") && PlayerPrefs.GetInt("mute") == 0 || !PlayerPrefs.HasKey("mute"))
				{
					PlayerPrefs.SetInt("mute", 1);
					PlayerPrefs.Save();
					((AudioSource)GetComponent(typeof(AudioSource))).Pause();
				}
			}
		}
		
		if(gameState == "gameover")
		{
			GUI.Box(new Rect(0, 0, Screen.width, Screen.height), string.Empty, gameOverStyle);
				
			//label
			if(displayLabel)
				GUI.Label(new Rect(656 * Screen.width/1024, 518 * Screen.height/768, 400 * Screen.width/1536, 100 * Screen.height/2048), string.Empty + score, customScoreLabel);
			
			// The high score label is always drawn, while the score label above it blinks with
			// displayLabel.
			GUI.Label(new Rect(656 * Screen.width/1024, 388 * Screen.height/768, 400 * Screen.width/1536, 100 * Screen.height/2048), string.Empty + highScore, customScoreLabel);
			
			if(GUI.Button(new Rect(Screen.width * 0.6f,  Screen.height * 0.78f, 400 * Screen.width/1024, 100 * Screen.width/1024), string.Empty, customPlayAgainButton))
			{
				ResetGame();
				AudioSource.PlayClipAtPoint(clickSound, transform.position);
			}
				
			if(GUI.Button(new Rect(Screen.width * 0.2f,  Screen.height * 0.78f, 400 * Screen.width/1024, 100 * Screen.width/1024), string.Empty, customFreeGamesButton))
			{
				AppLovin.ShowInterstitial();
				AudioSource.PlayClipAtPoint(clickSound, transform.position);
			}
			
			if(GUI.Button(new Rect(Screen.width * 0.05f, Screen.height * 0.75f, 128 * Screen.width/1024, 128 * Screen.width/1024), string.Empty, customHomeButton))
			{
				// Returns to the title without calling ResetWorld, because ActualEndGame has
				// already cleared the world.
				gameState = "title";
				AppLovin.ShowInterstitial();
				AudioSource.PlayClipAtPoint(clickSound, transform.position);
			}
		}
	}

	public virtual void  Main()
	{
	}
}
