/*
 * Drives a score panel that shows local, online or world-top scores in a scroll list, chosen
 * through the mode property. Setting mode fills the list from lists cached on the GameScore. When
 * online data is not yet valid, it locks the list and starts StartOnlineFetcherCoroutine, which
 * runs OnlineFetcher under a KillOnlineFetcher timeout. OnlineFetcher then sets mode again, and
 * this second pass finds valid data and fills the list. Online modes first require the user to
 * accept a prompt, and the answer is kept on PersistenceHandler. Awake points every child UIButton
 * at this script, so button events arrive here.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ScorePanelHandler : MonoBehaviour
{
	/// <summary>
	/// The escaped player name is appended to this base when a GameScore is assigned.
	/// </summary>
	const string BrowseOnlineScoreURL = "http://www.scores-site.example/scores?player=";
	const string LocalScoreHeader = "LOCAL SCORES";
	const string OnlineScoreHeader = "ONLINE HIGHSCORES";
	const string OnlineTopScoreHeader = "WORLD TOP SCORES";
	const string OnlineConnectPromptHeader = "ONLINE NOTIFICATION";
	const string OnlineConnectPromptBody = "This will transmit your current\nScore and Game Statistics only.\nThis Message will reappear after\nyou restarted the Application\n";
	const string NetworkConnectHeader = "CONNECTING...";
	const string NetworkErrorMessageHeader = "CONNECTION FAILED...";
	const string NetworkServerErrorMessage = "System reports the following reason:\n";
	const string NetworkNotAvailableMessage = "Internetconnection is\ncurrently unavailable.\nPlease check your\nDevice's internet settings.";
	public UnityEngine.MonoBehaviour masterCtrl;
	public SpriteText headerText;
	public UIBtnWWW browseOnlineButton;
	public UIListItemContainer scrollListItemPrefab;
	public GameObject messagePanelPrefab;
	public GameObject connectingIconPrefab;
	private static Color enabledLabelColorTint = Color.white;
	private static Color disabledLabelColorTint = new Color (0.5f, 0.5f, 0.5f, 0.6f);
	private UIPanel _panel;
	private UIManager ezGuiCtrl;
	private UIScrollList scoreScrollList;
	private MessagePanelHandler messagePanelCtrl;
	private modeTag _mode;
	private GameScore _gameScore;
	public bool showScoreModeButtons = true;
	/// <summary>
	/// Records the baseRank of the list most recently shown.
	/// </summary>
	private int scrollListBaseRank = 1;
	private bool autoPushScore = true;
	public bool useCachedOnlineScores = false;
	/// <summary>
	/// Set when the device has no reachability or when a fetch reports failure.
	/// </summary>
	private bool networkAccessFailed = false;
	/// <summary>
	/// Seconds a fetch may run before KillOnlineFetcher aborts it.
	/// </summary>
	private float onlineTimeOut = 25.0f;
	
	// user defined modestates;
	public enum modeTag
	{
		Local,
		Online,
		OnlineTop
	}
	
	
	void Awake ()
	{
		_panel = gameObject.GetComponent<UIPanel> ();
		ezGuiCtrl = FindObjectOfType (typeof(UIManager)) as UIManager;
		if (ezGuiCtrl == null) {
			throw new Exception ("LaunchController: ezGui-UIManager not found !!!");
		}
		scoreScrollList = gameObject.GetComponentInChildren<UIScrollList> ();
		foreach (UIButton b in gameObject.GetComponentsInChildren<UIButton>()) {
			b.scriptWithMethodToInvoke = this;
		}
		// Checked after lookup so a missing part fails here, not later during a fill.
		if (scoreScrollList == null || scrollListItemPrefab == null || _panel == null || headerText == null || messagePanelPrefab == null) {
			throw new Exception ("PanelHandler: " + name + " setup contains errors");
		}
		if (browseOnlineButton != null) {
			browseOnlineButton.URL = BrowseOnlineScoreURL;
		}
		
		if (masterCtrl == null) {
			Debug.Log ("PanelHandler: " + name + "master controller not set, attaching to self");
			masterCtrl = this;
		}
		// The mode setter ignores this while no GameScore is assigned.
		mode = modeTag.Local;
	}
	
	public UIPanel panel {
		get {
			return _panel;
		}
	}
	public String panelHeader {
		get {
			return headerText.Text;
		}
		set {
			headerText.Text = value;
		}
	}
	public GameScore gameScore {
		get {
			return _gameScore;
		}
		set {
			// Assigning a score source switches back to Local, which refills the list; assigning
			// null clears the list.
			if (value != null) {
				_gameScore = value;
				_gameScore.connectingIconPrefab = this.connectingIconPrefab;
				if (browseOnlineButton != null) {
					browseOnlineButton.URL = BrowseOnlineScoreURL + WWW.EscapeURL (_gameScore.playerName);
				}
				mode = modeTag.Local;
			} else {
				ClearScrollList ();
				_gameScore = null;
			}
		}
	}
	
	
	void Start ()
	{
		// The getter and setter dereference _gameScore, so a GameScore must be assigned before
		// Start; if its level is already 1, nothing is refilled.
		displayedLevelIndex = 1;
	}
	
	int displayedLevelIndex {
		get {
			return _gameScore.levelIndex;
		}
		set {
			if (value != _gameScore.levelIndex) {
				_gameScore.levelIndex = value;
				mode = modeTag.Local;
			}
		}
	}
	
	public bool onlineScoresEnabled {
		get {
			// Without a PersistenceHandler instance, online is treated as off and writes are
			// ignored.
			if (PersistenceHandler.instance) {
				return PersistenceHandler.instance.allowOnline;
			} else {
				return false;
			}
		}
		set {
			if (PersistenceHandler.instance) {
				PersistenceHandler.instance.allowOnline = value;
			}
		}
	}
	
	/// <summary>
	/// Disables every row and the list itself while a fetch is in progress; Unlock reverses it.
	/// </summary>
	public void Lock ()
	{
		foreach (UIListItemContainer container in scoreScrollList.GetComponentsInChildren<UIListItemContainer>()) {
			container.controlIsEnabled = false;
		}
		scoreScrollList.controlIsEnabled = false;		
	}
	
	public void Unlock ()
	{
		foreach (UIListItemContainer container in scoreScrollList.GetComponentsInChildren<UIListItemContainer>()) {
			container.controlIsEnabled = true;
		}
		scoreScrollList.controlIsEnabled = true;		
	}
	
	public void HighLightRank (int rank)
	{
		// The rank is a zero-based offset from the list's first rank. A player at index 4 of a
		// list with baseRank 1 arrives here as 4, giving scrollindex 4. A player not found arrives
		// as -1, so rpos is 0 and the rank < 0 branch scrolls to the top without highlighting.
		int rpos = rank + 1;
		if (rpos > 0 && scoreScrollList.Count > 0) {
			// Ranks beyond the end clamp to the last row.
			int scrollindex = Mathf.Min (scoreScrollList.Count - 1, rpos - 1);
			// Divides by Count minus 6, as if about six rows are visible; for example row 10 of 26
			// gives 0.5. With six or fewer rows the value clamps to 0 or 1; the first row is always 0.
			scoreScrollList.ScrollPosition = scrollindex > 0 ? Mathf.Clamp (scrollindex / (scoreScrollList.Count - 6f), 0f, 1f) : 0f;
			scoreScrollList.SetSelectedItem (scrollindex);
			if (scoreScrollList.SelectedItem != null) {
				scoreScrollList.SelectedItem.gameObject.GetComponent<ScoreListEntryHandler> ().highlight = true;
			}
		} else if (rank < 0) {
			scoreScrollList.ScrollPosition = 0f;
			scoreScrollList.SetSelectedItem (0);
		}
	}
	
	public void ClearScrollList ()
	{
		scoreScrollList.ClearList (true);
	}
	
	public void FillScrollList (ScoreList slist, int rank)
	{
		scoreScrollList.ClearList (true);
		if (slist != null) {
			UIListItemContainer li;
			ScoreListEntryHandler sli;
			// Rows are numbered from the list's baseRank; with baseRank 41 they read 41, 42 and so
			// on.
			int slistrank = scrollListBaseRank = slist.baseRank;
			foreach (ScoreEntry se in slist) {
				li = scoreScrollList.CreateItem (scrollListItemPrefab.gameObject, slistrank) as UIListItemContainer;
				li.data = se;
				sli = li.gameObject.GetComponent<ScoreListEntryHandler> ();
				sli.rank = slistrank;
				sli.playerName = se.playerName;
				sli.score = se.score;
				slistrank++;
			}
			scoreScrollList.gameObject.SetActiveRecursively (true);
			// Converts the absolute rank to the offset HighLightRank expects.
			HighLightRank (rank - slist.baseRank);
		}
	}
	
	public modeTag mode {
		get {
			return _mode;
		}
		set {
			if (_gameScore != null) {
				string pheader = panelHeader;
				string totalHeader = " - TOTAL";
				
				// Any running fetch or timeout is stopped before the list changes.
				CancelOnlineRoutines ();
				switch (value) {
				case modeTag.Local:
					panelHeader = LocalScoreHeader + totalHeader;
					// LastIndexOf + 1 turns the index into a one-based rank, or 0 when the player
					// is absent.
					FillScrollList (_gameScore.scoresLocal, _gameScore.scoresLocal.LastIndexOf (_gameScore.playerName) + 1);
					break;
				case modeTag.Online:
					if (onlineScoresEnabled) {
						panelHeader = OnlineScoreHeader + totalHeader;
						// The connecting header stays visible until cached data is shown below or
						// the fetch finishes.
						panelHeader = NetworkConnectHeader;
						// Cached data is shown once. Unless useCachedOnlineScores is set, it is
						// then marked invalid, so the next visit to this mode fetches again.
						if (_gameScore.scoresOnlineValid) {
							_mode = value;
							FillScrollList (_gameScore.scoresOnline, _gameScore.scoresOnlinePlayerRank);
							panelHeader = OnlineScoreHeader + totalHeader;
							if (!useCachedOnlineScores) {
								_gameScore.scoresOnlineValid = false;
							}
						} else {
							// The list stays locked until the fetch or the timeout calls Unlock.
							// OnlineFetcher later sets mode again, and that pass takes the
							// valid-data branch.
							Lock ();
							KillOnlineFetcher (0);
							StartCoroutine ("StartOnlineFetcherCoroutine", false);
							// A failure recorded by an earlier attempt restores the header that
							// was showing before.
							if (_gameScore.lastConnectFailed || networkAccessFailed) {
								Debug.Log ("OnlineScores Failed");
								panelHeader = pheader;
							}
						}
					} else {
						// The list keeps its old content, yet _mode still takes the requested
						// value below.
						ShowOnlineAcceptMessage ();
					}
					break;
				case modeTag.OnlineTop:
					if (onlineScoresEnabled) {
						panelHeader = OnlineTopScoreHeader + totalHeader;
						panelHeader = NetworkConnectHeader;
						if (_gameScore.scoresOnlineTopValid) {
							_mode = value;
							FillScrollList (_gameScore.scoresOnlineTop, _gameScore.scoresOnlineTopPlayerRank);
							panelHeader = OnlineTopScoreHeader + totalHeader;
							if (!useCachedOnlineScores) {
								_gameScore.scoresOnlineTopValid = false;
							}
						} else {
							Lock ();
							KillOnlineFetcher (0);
							StartCoroutine ("StartOnlineFetcherCoroutine", true);
							if (_gameScore.lastConnectFailed || networkAccessFailed) {
								panelHeader = pheader;
							}
						}
					} else {
						ShowOnlineAcceptMessage ();
					}
					break;
				default:
					break;
				}
				_mode = value;
			}
		}
	}
	
	public void ShowOnlineAcceptMessage ()
	{
		// The prompt panel is created once and reused, whereas ShowMessage creates a new panel on
		// each call and destroys it on dismiss.
		if (messagePanelCtrl == null) {
			messagePanelCtrl = (Instantiate (messagePanelPrefab) as GameObject).GetComponent<MessagePanelHandler> ();
		}
		messagePanelCtrl.transform.position = transform.position;
		// The panel is offset 50 units along negative z from this panel before being parented, so
		// it keeps that world position.
		messagePanelCtrl.transform.Translate (0, 0, -50);
		messagePanelCtrl.transform.parent = transform;
		messagePanelCtrl.masterCtrl = this;
		messagePanelCtrl.panelHeader = OnlineConnectPromptHeader;
		messagePanelCtrl.panelBody = OnlineConnectPromptBody;
		messagePanelCtrl.panel.BringIn ();
	}
	
	public void ShowMessage (string header, string body)
	{
		MessagePanelHandler p = (Instantiate (messagePanelPrefab) as GameObject).GetComponent<MessagePanelHandler> ();
		p.transform.position = transform.position;
		p.transform.Translate (0, 0, -50);
		p.transform.parent = transform;
		p.mode = MessagePanelHandler.modeTag.Message;
		p.panelHeader = header;
		p.panelBody = body;
		p.destroyOnDismiss = true;
		p.panel.BringIn ();
	}

	void CancelOnlineRoutines ()
	{
		if (_gameScore != null) {
			// Stopping by name only affects coroutines that were started by name.
			StopCoroutine ("OnlineFetcher");
			StopCoroutine ("KillOnlineFetcher");
			if (_gameScore.isConnecting) {
				_gameScore.HardKillWWWRequest ();
			}
		}
	}
	
	IEnumerator StartOnlineFetcherCoroutine (bool fetchTopScores)
	{
		if (PersistenceHandler.instance.allowOnline) {
			if (Application.internetReachability != NetworkReachability.NotReachable) {
				// The timeout runs in parallel with the fetch and is stopped once the fetch
				// returns.
				StartCoroutine ("KillOnlineFetcher", onlineTimeOut);
				yield return StartCoroutine ("OnlineFetcher", fetchTopScores);
				if (_gameScore.lastConnectFailed) {
					ShowMessage (NetworkErrorMessageHeader, NetworkServerErrorMessage + _gameScore.lastConnectResult);
				}
				StopCoroutine ("KillOnlineFetcher");
			} else {
				networkAccessFailed = true;
				ShowMessage (NetworkErrorMessageHeader, NetworkNotAvailableMessage);
				Debug.Log ("Connection Error: Network not available - " + Application.internetReachability);
			}
			// Reached after both the success path and the no-network path, so the list never stays
			// locked from here.
			Unlock ();
		}
	}
	
	IEnumerator OnlineFetcher (bool showTop)
	{
		if (autoPushScore) {
			yield return StartCoroutine (_gameScore.PutAndFetchOnline ());
		} else{
		 	// Fetches unless caching is enabled and both online lists are already valid.
		 	if(!useCachedOnlineScores || !(_gameScore.scoresOnlineValid && _gameScore.scoresOnlineTopValid)) {
				yield return StartCoroutine(_gameScore.FetchOnline ());
			}
		}
		// The assignment records the fetch result in networkAccessFailed; on failure the panel
		// falls back to Local. If personal scores are invalid but top scores are valid, the panel
		// shows OnlineTop even when showTop is false.
		if (networkAccessFailed = _gameScore.lastConnectFailed) {
			mode = modeTag.Local;
			Unlock ();
		} else if (!showTop && _gameScore.scoresOnlineValid) {
			mode = modeTag.Online;
			Unlock ();
		} else if (_gameScore.scoresOnlineTopValid) {
			mode = modeTag.OnlineTop;
			Unlock ();
		}
	}
	
	IEnumerator KillOnlineFetcher (float killdelay)
	{
		// A request still running after the delay is aborted, both online lists are invalidated,
		// and an error header is shown.
		yield return new WaitForSeconds (killdelay);
		if (_gameScore.isConnecting) {
			Debug.Log ("Fetch timed out...");
			Debug.Log ("ScorePanel: online request killed after " + killdelay + " secs timeout");
			StopCoroutine ("OnlineFetcher");
			_gameScore.HardKillWWWRequest ();
			_gameScore.scoresOnlineValid = _gameScore.scoresOnlineTopValid = false;
			panelHeader = NetworkErrorMessageHeader;
			Unlock ();
		}
	}
	
	/* 
	*		START EVENT HANDLING METHODS
	*/
	public void OnQuitPressed ()
	{
		if (messagePanelCtrl != null) {
			messagePanelCtrl.panel.Dismiss ();
		}
		CancelOnlineRoutines ();
		// The master decides what quitting means; if no master was set, Awake made this script the
		// master.
		masterCtrl.gameObject.SendMessage ("OnScorePanelQuitPressed");
	}
	
	public void OnBrowseOnlinePressed ()
	{
	}
	
	public void _OnScorePanelQuitPressed ()
	{
		// just for separation of concern, cancel Panel is handled by master				
	}
	
	public void OnMessagePanelOkPressed ()
	{
		Debug.Log ("ScorePanel: accepted online request prompt");
		// Accepting stores the permission and then retries Online, which now starts a fetch.
		onlineScoresEnabled = true;
		messagePanelCtrl.panel.Dismiss ();
		mode = modeTag.Online;
	}
	
	public void OnMessagePanelCancelPressed ()
	{
		Debug.Log ("ScorePanel: denied online request prompt");
		onlineScoresEnabled = false;
		messagePanelCtrl.panel.Dismiss ();
	}
	
	
	public void OnForwardPressed ()
	{
		// Cycles Local, Online, OnlineTop, then back to Local. It steps from the stored _mode,
		// which may be an online mode whose prompt was declined.
		if (_mode < modeTag.OnlineTop) {
			mode++;
		} else {
			mode = modeTag.Local;
		}
	}
	
	public void OnBackwardPressed ()
	{
		mode = ScorePanelHandler.modeTag.Local;
	}
	
	public void OnEscapePressed ()
	{
		OnQuitPressed ();
	}
}
