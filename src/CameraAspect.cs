/*
 * Forces the camera's aspect ratio to 1.7066 at start, optionally printing the previous value
 * first.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class CameraAspect : MonoBehaviour
{
    public bool printOrgAspect;

    void Start()
    {
        if (printOrgAspect) print(GetComponent<Camera>().aspect);
        
        GetComponent<Camera>().aspect = 1.7066f;
    }
}
