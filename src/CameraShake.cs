/*
 * Sways the camera along a figure-eight path. Each frame, two advancing counters feed Headbob,
 * which turns them into target position and rotation offsets from the starting pose, and the
 * transform eases toward those targets. Start must record the starting pose before Update runs.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    public float amplitude = 10f;
    public float period = 5f;

     Vector3 startPos;
     Vector3 startRot;

    float movementCounter;
    float camMovementCounter;

    Vector3 TargetCamPosition;
    Vector3 TargetCamRot;

    // Start is called before the first frame update
    protected void Start()
    {
        startPos = transform.localPosition;
        startRot = transform.rotation.eulerAngles;
    }

    protected void Update()
    {
        Headbob(movementCounter, 0.1f, 0.1f);
        
            movementCounter += Time.deltaTime * 0.5f;
   
        // Lerping by deltaTime each frame covers only part of the remaining distance, so the
        // camera eases toward the target rather than snapping to it.
        transform.localPosition = Vector3.Lerp(transform.localPosition, TargetCamPosition, Time.deltaTime * 1);

        // This second call overwrites both targets, so the position lerp above must run before it
        // to use the 0.1-unit values, while the rotation uses these 4-degree ones.
        Headbob(camMovementCounter, 4f, 4f);
        camMovementCounter += Time.deltaTime * 0.2f;
        transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(TargetCamRot), Time.deltaTime * 1);
    }

    private void Headbob(float p_z, float p_x_intensity, float p_y_intensity)
    {
        float multiplier = 1f;

        // X follows cos(p_z) and Y follows sin(2·p_z), so Y runs two cycles per X cycle and traces
        // a figure eight; at p_z = 0 the offset is (p_x_intensity, 0, 0).
        TargetCamPosition = startPos + new Vector3(Mathf.Cos(p_z) * p_x_intensity * multiplier, Mathf.Sin(p_z * 2) * p_y_intensity * multiplier, 0);
        TargetCamRot = startRot + new Vector3(Mathf.Cos(p_z) * p_x_intensity * multiplier, Mathf.Sin(p_z * 2) * p_y_intensity * multiplier, 0);
    }

}
