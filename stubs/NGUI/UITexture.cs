// Stand-in of NGUI 2's UITexture: a widget showing a whole texture.
using UnityEngine;

public class UITexture : UIWidget
{
	public Texture mainTexture;
}
