/*
 * Menu button handler whose Exit method quits the running application.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExitMenuItem : MonoBehaviour {

    public Button button;

	// Use this for initialization
	void Start () {
        
	}

    public void Exit(){
        
        Application.Quit();
    }
}
