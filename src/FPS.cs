/*
 * Shows a smoothed frame rate on a UILabel, averaging per-step rate samples over updateInterval
 * seconds and also showing that rate scaled by the game's speed multiplier.
 */
using UnityEngine;

public class FPS : MonoBehaviour {
	
	private float accum = 0;
	private int frames = 0;
	private float timeleft = 0;
	public float updateInterval = 0.5f;
	private UILabel label;


	// Use this for initialization
	void Start () {
		label = GetComponent<UILabel>();
		timeleft = updateInterval;
	}
	
	void FixedUpdate() {
		timeleft -= Time.deltaTime;
		// Each sample is timeScale divided by the step's deltaTime.
		accum += Time.timeScale/Time.deltaTime;
		frames++;
	
		
		if (timeleft <= 0.0)
		{
			float fps = accum/frames;
			float actualfps = fps * GameSpace.instance.speedMultiplier;
			string text = System.String.Format("{0:F1} {1:F1} {2}X", fps, actualfps, GameSpace.instance.speedMultiplier);
			label.text = text;
	
			timeleft = updateInterval;
			accum = 0.0f;
			frames = 0;
		}
	}
}
