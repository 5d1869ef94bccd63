using UnityEngine;

public class SetTitleCardMode : MonoBehaviour {

    // Use this for initialization
    void Start () {
        
        // Switches the global mode to the title card as soon as this scene starts.
        Mode.ChangeToTitleCard();
	}
}
