/*
 * Creates scene 0's objects in code and wires them into the fields of SceneManager, the camera,
 * audio and player. Load queues level 0 and steps one frame. At the end of that frame the host
 * destroys non-prefab objects, runs Build, wakes every object, then calls each behaviour's Start.
 * Objects flagged as prefabs are created too but stay out of the scene until cloned.
 */
using UnityEngine;

// Builds scene 0 as the inspector holds it. Objects have no art.
public static class Scene {
	// Registers the builder for level 0 and loads it.
	public static void Load() {
		Application.levels[0] = Build;
		Application.LoadLevel(0);
		// LoadLevel only queues the level; without this frame nothing is built and no Awake has
		// run when Load returns.
		Application.Advance(Time.deltaTime);
	}

	/// <summary>
	/// No Awake runs here; Load wakes everything after Build returns, so all the wiring below is
	/// done first.
	/// </summary>
	static T Add<T>(string name, bool prefab = false) where T : Component, new() {
		return new GameObject(name) { prefab = prefab }.AddComponent<T>();
	}

	static GameObject[] Objects(string name, int count) {
		var objects = new GameObject[count];
		for (int i = 0; i < count; i++) objects[i] = new GameObject(name + " " + i);
		return objects;
	}

	static void Build() {
		var cameraManager = Add<CameraManager>("Main Camera");
		cameraManager.gameObject.AddComponent<Camera>().backgroundColor = new Color(0.1f, 0.1f, 0.2f);
		cameraManager.overlay = Add<UIPanel>("Overlay");
		cameraManager.overlay.alpha = 0;
		var player = new GameObject("Player");
		// Inactive objects are not woken, so PlayerController's Awake, and with it
		// PlayerController.instance, waits until the player is activated.
		player.SetActive(false);
		player.AddComponent<Collider2D>();
		player.AddComponent<PlayerController>().characterAnim = player.AddComponent<tk2dSpriteAnimator>();
		var audio = Add<AudioManager>("Audio");
		audio.background = audio.gameObject.AddComponent<AudioSource>();
		audio.environment = audio.gameObject.AddComponent<AudioSource>();
		audio.rain = new AudioClip { name = "rain" };
		audio.wind = new AudioClip { name = "wind" };
		audio.thunder = new AudioClip { name = "thunder" };

		var scene = Add<SceneManager>("SceneManager");
		// Put beside the Camera because ScreenCamera looks the Camera up on its own object.
		scene.mainCamera = cameraManager.gameObject.AddComponent<tk2dCamera>();
		scene.menuPanel = Add<UIPanel>("Menu");
		scene.player = player;
		scene.ballPrefab = new GameObject("Ball") { prefab = true };
		scene.characterPrefab = Add<Character>("Character", true);
		scene.bus = Add<Bus>("Bus", true);
		scene.rainfallPrefab = Add<ParticleSystem>("Rainfall", true);
		scene.snowfallPrefab = Add<ParticleSystem>("Snowfall", true);
		scene.lights = Objects("Light", 2);
		scene.hangingLights = Objects("Hanging light", 2);
		scene.rainSplashes = new[] { Add<ParticleSystem>("Rain splash") };
		scene.snowSplashes = new[] { Add<ParticleSystem>("Snow splash") };
		scene.stationSign = Add<tk2dTextMesh>("Station sign");
		scene.snowColor = new Color(0.8f, 0.85f, 0.9f);
		scene.stormColor = new Color(0.2f, 0.2f, 0.3f);
		scene.sunColor = new Color(0.5f, 0.8f, 1f);
		var birds = new GameObject("Flying birds");
		// The tests track the birds' movement through this shared parent.
		scene.flyingBirds = new[] { Add<tk2dSpriteAnimator>("Bird 0"), Add<tk2dSpriteAnimator>("Bird 1") };
		foreach (var bird in scene.flyingBirds) bird.transform.parent = birds.transform;
		scene.groundBird = Add<tk2dSpriteAnimator>("Ground bird");
		scene.bunny = Add<tk2dSpriteAnimator>("Bunny");
		scene.rat = Add<tk2dSpriteAnimator>("Rat");
		Add<Renderer>("Tiled Sprite").transform.parent = scene.rat.transform;
		scene.snowObj = new GameObject("Snow");
		scene.sunObj = new GameObject("Sun");
		scene.rainObj = new GameObject("Rain");
		scene.cloud1 = new GameObject("Cloud 1");
		scene.cloud2 = new GameObject("Cloud 2");
		scene.volcano = new GameObject("Volcano");
	}
}
