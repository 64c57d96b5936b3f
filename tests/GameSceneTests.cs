/*
 * Drives a Scene through text commands and checks the status text it returns and where the HUD
 * lands on screen: the camera value for each screen size, the HUD snapping to a corner, the tile
 * window following the camera, and the turbo timeline.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class GameSceneTests
{
	[Fact]
	public void CameraFitsTheScreen ()
	{
		Assert.Contains ("camera 180 ", new Scene ("P", 1024, 768, Scene.FreeUrl ()).Command ("wait 2"));
		Assert.Contains ("camera 160 ", new Scene ("P", 1136, 640, Scene.FreeUrl ()).Command ("wait 2"));
	}

	[Fact]
	public void HudSnapsToTheTopRightEdge ()
	{
		Scene s = new Scene ("P", 1024, 768, Scene.FreeUrl ());
		s.Command ("wait 2");
		Vector3 p = s.gameCam.WorldToScreenPoint (s.hud.transform.position);
		// At 1024x768 the HUD is expected 20 pixels in from the right edge (1024 - 20) and from
		// the top (768 - 20).
		Assert.Equal (1004.0, p.x, 2);
		Assert.Equal (748.0, p.y, 2);
	}

	[Fact]
	public void TilesFollowTheCamera ()
	{
		Scene s = new Scene ("P", 480, 320, Scene.FreeUrl ());
		s.Command ("fly 1000");
		// The expected window starts at 960 (2 × 480) and spans one 480-pixel screen width to
		// 1440.
		Assert.Contains (" tiles 960 1440 ", s.Command ("wait 1"));
		s.Command ("fly 0");
		Assert.Contains (" tiles 0 480 ", s.Command ("wait 1"));
	}

	[Fact]
	public void TurboRunsThenDropsOff ()
	{
		StringWriter log = new StringWriter ();
		Console.SetOut (log);
		Scene s = new Scene ("P", 480, 320, Scene.FreeUrl ());
		string running = s.Command ("turbo");
		string dropping = s.Command ("wait 5.2");
		string gone = s.Command ("wait 0.6");
		// Restores stdout with AutoFlush so output from later tests still appears.
		Console.SetOut (new StreamWriter (Console.OpenStandardOutput ()) { AutoFlush = true });
		Assert.EndsWith ("turbo smoke True sound True\n", running);
		Assert.EndsWith ("turbo drop-off\n", dropping);
		Assert.EndsWith ("turbo gone\n", gone);
		Assert.Contains ("Bird: turbo stopped", log.ToString ());
	}
}
