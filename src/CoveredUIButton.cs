/*
 * Enables or disables the UIButton on this object and tints its Cover child: fully transparent
 * when enabled, white at alpha 175/255 when disabled.
 */
using UnityEngine;

public class CoveredUIButton : MonoBehaviour {
    public bool isEnabled {
        get {
            return GetComponent<UIButton>().isEnabled;
        }
        set {
            GetComponent<UIButton>().isEnabled = value;
            transform.Find("Cover").GetComponent<UIWidget>().color = value ? new Color(0f, 0f, 0f, 0f) : new Color(1f, 1f, 1f, 175f / 255f);
        }
    }
}
