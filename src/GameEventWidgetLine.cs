using UnityEngine;

/// <summary>
/// Marks a line drawn over the map for a game event. GameSpace hides every such line while it
/// renders the full-map screenshot and shows them again afterwards; nothing else reads it.
/// </summary>
public class GameEventWidgetLine : MonoBehaviour
{
}
