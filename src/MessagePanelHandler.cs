using UnityEngine;


public class MessagePanelHandler : MonoBehaviour
{
	public UnityEngine.MonoBehaviour masterCtrl;
	public SpriteText headerText;
	public SpriteText bodyText;
	public modeTag mode = modeTag.Prompt;
	public bool destroyOnDismiss = false;
	private UIPanel _panel;
	
	public enum modeTag
	{
		Prompt,
		Message
	}
	
	/// <summary>
	/// Every child button is routed to this handler, like the score panel does.
	/// </summary>
	void Awake ()
	{
		_panel = gameObject.GetComponent<UIPanel> ();
		foreach (UIButton b in gameObject.GetComponentsInChildren<UIButton>()) {
			b.scriptWithMethodToInvoke = this;
		}
	}
	
	public UIPanel panel {
		get {
			return _panel;
		}
	}
	public string panelHeader {
		get {
			return headerText.Text;
		}
		set {
			headerText.Text = value;
		}
	}
	public string panelBody {
		get {
			return bodyText.Text;
		}
		set {
			bodyText.Text = value;
		}
	}
	
	public void OnOkPressed ()
	{
		Answer ("OnMessagePanelOkPressed");
	}
	
	public void OnCancelPressed ()
	{
		Answer ("OnMessagePanelCancelPressed");
	}
	
	/// <summary>
	/// A prompt's answer goes to the master, which dismisses it; a message is dismissed here.
	/// </summary>
	void Answer (string masterMethod)
	{
		if (mode == modeTag.Message) {
			_panel.Dismiss ();
			if (destroyOnDismiss) {
				Destroy (gameObject);
			}
		} else {
			masterCtrl.gameObject.SendMessage (masterMethod);
		}
	}
}
