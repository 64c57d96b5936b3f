/*
 * Only logs a line when OnTurboStopped is called on the bird.
 */
using UnityEngine;


public class BirdCatchedHandler : MonoBehaviour
{
	public void OnTurboStopped ()
	{
		Debug.Log ("Bird: turbo stopped");
	}
}
