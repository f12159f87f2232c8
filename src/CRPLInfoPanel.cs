/*
 * Shows one message panel at a time, with optional OK and Cancel buttons and a don't-show-again
 * checkbox, and queues messages that arrive while the panel is open. The static ShowInfoMessage
 * fills the panel found under the 2D UI root and gives the caller's callback to the copy of this
 * script on each of the panel's buttons. A press on a button reaches OnPressButton. That method
 * saves the checkbox choice to GameSettings, hides the panel and calls the callback with 0 for OK
 * or 1 for Cancel and Close. It then shows the next queued message, or unpauses GameSpace when no
 * message is left.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CRPLInfoPanel : MonoBehaviour {
	/// <summary>
	/// Shared by every instance; holds calls made while the panel was active, in arrival order.
	/// </summary>
	private static Queue<Message> queuedMessages = new Queue<Message>();
	public delegate void InfoPanelButtonCallback(int button);
	/// <summary>
	/// ShowInfoMessage sets this on the OK, Cancel and Close button instances; it stays null on any
	/// instance that ShowInfoMessage never touched.
	/// </summary>
	public InfoPanelButtonCallback callback;

	public static void ClearQueuedMessages() {
		queuedMessages.Clear();
	}
	
	public static void ShowInfoMessage(string message) {
		ShowInfoMessage(message, -1);
	}
	
	public static void ShowInfoMessage(string message, int dontShowAgainCheckboxID) {
		ShowInfoMessage(message, dontShowAgainCheckboxID, null, null, null);
	}
	
	/// <summary>
	/// Checks the in-memory list only; unlike ShowInfoMessage, it does not reread GameSettings
	/// first.
	/// </summary>
	public static bool WillShowInfoMessage(int dontShowAgainCheckboxID){
		return !GameSettings.dontShowAgainDialogIDs.Contains(dontShowAgainCheckboxID);
	}
	
	/// <summary>
	/// An ID of -1 means no checkbox and no suppression check; a null button text hides that
	/// button.
	/// </summary>
	public static void ShowInfoMessage(string message, int dontShowAgainCheckboxID, string okButtonText, string cancelButtonText, InfoPanelButtonCallback callback) {
		if (dontShowAgainCheckboxID != -1) {
			GameSettings.Read();
			
			if (GameSettings.dontShowAgainDialogIDs.Contains(dontShowAgainCheckboxID))
				return;
		}
		
		GameObject infoPanelGroup = UberFind.Find("UI Root (2D)", "CRPLInfoPanel");
		
		// While a message is up, the whole call is stored and replayed later from OnPressButton.
		if (infoPanelGroup.active) {
			queuedMessages.Enqueue(new Message(message, dontShowAgainCheckboxID, okButtonText, cancelButtonText, callback));
			return;
		}
		
		infoPanelGroup.SetActiveRecursively(true);
		infoPanelGroup.transform.Find("InfoMessage").GetComponent<UILabel>().text = message;
		GameObject okButton = infoPanelGroup.transform.Find("InfoOKButton").gameObject;
		GameObject cancelButton = infoPanelGroup.transform.Find("InfoCancelButton").gameObject;
	
		if (okButtonText != null) {
			NGUITools.SetActive(okButton, true);
			okButton.transform.Find("Label").GetComponent<UILabel>().text = okButtonText;
		} else {
			NGUITools.SetActive(okButton, false);
		}
		
		if (cancelButtonText != null) {
			cancelButton.transform.Find("Label").GetComponent<UILabel>().text = cancelButtonText;
			NGUITools.SetActive(cancelButton, true);
		} else {
			NGUITools.SetActive(cancelButton, false);
		}
		
		// A lone button sits centred at x = 0, two buttons split to x = -105 and 105, and with
		// neither text both buttons stay hidden.
		if (okButtonText != null && cancelButtonText == null) {
			okButton.transform.localPosition = new Vector3(0f, -20f, 0f);
		} else if (okButtonText != null && cancelButtonText != null) {
			okButton.transform.localPosition = new Vector3(-105f, -20f, 0f);
			cancelButton.transform.localPosition = new Vector3(105f, -20f, 0f);
		} else if (okButtonText == null && cancelButtonText != null) {
			cancelButton.transform.localPosition = new Vector3(0f, -20f, 0f);
		}
		
		// Every button gets this message's callback, none included, so an earlier one never answers.
		okButton.GetComponent<CRPLInfoPanel>().callback = callback;
		cancelButton.GetComponent<CRPLInfoPanel>().callback = callback;
		infoPanelGroup.transform.Find("InfoCloseButton").GetComponent<CRPLInfoPanel>().callback = callback;
		
		MetaData dontShowAgainCheckbox = infoPanelGroup.transform.Find("DontShowAgainCheckbox").GetComponent<MetaData>();
		// Unchecked on every show so a tick from the previous message does not carry over; the id
		// stored in MetaData here is what OnPressButton later saves.
		dontShowAgainCheckbox.GetComponent<UICheckbox>().isChecked = false;
		if (dontShowAgainCheckboxID != -1) {
			dontShowAgainCheckbox.Clear();
			dontShowAgainCheckbox.Add("id", dontShowAgainCheckboxID);
			NGUITools.SetActive(dontShowAgainCheckbox.gameObject, true);
		} else {
			NGUITools.SetActive(dontShowAgainCheckbox.gameObject, false);
		}
	}
	
	/// <summary>
	/// Runs on the button the script sits on; the name of UICamera.lastHit picks the action, and
	/// any other name, or no hit, does nothing.
	/// </summary>
	void OnPress(bool isDown) {
		if (isDown) {
			if (UICamera.lastHit.transform != null && UICamera.lastHit.transform.name == "InfoCloseButton")
				OnPressButton("InfoCloseButton");
			else if (UICamera.lastHit.transform != null && UICamera.lastHit.transform.name == "InfoOKButton")
				OnPressButton("InfoOKButton");
			else if (UICamera.lastHit.transform != null && UICamera.lastHit.transform.name == "InfoCancelButton")
				OnPressButton("InfoCancelButton");
		}
	}
	
	public void OnPressButton(string buttonName) {
		bool shouldCloseWindow = false;
		// -1 marks an unknown name: nothing is saved, the panel stays open and no callback runs,
		// but the queue step below still runs.
		int info = -1;
		
		if (buttonName == "InfoCloseButton") {
			info = 1; //Always "Cancel" if close button
			shouldCloseWindow = true;
		} else if (buttonName == "InfoOKButton") {
			info = 0;
			shouldCloseWindow = true;
		} else if (buttonName == "InfoCancelButton") {
			info = 1;
			shouldCloseWindow = true;
		}
		
		if (shouldCloseWindow) {
			GameObject infoPanelGroup = UberFind.Find("UI Root (2D)", "CRPLInfoPanel");
			UICheckbox dontShowAgainCheckbox = infoPanelGroup.transform.Find("DontShowAgainCheckbox").GetComponent<UICheckbox>();
			// The ID is added only when the box is ticked and carries an id, then written back so
			// later runs skip this message too.
			if (dontShowAgainCheckbox.isChecked) {
				MetaData data = dontShowAgainCheckbox.GetComponent<MetaData>();
				if (data.Get("id") != null) {
					GameSettings.Read();
					GameSettings.dontShowAgainDialogIDs.Add((int)data.Get("id"));
					GameSettings.Write();
				}
			}
			
			infoPanelGroup.SetActiveRecursively(false);
		}
		
		// The callback runs after the panel is hidden, so a ShowInfoMessage made inside it
		// displays at once instead of being queued.
		if (info != -1 && callback != null)
			callback(info);
			
		
		// Queued messages the player has just suppressed are dropped, so the rest still show.
		while (queuedMessages.Count > 0 && !WillShowInfoMessage(queuedMessages.Peek().dontShowAgainCheckboxID))
			queuedMessages.Dequeue();
		if (queuedMessages.Count > 0) {
			Message m = queuedMessages.Dequeue();
			ShowInfoMessage(m.message, m.dontShowAgainCheckboxID, m.okButtonText, m.cancelButtonText, m.callback);
		} else {
			// The game resumes only when nothing is left to show.
			if(GameSpace.instance.paused) GameSpace.instance.paused = false;
		}
	}
	
	/// <summary>
	/// Holds the arguments of a deferred ShowInfoMessage call, which are replayed unchanged.
	/// </summary>
	public class Message {
		public string message;
		public int dontShowAgainCheckboxID;
		public string okButtonText;
		public string cancelButtonText;
		public InfoPanelButtonCallback callback;
	
		
		public Message(string message, int dontShowAgainCheckboxID, string okButtonText, string cancelButtonText, InfoPanelButtonCallback callback) {
			this.message = message;
			this.dontShowAgainCheckboxID = dontShowAgainCheckboxID;
			this.okButtonText = okButtonText;
			this.cancelButtonText = cancelButtonText;
			this.callback = callback;
		}
		
	}
}
