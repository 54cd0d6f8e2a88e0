/*
 * Saves and loads a ProfileData as JSON in profile.mfdat under Application.persistentDataPath;
 * loading falls back to a default guest profile.
 */
using System.IO;
using UnityEngine;

public class Data : MonoBehaviour
{
    public static ProfileData myProfile = new ProfileData();

    public static void SaveProfile(ProfileData t_profileData)
    {
        try
        {
            string fileLocation = Application.persistentDataPath + "/profile.mfdat";
            
            if (File.Exists(fileLocation))
            {
                // The old file is removed before writing, and any IO or serialization error is
                // logged and rethrown to the caller.
                File.Delete(fileLocation);
            }
            
            File.WriteAllText(fileLocation, JsonUtility.ToJson(t_profileData));
        }
        catch
        {
            Debug.Log("Something Went Wrong");
            throw;
        }
    }

    public static ProfileData LoadProfile()
    {
        ProfileData myProfileData = new ProfileData();
        // A missing file, a read or parse error, or JSON that yields null all return the default
        // ProfileData (GUEST_PLAYER, zeros) instead of throwing.
        try
        {
            string fileLocation = Application.persistentDataPath + "/profile.mfdat";

            if (File.Exists(fileLocation))
            {
                ProfileData loaded = JsonUtility.FromJson<ProfileData>(File.ReadAllText(fileLocation));
                if (loaded != null)
                {
                    myProfileData = loaded;
                }
            }
        }
        catch
        {
            Debug.Log("File not found...");
        }
        return myProfileData;
    }
}
