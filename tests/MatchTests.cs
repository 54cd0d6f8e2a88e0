using System.IO;
using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

public class MatchTests : GameTest
{
    const string Hud = "HUD/GameHUD/";

    static PlayerController[] Players => EngineHost.ActiveObjects().Select(o => o.GetComponent<PlayerController>()).Where(p => p).ToArray();
    static PlayerController Player(string name) => Players.Single(p => p.DisplayName == name);
    static InGameManager Manager => Get<InGameManager>("Manager");

    [Fact]
    public void EachPlayerGetsItsOwnHouseAndStandsAtItsTarget()
    {
        StartMatch();
        GameObject[] houses = EngineHost.ActiveObjects().Where(o => o.name == "House(Clone)").ToArray();
        Assert.Equal(Enumerable.Range(0, 10).Select(i => i * 10f), houses.Select(h => h.transform.position.x).OrderBy(x => x));
        foreach (PlayerController player in Players)
        {
            Assert.Equal(player.DisplayName, player.connectionToClient.identity.GetComponent<NetworkGamePlayer>().displayName);
            GameObject house = houses.Single(h => h.GetComponent<NetworkIdentity>().connectionToClient == player.connectionToClient);
            Assert.Equal(house.transform.Find("House Target").position, player.transform.position);
        }
        Assert.Equal(new[] { "Alice" }.Concat(Enumerable.Range(1, 9).Select(i => "p" + i)), Players.Select(p => p.DisplayName).OrderBy(n => n));
        Get<PlayerSpawnSystem>("PlayerSpawnSystem(Clone)").SpawnPlayer(NetworkServer.connections[0]);
        Assert.Contains("Missing SpawnPoint 10", Log);
    }

    [Fact]
    public void TheHudShowsNameRoleAndTheTurnsTimer()
    {
        StartMatch();
        Assert.Equal(("Alice", Player("Alice").playerRole.ToString()), (Text(Hud + "Info/Username"), Text(Hud + "Info/Role")));
        Assert.Equal(("Assembly - 00:29", "Day"), (Text(Hud + "Timer/Timer"), Text(Hud + "Timer/Info")));
        Do("wait 30.5");
        Assert.Equal(("Night - 00:59", "Night"), (Text(Hud + "Timer/Timer"), Text(Hud + "Timer/Info")));
    }

    [Fact]
    public void RolesAreDrawnOnceEveryPlayerIsIn()
    {
        StartMatch();
        var counts = Players.GroupBy(p => p.playerRole).ToDictionary(g => g.Key, g => g.Count());
        Assert.Equal((3, 1, 1, 1, 4), (counts[PlayerRole.Mafia], counts[PlayerRole.Doctor], counts[PlayerRole.Wizard], counts[PlayerRole.Vengeful], counts[PlayerRole.Villager]));
        Assert.True(Manager.gameStarted);
    }

    [Fact]
    public void TurnsRunRoundAndTheMostVotedPlayerDiesAtTheEndOfTheMafiaTurn()
    {
        StartMatch();
        SkyboxManager sky = Get<SkyboxManager>("Manager");
        Do("as p1 CmdOnVote p5", "wait 30.5");
        Assert.Equal(InGameManager.Turn.Mafia, Manager.currentTurn);
        Do("wait 2");
        Assert.Equal(((Color32)sky.sceneLight.color, 1.5f), (sky.nightSceneLightColor, sky.skyboxMat.GetTextureOffset("_MainTex").x));
        Do("wait 58");
        Assert.Equal(new[] { "p5" }, Players.Where(p => p.isDead).Select(p => p.DisplayName));
        var turns = new[] { InGameManager.Turn.Doctor, InGameManager.Turn.Wizard, InGameManager.Turn.Vengeful, InGameManager.Turn.Assembly };
        foreach (InGameManager.Turn turn in turns)
        {
            Assert.Equal(turn, Manager.currentTurn);
            Do("wait 60");
        }
        Assert.Equal(InGameManager.Turn.Mafia, Manager.currentTurn);
        Do("wait 121");
        Manager.vengeful.Kill();
        Do("wait 59");
        Assert.Equal(InGameManager.Turn.Assembly, Manager.currentTurn);
        Do("wait 2");
        Assert.Equal((Color32)sky.sceneLight.color, sky.daySceneLightColor);
    }

    [Fact]
    public void ATieIsDrawnAmongTheTiedPlayers()
    {
        StartMatch();
        Do("as p1 CmdOnVote p2", "as p3 CmdOnVote p2", "as p4 CmdOnVote p6", "as p5 CmdOnVote p6", "wait 91");
        PlayerController dead = Assert.Single(Players, p => p.isDead);
        Assert.Contains(dead.DisplayName, new[] { "p2", "p6" });
    }

    [Fact]
    public void PAddsAButtonPerPlayerAndEachClickActsOnThatPlayerButNotOnYourself()
    {
        StartMatch();
        Do("key P");
        string[] panels = { "Vote", "Kill", "Watch", "Heal", "TakeDown" };
        Assert.All(panels, p => Assert.Equal(10, Program.Find(Hud + p + "/Body").transform.childCount));
        Do("click " + Hud + "Vote/Body/p1", "click " + Hud + "Kill/Body/p2", "click " + Hud + "Watch/Body/p3",
            "click " + Hud + "Heal/Body/p4", "click " + Hud + "TakeDown/Body/p5");
        PlayerController me = Player("Alice");
        Assert.Equal(new[] { me }, Player("p1").kickVotes);
        Assert.Equal(new[] { me }, Player("p2").killVotes);
        Assert.Contains("p3 is " + Player("p3").playerRole, Log);
        Assert.True(Player("p4").isSaved && Player("p5").isDead);
        Do("click " + Hud + "Vote/Body/Alice", "click " + Hud + "TakeDown/Body/Alice", "click " + Hud + "Watch/Body/Alice");
        Assert.True(me.kickVotes.Count == 0 && !me.isDead);
        Assert.DoesNotContain("Alice is", Log);
    }

    [Fact]
    public void KeysMoveRunAndJumpOnceUntilLanding()
    {
        StartMatch();
        PlayerController me = Player("Alice");
        Animator animator = me.transform.Find("Model").GetComponent<Animator>();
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
        Do("key Space");
        Assert.True(me.GetComponent<Rigidbody>().velocity.y < rising && me.transform.position.y > 0);
        animator.playedState = null;
        for (int i = 0; i < 200 && !me.isGrounded; i++)
        {
            EngineHost.Frame();
        }
        Assert.Equal("Landed", animator.playedState);
        Assert.True(me.transform.position.y < 0.2f && me.cam.localPosition.y < 1.5f);
    }

    [Fact]
    public void TheMouseTurnsTheClampedViewAndTheCameraIsPulledInFrontOfAWall()
    {
        StartMatch();
        CameraHandler camera = Get<CameraHandler>("Alice");
        Assert.InRange(camera.offsetCamera.localPosition.z, -1.5f, -1f);
        Do("mouse 90 -500");
        Assert.Equal((90f, 90f), (camera.camRot.x, camera.camRot.y));
        Assert.Equal(Get<Canvas>("HUD").worldCamera, camera.offsetCamera.Find("UI Cam").GetComponent<Camera>());
        CameraHandler other = Get<CameraHandler>("p1");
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
        Assert.True(first == null && Get<CloudsLoopNetwork>("NetworkClouds").nextCloud != null);
    }

    [Fact]
    public void CountersShowFpsAndPingEachSecond()
    {
        StartMatch();
        UnityEngine.UI.Text fps = Get<UnityEngine.UI.Text>("HUD/Counters/FPS");
        Assert.Equal(("FPS: 50", "Ping: 0ms"), (fps.text, Get<UnityEngine.UI.Text>("HUD/Counters/Ping").text));
        fps.text = "";
        Do("wait 1");
        Assert.Equal("FPS: 50", fps.text);
    }

    [Fact]
    public void F2SavesABlankPngOfTheRenderTexturesSize()
    {
        StartMatch();
        File.Delete("C:/Mafia/ScreenShots/SavedScreen.png");
        Do("key F2");
        byte[] png = File.ReadAllBytes("C:/Mafia/ScreenShots/SavedScreen.png");
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
        Assert.Equal(new byte[] { 0, 0, 0, 64, 0, 0, 0, 36 }, png.Skip(16).Take(8));
    }
}
