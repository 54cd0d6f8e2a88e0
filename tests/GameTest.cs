using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the example's world for each test, with its output captured, and resets it afterwards.
public abstract class GameTest : IDisposable
{
    protected const string Menu = "HUD/MainMenu/MainMenu/";
    readonly TextWriter console = Console.Out;
    readonly StringWriter output = new StringWriter();
    HttpListener account;

    protected GameTest()
    {
        Console.SetOut(output);
        EngineHost.dataPath = Directory.CreateTempSubdirectory().FullName;
        DBManager.username = DBManager.email = DBManager.level = DBManager.exp = DBManager.coins = DBManager.inv = null;
        ProfileManager.updated = false;
        Data.myProfile = new ProfileData();
    }

    protected string Log => output.ToString();

    // The example's start; with an account, the stand-in service runs and its session is set.
    protected void Start(string session = null, string password = "secret")
    {
        int port = 9;
        if (session != null)
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            account = AccountServer.Start(port, Path.Combine(AppContext.BaseDirectory, "accounts.tsv"));
        }
        Program.Start($"http://127.0.0.1:{port}/");
        if (session != null)
        {
            Do("pref session " + session, "pref password " + password);
        }
    }

    protected void Do(params string[] lines)
    {
        foreach (string line in lines)
        {
            Program.Do(line);
        }
    }

    // The leader hosts once the profile has loaded; with players, remote players join (and ready).
    protected void Host(int players = 0, bool ready = false)
    {
        Start("abc123");
        Do("wait 0.1", "click " + Menu + "Main/Play", "click " + Menu + "Play/Landing/Create/Host");
        for (int i = 1; i <= players; i++)
        {
            Do("join p" + i, ready ? "as p" + i + " CmdReadyUp" : "#");
        }
        Do("wait 0.1");
    }

    // Ten players in the map, every player spawned and the roles drawn.
    protected void StartMatch()
    {
        Host(9, true);
        Do("click " + Lobby + "Ready", "click " + Lobby + "Start", "wait 0.2");
    }

    protected const string Lobby = "RoomPlayer(Clone)/Lobby/";

    protected static T Get<T>(string path) => Program.Find(path).GetComponent<T>();

    protected static string Text(string path) => Get<TMPro.TMP_Text>(path).text;

    protected static bool Shown(string path) => Program.Find(path.TrimEnd('/')) != null;

    public void Dispose()
    {
        EngineHost.Reset();
        account?.Close();
        Console.SetOut(console);
    }
}
