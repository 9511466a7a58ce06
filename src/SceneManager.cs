/*
 * Runs the game's sequence of scenes. Each scene pairs one character with a weather, and scenes
 * are drawn at random from a pool without repeats. StartGame picks the first scene. EndLevel drops
 * the played scene from the pool, and FadeOut then starts another one or, once the pool is empty,
 * plays a bus ending that reloads level 0. StartWeather tears down the previous weather's
 * particles, props and background audio before it builds the new one, so weatherType must always
 * name the weather that is actually running. The rat, rabbit and bird animations loop through
 * HOTween tweens and coroutines that check weatherType to decide whether to continue.
 */
using UnityEngine;
using Holoville.HOTween;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

public class SceneManager : MonoBehaviour {
	public enum WeatherTypes { Sun, Snow, Rain, Storm };
	/// <summary>
	/// Only the first Awake assigns this, so a later SceneManager never replaces it.
	/// </summary>
	public static SceneManager instance;
	public GameObject ballPrefab;
	private bool blackoutActive;
	public Character characterPrefab;
	private int currentScene;
	public GameObject[] hangingLights;
	public GameObject[] lights;
	public tk2dCamera mainCamera;
	public UIPanel menuPanel;
	public GameObject player;
	public ParticleSystem[] rainSplashes;
	public ParticleSystem rainfall;
	/// <summary>
	/// Scene numbers not yet played. Awake fills it, EndLevel removes from it, and FadeOut starts
	/// the ending when it is empty.
	/// </summary>
	private List<int> scenes;
	public Color snowColor;
	public ParticleSystem[] snowSplashes;
	public ParticleSystem snowfall;
	[System.NonSerialized]
	public Character spawnedCharacter;
	/// <summary>
	/// Captured in Awake before any weather recolours the camera; BlackoutOff restores it.
	/// </summary>
	private Color startColor;
	public tk2dTextMesh stationSign;
	public Color stormColor;
	public Color sunColor;
	/// <summary>
	/// StartWeather tears down whatever this names, so at Start the serialized inspector value must
	/// match what is really active.
	/// </summary>
	public WeatherTypes weatherType;
	public Bus bus;
	public tk2dSpriteAnimator[] flyingBirds;
	public tk2dSpriteAnimator groundBird;
	public tk2dSpriteAnimator bunny;
	public tk2dSpriteAnimator rat;
	public GameObject snowObj;
	public GameObject sunObj;
	public GameObject rainObj;
	public GameObject cloud1;
	public GameObject cloud2;
	public ParticleSystem rainfallPrefab;
	public ParticleSystem snowfallPrefab;
	public GameObject volcano;
	/// <summary>
	/// The spawned instance of the bus prefab; StartEnding sets it, and MoveBus and FinishBus
	/// depend on it.
	/// </summary>
	private Bus _bus;

	void Awake() {
		if (!instance) instance = this;
		startColor = mainCamera.ScreenCamera.backgroundColor;
		// Turns off 2D physics contacts between layers 8 and 9.
		Physics2D.IgnoreLayerCollision(8, 9);
		// The pool is built from the largest enum value, not the member count. Example: a largest
		// value of 6 gives nums {0,1,2,3,4,5,6}, which are seven scenes matching StartLevel's
		// cases 0 to 6.
		var enums = (Character.CharacterTypes[])System.Enum.GetValues(typeof(Character.CharacterTypes));
		var count = (int)enums.Max();
		var nums = new int[count + 1];
		for (int i = 0; i < count+1; i++) {
			nums[i] = i;
		}
		scenes = nums.ToList();
	}

	public void StartGame() {
		player.SetActive(true);
		PlayerController.instance.canMove = true;
		CameraManager.instance.FadeIn();
		// Slides the camera to y = 0 over 5 seconds and keeps its x and z.
		HOTween.To(mainCamera.transform, 5f, new TweenParms().Prop("position", new Vector3 (mainCamera.transform.position.x, 0, mainCamera.transform.position.z)));
		HOTween.To(menuPanel, 0.5f, new TweenParms().Prop("alpha", 0).OnComplete(delegate {
			menuPanel.gameObject.SetActive(false);
		}));
		// With integer arguments the upper bound is exclusive, so the index runs from 0 to
		// Count-1.
		currentScene = scenes[Random.RandomRange(0, scenes.Count)];
		StartCoroutine(StartLevel(currentScene));
	}
	public void EndLevel() {
		PlayerController.instance.characterAnim.Stop();
		PlayerController.instance.characterAnim.Sprite.FlipX = true;
		PlayerController.instance.canMove = false;
		PlayerController.instance.collider2D.isTrigger = true;
		// The player first rises to y = 2 in 0.5 s. Over the next 2 s it moves to (9.5, 0.78, 0)
		// while turning 90 degrees about z; the true flag makes the rotation relative. It ends on
		// a fixed walk frame.
		var endSequence = new Sequence();
		endSequence.Append(HOTween.To(player.transform, 0.5f, new TweenParms().Prop("position", new Vector3(player.transform.position.x,  2, player.transform.position.z))));
		endSequence.Append(HOTween.To(player.transform, 2f, new TweenParms().Prop("position", new Vector3(9.5f, 0.78f, 0)).Prop("rotation", new Vector3(0,0,90), true).OnComplete(delegate {
			PlayerController.instance.characterAnim.Sprite.SetSprite("GuyWalk/2");
		})));
		endSequence.Play();
		// Scene numbers are unique, so removing by value drops exactly the scene just played.
		scenes.Remove(currentScene);
		//killing the dialogue is most important
		try {
			// Any exception here is swallowed, so the ball cleanup and the fade below still run.
			Dialoguer.EndDialogue();
		} catch {}
		//destroy all the balls if there are some
		if (balls != null && balls.Length > 0) {
			foreach (GameObject ball in balls) {
				Destroy(ball);
			}
		}
		StartCoroutine(FadeOut());
	}

	/// <summary>
	/// Waits 5 seconds after fading to black, then draws the next scene. With the pool empty it
	/// removes the last character and starts the ending, which assumes spawnedCharacter exists.
	/// </summary>
	IEnumerator FadeOut() {
		CameraManager.instance.FadetoBlack();
		yield return new WaitForSeconds(5f);
		if (scenes.Count > 0) {
			currentScene = scenes[Random.RandomRange(0, scenes.Count)];
			StartCoroutine(StartLevel(currentScene));
		} else {
			Destroy(spawnedCharacter.gameObject);
			StartEnding();
		}	
	}

	void StartEnding() {
		//in this ending sequence, the player jumps on the bus as it drives by and the game ends as the player drives off
		StartWeather(WeatherTypes.Storm);
		// Spawned off screen at x = -15; MoveBus later drives it in.
		_bus = Instantiate(bus, new Vector3 (-15,0,0), Quaternion.identity) as Bus;
		_bus.name = "Bus";
		CameraManager.instance.FadeIn();
		// Brings the player back to y = 0 and rotation zero, undoing EndLevel's 90-degree turn,
		// and only then hands control to MoveBus.
		HOTween.To(player.transform, 2f, new TweenParms().Prop("position", new Vector3(player.transform.position.x,  0, player.transform.position.z)).Prop("rotation", Vector3.zero).OnComplete(delegate {
			MoveBus();
		}));
	}
	
	void MoveBus() {
		PlayerController.instance.canMove = true;
		PlayerController.instance.characterAnim.Sprite.FlipX = false;
		// The bus reaches x = 2.5 after 4 seconds while the player can move again.
		HOTween.To(_bus.transform, 4f, new TweenParms().Prop("position", new Vector3(2.5f, 0, 0)));
	}
	
	/// <summary>
	/// Clearing the camera target lets the bus drive 10 units further right (a relative move,
	/// easing in cubically) without the camera following, and then restart runs.
	/// </summary>
	public void FinishBus() {
		PlayerController.instance.characterAnim.Stop();
		CameraManager.instance.target = null;
		PlayerController.instance.characterAnim.Sprite.FlipX = true;
		HOTween.To(_bus.transform, 5f, new TweenParms().Prop("position", new Vector3(10f, 0,0), true).Ease(EaseType.EaseInCubic).OnComplete(() => restart()));
	}
	/// <summary>
	/// The clown spawned here is not stored in spawnedCharacter. About 18 seconds later, level 0
	/// reloads and rebuilds the whole scene.
	/// </summary>
	void restart() {
		SpawnCharacter(Character.CharacterTypes.Clown);
		StartCoroutine(reset());
	}
	IEnumerator reset() {
		yield return new WaitForSeconds(10f);
		CameraManager.instance.FadetoBlack();
		yield return new WaitForSeconds(8f);
		Application.LoadLevel(0);
	}

	/// <summary>
	/// Undoes EndLevel's changes to the player (trigger collider, rotation, height) and removes the
	/// previous character before setting up scene i. A number with no case only resets the player.
	/// </summary>
	public IEnumerator StartLevel(int i) {
		volcano.SetActive(false);
		CameraManager.instance.FadeIn();
		player.SetActive(true);
		player.collider2D.isTrigger = false;
		PlayerController.instance.canMove = true;
		player.transform.localRotation = Quaternion.identity;
		player.transform.position = new Vector3 (player.transform.position.x, 0f, player.transform.position.z);
		if (spawnedCharacter != null) Destroy(spawnedCharacter.gameObject);
		switch (i) {
			case 0: //tall guy, rain
				StartWeather(WeatherTypes.Rain);
				spawnedCharacter = SpawnCharacter(Character.CharacterTypes.TallGuy);
				SetSignText("Station #27");
				break;		
			case 1: //walrus, snow
				StartWeather(WeatherTypes.Snow);
				spawnedCharacter = SpawnCharacter(Character.CharacterTypes.Walrus);
				SetSignText("Station #27");
				break;	
			case 2: //clown, rain
				StartWeather(WeatherTypes.Rain);
				// The coroutine pauses here, so the clown appears 10 seconds after the rain
				// begins.
				yield return new WaitForSeconds(10f);
				spawnedCharacter = SpawnCharacter(Character.CharacterTypes.Clown);
				SetSignText("Station #27");
				break;
			case 3: //weird bar guy, storm
				StartWeather(WeatherTypes.Storm);
				spawnedCharacter = SpawnCharacter(Character.CharacterTypes.Bar);
				SetSignText("Station #27");
				break;
			case 4: //stabby angry guy, snow
				StartWeather(WeatherTypes.Snow);
				spawnedCharacter = SpawnCharacter(Character.CharacterTypes.AngryGuy);
				SetSignText("Station #27");
				break;
			case 5: //pick-up artist, sun
				StartWeather(WeatherTypes.Sun);
				spawnedCharacter = SpawnCharacter(Character.CharacterTypes.PickupArtist);
				SetSignText("Station #27");
				// The flying birds already started in StartWeather(Sun); this switches them to the
				// named clip.
				foreach(tk2dSpriteAnimator bird in instance.flyingBirds) {
					bird.Play("AirBird");
				}
				break;
			case 6: //dinosaur, sun
				StartWeather(WeatherTypes.Sun);
				spawnedCharacter = SpawnCharacter(Character.CharacterTypes.Dinosaur);
				SetSignText("Station 27,000,000 BC");
				volcano.SetActive(true);
				foreach(tk2dSpriteAnimator bird in instance.flyingBirds) {
					bird.Play("Pterodactyl");
				}
				break;
		}
		yield return null;
	}

	/// <summary>
	/// The menu opens on rain; StartWeather first tears down the serialized weatherType.
	/// </summary>
	public void Start() {
		StartWeather(WeatherTypes.Rain);
	}

	void ToggleLights(bool val) {
		foreach (GameObject light in lights) {
			light.SetActive(val);
		}
	}

	Character SpawnCharacter(Character.CharacterTypes type) {
		// The type is written onto the prefab itself so the clone copies it; the prefab keeps the
		// last type used.
		characterPrefab.characterType = type;
		return Instantiate(characterPrefab, Vector3.zero, Quaternion.identity) as Character;
	}

	void StartStorm() {
		mainCamera.GetComponent<Camera>().backgroundColor = stormColor;
		ToggleLights(true);
		// A fresh rain system is parented to the main camera, turned 90 degrees about x, and
		// placed at (6.4, 8, 10.1). It is stored in rainfall so the next StartWeather can destroy
		// it.
		var rain = Instantiate(rainfallPrefab) as ParticleSystem;
		rain.transform.parent = Camera.main.transform;
		rain.transform.localRotation = Quaternion.Euler(new Vector3(90, 0, 0));
		rain.transform.localPosition = new Vector3(6.4f, 8, 10.1f);
		rain.Play();
		rainfall = rain;
		foreach (ParticleSystem splash in rainSplashes) {
			splash.Play();
		}
		AudioManager.instance.PlayClipTo(AudioManager.instance.rain, AudioManager.instance.background, 1f, true, false);
		// Starts the lightning loop, which repeats only while weatherType is still Storm.
		StartCoroutine(TriggerLightning());
	}

	void StartRain() {
		var rain = Instantiate(rainfallPrefab) as ParticleSystem;
		rain.transform.parent = Camera.main.transform;
		rain.transform.localRotation = Quaternion.Euler(new Vector3(90, 0, 0));
		rain.transform.localPosition = new Vector3(6.4f, 8, 10.1f);
		rain.Play();
		rainfall = rain;
		// Plain rain uses the same sky colour as the storm but has no lightning.
		mainCamera.GetComponent<Camera>().backgroundColor = stormColor;
		ToggleLights(true);
		rainfall.Play();
		foreach (ParticleSystem splash in rainSplashes) {
			splash.Play();
		}
		AudioManager.instance.PlayClipTo(AudioManager.instance.rain, AudioManager.instance.background, 1f, true, false);
	}

	void StartSnow() {
		// Same placement as the rain system, stored in snowfall for later teardown.
		var snow = Instantiate(snowfallPrefab) as ParticleSystem;
		snow.transform.parent = Camera.main.transform;
		snow.transform.localRotation = Quaternion.Euler(new Vector3(90, 0, 0));
		snow.transform.localPosition = new Vector3(6.4f, 8, 10.1f);
		snow.Play();
		snowfall = snow;
		mainCamera.GetComponent<Camera>().backgroundColor = snowColor;
		ToggleLights(false);
		snowfall.Play();
		foreach (ParticleSystem splash in snowSplashes) {
			splash.Play();
		}
		AudioManager.instance.PlayClipTo(AudioManager.instance.wind, AudioManager.instance.background, 1.0f, true, true);
	}

	void StartWeather(WeatherTypes type) {
		// Clearing this stops Update from drifting the birds and clouds under any new weather. The
		// first switch reads the old weatherType and the second builds the new one.
		birdsFlying = false;
		switch (weatherType) {
			case WeatherTypes.Rain:
				Destroy(rainfall.gameObject);
				foreach (ParticleSystem splash in rainSplashes) {
					splash.Stop();
				}
				rainObj.SetActive(false);
				AudioManager.instance.background.Stop();
				break;
			case WeatherTypes.Storm:
				Destroy(rainfall.gameObject);
				foreach (ParticleSystem splash in rainSplashes) {
					splash.Stop();
				}
				rainObj.SetActive(false);
				AudioManager.instance.background.Stop();
				break;
			case WeatherTypes.Snow:
				Destroy(snowfall.gameObject);
				// Destroy takes effect at the end of the frame, so the object still exists when
				// Stop is called.
				snowfall.Stop();
				foreach (ParticleSystem splash in snowSplashes) {
					splash.Stop();
				}
				snowObj.SetActive(false);
				break;
			case WeatherTypes.Sun:
				sunObj.SetActive(false);
				break;
		}
		switch (type) {
			case WeatherTypes.Sun:
				ToggleLights(false);
				sunObj.SetActive(true);
				mainCamera.GetComponent<Camera>().backgroundColor = sunColor;
				AnimFlyingBirds();
				break;
			case WeatherTypes.Snow:
				StartSnow();
				AnimRabbit();
				snowObj.SetActive(true);
				break;
			case WeatherTypes.Storm:
				rainObj.SetActive(true);
				StartStorm();
				AnimRat();
				break;
			case WeatherTypes.Rain:
				StartRain();
				AnimRat();
				rainObj.SetActive(true);
				break;
		}
		// Assigned last because the teardown switch above had to read the previous weather.
		weatherType = type;
	}

	void AnimRat() {
		// An integer Range(0, 2) gives 0 or 1; 0 sends the rat left (-1) with its sprite
		// unflipped.
		var dir = Random.Range(0, 2);
		if (dir == 0) {
			dir = -1;
			rat.Sprite.FlipX = false;
		} else {
			dir = 1;
			rat.Sprite.FlipX = true;
		}
		// A new walk ends the one before it, so only one walk chain runs.
		StopCoroutine("FinishRat");
		HOTween.Kill(rat.transform);
		rat.Play();
		// SpeedBased turns 10 into a speed in units per second. Example: a roll of 12 to the right
		// moves +12 and takes 1.2 seconds. The distance ranges from 3 to 14.
		HOTween.To(rat.transform, 10f, new TweenParms().NewProp("position", new Vector3(Random.Range(3, 15)*dir, 0f, 0f), true).SpeedBased().OnComplete(delegate {
			StartCoroutine("FinishRat");
		}));
	}
	/// <summary>
	/// The rat walks again only while the renderer of its "Tiled Sprite" child is disabled and the
	/// weather is Rain or Storm. The renderer is checked both before and after the wait.
	/// </summary>
	IEnumerator FinishRat() {
		rat.Stop();
		if (!rat.transform.FindChild("Tiled Sprite").renderer.enabled) {
			if (weatherType == WeatherTypes.Rain || weatherType == WeatherTypes.Storm) {
				// Integer bounds give a pause of 1 to 6 whole seconds.
				yield return new WaitForSeconds(Random.Range(1, 7));
				if (!rat.transform.FindChild("Tiled Sprite").renderer.enabled) {
					AnimRat();
				}
			}
		}
		yield return null;
	}

	/// <summary>
	/// Set by AnimFlyingBirds and cleared by every StartWeather call.
	/// </summary>
	bool birdsFlying;
	void AnimFlyingBirds() {
		birdsFlying = true;
		foreach(tk2dSpriteAnimator bird in flyingBirds) {
			bird.Play();
		}
	}
	void Update() {
		//bit of a hack, but I want the birds to overlap properly
		if (birdsFlying) {
			// Moving the first bird's parent carries every bird under it left at 3 units per
			// second. The clouds drift apart at 2 units per second left and 3 right; this needs
			// flyingBirds to be non-empty.
			flyingBirds[0].transform.parent.Translate(Vector3.left * Time.deltaTime * 3);
			cloud1.transform.Translate(Vector3.left * Time.deltaTime * 2);
			cloud2.transform.Translate(Vector3.right * Time.deltaTime * 3);
		}
	}

	/// <summary>
	/// Works like AnimRat, but moves 3 to 6 units at speed 7 and keeps looping only while the
	/// weather is Snow.
	/// </summary>
	void AnimRabbit() {
		var dir = Random.Range(0, 2);
		if (dir == 0) {
			dir = -1;
			bunny.Sprite.FlipX = false;
		} else {
			dir = 1;
			bunny.Sprite.FlipX = true;
		}
		StopCoroutine("FinishRabbit");
		HOTween.Kill(bunny.transform);
		bunny.Play();
		HOTween.To(bunny.transform, 7f, new TweenParms().NewProp("position", new Vector3(Random.Range(3, 7)*dir, 0f, 0f), true).SpeedBased().OnComplete(delegate {
			StartCoroutine("FinishRabbit");
		}));
	}
	IEnumerator FinishRabbit() {
		bunny.Stop();
		// Resets the sprite to its first frame so the paused rabbit does not freeze mid-step.
		bunny.Sprite.SetSprite("BunnyAnim/0");
		if (weatherType == WeatherTypes.Snow) {
			yield return new WaitForSeconds(Random.Range(1, 7));
			AnimRabbit();
		}
		yield return null;
	}

	IEnumerator TriggerLightning() {
		AudioManager.instance.PlayClipOneShotTo(AudioManager.instance.thunder, AudioManager.instance.environment, 1f, false);
		// Clears the last strike's blackout by restoring the camera's starting colour before the
		// flashes.
		if (blackoutActive) BlackoutOff();
		// Shakes one hanging light chosen at random; the integer bounds keep the index inside the
		// array.
		HOTween.Shake(hangingLights[Random.RandomRange(0, hangingLights.Length)].transform, 2f, new TweenParms().Prop("rotation", Quaternion.Euler(new Vector3(0, 0, 90))), 0.45f, 0.12f);
		mainCamera.GetComponent<Camera>().backgroundColor = Color.white;
		yield return new WaitForSeconds(0.3f);
		mainCamera.GetComponent<Camera>().backgroundColor = stormColor;
		yield return new WaitForSeconds(0.15f);
		mainCamera.GetComponent<Camera>().backgroundColor = Color.white;
		yield return new WaitForSeconds(0.15f);
		mainCamera.GetComponent<Camera>().backgroundColor = stormColor;
		yield return new WaitForSeconds(0.15f);
		mainCamera.GetComponent<Camera>().backgroundColor = Color.white;
		yield return new WaitForSeconds(0.15f);
		// Range(0, 4) yields 0 to 3, so a blackout follows one strike in four. The sky then stays
		// black until the next strike.
		int rand = Random.Range(0, 4);
		if (rand == 1) {
			blackoutActive = BlackoutOn();
		} else {
			mainCamera.GetComponent<Camera>().backgroundColor = stormColor;
		}
		// The next strike comes after 45 to 59 whole seconds, and only if the storm still lasts.
		yield return new WaitForSeconds(Random.Range(45, 60));
		if (weatherType == WeatherTypes.Storm) StartCoroutine(TriggerLightning());
	}

	/// <summary>
	/// Each helper returns the new blackout state so the caller can store it in blackoutActive.
	/// </summary>
	bool BlackoutOn() {
		mainCamera.GetComponent<Camera>().backgroundColor = Color.black;
		return true;
	}
	bool BlackoutOff() {
		mainCamera.GetComponent<Camera>().backgroundColor = startColor;
		return false;
	}

	public void SetSignText(string text) {
		stationSign.text = text;
	}
	[System.NonSerialized]
	public GameObject[] balls;
	/// <summary>
	/// Stacks val balls one unit apart upward from vect; for example, val 3 at y = 1 gives y = 1, 2
	/// and 3. The array is replaced, so EndLevel destroys only the balls from the latest call.
	/// </summary>
	public void SpawnBallAt(int val, Vector3 vect) {
		balls = new GameObject[val];
		for (int i = 0; i < val; i++) {
			balls[i] = Instantiate(ballPrefab, new Vector3(vect.x, vect.y+i, vect.z), Quaternion.identity) as GameObject;
		}
	}
}
