// Stand-in for the game's account web service (recieve.php and send.php, which DBManager posts
// forms to). Accounts come from a tab-separated file; changes last while it runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

public static class AccountServer
{
    static readonly string[] Credentials = { "session", "password", "invUpdate" };

    public static int Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 8087;
        string file = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "accounts.tsv");
        Start(port, file);
        Console.WriteLine($"Account service on http://127.0.0.1:{port}/ (Ctrl+C stops it)");
        System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        return 0;
    }

    public static HttpListener Start(int port, string file)
    {
        string[] lines = File.ReadAllLines(file);
        string[] header = lines[0].Split('\t');
        List<Dictionary<string, string>> accounts = lines.Skip(1).Where(l => l.Length > 0)
            .Select(l => header.Zip(l.Split('\t'), (k, v) => (k, v)).ToDictionary(p => p.k, p => p.v)).ToList();
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        listener.BeginGetContext(Serve, (listener, accounts));
        return listener;
    }

    static void Serve(IAsyncResult result)
    {
        var (listener, accounts) = ((HttpListener, List<Dictionary<string, string>>))result.AsyncState;
        HttpListenerContext context;
        try
        {
            context = listener.EndGetContext(result);
            listener.BeginGetContext(Serve, result.AsyncState);
        }
        catch (Exception)
        {
            return;
        }
        var form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
        string answer;
        lock (accounts)
        {
            answer = Answer(accounts, context.Request.Url.AbsolutePath, form);
        }
        byte[] body = Encoding.UTF8.GetBytes(answer);
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
    }

    static string Answer(List<Dictionary<string, string>> accounts, string path, System.Collections.Specialized.NameValueCollection form)
    {
        Dictionary<string, string> account = accounts.FirstOrDefault(a => a["session"] == form["session"]);
        if (account == null)
        {
            return "session invalid";
        }
        if (account["password"] != form["password"])
        {
            return "password invalid";
        }
        string field = form.AllKeys.FirstOrDefault(k => !Credentials.Contains(k));
        if (path.EndsWith("/recieve.php"))
        {
            return field != null && account.TryGetValue(field, out string value) ? value : "field invalid";
        }
        if (!path.EndsWith("/send.php") || field == null || !account.ContainsKey(field))
        {
            return "change unsuccessful";
        }
        if (field == "inv")
        {
            List<string> items = account["inv"].Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
            if (form["invUpdate"] == "remove")
            {
                items.Remove(form[field]);
            }
            else
            {
                items.Add(form[field]);
            }
            account["inv"] = string.Join(",", items);
        }
        else
        {
            account[field] = form[field];
        }
        return "change successful";
    }
}
