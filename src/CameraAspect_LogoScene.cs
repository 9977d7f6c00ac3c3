/*
 * Forces this camera's aspect ratio to 1.5 at startup.
 */
using UnityEngine;

public class CameraAspect_LogoScene : MonoBehaviour {
    private void Start() {
        GetComponent<Camera>().aspect = 1.5f;
    }
}
