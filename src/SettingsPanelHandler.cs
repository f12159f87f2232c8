/*
 * Attaches an OnBecameVisible handler to a panel, but the handler does nothing.
 */
using UnityEngine;

public class SettingsPanelHandler : MonoBehaviour {
	void OnBecameVisible ()
	{
	}
}
