/*
 * Plays whole matches through the test base and reads PlayerController, InGameManager,
 * SkyboxManager and HUD state from the engine's active objects. Time moves only through wait,
 * hold, key and Frame commands, so turn lengths, light fades and jumps are checked at chosen
 * moments. Server commands such as CmdOnVote and CmdOnKill are called directly on player objects
 * to act as a given player without a client of its own.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Mirror;
using UnityEngine;
using Xunit;

public class MatchTests : GameTest
{
    const string Hud = "HUD/GameHUD/";

    /// <summary>
    /// Rebuilt from the active objects on every access; Where(p =&gt; p) keeps only objects that
    /// returned a live component.
    /// </summary>
    static PlayerController[] Players => EngineHost.ActiveObjects().Select(o => o.GetComponent<PlayerController>()).Where(p => p).ToArray();
    static PlayerController Player(string name) => Players.Single(p => p.DisplayName == name);
    static InGameManager Manager => Get<InGameManager>("Manager");
    static PlayerController[] NotMafia => Players.Where(p => p.playerRole != PlayerRole.Mafia).ToArray();

    [Fact]
    public void EachPlayerGetsItsOwnHouseAndStandsAtItsTarget()
    {
        StartMatch();
        GameObject[] houses = EngineHost.ActiveObjects().Where(o => o.name == "House(Clone)").ToArray();
        // Ten houses, one per player, are placed ten units apart along x, from 0 to 90.
        Assert.Equal(Enumerable.Range(0, 10).Select(i => i * 10f), houses.Select(h => h.transform.position.x).OrderBy(x => x));
        foreach (PlayerController player in Players)
        {
            Assert.Equal(player.DisplayName, player.connectionToClient.identity.GetComponent<NetworkGamePlayer>().displayName);
            GameObject house = houses.Single(h => h.GetComponent<NetworkIdentity>().connectionToClient == player.connectionToClient);
            Assert.Equal(house.transform.Find("House Target").position, player.transform.position);
        }
        Assert.Equal(new[] { "Alice" }.Concat(Enumerable.Range(1, 9).Select(i => "p" + i)), Players.Select(p => p.DisplayName).OrderBy(n => n));
        // Spawning once more after all ten spawn points are used asks for index 10, which does not
        // exist, so only an error is logged.
        Get<PlayerSpawnSystem>("PlayerSpawnSystem(Clone)").SpawnPlayer(NetworkServer.connections[0]);
        Assert.Contains("Missing SpawnPoint 10", Log);
    }

    [Fact]
    public void TheHudShowsNameRoleAndTheTurnsTimer()
    {
        StartMatch();
        Assert.Equal(("Alice", Player("Alice").playerRole.ToString()), (Text(Hud + "Info/Username"), Text(Hud + "Info/Role")));
        // The Assembly timer shows 29 seconds just after the start. After 30.5 seconds it has
        // passed into the night turn, which shows 59.
        Assert.Equal(("Assembly - 00:29", "Day"), (Text(Hud + "Timer/Timer"), Text(Hud + "Timer/Info")));
        Do("wait 30.5");
        Assert.Equal(("Night - 00:59", "Night"), (Text(Hud + "Timer/Timer"), Text(Hud + "Timer/Info")));
    }

    [Fact]
    public void RolesAreDrawnOnceEveryPlayerIsIn()
    {
        StartMatch();
        var counts = Players.GroupBy(p => p.playerRole).ToDictionary(g => g.Key, g => g.Count());
        // Ten players give three Mafia, one each of Doctor, Wizard and Vengeful, and four
        // Villagers.
        Assert.Equal((3, 1, 1, 1, 4), (counts[PlayerRole.Mafia], counts[PlayerRole.Doctor], counts[PlayerRole.Wizard], counts[PlayerRole.Vengeful], counts[PlayerRole.Villager]));
        Assert.True(Manager.gameStarted);
    }

    [Fact]
    public void SixPlayersAreEnoughForEveryRoleButVillager()
    {
        Host(5, true);
        // Runs on a task with a 30-second limit, so a draw that loops forever fails the test
        // instead of hanging it. Six players must end up with no Villager.
        Task start = Task.Run(() => Do("click " + Lobby + "ForceStart", "wait 0.2"));
        Assert.True(start.Wait(TimeSpan.FromSeconds(30)), "the draw never ends");
        Assert.Equal(new[] { PlayerRole.Mafia, PlayerRole.Mafia, PlayerRole.Mafia, PlayerRole.Doctor, PlayerRole.Wizard, PlayerRole.Vengeful },
            Players.Select(p => p.playerRole).OrderBy(r => r));
    }

    [Fact]
    public void TurnsRunRoundAndTheMostVotedPlayerDiesAtTheEndOfTheMafiaTurn()
    {
        StartMatch();
        SkyboxManager sky = Get<SkyboxManager>("Manager");
        PlayerController[] mafia = Manager.mafia.ToArray(), others = NotMafia;
        // Three players other than others[2] vote for it during Assembly. It must still be alive
        // later, because only the Mafia's kill votes choose who dies.
        foreach (PlayerController voter in Players.Where(p => p != others[2]).Take(3))
        {
            voter.CmdOnVote(others[2]);
        }
        Do("wait 30.5");
        Assert.Equal(InGameManager.Turn.Mafia, Manager.currentTurn);
        // others[0] gets kill votes from all three mafiosi and others[1] from two. The tally is
        // three to two, so others[0] alone dies when the turn ends.
        foreach ((int m, int target) in new[] { (0, 0), (1, 0), (2, 0), (0, 1), (1, 1) })
        {
            mafia[m].CmdOnKill(others[target]);
        }
        Do("wait 2");
        // Two seconds into the night, the light has reached the night color and the skybox texture
        // offset has moved to 1.5.
        Assert.Equal(((Color32)sky.sceneLight.color, 1.5f), (sky.nightSceneLightColor, sky.skyboxMat.GetTextureOffset("_MainTex").x));
        Do("wait 58");
        Assert.Equal(new[] { others[0] }, Players.Where(p => p.isDead));
        // After Mafia, the Doctor, Wizard, Vengeful and Assembly turns each last 60 seconds before
        // Mafia comes round again.
        var turns = new[] { InGameManager.Turn.Doctor, InGameManager.Turn.Wizard, InGameManager.Turn.Vengeful, InGameManager.Turn.Assembly };
        foreach (InGameManager.Turn turn in turns)
        {
            Assert.Equal(turn, Manager.currentTurn);
            Do("wait 60");
        }
        Assert.Equal(InGameManager.Turn.Mafia, Manager.currentTurn);
        // A single new kill vote makes others[2] die while others[1], voted for twice on the first
        // night, survives, so votes do not carry over between nights.
        mafia[2].CmdOnKill(others[2]);
        Do("wait 60");
        Assert.True(others[2].isDead && !others[1].isDead);
        Do("wait 61");
        // With the Vengeful player dead, the Vengeful turn is skipped and Wizard passes straight
        // to Assembly.
        Manager.vengeful.Kill();
        Do("wait 59");
        Assert.Equal(InGameManager.Turn.Assembly, Manager.currentTurn);
        Do("wait 2");
        // Two seconds into Assembly, the light is back at the day color.
        Assert.Equal((Color32)sky.sceneLight.color, sky.daySceneLightColor);
    }

    [Fact]
    public void ATieIsDrawnAmongTheTiedPlayers()
    {
        StartMatch();
        PlayerController[] mafia = Manager.mafia.ToArray(), others = NotMafia;
        Do("wait 30.5");
        for (int i = 0; i < 3; i++)
        {
            mafia[i].CmdOnKill(others[i]);
        }
        Do("wait 60");
        // Three targets with one vote each are tied, and exactly one of them dies.
        PlayerController dead = Assert.Single(Players, p => p.isDead);
        Assert.Contains(dead, others.Take(3));
    }

    [Fact]
    public void PAddsAButtonPerPlayerAndEachClickActsOnThatPlayerButNotOnYourself()
    {
        StartMatch();
        Do("key P");
        string[] panels = { "Vote", "Kill", "Watch", "Heal", "TakeDown" };
        // Pressing P fills each action panel with one button per player, ten in all.
        Assert.All(panels, p => Assert.Equal(10, Program.Find(Hud + p + "/Body").transform.childCount));
        PlayerController me = Player("Alice");
        // Two clicks on p1 count as one vote, and the click on Alice's own button adds none.
        // TakeDown on p5 must not kill during the Assembly turn.
        Do("click " + Hud + "Vote/Body/p1", "click " + Hud + "Vote/Body/p1", "click " + Hud + "Vote/Body/Alice", "click " + Hud + "TakeDown/Body/p5");
        Assert.Equal(new[] { me }, Player("p1").kickVotes);
        Assert.True(me.kickVotes.Count == 0 && !Player("p5").isDead);
        var actions = new[] { ("Kill", PlayerRole.Mafia, InGameManager.Turn.Mafia, "p2"), ("Watch", PlayerRole.Wizard, InGameManager.Turn.Wizard, "p3"),
            ("Heal", PlayerRole.Doctor, InGameManager.Turn.Doctor, "p4"), ("TakeDown", PlayerRole.Vengeful, InGameManager.Turn.Vengeful, "p5") };
        foreach ((string panel, PlayerRole role, InGameManager.Turn turn, string target) in actions)
        {
            (me.playerRole, Manager.currentTurn) = (role, turn);
            Do("click " + Hud + panel + "/Body/Alice", "click " + Hud + panel + "/Body/" + target);
        }
        Assert.Equal(new[] { me }, Player("p2").killVotes);
        // A Wizard watch logs the watched player's role.
        Assert.Contains("p3 is " + Player("p3").playerRole, Log);
        Assert.True(Player("p4").isSaved && Player("p5").isDead && !me.isDead && !me.isSaved);
        Assert.DoesNotContain("Alice is", Log);
        // p1's vote for itself is ignored, while p2's vote for p3 counts.
        Do("as p1 CmdOnVote p1");
        Player("p2").GetComponent<VoteManager>().CmdOnVote(Player("p3"));
        Assert.DoesNotContain(Player("p1"), Player("p1").kickVotes);
        Assert.Equal(new[] { Player("p2") }, Player("p3").kickVotes);
    }

    [Fact]
    public void KeysMoveRunAndJumpOnceUntilLanding()
    {
        StartMatch();
        PlayerController me = Player("Alice");
        Animator animator = me.transform.Find("Model").GetComponent<Animator>();
        // walked is the z distance from 3 after one second of W. Running later has to cover more
        // than 1.2 times this distance.
        Do("hold W 1");
        float walked = me.transform.position.z - 3;
        Do("hold D 0.5");
        Assert.True(walked > 5 && me.transform.position.x > 2);
        float z = me.transform.position.z;
        Do("hold W LeftShift 1");
        Assert.True(me.transform.position.z - z > walked * 1.2f && me.IsRunning && animator.GetBool("isRunning"));
        Do("hold W Space 0.1");
        Assert.False(me.isGrounded || animator.GetBool("isGrounded"));
        float rising = me.GetComponent<Rigidbody>().velocity.y;
        // A second Space while airborne must not add upward speed, so the jump happens only once
        // before landing.
        Do("key Space");
        Assert.True(me.GetComponent<Rigidbody>().velocity.y < rising && me.transform.position.y > 0);
        // Cleared so the check below sees only the state played on this landing; the loop gives up
        // after 200 frames.
        animator.playedState = null;
        for (int i = 0; i < 200 && !me.isGrounded; i++)
        {
            EngineHost.Frame();
        }
        Assert.Equal("Landed", animator.playedState);
        Assert.True(me.transform.position.y < 0.2f && me.cam.localPosition.y < 1.5f);
        Do("wait 0.5", "key Space", "wait 0.1");
        Assert.True(me.transform.position.y > 0.2f);
    }

    [Fact]
    public void TheMouseTurnsTheClampedViewAndTheCameraIsPulledInFrontOfAWall()
    {
        StartMatch();
        CameraHandler camera = Get<CameraHandler>("Alice");
        Assert.InRange(camera.offsetCamera.localPosition.z, -1.5f, -1f);
        Do("mouse 90 -500");
        // The yaw follows the horizontal 90, while the vertical -500 is clamped to 90.
        Assert.Equal((90f, 90f), (camera.camRot.x, camera.camRot.y));
        Assert.Equal(Get<Canvas>("HUD").worldCamera, camera.offsetCamera.Find("UI Cam").GetComponent<Camera>());
        CameraHandler other = Get<CameraHandler>("p1");
        // Only the local player's offset camera and head bob run; p1's stay off on this client.
        Assert.False(other.offsetCamera.gameObject.activeSelf || other.cam.GetComponent<CameraHeadBob>().enabled);
    }

    [Fact]
    public void EscapePausesFreesTheCursorAndStopsLookingUntilResume()
    {
        StartMatch();
        CameraHandler camera = Get<CameraHandler>("Alice");
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Do("key Escape", "mouse 30 0");
        Assert.True(Shown(Hud + "Pause") && Cursor.visible && Cursor.lockState == CursorLockMode.None);
        // While paused, mouse movement is ignored, so the yaw stays at 0.
        Assert.Equal(0f, camera.camRot.y);
        Do("click " + Hud + "Pause/Resume", "wait 0.1");
        Assert.False(Shown(Hud + "Pause") || Player("Alice").isPaused);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void LookingAtADoorPromptsAndEOpensAndClosesIt()
    {
        StartMatch();
        Door door = Program.Find("House(Clone)/Door").GetComponent<Door>();
        Do("key E");
        Assert.False(door.doorOpen || Shown(Hud + "Binds/Interact"));
        // Facing away from the door, E neither opens it nor shows a prompt. After turning 180
        // degrees, the prompt appears.
        Do("mouse 180 0", "wait 0.1");
        Assert.Equal("Press 'E' to Open Door", Text(Hud + "Binds/Interact"));
        Do("key E", "wait 0.1");
        Assert.True(door.doorOpen && door.houseAnimator.GetBool("DoorIsOpen"));
        Assert.Equal("Press 'E' to Close Door", Text(Hud + "Binds/Interact"));
        Do("key E");
        Assert.False(door.houseAnimator.GetBool("DoorIsOpen"));
    }

    [Fact]
    public void NetworkedCloudsDriftAndLoop()
    {
        StartMatch();
        GameObject first = Program.Find("NetworkCloud(Clone)");
        float x = first.transform.position.x;
        Do("wait 1");
        Assert.True(first.transform.position.x > x);
        Do("wait 4");
        // Within five seconds the first cloud has been destroyed, which Unity's null comparison
        // reports, and a next cloud has been queued.
        Assert.True(first == null && Get<CloudsLoopNetwork>("NetworkClouds").nextCloud != null);
    }

    [Fact]
    public void CountersShowFpsAndPingEachSecond()
    {
        StartMatch();
        UnityEngine.UI.Text fps = Get<UnityEngine.UI.Text>("HUD/Counters/FPS");
        // The counters read 50 FPS and 0 ms from the start. Blanking the text checks that it is
        // rewritten within the next second.
        Assert.Equal(("FPS: 50", "Ping: 0ms"), (fps.text, Get<UnityEngine.UI.Text>("HUD/Counters/Ping").text));
        fps.text = "";
        Do("wait 1");
        Assert.Equal("FPS: 50", fps.text);
    }

    [Fact]
    public void F2SavesABlankPngOfTheRenderTexturesSizeInANewFileEachTime()
    {
        StartMatch();
        // The fixed screenshot folder is emptied first, so exactly the two new files are counted.
        if (Directory.Exists("C:/Mafia/ScreenShots"))
        {
            Directory.Delete("C:/Mafia/ScreenShots", true);
        }
        // Two presses 0.02 seconds apart must write two files, so file names differ even for shots
        // taken that close together.
        Do("key F2", "wait 0.02", "key F2");
        string[] shots = Directory.GetFiles("C:/Mafia/ScreenShots", "SavedScreen*.png");
        Assert.Equal(2, shots.Length);
        byte[] png = File.ReadAllBytes(shots[0]);
        // Checks the start of the PNG signature; the next check reads the IHDR width and height
        // fields at bytes 16 to 23.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
        Assert.Equal(new byte[] { 0, 0, 0, 64, 0, 0, 0, 36 }, png.Skip(16).Take(8));
    }
}
