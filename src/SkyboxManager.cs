using System;
using System.Collections;
using Mirror;
using UnityEngine;

public class SkyboxManager : NetworkBehaviour {
    
    [SyncVar]
    public bool setDay;
    private bool isAlreadyDay;
    private bool isAlreadyNight;
    public Material skyboxMat;
    public Transform skyboxoObjs;
    public float startBlend;
    public float endBlend;
    public Vector2 blend;
    public Vector3 startRot;
    public Vector3 endRot;
    public Vector3 endToStartRot;
    public Light sceneLight;
    public Color32 daySceneLightColor;
    public Color32 nightSceneLightColor;
    public float smoothTime = 8;

    [SerializeField]
    private bool isDone = true;

    // Start is called before the first frame update
    void Start()
    {
        //if setDay is set, it will set the default for all cleints that joins the server
        if (setDay)
        {
            isAlreadyNight = false;
            isAlreadyDay = true;
            // If we are already in the day section, set day mode
            sceneLight.color = daySceneLightColor;
            skyboxoObjs.rotation = Quaternion.Euler(startRot);
            skyboxMat.SetTextureOffset("_MainTex", new Vector2(1, 0));
            return;
        }

        isAlreadyNight = true;
        isAlreadyDay = false;
        // Setting Night mode
        sceneLight.color = nightSceneLightColor;
        skyboxoObjs.rotation = Quaternion.Euler(endRot);
        skyboxMat.SetTextureOffset("_MainTex", new Vector2(1.5f, 0));
    }

    //updates the skybox and day/night mode based on our sync var
    [ServerCallback]
    private void Update()
    {
        //if it is night and it didn't set the night already, then set night
        if (setDay == false && isAlreadyNight == false)
        {
            isAlreadyNight = true;
            isAlreadyDay = false;
            RpcTimeToNight();
        }
        
        //if it is day and it didn't set the day already, then set day
        if(setDay == true && isAlreadyDay == false)
        {
            isAlreadyNight = false;
            isAlreadyDay = true;
            RpcTimeToDay();
        }
        
        //updating the blend variable based on the current textOffset variable on skybox _MainTex of its material
        blend = skyboxMat.GetTextureOffset("_MainTex");

        //https://wiki.unity3d.com/index.php/Skybox_Blended go here for reference for skybox blending
    }
    
    //calls the rpc to let all clients change the skybox to night
    private void CmdSetNight()
    {
        RpcTimeToNight();
    }
    
    // Server side RPC to tell the clients to change skybox to night
    [ClientRpc]
    public void RpcTimeToNight()
    {
        blend = skyboxMat.GetTextureOffset("_MainTex"); //a client's blend is not refreshed by the server's Update
        isAlreadyNight = true;
        isAlreadyDay = false;

        StopCoroutine("ChangeValue");

        isDone = true;
        StartCoroutine("ChangeValue", new object[]{
            blend.x, endBlend, startRot, endRot, nightSceneLightColor
            }
        );
        isDone = false;
    }

    //calls the rpc to let all clients change the skybox to day
    private void CmdSetDay()
    {
        RpcTimeToDay();
    }

    // Server side RPC to tell the clients to change skybox to day
    [ClientRpc]
    public void RpcTimeToDay()
    {
        blend = skyboxMat.GetTextureOffset("_MainTex"); //a client's blend is not refreshed by the server's Update
        isAlreadyNight = false;
        isAlreadyDay = true;

        StopCoroutine("ChangeValue");

        isDone = true;
        StartCoroutine("ChangeValue", new object[]{
            blend.x, startBlend, endToStartRot, startRot, daySceneLightColor
            }
        );
        isDone = false;
    }

    //whenever we shut down the application (server or client side), set the day to be the default on next launch
    private void OnApplicationQuit()
    {
        skyboxMat.SetTextureOffset("_MainTex", new Vector2(1, 0));
    }

    //coroutine to change the skybox values (positions and colors) from day to night over the course of seconds or milliseconds and vice versa
    IEnumerator ChangeValue(object[] parms)
    {
        //variables passed in to begin coroutine
        float start = (float)parms[0];
        float end = (float)parms[1];
        Vector3 rotStart = (Vector3)parms[2];
        Vector3 rotEnd = (Vector3)parms[3];
        Color32 TargetColor = (Color32)parms[4];

        //set the variables from start to the end values
        skyboxMat.SetTextureOffset("_MainTex", new Vector2(start, 0));
        skyboxoObjs.rotation = Quaternion.Euler(rotStart);

        //this part is to set the scene's lights to the opposite times, for example day currently set -> night light will set
        if (TargetColor.Equals(daySceneLightColor))
        {
            Debug.Log("Day is arising");
            sceneLight.color = nightSceneLightColor;
        }
        else if (TargetColor.Equals(nightSceneLightColor))
        {
            Debug.Log("Good Night");
            sceneLight.color = daySceneLightColor;
        }

        //while loop to check if need to continue
        while (Vector2.Distance(skyboxMat.GetTextureOffset("_MainTex"), new Vector2(end, 0)) > 0.0001f)
        {
            //lerping values from start to end times skybox movement time
            skyboxMat.SetTextureOffset("_MainTex", Vector2.Lerp(skyboxMat.GetTextureOffset("_MainTex"), new Vector2(end, 0), Time.deltaTime * smoothTime));

            //lerping skybox rotations from start to end rotations times skybox movement time
            skyboxoObjs.rotation = Quaternion.LerpUnclamped(skyboxoObjs.rotation, Quaternion.Euler(rotEnd), Time.deltaTime * smoothTime);

            //lerping light colors from start to end colors times skybox movement time
            sceneLight.color = Color32.Lerp(sceneLight.color, TargetColor, Time.deltaTime * smoothTime * 9.3f);

            //pausing the loop to end of each frame
            yield return new WaitForEndOfFrame();
        }

        //setting the values to the end values
        skyboxMat.SetTextureOffset("_MainTex", new Vector2(end, 0));
        skyboxoObjs.rotation = Quaternion.Euler(rotEnd);
        sceneLight.color = TargetColor;

        isDone = true;
    }
}
