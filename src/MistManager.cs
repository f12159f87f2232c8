using UnityEngine;

/// <summary>
/// A wisp of mist rising from deep creeper (pooled by GameSpace as "Mist"). It drifts up and
/// fades over LIFETIME updates, then goes back to the pool.
/// </summary>
public class MistManager : MonoBehaviour
{
	public const int LIFETIME = 60;
	// cells tried per update for a new wisp
	private const int TRIES_PER_UPDATE = 3;
	private static System.Random random = new System.Random();

	[System.NonSerialized]
	public int age;
	[System.NonSerialized]
	public float alpha;

	/// <summary>
	/// Starts wisps over cells holding at least one level of creeper.
	/// </summary>
	public static void Spawn(CreeperSimulation sim)
	{
		for(int n=0;n<TRIES_PER_UPDATE;n++)
		{
			int x = random.Next(sim.width);
			int y = random.Next(sim.height);
			if(sim.GetCreeper(x, y, true) >= CreeperSimulation.CREEPER_UNIT)
			{
				MistManager mist = GameSpace.instance.mistPool.Get();
				if(mist != null)
				{
					mist.Init(x, y);
				}
			}
		}
	}

	public void Init(int gameSpaceX, int gameSpaceY)
	{
		age = 0;
		alpha = 1f;
		transform.position = new Vector3(GameSpace.instance.GetWorldX(gameSpaceX), GameSpace.instance.GetWorldY(gameSpaceY), -1f);
	}

	public void GameUpdate()
	{
		age++;
		alpha = 1f - (float)age / LIFETIME;
		transform.position += new Vector3(0f, 0.2f, 0f);
		if(age >= LIFETIME)
		{
			GameSpace.instance.mistPool.Pool(this);
		}
	}
}
