/*
 * Makes the attached camera orthographic and sizes it, at once or after delay seconds, so that a
 * view laid out for a 1.5 aspect at size 160 keeps its full width.
 */
using UnityEngine;
using System.Collections;


public class ScreenAspectHandler : MonoBehaviour
{
	public float delay = 1.0f;
	public const float BaseScreenAspect = 1.5f;
	private const float baseOrthoGraphicSize = 160.0f; // for base aspect 1.5, iPod
	
	void Start ()
	{
		camera.orthographic = true;
		if (delay > 0.0f) {
			StartCoroutine (DelayedCameraAdjust (delay));
		} else {
			AdjustOrthoSize ();
		}
	}
	
	IEnumerator DelayedCameraAdjust (float delay)
	{
		yield return new WaitForSeconds (delay);
		AdjustOrthoSize ();
	}
	
	void AdjustOrthoSize ()
	{
		if (camera.aspect > BaseScreenAspect) {
			camera.orthographicSize = baseOrthoGraphicSize;
		} else {
			// On narrower screens the size grows so the half-width stays 160 × 1.5 = 240; at an
			// aspect of 1.333 this gives 180. Wider screens keep 160 and show extra width.
			camera.orthographicSize = (baseOrthoGraphicSize * BaseScreenAspect) / camera.aspect;	
		}
	}
	
}
