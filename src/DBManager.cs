/*
 * Fetches the signed-in account's username, email, level, exp, coins and inventory from a PHP
 * service into static strings, and posts changes back. updateData starts one coroutine per field,
 * and each posts the session and password saved in PlayerPrefs. A successful sendData calls
 * updateData again, so the statics match the server after any change. The six requests run
 * concurrently and may finish in any order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
public class DBManager : MonoBehaviour
{
    /// <summary>
    /// These are static so any script can read the last fetched values; each keeps its previous
    /// value, null before any success, when a fetch fails.
    /// </summary>
    public static string username, email, level, exp, coins, inv;
    public string serverAddress = "https://rallevan.example/mafia/php/"; //address of the account service
    /// <summary>
    /// Every request shares this flag: each clears it when it starts and sets it on success, so
    /// with six requests in flight it shows only the last one to write.
    /// </summary>
    bool updated = false;

    public void Start() {
        updateData();
    }

    public void updateData() {
        recieveD("username");
        recieveD("email");
        recieveD("level");
        recieveD("exp");
        recieveD("coins");
        recieveD("inv");
    }
    public void recieveD(string type) {
        StartCoroutine(recieve(type));
    }

    IEnumerator recieve(string type)
    {
        updated = false;
        WWWForm form = new WWWForm();
        // The field name and the value are both type; type is lowercased only here, so the
        // response is stored below only when type is already lowercase, as updateData passes it.
        form.AddField(type.ToLower(), type);
        form.AddField("session", PlayerPrefs.GetString("session"));
        form.AddField("password", PlayerPrefs.GetString("password"));
        using (UnityWebRequest www = UnityWebRequest.Post(serverAddress + "recieve.php", form))
        {
            yield return www.SendWebRequest();
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(www.error);
            }
            else
            {
                string text = www.downloadHandler.text;

                // A response that names an invalid password or session is logged and leaves the
                // statics untouched.
                if (text.Contains("password invalid"))
                {
                    Debug.LogError("Not Logged In. Error: " + text);
                }
                else
                {
                    if (text.Contains("session invalid"))
                    {
                        Debug.LogError("Not Logged In. Error: " + text);
                    }
                    else
                    {
                        // The raw response text is stored as it is, with no parsing, so level, exp
                        // and coins stay strings.
                        updated = true;
                        if (type == "username")
                        {
                            username = text;
                        }
                        else if (type == "email")
                        {
                            email = text;
                        }
                        else if (type == "level")
                        {
                            level = text;
                        }
                        else if (type == "exp")
                        {
                            exp = text;
                        }
                        else if (type == "coins")
                        {
                            coins = text;
                        }
                        else if (type == "inv")
                        {
                            inv = text;
                            Debug.Log(inv);
                        }

                        ProfileManager.updated = false;
                    }
                }
            }
        }
    }

    public void sendD(string type, string value, string invUpdate = "add")
    {
        StartCoroutine(sendData(type, value, invUpdate));
    }

    IEnumerator sendData(string type, string value, string invUpdate = "add")
    {
        WWWForm form = new WWWForm();
        // Only inventory changes carry invUpdate, which addInv and removeInv set to add or remove;
        // other types send just the value, and the default add goes unused.
        if (type == "inv")
        {
            form.AddField(type.ToLower(), value);
            form.AddField("invUpdate", invUpdate);
        }
        else
        {
            form.AddField(type.ToLower(), value);
        }
        form.AddField("session", PlayerPrefs.GetString("session"));
        form.AddField("password", PlayerPrefs.GetString("password"));
        using (UnityWebRequest www = UnityWebRequest.Post(serverAddress + "send.php", form))
        {
            yield return www.SendWebRequest();
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(www.error);
            }
            else
            {
                string text = www.downloadHandler.text;

                if (text.Contains("password invalid"))
                {
                    Debug.LogError("Not Logged In1!");
                }
                else
                {
                    if (text.Contains("session invalid"))
                    {
                        Debug.LogError("Not Logged In2!");
                    }
                    else
                    {
                        if (text.Contains("change unsuccessful"))
                        {
                            Debug.LogError("An unknown error occured!");
                        }
                        else
                        {
                            // A change counts as accepted unless the reply names an invalid
                            // password, an invalid session or an unsuccessful change; only then
                            // are all six fields fetched again.
                            updateData();
                        }
                    }
                }
            }
        }
    }

    public void addInv(string value)
    {
        sendD("inv", value, "add");
    }

    public void removeInv(string value)
    {
        sendD("inv", value, "remove");
    }
}
