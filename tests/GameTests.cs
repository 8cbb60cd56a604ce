/*
 * Drives the game through Game.Build and Game.Command just as typed input would, then checks game
 * state, GUI records and printed lines. The constructor sends console output to a StringWriter and
 * builds the scene with an empty settings file, so each test starts on the title screen. Count
 * reads back the ad and sound lines that the stubs print. Game, Engine, Input, GUI and PlayerPrefs
 * hold static state, which is why the assembly turns off parallel test runs. The times given in
 * the comments below are running totals of a test's waits.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test builds the start's scene afresh, with its own PlayerPrefs file, and types the start's commands.</summary>
public class GameTests
{
	/// <summary>
	/// A new temp file per test, since xUnit makes a new instance for each test. Start overwrites
	/// it with the saved settings it is given.
	/// </summary>
	readonly string prefs = Path.GetTempFileName();
	readonly StringWriter output = new StringWriter();
	GameController game => Game.controller;
	PlayerControl player => Game.player;

	public GameTests()
	{
		Console.SetOut(output);
		Start("");
	}

	void Start(string savedPrefs)
	{
		File.WriteAllText(prefs, savedPrefs);
		Game.Build(prefs);
		// A tenth of a second lets Awake and Start run and the title screen draw before a test
		// looks at it.
		Run("wait 0.1");
	}

	static void Run(params string[] commands) => Array.ForEach(commands, Game.Command);
	static string Texts => string.Join("|", GUI.drawn.Select(d => d.style + ":" + d.text));
	/// <summary>
	/// Counts printed lines equal to the text in everything written since the constructor,
	/// including lines from earlier Start calls.
	/// </summary>
	int Count(string line) => output.ToString().Split('\n').Count(l => l == line);
	/// <summary>
	/// The click lands on the play button, and 3.1 s outlasts the three-second instruction screen,
	/// so the game is in play afterwards.
	/// </summary>
	void Play() => Run("click 700 560", "wait 3.1");
	static GameObject Find(string name) => GameObject.Find(name);

	Transform Enemy(Vector3 position)
	{
		game.SpawnEnemy();
		// SpawnEnemy appends to enemies, so the last element is the one just made. It is then
		// moved to the given spot.
		var enemy = (Transform)game.enemies[game.enemies.length - 1];
		enemy.position = position;
		return enemy;
	}

	static EnemyControl Control(Transform enemy) => (EnemyControl)enemy.GetComponent(typeof(EnemyControl));
	static bool Flag(Component c, string name) => ((Animator)c.GetComponent(typeof(Animator))).GetBool(name);

	[Fact]
	public void TitleShowsButtonsAndAnInterstitialThreeSecondsLater()
	{
		Assert.Equal("title", game.gameState);
		// The title screen draws four elements, all with empty text, so only their style names
		// show.
		Assert.Equal("titleStyle:|playButtonStyle:|moreGamesButtonStyle:|musicToggleButtonStyle:", Texts);
		Assert.Equal(1, Count("ad: sdk initialised"));
		Run("wait 2.8");
		Assert.Equal(0, Count("ad: interstitial shown"));
		// No interstitial has shown by 2.9 s. By 3.1 s, together with the click at (700, 660), it
		// has shown twice.
		Run("wait 0.2", "click 700 660");
		Assert.Equal(2, Count("ad: interstitial shown"));
	}

	[Fact]
	public void MusicButtonMutesAndASavedMuteHoldsAtTheNextStart()
	{
		var music = (AudioSource)game.GetComponent(typeof(AudioSource));
		Run("click 980 40");
		Assert.False(music.isPlaying);
		// Restarts with the file that the mute click wrote, so the music starts off. Unmuting then
		// writes mute=0 back.
		Start(File.ReadAllText(prefs));
		music = (AudioSource)game.GetComponent(typeof(AudioSource));
		Assert.False(music.isPlaying);
		Run("click 980 40");
		Assert.True(music.isPlaying);
		Assert.Equal("mute=0", File.ReadAllText(prefs).Trim());
	}

	[Fact]
	public void PlayShowsTheInstructionsThreeSecondsThenPlays()
	{
		// 0.02 s is two frames, enough to enter demo with three lives while the instructions stay
		// up for three seconds.
		Run("click 700 560", "wait 0.02");
		Assert.Equal("demo", game.gameState);
		Assert.Equal(3, game.lives);
		Run("wait 2.9");
		Assert.Equal("demo", game.gameState);
		Assert.NotNull(Find("instructions"));
		Run("wait 0.2");
		Assert.Equal("play", game.gameState);
		Assert.Null(Find("instructions"));
		Assert.Contains("customScoreLabel:SCORE: 0", Texts);
	}

	[Fact]
	public void TwoEnemiesSpawnAtLeastTenUnitsFromThePlayer()
	{
		Play();
		// The player stands on the spawn point at (8, 0, 8). There is no enemy 4.8 s after Play
		// and two at 5 s, each at least 10 units from the player.
		player.transform.position = new Vector3(8, 0, 8);
		Run("wait 4.8");
		Assert.Equal(0, game.enemies.length);
		Run("wait 0.2");
		Assert.Equal(2, game.enemies.length);
		foreach (Transform enemy in game.enemies)
			Assert.True(Vector3.Distance(enemy.position, player.transform.position) >= 10);
	}

	[Fact]
	public void EnemyWalksUpAndItsPunchCostsALife()
	{
		Play();
		var enemy = Enemy(new Vector3(0, 0, 3));
		// Starting 3 units in front, the enemy closes to under 2 within a second, and by 2.6 s its
		// punch has cost one life.
		Run("wait 1");
		Assert.True(enemy.position.z < 2);
		Run("wait 1.6");
		Assert.Equal(2, game.lives);
	}

	[Fact]
	public void SteppingAwayBeforeTheWindupEndsDodgesThePunch()
	{
		Play();
		var enemy = Enemy(new Vector3(0, 0, 0.9f));
		// At 0.9 units the enemy starts its punch within 0.1 s. Moving the player 3 units away
		// before 0.6 s passes keeps all three lives.
		Run("wait 0.1");
		Assert.True(Flag(enemy, "Punch"));
		player.transform.position = new Vector3(0, 0, -3);
		Run("wait 0.6");
		Assert.Equal(3, game.lives);
	}

	[Fact]
	public void PlayerMovesAndAPunchOrKickStunsKnocksBackAndScores()
	{
		Play();
		// Half a second is 30 frames of 4 / 60 units each. The player therefore walks 2 units
		// along x and faces +x, a yaw of 90 degrees.
		Run("axis Horizontal 1", "wait 0.5", "axis Horizontal 0");
		Assert.Equal(2, player.transform.position.x, 1);
		Assert.Equal(90, player.transform.eulerAngles.y, 1);
		player.transform.position = Vector3.zero;
		var enemy = Enemy(new Vector3(0, 0, 0.9f));
		// Two frames let the new enemy start before the punch.
		Run("wait 0.02", "button Fire1");
		Assert.Equal(2, Control(enemy).lives);
		Assert.True(Flag(enemy, "Hit"));
		Assert.Contains("SCORE: 10", Texts);
		Run("wait 0.3");
		// After 0.3 s the knockback has pushed the enemy past z = 1.5.
		Assert.True(enemy.position.z > 1.5f);
		Run("wait 1");
		enemy.position = new Vector3(0, 0, 0.9f);
		Run("wait 0.02", "button Fire2");
		Assert.Equal(1, Control(enemy).lives);
		Assert.True(Flag(player, "Kick"));
	}

	[Fact]
	public void AHitDuringAStunIsIgnoredAndAnEnemyOutOfLivesIsRemoved()
	{
		Play();
		var enemy = Enemy(new Vector3(0, 0, 0.9f));
		// The kick comes 0.7 s after the punch, once the player's 0.6 s punch has ended. Lives
		// staying at 2 therefore show the enemy's stun ignoring the kick.
		Run("wait 0.02", "button Fire1", "wait 0.7");
		enemy.position = new Vector3(0, 0, 0.9f);
		Run("button Fire2");
		Assert.Equal(2, Control(enemy).lives);
		Control(enemy).lives = 1;
		Run("wait 0.7");
		enemy.position = new Vector3(0, 0, 0.9f);
		Run("button Fire1", "wait 1.9");
		// Only instantiated copies can be found, because the prefab is kept out of the scene. A
		// found HitEffect is therefore the one made for this hit.
		Assert.True(Flag(enemy, "Death"));
		Assert.NotNull(Find("HitEffect"));
		Run("wait 0.2");
		Assert.Equal(0, game.enemies.length);
		// The destroyed enemy converts to false through the stub's bool operator.
		Assert.False(enemy);
		Run("wait 1.5");
		Assert.Null(Find("HitEffect"));
	}

	[Fact]
	public void ALifePickupAppearsEveryTenSecondsAndAddsALife()
	{
		// Leaves only the life pickup, so the ten-second item must be one.
		game.pickupPrefabs = new[] { game.pickupPrefabs[1] };
		game.initialEnemySpawnTime = 0;
		Play();
		Run("wait 9.5");
		Assert.Equal(0, game.spawnedItems.length);
		Run("wait 0.6");
		var item = (Transform)game.spawnedItems[0];
		// Items sit one unit above their point, and the point lies 11 units from the centre.
		Assert.Equal(11, Vector3.Distance(item.position - Vector3.up, Vector3.zero), 1);
		player.transform.position = item.position - Vector3.up;
		Run("wait 0.1");
		Assert.Equal(4, game.lives);
		Assert.Equal(0, game.spawnedItems.length);
		Assert.Contains("SCORE: 10", Texts);
	}

	[Fact]
	public void APickupFallsBackToASpawnPointNearThePlayer()
	{
		var point = game.pickupPoints.Find("PickupPoint");
		// The only pickup point is the one under the player. Find returns the first point, (11, 0,
		// 0). The spawn points at (8, 0, ±8) are about 8.5 units from it and those at (-8, 0, ±8)
		// about 20.6, so the result must be one of the far ones.
		game.pickupLocations = new UnityScript.Lang.Array { point };
		player.transform.position = point.position;
		var location = game.FindItemSpawnPoint();
		Assert.Equal(game.spawnPoints, location.parent);
		Assert.True(Vector3.Distance(location.position, point.position) >= 10);
	}

	[Fact]
	public void TheGunFiresBulletsThatStunAndEndsFifteenSecondsAfterTheLastPickup()
	{
		game.pickupPrefabs = new[] { game.pickupPrefabs[0] };
		game.initialEnemySpawnTime = 0;
		Play();
		// Enough lives that enemy punches cannot end the run while the gun timer is tested.
		game.lives = 99;
		Run("wait 10.1");
		player.transform.position = ((Transform)game.spawnedItems[0]).position - Vector3.up;
		Run("wait 0.1");
		Assert.True(player.hasGun);
		Assert.True(player.transform.Find("gun").active);
		var enemy = Enemy(player.transform.position + new Vector3(0, 0, 6));
		Run("button Fire1", "wait 0.5");
		Assert.Equal(2, Control(enemy).lives);
		Assert.NotNull(Find("Explosion"));
		Run("wait 1.5");
		Assert.Null(Find("Bullet"));
		// The first pickup is at about 10.2 s into play and the second at about 20.2 s. Holding
		// the gun at 27.2 s is past 15 s from the first pickup. Losing it by 36.2 s is past 15 s
		// from the second.
		Run("wait 8");
		player.transform.position = ((Transform)game.spawnedItems[0]).position - Vector3.up;
		Run("wait 7");
		Assert.True(player.hasGun);
		Run("wait 9");
		Assert.False(player.hasGun);
		Assert.False(player.transform.Find("gun").active);
	}

	[Fact]
	public void PauseStopsTimeAudioAndTimersUntilPressedAgain()
	{
		Play();
		Run("click 960 50");
		// With timeScale zero, every frame's deltaTime is zero, so this timer and enemy spawning
		// must stay put through the 20 s wait.
		float itemTimer = game.gunSpawnTimer;
		Assert.Equal("paused", game.gameState);
		Assert.Equal(0, Time.timeScale);
		Assert.True(AudioListener.pause);
		Assert.Contains("instructionsStyle:", Texts);
		Run("wait 20");
		Assert.Equal(0, game.enemies.length);
		Assert.Equal(itemTimer, game.gunSpawnTimer);
		Run("click 960 50");
		Assert.Equal("play", game.gameState);
		Assert.False(AudioListener.pause);
		Run("wait 5");
		// The five-second enemy spawn time counts only unpaused time.
		Assert.Equal(2, game.enemies.length);
	}

	[Fact]
	public void HudShowsTheScoreAndOneIconPerLife()
	{
		Play();
		Assert.Equal(3, GUI.drawn.Count(d => d.style == "playerLifeStyle"));
		// One life is lost, and the next two frames draw one fewer icon.
		game.EnemyHitPlayer();
		Run("wait 0.02");
		Assert.Equal(2, GUI.drawn.Count(d => d.style == "playerLifeStyle"));
		Assert.Contains("customScoreLabel:SCORE: 0", Texts);
	}

	[Fact]
	public void GameOverSavesABeatenHighScoreAndBlinksTheScore()
	{
		Start("HighScore=5");
		Play();
		Enemy(new Vector3(0, 0, 0.9f));
		Run("wait 0.02", "button Fire1", "wait 0.7");
		// The first punch earned 10 points, beating the saved 5. One enemy punch now uses up the
		// last life.
		game.lives = 1;
		Enemy(new Vector3(0.9f, 0, 0));
		Run("wait 1");
		Assert.True(Flag(player, "Death"));
		Assert.Equal("play", game.gameState);
		Run("wait 3");
		Assert.Equal("gameover", game.gameState);
		Assert.Equal(0, game.enemies.length);
		Assert.Equal(10, PlayerPrefs.GetInt("HighScore"));
		Assert.Equal(2, Count("ad: interstitial shown"));
		// Samples the number of drawn "10" texts four times, a quarter second apart. Seeing both 1
		// and 2 shows that the score blinks.
		var labels = Enumerable.Range(0, 4).Select(_ => { Run("wait 0.25"); return GUI.drawn.Count(d => d.text == "10"); });
		Assert.Equal(new[] { 1, 2 }, labels.Distinct().OrderBy(n => n));
		Run("click 300 650");
		Assert.Equal(3, Count("ad: interstitial shown"));
		Run("click 800 650");
		Assert.Equal("demo", game.gameState);
	}

	[Fact]
	public void TheEndGameRunsOnceAndAnUnbeatenHighScoreStays()
	{
		Start("HighScore=70");
		Play();
		game.lives = 1;
		Enemy(new Vector3(0, 0, 0.9f));
		Enemy(new Vector3(0.9f, 0, 0));
		// Two enemies punching take lives below zero, yet the death sound plays only once.
		Run("wait 3");
		Assert.True(game.lives < 0);
		Assert.Equal(1, Count("sound: deathSound"));
		Run("wait 1");
		Assert.Equal(70, PlayerPrefs.GetInt("HighScore"));
		Assert.Contains("customScoreLabel:70", Texts);
		Run("click 100 650");
		Assert.Equal("title", game.gameState);
	}

	[Fact]
	public void FollowCameraStaysBehindAndEasesItsHeight()
	{
		var camera = Find("Main Camera").transform;
		player.transform.position = new Vector3(3, 2, 3);
		Run("wait 0.02");
		// Camera x follows the player, and z stays 2.75 behind it: 3 - 2.75 = 0.25.
		Assert.Equal(3, camera.position.x, 2);
		Assert.Equal(0.25f, camera.position.z, 2);
		Assert.InRange(camera.position.y, 2.51f, 3);
		((SmoothFollow)camera.GetComponent(typeof(SmoothFollow))).lookAtAngle = 7;
		Run("wait 5");
		Assert.Equal(4.5f, camera.position.y, 2);
		Assert.Equal(3, camera.position.x, 2);
		Assert.Equal(0.25f, camera.position.z, 2);
	}

	[Fact]
	public void LookAtEasesOrSnapsTowardItsTarget()
	{
		var lamp = (SmoothLookAt)Find("Lamp").GetComponent(typeof(SmoothLookAt));
		Assert.True(lamp.rigidbody.freezeRotation);
		Run("wait 2");
		// From the lamp at (5, 4, 5), the player at the origin lies along (-5, -4, -5), a yaw of
		// 225 degrees. At (5, 0, -5) the player lies straight along -z, a yaw of 180.
		Assert.Equal(225, lamp.transform.eulerAngles.y, 0);
		player.transform.position = new Vector3(5, 0, -5);
		Run("wait 0.01");
		Assert.InRange(lamp.transform.eulerAngles.y, 181, 224);
		lamp.smooth = false;
		Run("wait 0.02");
		Assert.Equal(180, lamp.transform.eulerAngles.y, 0);
	}

	[Fact]
	public void OrbitCameraTurnsOnADragHeldToHeightFiveAndIgnoresButtons()
	{
		var camera = Find("Orbit Camera").transform;
		Run("mouse 50 50 1", "axis Mouse X 1", "axis Mouse Y -10", "wait 0.5");
		// The press at (50, 50) falls inside the Buttons texture's 0 to 100 rectangle, so the
		// camera does not move.
		Assert.Equal(new Vector3(0, 3, -10).ToString(), camera.position.ToString());
		Run("mouse 500 400 1", "wait 0.5");
		Assert.True(camera.position.x < -1);
		Assert.Equal(5, camera.position.y);
		// Held at height 5 and 10 units from the point above the centre.
		Assert.Equal(10, Vector3.Distance(camera.position, new Vector3(0, 5, 0)), 2);
	}
}
