// The engine's part (the host): builds the scenes and prefabs, runs frames and delivers input read
// as commands, one a line on standard input. It holds no game logic: the scripts in src/ do the jobs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public const string DefaultAccountAddress = "http://127.0.0.1:8087/";
    static readonly Dictionary<string, NetworkConnection> remotes = new Dictionary<string, NetworkConnection>();
    static readonly List<NetworkIdentity> remoteObjects = new List<NetworkIdentity>();
    static string joining;
    static bool listening;

    public static int Main(string[] args)
    {
        Start(args.Length > 0 ? args[0] : DefaultAccountAddress);
        string line;
        while (!EngineHost.quit && (line = Console.ReadLine()) != null)
        {
            Do(line);
        }
        return 0;
    }

    // Resets the world, registers the scenes and loads the menu; its Start runs with the first frame.
    public static void Start(string accountAddress)
    {
        EngineHost.Reset();
        remotes.Clear();
        remoteObjects.Clear();
        if (!listening)
        {
            NetworkServer.Spawned += OnSpawned;
            listening = true;
        }
        Scenes.Register(accountAddress);
        EngineHost.Load("MainMenu");
    }

    public static void Do(string line)
    {
        try
        {
            Run(line);
        }
        catch (Exception e)
        {
            Console.WriteLine($"{line}: failed: {e.Message}");
        }
    }

    static void Run(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#"))
        {
            return;
        }
        string rest = line.Trim().Substring(words[0].Length).Trim();
        switch (words[0])
        {
            case "click":
                if (EngineHost.frame == 0)
                {
                    EngineHost.Frame();
                }
                Button button = Require(rest).GetComponent<Button>();
                if (button.interactable)
                {
                    button.onClick.Invoke();
                }
                else
                {
                    Console.WriteLine(rest + ": not clickable");
                }
                EngineHost.Frame();
                break;
            case "type":
                string path = words[1];
                Require(path).GetComponent<TMP_InputField>().text = rest.Substring(path.Length).Trim();
                break;
            case "key":
                Hold(words.Skip(1), () => EngineHost.Frame());
                break;
            case "hold":
                Hold(words.Skip(1).SkipLast(1), () => EngineHost.Run(Number(words[^1])));
                break;
            case "mouse":
                EngineHost.mouse = new Vector2(Number(words[1]), Number(words[2]));
                EngineHost.Frame();
                break;
            case "wait":
                EngineHost.Run(Number(words[1]));
                break;
            case "pref":
                PlayerPrefs.SetString(words[1], words.Length > 2 ? words[2] : "");
                break;
            case "call":
                string[] method = words[2].Split('.');
                Invoke(Require(words[1]).GetComponents<Component>().First(c => c.GetType().Name == method[0]), method[1], words.Skip(3));
                break;
            case "serve":
                NetworkManager.singleton.StartServer();
                break;
            case "join":
                joining = words[1];
                NetworkConnection conn = NetworkServer.ConnectRemote();
                if (conn == null)
                {
                    Console.WriteLine(words[1] + " was refused");
                }
                else
                {
                    remotes[words[1]] = conn;
                }
                break;
            case "as":
                Component target = new[] { remotes[words[1]].identity }.Concat(remoteObjects.Where(o => o && o.connectionToClient == remotes[words[1]]))
                    .Where(o => o).SelectMany(o => o.gameObject.GetComponents<Component>()).First(c => c.GetType().GetMethod(words[2]) != null);
                Invoke(target, words[2], words.Skip(3));
                break;
            case "drop":
                remotes[words[1]].Disconnect();
                remotes.Remove(words[1]);
                break;
            case "show":
                foreach (GameObject o in rest.Length > 0 ? new[] { Require(rest) } : EngineHost.ActiveObjects().Where(o => o.transform.parent == null).ToArray())
                {
                    Show(o, 0);
                }
                break;
            case "quit":
                Application.Quit();
                break;
            default:
                Console.WriteLine("unknown command: " + words[0]);
                break;
        }
    }

    static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    static void Hold(IEnumerable<string> keys, Action run)
    {
        KeyCode[] codes = keys.Select(k => Enum.Parse<KeyCode>(k, true)).ToArray();
        EngineHost.held.UnionWith(codes);
        run();
        EngineHost.held.ExceptWith(codes);
    }

    // What a remote player's own copy of the game sends when its objects spawn.
    static void OnSpawned(NetworkIdentity identity)
    {
        NetworkConnection owner = identity.connectionToClient;
        if (owner == null || owner == NetworkClient.connection)
        {
            return;
        }
        remoteObjects.Add(identity);
        string name = remotes.FirstOrDefault(r => r.Value == owner).Key ?? joining;
        identity.GetComponent<NetworkRoomPlayer>()?.CmdSetDisplayName(name);
        PlayerController player = identity.GetComponent<PlayerController>();
        if (player)
        {
            player.CmdSetGamePlayer(owner.identity.GetComponent<NetworkGamePlayer>());
            player.CmdSetGameManager(GameObject.Find("Manager").GetComponent<InGameManager>());
        }
    }

    static void Invoke(Component target, string name, IEnumerable<string> args)
    {
        MethodInfo method = target.GetType().GetMethod(name);
        ParameterInfo[] parameters = method.GetParameters();
        string[] values = args.ToArray();
        object[] converted = parameters.Select((p, i) => i >= values.Length ? p.DefaultValue
            : p.ParameterType == typeof(string) ? values[i]
            : typeof(Component).IsAssignableFrom(p.ParameterType) ? EngineHost.ActiveObjects().Where(o => o.name == values[i]).Select(o => o.GetComponent(p.ParameterType)).FirstOrDefault(c => c)
            : Convert.ChangeType(values[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
        try
        {
            method.Invoke(target, converted);
        }
        catch (TargetInvocationException e)
        {
            Debug.LogException(e.InnerException);
        }
    }

    // A path from a root through active objects; a part names an object, or a button by the text it shows.
    public static GameObject Find(string path)
    {
        string[] parts = path.Split('/');
        return EngineHost.ActiveObjects().Where(o => o.transform.parent == null).Select(o => Match(o, parts, 0)).FirstOrDefault(o => o);
    }

    static GameObject Require(string path) => Find(path) ?? throw new ArgumentException("nothing active at " + path);

    static GameObject Match(GameObject o, string[] parts, int i)
    {
        if (o.name != parts[i] && !(o.GetComponent<Button>() && o.GetComponentInChildren<TMP_Text>()?.text == parts[i]))
        {
            return null;
        }
        if (i == parts.Length - 1)
        {
            return o;
        }
        foreach (Transform child in o.transform)
        {
            GameObject found = child.gameObject.activeSelf ? Match(child.gameObject, parts, i + 1) : null;
            if (found)
            {
                return found;
            }
        }
        return null;
    }

    static void Show(GameObject o, int depth)
    {
        string text = o.GetComponent<TMP_Text>()?.text ?? o.GetComponent<Text>()?.text ?? o.GetComponent<TMP_InputField>()?.text;
        Button button = o.GetComponent<Button>();
        Slider slider = o.GetComponent<Slider>();
        Console.WriteLine(new string(' ', depth * 2) + o.name + (text != null ? $" \"{text}\"" : "") +
            (button ? button.interactable ? " [button]" : " [button, not clickable]" : "") + (slider ? $" [slider {slider.value:0.00}]" : ""));
        foreach (Transform child in o.transform)
        {
            if (child.gameObject.activeSelf)
            {
                Show(child.gameObject, depth + 1);
            }
        }
    }
}
