/*
 * Pools named sprite effects, advances every active one once per EffectsUpdate call, and hides
 * each one and returns it to the shared static pool when it is done. GetEffect takes an instance
 * from the pool, sets zoomInTime and only then calls Init, because Init reads zoomInTime to choose
 * between instant and zoomed scaling. GameUpdate steps the animation, spin, zoom and abort
 * countdown. Finish runs either from the sprite's animation-complete callback or when abortTime is
 * reached.
 */
using UnityEngine;

public class EffectManager : MonoBehaviour {
    /// <summary>
    /// Shared by every subclass; CleanUp nulls it, EffectsUpdate then does nothing, and GetEffect
    /// recreates it on next use.
    /// </summary>
    public static MultiManagerPool<EffectManager> effectPool = new MultiManagerPool<EffectManager>();

    public float SPIN;
    public float SPEED = (1f / 30f);
    public bool ROTATE = true;
    public int zoomInTime;
    public int abortTime;
    protected Vector3 targetScale;

    protected PackedSprite sprite;
    protected int updateCount;

    public static void EffectsUpdate() {
        if (effectPool == null) {
            return;
        }

        // get all the managers pooled
        EffectManager[] managers = effectPool.GetActiveManagers();

        // update them all
        foreach (EffectManager manager in managers) {
            manager.GameUpdate();
        }
    }

    public static EffectManager GetEffect(string gameObjectName, Vector3 position, Vector3 scale, float speed) {
        return GetEffect(gameObjectName, position, scale, speed, 0);
    }

    public static EffectManager GetEffect(string gameObjectName, Vector3 position, Vector3 scale, float speed, int zoomInTime) {
        if (effectPool == null)
            effectPool = new MultiManagerPool<EffectManager>();

        EffectManager anEffect = effectPool.Get(gameObjectName);
        anEffect.zoomInTime = zoomInTime;
        anEffect.Init(position, scale, speed);

        return anEffect;
    }

    public static void CleanUp() {
        effectPool = null; // I don't like doing this, but I think it will help
    }

    public void Init(Vector3 position, Vector3 scale, float speed) {
        Reset();
        transform.GetComponent<Renderer>().enabled = true;

        transform.localPosition = position;
        if (zoomInTime > 0) {
            targetScale = scale;
            // Starts at zero size, and GameUpdate grows it toward targetScale over zoomInTime
            // updates.
            transform.localScale = new Vector3(0f, 0f, 1f);
        } else {
            transform.localScale = scale;
        }
        SPEED = speed;

        if (ROTATE) {
            // Rotate adds to the current angle, so Finish resets rotation to identity; this stops
            // a reused effect from building up spin across uses.
            transform.Rotate(0, 0, Random.value * 360);
        }
    }

    private void Start() {
        sprite = GetComponent<PackedSprite>();

        // register the callback
        if (sprite != null) {
            sprite.SetAnimCompleteDelegate(OnAnimComplete);
            sprite.PlayAnim("Default");
            sprite.PauseAnim();
        }
    }

    public virtual void GameUpdate() {
        // Finish disables the renderer, so pooled effects are skipped here.
        if (!transform.GetComponent<Renderer>().enabled) return;

        if (sprite != null) {
            UVAnimation curAnim = sprite.GetCurAnim();
            if (curAnim != null) {
                sprite.StepAnim(SPEED);
            }
        }

        if (SPIN != 0) {
            transform.Rotate(0, 0, SPIN);
        }

        if (zoomInTime > 0) {
            if (updateCount < zoomInTime) {
                // For zoomInTime 30 and updateCount 15, percent is 0.5 and the effect is at half
                // its target size. At exactly 30 the target is set, and after that scale is left
                // alone.
                float percent = updateCount / (float)zoomInTime;
                transform.localScale = new Vector3(percent * targetScale.x, percent * targetScale.y, 1f);
            } else if (updateCount == zoomInTime) {
                transform.localScale = targetScale;
            }
        }

        // An abortTime of 0 turns this off. With 90, Finish runs on the update where updateCount
        // reaches 90, even if the animation has not completed.
        if (abortTime > 0 && updateCount >= abortTime) {
            if (sprite != null) {
                sprite.StopAnim();
            }
            Finish();
        }

        updateCount++;
    }

    public virtual void Reset() {
        updateCount = 0;
        if (sprite != null) {
            sprite.PlayAnim("Default");
            sprite.PauseAnim();
        }
    }

    private void OnAnimComplete(SpriteBase spriteVar) {
        Finish();
    }

    public void Finish() {
        transform.localRotation = Quaternion.identity;
        transform.GetComponent<Renderer>().enabled = false;
        // Clears the per-use timers so a reused instance does not inherit them; GetEffect sets
        // zoomInTime again but not abortTime.
        abortTime = 0;
        zoomInTime = 0;
        effectPool.Pool(this);
    }
}
