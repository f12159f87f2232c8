using UnityEngine;

/// <summary>
/// Hues are integers 0..1535 around the fully saturated colour ring, as six sectors of 256 steps.
/// </summary>
public class BrightColor {
    // COLOR
/// <summary>
/// Randoms the color.
/// </summary>
/// <param name="r">Random object</param>
/// <returns>an RGB color</returns>
    public static Color GetRandomColor(System.Random r) {
    // 1536 is six sectors times 256, so any hue on the ring can be picked.
    int sumH = 1536;
    int valH = r.Next(sumH);
    return GetColor(valH); 
    }  
  
    /// <summary>
    /// Convert the color into the int value
    /// </summary>
    /// <param name="c">the color to convert</param>
    /// <returns>an int value corresponding to the color</returns>   
    public static int GetValue(Color c) {
        // This is the inverse of GetColor for fully saturated colours. Channels are truncated, so
        // 0.999 reads as 254. A colour off the ring returns 1535. At corners the earlier check
        // wins: pure green gives 511, not 512.
        int r = (int) (c.r*255);
        int g = (int) (c.g*255);
        int b = (int) (c.b*255);
        if ( (r == 255) && (b == 0) ) 
        return g;
        if ( (g == 255) && (b == 0) ) 
        return  255-r+256;
        if ( (g == 255) && (r == 0) ) 
        return b+512;
        if ( (b == 255) && (r == 0) ) 
        return  255-g+768;
        if ( (b == 255) && (g == 0) ) 
        return r+1024;
        if ( (r == 255) && (g == 0) ) 
        return 255-b+1280;
        return 1535;
    }
    
    /// <summary>
    /// Returns a color determined by the value input. 
    /// </summary>
    /// <param name="val"> hue value for reconstructing color</param>
    /// <returns>an RGB color</returns>
    public static Color GetColor(int val) {
        // For example, 300 gives sector 1 with remainder 44, which is RGB (211, 255, 0). Values of
        // 1536 and above give white.
        int sector = val/256;
        int remainder = val%256;
        float r = 255;
        float g = 255;
        float b = 255;
        if (sector == 0) {
            r = 255;
            g = remainder;
            b = 0;
        }
        else if (sector == 1) {
            r = 255 - remainder;
            g = 255;
            b = 0;          
        }
        else if (sector == 2) {
            r = 0;
            g = 255;
            b = remainder;
        }
        else if (sector == 3) {
            r = 0;
            g = 255 - remainder;
            b = 255;
        }
        else if (sector == 4) {
            r = remainder;
            g = 0;
            b = 255;
        }
        else if (sector == 5) {
            r = 255;
            g = 0;
            b = 255 - remainder;
        }
        return new Color(r/255, g/255, b/255);
    }
}
