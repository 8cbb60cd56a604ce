// The start: does Unity's part. It builds the game's scene in code from the stand-ins in stubs/, then reads
// commands from standard input, one a line (README), runs frames and prints the status after each.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Game
{
	public static GameController controller;
	public static PlayerControl player;
	/// <summary>
	/// Every object Build made through Make, prefabs included, so that the closing loop of Build
	/// can fill their scripts' empty fields. Copies made later by Instantiate are not in this list.
	/// </summary>
	static List<GameObject> made;

	/// <summary>
	/// The GameObject constructor puts g among Engine.roots, and setting a parent takes it out
	/// again, so only parentless objects stay roots. Build must set made before the first call.
	/// </summary>
	static GameObject Make(string name, Vector3 position, Transform parent = null, string tag = "Untagged")
	{
		var g = new GameObject(name) { tag = tag };
		if (parent)
			g.transform.parent = parent;
		g.transform.localPosition = position;
		made.Add(g);
		return g;
	}

	/// <summary>A prefab is kept out of the running scene until it is instantiated.</summary>
	static GameObject Prefab(string name, string tag = "Untagged", float triggerRadius = 0)
	{
		var g = Make(name, Vector3.zero, null, tag);
		// Engine.All does not reach objects outside roots. A prefab's scripts therefore get no
		// Awake, Start or Update, and its collider touches nothing. Instantiate adds each copy
		// back to roots with fresh awoken and started flags.
		Engine.roots.Remove(g);
		if (triggerRadius > 0)
		{
			var trigger = g.AddComponent<Collider>();
			trigger.radius = triggerRadius;
			trigger.isTrigger = true;
		}
		return g;
	}

	/// <summary>Builds a fresh scene, its settings kept in prefsFile.</summary>
	public static void Build(string prefsFile)
	{
		// First clears the engine's roots, routines, time, input and pending click. Calling Build
		// again, as each test does, therefore starts from an empty scene at frame zero.
		Engine.Reset();
		// Loads the settings before the first Step, so scripts that read PlayerPrefs in Awake or
		// Start already see the saved values.
		PlayerPrefs.Use(prefsFile);
		made = new List<GameObject>();

		var hitEffect = Prefab("HitEffect");
		hitEffect.AddComponent<ParticleControl>();
		var explosion = Prefab("Explosion");
		explosion.AddComponent<ParticleControl>();
		var enemy = Prefab("Enemy", "enemy");
		var enemyControl = enemy.AddComponent<EnemyControl>();
		enemyControl.lives = 3;
		enemyControl.hitEffect = hitEffect.transform;
		enemy.AddComponent<Animator>();
		enemy.AddComponent<CharacterController>();
		var body = enemy.AddComponent<Rigidbody>();
		body.mass = 1000;
		body.drag = 5;
		var bullet = Prefab("Bullet", "bullet", 0.3f);
		bullet.AddComponent<BulletControl>();

		var playerObject = Make("Player", Vector3.zero, null, "Player");
		player = playerObject.AddComponent<PlayerControl>();
		player.bullet = bullet.transform;
		playerObject.AddComponent<Animator>();
		playerObject.AddComponent<CharacterController>();
		// The gun starts hidden. Transform.Find still reaches an inactive child, and the player's
		// shot position relies on that.
		Make("gun", new Vector3(0.3f, 0, 0.6f), playerObject.transform).active = false;

		// Spawn points lie 11.3 units from the centre, pickup points 11.
		var spawnPoints = Make("SpawnPoints", Vector3.zero).transform;
		var pickupPoints = Make("PickupPoints", Vector3.zero).transform;
		foreach (var (x, z) in new[] { (1, 1), (-1, 1), (1, -1), (-1, -1) })
		{
			Make("SpawnPoint", new Vector3(8 * x, 0, 8 * z), spawnPoints);
			// x + z is always 2, 0 or -2, so the integer division is exact: (1, 1) gives (11, 0,
			// 0) and (1, -1) gives (0, 0, 11).
			Make("PickupPoint", new Vector3(11 * (x + z) / 2, 0, 11 * (x - z) / 2), pickupPoints);
		}

		var instructions = Make("instructions", Vector3.zero);
		instructions.AddComponent<GUITexture>();
		var controllerObject = Make("GameController", Vector3.zero);
		controller = controllerObject.AddComponent<GameController>();
		controller.enemyPrefabs = new[] { enemy.transform };
		controller.pickupPrefabs = new[] { Prefab("GunPickup", "gun", 1).transform, Prefab("LifePickup", "life", 1).transform };
		controller.spawnPoints = spawnPoints;
		controller.pickupPoints = pickupPoints;
		controller.initialEnemySpawnTime = 5;
		controller.instructions = instructions.transform;
		controller.bulletExplosionEffect = explosion.transform;
		controllerObject.AddComponent<AudioSource>().Play();

		Make("Main Camera", new Vector3(0, 2.5f, -2.75f)).AddComponent<SmoothFollow>().target = playerObject.transform;
		var buttons = Make("Buttons", Vector3.zero);
		// HitTest on this texture is true for screen points whose x and y run from 0 up to, but
		// not including, 100.
		buttons.AddComponent<GUITexture>().pixelInset = new Rect(0, 0, 100, 100);
		Make("Orbit Camera", new Vector3(0, 3, -10)).AddComponent<cameraViewObject>().guiObject = buttons;
		var lamp = Make("Lamp", new Vector3(5, 4, 5));
		lamp.AddComponent<Rigidbody>();
		lamp.AddComponent<SmoothLookAt>().target = playerObject.transform;

		// As Unity's serializer would, fills every empty sound and style with a blank one named after its field.
		foreach (var script in made.SelectMany(g => g.components.OfType<MonoBehaviour>()))
			foreach (var field in script.GetType().GetFields().Where(f => f.GetValue(script) == null))
				if (field.FieldType == typeof(AudioClip))
					field.SetValue(script, new AudioClip { name = field.Name });
				else if (field.FieldType == typeof(GUIStyle))
					field.SetValue(script, new GUIStyle { name = field.Name });
	}

	/// <summary>
	/// Runs enough whole frames to reach the given time, rounding up. For example, 0.02 s at 60
	/// frames per second is 1.2, so frames 0 and 1 run. A time of zero or less runs no frames.
	/// </summary>
	static void Frames(float seconds)
	{
		for (int i = 0; i < seconds * Application.targetFrameRate; i++)
			Engine.Step();
	}

	/// <summary>Carries out one typed command (README, "Commands").</summary>
	public static void Command(string line)
	{
		var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
			return;
		float Number(int i) => float.Parse(words[i]);
		// The words between the command and its last word, joined by single spaces. For example,
		// "axis Mouse X 1" gives name "Mouse X" and value 1.
		string name = string.Join(" ", words.Skip(1).Take(words.Length - 2));
		switch (words[0])
		{
			case "wait":
				Frames(Number(1));
				break;
			case "click":
				// The click stays pending for exactly one frame, because Step clears it after
				// OnGUI. Only a Button drawn in that frame can take it.
				GUI.click = new Vector2(Number(1), Number(2));
				Engine.Step();
				break;
			case "axis":
				// An axis keeps its value through later frames until it is set again. No frame
				// runs here.
				Input.axes[name] = Number(words.Length - 1);
				break;
			case "button":
				// The button counts as pressed only in the frame stepped here, because Step clears
				// buttonsDown at its end.
				Input.buttonsDown.Add(words[1]);
				Engine.Step();
				break;
			case "mouse":
				Input.mousePosition = new Vector3(Number(1), Number(2), 0);
				// Needs three arguments. The button counts as held only when the third is exactly
				// 1, and no frame runs.
				Input.mouseHeld = words[3] == "1";
				break;
			case "gui":
				// Lists what OnGUI drew in the last frame, because GUI.drawn is cleared and
				// refilled once per Step.
				foreach (var d in GUI.drawn)
					Console.WriteLine($"{d.kind} {d.style} {d.rect} {d.text}");
				break;
			case "objects":
				foreach (var g in Engine.All())
					Console.WriteLine($"{g.name} {g.tag} {g.transform.position} {g.transform.eulerAngles.y:F0}");
				break;
			default:
				Console.WriteLine("unknown command: " + words[0]);
				break;
		}
	}

	/// <summary>
	/// Puts time, game state, counts and flags on one line, then each non-empty drawn GUI text on
	/// its own indented line.
	/// </summary>
	public static string Status()
	{
		var music = (AudioSource)controller.GetComponent(typeof(AudioSource));
		// Time comes from the frame count, not Time.time, so t still advances while timeScale is
		// zero. For example, 180 frames print t=3.00.
		return $"t={Time.frameCount / (float)Application.targetFrameRate:F2} state={controller.gameState} lives={controller.lives}"
			+ $" enemies={controller.enemies.length} items={controller.spawnedItems.length} player={player.transform.position}"
			+ $" gun={player.hasGun} music={(music.isPlaying ? "on" : "off")} high={PlayerPrefs.GetInt("HighScore")}"
			+ string.Concat(GUI.drawn.Where(d => d.text != "").Select(d => "\n  " + d.text));
	}

	static void Main()
	{
		Build("PlayerPrefs.txt");
		// One frame runs before the first status, so every script has had Awake and Start and the
		// title screen has been drawn.
		Engine.Step();
		Console.WriteLine(Status());
		// Prints the status after each command. The loop ends when standard input reaches its end.
		for (string line; (line = Console.ReadLine()) != null; Console.WriteLine(Status()))
			Command(line);
	}
}
