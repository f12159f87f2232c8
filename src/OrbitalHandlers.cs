/*
 * Routes presses on the orbital UI to game actions by the name of the object UICamera last hit. It
 * acts only on press-down and logs any name it does not know.
 */
using UnityEngine;

public class OrbitalHandlers : MonoBehaviour {
    public void OnPress(bool isDown)
    {
        if (isDown)
        {
            if (UICamera.lastHit.transform.name == "LeaveWorldButton")
            {
                Application.LoadLevel("Galaxy");
            }
            else if (UICamera.lastHit.transform.name == "BuildButtonCommandNode0")
            {
                // Button names count from 0, while the command center methods they call count from
                // 1.
                GameSpace.instance.commandCenter.OnBuildCN1ButtonDown();
            }
            else if (UICamera.lastHit.transform.name == "BuildButtonCommandNode1")
            {
                GameSpace.instance.commandCenter.OnBuildCN2ButtonDown();
            }
            else if (UICamera.lastHit.transform.name == "BuildButtonCommandNode2")
            {
                GameSpace.instance.commandCenter.OnBuildCN3ButtonDown();
            }
            else if (UICamera.lastHit.transform.name == "ArchivedTransmissions")
            {
                // The dialog is only opened when it holds messages, since Show on an empty list
                // would hide it again at once; it restarts from the first message.
                MessageDialogManager md = UberFind.Find("UI Root (2D)", "MessageDialog").GetComponent<MessageDialogManager>();
                if (md.messages.Count > 0)
                {
                    md.currentMessage = 0;
                    md.Show();
                }
            }
            else if (UICamera.lastHit.transform.name == "WeaponFreezeFireButton")
            {
                // Each fire button first cancels the current command, then picks an orbital fire
                // mode: 1 for freeze, 2 for mass and 3 for convert.
                GameSpace.instance.commandCenter.OnCancelButtonDown();
                GameSpace.instance.commandCenter.orbitalFireMode = 1;
            }
            else if (UICamera.lastHit.transform.name == "WeaponMassFireButton")
            {
                GameSpace.instance.commandCenter.OnCancelButtonDown();
                GameSpace.instance.commandCenter.orbitalFireMode = 2;
            }
            else if (UICamera.lastHit.transform.name == "WeaponConvertFireButton")
            {
                GameSpace.instance.commandCenter.OnCancelButtonDown();
                GameSpace.instance.commandCenter.orbitalFireMode = 3;
            }
            else
            {
                Debug.Log("Unknown: " + UICamera.lastHit.transform.name);
            }
        }
    }

}
