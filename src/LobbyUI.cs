using UnityEngine;
using UnityEngine.UI;
using TMPro;

//handles game lobby for players in lobby and their responsibility to the network
public class LobbyUI : MonoBehaviour
{
    [Header("UI")]
    [SerializeField]
    public GameObject lobbyUI = null;
    [SerializeField]
    public Button startGameButton = null;
    [SerializeField]
    public TextMeshProUGUI[] playerNameTexts = new TextMeshProUGUI[10];
    [SerializeField]
    public TextMeshProUGUI[] playerReadyTexts = new TextMeshProUGUI[10];
}
