/*
 * Keeps one inactive copy of the arrow prefab per tracked object. Adding an object that is already
 * tracked does nothing, and removing one destroys its arrow.
 */
using UnityEngine;
using System.Collections.Generic;

public class OffscreenIndicatorManager : MonoBehaviour
{
    public GameObject arrow;

    /// <summary>
    /// Maps each tracked object to its own arrow instance.
    /// </summary>
    private Dictionary<GameObject, GameObject> objsToTrack = new Dictionary<GameObject, GameObject>();

    public void AddObj(GameObject t)
    {
        if (!objsToTrack.ContainsKey(t))
        {
            GameObject go = GameObject.Instantiate(arrow) as GameObject;
            NGUITools.SetActive(go, false);
            objsToTrack[t] = go;
        }
    }

    public void RemoveObj(GameObject t)
    {
        if (objsToTrack.ContainsKey(t))
        {
            Destroy(objsToTrack[t]);
            objsToTrack.Remove(t);
        }
    }

    private void Update()
    {
        foreach (KeyValuePair<GameObject, GameObject> item in objsToTrack)
        {
            
        }
    }
}
