using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Base of every unit: the component on the prefabs tagged "UnitTag". A unit stands at a cell
/// (its position is the cell centre in world units), claims its footprint in
/// GameSpace.occupiedMap, is built by BUILD_COST construction packets (isBuilding until then; its
/// health counts the packets that arrived), then asks for ammo packets up to MAX_AMMO when
/// CAN_REQUEST_AMMO. Creeper on its cells wears its health down; at 0 it is destroyed.
/// GameSpace drives it: GameUpdate once per tick, then NeedsPacket/NeedsPacketAC.
/// </summary>
public class UnitManager : MonoBehaviour
{
	public static int currentUID = 0;
	
	// Creeper is counted in millionths of a terrain level, as CreeperSimulation keeps it.
	public const float CREEPER_UNIT = CreeperSimulation.CREEPER_UNIT;
	
	[NonSerialized]
	public int unitUID;
	
	// ---- set by the prefab ----
	public int unitGameSpaceWidth = 1;
	public int unitGameSpaceHeight = 1;
	public float baseHeight = 0f;
	public float MAX_HEALTH = 1f;
	public int BUILD_COST = 0;
	public float MAX_AMMO = 0f;
	public float MAX_AMMOAC = 0f;
	public bool CAN_REQUEST_AMMO = false;
	// can be linked into an energy network
	public bool CONNECTABLE = false;
	// cells over which a built network node passes connections on (0: the unit is a leaf)
	public float CONNECTION_RANGE = 0f;
	// ticks between two requests of the same unit
	public int PACKET_REQUEST_RATE = 3;
	public int PACKETAC_REQUEST_RATE = 3;
	// health lost per tick for each full level of creeper on one of its cells
	public float CREEPER_DAMAGE = 0.05f;
	public bool createFootprint = true;
	public string gameName = string.Empty;
	
	// ---- live state ----
	[NonSerialized]
	public float health;
	[NonSerialized]
	public float ammo;
	[NonSerialized]
	public float ammoAC;
	[NonSerialized]
	public bool isBuilding;
	[NonSerialized]
	public bool destroyed = false;
	[NonSerialized]
	public bool initialized = false;
	[NonSerialized]
	public bool doNotPersist = false;
	[NonSerialized]
	public bool armed = true;
	[NonSerialized]
	public bool resupplied = true;
	[NonSerialized]
	public int group = 0;
	
	[NonSerialized]
	public PacketManager.PACKET_TYPE packetRequestType = PacketManager.PACKET_TYPE.CONSTRUCTION;
	[NonSerialized]
	public int packetRequestTime = 0;
	[NonSerialized]
	public int packetACRequestTime = 0;
	// packets on their way here, so requests stop at what is already coming
	[NonSerialized]
	public float incomingPackets = 0;
	[NonSerialized]
	public float incomingPacketACs = 0;
	private int lastPacketTick = int.MinValue / 2;
	private int lastPacketACTick = int.MinValue / 2;
	private bool packetRequestPending = false;
	private bool packetACRequestPending = false;
	
	[NonSerialized]
	public CommandNodeManager primaryCommandNode;
	[NonSerialized]
	public SupplyDroneManager primarySupplyDrone;
	
	[NonSerialized]
	public List<IManager> managers = new List<IManager>();
	
	protected List<CrplCore> crplCores;
	
	private bool _selected = false;
	private bool _editSelected = false;
	
	// the footprint as it was claimed, so it is given back exactly
	private int footprintX = -1;
	private int footprintY = -1;
	private int footprintW = 0;
	private int footprintH = 0;
	
	public bool selected
	{
		get
		{
			return _selected;
		}
		set
		{
			if(_selected == value)
			{
				return;
			}
			// The flag is set first: the count's setter rebuilds the unit panel from the flags.
			_selected = value;
			if(GameSpace.instance != null && GameSpace.instance.commandCenter != null)
			{
				GameSpace.instance.commandCenter.selectedUnitCount += value ? 1 : -1;
			}
		}
	}
	
	public bool editSelected
	{
		get
		{
			return _editSelected;
		}
		set
		{
			_editSelected = value;
			TerraformCommandCenter tcc = GameSpace.instance.commandCenter.terraformCommandCenter;
			if(value)
			{
				tcc.AddEditSelectedUnit(this);
			}
			else
			{
				tcc.RemoveEditSelectedUnit(this);
			}
		}
	}
	
	/// <summary>
	/// Deactivating a unit also switches off its energy store, so the network leaves it out.
	/// </summary>
	public new bool enabled
	{
		get
		{
			return base.enabled;
		}
		set
		{
			base.enabled = value;
			EnergyManager em = GetComponent<EnergyManager>();
			if(em != null)
			{
				em.enabled = value;
			}
		}
	}
	
	public Vector3 coords
	{
		get
		{
			return transform.localPosition;
		}
		set
		{
			transform.localPosition = value;
		}
	}
	
	public float coordX
	{
		get
		{
			return transform.localPosition.x;
		}
		set
		{
			Vector3 p = transform.localPosition;
			p.x = value;
			transform.localPosition = p;
		}
	}
	
	public float coordY
	{
		get
		{
			return transform.localPosition.y;
		}
		set
		{
			Vector3 p = transform.localPosition;
			p.y = value;
			transform.localPosition = p;
		}
	}
	
	public int gameSpaceX
	{
		get
		{
			return GameSpace.instance.GetGameSpaceX(transform.localPosition.x);
		}
	}
	
	public int gameSpaceY
	{
		get
		{
			return GameSpace.instance.GetGameSpaceY(transform.localPosition.y);
		}
	}
	
	protected virtual void Awake()
	{
		unitUID = currentUID++;
		if(GameSpace.instance != null)
		{
			GameSpace.instance.unitUIDTable[unitUID] = this;
		}
		
		managers = new List<IManager>();
		foreach(Component c in GetComponentsInChildren<Component>())
		{
			if(c is IManager)
			{
				managers.Add((IManager)c);
			}
		}
		
		isBuilding = BUILD_COST > 0;
		health = isBuilding ? 0 : MAX_HEALTH;
		ammo = 0;
		ammoAC = 0;
	}
	
	/// <summary>
	/// The unit joins the game: its footprint is claimed and it adds itself to the sets GameSpace
	/// keeps by kind (Register).
	/// </summary>
	protected virtual void Start()
	{
		if(destroyed || GameSpace.instance == null)
		{
			return;
		}
		GameSpace.instance.unitUIDTable[unitUID] = this;
		if(createFootprint && footprintX == -1 && ClaimsFootprintAtStart())
		{
			DeployFootprint();
		}
		Register();
		initialized = true;
		RefreshBuildLabels();
	}
	
	/// <summary>The build buttons show how many more of a limited kind may be built.</summary>
	private void RefreshBuildLabels()
	{
		if(UnitSettings.GetUnitLimit(gameObject.name) != -1)
		{
			BuildHandlers.UpdateBuildLabels();
		}
	}
	
	protected virtual bool ClaimsFootprintAtStart()
	{
		return true;
	}
	
	/// <summary>Adds the unit to the GameSpace sets of its kind.</summary>
	protected virtual void Register()
	{
	}
	
	/// <summary>Removes the unit from the GameSpace sets of its kind.</summary>
	protected virtual void Unregister()
	{
	}
	
	protected virtual void OnDestroy()
	{
		if(GameSpace.instance != null)
		{
			UnitManager um;
			if(GameSpace.instance.unitUIDTable.TryGetValue(unitUID, out um) && um == this)
			{
				GameSpace.instance.unitUIDTable.Remove(unitUID);
			}
		}
	}
	
	public virtual string GetUnitGameName()
	{
		if(gameName != null && gameName != string.Empty)
		{
			return gameName;
		}
		return gameObject.name;
	}
	
	// ---------------------------------------------------------------- footprint
	
	public void DeployFootprint()
	{
		if(footprintX != -1)
		{
			UndeployFootprint();
		}
		footprintX = gameSpaceX;
		footprintY = gameSpaceY;
		footprintW = unitGameSpaceWidth;
		footprintH = unitGameSpaceHeight;
		MarkFootprint(1);
	}
	
	public void UndeployFootprint()
	{
		if(footprintX == -1)
		{
			return;
		}
		MarkFootprint(-1);
		footprintX = -1;
		footprintY = -1;
	}
	
	private void MarkFootprint(int delta)
	{
		int[] map = GameSpace.instance.occupiedMap;
		int halfWidth = footprintW / 2;
		int halfHeight = footprintH / 2;
		for(int y = footprintY - halfHeight; y <= footprintY + halfHeight; y++)
		{
			for(int x = footprintX - halfWidth; x <= footprintX + halfWidth; x++)
			{
				if(x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT)
				{
					map[x + y * GameSpace.GAMESPACE_WIDTH] += delta;
				}
			}
		}
	}
	
	/// <summary>
	/// After the unit was moved in the editor: the links that depend on its place are made again
	/// (its network links are found afresh every tick).
	/// </summary>
	public virtual void HookUp()
	{
	}
	
	public virtual void TerrainClicked(int gameSpaceX, int gameSpaceY)
	{
	}
	
	public void SetColorRecursive(Color c)
	{
		GameSpace.instance.commandCenter.SetUnitColor(c, gameObject);
	}
	
	// ---------------------------------------------------------------- tick
	
	/// <summary>
	/// Creeper damage, then the unit's own work once it is built.
	/// </summary>
	public virtual void GameUpdate()
	{
		TakeCreeperDamage();
		if(destroyed)
		{
			return;
		}
		if(!isBuilding)
		{
			UnitUpdate();
		}
		if(crplCores != null && !destroyed)
		{
			foreach(CrplCore core in crplCores.ToArray())
			{
				core.GameUpdate();
			}
		}
	}
	
	/// <summary>The unit's work each tick after it is built.</summary>
	protected virtual void UnitUpdate()
	{
	}
	
	/// <summary>
	/// Units not hurt by creeper (enemy structures, resources, flying units) say so.
	/// </summary>
	protected virtual bool TakesCreeperDamage()
	{
		return true;
	}
	
	protected void TakeCreeperDamage()
	{
		if(!TakesCreeperDamage() || GameSpace.instance.creeperSimulation == null)
		{
			return;
		}
		float creeper = 0;
		int x0 = gameSpaceX;
		int y0 = gameSpaceY;
		int halfWidth = unitGameSpaceWidth / 2;
		int halfHeight = unitGameSpaceHeight / 2;
		for(int y = y0 - halfHeight; y <= y0 + halfHeight; y++)
		{
			for(int x = x0 - halfWidth; x <= x0 + halfWidth; x++)
			{
				if(x >= 0 && y >= 0 && x < GameSpace.GAMESPACE_WIDTH && y < GameSpace.GAMESPACE_HEIGHT)
				{
					int c = GameSpace.instance.creeperSimulation.GetCreeper(x, y, false);
					if(c > 0)
					{
						creeper += c / CREEPER_UNIT;
					}
				}
			}
		}
		if(creeper <= 0)
		{
			return;
		}
		GameSpace.instance.unitHasBeenDamaged = true;
		health -= creeper * CREEPER_DAMAGE;
		if(health <= 0)
		{
			health = 0;
			DestroyUnit(false, 1f, true);
		}
	}
	
	// ---------------------------------------------------------------- packets
	
	/// <summary>
	/// True while the unit waits for a construction packet (until BUILD_COST have been sent) or,
	/// once built, for an ammo packet (until MAX_AMMO is full or coming). One request per
	/// PACKET_REQUEST_RATE ticks; packetRequestTime keeps when the waiting began, so GameSpace
	/// serves the oldest first.
	/// </summary>
	public virtual bool NeedsPacket()
	{
		bool need = false;
		if(isBuilding)
		{
			if(health + incomingPackets < BUILD_COST)
			{
				packetRequestType = PacketManager.PACKET_TYPE.CONSTRUCTION;
				need = true;
			}
		}
		else if(WantsAmmo())
		{
			packetRequestType = GetAmmoPacketType();
			need = true;
		}
		if(!need || !IsLinked())
		{
			packetRequestPending = false;
			return false;
		}
		int now = GameSpace.instance.updateCount;
		float rate = PACKET_REQUEST_RATE;
		if(packetRequestType == PacketManager.PACKET_TYPE.CONSTRUCTION)
		{
			rate /= NumenManager.GetTechFactor("TechBuildSpeed");
		}
		if(now - lastPacketTick < rate)
		{
			return false;
		}
		if(!packetRequestPending)
		{
			packetRequestPending = true;
			packetRequestTime = now;
		}
		return true;
	}
	
	protected virtual bool WantsAmmo()
	{
		return CAN_REQUEST_AMMO && resupplied && base.enabled && ammo + incomingPackets < MAX_AMMO;
	}
	
	protected virtual PacketManager.PACKET_TYPE GetAmmoPacketType()
	{
		return PacketManager.PACKET_TYPE.AMMO;
	}
	
	public virtual bool NeedsPacketAC()
	{
		bool need = !isBuilding && MAX_AMMOAC > 0 && resupplied && base.enabled && ammoAC + incomingPacketACs < MAX_AMMOAC && IsLinked();
		if(!need)
		{
			packetACRequestPending = false;
			return false;
		}
		int now = GameSpace.instance.updateCount;
		if(now - lastPacketACTick < PACKETAC_REQUEST_RATE)
		{
			return false;
		}
		if(!packetACRequestPending)
		{
			packetACRequestPending = true;
			packetACRequestTime = now;
		}
		return true;
	}
	
	/// <summary>A dispatcher has sent a packet this way.</summary>
	public void PacketDispatched(PacketManager.PACKET_TYPE type, float amount)
	{
		if(type == PacketManager.PACKET_TYPE.AC)
		{
			incomingPacketACs += amount;
			lastPacketACTick = GameSpace.instance.updateCount;
			packetACRequestPending = false;
		}
		else
		{
			incomingPackets += amount;
			lastPacketTick = GameSpace.instance.updateCount;
			packetRequestPending = false;
		}
	}
	
	/// <summary>A packet reached the unit (or was lost on the way when arrived is false).</summary>
	public virtual void PacketArrived(PacketManager.PACKET_TYPE type, float amount, bool arrived)
	{
		if(type == PacketManager.PACKET_TYPE.AC)
		{
			incomingPacketACs = Mathf.Max(0, incomingPacketACs - amount);
			if(arrived)
			{
				ammoAC = Mathf.Min(MAX_AMMOAC, ammoAC + amount);
			}
			return;
		}
		incomingPackets = Mathf.Max(0, incomingPackets - amount);
		if(!arrived)
		{
			return;
		}
		if(type == PacketManager.PACKET_TYPE.CONSTRUCTION)
		{
			if(isBuilding)
			{
				health += amount;
				if(health >= BUILD_COST)
				{
					isBuilding = false;
					health = MAX_HEALTH;
					incomingPackets = 0;
					Built();
				}
			}
		}
		else
		{
			ammo = Mathf.Min(MAX_AMMO, ammo + amount);
		}
	}
	
	/// <summary>The last construction packet has arrived.</summary>
	protected virtual void Built()
	{
	}
	
	/// <summary>
	/// True when the unit can be linked to an energy network now (it is placed, not in flight).
	/// </summary>
	public virtual bool IsNetworkable()
	{
		return CONNECTABLE && initialized && !destroyed && gameObject.active;
	}
	
	/// <summary>A built network node passes connections on over CONNECTION_RANGE.</summary>
	public virtual bool IsRelay()
	{
		return CONNECTION_RANGE > 0 && !isBuilding && IsNetworkable();
	}
	
	/// <summary>True when some command node's network or a landed supply drone reaches the unit.</summary>
	public bool IsLinked()
	{
		foreach(UnitManager cn in GameSpace.instance.commandNodes)
		{
			EnergyManager em = (cn as CommandNodeManager).energyManager;
			if(em != null && em.connectedUnits.Contains(this))
			{
				return true;
			}
		}
		foreach(SupplyDroneManager sd in GameSpace.instance.supplyDrones)
		{
			if(sd.connectedUnits != null && sd.connectedUnits.Contains(this))
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Energy made by the unit goes to the command node that feeds it, counted as production.
	/// </summary>
	protected bool ProduceEnergy(float amount)
	{
		CommandNodeManager cn = primaryCommandNode;
		if(cn == null || cn.destroyed || amount <= 0)
		{
			return false;
		}
		cn.energyManager.energyStash += amount;
		cn.networkEnergyProduction += amount;
		GameSpace.instance.energyProduction += amount;
		return true;
	}
	
	// ---------------------------------------------------------------- creeper helpers
	
	protected static int GetCreeperAt(int x, int y)
	{
		if(x < 0 || y < 0 || x >= GameSpace.GAMESPACE_WIDTH || y >= GameSpace.GAMESPACE_HEIGHT)
		{
			return 0;
		}
		return GameSpace.instance.creeperSimulation.GetCreeper(x, y, false);
	}
	
	/// <summary>
	/// Takes up to amount of creeper from a cell; a cell without creeper is left as it is.
	/// Returns what was removed.
	/// </summary>
	protected static int RemoveCreeperAt(int x, int y, int amount)
	{
		int c = GetCreeperAt(x, y);
		if(c <= 0)
		{
			return 0;
		}
		int take = Math.Min(c, amount);
		GameSpace.instance.creeperSimulation.AddCreeper(x, y, -take);
		return take;
	}
	
	/// <summary>
	/// The cell within range (cells, circle) holding the most creeper, or false when none holds
	/// any.
	/// </summary>
	protected bool FindDeepestCreeper(float range, out int tx, out int ty)
	{
		tx = -1;
		ty = -1;
		int best = 0;
		int r = (int)range;
		int x0 = gameSpaceX;
		int y0 = gameSpaceY;
		for(int y = y0 - r; y <= y0 + r; y++)
		{
			for(int x = x0 - r; x <= x0 + r; x++)
			{
				int dx = x - x0;
				int dy = y - y0;
				if(dx * dx + dy * dy > range * range)
				{
					continue;
				}
				int c = GetCreeperAt(x, y);
				if(c > best)
				{
					best = c;
					tx = x;
					ty = y;
				}
			}
		}
		return best > 0;
	}
	
	/// <summary>The nearest cell within range that holds creeper.</summary>
	protected bool FindNearestCreeper(float range, out int tx, out int ty)
	{
		tx = -1;
		ty = -1;
		int bestDist = int.MaxValue;
		int r = (int)range;
		int x0 = gameSpaceX;
		int y0 = gameSpaceY;
		for(int y = y0 - r; y <= y0 + r; y++)
		{
			for(int x = x0 - r; x <= x0 + r; x++)
			{
				int dx = x - x0;
				int dy = y - y0;
				int d = dx * dx + dy * dy;
				if(d > range * range || d >= bestDist)
				{
					continue;
				}
				if(GetCreeperAt(x, y) > 0)
				{
					bestDist = d;
					tx = x;
					ty = y;
				}
			}
		}
		return tx != -1;
	}
	
	/// <summary>Removes up to amount creeper from every cell of a circle; returns the total.</summary>
	protected static int RemoveCreeperInCircle(int cx, int cy, float radius, int amount)
	{
		int total = 0;
		int r = (int)radius;
		for(int y = cy - r; y <= cy + r; y++)
		{
			for(int x = cx - r; x <= cx + r; x++)
			{
				int dx = x - cx;
				int dy = y - cy;
				if(dx * dx + dy * dy <= radius * radius)
				{
					total += RemoveCreeperAt(x, y, amount);
				}
			}
		}
		return total;
	}
	
	protected float DistanceTo(UnitManager other)
	{
		float dx = other.gameSpaceX - gameSpaceX;
		float dy = other.gameSpaceY - gameSpaceY;
		return Mathf.Sqrt(dx * dx + dy * dy);
	}
	
	// ---------------------------------------------------------------- flight and weapons
	
	/// <summary>Moves speed (world units) towards the centre of the cell; true once there.</summary>
	protected bool MoveTowardsCell(int x, int y, float speed)
	{
		Vector3 p = transform.localPosition;
		Vector3 target = new Vector3(GameSpace.instance.GetWorldX(x), GameSpace.instance.GetWorldY(y), p.z);
		Vector3 d = target - p;
		if(d.magnitude <= speed)
		{
			transform.localPosition = target;
			return true;
		}
		transform.localPosition = p + d.normalized * speed;
		return false;
	}
	
	/// <summary>Puts the unit over the centre of the cell under the world point, altitude above its base.</summary>
	protected void PlaceOverCell(float worldX, float worldY, float altitude)
	{
		GameSpace gs = GameSpace.instance;
		int x = gs.GetGameSpaceX(worldX);
		int y = gs.GetGameSpaceY(worldY);
		transform.localPosition = new Vector3(gs.GetWorldX(x), gs.GetWorldY(y), baseHeight - altitude);
	}
	
	/// <summary>Sets the unit altitude above its base height; its cell stays the same.</summary>
	protected void SetAltitude(float altitude)
	{
		Vector3 p = transform.localPosition;
		p.z = baseHeight - altitude;
		transform.localPosition = p;
	}
	
	/// <summary>
	/// Counts a weapon's reload down; true when it may fire: reloaded, armed, active and holding
	/// ammoPerShot.
	/// </summary>
	protected bool ReadyToFire(ref int fireTimer, float ammoPerShot)
	{
		if(fireTimer > 0)
		{
			fireTimer--;
		}
		if(fireTimer > 0 || !armed || !base.enabled || ammo < ammoPerShot)
		{
			return false;
		}
		return true;
	}
	
	/// <summary>A shot's ammo is spent and the reload begins, shortened by the fire rate tech.</summary>
	protected void Fired(ref int fireTimer, int fireInterval, float ammoPerShot)
	{
		ammo -= ammoPerShot;
		fireTimer = (int)(fireInterval / NumenManager.GetTechFactor("TechFireRate"));
	}
	
	/// <summary>um becomes the target when it is in the game, within range and nearer than best.</summary>
	protected void ConsiderTarget(UnitManager um, float range, ref UnitManager target, ref float best)
	{
		if(um == null || um.destroyed)
		{
			return;
		}
		float d = DistanceTo(um);
		if(d <= range && d < best)
		{
			best = d;
			target = um;
		}
	}
	
	/// <summary>A hit takes damage from the unit's health; at 0 it is destroyed.</summary>
	protected static void DamageUnit(UnitManager um, float damage)
	{
		um.health -= damage;
		if(um.health <= 0)
		{
			um.DestroyUnit(false, 0.5f, true);
		}
	}
	
	// ---------------------------------------------------------------- destruction
	
	/// <summary>
	/// Removes the unit: its cells are freed, the count of its kind is lowered, it leaves the
	/// selection and the GameSpace sets, and an explosion of the given scale is shown when
	/// explode is set and explosions are on. userAction marks a removal the player (or the unit's
	/// own end) asked for; a player unit removed otherwise counts as damage
	/// (GameSpace.unitHasBeenDamaged).
	/// </summary>
	public virtual void DestroyUnit(bool userAction, float explosionScale = 1f, bool explode = true)
	{
		if(destroyed)
		{
			return;
		}
		destroyed = true;
		if(!userAction && GameSpace.instance.IsPlayerUnit(this))
		{
			GameSpace.instance.unitHasBeenDamaged = true;
		}
		
		selected = false;
		if(_editSelected)
		{
			editSelected = false;
		}
		
		UndeployFootprint();
		Unregister();
		UnitSettings.IncrementUnitCount(gameObject.name, -1);
		RefreshBuildLabels();
		
		if(explode && GameSpace.instance.showExplosions)
		{
			EffectManager effect = EffectManager.GetEffect("Explosion", new Vector3(coordX, coordY, -1f), new Vector3(explosionScale * unitGameSpaceWidth * GameSpace.CELL_SIZE, explosionScale * unitGameSpaceHeight * GameSpace.CELL_SIZE, 1f), 1f / 30f);
			effect.abortTime = 30;
		}
		
		if(crplCores != null)
		{
			foreach(CrplCore core in crplCores)
			{
				core.unit = null;
				GameSpace.instance.corePool.Push(core);
			}
			crplCores.Clear();
		}
		
		UnityEngine.Object.Destroy(gameObject);
	}
	
	// ---------------------------------------------------------------- scripts
	
	public List<CrplCore> GetCrplCores()
	{
		return crplCores;
	}
	
	public CrplCore AddCrplCore(string scriptName)
	{
		if(crplCores == null)
		{
			crplCores = new List<CrplCore>();
		}
		CrplCore core = GameSpace.instance.corePool.Count > 0 ? GameSpace.instance.corePool.Pop() : new CrplCore();
		core.scriptName = scriptName;
		core.unit = this;
		crplCores.Add(core);
		return core;
	}
	
	// ---------------------------------------------------------------- save
	
	/// <summary>
	/// The unit's element, named by its prefab name, holding its UID, place and live state.
	/// Subclasses add their own values in WriteState.
	/// </summary>
	public XmlNode WriteXML(XmlNode parent)
	{
		XmlElement node = XMLHelper.WriteNode(parent, gameObject.name);
		XMLHelper.WriteNode(node, "unitUID", unitUID);
		XMLHelper.WriteNode(node, "x", coordX);
		XMLHelper.WriteNode(node, "y", coordY);
		XMLHelper.WriteNode(node, "z", transform.localPosition.z);
		XMLHelper.WriteNode(node, "health", health);
		XMLHelper.WriteNode(node, "ammo", ammo);
		XMLHelper.WriteNode(node, "ammoAC", ammoAC);
		XMLHelper.WriteNode(node, "isBuilding", isBuilding);
		XMLHelper.WriteNode(node, "enabled", base.enabled);
		XMLHelper.WriteNode(node, "armed", armed);
		XMLHelper.WriteNode(node, "resupplied", resupplied);
		XMLHelper.WriteNode(node, "group", group);
		XMLHelper.WriteNode(node, "createFootprint", createFootprint);
		XMLHelper.WriteNode(node, "width", unitGameSpaceWidth);
		XMLHelper.WriteNode(node, "height", unitGameSpaceHeight);
		if(crplCores != null && crplCores.Count > 0)
		{
			XmlElement cores = XMLHelper.WriteNode(node, "CrplCores");
			foreach(CrplCore core in crplCores)
			{
				core.WriteXML(cores);
			}
		}
		WriteState(node);
		return node;
	}
	
	protected virtual void WriteState(XmlElement node)
	{
	}
	
	public void ReadXML(XmlNode node)
	{
		int uid = XMLHelper.ReadIntNode(node, "unitUID");
		if(GameSpace.instance.unitUIDTable.ContainsKey(unitUID) && GameSpace.instance.unitUIDTable[unitUID] == this)
		{
			GameSpace.instance.unitUIDTable.Remove(unitUID);
		}
		unitUID = uid;
		GameSpace.instance.unitUIDTable[unitUID] = this;
		
		transform.localPosition = new Vector3((float)XMLHelper.ReadDoubleNode(node, "x"), (float)XMLHelper.ReadDoubleNode(node, "y"), (float)XMLHelper.ReadDoubleNode(node, "z"));
		health = (float)XMLHelper.ReadDoubleNode(node, "health");
		ammo = (float)XMLHelper.ReadDoubleNode(node, "ammo");
		ammoAC = (float)XMLHelper.ReadDoubleNode(node, "ammoAC");
		isBuilding = XMLHelper.ReadBoolNode(node, "isBuilding");
		enabled = XMLHelper.ReadBoolNode(node, "enabled");
		armed = XMLHelper.ReadBoolNode(node, "armed");
		resupplied = XMLHelper.ReadBoolNode(node, "resupplied");
		group = XMLHelper.ReadIntNode(node, "group");
		createFootprint = XMLHelper.ReadBoolNode(node, "createFootprint");
		if(XMLHelper.NodeExists(node, "width"))
		{
			unitGameSpaceWidth = XMLHelper.ReadIntNode(node, "width");
			unitGameSpaceHeight = XMLHelper.ReadIntNode(node, "height");
		}
		XmlNode cores = node.SelectSingleNode("CrplCores");
		if(cores != null)
		{
			foreach(XmlNode coreNode in cores.SelectNodes("CrplCore"))
			{
				CrplCore core = AddCrplCore(null);
				core.ReadXML(coreNode);
				core.Compile();
			}
		}
		ReadState(node);
	}
	
	protected virtual void ReadState(XmlNode node)
	{
	}
}
