using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class ProfileManager : MonoBehaviour
{
    //flag to check if player info have been updated already
    public static bool updated;

    //player profile stats fields exits in profile panel in game
    [Header("UI")]
    [SerializeField]
    private TMP_Text nameField;
    [SerializeField]
    private TMP_Text emailField;
    [SerializeField]
    private TMP_Text levelField;
    [SerializeField]
    private TMP_Text xpField;
    [SerializeField]
    private TMP_Text coinsField;

    public static string DisplayName { get; private set; }

    public void Update()
    {
        //if we didn't update the player information yet, update it
        if (updated == false)
        {
            //set the username via DBManager
            Data.myProfile.username = DBManager.username;
            nameField.text = DBManager.username;
            emailField.text = DBManager.email;
            levelField.text = DBManager.level;
            xpField.text = DBManager.exp;
            coinsField.text = DBManager.coins + " $";

            //update is done
            updated = true;
        }
    }
}
