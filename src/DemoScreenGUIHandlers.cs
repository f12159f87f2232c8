/*
 * Handles clicks on the demo screen by the name of the last hit object: two buttons load scenes,
 * both buy buttons open the same store page, and other objects are ignored.
 */
using UnityEngine;

public class DemoScreenGUIHandlers : MonoBehaviour {
    public void OnClick() {
         if(UICamera.lastHit.transform.name == "ContinueButton") {
            Application.LoadLevel("Gal");
        } else if(UICamera.lastHit.transform.name == "BuyButton") {
            Application.OpenURL("http://store.example");
        } else if(UICamera.lastHit.transform.name == "DemoButton") {
            Application.LoadLevel("DemoScreen");
        } else if(UICamera.lastHit.transform.name == "DemoBuyButton") {
            Application.OpenURL("http://store.example");
        } else {
        }
    }
}
