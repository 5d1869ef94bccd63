using UnityEngine;

public class SetMenuSceneGameMode : MonoBehaviour {

    // Use this for initialization
    void Start () {

        // Switches the global mode to the menu scene as soon as this scene starts.
        Mode.ChangeToMenuScene();
	}
}
