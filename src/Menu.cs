/*
 * Holds static settings for the creeper simulation and the editor tools, and draws a Clear button
 * near the bottom edge of the screen that raises the clearCreeper flag.
 */
using UnityEngine;

public class Menu : MonoBehaviour
{
    /// <summary>
    /// Base creeper amount; OnGUI scales it by 10 when times10 is set, or by 100 only when times10
    /// is off and times100 is on.
    /// </summary>
    public static float creeperAmt = 1f;
    public static bool times10 = true;
    public static bool clearCreeper;
    public static bool crazyBlasters;
    public static bool fireBlasters = true;
    public static bool removeUnits;
    public static bool times100;
    public static bool createParticles = true;

    public static float creeperFlow = 0.08f;

    public static float updateMod = 1f;

    public static float updateCount = 1f;

    // grid toggle
    public static bool gridMode = false;
    public static bool editMode = false;

    // Height
    public static bool height0Bool = false;

    /// <summary>
    /// In each of the height, texture and brush groups exactly one flag starts true: height2,
    /// texture0 and brush0.
    /// </summary>
    public static bool height1Bool = false;
    public static bool height2Bool = true;
    public static bool height3Bool = false;
    public static bool height4Bool = false;
    public static bool height5Bool = false;

    // Texture
    public static bool texture0Bool = true;

    public static bool texture1Bool = false;
    public static bool texture2Bool = false;
    public static bool texture3Bool = false;
    public static bool texture4Bool = false;
    public static bool texture5Bool = false;
    public static bool texture6Bool = false;
    public static bool texture7Bool = false;

    // Tool
    public static bool brush0Bool = true;

    public static bool brush1Bool = false;
    public static bool brush2Bool = false;
    public static bool brush3Bool = false;

    void Awake()
    {
    }

    // Use this for initialization
    void Start()
    {
    }

    private void Update()
    {
    }

    private void OnGUI()
    {
        GUI.contentColor = Color.black;
        GUI.contentColor = Color.white;

        // Clear Creeper Button
        if (GUI.Button(new Rect(590, Screen.height - 20 - 1, 60, 20), "Clear"))
        {
            // The flag stays set until the creeper simulation clears the creeper and resets it, so
            // the other OnGUI calls of the frame don't lose the click.
            clearCreeper = true;
        }

        // Example: creeperAmt 1 with times10 set gives 10; times100 has no effect while times10
        // stays true.
        double creeperAmtTimes = creeperAmt;
        if (times10)
        {
            creeperAmtTimes *= 10;
        }
        else if (times100)
        {
            creeperAmtTimes *= 100;
        }
    }
}
