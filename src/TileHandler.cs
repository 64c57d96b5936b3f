/*
 * Keeps a background tile near the game camera horizontally, checking every tileCheckIntervall
 * seconds. In single-tile mode it simply follows the camera's x position. Otherwise, once the
 * camera is more than one tile width away, the tile jumps two widths, minus the overlap, toward
 * it.
 */
using UnityEngine;
using System.Collections;


public class TileHandler : MonoBehaviour
{
	public Mesh tileMesh;
	public bool singleTile = false;
	public float overlap = 0.0f;
	public float tileCheckIntervall = 0.1f;
	public bool staticBatching = false;
	private float tileWidth = 0.0f;
	private GameController gameCtrl;
	private Transform gameCamTransform;
	private Vector3 homePos;
	private Vector3 tmpVec3;
	private float dir = 0;
	private bool _tileCheckActive = false;
	
	void Start ()
	{
		gameCtrl = GameController.instance;
		gameCamTransform = gameCtrl.gameCam.transform;
		float myScaleX = transform.localScale.x;
		// Without an assigned mesh, it uses the first child MeshFilter and that child's x scale.
		if (tileMesh == null) {
			MeshFilter mf = GetComponentInChildren<MeshFilter> ();
			myScaleX = mf.gameObject.transform.localScale.x;
			tileMesh = mf.mesh;
		}
		// This is the world width; a 10-unit mesh at scale 3 gives 30.
		tileWidth = tileMesh.bounds.size.x * myScaleX;
		homePos = transform.position;
		if (staticBatching) {
			StaticBatchingUtility.Combine (gameObject);
		}
		tileCheckActive = true;
	}
	
	public bool tileCheckActive {
		get {
			return _tileCheckActive;
		}
		set {
			// A coroutine starts only on a false-to-true change; setting false ends the loop at
			// its next check.
			if (value && !_tileCheckActive) {
				_tileCheckActive = true;
				StartCoroutine (TilePositionChecker ());
			}
			_tileCheckActive = value;
		}
	}
	
	public void Reset ()
	{
		transform.position = homePos;
	}

	IEnumerator TilePositionChecker ()
	{
		while (_tileCheckActive) {
			if (singleTile) {
				tmpVec3 = transform.position;
				tmpVec3.x = gameCamTransform.position.x;
				transform.position = tmpVec3;
			} else {
				// With width 100 and overlap 2, a camera 150 units ahead moves the tile +198.
				if (gameCamTransform.position.x - transform.position.x > tileWidth) {
					transform.Translate (tileWidth * 2 - overlap, 0, 0);
				} else if (transform.position.x - gameCamTransform.position.x > tileWidth) {
					transform.Translate (-tileWidth * 2 + overlap, 0, 0);
				}
			}
			// At most one jump happens per interval.
			yield return new WaitForSeconds (tileCheckIntervall);
		}
	}
}
