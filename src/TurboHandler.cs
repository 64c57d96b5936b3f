/*
 * Runs a temporary engine effect. StartEngine turns on smoke and sound and schedules AutoStop
 * after activeDuration seconds. StopEngine, reached from AutoStop or called earlier, notifies the
 * handler and plays the drop-off clip. It then destroys the animated object and this component
 * once the clip has finished.
 */
using UnityEngine;
using System.Collections;

public class TurboHandler : MonoBehaviour
{
	public AudioSource engineAudio;
	public ParticleEmitter engineSmoke;
	public Animation engineAnimation;
	public AnimationClip engineDropOff;
	public float turboSpeedPush = 1.0f;
	public float activeDuration = 5.0f;
	BirdCatchedHandler birdCatchedCtrl;
	
	public void StartEngine (BirdCatchedHandler bc)
	{
		birdCatchedCtrl = bc;
		engineSmoke.emit = true;
		engineAudio.Play ();
		// Started by name so StopEngine can cancel it, which prevents an early stop from being
		// followed by a second one.
		StartCoroutine ("AutoStop");
	}
	
	public void StopEngine ()
	{
		StopCoroutine ("AutoStop");
		// The handler is set in StartEngine, so StartEngine must run first.
		birdCatchedCtrl.OnTurboStopped ();
		// Drop off
		engineAnimation.clip = engineDropOff;
		engineAnimation.Play ();
		// Both destructions wait for the clip length, so the drop-off animation plays out in full.
		GameObject.Destroy (engineAnimation.gameObject, engineDropOff.length);
		Destroy (this, engineDropOff.length);
	}
	
	IEnumerator AutoStop ()
	{
		yield return new WaitForSeconds (activeDuration);
		StopEngine ();
	}
}
