using UnityEngine;

// The bus prefab that SceneManager.StartEnding clones and drives.
public class Bus : MonoBehaviour {
}
