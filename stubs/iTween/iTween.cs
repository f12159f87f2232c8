// Stand-in of iTween: the ValueTo and MoveTo tweens the game starts, run as a component on the target over game time.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		linear,
		easeOutExpo,
	}

	/// <summary>The "name" the tween was given, empty when none.</summary>
	public string _name = "";

	/// <summary>"value" or "move".</summary>
	public string type;

	private Hashtable args;
	private float time = 1f;
	private float runningTime = 0f;
	private bool isRunning = false;
	private EaseType easeType = EaseType.easeOutExpo;
	private float fromValue;
	private float toValue;
	private Vector3 fromPosition;
	private Vector3 toPosition;

	/// <summary>Builds the argument table from name/value pairs.</summary>
	public static Hashtable Hash(params object[] args)
	{
		Hashtable hashTable = new Hashtable(args.Length / 2);
		if (args.Length % 2 != 0)
		{
			Debug.LogError("Tween Error: Hash requires an even number of arguments!");
			return null;
		}
		for (int i = 0; i < args.Length - 1; i += 2)
		{
			hashTable.Add(args[i], args[i + 1]);
		}
		return hashTable;
	}

	/// <summary>Runs a number from "from" to "to" over "time", sending "onupdate"(value) to target every frame.</summary>
	public static void ValueTo(GameObject target, Hashtable args)
	{
		if (!args.Contains("onupdate") || !args.Contains("from") || !args.Contains("to"))
		{
			Debug.LogError("iTween Error: ValueTo() requires an 'onupdate' callback function and a 'from' and 'to' property.");
			return;
		}
		Launch(target, args, "value");
	}

	/// <summary>Moves target's world position to "position" over "time".</summary>
	public static void MoveTo(GameObject target, Hashtable args)
	{
		Launch(target, args, "move");
	}

	private static void Launch(GameObject target, Hashtable args, string type)
	{
		// A new tween of the same kind on the same object replaces the one running.
		foreach (iTween item in target.GetComponents<iTween>())
		{
			if (item.type == type)
			{
				item.isRunning = false;
				Destroy(item);
			}
		}
		iTween tween = target.AddComponent<iTween>();
		tween.type = type;
		tween.args = args;
		if (args.Contains("name"))
		{
			tween._name = (string)args["name"];
		}
		if (args.Contains("time"))
		{
			tween.time = Convert.ToSingle(args["time"]);
		}
		if (args.Contains("easetype"))
		{
			object e = args["easetype"];
			tween.easeType = (e is string) ? (EaseType)Enum.Parse(typeof(EaseType), (string)e, true) : (EaseType)e;
		}
		if (type == "value")
		{
			tween.fromValue = Convert.ToSingle(args["from"]);
			tween.toValue = Convert.ToSingle(args["to"]);
		}
		tween.isRunning = true;
	}

	private void Update()
	{
		if (!isRunning)
		{
			return;
		}
		if (runningTime == 0f && type == "move")
		{
			fromPosition = transform.position;
			toPosition = (Vector3)args["position"];
		}
		runningTime += Time.deltaTime;
		float percentage = (time > 0f) ? Mathf.Clamp01(runningTime / time) : 1f;
		Apply(percentage);
		if (percentage >= 1f)
		{
			isRunning = false;
			Destroy(this);
		}
	}

	private void Apply(float percentage)
	{
		if (type == "value")
		{
			float value = Ease(fromValue, toValue, percentage);
			gameObject.SendMessage((string)args["onupdate"], value, SendMessageOptions.DontRequireReceiver);
		}
		else if (type == "move")
		{
			transform.position = new Vector3(
				Ease(fromPosition.x, toPosition.x, percentage),
				Ease(fromPosition.y, toPosition.y, percentage),
				Ease(fromPosition.z, toPosition.z, percentage));
		}
	}

	private float Ease(float start, float end, float value)
	{
		if (value >= 1f)
		{
			return end;
		}
		switch (easeType)
		{
			case EaseType.linear:
				return Mathf.Lerp(start, end, value);
			default:
				return (end - start) * (-Mathf.Pow(2, -10 * value) + 1) + start;
		}
	}
}
