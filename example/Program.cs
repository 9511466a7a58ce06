/*
 * Sets invariant culture so numbers parse and print with a dot, builds scene 0, then runs one
 * command per input line until input ends. Each command either advances game time or goes through
 * Call to a SceneManager method found by reflection. Show prints the state after each success,
 * while a failure prints its error and skips Show.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

// The game's start: does the host's part for scene 0 and plays it from standard input, a line at a time.
// `wait N` advances N seconds of game time; any other line calls a public method of SceneManager.
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
Scene.Load();
string line;
while ((line = Console.ReadLine()) != null) {
	var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
	if (words.Length == 0) continue;
	try {
		if (words[0] == "wait") {
			Application.Advance(float.Parse(words[1]));
		} else {
			Call(words);
		}
	} catch (Exception e) {
		// Invoke wraps a thrown exception in TargetInvocationException, so the inner one carries
		// the method's own message.
		Console.WriteLine($"cannot do '{line}': {(e.InnerException ?? e).Message}");
		continue;
	}
	Show();
}

static void Call(string[] words) {
	var scene = SceneManager.instance;
	var method = typeof(SceneManager).GetMethod(words[0], BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly) ?? throw new ArgumentException("no such method");
	var args = new List<object>();
	int k = 1;
	// Arguments are taken in parameter order: a string takes every word left, a Vector3 three
	// floats, anything else one int; for example SpawnBallAt 3 0 1 0 gives 3 and (0, 1, 0).
	foreach (var parameter in method.GetParameters()) {
		var type = parameter.ParameterType;
		if (type == typeof(string)) {
			args.Add(string.Join(" ", words.Skip(k)));
			k = words.Length;
		} else if (type == typeof(Vector3)) {
			args.Add(new Vector3(float.Parse(words[k]), float.Parse(words[k + 1]), float.Parse(words[k + 2])));
			k += 3;
		} else {
			args.Add(int.Parse(words[k++]));
		}
	}
	if (k != words.Length) throw new ArgumentException("wrong arguments");
	// An IEnumerator result runs as a coroutine on the scene: now up to its first yield, then on
	// later waits.
	if (method.Invoke(scene, args.ToArray()) is IEnumerator routine) scene.StartCoroutine(routine);
}

// One line of what the screen would show.
static void Show() {
	var scene = SceneManager.instance;
	var character = scene.spawnedCharacter ? scene.spawnedCharacter.characterType.ToString() : "none";
	var bus = GameObject.Find("Bus");
	var background = AudioManager.instance.background;
	Console.WriteLine($"t={Time.time:0.00} sign=\"{scene.stationSign.text}\" weather={scene.weatherType} character={character}"
		+ $" balls={scene.balls?.Count(b => b) ?? 0} player={scene.player.transform.position} canMove={PlayerController.instance && PlayerController.instance.canMove}"
		+ $" menu={scene.menuPanel.gameObject.activeSelf} bus={(bus ? bus.transform.position.ToString() : "none")}"
		+ $" background={scene.mainCamera.ScreenCamera.backgroundColor} overlay={CameraManager.instance.overlay.alpha:0.00} sound={(background.isPlaying ? background.clip.name : "none")}");
}
