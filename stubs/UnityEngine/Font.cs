// Stand-in of the engine's Font: a named font asset (nothing is drawn).
namespace UnityEngine
{
	public sealed class Font : Object
	{
	}
}
