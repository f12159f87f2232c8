using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's OK/Cancel message box on the "InfoPanel" object, the same as CRPLInfoPanel. The
/// component sits on the panel's buttons; the static methods drive the one shared panel and
/// queue messages while it is visible.
/// </summary>
public class InfoPanel : MonoBehaviour
{
	/// <summary>
	/// Static, so it outlives scene changes until ClearQueuedMessages is called.
	/// </summary>
	private static Queue<Message> queuedMessages = new Queue<Message>();
	public delegate void InfoPanelButtonCallback(int button);
	public InfoPanelButtonCallback callback;
	
	public static void ClearQueuedMessages()
	{
		queuedMessages.Clear();
	}
	
	public static void ShowInfoMessage(string message)
	{
		ShowInfoMessage(message, -1);
	}
	
	public static void ShowInfoMessage(string message, int dontShowAgainCheckboxID)
	{
		ShowInfoMessage(message, dontShowAgainCheckboxID, null, null, null);
	}
	
	/// <summary>
	/// With no button texts the panel shows only its close button. An ID other than -1 adds the
	/// "don't show again" checkbox, and a message whose ID was saved is not shown at all.
	/// </summary>
	public static void ShowInfoMessage(string message, int dontShowAgainCheckboxID, string okButtonText, string cancelButtonText, InfoPanelButtonCallback callback)
	{
		if(dontShowAgainCheckboxID != -1)
		{
			GameSettings.Read();
			if(GameSettings.dontShowAgainDialogIDs.Contains(dontShowAgainCheckboxID))
			{
				return;
			}
		}
		
		GameObject infoPanelGroup = UberFind.Find("UI Root (2D)", "InfoPanel");
		
		if(infoPanelGroup.active)
		{
			queuedMessages.Enqueue(new Message(message, dontShowAgainCheckboxID, okButtonText, cancelButtonText, callback));
			return;
		}
		
		infoPanelGroup.SetActiveRecursively(true);
		infoPanelGroup.transform.Find("InfoMessage").GetComponent<UILabel>().text = message;
		GameObject okButton = infoPanelGroup.transform.Find("InfoOKButton").gameObject;
		GameObject cancelButton = infoPanelGroup.transform.Find("InfoCancelButton").gameObject;
		
		if(okButtonText != null)
		{
			NGUITools.SetActive(okButton, true);
			okButton.transform.Find("Label").GetComponent<UILabel>().text = okButtonText;
		}
		else
		{
			NGUITools.SetActive(okButton, false);
		}
		
		if(cancelButtonText != null)
		{
			cancelButton.transform.Find("Label").GetComponent<UILabel>().text = cancelButtonText;
			NGUITools.SetActive(cancelButton, true);
		}
		else
		{
			NGUITools.SetActive(cancelButton, false);
		}
		
		if(okButtonText != null && cancelButtonText == null)
		{
			okButton.transform.localPosition = new Vector3(0f, -20f, 0f);
		}
		else if(okButtonText != null && cancelButtonText != null)
		{
			okButton.transform.localPosition = new Vector3(-105f, -20f, 0f);
			cancelButton.transform.localPosition = new Vector3(105f, -20f, 0f);
		}
		else if(okButtonText == null && cancelButtonText != null)
		{
			cancelButton.transform.localPosition = new Vector3(0f, -20f, 0f);
		}
		
		// Every button gets this message's callback, so one left from an earlier message never
		// answers this one.
		okButton.GetComponent<InfoPanel>().callback = callback;
		cancelButton.GetComponent<InfoPanel>().callback = callback;
		Transform closeButton = infoPanelGroup.transform.Find("InfoCloseButton");
		if(closeButton != null)
		{
			closeButton.GetComponent<InfoPanel>().callback = callback;
		}
		
		MetaData dontShowAgainCheckbox = infoPanelGroup.transform.Find("DontShowAgainCheckbox").GetComponent<MetaData>();
		dontShowAgainCheckbox.Clear();
		if(dontShowAgainCheckboxID != -1)
		{
			dontShowAgainCheckbox.Add("id", dontShowAgainCheckboxID);
			dontShowAgainCheckbox.GetComponent<UICheckbox>().isChecked = false;
			NGUITools.SetActive(dontShowAgainCheckbox.gameObject, true);
		}
		else
		{
			NGUITools.SetActive(dontShowAgainCheckbox.gameObject, false);
		}
	}
	
	void OnPress(bool isDown)
	{
		if(isDown && UICamera.lastHit.transform != null)
		{
			string name = UICamera.lastHit.transform.name;
			if(name == "InfoCloseButton" || name == "InfoOKButton" || name == "InfoCancelButton")
			{
				OnPressButton(name);
			}
		}
	}
	
	/// <summary>
	/// 0 means OK and 1 means Cancel or Close. The panel is hidden before the callback runs, so a
	/// message shown from the callback appears at once; queued messages follow.
	/// </summary>
	public void OnPressButton(string buttonName)
	{
		int info = -1;
		if(buttonName == "InfoCloseButton")
		{
			info = 1;
		}
		else if(buttonName == "InfoOKButton")
		{
			info = 0;
		}
		else if(buttonName == "InfoCancelButton")
		{
			info = 1;
		}
		if(info == -1)
		{
			return;
		}
		
		GameObject infoPanelGroup = UberFind.Find("UI Root (2D)", "InfoPanel");
		Transform checkboxTransform = infoPanelGroup.transform.Find("DontShowAgainCheckbox");
		if(checkboxTransform.gameObject.active && checkboxTransform.GetComponent<UICheckbox>().isChecked)
		{
			object id = checkboxTransform.GetComponent<MetaData>().Get("id");
			if(id != null)
			{
				GameSettings.Read();
				GameSettings.dontShowAgainDialogIDs.Add((int)id);
				GameSettings.Write();
			}
		}
		infoPanelGroup.SetActiveRecursively(false);
		
		InfoPanelButtonCallback cb = callback;
		callback = null;
		if(cb != null)
		{
			cb(info);
		}
		
		// Queued messages the player has just suppressed are dropped, so the rest still show.
		while(queuedMessages.Count > 0 && GameSettings.dontShowAgainDialogIDs.Contains(queuedMessages.Peek().dontShowAgainCheckboxID))
		{
			queuedMessages.Dequeue();
		}
		if(queuedMessages.Count > 0)
		{
			Message m = queuedMessages.Dequeue();
			ShowInfoMessage(m.message, m.dontShowAgainCheckboxID, m.okButtonText, m.cancelButtonText, m.callback);
		}
	}
	
	public class Message
	{
		public string message;
		public int dontShowAgainCheckboxID;
		public string okButtonText;
		public string cancelButtonText;
		public InfoPanelButtonCallback callback;
		
		public Message(string message, int dontShowAgainCheckboxID, string okButtonText, string cancelButtonText, InfoPanelButtonCallback callback)
		{
			this.message = message;
			this.dontShowAgainCheckboxID = dontShowAgainCheckboxID;
			this.okButtonText = okButtonText;
			this.cancelButtonText = cancelButtonText;
			this.callback = callback;
		}
	}
}
