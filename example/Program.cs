// The host's part, as Unity does it from a scene file: builds the game's scene in code, runs frames
// and takes typed commands in place of a player's taps.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

public class Scene
{
	public GameScore gameScore;
	public ScorePanelHandler panel;
	public Camera gameCam;
	public SnapToScreenEdge hud;
	public TileHandler[] tiles = new TileHandler[2];
	public BirdCatchedHandler bird;
	public TurboHandler turbo;

	// dotnet run --project example -- [PLAYER] [WIDTHxHEIGHT] [SERVER]
	public static void Main (string[] args)
	{
		// Width and height come as one argument split on x, so 800x600 gives 800 and 600, which
		// are parsed in the Scene call below; without the argument the size is 480x320.
		string[] size = (args.Length > 1 ? args [1] : "480x320").Split ('x');
		// A third argument is taken as the score server's address, and no local server is started;
		// otherwise a ScoreServer listens on a free loopback port and the scene gets its url.
		ScoreServer server = args.Length > 2 ? null : new ScoreServer (FreeUrl ());
		Scene scene = new Scene (args.Length > 0 ? args [0] : "Player", int.Parse (size [0]), int.Parse (size [1]), server == null ? args [2] : server.url);
		Console.Write (scene.Show ());
		string line;
		// Each typed line is one command, and its output is the state after it; the loop ends when
		// input closes, because ReadLine then returns null.
		while ((line = Console.ReadLine ()) != null) {
			Console.Write (scene.Command (line));
		}
		// Only a server started here is stopped.
		if (server != null) {
			server.Stop ();
		}
	}

	// A loopback address whose port nobody listens on.
	public static string FreeUrl ()
	{
		// Port 0 makes the system pick an unused port; the listener is stopped before returning so
		// that ScoreServer can bind that port.
		TcpListener l = new TcpListener (IPAddress.Loopback, 0);
		l.Start ();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop ();
		return "http://127.0.0.1:" + port + "/";
	}

	/// <summary>
	/// The new object stays inactive until its root is activated at the end of the constructor;
	/// parenting goes through the transform, which also adds it to the parent's children.
	/// </summary>
	static T Make<T> (string name, Component parent) where T : Component, new()
	{
		GameObject go = new GameObject (name);
		if (parent != null) {
			go.transform.parent = parent.transform;
		}
		return go.AddComponent<T> ();
	}

	/// <summary>
	/// Only the method name is set here; MessagePanelHandler's Awake points its child buttons at
	/// itself, and a tap on a button with no target does nothing.
	/// </summary>
	static T Button<T> (string name, Component parent, string method) where T : UIButton, new()
	{
		T b = Make<T> (name, parent);
		b.methodToInvoke = method;
		return b;
	}

	// Loads the scene as Unity would: clears the last one, activates this one, hands the panel its GameScore before Start.
	public Scene (string player, int width, int height, string server)
	{
		// Kills every GameObject and drops pending coroutines and Destroy calls, so each new Scene
		// starts empty.
		Host.Clear ();
		Screen.width = width;
		Screen.height = height;
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		UIManager ui = Make<UIManager> ("UIManager", null);
		PersistenceHandler persistence = Make<PersistenceHandler> ("Persistence", null);
		GameController ctrl = Make<GameController> ("GameController", null);
		gameCam = ctrl.gameCam = Make<Camera> ("GameCamera", null);
		gameCam.orthographic = true;
		gameCam.transform.position = new Vector3 (0, 0, -100);
		gameCam.gameObject.AddComponent<ScreenAspectHandler> ();
		// Two 480 by 320 tiles side by side, at x 0 and 480; Show prints their x positions.
		for (int i = 0; i < 2; i++) {
			MeshFilter tile = Make<MeshFilter> ("Tile" + i, null);
			tile.mesh = new Mesh ();
			tile.mesh.bounds.size = new Vector3 (480, 320, 0);
			tile.transform.position = new Vector3 (480 * i, 0, 0);
			tiles [i] = tile.gameObject.AddComponent<TileHandler> ();
		}
		hud = Make<SnapToScreenEdge> ("Hud", null);
		hud.snapHorizontal = SnapToScreenEdge.snapHTag.Right;
		hud.snapVertical = SnapToScreenEdge.snapVTag.Top;
		hud.relativeOffset = new Vector2 (20, 20);
		hud.snapDelay = 1.5f;
		bird = Make<BirdCatchedHandler> ("Bird", null);
		// The turbo is a child of the bird, so activating the bird also activates and awakens the
		// turbo's components.
		turbo = Make<TurboHandler> ("Turbo", bird);
		turbo.engineAudio = turbo.gameObject.AddComponent<AudioSource> ();
		turbo.engineSmoke = turbo.gameObject.AddComponent<ParticleEmitter> ();
		turbo.engineAnimation = turbo.gameObject.AddComponent<Animation> ();
		turbo.engineDropOff = new AnimationClip ();
		turbo.engineDropOff.length = 0.5f;

		// The list item, the message panel and the connecting icon are never activated, so they
		// serve as prefabs that Instantiate copies; the item's text fields point inside it, so
		// each copy gets its own texts.
		UIListItemContainer item = Make<UIListItemContainer> ("ScoreListItem", null);
		ScoreListEntryHandler entry = item.gameObject.AddComponent<ScoreListEntryHandler> ();
		entry.rankSpriteText = Make<SpriteText> ("Rank", item);
		entry.nameSpriteText = Make<SpriteText> ("Name", item);
		entry.scoreSpriteText = Make<SpriteText> ("Score", item);
		entry.backgroundDummy = Make<UIButton> ("Background", item);
		MessagePanelHandler message = Make<MessagePanelHandler> ("MessagePanel", null);
		message.gameObject.AddComponent<UIPanel> ();
		message.headerText = Make<SpriteText> ("Header", message);
		message.bodyText = Make<SpriteText> ("Body", message);
		Button<UIButton> ("Ok", message, "OnOkPressed");
		Button<UIButton> ("Cancel", message, "OnCancelPressed");

		// The controller and the scene share this panel, and the controller is its master.
		panel = ctrl.scorePanel = Make<ScorePanelHandler> ("ScorePanel", null);
		panel.gameObject.AddComponent<UIPanel> ();
		panel.masterCtrl = ctrl;
		panel.headerText = Make<SpriteText> ("Header", panel);
		Make<UIScrollList> ("ScrollList", panel);
		Button<UIButton> ("Forward", panel, "OnForwardPressed");
		Button<UIButton> ("Backward", panel, "OnBackwardPressed");
		Button<UIButton> ("Quit", panel, "OnQuitPressed");
		panel.browseOnlineButton = Button<UIBtnWWW> ("Browse", panel, "OnBrowseOnlinePressed");
		panel.scrollListItemPrefab = item;
		panel.messagePanelPrefab = message.gameObject;
		panel.connectingIconPrefab = new GameObject ("ConnectingIcon");

		// Awake runs root by root in this order, so the controller and persistence instances are
		// set before the panel wakes; the prefabs are left out and stay inactive.
		foreach (Component root in new Component[] { ui, persistence, ctrl, gameCam, tiles [0], tiles [1], hud, bird, panel }) {
			root.gameObject.SetActiveRecursively (true);
		}
		gameScore = new GameScore (player);
		gameScore.serverURL = server;
		panel.gameScore = gameScore;
		// This first frame runs Start on every awoken component.
		Host.Frame ();
	}

	public string Command (string line)
	{
		// For example, "score Ann Lee 120" gives words[0] as score and rest as "Ann Lee 120"; the
		// score case takes the name up to the last space, Ann Lee, and the points from the last
		// word, 120.
		string[] words = line.Trim ().Split (' ');
		string rest = line.Trim ().Substring (words [0].Length).Trim ();
		switch (words [0]) {
		case "player":
			gameScore.playerName = rest;
			panel.gameScore = gameScore;
			break;
		case "score":
			ScoreEntry se = new ScoreEntry (rest.Substring (0, rest.LastIndexOf (' ')));
			se.score = int.Parse (words [words.Length - 1]);
			gameScore.scoresLocal.AppendCopyAndTrim (se);
			panel.gameScore = gameScore;
			break;
		case "press":
			// Searches the panel and every object under it, inactive ones included, and takes the
			// last active button with that name in that order; a message panel placed under the
			// panel later therefore wins over an earlier one.
			UIButton button = panel.GetComponentsInChildren<UIButton> ().Reverse ().FirstOrDefault (b => b.gameObject.activeSelf && b.name == rest);
			if (button != null) {
				button.Tap ();
			} else {
				Console.WriteLine ("no active button " + rest);
			}
			break;
		case "network":
			// Any word other than off turns the network back on.
			Application.internetReachability = rest == "off" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
			break;
		case "wait":
			// Frames run about every 10 ms for that many real seconds, because coroutine waits and
			// WWW answers follow the wall clock; the invariant culture makes 0.5 parse the same in
			// any locale.
			double seconds = double.Parse (rest, CultureInfo.InvariantCulture);
			Stopwatch clock = Stopwatch.StartNew ();
			while (clock.Elapsed.TotalSeconds < seconds) {
				Host.Frame ();
				Thread.Sleep (10);
			}
			break;
		case "fly":
			// Position is a struct, so it is changed on a copy and then written back.
			Vector3 p = gameCam.transform.position;
			p.x = float.Parse (rest, CultureInfo.InvariantCulture);
			gameCam.transform.position = p;
			break;
		case "turbo":
			turbo.StartEngine (bird);
			break;
		default:
			Console.WriteLine ("commands: player NAME, score NAME POINTS, press BUTTON, network on|off, wait SECONDS, fly X, turbo");
			break;
		}
		// One frame after every command runs pending Start calls, ready coroutines and due Destroy
		// calls before the state is shown.
		Host.Frame ();
		return Show ();
	}

	// The panel header, a line a row (* on the highlighted one), the open message panels, then the game scene.
	public string Show ()
	{
		UIScrollList list = panel.GetComponentInChildren<UIScrollList> ();
		// The header is marked (locked) when the list's controls are disabled and (closed) when
		// the panel's object is inactive.
		string s = panel.panelHeader + (list.controlIsEnabled ? "" : " (locked)") + (panel.gameObject.activeSelf ? "" : " (closed)") + "\n";
		foreach (ScoreListEntryHandler row in list.GetComponentsInChildren<ScoreListEntryHandler> ()) {
			// A row counts as highlighted when its name text has any color but white.
			s += (row.nameSpriteText.Color.Equals (Color.white) ? "" : "* ") + row.rank + " " + row.playerName + " " + row.score + "\n";
		}
		// Only active message panels under the score panel are listed, each with its body on one
		// line.
		foreach (MessagePanelHandler m in panel.GetComponentsInChildren<MessagePanelHandler> ().Where (m => m.gameObject.activeSelf)) {
			s += "[" + m.panelHeader + "] " + m.panelBody.Replace ("\n", " ") + "\n";
		}
		Vector3 h = hud.transform.position;
		// !turbo is true once the turbo component is destroyed, through Object's bool conversion;
		// otherwise the state is drop-off while that animation plays, and the smoke and sound
		// flags after it.
		string state = !turbo ? "gone" : turbo.engineAnimation.isPlaying ? "drop-off" : "smoke " + turbo.engineSmoke.emit + " sound " + turbo.engineAudio.isPlaying;
		// The invariant culture keeps a decimal point in the numbers whatever the locale.
		return s + string.Format (CultureInfo.InvariantCulture, "camera {0} hud {1},{2} tiles {3} {4} turbo {5}\n", gameCam.orthographicSize, h.x, h.y, tiles [0].transform.position.x, tiles [1].transform.position.x, state);
	}
}
