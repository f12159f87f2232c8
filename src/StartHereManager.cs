using UnityEngine;

/// <summary>
/// Marks the "start here" hint of the main menu; MainMenu shows or hides its object.
/// </summary>
public class StartHereManager : MonoBehaviour
{
}
