/*
 * Manages an array of fixed cameras for a car, cycling through them with Next and keeping the
 * selected camera's enabled state in step with showFixedCams each frame. All methods share the
 * index m_currentFixedCam, where -1 means no fixed camera is selected. Start must run before Next
 * or Update so that the index and the cameras are set up.
 */
using UnityEngine;
[System.Serializable]
public class CarCameras : MonoBehaviour
{
    public bool showFixedCams;
    public int startupFixedCam = 0;
    public Camera[] FixedCameras;
    public Transform CameraLookAtPoint;
    public Transform DriverFront;
    public float viewDistance = 10.0f;
    public float viewHeight = 3.5f;
    public float viewDamping = 3.0f;
    public float viewMinDistance = 3.8f;
    public float viewMinHeight = 0.0f;
    /// <summary>
    /// Index into FixedCameras, or negative when none is selected; Update and Next only touch the
    /// array when it is zero or above.
    /// </summary>
    private int m_currentFixedCam = 0;
    private Vector3 m_DriverViewAngles;
	public virtual Vector3 getDriverViewAngles(){ return m_DriverViewAngles; }

    public virtual void Start(){
        // A startupFixedCam past the end of the array becomes -1. A negative value also leaves no
        // camera selected, and Next then starts again at 0.
        m_currentFixedCam = startupFixedCam;
        if (m_currentFixedCam >= FixedCameras.Length)   // only valid cameras
            m_currentFixedCam = -1;
        for (int i = 0; i < FixedCameras.Length; i++)   // disable all fixed cameras
            FixedCameras[i].enabled = false;
        if (DriverFront)
        {
            CamFreeView freeView = DriverFront.GetComponent<CamFreeView>();
            if (freeView)
                freeView.enabled = false;
            // Captures the driver camera's starting local rotation, which getDriverViewAngles
            // returns.
            m_DriverViewAngles = DriverFront.localEulerAngles;
        }
    }
    public virtual void Next(){
        if (FixedCameras.Length == 0)   // only valid cameras
            return;
        if (m_currentFixedCam >= 0)
        {   // switch off current
            // The post-increment disables the current camera and then moves the index, so with
            // three cameras the order is 0, 1, 2, then -1.
            FixedCameras[m_currentFixedCam++].enabled = false;
            if (m_currentFixedCam < FixedCameras.Length)
                FixedCameras[m_currentFixedCam].enabled = showFixedCams;
            else                                            //  back to chase         
                m_currentFixedCam = -1;
        }
        else
        {   //  start fixed cams         
            m_currentFixedCam = 0;
            FixedCameras[m_currentFixedCam].enabled = showFixedCams;
        }
    }
    public virtual void Update(){
        // fixed cams display check
        if (m_currentFixedCam >= 0)
        {
            if (showFixedCams && !FixedCameras[m_currentFixedCam].enabled)            // for fixed cam only
                FixedCameras[m_currentFixedCam].enabled = true;
            if (!showFixedCams && FixedCameras[m_currentFixedCam].enabled)            // for fixed cam only
                FixedCameras[m_currentFixedCam].enabled = false;
        }
    }
}
