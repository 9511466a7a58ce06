/*
 * Runs the example scene through the host loop and checks the state it leaves: weather,
 * characters, level order, the ending and the lightning. The constructor reloads scene 0 for each
 * test, which destroys the previous test's non-prefab objects. Coroutines and tweens bound to
 * those objects end on the next frame because their owners or targets are gone. Time, the object
 * list, tweens and coroutines are static, so tests must run one at a time, as the assembly
 * attribute requires.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test loads scene 0 with the example's builder and drives it through SceneManager and the host's loop.
public class GameTests {
	SceneManager scene;

	public GameTests() {
		Scene.Load();
		scene = SceneManager.instance;
	}

	/// <summary>
	/// Reads SceneManager's private scenes list by reflection; the tests expect it to hold the
	/// level numbers not yet played, starting as 0 to 6.
	/// </summary>
	List<int> Levels() => (List<int>)typeof(SceneManager).GetField("scenes", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(scene);
	Color Background => scene.mainCamera.ScreenCamera.backgroundColor;
	/// <summary>
	/// Compares by distance within 0.01, since tweened positions are not exact.
	/// </summary>
	static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 0.01f, $"{actual} is not {expected}");

	// Plays the seven levels from StartGame, each until its character has come.
	List<Character.CharacterTypes> PlayLevels() {
		var met = new List<Character.CharacterTypes>();
		scene.StartGame();
		for (int i = 0; i < 7; i++) {
			if (i > 0) {
				scene.EndLevel();
				Application.Advance(5);
			}
			// Read before any frame passes: every character but the Clown is expected to be there
			// as soon as its level starts.
			bool cameAtOnce = scene.spawnedCharacter;
			Application.Advance(10);
			var type = scene.spawnedCharacter.characterType;
			Assert.Equal(type != Character.CharacterTypes.Clown, cameAtOnce);
			Assert.Equal(type == Character.CharacterTypes.Dinosaur ? "Station 27,000,000 BC" : "Station #27", scene.stationSign.text);
			Assert.Equal(type == Character.CharacterTypes.Dinosaur, scene.volcano.activeSelf);
			met.Add(type);
		}
		return met;
	}

	[Fact]
	public void LoadingTheSceneStartsTheRain() {
		Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6 }, Levels());
		Assert.Equal(Camera.main.transform, scene.rainfall.transform.parent);
		Assert.True(scene.rainfall.isPlaying && scene.rainSplashes[0].isPlaying && scene.rainObj.activeSelf && scene.lights.All(l => l.activeSelf));
		Assert.Equal("rain", AudioManager.instance.background.clip.name);
		Assert.True(scene.rat.Playing);
		var rat = scene.rat.transform.position;
		// 0.2 s rounds to 13 frames (12.8 at 64 a second).
		Application.Advance(0.2f);
		Assert.NotEqual(rat, scene.rat.transform.position);
	}

	[Fact]
	public void StartGameShowsThePlayerAndStartsALevel() {
		scene.StartGame();
		Application.Advance(10);
		Assert.True(scene.player.activeSelf && PlayerController.instance.canMove);
		Assert.False(scene.menuPanel.gameObject.activeSelf);
		Assert.Equal(0, scene.menuPanel.alpha);
		Assert.True(scene.spawnedCharacter);
	}

	[Fact]
	public void EachCharacterComesOnce() {
		Assert.Equal(7, PlayLevels().Distinct().Count());
	}

	[Fact]
	public void EachWeatherIsSetUpAndTornDownByTheNext() {
		var rain = scene.rainfall;
		// StartCoroutine runs StartLevel up to its first yield at once, so the asserts below see
		// the new weather before any frame passes.
		scene.StartCoroutine(scene.StartLevel(5));
		// The old rainfall reads false because its implicit bool is false once it is destroyed.
		Assert.False(rain || scene.rainSplashes[0].isPlaying || scene.rainObj.activeSelf || AudioManager.instance.background.isPlaying);
		Assert.True(scene.sunObj.activeSelf && scene.flyingBirds[0].Playing && !scene.lights[0].activeSelf);
		Assert.Equal(scene.sunColor, Background);
		var birds = scene.flyingBirds[0].transform.parent;
		var drift = birds.position.x + scene.cloud1.transform.position.x;
		Application.Advance(1);
		Assert.True(birds.position.x + scene.cloud1.transform.position.x < drift);

		scene.StartCoroutine(scene.StartLevel(1));
		Assert.False(scene.sunObj.activeSelf);
		Assert.True(scene.snowfall.isPlaying && scene.snowSplashes[0].isPlaying && scene.snowObj.activeSelf && scene.bunny.Playing);
		Assert.Equal(scene.snowColor, Background);
		Assert.Equal("wind", AudioManager.instance.background.clip.name);
		var still = birds.position;
		Application.Advance(1);
		Assert.Equal(still, birds.position);

		var snow = scene.snowfall;
		scene.StartCoroutine(scene.StartLevel(3));
		Assert.False(snow || scene.snowSplashes[0].isPlaying || scene.snowObj.activeSelf);
		Assert.True(scene.rainfall.isPlaying && scene.rainObj.activeSelf && scene.lights[0].activeSelf && scene.rat.Playing);
		Assert.Equal(Color.white, Background);
		Application.Advance(1);
		Assert.Contains(Background, new[] { scene.stormColor, Color.black });

		rain = scene.rainfall;
		scene.StartCoroutine(scene.StartLevel(0));
		Assert.False(rain);
		Assert.True(scene.rainfall.isPlaying && AudioManager.instance.background.isPlaying);
		Assert.Equal(scene.stormColor, Background);
	}

	[Fact]
	public void EndLevelCarriesThePlayerOffAndStartsTheNextLevel() {
		scene.StartGame();
		Application.Advance(10);
		var played = scene.spawnedCharacter;
		scene.SpawnBallAt(2, Vector3.zero);
		var balls = scene.balls;
		scene.EndLevel();
		Assert.False(PlayerController.instance.canMove || balls.Any(b => b));
		Assert.DoesNotContain((int)played.characterType, Levels());
		Assert.Equal(6, Levels().Count);
		// 4.9 s is 314 frames (313.6 rounded) and the 0.1 s below is 6 more, 320 in all, exactly 5
		// s after EndLevel; the played character must still exist after the first and be gone
		// after the second.
		Application.Advance(4.9f);
		Near(new Vector3(9.5f, 0.78f, 0), scene.player.transform.position);
		// The last argument is a precision of two decimal places.
		Assert.Equal(90, scene.player.transform.rotation.eulerAngles.z, 2);
		Assert.True(played);
		Application.Advance(0.1f);
		Assert.False(played);
		Assert.True(PlayerController.instance.canMove);
	}

	[Fact]
	public void AfterTheLastLevelThePlayerLeavesOnTheBus() {
		PlayLevels();
		var last = scene.spawnedCharacter.gameObject;
		scene.EndLevel();
		Application.Advance(5);
		Assert.False(last);
		Assert.Equal(SceneManager.WeatherTypes.Storm, scene.weatherType);
		Application.Advance(6.5f);
		var bus = GameObject.Find("Bus").transform;
		Near(new Vector3(2.5f, 0, 0), bus.position);
		Assert.True(PlayerController.instance.canMove);
		scene.FinishBus();
		Application.Advance(5);
		Near(new Vector3(12.5f, 0, 0), bus.position);
		Application.Advance(17.9f);
		Assert.Same(scene, SceneManager.instance);
		Application.Advance(0.1f);
		// A new SceneManager here means the level was reloaded, which also restores all seven
		// levels below.
		Assert.NotSame(scene, SceneManager.instance);
		scene = SceneManager.instance;
		Assert.Equal(7, Levels().Count);
	}

	// Counts the lightning flashes, three a strike, over the given game time.
	int Flashes(float seconds) {
		int flashes = 0;
		// white starts true, so a background that is already white when counting begins, as
		// StartLevel(3) leaves it, is not counted; each change into white counts one flash.
		for (var white = true; seconds > 0; seconds -= Time.deltaTime) {
			Application.Advance(Time.deltaTime);
			// Equals is used because Color defines no == operator.
			if (!white && Background.Equals(Color.white)) flashes++;
			white = Background.Equals(Color.white);
		}
		return flashes;
	}

	[Fact]
	public void LightningStrikesAgainInAStormButNotInTheRainAfter() {
		scene.StartCoroutine(scene.StartLevel(3));
		Assert.Equal(5, Flashes(61));
		scene.StartCoroutine(scene.StartLevel(0));
		Assert.Equal(0, Flashes(60));
	}

	[Fact]
	public void SetSignTextAndSpawnBallAt() {
		scene.SetSignText("Station #9");
		Assert.Equal("Station #9", scene.stationSign.text);
		scene.SpawnBallAt(3, new Vector3(0, 1, 0));
		// Three balls are expected one unit apart above the given point.
		Assert.Equal(new[] { 1f, 2f, 3f }, scene.balls.Select(b => b.transform.position.y));
	}
}
