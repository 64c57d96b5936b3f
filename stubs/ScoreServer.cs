// Stand-in for the game's online score server (a game's server is not rebuilt): HttpListener on a
// loopback address its caller picks, entries in memory per level, answering with the score lists XML.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Web;

public class ScoreServer
{
	readonly HttpListener listener = new HttpListener ();
	readonly Dictionary<string, List<NameValueCollection>> levels = new Dictionary<string, List<NameValueCollection>> ();
	public readonly string url;

	public ScoreServer (string url)
	{
		this.url = url;
		listener.Prefixes.Add (url);
		listener.Start ();
		Task.Run (Serve);
	}

	public void Stop () { listener.Close (); }

	async Task Serve ()
	{
		while (listener.IsListening) {
			HttpListenerContext context = await listener.GetContextAsync ();
			try {
				Answer (context);
			} catch (Exception) {
				context.Response.StatusCode = 400;
			}
			context.Response.Close ();
		}
	}

	// level and name, in the query or the form; with score (gamesplayed, playedwhen) the player's entry is kept if higher.
	void Answer (HttpListenerContext context)
	{
		NameValueCollection q = context.Request.HasEntityBody ? HttpUtility.ParseQueryString (new StreamReader (context.Request.InputStream).ReadToEnd ()) : context.Request.QueryString;
		string xml;
		lock (levels) {
			List<NameValueCollection> rows;
			if (!levels.TryGetValue (q ["level"] ?? "", out rows)) {
				levels [q ["level"] ?? ""] = rows = new List<NameValueCollection> ();
			}
			int me = rows.FindIndex (r => r ["name"] == q ["name"]);
			if (q ["score"] != null && (me < 0 || Score (q) > Score (rows [me]))) {
				rows.RemoveAll (r => r ["name"] == q ["name"]);
				rows.Add (q);
				rows.Sort ((a, b) => Score (b) - Score (a));
				me = rows.IndexOf (q);
			}
			xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<lists>\n" + Group ("online", rows, Math.Max (0, Math.Min (me - 4, rows.Count - 10))) + Group ("top", rows, 0) + "</lists>\n";
		}
		byte[] body = Encoding.UTF8.GetBytes (xml);
		context.Response.ContentType = "text/xml";
		context.Response.OutputStream.Write (body, 0, body.Length);
	}

	static int Score (NameValueCollection row) { return int.Parse (row ["score"]); }

	// Up to 10 players from the given index on, with their base rank.
	static string Group (string tag, List<NameValueCollection> rows, int from)
	{
		string buf = "\t<" + tag + " baserank=\"" + (from + 1) + "\">\n";
		for (int i = from; i < rows.Count && i < from + 10; i++) {
			buf += "\t\t<player name=\"" + SecurityElement.Escape (rows [i] ["name"]) + "\" score=\"" + Score (rows [i]) + "\" gamesplayed=\"" + SecurityElement.Escape (rows [i] ["gamesplayed"]) + "\" playedwhen=\"" + SecurityElement.Escape (rows [i] ["playedwhen"]) + "\"/>\n";
		}
		return buf + "\t</" + tag + ">\n";
	}
}
