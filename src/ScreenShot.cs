using UnityEngine;

public class ScreenShot : MonoBehaviour
{
    public RenderTexture rt;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if(Input.GetKeyDown(KeyCode.F2))
        {
            SaveTexture();
        }
    }

    public void SaveTexture()
    {

        Texture2D tex = toTexture2D(rt);
        byte[] bytes = tex.EncodeToPNG();
        Destroy(tex); //the texture is made anew for each screenshot
        System.IO.Directory.CreateDirectory("C:/Mafia/ScreenShots");
        System.IO.File.WriteAllBytes("C:/Mafia/ScreenShots/SavedScreen" + System.DateTime.Now.ToString("yyyyMMdd-HHmmss-fffffff") + ".png", bytes); //one file for each screenshot

    }
    Texture2D toTexture2D(RenderTexture rTex)
    {
    Texture2D tex = new Texture2D(rTex.width, rTex.height, TextureFormat.RGB24, false);
    // ReadPixels looks at the active RenderTexture.
    RenderTexture.active = rTex;
    tex.ReadPixels(new Rect(0, 0, rTex.width, rTex.height), 0, 0);
    tex.Apply();
    return tex;
    }
}
