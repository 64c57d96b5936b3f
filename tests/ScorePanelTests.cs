/*
 * Runs the score panel through button presses and waits, and reads the panel text that each
 * Command returns. The endpoints are a local ScoreServer, a refused address, a listener that never
 * replies, and a network switched off. Online sets up a player who has given consent, and Silent
 * supplies an endpoint that hangs. Tests stop their servers and listeners at the end.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class ScorePanelTests
{
	[Fact]
	public void LocalScoresRankedWithPlayerHighlighted ()
	{
		Scene s = new Scene ("Alice", 480, 320, Scene.FreeUrl ());
		s.Command ("score Bob 300");
		// The asterisk marks the current player's row.
		Assert.StartsWith ("LOCAL SCORES - TOTAL\n1 Bob 300\n* 2 Alice 100\n", s.Command ("score Alice 100"));
	}

	[Fact]
	public void OnlineConsentPrompt ()
	{
		ScoreServer server = new ScoreServer (Scene.FreeUrl ());
		Scene s = new Scene ("Alice", 480, 320, server.url);
		Assert.Contains ("[ONLINE NOTIFICATION] This will transmit", s.Command ("press Forward"));
		// Cancel closes the notice without granting consent; only Forward followed by Ok sets
		// allowOnline.
		Assert.DoesNotContain ("ONLINE NOTIFICATION", s.Command ("press Cancel"));
		Assert.False (PersistenceHandler.instance.allowOnline);
		s.Command ("press Forward");
		s.Command ("press Ok");
		Assert.True (PersistenceHandler.instance.allowOnline);
		Assert.StartsWith ("ONLINE HIGHSCORES - TOTAL\ncamera", s.Command ("wait 1"));
		server.Stop ();
	}

	[Fact]
	public void OnlineAndWorldTopScoresFromTheServer ()
	{
		ScoreServer server = new ScoreServer (Scene.FreeUrl ());
		Scene s = new Scene ("Bob", 480, 320, server.url);
		s.Command ("score Bob 300");
		s.Command ("press Forward");
		s.Command ("press Ok");
		s.Command ("wait 1");
		// Switching player lets Alice submit to the same server, so both names appear ranked in
		// the online list and the world list.
		s.Command ("player Alice");
		s.Command ("score Alice 100");
		s.Command ("press Forward");
		Assert.StartsWith ("ONLINE HIGHSCORES - TOTAL\n1 Bob 300\n* 2 Alice 100\n", s.Command ("wait 1"));
		Assert.StartsWith ("WORLD TOP SCORES - TOTAL\n1 Bob 300\n* 2 Alice 100\n", s.Command ("press Forward"));
		Assert.StartsWith ("LOCAL SCORES - TOTAL\n", s.Command ("press Forward"));
		// From local scores, Forward leaves the page and Backward returns to it.
		s.Command ("press Forward");
		Assert.StartsWith ("LOCAL SCORES - TOTAL\n", s.Command ("press Backward"));
		server.Stop ();
	}

	static Scene Online (string server)
	{
		Scene s = new Scene ("Alice", 480, 320, server);
		s.Command ("press Forward");
		s.Command ("press Ok");
		return s;
	}

	// A server that takes the connection and never answers.
	static string Silent (TcpListener listener)
	{
		// Port 0 lets the OS pick a free port, which LocalEndpoint reports only after Start binds
		// the socket.
		listener.Start ();
		return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
	}

	[Fact]
	public void OnlineFailures ()
	{
		string shown = Online (Scene.FreeUrl ()).Command ("wait 1");
		Assert.StartsWith ("LOCAL SCORES - TOTAL\n", shown);
		Assert.Contains ("[CONNECTION FAILED...] System reports the following reason: Connection refused", shown);

		Scene s = new Scene ("Alice", 480, 320, Scene.FreeUrl ());
		s.Command ("network off");
		s.Command ("press Forward");
		Assert.Contains ("[CONNECTION FAILED...] Internetconnection is currently unavailable.", s.Command ("press Ok"));

		TcpListener silent = new TcpListener (IPAddress.Loopback, 0);
		s = Online (Silent (silent));
		Assert.StartsWith ("CONNECTING... (locked)\n", s.Command ("wait 1"));
		// The request is still pending after 1 second and has failed by 26 seconds, so its timeout
		// lies somewhere in between.
		Assert.StartsWith ("CONNECTION FAILED...\n", s.Command ("wait 25"));
		silent.Stop ();
	}

	[Fact]
	public void QuitClosesPromptAndAbortsRequest ()
	{
		Scene s = new Scene ("Alice", 480, 320, Scene.FreeUrl ());
		s.Command ("press Forward");
		Assert.Equal ("LOCAL SCORES - TOTAL (closed)\n", s.Command ("press Quit").Split ("camera") [0]);

		TcpListener silent = new TcpListener (IPAddress.Loopback, 0);
		s = Online (Silent (silent));
		Assert.True (s.gameScore.isConnecting);
		Assert.Contains ("(closed)", s.Command ("press Quit"));
		s.Command ("wait 0.5");
		// Quitting aborts the pending request, and the request ends without being recorded as a
		// failure.
		Assert.False (s.gameScore.isConnecting || s.gameScore.lastConnectFailed);
		silent.Stop ();
	}

	[Fact]
	public void BrowseOpensThePlayersScoresPage ()
	{
		StringWriter log = new StringWriter ();
		Console.SetOut (log);
		new Scene ("Ann Lee", 480, 320, Scene.FreeUrl ()).Command ("press Browse");
		Console.SetOut (new StreamWriter (Console.OpenStandardOutput ()) { AutoFlush = true });
		// The space in the player name is sent as "+" in the query string.
		Assert.Contains ("OpenURL http://www.scores-site.example/scores?player=Ann+Lee\n", log.ToString ());
	}
}
