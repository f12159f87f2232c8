/*
 * Galaxy scene handler whose Update, OnClick and quit hooks are empty; its LoadLevel coroutine
 * stops audio, waits 0.35 s and loads the given scene.
 */
using UnityEngine;

public class GalaxyGUIHandlers : MonoBehaviour {
    /// <summary>
    /// Nothing reads or sets this flag.
    /// </summary>
    private static bool appQuit = false;

    private void Update() {
    }

    public void OnClick() {
    }

    private System.Collections.IEnumerator LoadLevel(string level) {
        AudioController.StopAll(0.3f);
        yield return new WaitForSeconds(0.35f);
        Application.LoadLevel(level);
    }

    private void OnApplicationQuit() {
    }
}
