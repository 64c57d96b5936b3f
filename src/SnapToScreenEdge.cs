/*
 * Moves its object to fixed pixel offsets from chosen screen edges, seen through a chosen camera
 * or else the main camera. It does this once in Awake or after snapDelay seconds, and can then
 * remove itself. The position goes to screen space, the chosen axes are replaced, and it is
 * converted back.
 */
using UnityEngine;
using System.Collections;


// Snaps gameobject to a given edge of the screen
public class SnapToScreenEdge : MonoBehaviour
{
	public snapHTag snapHorizontal = snapHTag.None;
	public snapVTag snapVertical = snapVTag.None;
	/// <summary>
	/// Pixels measured inward from the chosen edge; Right with x = 20 on a 480-wide screen puts the
	/// object at x = 460.
	/// </summary>
	public Vector2 relativeOffset = Vector2.zero;
	public bool autoRemove = false;
	public Camera cameraToUse = null;
	public float snapDelay = 0.0f;
	
	Vector3 tmpVec3;
	public enum snapHTag
	{
		None,
		Left,
		Right
	}
	
	public enum snapVTag
	{
		None,
		Top,
		Bottom
	}
	
	public void Awake ()
	{
		if (cameraToUse == null) {
			cameraToUse = Camera.main;
		}
		if (snapDelay != 0.0f) {
			StartCoroutine (DelayedResnap (snapDelay));
		} else {
			Resnap ();
		}
	}
	
	public IEnumerator DelayedResnap (float delay)
	{
		yield return new WaitForSeconds (delay);
		Resnap ();
	}
	
	public void Resnap ()
	{
		// The screen-space z keeps the camera distance, so converting back preserves depth.
		tmpVec3 = cameraToUse.WorldToScreenPoint (transform.position);
		switch (snapHorizontal) {
		case snapHTag.Left:
			tmpVec3.x = relativeOffset.x;
			break;
		case snapHTag.Right:
			tmpVec3.x = Screen.width - relativeOffset.x;
			break;
		default:
			break;
		}
		switch (snapVertical) {
		case snapVTag.Top:
			// Screen y counts up from the bottom, so Top subtracts from the height.
			tmpVec3.y = Screen.height - relativeOffset.y;
			break;
		case snapVTag.Bottom:
			tmpVec3.y = relativeOffset.y;
			break;
		default:
			break;
		}
		transform.position = cameraToUse.ScreenToWorldPoint (tmpVec3);
		if (autoRemove) {
			// Only this component is removed; the object stays.
			DestroyImmediate (this);
		}
	}
}
