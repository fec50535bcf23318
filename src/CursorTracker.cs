using UnityEngine;

public class CursorTracker : MonoBehaviour {

    public static CursorTracker instance;

	void Awake() {
        instance = this;
    }
	
	// Update is called once per frame
	void Update () {
		// Follows the mouse in screen pixels, so dragged list items parented here follow the
		// cursor.
		transform.position = Input.mousePosition;
	}
}
