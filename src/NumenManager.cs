using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// The forge: spends the energy the totems hold (GameSpace.totemEnergy, less what it spent
/// already) on tech upgrades, each level costing TECH_COST more than the last and adding
/// TECH_STEP to the tech's factor (GetTechFactor), and on discharges: ChooseTarget picks the share
/// of the free energy to use, and the next target cell (SetStart) takes DISCHARGE_DAMAGE creeper
/// per energy from every cell within DISCHARGE_RADIUS.
/// </summary>
public class NumenManager : UnitManager
{
	public int TECH_COST = 10;
	public float TECH_STEP = 0.1f;
	public float DISCHARGE_RADIUS = 6f;
	public int DISCHARGE_DAMAGE = 100000;
	
	public static readonly string[] TECHS = new string[] {
		"TechPacketSpeed", "TechEnergyStorage", "TechACStorage", "TechEnergyEfficiency", "TechOreEfficiency",
		"TechBuildSpeed", "TechFireRate", "TechFireRange", "TechMoveSpeed"
	};
	
	[System.NonSerialized]
	public bool targetMode = false;
	[System.NonSerialized]
	public int spentEnergy = 0;
	[System.NonSerialized]
	public Dictionary<string,int> techLevels = new Dictionary<string,int>();
	[System.NonSerialized]
	public Vector2 tempTarget = new Vector2(-1, -1);
	private int dischargeEnergy = 0;
	
	protected override void Register()
	{
		GameSpace.instance.numen = this;
	}
	
	protected override void Unregister()
	{
		if(GameSpace.instance.numen == this)
		{
			GameSpace.instance.numen = null;
		}
	}
	
	public int availableEnergy
	{
		get
		{
			return Mathf.Max(0, GameSpace.instance.totemEnergy - spentEnergy);
		}
	}
	
	public int GetTechLevel(string tech)
	{
		int level;
		return techLevels.TryGetValue(tech, out level) ? level : 0;
	}
	
	/// <summary>1 plus TECH_STEP per level of the tech, 1 when there is no built forge.</summary>
	public static float GetTechFactor(string tech)
	{
		NumenManager numen = GameSpace.instance != null ? GameSpace.instance.numen : null;
		if(numen == null || numen.isBuilding || numen.destroyed)
		{
			return 1f;
		}
		return 1f + numen.TECH_STEP * numen.GetTechLevel(tech);
	}
	
	public int GetUpgradeCost(string tech)
	{
		return TECH_COST * (GetTechLevel(tech) + 1);
	}
	
	public void UpgradeTech(string tech)
	{
		if(isBuilding || destroyed || System.Array.IndexOf(TECHS, tech) < 0)
		{
			return;
		}
		int cost = GetUpgradeCost(tech);
		if(availableEnergy < cost)
		{
			AudioController.Play("errorBeep");
			return;
		}
		spentEnergy += cost;
		techLevels[tech] = GetTechLevel(tech) + 1;
		RefreshPanel();
	}
	
	/// <summary>Arms a discharge of the given share (0..1) of the free energy.</summary>
	public void ChooseTarget(float share)
	{
		if(isBuilding || destroyed)
		{
			return;
		}
		dischargeEnergy = (int)(Mathf.Clamp01(share) * availableEnergy);
		targetMode = dischargeEnergy > 0;
	}
	
	public void SetTempStart(int x, int y)
	{
		tempTarget = new Vector2(x, y);
	}
	
	public void SetStart(int x, int y)
	{
		if(!targetMode)
		{
			return;
		}
		targetMode = false;
		tempTarget = new Vector2(-1, -1);
		int energy = Mathf.Min(dischargeEnergy, availableEnergy);
		dischargeEnergy = 0;
		if(energy <= 0)
		{
			return;
		}
		spentEnergy += energy;
		RemoveCreeperInCircle(x, y, DISCHARGE_RADIUS, DISCHARGE_DAMAGE * energy);
		RefreshPanel();
	}
	
	/// <summary>
	/// The forge panel's buttons: the discharge button shows the free energy, each tech button
	/// its level and the cost of the next.
	/// </summary>
	public void RefreshPanel()
	{
		SetButtonLabel("DischargeButton", "Discharge " + availableEnergy);
		foreach(string tech in TECHS)
		{
			SetButtonLabel(tech + "Button", "Lvl " + GetTechLevel(tech) + " (" + GetUpgradeCost(tech) + ")");
		}
	}
	
	private static void SetButtonLabel(string button, string text)
	{
		GameObject go = UberFind.Find("NumenPanel", button);
		if(go != null && go.transform.Find("Label") != null)
		{
			go.transform.Find("Label").GetComponent<UILabel>().text = text;
		}
	}
	
	protected override void WriteState(XmlElement node)
	{
		XMLHelper.WriteNode(node, "spentEnergy", spentEnergy);
		foreach(string tech in TECHS)
		{
			XMLHelper.WriteNode(node, tech, GetTechLevel(tech));
		}
	}
	
	protected override void ReadState(XmlNode node)
	{
		spentEnergy = XMLHelper.ReadIntNode(node, "spentEnergy");
		foreach(string tech in TECHS)
		{
			techLevels[tech] = XMLHelper.ReadIntNode(node, tech);
		}
	}
}
