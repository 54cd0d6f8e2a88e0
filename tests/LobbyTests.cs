/*
 * Drives the lobby through the shared test base. Each test hosts or joins with Program commands,
 * then reads the ten Name and Ready rows, button states, the active scene and the captured log.
 * Host seeds the room with the leader followed by remote players p1 to pN. The "wait" commands let
 * queued network messages and the profile fetch arrive before the asserts read the UI.
 */
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LobbyTests : GameTest
{
    /// <summary>
    /// Reads rows 0 to 9 of one column, such as Name0 to Name9. Unused slots hold placeholder text
    /// or an empty string, so callers compare the whole array or a prefix of it.
    /// </summary>
    static string[] Rows(string kind) => Enumerable.Range(0, 10).Select(i => Text(Lobby + kind + i)).ToArray();

    static bool Clickable(string button) => Get<Button>(Lobby + button).interactable;

    [Fact]
    public void HostingShowsTheLeadersLobbyWithStartButtonsAndHidesTheMainMenu()
    {
        Host();
        Assert.True(NetworkServer.active && Shown(Lobby + "Start") && Shown(Lobby + "ForceStart"));
        Assert.False(Shown(Menu));
        Assert.Equal("Alice", Rows("Name")[0]);
    }

    [Fact]
    public void JoiningConnectsToTheTypedAddressOrGivesJoinBack()
    {
        Start("abc123");
        Do("wait 0.1");
        string join = Menu + "Play/Landing/Join/ByCode/";
        // The address uses the reserved .invalid domain, so connecting fails; the Join button must
        // then be usable again and no lobby may be shown.
        Do("click " + Menu + "Main/Play", "click " + Menu + "Play/JoinTab", "type " + join + "Address nowhere.invalid", "click " + join + "Join");
        Do("wait 0.1");
        Assert.True(Get<Button>(join + "Join").interactable && !Shown(Lobby));
        // After serve and join bob, bob is listed before Alice, the local player who joined by
        // typing localhost, and no Start button is shown to a non-leader.
        Do("serve", "join bob", "type " + join + "Address localhost", "click " + join + "Join", "wait 0.1");
        Assert.True(Shown(Lobby + "Ready") && !Shown(Menu + "Play/Landing") && !Shown(Lobby + "Start"));
        Assert.Equal(new[] { "bob", "Alice" }, Rows("Name").Take(2));
    }

    [Fact]
    public void TheListShowsEachPlayerAndIsRedrawnOnJoinNameReadyAndLeave()
    {
        Host(2);
        Assert.Equal(new[] { "Alice", "p1", "p2" }.Concat(Enumerable.Repeat("Waiting For Player....", 7)), Rows("Name"));
        Do("as p2 CmdReadyUp", "as p1 CmdSetDisplayName bob", "wait 0.1");
        // Only p2 readied, so the leader and p1 read Not Ready; row 3 is blank because only three
        // players are in.
        Assert.Equal(new[] { "Not Ready", "Not Ready", "Ready", "" }, Rows("Ready").Take(4));
        Assert.Equal("bob", Rows("Name")[1]);
        Do("drop p1", "wait 0.1");
        // Dropping p1 moves p2 up to row 1, so the list is rebuilt from the players who remain
        // instead of leaving a gap.
        Assert.Equal(new[] { "Alice", "p2", "Waiting For Player...." }, Rows("Name").Take(3));
        Assert.Equal(new[] { "Not Ready", "Ready", "" }, Rows("Ready").Take(3));
        // Raising the limit lets p3 to p11 join, eleven players in all, so only the first ten are
        // drawn; row 9 holds p10, and the overflow must not log an exception.
        NetworkManager.singleton.maxConnections = 100;
        Do(Enumerable.Range(3, 9).Select(i => "join p" + i).Append("wait 0.1").ToArray());
        Assert.Equal("p10", Rows("Name")[9]);
        Assert.DoesNotContain("Exception", Log);
    }

    [Fact]
    public void StartIsClickableOnlyWithTenPlayersAllReady()
    {
        // Eight ready remotes plus the leader make nine, one short of ten, so Start stays disabled
        // after the leader readies; clicking Ready again unreadies and disables it.
        Host(8, true);
        Do("click " + Lobby + "Ready", "wait 0.1");
        Assert.Equal("Unready", Text(Lobby + "Ready/Text"));
        Assert.False(Clickable("Start"));
        Do("join p9", "wait 0.1");
        Assert.False(Clickable("Start"));
        Do("as p9 CmdReadyUp");
        Assert.True(Clickable("Start"));
        Do("click " + Lobby + "Ready");
        Assert.Equal("Ready", Text(Lobby + "Ready/Text"));
        Assert.False(Clickable("Start"));
    }

    [Fact]
    public void StartLoadsTheMapWithProgressAndGamePlayersCarryTheNames()
    {
        Host(9, true);
        // p3 is not the leader, so its start commands must leave the lobby showing in the MainMenu
        // scene.
        Do("as p3 CmdStartGame", "as p3 CmdForceStartGame", "wait 0.1");
        Assert.True(Shown(Lobby) && SceneManagerName() == "MainMenu");
        Do("click " + Lobby + "Ready", "click " + Lobby + "Start");
        Slider progress = Get<Slider>("HUD/MainMenu/Loading/Progress");
        // Progress is read after each EngineHost.Frame: half loaded, then done, then held at 1.
        float[] values = Enumerable.Range(0, 3).Select(_ => { EngineHost.Frame(); return progress.value; }).ToArray();
        Assert.Equal(new[] { 0.5f, 1f, 1f }, values);
        Assert.Equal("Scene_Map_Village", SceneManagerName());
        NetworkGamePlayer[] players = ((NetworkManagerMafia)NetworkManager.singleton).GamePlayers.ToArray();
        Assert.Equal(new[] { "Alice" }.Concat(Enumerable.Range(1, 9).Select(i => "p" + i)).OrderBy(n => n), players.Select(p => p.displayName).OrderBy(n => n));
        Assert.Contains("Discord presence: In a match | Map: Village", Log);
    }

    [Theory]
    [InlineData("click " + Lobby + "ForceStart")]
    [InlineData("key LeftShift F S")]
    public void ForceStartAndTheShortcutLoadTheMapWithoutEveryoneReady(string command)
    {
        Host(6);
        Do(command, "wait 0.1");
        Assert.Equal("Scene_Map_Village", SceneManagerName());
        Assert.Equal(7, ((NetworkManagerMafia)NetworkManager.singleton).GamePlayers.Count);
    }

    [Fact]
    public void LeavingHidesTheLobbyShowsTheMainMenuAndStopsTheHost()
    {
        Host(1);
        Do("click " + Lobby + "Leave");
        Assert.True(Shown(Menu) && !Shown(Lobby));
        Assert.False(NetworkServer.active || NetworkClient.active);
        Assert.Empty(((NetworkManagerMafia)NetworkManager.singleton).RoomPlayers);
    }

    [Fact]
    public void TheServerRefusesPlayersPastMaxConnectionsAndOnceTheMatchHasStarted()
    {
        // Nine remotes plus the leader fill all ten slots, so p10 is refused. Once p9 leaves, nine
        // room players remain. After a force start, p11 is refused as well and the connection
        // count stays at nine.
        Host(9, true);
        Do("join p10");
        Assert.Contains("p10 was refused", Log);
        Do("click " + Lobby + "Ready");
        Assert.True(Clickable("Start"));
        Do("drop p9", "wait 0.1");
        Assert.False(Clickable("Start"));
        Assert.Equal(9, ((NetworkManagerMafia)NetworkManager.singleton).RoomPlayers.Count);
        Do("click " + Lobby + "ForceStart", "wait 0.1", "join p11");
        Assert.Contains("p11 was refused", Log);
        Assert.Equal(9, NetworkServer.connections.Count);
    }

    static string SceneManagerName() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
}
