/*
 * Runs one networked player in a Mirror game with day and night turns. The owning client moves a
 * Rigidbody from keyboard input, drives the animator, fills the HUD, and turns clicks on
 * per-player buttons into commands. The server checks each command against the sender's role and
 * the manager's current turn before it changes votes, saves or deaths. At start the owner sends
 * commands that link its NetworkGamePlayer and the scene's InGameManager. Their SyncVar hooks then
 * carry the display name to every copy and register the player in the manager's list. Copies the
 * client does not own skip input, physics and UI.
 */
using System;
using UnityEngine;
using Mirror;
using UnityEngine.UI;
using TMPro;

public class PlayerController : NetworkBehaviour
{
    [Header("Movement")]
    [SerializeField] private float speed = 400f;
    [SerializeField] private float walkSpeed = 400f;
    [SerializeField] private float runSpeedMultiplyer = 1.8f;
    [SerializeField] private float acceleration = 15f;
    [SerializeField] private float jumpForce = 300f;
    public bool IsRunning { get => isRunning; set => isRunning = value; }
    public bool IsLanding { get => isLanding; set => isLanding = value; }
    [HideInInspector] private Vector2 inputAxis;
    public Vector2 InputAxis => inputAxis;

    [Header("Refrences")]
    [SyncVar(hook = nameof(OnGamePlayerChanged))]  public NetworkGamePlayer gamePlayer;
    [SerializeField] private Animator playerAnimator;
    [SerializeField] private Rigidbody rb;

    [Header("Ground Detection")]
    [SerializeField] private Transform groundCheck;
    [SerializeField] private LayerMask groundLayer;
    [SerializeField] private float groundDistance = 0.2f;
    /// <summary>
    /// Recomputed every Update by a sphere check at groundCheck.
    /// </summary>
    public bool isGrounded = true;

    [Header("Camera")]
    [SerializeField] public Transform cam;

    [Header("Spawn")]
    [SerializeField] private Transform homePos;

    [Header("Collision Blocker")]
    public CapsuleCollider characterCollision;
    public CapsuleCollider characterCollisionBlocker;

    [Header("Other")]
    [SyncVar]public PlayerRole playerRole;
    [SerializeField] public GameObject vote, kill, watch, heal, take;
    [SyncVar(hook = nameof(OnDisplayNameChanged))] public string DisplayName;

    [SyncVar]public bool isDead;
    [SyncVar]public bool isSaved;
    [SyncVar]public bool isAsleep;
    
    /// <summary>
    /// Holds the players who voted against this one; CmdOnVote stops the same voter being added
    /// twice.
    /// </summary>
    public SyncList<PlayerController> kickVotes = new SyncList<PlayerController>();
    public SyncList<PlayerController> killVotes = new SyncList<PlayerController>();

    bool isRunning;
    bool isLanding;
    
    /// <summary>
    /// Edge flag: it is true after the landing effect has played and turns false once the player
    /// leaves the ground, so each touchdown plays the effect once.
    /// </summary>
    bool landed;

    Transform houseSpawnPoint;

    private Vector3 velocity;

    GameObject gameHud;
    GameObject hud;

    public bool isPaused;
    bool buttonsAdded;

    [SyncVar(hook = nameof(OnGameManagerSet))] public InGameManager gameManager;
    /// <summary>
    /// Points at this same component and is set on the server; commands compare targets against it
    /// to reject self-targeting.
    /// </summary>
    [SyncVar]private PlayerController myPlayer;

    public override void OnStartAuthority()
    {
        // Only the owner stops its own two capsules colliding with each other.
        Physics.IgnoreCollision(characterCollision, characterCollisionBlocker, true);
    }

    public override void OnStartServer()
    {
        myPlayer = GetComponent<PlayerController>();
    }

    public override void OnStartClient()
    {
        // Only the owning client sends the linking commands below.
        if (!hasAuthority){
            return;
        }

        // Gets game player
        CmdSetGamePlayer(NetworkClient.connection.identity.gameObject.GetComponent<NetworkGamePlayer>());
        // Needs a scene object named "Manager" that carries an InGameManager.
        CmdSetGameManager(GameObject.Find("Manager").GetComponent<InGameManager>());

        myPlayer = GetComponent<PlayerController>();
        
    }
    private void Start()
    {

        if (!hasAuthority)
        {
            // Non-owned copies go on layer 6 (the owner uses 10) and become kinematic, so local
            // physics never moves them.
            PlayerController.SetLayerRecursively(this.playerAnimator.gameObject, 6);
            rb.isKinematic = true;
            return;
        }
        

        PlayerController.SetLayerRecursively(this.playerAnimator.gameObject, 10);
        rb.isKinematic = false;
       
        hud = GameObject.Find("HUD");
        gameHud = GameObject.Find("HUD/GameHUD");
        
        // Registers this as the local player with the pause menu and the manager.
        hud.GetComponentInChildren<PauseMenuHandler>().myPlayer = this;
        GameObject.Find("Manager").GetComponent<InGameManager>().myPlayer = this;
    }

    /// <summary>
    /// Walks depth-first, so every descendant gets the layer, not only direct children.
    /// </summary>
    public static void SetLayerRecursively(GameObject obj, int layer)
    {
        obj.layer = layer;

        foreach (Transform child in obj.transform)
        {
            SetLayerRecursively(child.gameObject, layer);
        }
    }

    [Command]
    public void CmdSetGamePlayer(NetworkGamePlayer player)
    {
        gamePlayer = player;
        // Runs on the server and also sets the game player's back-reference to this controller.
        gamePlayer.player = GetComponent<PlayerController>();
    }

    public void OnGamePlayerChanged(NetworkGamePlayer oldPlayer, NetworkGamePlayer newPlayer)
    {
        gamePlayer = newPlayer;

        // Runs when the gamePlayer SyncVar changes. It sends the name to the server, whose
        // DisplayName SyncVar then fires OnDisplayNameChanged.
        CmdSetDisplayName(newPlayer.displayName);
    }

    [Command]
    public void CmdSetGameManager(InGameManager manager)
    {
        gameManager = manager;
    }

    /// <summary>
    /// Builds five buttons for each player in manager.players, one per action panel, and wires each
    /// to the matching command. MyInput calls it once, behind the buttonsAdded flag.
    /// </summary>
    public void AddButtons(){
        InGameManager manager = GameObject.Find("Manager").GetComponent<InGameManager>();
        VoteManager voteManager = GetComponent<VoteManager>();

        for (int i = 0; i < manager.players.Count; i++)
        {
            // Instantiate the buttons
            GameObject currentVote = Instantiate(manager.playerUIButton, manager.voteBody.transform);
            GameObject currentKill = Instantiate(manager.playerUIButton, manager.killBody.transform);
            GameObject currentWatch = Instantiate(manager.playerUIButton, manager.watchBody.transform);
            GameObject currentHeal = Instantiate(manager.playerUIButton, manager.healBody.transform);
            GameObject currentTakeOut = Instantiate(manager.playerUIButton, manager.takeDownBody.transform);

            // Declared inside the loop body, so each lambda below captures its own player and each
            // button targets the right one.
            PlayerController player = manager.players[i];

            // Set their parenting
            currentVote.transform.SetParent(manager.voteBody.transform, false);
            currentKill.transform.SetParent(manager.killBody.transform, false);
            currentWatch.transform.SetParent(manager.watchBody.transform, false);
            currentHeal.transform.SetParent(manager.healBody.transform, false);
            currentTakeOut.transform.SetParent(manager.takeDownBody.transform, false);

            // Set their Usernames
            currentVote.transform.Find("Display Name").GetComponent<TextMeshProUGUI>().text = player.DisplayName;
            currentKill.transform.Find("Display Name").GetComponent<TextMeshProUGUI>().text = player.DisplayName;
            currentWatch.transform.Find("Display Name").GetComponent<TextMeshProUGUI>().text = player.DisplayName;
            currentHeal.transform.Find("Display Name").GetComponent<TextMeshProUGUI>().text = player.DisplayName;
            currentTakeOut.transform.Find("Display Name").GetComponent<TextMeshProUGUI>().text = player.DisplayName;


            // Assign them to a vote
            currentVote.GetComponent<Button>().onClick.AddListener(() => CmdOnVote(player));

            // Assign them to kill
            currentKill.GetComponent<Button>().onClick.AddListener(() => CmdOnKill(player));

            // Assign to to heal
            currentHeal.GetComponent<Button>().onClick.AddListener(() => CmdOnHeal(player));

            // Assign to a takeout
            currentTakeOut.GetComponent<Button>().onClick.AddListener(() => CmdOnTake(player));

            // Assign to a watch
            currentWatch.GetComponent<Button>().onClick.AddListener(() => CmdOnWatch(player));
        }
    }

    public void OnGameManagerSet(InGameManager oldManager, InGameManager newManager)
    {
        gameManager = newManager;

        // Guards against adding this player twice if the hook fires more than once.
        if (!gameManager.players.Contains(GetComponent<PlayerController>()))
        {
            gameManager.players.Add(GetComponent<PlayerController>());
        }

        Debug.Log("SetManager");

    }

    [Command]
    public void CmdSetDisplayName(string displayName)
    {
        DisplayName = displayName;
    }
    public void OnDisplayNameChanged(string oldName, string newName)
    {
        DisplayName = newName;
        // Also renames the GameObject so it can be told apart in the hierarchy.
        this.gameObject.name = newName;
    }

    [ClientCallback]
    private void Update()
    {
        if (!hasAuthority) { return; }
        HandleUI();
        HandleAnims();

        // The radius is groundDistance (0.2 by default).
        isGrounded = Physics.CheckSphere(groundCheck.position, groundDistance, groundLayer);

        MyInput();

        // GROUND DETECTION
        if (isGrounded && !landed)
        {
            // Plays the camera bob and the landing animation on the first grounded frame after
            // being airborne.
            cam.GetComponent<CameraHeadBob>().StartCoroutine(cam.GetComponent<CameraHeadBob>().LandingBob());
            playerAnimator.Play("Landed");
            landed = true;
        }
        else if (!isGrounded && landed)
        {
            landed = false;
        }
    }
    void HandleAnims()
    {
        playerAnimator.SetBool("isRunning", IsRunning);
        // Blends a share of Time.deltaTime * 15 of the remaining gap each frame, about 0.25 at 60
        // fps, so animator values ease toward the raw input.
        playerAnimator.SetFloat("x", Mathf.Lerp(playerAnimator.GetFloat("x"), inputAxis.x, Time.deltaTime * 15f));
        playerAnimator.SetFloat("y", Mathf.Lerp(playerAnimator.GetFloat("y"), inputAxis.y, Time.deltaTime * 15f));
        playerAnimator.SetBool("isGrounded", isGrounded);
    }

    void HandleUI()
    {
        
        // These HUD elements are found by path on every frame.
        TextMeshProUGUI userName = gameHud.transform.Find("Info/Username").GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI roleName = gameHud.transform.Find("Info/Role").GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI timerText = gameHud.transform.Find("Timer/Timer").GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI timerInfo = gameHud.transform.Find("Timer/Info").GetComponent<TextMeshProUGUI>();

        userName.text = DisplayName;
        roleName.text = playerRole.ToString();

        if (gameManager == null) { return; } //the manager is not synced yet in the first frames

        // roundTimer is read as seconds. For 125 s, (int)TotalMinutes is 2 and Seconds is 5, which
        // shows "02:05".
        System.TimeSpan time = System.TimeSpan.FromSeconds(gameManager.roundTimer);

        // Every turn other than Assembly is shown as Night.
        if (gameManager.currentTurn == InGameManager.Turn.Assembly) {
            
            timerInfo.text = "Day";
            timerText.text = "Assembly - " + string.Format("{0:00}:{1:00}", (int)time.TotalMinutes, time.Seconds);
        }
        else {
            
            timerInfo.text = "Night";
            timerText.text = "Night - " + string.Format("{0:00}:{1:00}", (int)time.TotalMinutes, time.Seconds);
        }


        gameManager.pausePanel.SetActive(isPaused);
    }

    [ClientCallback]
    private void FixedUpdate()
    {
        if (!hasAuthority) { return; }
        Move();
        Rotate();

    }

    void MyInput()
    {

        
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Pause();
        }

        if (Input.GetKeyDown(KeyCode.Space) && isGrounded)
        {
            Jump();
        }

        if (Input.GetKeyDown("p") && !buttonsAdded)
        {
            buttonsAdded = true;
            AddButtons();
        }
    }


    public void Pause()
    {
        // While paused, HandleUI shows the pause panel and Rotate stops following the camera.
        isPaused = !isPaused;

    }
    void ToggleSprint(bool value)
    {
        if (value && inputAxis.y > 1)
        {
            speed = Mathf.Lerp(speed, walkSpeed * runSpeedMultiplyer, Time.deltaTime * acceleration);
            IsRunning = true;
        }
        else if (!value)
        {
            speed = Mathf.Lerp(speed, walkSpeed, Time.deltaTime * acceleration);
            IsRunning = false;
        }

    }
    void Move()
    {
        // Raw axes give -1, 0 or 1 with no smoothing.
        inputAxis = new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));

        // Freezes the body while it stands idle on the ground and is not rising. Any input or
        // upward velocity makes it dynamic again.
        if (isGrounded && inputAxis.magnitude == 0 && rb.velocity.y <= 0) {
            rb.isKinematic = true;
        }
        else {
        
            rb.isKinematic = false;
        }
        Vector3 moveDirection = new Vector3(inputAxis.x, 0f, inputAxis.y);
        moveDirection = transform.TransformDirection(moveDirection);
        // Keeps diagonal speed equal to straight speed: (1,0,1) has length 1.41 and becomes length
        // 1.
        moveDirection.Normalize();

        Input.GetKey(KeyCode.LeftShift);
        // Sprinting needs both Left Shift held and ground contact.
        IsRunning = Input.GetKey(KeyCode.LeftShift) && isGrounded ? true : false;

        if (IsRunning){
            // With a 0.02 s fixed step and acceleration 15, each step closes 30% of the gap, so
            // 400 toward 720 first becomes 496.
            speed = Mathf.Lerp(speed, walkSpeed * runSpeedMultiplyer, Time.fixedDeltaTime * acceleration);
        }
        else {
            speed = Mathf.Lerp(speed, walkSpeed, Time.fixedDeltaTime * acceleration);
        }

        // Apply the new velocity
        Vector3 velocity = moveDirection * speed * Time.deltaTime;
        // Keeps the physics vertical velocity so gravity and jumps are not overwritten. Inside
        // FixedUpdate, Time.deltaTime returns the fixed step, so speed 400 gives 400 * 0.02 = 8
        // units/s horizontally.
        velocity.y = rb.velocity.y;
        rb.velocity = velocity;
        
    }

    void Rotate(){
        if (isPaused) return;
    
        // Copies only the camera's yaw, so the body stays upright.
        transform.rotation = Quaternion.Euler(0, cam.rotation.eulerAngles.y, 0);
        
    }
    void Jump()
    {
        rb.isKinematic = false; //a kinematic body ignores the jump's force
        // Resets the y velocity so when you jump if you are falling, you will not go insane
        rb.velocity = new Vector3(rb.velocity.x, 0, rb.velocity.z);

        // The impulse changes vertical velocity by jumpForce divided by the Rigidbody's mass.
        rb.AddForce(transform.up * jumpForce, ForceMode.Impulse);
    }

    public void Kill()
    {
        // Sets a SyncVar, so the value reaches clients when it is set on the server, as it is from
        // CmdOnTake.
        isDead = true;
    }

    public void TellRole(PlayerRole role, string displayName){
        // Only writes to the log.
        Debug.Log(displayName + " is " + role);
    }

    [Command]
    public void CmdOnVote(PlayerController player)
    {
        // Rejects a vote against oneself and a repeat vote from the same voter.
        if (player == myPlayer || player.kickVotes.Contains(myPlayer))
        {
            return;
        }

        // Runs on the server copy of the voter and adds the voter to the target's synced list.
        player.netIdentity.GetComponent<PlayerController>().kickVotes.Add(GetComponent<PlayerController>());
    }
    [Command]
    public void CmdOnKill(PlayerController player){
        // A kill vote also needs the sender to be Mafia during the Mafia turn, besides the self
        // and duplicate checks.
        if (player == myPlayer || player.killVotes.Contains(myPlayer) || playerRole != PlayerRole.Mafia || gameManager.currentTurn != InGameManager.Turn.Mafia)
        {
            return;
        }
        

        player.netIdentity.GetComponent<PlayerController>().killVotes.Add(GetComponent<PlayerController>());
    }
    [Command]
    public void CmdOnHeal(PlayerController player){
        if (player == myPlayer || playerRole != PlayerRole.Doctor || gameManager.currentTurn != InGameManager.Turn.Doctor)
        {
            return;
        }
        // The Doctor, during the Doctor turn, marks any other player as saved.
        player.netIdentity.GetComponent<PlayerController>().isSaved = true;
    }
    [Command]
    public void CmdOnTake(PlayerController player){
        if (player == myPlayer || playerRole != PlayerRole.Vengeful || gameManager.currentTurn != InGameManager.Turn.Vengeful)
        {
            return;
        }

        // The Vengeful role kills the target at once during its turn, with no vote.
        player.netIdentity.GetComponent<PlayerController>().Kill();
    }
    [Command]
    public void CmdOnWatch(PlayerController player){
        if (player == myPlayer || playerRole != PlayerRole.Wizard || gameManager.currentTurn != InGameManager.Turn.Wizard)
        {
            return;
        }
        // A Wizard, during the Wizard turn, sends the target and its own identity to
        // VoteManager.RpcOnWatch.
        GetComponent<VoteManager>().RpcOnWatch(player.netIdentity, netIdentity); //only the watcher's client is told
    }
}
