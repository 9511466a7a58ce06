/*
 * Holds whether the player may move; the first one awoken is instance.
 */
using UnityEngine;

public class PlayerController : MonoBehaviour {
	public static PlayerController instance;
	public bool canMove;
	public tk2dSpriteAnimator characterAnim;

	void Awake() {
		if (!instance) instance = this;
	}
}
