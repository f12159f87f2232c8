using UnityEngine;

/// <summary>
/// One of the texture picker's level boxes ("ChosenTexture0".."ChosenTexture9"): the terrain
/// level it stands for and the palette texture chosen for that level (0..63 in the first atlas,
/// 64..127 in the second).
/// </summary>
public class ChosenTexture : MonoBehaviour
{
	public int textureHeight;
	public int selectedTexture;
}
