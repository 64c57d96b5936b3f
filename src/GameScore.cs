/*
 * Keeps a player's local scores and the last online and top lists, each with a valid flag and the
 * player's rank in it. PutAndFetchOnline and FetchOnline build a POST or a GET and return Request,
 * an iterator the caller runs as a coroutine. Only one WWW is current: each Request first kills
 * the previous one, and a superseded request leaves all state alone. The online and top groups of
 * an answer's XML go through ReadList, and a list and its flag change only when its group is
 * present.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;


/// <summary>
/// The player's local and online score lists; the score panel runs the coroutines below.
/// </summary>
public class GameScore
{
	public string serverURL = "http://localhost/scores";
	public string playerName;
	public int levelIndex = 0;
	public ScoreList scoresLocal = new ScoreList (ScoreList.ScoreListLength);
	public ScoreList scoresOnline;
	public ScoreList scoresOnlineTop;
	public bool scoresOnlineValid = false;
	public bool scoresOnlineTopValid = false;
	public int scoresOnlinePlayerRank = 0;
	public int scoresOnlineTopPlayerRank = 0;
	public bool lastConnectFailed = false;
	public string lastConnectResult = "";
	public GameObject connectingIconPrefab;
	private WWW request;
	private GameObject connectingIcon;
	
	public GameScore (string name)
	{
		playerName = name;
	}
	
	public bool isConnecting {
		get {
			return request != null;
		}
	}
	
	public void HardKillWWWRequest ()
	{
		if (request != null) {
			request.Dispose ();
			request = null;
		}
		if (connectingIcon != null) {
			GameObject.Destroy (connectingIcon);
			connectingIcon = null;
		}
	}
	
	/// <summary>
	/// Posts the player's best local entry, if any, then reads both lists from the answer.
	/// </summary>
	public IEnumerator PutAndFetchOnline ()
	{
		WWWForm form = new WWWForm ();
		form.AddField ("level", levelIndex);
		form.AddField ("name", playerName);
		// Without a local entry for the player, only level and name are posted.
		int best = scoresLocal.IndexOf (playerName);
		if (best >= 0) {
			form.AddField ("score", scoresLocal [best].score);
			form.AddField ("gamesplayed", scoresLocal [best].gamesPlayed);
			form.AddField ("playedwhen", scoresLocal [best].playedWhen);
		}
		return Request (serverURL, form);
	}
	
	public IEnumerator FetchOnline ()
	{
		return Request (serverURL + "?level=" + levelIndex + "&name=" + WWW.EscapeURL (playerName), null);
	}
	
	IEnumerator Request (string url, WWWForm form)
	{
		// Because this is an iterator, nothing here runs until its first step, so the old request
		// is killed and the new one made only then.
		HardKillWWWRequest ();
		WWW www = request = new WWW (url, form);
		if (connectingIconPrefab != null) {
			connectingIcon = GameObject.Instantiate (connectingIconPrefab) as GameObject;
		}
		yield return www;
		// An aborted request changes no list and no flag.
		if (www != request) {
			yield break;
		}
		// Clears request, so isConnecting turns false, and removes the connecting icon before the
		// answer is read.
		HardKillWWWRequest ();
		lastConnectFailed = www.error != null;
		lastConnectResult = www.error;
		if (lastConnectFailed) {
			yield break;
		}
		// A parse failure or a missing baserank is recorded as a failed connect with the
		// exception's message; a list already read from the online group stays.
		try {
			XElement lists = XElement.Parse (www.text);
			XElement group = lists.Element ("online");
			if (group != null) {
				scoresOnline = ReadList (group, out scoresOnlinePlayerRank);
				scoresOnlineValid = true;
			}
			group = lists.Element ("top");
			if (group != null) {
				scoresOnlineTop = ReadList (group, out scoresOnlineTopPlayerRank);
				scoresOnlineTopValid = true;
			}
		} catch (Exception e) {
			lastConnectFailed = true;
			lastConnectResult = e.Message;
		}
	}
	
	/// <summary>
	/// Each player element's attributes are one row; the rank is absolute, 0 when the player is absent.
	/// </summary>
	ScoreList ReadList (XElement group, out int playerRank)
	{
		List<Dictionary<String, String>> rows = new List<Dictionary<String, String>> ();
		foreach (XElement player in group.Elements ("player")) {
			Dictionary<String, String> row = new Dictionary<String, String> ();
			foreach (XAttribute a in player.Attributes ()) {
				row [a.Name.LocalName] = a.Value;
			}
			rows.Add (row);
		}
		ScoreList slist = new ScoreList (rows.ToArray (), ScoreList.ScoreListLength);
		slist.baseRank = int.Parse (group.Attribute ("baserank").Value);
		int i = slist.IndexOf (playerName);
		// For example, baserank 11 with the player at index 3 gives rank 14.
		playerRank = i < 0 ? 0 : slist.baseRank + i;
		return slist;
	}
}
