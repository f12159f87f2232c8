/*
 * Draws window-like GUILayout areas with an optional centered title, then calls the caller's
 * window function with id 0 so that its layout runs inside the area. Both methods share one title
 * style, which is built on first use.
 */
using UnityEngine;

public class GUIUtils {

    private static GUIStyle windowTitleFont;

    public static void MyWindow(Rect rect, GUI.WindowFunction func, string title, GUIStyle style) {
        if(windowTitleFont == null) {
            windowTitleFont = new GUIStyle();
            windowTitleFont.fontSize = 18;
            windowTitleFont.normal.textColor = Color.white;
            windowTitleFont.alignment = TextAnchor.MiddleCenter;
        }
        GUILayout.BeginArea(rect, string.Empty, style);
        if(title != null) {
            GUILayout.Label(title, windowTitleFont, GUILayout.Width(rect.width));
        }
        // The function runs while the area is open, so its GUILayout calls are laid out below the
        // title within rect.
        func(0);
        
        GUILayout.EndArea();
    }

    public static void MyWindowWithImage(Rect rect, GUI.WindowFunction func, string title, Texture image, GUIStyle style) {
        if(windowTitleFont == null) {
            windowTitleFont = new GUIStyle();
            windowTitleFont.fontSize = 18;
            windowTitleFont.normal.textColor = Color.white;
            windowTitleFont.alignment = TextAnchor.MiddleCenter;
        }
        // The image is drawn before the title and the content, so both appear over it.
        GUILayout.BeginArea(rect, string.Empty, style);

        // Inside the area, which already starts at the rect, the image is drawn from its origin.
        GUI.DrawTexture(new Rect(0, 0, rect.width, rect.height), image, ScaleMode.StretchToFill);

        if(title != null) {
            GUILayout.Label(title, windowTitleFont, GUILayout.Width(rect.width));
        }
        func(0);
        
        GUILayout.EndArea();
    }
}
