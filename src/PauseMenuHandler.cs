/*
 * Lets a resume control clear the linked player's paused flag.
 */
using UnityEngine;

public class PauseMenuHandler : MonoBehaviour
{
    public PlayerController myPlayer;

    public void OnResume()
    {
        myPlayer.isPaused = false;
    }

}
