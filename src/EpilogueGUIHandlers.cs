/*
 * Both the continue and skip buttons load the Results scene, and clicks on any other object do
 * nothing.
 */
using UnityEngine;

public class EpilogueGUIHandlers : MonoBehaviour {
    public void OnClick() {
         if(UICamera.lastHit.transform.name == "ContinueButton") {
            Application.LoadLevel("Results");
        } else if(UICamera.lastHit.transform.name == "SkipButton") {
            Application.LoadLevel("Results");
        } else {
        }
    }
}
