// Stand-in for the EZ GUI toolkit: not the toolkit, only the members the game's scripts call,
// plus UIButton.Tap, with which the host taps a button.
using System;
using System.Collections.Generic;
using UnityEngine;

public class SpriteText : MonoBehaviour
{
	public string Text = "";
	public Color Color = Color.white;
}

public class UIButton : MonoBehaviour
{
	public Color Color = Color.white;
	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke;

	public virtual void Tap ()
	{
		if (scriptWithMethodToInvoke != null && !string.IsNullOrEmpty (methodToInvoke)) {
			Call (scriptWithMethodToInvoke, methodToInvoke);
		}
	}
}

public class UIBtnWWW : UIButton
{
	public string URL;

	public override void Tap ()
	{
		Application.OpenURL (URL);
		base.Tap ();
	}
}

public class UIListItemContainer : MonoBehaviour
{
	public bool controlIsEnabled = true;
	public object data;
}

public class UIPanel : MonoBehaviour
{
	public void BringIn () { gameObject.SetActiveRecursively (true); }
	public void Dismiss () { gameObject.SetActiveRecursively (false); }
}

public class UIManager : MonoBehaviour
{
}

public class UIScrollList : MonoBehaviour
{
	public bool controlIsEnabled = true;
	public float ScrollPosition;
	public UIListItemContainer SelectedItem;
	List<UIListItemContainer> items = new List<UIListItemContainer> ();

	public int Count { get { return items.Count; } }

	// The new item is a child of the list at that position, or last when past the end.
	public UIListItemContainer CreateItem (GameObject prefab, int position)
	{
		GameObject go = (GameObject)Instantiate (prefab);
		go.transform.parent = transform;
		UIListItemContainer item = go.GetComponent<UIListItemContainer> ();
		items.Insert (Math.Min (position, items.Count), item);
		return item;
	}

	public void ClearList (bool destroy)
	{
		foreach (UIListItemContainer item in items) {
			if (destroy) {
				Destroy (item.gameObject);
			}
		}
		items.Clear ();
		SelectedItem = null;
	}

	public void SetSelectedItem (int index)
	{
		SelectedItem = index >= 0 && index < items.Count ? items [index] : null;
	}
}
