/*
 * Both the Awaken and Skip buttons load the same scene on click; clicks on any other object are
 * ignored.
 */
using UnityEngine;

public class PreludeGUIHandlers : MonoBehaviour 
{
    public void OnClick()
    {
        if(UICamera.lastHit.transform.name == "AwakenButton")
        {
            Application.LoadLevel("Gal");
        }
        else if(UICamera.lastHit.transform.name == "SkipButton")
        {
            Application.LoadLevel("Gal");
        }
        else
        {

        }
    }
}
