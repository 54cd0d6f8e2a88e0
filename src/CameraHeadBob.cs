using System.Collections;
using UnityEngine;

public class CameraHeadBob : CameraShake
{
    public float landingDip = 0.2f;

    //dips the camera when the player lands, the sway of CameraShake brings it back
    public IEnumerator LandingBob()
    {
        transform.localPosition += Vector3.down * landingDip;
        yield return null;
    }
}
