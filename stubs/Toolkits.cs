// Stand-ins for the 2D Toolkit camera, text mesh and sprite animator, NGUI's UIPanel and the Dialoguer
// dialogue system: they keep what the game sets, and nothing is drawn.
using UnityEngine;

public class tk2dCamera : MonoBehaviour {
	public Camera ScreenCamera => GetComponent<Camera>();
}

public class tk2dTextMesh : MonoBehaviour {
	public string text;
}

public class tk2dSprite {
	public bool FlipX;
	public string spriteName;
	public void SetSprite(string name) {
		spriteName = name;
	}
}

public class tk2dSpriteAnimator : MonoBehaviour {
	public tk2dSprite Sprite = new tk2dSprite();
	public string clip;
	public bool Playing;
	public void Play() {
		Playing = true;
	}
	public void Play(string name) {
		clip = name;
		Play();
	}
	public void Stop() {
		Playing = false;
	}
}

public class UIPanel : MonoBehaviour {
	public float alpha = 1;
}

// No dialogue is started in the game's files, so there is none to end.
public static class Dialoguer {
	public static void EndDialogue() {
	}
}
