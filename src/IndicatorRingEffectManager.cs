/*
 * Runs a ring that grows to twice its size while fading out over 30 updates, then restarts its
 * counter and repeats. Its own Start hides the base Start and registers no animation-complete
 * callback, and its GameUpdate never checks abortTime, so it ends only through Abort or Finish.
 */
using UnityEngine;

public class IndicatorRingEffectManager : EffectManager {
    private void Start() {
        sprite = GetComponent<PackedSprite>();

        // make these zoom in
        zoomInTime = 30;
        transform.localScale = new Vector3(0f, 0f, 1f);
        targetScale = new Vector3(2f, 2f, 1f);
    }

    public override void GameUpdate() {
        if (!transform.GetComponent<Renderer>().enabled) return;

        if (zoomInTime > 0 && sprite != null) {
            if (updateCount < zoomInTime) {
                float percent = updateCount / (float)zoomInTime;
                transform.localScale = new Vector3(percent * targetScale.x, percent * targetScale.y, 1f);
                // fade out slowly
                float newAlpha = 1 - percent;
                // At updateCount 15 the ring is at scale 1 with alpha 0.5.
                sprite.SetColor(new Color(sprite.color.r, sprite.color.g, sprite.color.b, newAlpha));
            } else if (updateCount == zoomInTime) {
                transform.localScale = targetScale;
                // The increment below makes the next cycle start at 1/30, not 0.
                updateCount = 0; // reset for the fade
            }
        }

        updateCount++;
    }

    public override void Reset() {
        updateCount = 0;
    }

    public void Abort() {
        Finish();
    }
}
