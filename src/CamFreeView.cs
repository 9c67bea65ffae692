using UnityEngine;

/// <summary>
/// The driver camera's free-view script; CarCameras finds it on the driver camera and switches it off.
/// </summary>
[System.Serializable]
public class CamFreeView : MonoBehaviour
{
}
