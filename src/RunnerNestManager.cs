/*
 * A nest counts ticks in spawnTimer. Every RUNNER_SPAWN_INTERVAL ticks it counts the live runners
 * whose nest is itself and hatches one more at its own cell, but only while that count is below
 * MAX_RUNNER_POPULATION. A hatched runner takes the nest's speed, health and payload. The timer is
 * saved with the settings, so a loaded game carries on the same spawn cycle.
 */
using System.Xml;
using UnityEngine;

/// <summary>
/// A runner nest: every RUNNER_SPAWN_INTERVAL ticks it hatches a runner while fewer than
/// MAX_RUNNER_POPULATION of its runners live. Its runners get its speed, health and creeper
/// payload. It counts for victory until destroyed.
/// </summary>
public class RunnerNestManager : UnitManager
{
	public int RUNNER_SPAWN_INTERVAL = 300;
	public int MAX_RUNNER_POPULATION = 5;
	public float RUNNER_MOVE_SPEED = 0.5f;
	public float RUNNER_MAX_HEALTH = 10f;
	public float RUNNER_CREEPER_PAYLOAD = 20000000f;
	
	private int spawnTimer = 0;
	
	protected override void Register()
	{
		GameSpace.instance.runnerNests.Add(this);
	}
	
	protected override void Unregister()
	{
		GameSpace.instance.runnerNests.Remove(this);
	}
	
	protected override bool TakesCreeperDamage()
	{
		return false;
	}
	
	protected override void UnitUpdate()
	{
		spawnTimer++;
		// With an interval of 300 the timer reaches 300 on the 300th tick, and it restarts at 0
		// whether or not a runner hatches. A full nest therefore waits a whole interval before
		// trying again.
		if(spawnTimer < RUNNER_SPAWN_INTERVAL)
		{
			return;
		}
		spawnTimer = 0;
		int population = 0;
		foreach(RunnerManager rm in GameSpace.instance.runners)
		{
			// Only this nest's runners count, so runners hatched by other nests never hold back
			// its spawning.
			if(rm.nest == this && !rm.destroyed)
			{
				population++;
			}
		}
		if(population >= MAX_RUNNER_POPULATION)
		{
			return;
		}
		GameObject go = GameSpace.instance.commandCenter.CreateUnit("Runner", gameSpaceX, gameSpaceY, true);
		if(go != null)
		{
			RunnerManager runner = go.GetComponent<RunnerManager>();
			runner.nest = this;
			runner.MOVE_SPEED = RUNNER_MOVE_SPEED;
			runner.MAX_HEALTH = RUNNER_MAX_HEALTH;
			// health is set as well as MAX_HEALTH, so the runner starts full at the nest's value
			// rather than the prefab's.
			runner.health = RUNNER_MAX_HEALTH;
			runner.PAYLOAD = RUNNER_CREEPER_PAYLOAD;
		}
	}
	
	protected override void WriteState(XmlElement node)
	{
		XMLHelper.WriteNode(node, "spawnInterval", RUNNER_SPAWN_INTERVAL);
		XMLHelper.WriteNode(node, "maxPopulation", MAX_RUNNER_POPULATION);
		XMLHelper.WriteNode(node, "moveSpeed", RUNNER_MOVE_SPEED);
		XMLHelper.WriteNode(node, "maxHealth", RUNNER_MAX_HEALTH);
		XMLHelper.WriteNode(node, "payload", RUNNER_CREEPER_PAYLOAD);
		XMLHelper.WriteNode(node, "spawnTimer", spawnTimer);
	}
	
	protected override void ReadState(XmlNode node)
	{
		RUNNER_SPAWN_INTERVAL = XMLHelper.ReadIntNode(node, "spawnInterval");
		MAX_RUNNER_POPULATION = XMLHelper.ReadIntNode(node, "maxPopulation");
		RUNNER_MOVE_SPEED = (float)XMLHelper.ReadDoubleNode(node, "moveSpeed");
		RUNNER_MAX_HEALTH = (float)XMLHelper.ReadDoubleNode(node, "maxHealth");
		RUNNER_CREEPER_PAYLOAD = (float)XMLHelper.ReadDoubleNode(node, "payload");
		spawnTimer = XMLHelper.ReadIntNode(node, "spawnTimer");
	}
}
