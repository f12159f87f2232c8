using UnityEngine;

/// <summary>
/// One of the command node bars at the top of the screen ("CN0EnergyBar", "CN0ACBar", ...):
/// the "Fill" sprite shows how full the node's energy store (or its refinery's AC tank) is and
/// the "Label" shows the amounts. An energy bar also keeps the node's info panel ("CNInfoPanel",
/// its totals, production and use with their graphs) up to date, highlighted while the node is
/// selected.
/// </summary>
public class CNBarManager : MonoBehaviour
{
	private UIFilledSprite fill;
	private UILabel label;
	private CommandNodeInfoPanelManager infoPanel;
	
	/// <summary>
	/// The fill is amount / capacity, clamped to 0..1; a capacity of 0 shows an empty bar.
	/// </summary>
	public void Refresh(CommandNodeManager cn, bool isAC)
	{
		if(fill == null)
		{
			fill = transform.Find("Fill").GetComponent<UIFilledSprite>();
			label = transform.Find("Label").GetComponent<UILabel>();
			Transform panel = transform.Find("CNInfoPanel");
			if(panel != null)
			{
				infoPanel = panel.GetComponent<CommandNodeInfoPanelManager>();
			}
		}
		float amount;
		float capacity;
		string name;
		if(isAC)
		{
			amount = cn.refineryManager.containedAC;
			capacity = cn.refineryManager.TANK_SIZE;
			name = "AC";
		}
		else
		{
			amount = cn.energyManager.energyStash;
			capacity = cn.energyManager.energyStashMax;
			name = "Energy";
		}
		fill.fillAmount = capacity > 0f ? Mathf.Clamp01(amount / capacity) : 0f;
		label.text = "CN" + (cn.commandNodeNumber + 1) + " " + name + ": " + amount.ToString("F0") + "/" + capacity.ToString("F0");
		
		if(infoPanel != null && !isAC)
		{
			infoPanel.Highlight(cn.selected);
			infoPanel.Refresh(cn);
		}
	}
}
