using UnityEngine;


public class GameController : MonoBehaviour
{
	public static GameController instance;
	public Camera gameCam;
	public ScorePanelHandler scorePanel;
	
	void Awake ()
	{
		instance = this;
	}
	
	// Sent by the score panel as its master.
	void OnScorePanelQuitPressed ()
	{
		scorePanel.panel.Dismiss ();
	}
}
