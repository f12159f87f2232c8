using UnityEngine;

/// <summary>
/// The Gal scene's message panel ("UI Root (2D)/SystemMessage"): one line of text, closed by its
/// CloseSystemMessageButton.
/// </summary>
public class SystemMessage : MonoBehaviour
{
	public UILabel label;
	
	public static void Show(string text)
	{
		GameObject go = UberFind.Find("UI Root (2D)", "SystemMessage");
		SystemMessage sm = go.GetComponent<SystemMessage>();
		sm.label.text = text;
		NGUITools.SetActive(go, true);
	}
	
	public void SetInactive()
	{
		NGUITools.SetActive(gameObject, false);
	}
}
