// Stand-in of NGUI 2's UIPanel: the widgets below it are drawn by it; nothing is drawn, so there is nothing to rebuild.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	/// <summary>Rebuilds the panel's draw buffers; they are not kept here.</summary>
	public void Refresh()
	{
	}
}
