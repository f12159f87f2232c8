/*
 * An NGUI color button whose enabled state is its collider's enabled flag. While disabled it
 * ignores hover and press and shows disabledColor, and toggling isEnabled recolors it at once.
 */
using UnityEngine;
 
[AddComponentMenu("NGUI/UI/MyUIButton")]
public class MyUIButton : UIButtonColor
{
    public Color disabledColor = Color.grey;
 
    protected override void OnEnable()
    {
        if (isEnabled)
        {
            // uses the very handy base.OnEnable(); function to get the functionality of UIButtonColor.OnEnable();
            base.OnEnable();
        }
        else
        {
            // instantly chang the color of the button to the disabled color
            UpdateColor(false, true);
        }
    }
 
    public override void OnHover( bool isOver )
    {
        if (isEnabled)    base.OnHover( isOver );
    }
 
    public override void OnPress( bool isPressed )
    {
        if (isEnabled)    base.OnPress( isPressed );
    }
 
    /// <summary>
    /// Without a collider the getter reports false and the setter does nothing; the color only
    /// changes when the value actually flips.
    /// </summary>
    public bool isEnabled
    {
        get
        {
            Collider col = GetComponent<Collider>();
            return col && col.enabled;
        }
        set
        {
            Collider col = GetComponent<Collider>();
            if (!col) return;
 
            if (col.enabled != value)
            {
                col.enabled = value;
                UpdateColor( value, true );
            }
        }
    }

    /// <summary>
    /// Starts a 0.15-second color tween on tweenTarget; with immediate it sets the end color and
    /// disables the tween, so the change shows without fading.
    /// </summary>
    public void UpdateColor(bool shouldBeEnabled, bool immediate)
    {
        if(tweenTarget)
        {
            Color c = shouldBeEnabled ? defaultColor : disabledColor;
            TweenColor tc = TweenColor.Begin(tweenTarget, 0.15f, c);

            if (immediate)
            {
                tc.color = c;
                tc.enabled = false;
            }
        }
    }
}
