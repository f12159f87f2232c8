/*
 * Each frame, aligns the object's forward and up directions with the main camera's.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
    void Update()
        {
            transform.LookAt(transform.position + Camera.main.transform.rotation * Vector3.forward,
                             Camera.main.transform.rotation * Vector3.up);
        }

}
