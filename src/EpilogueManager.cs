/*
 * Plays a timed text sequence. FixedUpdate counts ticks and calls ShowText to spawn each caption
 * when the counter hits its scheduled tick. It shows the continue button at the end, and on every
 * tick it moves and brightens the galaxy backdrop. Awake makes sure an AudioController exists
 * before Start plays music through it. Each caption's fading is left to its SetColor component,
 * which ShowText configures.
 */
using UnityEngine;

public class EpilogueManager : MonoBehaviour {

    public GameObject preludeText;
    public GameObject continueButton;
    public GameObject galaxy;

    private int updateCount = 0;
    private float fadeRate = 0.1f;
    private float scale = .7f;
    private int standardDelay = 360;

    private int padTime = 50;

    public GameObject audioControllerRef;

    private GameObject t1;
    private GameObject t2;

    void Awake() {
        // The spawned controller is renamed so this name lookup finds it next time and no second
        // copy is created.
        if (!GameObject.Find("AudioController")) {
            GameObject ac = (GameObject)Instantiate(audioControllerRef);
            ac.name = "AudioController";
        }
    }

    // Use this for initialization
    void Start () {
        Application.targetFrameRate = 30;
        AudioController.PlayMusic("Thunder Dreams");
    }

    void FixedUpdate() {
        int START = 60; // offset from beginning
        float DIAGFADE = 0.6f;
        int DELAY = 67; // delay multiplier
        // Captions are scheduled at START plus multiples of 30 ticks; for example, "Attendees:"
        // appears at 60 + 210 = 270.
        if (updateCount == START) {
            // For the five header lines, the start tick plus fadeDelay comes to 600 in every case,
            // e.g. 60 + 540 here and 270 + 330 for "Attendees:".
            ShowText("Transcript:  4281999 Part 1 of 2", 0.0f, 15f, 0.05f, 360 * 1 + 180, 0.03f, 1f, TextAnchor.MiddleCenter);
        } else if (updateCount == START + (30 * 3)) {
            ShowText("Date:  1014, 0201, 144th C.E.", 0.0f, 12f, 0.05f, 360 + 90, 0.03f, 1f, TextAnchor.MiddleCenter);
        } else if (updateCount == START + (30 * 7)) {
            ShowText("Attendees:", 0.0f, 6f, 0.05f, 360 - 30, 0.03f, 1f, TextAnchor.MiddleCenter);
        } else if (updateCount == START + (30 * 10)) {
            ShowText("Newton Mont, Arc Project Research Director ", 0.0f, 3f, 0.05f, 360 - 30 * 4, 0.03f, 1f, TextAnchor.MiddleCenter);
        } else if (updateCount == START + (30 * 13)) {
            ShowText("Seloi Science Academy, Standing Council Directors", 0.0f, 0f, 0.05f, 360 - 30 * 7, 0.03f, 1f, TextAnchor.MiddleCenter);
        } else if (updateCount == START + (30 * 21)) {
            ShowText("--Transcript Follows--", 0.0f, 15f, 0.05f, (30 * 2), 0.03f, 1f, TextAnchor.MiddleCenter);

            // diag

        } else if (updateCount == START + (30 * 26)) {
            // Each dialogue line's fadeDelay shrinks by exactly its tick offset from this first
            // line, so spawn tick plus delay is 2850 for all of them: 840 + 2010 here, and 2700 +
            // 150 for Director 3. Changing a spawn tick without its delay breaks that alignment.
            ShowText("Newton Mont: \"Council, our team has confirmed your suspicions.\"", -42, 21f, 0.05f, DELAY * 30 * 1, 0.03f, DIAGFADE, TextAnchor.MiddleLeft);
        } else if (updateCount == START + (30 * 32)) {
            ShowText("Council Director 2: \"Then it is true. The Arc exists.\"", -42, 18f, 0.05f, DELAY * 30 * 1 - (30 * 6), 0.03f, DIAGFADE, TextAnchor.MiddleLeft);
        } else if (updateCount == START + (30 * 38)) {
            ShowText("Newton Mont: \"Yes, Council.", -42, 15f, 0.05f, DELAY * 30 * 1 - (30 * 12), 0.03f, DIAGFADE, TextAnchor.MiddleLeft);
            // Continuation lines share their speaker line's delay and sit further right, at x
            // -27.5 instead of -42.
            ShowText("Further, we have identified two means by which it may be revealed.", -27.5f, 12f, 0.05f, DELAY * 30 * 1 - (30 * 12), 0.03f, DIAGFADE, TextAnchor.MiddleLeft);
            ShowText("One, we believe, is being employed by the Loki.\"", -27.5f, 9f, 0.05f, DELAY * 30 * 1 - (30 * 12), 0.03f, DIAGFADE, TextAnchor.MiddleLeft);
        } else if (updateCount == START + (30 * 50)) {
            ShowText("Council Director 4: \"So, the Creeper and the Arc are intertwined?\"", -42, 6f, 0.05f, (DELAY * 30) * 1 - (30 * 24), 0.03f, DIAGFADE, TextAnchor.MiddleLeft);
        } else if (updateCount == START + (30 * 56)) {
            ShowText("Newton Mont: \"It would seem so.", -42, 3f, 0.05f, (DELAY * 30) * 1 - (30 * 30), 0.03f, DIAGFADE, TextAnchor.MiddleLeft);
            ShowText("We also believe the Loki are aware of only one method to reveal the Arc.\"", -27.5f, 0f, 0.05f, (DELAY * 30) * 1 - (30 * 30), 0.03f, DIAGFADE, TextAnchor.MiddleLeft);
        } else if (updateCount == START + (30 * 66)) {
            ShowText("Council Director 1: \"And how have you reached these conclusions, Director Mont?\"", -42, -3f, 0.05f, (DELAY * 30) * 1 - (30 * 40), 0.03f, DIAGFADE, TextAnchor.MiddleLeft);
        } else if (updateCount == START + (30 * 72)) {
            ShowText("Newton Mont: \"For this, I present our newest nominee for Research Fellow.", -42, -6f, 0.05f, (DELAY * 30) * 1 - (30 * 46), 0.03f, DIAGFADE, TextAnchor.MiddleLeft);
            ShowText("His insights led us to our conclusions.\"", -27.5f, -9f, 0.05f, (DELAY * 30) * 1 - (30 * 46), 0.03f, DIAGFADE, TextAnchor.MiddleLeft);
        } else if (updateCount == START + (30 * 82)) {
            ShowText("Council Director 5: \"Bring in this young man.  We wish to question him directly.\"", -42, -12f, 0.05f, (DELAY * 30) * 1 - (30 * 56), 0.03f, DIAGFADE, TextAnchor.MiddleLeft);
        } else if (updateCount == START + (30 * 88)) {
            ShowText("Council Director 3: \"What is this man's name, Director Mont?\"", -42, -15f, 0.05f, (DELAY * 30) * 1 - (30 * 62), 0.03f, DIAGFADE, TextAnchor.MiddleLeft);
        } else if (updateCount == START + (30 * 96)) {
            ShowText("Newton Mont: \" 'Platius', Council.  His name is 'Platius Abraxis' \"", -37, 21f, 0.05f, 99999999, 0.03f, 0.7f, TextAnchor.MiddleLeft);
        } else if (updateCount == START + (30 * 101)) {
            ShowText("--Transcript Ends--", 0.0f, 16f, 0.05f, 99999999, 0.03f, 1f, TextAnchor.MiddleCenter);
        } else if (updateCount == START + (30 * 103)) {
            // Appears at tick 60 + 3090 = 3150, after the last caption.
            continueButton.SetActive(true);
        }

        // The galaxy moves from z 0 to 25 over 7000 ticks (12.5 at tick 3500) and then stays
        // clamped at 25.
        float zpos = 25f * (updateCount / 7000f);
        if (zpos < 0) {
            zpos = 0;
        }
        if (zpos > 25) {
            zpos = 25;
        }
        Vector3 position = galaxy.transform.localPosition;
        position.z = zpos;
        galaxy.transform.localPosition = position;
        // Red and green brighten from 0.8 and cap at 1 from tick 3000 on; blue stays at 1
        // throughout.
        float c = 0.8f + (updateCount / 15000f);
        if (c > 1f) {
            c = 1f;
        }
        Color col = new Color(c, c, 1, 0.627451f);
        // Reading .material gives this renderer its own material instance, so the colour change
        // affects only this object.
        galaxy.transform.GetComponent<MeshRenderer>().material.SetColor("_Color", col);
        updateCount++;
    }

    /// <summary>
    /// Clones the preludeText template and places it at z -10 with the given anchor and the same
    /// scale on x and y. It hands the fade timings to the clone's SetColor component; callers here
    /// ignore the returned object.
    /// </summary>
    GameObject ShowText(string text, float x, float y, float fadeInRate, int fadeDelay, float fadeRate, float scale, TextAnchor anchor = TextAnchor.MiddleCenter) {
        GameObject t = (GameObject)Instantiate(preludeText);
        t.GetComponent<TextMesh>().anchor = anchor;
        t.transform.localPosition = new Vector3(x, y, -10);
        t.transform.localScale = new Vector3(scale, scale, 1);
        // A fadeDelay of -1 makes the text fully opaque at once, keeping the RGB of the SetColor
        // colour.
        if (fadeDelay == -1) {
            Color col = t.GetComponent<SetColor>().color;
            t.transform.GetComponent<MeshRenderer>().material.SetColor("_Color", new Color(col.r, col.g, col.b, 1));
        }
        t.GetComponent<TextMesh>().text = text;
        t.GetComponent<SetColor>().fadeInRate = fadeInRate;
        t.GetComponent<SetColor>().fadeDelay = fadeDelay;
        t.GetComponent<SetColor>().fadeRate = fadeRate;
        return t;
    }
}
