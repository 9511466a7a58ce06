using UnityEngine;

public class Character : MonoBehaviour {
	// In the order of SceneManager.StartLevel's cases 0 to 6.
	public enum CharacterTypes { TallGuy, Walrus, Clown, Bar, AngryGuy, PickupArtist, Dinosaur };
	public CharacterTypes characterType;
}
