/*
 * Button handlers toggle two pairs of panels, create versus join tabs and list versus code join
 * views, so one of each pair shows; the join-random handler does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PlayPanelManager : MonoBehaviour
{
    public GameObject createPanel;

    public GameObject joinPanel;

    public GameObject joinListPanel;

    public GameObject joinCodePanel;

    public void onCreateTabPressed()
    {
        createPanel.SetActive(true);
        joinPanel.SetActive(false);
    }

    public void onJoinTabPressed()
    {
        createPanel.SetActive(false);
        joinPanel.SetActive(true);
    }

    public void onJoinRandomPressed()
    {

    }

    /// <summary>
    /// Leaves joinPanel as the tab handlers set it.
    /// </summary>
    public void onJoinByListPressed()
    {
        joinListPanel.SetActive(true);
        joinCodePanel.SetActive(false);
    }

    public void onJoinByCodePressed()
    {
        joinCodePanel.SetActive(true);
        joinListPanel.SetActive(false);
    }
}
