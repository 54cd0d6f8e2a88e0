/*
 * Drives the owning player's third-person camera. Mouse movement turns the cam pivot, and
 * offsetCamera sits behind it at t_offset. If a linecast finds something in between, offsetCamera
 * is pulled to just in front of the hit. Copies the client does not own switch off their head bob
 * and camera in Start, so each client renders only its own view. While the PlayerController is
 * paused, the cursor is freed and looking stops.
 */
using UnityEngine;
using Mirror;

public class CameraHandler : NetworkBehaviour
{
    public float MaxAngle = 90;
    public float MinAngle = -75;
    public float Xsensitivity = 1f;
    public float Ysensitivity = 1f;

    public Transform cam;
    public Transform offsetCamera;
    public Vector3 cameraOffset = new Vector3(0, 0, -3);
    /// <summary>
    /// Copied from cameraOffset once in Start, so later changes to cameraOffset do not affect Look.
    /// </summary>
    private Vector3 t_offset;

    /// <summary>
    /// Only x and y are used, as pitch and yaw in degrees for Quaternion.Euler, not as quaternion
    /// components.
    /// </summary>
    public Quaternion camRot;
    bool cursorLocked = false;

    void Start()
    {
        if (!hasAuthority) 
        { 
            cam.GetComponent<CameraHeadBob>().enabled = false; //toggles off headbobe
            offsetCamera.gameObject.SetActive(false); //toggles off camera
            return; 
        } //Checks if the authority is the player that owns the object

        offsetCamera.gameObject.SetActive(true); //Toggles the camera
        t_offset = cameraOffset; 
        LockCursor(true); //locks the cursor on start

        GameObject.Find("HUD").GetComponent<Canvas>().worldCamera = transform.Find("Camera/Offset Camera/UI Cam").GetComponent<Camera>(); //finds the cam used for the UI

    }
    void Update()
    {
        if (!hasAuthority) { return; }  //Checks if the authority is the player that owns the object

        LockCursor(!GetComponent<PlayerController>().isPaused); //Sets the cursors lock state to the opposite of isPaused
        Look(); //Calls the Look function
    }

    void Look()
    {
        if (GetComponent<PlayerController>().isPaused) { return; } //return if the game is paused

        // Mouse Y is negated so that moving the mouse up lowers the pitch and tilts the view up.
        // Pitch is clamped to MinAngle..MaxAngle; yaw is unbounded.
        camRot.x += Input.GetAxis("Mouse Y") * Xsensitivity * -1;
        camRot.y += Input.GetAxis("Mouse X") * Ysensitivity;
        camRot.x = Mathf.Clamp(camRot.x, MinAngle, MaxAngle); //clamps the axis of the rotation

        cam.rotation = Quaternion.Euler(camRot.x, camRot.y, camRot.z); //euler converts the angles into a quaternion rotation
        RaycastHit hit;
        // The line runs from the pivot to where the camera would sit in world space; any hit means
        // the view would be blocked.
        if(Physics.Linecast(cam.transform.position, cam.transform.position + (cam.transform.rotation * t_offset), out hit))
        {
            Debug.DrawLine(transform.position, cam.transform.position + (cam.transform.localRotation * t_offset));
            // Example: with offset (0,0,-3) and a wall 1.5 away, the target z is -1.5 + 0.2 =
            // -1.3, approached at up to 24 units per second. Moving back out uses half that speed.
            offsetCamera.transform.localPosition = Vector3.MoveTowards(offsetCamera.localPosition, new Vector3(t_offset.x, t_offset.y, -Vector3.Distance(cam.transform.position, hit.point)) + (Vector3.forward * 0.2f), Time.deltaTime * 24); //pulls the camera in front of whatever blocks it
        }
        else
        {
            offsetCamera.localPosition = Vector3.MoveTowards(offsetCamera.localPosition, t_offset, Time.deltaTime * 12); //moves the camera back to its default offset
        }
    }

    void LockCursor(bool value)
    {
        cursorLocked = value; //stores the cursor lock state
        if (value)
        {
            Cursor.lockState = CursorLockMode.Locked;
        }
        else if (!value) 
        {
            Cursor.lockState = CursorLockMode.None;
        }

        // Locked mode centres the cursor, and hiding it goes with locking; unlocking shows it
        // again.
        Cursor.visible = !value; //toggles teh mouse cursor on and off
    }

}
