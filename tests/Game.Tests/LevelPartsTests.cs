/*
 * Checks the level parts of a round against the engine: the bot's ghost balls, portals and black
 * holes, switches that drive obstacles, death triggers, the room's extent and the level screenshot
 * export. Most tests start a first bot round with StartFirstBotRound, which also builds a
 * LevelRoom. They then add parts under the room's root with Child, Part or Obstacle before waiting
 * 5.5 s for the round to start. The ball is thrown with Throw, and collisions and triggers are
 * delivered by SendMessage, as the physics engine would deliver them. Handlers added to static
 * events are removed again so that they do not carry over into later tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

public class LevelPartsTests
{
	// A new player skips the tutorial and taps on to the first match, against a bot, up to the loaded level scene, where the
	// level's parts are built; the round starts 5.5 s later. Returns the bot match.
	static MultiplayerMatch StartFirstBotRound(GameRun run, out LevelRoom room)
	{
		// The two skip taps, each followed by a wait, take the new player past the tutorial steps
		// before the first-match button is tapped.
		run.Wait(3f);
		run.Tap("TutorialController.ActionSkipTutorialStep");
		run.Wait(1f);
		run.Tap("TutorialController.ActionSkipTutorialStep");
		run.Wait(3f);
		MultiplayerMatch match = null;
		// The handler is kept in a local so the same delegate can be removed after the wait; the
		// lambda writes the reported match into the captured local.
		ServerCommunicationController.OnOpenMatchFoundHandler found = m => match = m;
		ServerCommunicationController.OnOpenMatchFound += found;
		run.Tap("TutorialController.ActionPlayFirstMatch");
		// If no match is reported within these 3.6 s, the handler is removed anyway and null is
		// returned.
		run.Wait(3.6f);
		ServerCommunicationController.OnOpenMatchFound -= found;
		// The room is built only after the wait, so its objects sit beside the level scene that
		// has just loaded rather than being replaced by it.
		room = new LevelRoom();
		return match;
	}

	// A drag and release in the play area, as a finger makes it; returns the thrown ball.
	internal static Ball Throw(GameRun run)
	{
		// The button is pressed at (500, 300), moved up 200 pixels to (500, 500) and released,
		// with 0.1 s between steps so the game sees each input state on separate frames.
		Input.SetMousePosition(new Vector3(500, 300, 0));
		Input.SetMouseButton(0, true);
		run.Wait(0.1f);
		Input.SetMousePosition(new Vector3(500, 500, 0));
		run.Wait(0.1f);
		Input.SetMouseButton(0, false);
		run.Wait(0.1f);
		// FindObjectOfType returns null if no ball was spawned, and an arbitrary one if several
		// exist.
		return Object.FindObjectOfType<Ball>();
	}

	/// <summary>
	/// Passing false to SetParent keeps the child's local position, rotation and scale at identity,
	/// so a new child sits exactly on its parent.
	/// </summary>
	static Transform Child(Transform parent, string name, params Type[] components)
	{
		Transform child = new GameObject(name, components).transform;
		child.SetParent(parent, false);
		return child;
	}

	// A part of the level: its fields are set before it wakes, as a scene file sets them.
	static T Part<T>(Transform parent, params object[] fields) where T : Component
	{
		// The object is made inactive before the component is added, so Awake and OnEnable do not
		// run until the fields below are set.
		GameObject go = new GameObject(typeof(T).Name);
		go.SetActive(false);
		go.transform.SetParent(parent, false);
		T part = go.AddComponent<T>();
		// The arguments come in name and value pairs, so the index steps by two; a name that
		// matches no field makes GetField return null and the call throw.
		for (int i = 0; i < fields.Length; i += 2)
			typeof(T).GetField((string)fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(part, fields[i + 1]);
		// Activating the object now wakes the component with the field values already in place.
		go.SetActive(true);
		return part;
	}

	[Fact]
	public void TheBotsGhostBallsCopyThePlayersThrowAtTheBotsRecordedTimesWithItsAvatarAndFadeOut()
	{
		using (GameRun run = new GameRun())
		{
			LevelRoom room;
			MultiplayerMatch match = StartFirstBotRound(run, out room);
			room.WinBox.transform.parent.position = new Vector3(0f, 8f, 0f);
			run.Wait(5.5f);
			List<float> spawned = new List<float>();
			// Each spawn records the current time, so the count and the delay of every ghost ball
			// can be checked.
			ShadowBallController.OnSpawnShadowBallHandler onSpawn = t => spawned.Add(Time.time);
			ShadowBallController.OnSpawnShadowBall += onSpawn;
			try
			{
				Throw(run);
				// Throw waits 0.1 s after the release, so subtracting that gives the moment the
				// ball left the finger.
				float thrown = Time.time - 0.1f;
				TryPackage own = GameController.Instance.CurrentTries[0];
				// This is the time the bot recorded for its first try; the test waits that long
				// after the throw.
				float recorded = match.MatchData.PlayerCreatedTries[0].Time;
				run.Wait(recorded);
				Assert.Single(spawned);
				// The ghost must appear no more than 1 s before the recorded time and at most 0.05
				// s after it; for example, with a recorded 2.0 s, the spawn must fall between 1.0
				// and 2.05 s after the release.
				Assert.InRange(spawned[0] - thrown, recorded - 1f, recorded + 0.05f);
				// The ghost is taken as the first child of the object tagged ShadowBallParent.
				GameObject ghost = GameObject.FindGameObjectWithTag("ShadowBallParent").transform.GetChild(0).gameObject;
				Assert.Equal(LayerMask.NameToLayer("ShadowBall"), ghost.layer);
				// This waits until 0.9 s after the spawn, when the ghost must still be held
				// kinematic; at 1.1 s it must be free to move.
				run.Wait(spawned[0] + 0.9f - Time.time);
				Assert.True(ghost.GetComponent<Rigidbody>().isKinematic);
				run.Wait(0.2f);
				Assert.False(ghost.GetComponent<Rigidbody>().isKinematic);
				// The ghost's speed must match the player's own first force times the fixed step,
				// within 360 units of force per step; with a fixed step of 0.02 s that tolerance
				// is 7.2.
				Assert.InRange(Vector3.Distance(ghost.GetComponent<Rigidbody>().velocity, own.Force * Time.fixedDeltaTime), 0f, 360f * Time.fixedDeltaTime);
				// The avatar sprite shown on the ghost is named after the creating player's avatar
				// URL.
				Assert.Equal(match.MatchData.PlayerCreated.PlayerAvatarUrl, ghost.GetComponentInChildren<UnityEngine.UI.Image>().sprite.name);
				// A ghost at rest beside the box fades at once and is gone two seconds later.
				GameObject resting = new GameObject("RestingGhost", typeof(MeshRenderer));
				resting.transform.position = room.WinBox.transform.position + new Vector3(1f, 0f, 0f);
				resting.AddComponent<FadeOutShadowBall>();
				// 2.1 s gives the two-second fade a tenth of a second of margin.
				run.Wait(2.1f);
				Assert.True(resting == null);
				// The moving ghost must also be gone within a further 3 s.
				run.Wait(3f);
				Assert.True(ghost == null);
			}
			finally
			{
				// Removing the handler in finally keeps a failed assertion from leaving it on the
				// static event for later tests.
				ShadowBallController.OnSpawnShadowBall -= onSpawn;
			}
		}
	}

	[Fact]
	public void APortalMovesTheBallToItsTargetOnceAndABlackHoleDestroysIt()
	{
		using (GameRun run = new GameRun())
		{
			LevelRoom room;
			StartFirstBotRound(run, out room);
			// A portal's trigger sits in its frame, under the portal.
			Transform exitPortal = Child(room.Root.transform, "PortalOut");
			// The exit portal is turned 90 degrees about z, so a ball leaving it can head in a new
			// direction while keeping its speed.
			exitPortal.position = new Vector3(4f, 6f, 0f);
			exitPortal.rotation = Quaternion.Euler(0f, 0f, 90f);
			PortalTrigger exit = Part<PortalTrigger>(Child(exitPortal, "Frame"));
			// Only the entry portal gets a targetPortal (the exit's frame); the exit and the black
			// hole have none, and the black hole destroys the ball instead of moving it.
			PortalTrigger entry = Part<PortalTrigger>(Child(Child(room.Root.transform, "PortalIn"), "Frame"), "targetPortal", exit.transform);
			PortalTrigger blackHole = Part<PortalTrigger>(Child(Child(room.Root.transform, "BlackHole"), "Frame"));
			run.Wait(5.5f);

			Ball ball = Throw(run);
			// The velocity is taken before the portal, so the check below can show that its
			// magnitude, to three decimals, survives the move.
			Vector3 speed = ball.GetComponent<Rigidbody>().velocity;
			entry.SendMessage("OnTriggerEnter", ball.GetComponent<Collider>());
			Assert.True(ball.IsInPortal);
			Assert.InRange(Vector3.Distance(ball.transform.position, exit.transform.position), 0f, 1f);
			Assert.Equal(speed.magnitude, ball.GetComponent<Rigidbody>().velocity.magnitude, 3);
			Vector3 arrived = ball.transform.position;
			// A ball arriving at the exit is still marked as in a portal, so the exit's own
			// trigger does not send it on again.
			exit.SendMessage("OnTriggerEnter", ball.GetComponent<Collider>());
			Assert.Equal(arrived, ball.transform.position);
			// Leaving the exit's trigger clears the in-portal mark, which lets the next portal
			// move the ball again.
			exit.SendMessage("OnTriggerExit", ball.GetComponent<Collider>());
			Assert.False(ball.IsInPortal);

			ball = Throw(run);
			blackHole.SendMessage("OnTriggerEnter", ball.GetComponent<Collider>());
			// After destruction, Unity's overloaded == operator makes the destroyed ball compare
			// equal to null.
			run.Wait(0.1f);
			Assert.True(ball == null);
		}
	}

	// An obstacle (a collider under its transform) with the editor markers that LevelObject hides; the fields name what it does.
	static LevelObject Obstacle(Transform parent, params object[] fields)
	{
		// The moving body is named Obstacle, with its collider on a child; Pivot, Start and End
		// are the marker objects, each given a renderer and a collider.
		Transform body = Child(parent, "Obstacle");
		Child(body, "Collider", typeof(BoxCollider));
		Transform end = Child(parent, "End", typeof(MeshRenderer), typeof(BoxCollider));
		// The end point is set at world height 3; with movementDirection ToEndPoint, this is the
		// point the door moves towards.
		end.position = new Vector3(0f, 3f, 0f);
		List<object> all = new List<object> { "levelObject", body, "rotationPoint", Child(parent, "Pivot", typeof(MeshRenderer), typeof(SphereCollider)),
			"movingStartPoint", Child(parent, "Start", typeof(MeshRenderer), typeof(BoxCollider)), "movingEndPoint", end, "movementDirection", LevelObject.MoveDirection.ToEndPoint };
		// The caller's pairs are added after the defaults; since Part sets fields in order, a
		// repeated name ends up with the later value.
		all.AddRange(fields);
		return Part<LevelObject>(parent, all.ToArray());
	}

	[Fact]
	public void ASwitchStartsItsLevelObjectsAndRevertsThemAfterItsTimeWhileOthersRunUntilTheRoundEnds()
	{
		using (GameRun run = new GameRun())
		{
			LevelRoom room;
			StartFirstBotRound(run, out room);
			// The door moves only when triggered, towards its target point, at 1 unit per second.
			LevelObject door = Obstacle(Child(room.Root.transform, "Door"), "animateByTrigger", true, "move", true, "movingSpeed", 1f, "triggerMoveAnimation", LevelObject.TriggerAnimation.ToTargetPoint);
			// The mill is not driven by a trigger and turns 90 degrees per second from the start
			// of the round.
			LevelObject mill = Obstacle(Child(room.Root.transform, "Mill"), "rotateAroundPivot", true, "rotationSpeed", 90f);
			// The gate turns only when triggered, clockwise at 80 degrees per second, and would
			// keep turning while the switch is on.
			LevelObject gate = Obstacle(Child(room.Root.transform, "Gate"), "animateByTrigger", true, "rotateAroundPivot", true, "rotationSpeed", 80f,
				"rotationDirection", LevelObject.RotationDirection.Right, "triggerRotationAnimation", LevelObject.TriggerAnimation.Endless);
			GameObject switchPrefab = new GameObject("SwitchPrefab", typeof(Switch));
			switchPrefab.GetComponent<Switch>().SwitchOn = Child(switchPrefab.transform, "On").gameObject;
			// The lever drives the door and the gate but not the mill, and switches off again
			// after 2 seconds.
			SwitchTrigger lever = Part<SwitchTrigger>(room.Root.transform, "newSwitchPrefab", switchPrefab, "targetObject", new[] { door, gate }, "triggerDeactivationTime", 2);
			Transform doorBody = door.transform.parent.Find("Obstacle"), millBody = mill.transform.parent.Find("Obstacle"), gateBody = gate.transform.parent.Find("Obstacle");
			run.Wait(5.5f);

			// The mill has already turned before any throw, with no trigger involved.
			Assert.NotEqual(0f, millBody.localEulerAngles.z);
			Ball ball = Throw(run);
			Assert.Equal(0f, doorBody.position.y);
			lever.SendMessage("OnTriggerEnter", ball.GetComponent<Collider>());
			GameObject on = lever.GetComponentInChildren<Switch>().SwitchOn;
			Assert.True(on.activeSelf);
			run.Wait(1f);
			// After 1 s at speed 1, the door is near a height of 1; the gate has turned 80 degrees
			// clockwise, so its z angle has wrapped from 0 to about 280.
			Assert.InRange(doorBody.position.y, 0.9f, 1.1f);
			Assert.InRange(gateBody.localEulerAngles.z, 278f, 282f);
			run.Wait(1.5f);
			// At 2.5 s the switch has been off for 0.5 s; the door rose for 2 s to a height of 2,
			// then went back down at the same speed for 0.5 s to reach 1.5.
			Assert.False(on.activeSelf);
			Assert.InRange(doorBody.position.y, 1.4f, 1.6f);
			// The gate turned clockwise for two seconds (160 degrees, short of the half turn where either way back is as short)
			// and turns back the same way at the same speed.
			Assert.InRange(gateBody.localEulerAngles.z, 238f, 242f);
			run.Wait(2f);
			// Two more seconds bring both back and stop them at their starting pose: the door
			// needs 1.5 s to drop 1.5, and the gate needs 2 s to turn back from 240 to 0.
			Assert.Equal(0f, doorBody.position.y, 3);
			Assert.Equal(0f, gateBody.localEulerAngles.z);

			// Hitting the win box ends the round; 4.1 s later the mill has stopped, so its angle
			// stays the same over the next half second.
			room.Hit(ball.gameObject);
			run.Wait(4.1f);
			float angle = millBody.localEulerAngles.z;
			run.Wait(0.5f);
			Assert.Equal(angle, millBody.localEulerAngles.z);
		}
	}

	[Fact]
	public void ABallRestingOnADeathTriggerForOverASecondOrLeavingTheRoomIsFadedAndDestroyed()
	{
		using (GameRun run = new GameRun())
		{
			LevelRoom room;
			StartFirstBotRound(run, out room);
			DeathTrigger spikes = Child(room.Root.transform, "Spikes", typeof(BoxCollider), typeof(DeathTrigger)).GetComponent<DeathTrigger>();
			RoomExtentTrigger extent = Child(room.Root.transform, "Extent", typeof(BoxCollider), typeof(RoomExtentTrigger)).GetComponent<RoomExtentTrigger>();
			run.Wait(5.5f);

			Ball ball = Throw(run);
			// One Collision, built from the ball's collider, serves the enter message and both
			// stay messages.
			Collision contact = new Collision(ball.GetComponent<Collider>());
			spikes.SendMessage("OnCollisionEnter", contact);
			// A stay message 0.9 s after contact began does not destroy the ball, and it still
			// stands at 1.0 s.
			run.Wait(0.9f);
			spikes.SendMessage("OnCollisionStay", contact);
			run.Wait(0.1f);
			Assert.False(ball.IsDestroyed);
			run.Wait(0.2f);
			// At 1.2 s, a stay message destroys the ball at once and adds FadeOutBall; the object
			// is gone 0.1 s later.
			spikes.SendMessage("OnCollisionStay", contact);
			Assert.True(ball.IsDestroyed);
			Assert.NotNull(ball.GetComponent<FadeOutBall>());
			run.Wait(0.1f);
			Assert.True(ball == null);

			ball = Throw(run);
			// Entering the room's extent trigger destroys the ball immediately, with no time on
			// the trigger needed.
			extent.SendMessage("OnTriggerEnter", ball.GetComponent<Collider>());
			Assert.True(ball.IsDestroyed);
			run.Wait(0.1f);
			Assert.True(ball == null);
		}
	}

	[Fact]
	public void TheScreenshotExportReloadsTheMainSceneWithoutDoublesThenWritesOneBlankPngPerLevelAndStops()
	{
		using (GameRun run = new GameRun())
		{
			run.Wait(3f);
			// The main scene's controller object is kept to check that the same instance survives
			// the trip to the level scene and back.
			GameObject controller = GameObject.FindGameObjectWithTag("Controller");
			SceneManager.LoadScene("Level_005_1");
			run.Wait(0.1f);
			// The first tap, made from a loaded level scene, brings back PlayRoom_scene with a
			// single controller, a single GameController and a single exporter, and without
			// MainUI.
			run.Tap("LevelScreenshotExporter.StartExportLevelScreenshots");
			run.Wait(0.1f);
			Assert.Equal("PlayRoom_scene", Application.loadedLevelName);
			Assert.Same(controller, GameObject.FindGameObjectWithTag("Controller"));
			Assert.Single(Object.FindObjectsOfType<GameController>());
			Assert.Single(Object.FindObjectsOfType<LevelScreenshotExporter>());
			Assert.Null(GameObject.Find("MainUI"));

			// The second tap starts the export; 20 s later it has stopped and restored one MainUI,
			// and has written exactly Level_001 to Level_003 as PNGs.
			run.Tap("LevelScreenshotExporter.StartExportLevelScreenshots");
			run.Wait(20f);
			Assert.False(Object.FindObjectOfType<LevelScreenshotExporter>().IsExportingScreenshots);
			Assert.Single(Object.FindObjectsOfType<MainUI>());
			Assert.Equal(new[] { "Level_001.png", "Level_002.png", "Level_003.png" }, Directory.GetFiles(run.DataDir, "*.png").Select(Path.GetFileName).OrderBy(n => n));
			Texture2D shot = new Texture2D();
			// The second level's PNG must decode to an image of the current screen size.
			Assert.True(shot.LoadImage(File.ReadAllBytes(Path.Combine(run.DataDir, "Level_002.png"))));
			Assert.Equal(Screen.width, shot.width);
			Assert.Equal(Screen.height, shot.height);
		}
	}
}
