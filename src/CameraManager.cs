/*
 * Fades the scene by tweening the overlay's alpha over 2 seconds, to 1 to cover it and to 0 to
 * reveal it.
 */
using UnityEngine;
using Holoville.HOTween;

public class CameraManager : MonoBehaviour {
	public static CameraManager instance;
	public Transform target;
	// The black overlay in front of the scene.
	public UIPanel overlay;

	void Awake() {
		if (!instance) instance = this;
	}

	public void FadeIn() {
		HOTween.To(overlay, 2f, new TweenParms().Prop("alpha", 0));
	}

	public void FadetoBlack() {
		HOTween.To(overlay, 2f, new TweenParms().Prop("alpha", 1));
	}
}
