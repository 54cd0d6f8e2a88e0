/*
 * Runs a networked social-deduction match with Mirror: once every connection has a registered
 * player, the server deals roles, and a chain of coroutines cycles timed turns (assembly day,
 * mafia night, doctor, wizard, vengeful) by setting the synced currentTurn. Clients act through
 * per-player buttons whose listeners send commands that need no authority. Each command finds the
 * caller from its connection and checks the target, the caller's role and the current turn before
 * recording a vote, heal, take-down or role reveal. SyncVar hooks copy player, role and day/night
 * state on clients. At the end of each mafia turn the server tallies kill votes and kills one
 * living player.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class InGameManager : NetworkBehaviour
{
    #region Refrences
    [Header("Refrences")]
    DiscordScript Discord;
    /// <summary>
    /// Found in OnEnable; if it is absent the scene switches straight back to the main menu.
    /// </summary>
    NetworkManagerMafia NM;
    public SkyboxManager SBM;
    #endregion
    #region Singleton
    [Header("Singleton")]
    public static InGameManager instance;
    #endregion
    #region Turns
    /// <summary>
    /// Gates every role command: kill, heal, watch and take-down are ignored unless this matches
    /// the caller's role.
    /// </summary>
    [Header("Turns")]
    [SyncVar] public Turn currentTurn;
    /// <summary>
    /// Set after any vengeful turn finishes; together with the vengeful player being dead it makes
    /// StartWizard skip the vengeful turn.
    /// </summary>
    [SyncVar] public bool vengenceServed;
    /// <summary>
    /// Guards Update so roles are dealt only once per match.
    /// </summary>
    [SyncVar] public bool gameStarted;
    #endregion
    #region Skybox
    /// <summary>
    /// The hook forwards each change to SkyboxManager, so clients switch sky with the server's day
    /// and night turns.
    /// </summary>
    [Header("Skybox")]
    [SyncVar(hook = nameof(OnSetDayChanged))]public bool setDay = true;
    #endregion
    #region Data
    [Header("Data")]
    [SyncVar] public float meetingTime;
    /// <summary>
    /// The hook drops destroyed entries, which Unity's overloaded bool conversion reports as false.
    /// </summary>
    [Header("Players")]
    [SyncVar(hook = nameof(OnPlayerAdded))] public List<PlayerController> players = new List<PlayerController>();
    #endregion
    #region Roles
    /// <summary>
    /// Before roles are dealt this is empty; AssignRoles fills it with everyone not drawn into the
    /// six-player pool.
    /// </summary>
    [Header("Roles")]
    [SyncVar(hook = nameof(OnVillagersChanged))]  public List<PlayerController> villgers = new List<PlayerController>();
    [SyncVar(hook = nameof(OnVengefulChanged))] public PlayerController vengeful;
    [SyncVar(hook = nameof(OnDoctorChanged))] public PlayerController doctor;
    [SyncVar(hook = nameof(OnWizardChanged))] public PlayerController wizard;
    /// <summary>
    /// Holds six randomly drawn players during AssignRoles; three move to mafia, and the three left
    /// become wizard, doctor and vengeful.
    /// </summary>
    public SyncList<PlayerController> selected = new SyncList<PlayerController>();
    public SyncList<PlayerController> mafia = new SyncList<PlayerController>();
    /// <summary>
    /// Counts down one per second in every turn coroutine and is synced, so clients can show the
    /// time left.
    /// </summary>
    [SyncVar] public float roundTimer = 30f;
    #endregion
    #region UI
    [Header("UI")]
    public GameObject pausePanel;
    public GameObject votePanel, killPanel, watchPanel, healPanel, takeDownPanel;
    public GameObject voteBody, killBody, watchBody, healBody, takeDownBody;
    public GameObject playerUIButton;
    /// <summary>
    /// Counts seconds since Start, independent of the turn timer.
    /// </summary>
    [SyncVar] public int turnTimeElapsed;
    #endregion
    public PlayerController myPlayer;
    /// <summary>
    /// Points the static singleton at this component.
    /// </summary>
    private void Awake() {
        instance = GetComponent<InGameManager>();
    }
    /// <summary>
    /// Starts the two server loops: the elapsed-seconds counter and the turn chain, which begins
    /// with a 30-second assembly.
    /// </summary>
    [Server]
    IEnumerator Start() {
        StartCoroutine(turnTimer());
        CmdStartRounds();
        yield return new WaitUntil(() => players.Count == 1);
    }
    /// <summary>
    /// Mirror skips this callback on clients, and the isServer check repeats that guard.
    /// </summary>
    [ServerCallback]
    private void Update() {
        if (isServer) {
            // Roles are dealt in the first frame where the registered player count matches the
            // server's connection count.
            if (players.Count == NetworkServer.connections.Count && !gameStarted) {
                gameStarted = true;
                AssignRoles();
            }
        }
    }
    /// <summary>
    /// Never stops; it adds one to turnTimeElapsed each second for as long as this object is alive.
    /// </summary>
    IEnumerator turnTimer() {
        while (true) {
            turnTimeElapsed += 1;
            yield return new WaitForSeconds(1);
        }
    }
    /// <summary>
    /// Needs at least six players, because six distinct players are drawn from the villager copy
    /// before any role is given.
    /// </summary>
    [Server]
    public void AssignRoles() {
        villgers = players.ToList();
        // Each drawn player is removed from villgers, so a redraw of someone already in selected
        // cannot happen and every loop pass adds one player.
        for (int i = 0; i < 6; i++) {
            int rand = -1;
            while (rand == -1) {
                rand = UnityEngine.Random.Range(0, villgers.Count);
                if (selected.Contains(villgers[rand]))
                    rand = -1;
            }
            if (!selected.Contains(villgers[rand])) {
                selected.Add(villgers[rand]);
                villgers.Remove(villgers[rand]);
            }
        }
        // Moves three of the six pooled players into mafia, which leaves exactly three in
        // selected.
        for (int i = 0; i < 3; i++) {
            int rand = -1;
            while (rand == -1) {
                rand = UnityEngine.Random.Range(0, selected.Count);
                if(mafia.Contains(selected[rand]))
                    rand = -1;
            }
            if (!mafia.Contains(selected[rand])) {
                mafia.Add(selected[rand]);
                selected.Remove(selected[rand]);
            }
        }

        int randWizard = UnityEngine.Random.Range(0, selected.Count);
        wizard = selected[randWizard];
        // Doctor keeps index 0 unless the wizard already has it; then it is redrawn until it
        // differs. Example: wizard 2 gives doctor 0, and wizard 0 gives doctor 1 or 2.
        int randDoctor = 0;
        while (randDoctor == randWizard && randDoctor <= 3)
                randDoctor = UnityEngine.Random.Range(0, selected.Count);
        doctor = selected[randDoctor];
        int randVengeful = 0;
        // With three pooled players randDoctor is always at most 3, so vengeful is redrawn until
        // it differs from both; wizard 2 and doctor 0 force vengeful to index 1.
        while ((randVengeful == randDoctor && randDoctor <= 3) || (randVengeful == randWizard && randDoctor <= 3))
                randVengeful = UnityEngine.Random.Range(0, selected.Count);
        vengeful = selected[randVengeful];
        // Roles are written last, so every player ends with exactly one role: villagers, three
        // mafia, then the three specials.
        for (int i = 0; i < villgers.Count; i++) {
            villgers[i].playerRole = PlayerRole.Villager;
        }
        for (int i = 0; i < mafia.Count; i++) {
            mafia[i].playerRole = PlayerRole.Mafia;
        }
        doctor.playerRole = PlayerRole.Doctor;
        wizard.playerRole = PlayerRole.Wizard;
        vengeful.playerRole = PlayerRole.Vengeful;
    }
    [ClientRpc]
    void RpcSetButtonParent(GameObject obj,GameObject parent) {
        obj.transform.parent = parent.transform;
    }
    public void OnEnable() {
        NM = FindObjectOfType<NetworkManagerMafia>();
        // A missing network manager means the scene was not entered through a match, so the menu
        // is loaded and the presence update is skipped.
        if (NM == null)
        {
            SceneManager.LoadScene("MainMenu");
            return;
        }

        //Discord related stuff
        Discord = FindObjectOfType<DiscordScript>();
        if (Discord.EnabledDiscord == true)
        {
            // The first ten characters of the scene name are cut off before it is shown; a shorter
            // name makes String.Remove throw.
            Discord.State = "Map: " + SceneManager.GetActiveScene().name.Remove(0, 10);
            Discord.Details = "In a match";
            Discord.TimestampsType = DiscordScript.StampType.Elapsed;
            Discord.UpdateRPC();
        }
    }
    #region Clients
    /// <summary>
    /// For each player, one button is made under each of the five action panels, labelled with that
    /// player's name and wired to the matching command.
    /// </summary>
    public void AddButtons() {
        for (int i = 0; i < players.Count; i++) {
            InGameManager manager = GameObject.Find("Manager").GetComponent<InGameManager>();
            GameObject currentVote = Instantiate(manager.playerUIButton, manager.voteBody.transform);
            GameObject currentKill = Instantiate(manager.playerUIButton, manager.killBody.transform);
            GameObject currentWatch = Instantiate(manager.playerUIButton, manager.watchBody.transform);
            GameObject currentHeal = Instantiate(manager.playerUIButton, manager.healBody.transform);
            GameObject currentTakeOut = Instantiate(manager.playerUIButton, manager.takeDownBody.transform);
            // Copied into a loop-local variable so each listener captures its own player rather
            // than the shared loop index.
            PlayerController player = players[i];
            currentVote.transform.SetParent(manager.voteBody.transform, false);
            currentKill.transform.SetParent(manager.killBody.transform, false);
            currentWatch.transform.SetParent(manager.watchBody.transform, false);
            currentHeal.transform.SetParent(manager.healBody.transform, false);
            currentTakeOut.transform.SetParent(manager.takeDownBody.transform, false);
            currentVote.transform.Find("Display Name").GetComponent<TextMeshProUGUI>().text = players[i].DisplayName;
            currentKill.transform.Find("Display Name").GetComponent<TextMeshProUGUI>().text = players[i].DisplayName;
            currentWatch.transform.Find("Display Name").GetComponent<TextMeshProUGUI>().text = players[i].DisplayName;
            currentHeal.transform.Find("Display Name").GetComponent<TextMeshProUGUI>().text = players[i].DisplayName;
            currentTakeOut.transform.Find("Display Name").GetComponent<TextMeshProUGUI>().text = players[i].DisplayName;
            currentVote.GetComponent<Button>().onClick.AddListener(() => manager.CmdOnVote(player));
            currentKill.GetComponent<Button>().onClick.AddListener(() => manager.CmdOnKill(player));
            currentHeal.GetComponent<Button>().onClick.AddListener(() => manager.CmdOnHeal(player));
            currentTakeOut.GetComponent<Button>().onClick.AddListener(() => manager.CmdOnTake(player));
            currentWatch.GetComponent<Button>().onClick.AddListener(() => manager.CmdOnWatch(player));
            // Spawning sends the buttons to clients, and the RPC then sets the parent and label
            // there by network identity.
            NetworkServer.Spawn(currentVote);
            NetworkServer.Spawn(currentKill);
            NetworkServer.Spawn(currentWatch);
            NetworkServer.Spawn(currentHeal);
            NetworkServer.Spawn(currentTakeOut);
            RpcAddButtons(player.netIdentity, currentVote.GetComponent<NetworkIdentity>(), currentKill.GetComponent<NetworkIdentity>(), currentWatch.GetComponent<NetworkIdentity>(), currentHeal.GetComponent<NetworkIdentity>(), currentTakeOut.GetComponent<NetworkIdentity>());
        }
    }
    /// <summary>
    /// Repeats on each client the parenting and labelling that AddButtons did on the server.
    /// </summary>
    [ClientRpc]
    void RpcAddButtons(NetworkIdentity player, NetworkIdentity _vote, NetworkIdentity _kill, NetworkIdentity _watch, NetworkIdentity _heal, NetworkIdentity _take) {
        InGameManager manager = GameObject.Find("Manager").GetComponent<InGameManager>();
        _vote.transform.SetParent(manager.voteBody.transform, false);
        _kill.transform.SetParent(manager.killBody.transform, false);
        _watch.transform.SetParent(manager.watchBody.transform, false);
        _heal.transform.SetParent(manager.healBody.transform, false);
        _take.transform.SetParent(manager.takeDownBody.transform, false);
        _vote.transform.Find("Display Name").GetComponent<TextMeshProUGUI>().text = player.GetComponent<PlayerController>().DisplayName;
        _kill.transform.Find("Display Name").GetComponent<TextMeshProUGUI>().text = player.GetComponent<PlayerController>().DisplayName;
        _watch.transform.Find("Display Name").GetComponent<TextMeshProUGUI>().text = player.GetComponent<PlayerController>().DisplayName;
        _heal.transform.Find("Display Name").GetComponent<TextMeshProUGUI>().text = player.GetComponent<PlayerController>().DisplayName;
        _take.transform.Find("Display Name").GetComponent<TextMeshProUGUI>().text = player.GetComponent<PlayerController>().DisplayName;
    }
    public void OnPlayerAdded(List<PlayerController> oldPlayers, List<PlayerController> newPlayers) {
        players = newPlayers;
        players.RemoveAll(x => !x);
    }
    /// <summary>
    /// Unlike OnPlayerAdded, this tolerates a null list before removing destroyed entries.
    /// </summary>
    public void OnVillagersChanged(List<PlayerController> oldPlayers, List<PlayerController> newPlayers) {
        villgers = newPlayers;
        if (villgers != null)
            villgers.RemoveAll(x => !x);
    }
    public void OnVengefulChanged(PlayerController oldPlayer, PlayerController newPlayer) {
        vengeful = newPlayer;
    }
    public void OnDoctorChanged(PlayerController oldPlayer, PlayerController newPlayer) {
        doctor = newPlayer;
    }
    public void OnWizardChanged(PlayerController oldPlayer, PlayerController newPlayer) {
        wizard = newPlayer;
    }
    public void OnSetDayChanged(bool oldValue, bool newValue) {
        SBM.setDay = newValue;
    }
    #endregion

    #region role Related
    /// <summary>
    /// Any client may call this; Mirror fills sender with the calling connection, which is used to
    /// look up the voting player.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void CmdOnVote(PlayerController player, NetworkConnectionToClient sender = null) {
        PlayerController caller = players.Find(p => p.connectionToClient == sender);
        // Self-votes and repeat votes for the same target are ignored, and there is no role or
        // turn check, so anyone can vote in any turn.
        if (player == caller || player.kickVotes.Contains(caller)) return;
        RpcOnVote(player.netIdentity, caller.netIdentity);
    }
    /// <summary>
    /// Runs on the server as a plain method call, so the vote is added directly to the target's
    /// kickVotes.
    /// </summary>
    [Server]
    public void RpcOnVote(NetworkIdentity playerIdentity, NetworkIdentity myIdentity) {
        playerIdentity.GetComponent<PlayerController>().kickVotes.Add(myIdentity.GetComponent<PlayerController>());
        Debug.Log("Stark ass red");
    }
    [Command(requiresAuthority = false)]
    public void CmdOnKill(PlayerController player, NetworkConnectionToClient sender = null) {
        PlayerController caller = players.Find(p => p.connectionToClient == sender);
        // Only a mafia player acting during the mafia turn can add one kill vote per target, and
        // never against themselves.
        if (player == caller || player.killVotes.Contains(caller) || caller.playerRole != PlayerRole.Mafia || currentTurn != Turn.Mafia) return;
        RpcOnKill(player.netIdentity, caller.netIdentity);
    }
    [Server]
    public void RpcOnKill(NetworkIdentity playerIdentity, NetworkIdentity myIdentity) {
        playerIdentity.GetComponent<PlayerController>().killVotes.Add(myIdentity.GetComponent<PlayerController>());
    }
    [Command(requiresAuthority = false)]
    public void CmdOnHeal(PlayerController player, NetworkConnectionToClient sender = null) {
        PlayerController caller = players.Find(p => p.connectionToClient == sender);
        // Only the doctor, during the doctor turn, can mark another player as saved.
        if (player == caller || caller.playerRole != PlayerRole.Doctor || currentTurn != Turn.Doctor) return;
        RpcOnHeal(player.netIdentity, caller.netIdentity);
    }
    [Server]
    public void RpcOnHeal(NetworkIdentity playerIdentity, NetworkIdentity myIdentity) {
        playerIdentity.GetComponent<PlayerController>().isSaved = true;
    }
    [Command(requiresAuthority = false)]
    public void CmdOnTake(PlayerController player, NetworkConnectionToClient sender = null) {
        PlayerController caller = players.Find(p => p.connectionToClient == sender);
        // Only the vengeful player, during the vengeful turn, can kill a target immediately; no
        // vote is collected.
        if (player == caller || caller.playerRole != PlayerRole.Vengeful || currentTurn != Turn.Vengeful) return;
        RpcOnTake(player.netIdentity, caller.netIdentity);
    }
    [Server]
    public void RpcOnTake(NetworkIdentity playerIdentity, NetworkIdentity myIdentity) {
        playerIdentity.GetComponent<PlayerController>().Kill();
    }
    [Command(requiresAuthority = false)]
    public void CmdOnWatch(PlayerController player, NetworkConnectionToClient sender = null) {
        PlayerController caller = players.Find(p => p.connectionToClient == sender);
        if (player == caller || caller.playerRole != PlayerRole.Wizard || currentTurn != Turn.Wizard) return;
        // The answer goes only to the sender's connection, so just the wizard's client is told the
        // target's role and name.
        RpcOnWatch(sender, player.netIdentity, caller.netIdentity);
    }
    [TargetRpc]
    public void RpcOnWatch(NetworkConnection target, NetworkIdentity playerIdentity, NetworkIdentity myIdentity) {
        myIdentity.GetComponent<PlayerController>().TellRole(playerIdentity.GetComponent<PlayerController>().playerRole, playerIdentity.GetComponent<PlayerController>().DisplayName);
    }
    #endregion
    #region Turn controllers
    /// <summary>
    /// Runs on the server from Start and begins the turn chain.
    /// </summary>
    void CmdStartRounds() {
        StartCoroutine(StartGame());
    }
    /// <summary>
    /// First assembly lasts 30 seconds; later assemblies run through StartMorning and last 60.
    /// </summary>
    IEnumerator StartGame() {
            roundTimer = 30;
            currentTurn = Turn.Assembly;
            GetComponent<SkyboxManager>().setDay = true;
            while (roundTimer > 0) {
            roundTimer -= 1;
                yield return new WaitForSeconds(1f);
            }
        StartCoroutine(StartMafia());
    }
    /// <summary>
    /// Each turn coroutine sets the turn, waits out a 60-second countdown and then starts the next
    /// turn, so only one turn runs at a time.
    /// </summary>
    IEnumerator StartMorning() {
        currentTurn = Turn.Assembly;
        GetComponent<SkyboxManager>().setDay = true;
        // A zero-second wait still yields, so the timer reset below happens one frame later.
        yield return new WaitForSeconds(0f);
        roundTimer = 60;
        while (roundTimer > 0) {
            roundTimer -= 1;
            yield return new WaitForSeconds(1f);
        }
        StartCoroutine(StartMafia());
    }
    /// <summary>
    /// Night turn; when the countdown ends the kill votes are tallied and reset before the doctor
    /// turn.
    /// </summary>
    IEnumerator StartMafia() {
        currentTurn = Turn.Mafia;
        GetComponent<SkyboxManager>().setDay = false;
        yield return new WaitForSeconds(0);
        roundTimer = 60;
        while (roundTimer > 0) {
            roundTimer -= 1;
            yield return new WaitForSeconds(1f);
        }
        // Tracks the living player with the most kill votes, and every living player tied with
        // that count.
        PlayerController killed = null;
        List<PlayerController> tiedPlayers = new List<PlayerController>();
        for (int i = 0; i < players.Count; i++) {
            if(!players[i].isDead) {
                // A new maximum restarts the tie list. Example: A 2, B 2, C 0 gives killed = A and
                // ties = [A, B].
                if (killed == null || players[i].killVotes.Count > killed.killVotes.Count) {
                    killed = players[i];
                    tiedPlayers.Clear();
                }
                // When killed has just been replaced, it matches itself here, so the new leader
                // always heads the fresh tie list.
                if(players[i].killVotes.Count == killed.killVotes.Count) {
                    tiedPlayers.Add(players[i]);
                    if (!tiedPlayers.Contains(killed))
                        tiedPlayers.Add(killed);
                }
            }
        }
        // With three mafia, two or more tied leaders make a random pick among them; a single
        // leader is killed directly. With no votes at all, every living player is tied.
        if(tiedPlayers.Count >= mafia.Count-1) {
            int randKill = UnityEngine.Random.Range(0, tiedPlayers.Count);
            tiedPlayers[randKill].Kill();
        } else {
            killed.Kill();
        }
        // Votes are cleared so each night starts its tally from zero.
        for (int i = 0; i < players.Count; i++) {
            players[i].killVotes.Clear();
        }
        StartCoroutine(StartDoctor());
    }
    IEnumerator StartDoctor() {
        currentTurn = Turn.Doctor;
        yield return new WaitForSeconds(0f);
        roundTimer = 60;
        while (roundTimer > 0) {
            roundTimer -= 1;
            yield return new WaitForSeconds(1f);
        }
        StartCoroutine(StartWizard());
    }
    /// <summary>
    /// After its countdown, the vengeful turn is skipped only when the vengeful player is dead and
    /// has already had a turn.
    /// </summary>
    IEnumerator StartWizard() {
        currentTurn = Turn.Wizard;
        yield return new WaitForSeconds(0f);
        roundTimer = 60;
        while (roundTimer > 0) {
            roundTimer -= 1;
            yield return new WaitForSeconds(1f);
        }
        // Example: the vengeful player dies before ever getting a turn, so vengenceServed is still
        // false and they get one more vengeful turn.
        if (vengeful.isDead && vengenceServed)
            StartCoroutine(StartMorning());
        else
            StartCoroutine(StartVengeful());
    }
    IEnumerator StartVengeful() {
        currentTurn = Turn.Vengeful;
        yield return new WaitForSeconds(0f);
        roundTimer = 60;
        while (roundTimer > 0) {
            roundTimer -= 1;
            yield return new WaitForSeconds(1f);
        }
        // Marked served after any vengeful turn, whether or not a take-down was made.
        vengenceServed = true;
        StartCoroutine(StartMorning());
    }
    /// <summary>
    /// Values are listed in the order the turns run, except that the vengeful turn can be skipped
    /// and is followed by assembly.
    /// </summary>
    public enum Turn
    {
        Assembly,
        Mafia,
        Doctor,
        Wizard,
        Vengeful
    }
    #endregion
}
