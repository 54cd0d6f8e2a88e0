/*
 * Checks the main menu after a plain Start with no account. It covers panel switching, the Play
 * tabs, the presence lines written to the log and the animated background. Each test drives the
 * menu with click, key and wait commands and reads the results through Shown, Text and found
 * components.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests : GameTest
{
    [Fact]
    public void EachMenuButtonShowsItsPanelAloneAndBackShowsTheMainMenu()
    {
        Start();
        string[] panels = { "Play", "Profile", "Settings", "Shop" };
        foreach (string panel in panels)
        {
            Do("click " + Menu + "Main/" + panel);
            // Main is among the candidates, so opening a panel must also hide the main menu.
            Assert.Equal(new[] { panel }, panels.Append("Main").Where(p => Shown(Menu + p)));
            Do("click " + Menu + panel + "/Back");
            Assert.True(Shown(Menu + "Main") && !Shown(Menu + panel));
        }
        Do("click " + Menu + "Main/Quit");
        Assert.True(EngineHost.quit);
    }

    [Fact]
    public void PlayTabsSwitchCreateAndJoinAndTheJoinSubPanels()
    {
        Start();
        Do("click " + Menu + "Main/Play", "click " + Menu + "Play/JoinTab");
        Assert.True(Shown(Menu + "Play/Landing/Join/ByCode") && !Shown(Menu + "Play/Landing/Create"));
        Do("click " + Menu + "Play/Landing/Join/ListTab");
        Assert.True(Shown(Menu + "Play/Landing/Join/ByList") && !Shown(Menu + "Play/Landing/Join/ByCode"));
        Do("click " + Menu + "Play/Landing/Join/CodeTab", "click " + Menu + "Play/CreateTab");
        Assert.True(Shown(Menu + "Play/Landing/Create/Host") && !Shown(Menu + "Play/Landing/Join"));
    }

    [Fact]
    public void PresenceFollowsTheMenusTheLobbyAndLeaving()
    {
        Start();
        foreach (string panel in new[] { "Profile", "Settings", "Shop", "Play" })
        {
            Do("click " + Menu + "Main/" + panel, "click " + Menu + panel + "/Back");
        }
        Do("click " + Menu + "Main/Play", "click " + Menu + "Play/Landing/Create/Host", "join p1", "wait 0.1", "click " + Lobby + "Leave");
        // Keeps only presence lines and cuts off the elapsed-time suffix. Only the first line and
        // each line that differs from the one before it are compared, so repeated updates of the
        // same state do not count.
        string[] lines = Log.Split('\n').Where(l => l.StartsWith("Discord presence: ")).Select(l => l.Split(" | elapsed")[0].Trim()).ToArray();
        // Hosting reports 1/10, and p1 joining raises it to 2/10.
        Assert.Equal(new[] { "Checking the profile", "Main Menu", "Changing some settings", "Main Menu", "Checking the shop out", "Main Menu",
            "Searching for a game", "Main Menu", "Searching for a game", "Waiting for players (1/10)", "Waiting for players (2/10)", "In the Lobby" }
            .Select(state => "Discord presence: Chilling in the Main Menu | " + state), lines.Where((l, i) => i == 0 || l != lines[i - 1]));
        Assert.Contains("elapsed since", Log);
    }

    [Fact]
    public void MusicFadesInCloudsDriftAndLoopLoadingDotsCycleAndTheCameraSways()
    {
        Start();
        // The loading panel is switched on by hand, so its dots animate without a scene load.
        Program.Find("HUD/MainMenu").transform.Find("Loading").gameObject.SetActive(true);
        Do("wait 0.1");
        GameObject firstCloud = Program.Find("Cloud(Clone)");
        Vector3 cameraStart = Program.Find("Main Camera").transform.localPosition;
        float volume = Get<AudioSource>("Music").volume;
        string[] dots = Enumerable.Range(0, 4).Select(_ => { Do("wait 0.5"); return Text("HUD/MainMenu/Loading/Text"); }).ToArray();
        // Sorted before comparing, because the four samples may start at any point in the dot
        // cycle.
        Assert.Equal(new[] { "Loading", "Loading.", "Loading..", "Loading..." }, dots.OrderBy(d => d));
        Assert.True(Get<AudioSource>("Music").volume > volume && volume > 0);
        Assert.NotEqual(cameraStart, Program.Find("Main Camera").transform.localPosition);
        Do("wait 10");
        // After ten seconds the first background cloud is gone and the loop has a next cloud
        // queued.
        Assert.True(firstCloud == null && Get<CloudsLoop>("Clouds").nextCloud != null);
    }
}
