/*
 * Each frame, shows the pixel size for the typed width and height, using the same formula as
 * SetDimensions.
 */
using System;
using UnityEngine;
public class PixelSizeScript : MonoBehaviour
{
    private UIInput widthInput;
    private UIInput heightInput;
    private UILabel label;

	// Use this for initialization
	void Start ()
	{
        // GameObject.Find returns only active objects, so both inputs must be active when Start
        // runs.
        widthInput = GameObject.Find("InputWidth").GetComponent<UIInput>();
        heightInput = GameObject.Find("InputHeight").GetComponent<UIInput>();
        label = GetComponent<UILabel>();
	}
	
	// Update is called once per frame
	void Update ()
	{
        try
        {
            // Empty, non-numeric or overflowing input makes int.Parse throw, and the label falls
            // back to empty brackets.
            int width = int.Parse(widthInput.text);
            int height = int.Parse(heightInput.text);
            int wReal = width * 8;
            int hReal = height * 8 + 96;
            label.text = "Screen Res: (" + wReal.ToString() + "x" + hReal.ToString() + ")";
        }
        catch (Exception)
        {
            label.text = "Screen Res: ()";
        }
	}
}
