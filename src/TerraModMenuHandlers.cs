using UnityEngine;

/// <summary>
/// Terra mod menu handlers. This class is used by the TerraModMenu, which can be brought up
/// from the Terra mod tool menu window
/// </summary>
public class TerraModMenuHandlers : MonoBehaviour {
	public void OnPress(bool isDown)
	{
		if (isDown) {
			if (UICamera.lastHit.transform.name == string.Empty) {

			}
		}
	}

	/// <summary>
	/// Called when brush size slider changes
	/// </summary>
	/// <param name="val">0 to 1</param>
	public void OnBrushSizeSliderChange(float val) {
		// The slider has five steps; the value is matched in narrow bands around 0, 0.25, 0.5 and
		// 0.75 to absorb float error, and anything else, including 1, gives size 5.
		int size;
		if (val == 0.0f) {
			size = 1;
		} else if ((val > 0.24) && (val < 0.26)) {
			size = 2;
		} else if ((val > 0.49) && (val < 0.51)) {
			size = 3;
		} else if ((val > 0.74) && (val < 0.76)) {
			size = 4;
		} else {
			size = 5;
		}
		GameSpace.instance.commandCenter.terraModCommandCenter.brushSize = size;
	}

	/// <summary>
	/// Called when terrain height slider changes
	/// </summary>
	/// <param name="val">0 to 1</param>
	public void OnTerrainHeightSliderChange(float val) {
		// Truncation maps 0..1 to layers 0..9, and only exactly 1 reaches 9: 0.5 * 9 = 4.5 gives
		// layer 4.
		int layer = (int) (val * 9);
		GameSpace.instance.commandCenter.terraModCommandCenter.brushTerrainHeight = layer;
	}
}
