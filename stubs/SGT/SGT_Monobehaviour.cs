// Stand-in of the Space Graphics Toolkit's SGT_Monobehaviour: tells a component whether it is new, a copy of another (Instantiate copies its fields) or awake again, and when it is destroyed.
using System.Reflection;
using UnityEngine;

public abstract class SGT_Monobehaviour : MonoBehaviour
{
	[SerializeField]
	private bool awakeCalled;

	[SerializeField]
	private int awakeInstanceID;

	/// <summary>The one scale factor of the object in the world: the largest axis of its world scale.</summary>
	public float UniformScale
	{
		get
		{
			Vector3 s = transform.lossyScale;
			return Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
		}
	}

	/// <summary>Objects an editor undo records for this component.</summary>
	public virtual Object[] UndoTargets
	{
		get
		{
			return new Object[] { this };
		}
	}

	/// <summary>
	/// First Awake of a new component: AwakeOriginal. A component whose fields came from another
	/// (a copy, which keeps the other's id): AwakeDuplicate. The same component awake once more: AwakeAgain.
	/// </summary>
	public void Awake()
	{
		int id = GetInstanceID();
		if (!awakeCalled)
		{
			awakeCalled = true;
			awakeInstanceID = id;
			Call("AwakeOriginal");
		}
		else if (awakeInstanceID != id)
		{
			awakeInstanceID = id;
			Call("AwakeDuplicate");
		}
		else
		{
			Call("AwakeAgain");
		}
	}

	public void OnDestroy()
	{
		Call("DestroyInstance");
	}

	private void Call(string method)
	{
		MethodInfo m = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null);
		if (m != null)
		{
			m.Invoke(this, null);
		}
	}
}
