using System;
using System.Threading;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using SFB.memory;
using SFB.tools;
using SFB.files;
using SFB.textures;
using SFB.audio;
using Haunter.hud;
using Haunter.buildings;
using Haunter.ghosts;

namespace HauntTheHouse
{
	// the town scene's start, its update and the move from one building to the next
	public partial class TownScene
	{
		const int GHOST_SWITCH_FRAMES = 30;
		
		int _ghostSwitchCount;
		
		// the town from left to right
		Building[] _buildings;
		
		/// <summary>
		/// Runs after Load has finished on the worker, and textures are loaded here rather than in
		/// Load.
		/// </summary>
		public override void OnEnter ()
		{
			base.OnEnter ();
			
			Camera.SetViewFromViewport ();
			
			TextureManager.GetMap ("person").LoadTexture ();
			TextureManager.GetMap ("hud").LoadTexture ();
			
			// the sky stays behind the town
			Texture2D skyTexture = new Texture2D (FileManager.fileSource.GetFile ("png/starySky.png"), false);
			// Reported as 4 bytes per pixel, so 1024 by 512 counts as 2 MiB.
			MemoryManager.ReportResourceLoad (skyTexture.Width * skyTexture.Height * 4);
			starySky = new SpriteUV (new TextureInfo (skyTexture));
			starySky.Quad.S = screenSize;
			AddChild (starySky);
			
			townContainer = new Node ();
			AddChild (townContainer);
			
			ground = new ColourRect (BuildingManager.clockTower.groundColour, 8000f, 2000f);
			// Spans x -4000 to 4000 with its top edge at y 0. Its colour is set per building in
			// SwapBuilding.
			ground.Position = new Vector2 (-4000f, -2000f);
			townContainer.AddChild (ground);
			
			hud = new HUD ();
			AddChild (HUD.layout);
			
			_iris = new Iris ();
			
			// The order is the town from left to right. Neighbours come from the array index, and
			// GoToBuilding takes museum and ship as the ends.
			_buildings = new Building[] { BuildingManager.museum, BuildingManager.hospital, BuildingManager.clockTower, BuildingManager.theatre, BuildingManager.ship };
			for (int i = 0; i < _buildings.Length; i++) {
				_buildings[i].Camera = camera;
				_buildings[i].hud = hud;
				_buildings[i].LoadPermanentTextures ();
			}
			MemoryManager.TraceMemory ("TownScene OnEnter Buildings Loaded");
			
			// the controlled ghost first: taking control of a ghost finds it
			GhostManager.instance.SetGhost (GhostManager.instance.ghostList[GameStats.currentGhost].ghostType);
			
			// found ghosts wait in the clock tower, the others in the building of the special they come from
			GhostManager.instance.SetGhostBuilding (Ghost.GHOST_BOY, BuildingManager.clockTower, BuildingManager.clockTower);
			for (int i = 0; i < _buildings.Length; i++) {
				for (int j = 0; j < _buildings[i].specialsList.Length; j++) {
					GhostManager.instance.SetGhostBuilding (_buildings[i].specialsList[j], _buildings[i], BuildingManager.clockTower);
				}
			}
			
			hud.SetGhost (GhostManager.instance.ghost.hauntableFace);
			hud.UpdateGhosts ();
			
			Ghost.radialLock = false;
			
			hud.StartTime ();
			
			// At startup the swap happens at once, with no iris, and the ghost is put at x 0.
			SetBuilding (BuildingManager.clockTower, 0, true, false, false);
			
			AddChild (AppMain.blackBars, 100);
			// Drawn above the town at order 100. The offset cancels the scene's position in scaled
			// units.
			AppMain.blackBars.Position = -Position / Scale.X;
			
			ScheduleUpdate (0);
			
			MemoryManager.TraceMemory ("TownScene OnEnter Exit");
		}
		
		public override void Update (float dt)
		{
			base.Update (dt);
			
			// False while an iris is closing or the game is ending, so nothing moves or changes
			// building mid-transition.
			if (!_updateEnabled)
				return;
			
			currentBuilding.Update (dt);
			
			Ghost ghost = GhostManager.instance.ghost;
			// a ghost switched to in another building does not steer this one
			bool ghostHere = ghost.building == currentBuilding;
			
			if (ghostHere)
				camera.Follow (ghost.position);
			townContainer.Position = -camera.Position;
			townContainer.Scale = camera.Scale;
			
			hud.Atmosphere = currentBuilding.stats.atmosphere;
			
			UpdatePeopleCounts ();
			
			// the controlled ghost floats out of the building, into the next one along
			int index = Array.IndexOf (_buildings, currentBuilding);
			// The ghost leaves half a screen past the camera bounds: with camBounds.Left -600 and
			// a 960-wide screen, it leaves below x -1080. Going left it enters the next building
			// from its right side (1), and going right from its left side (-1).
			if (ghostHere && ghost.position.X < currentBuilding.camBounds.Left - screenSize.X * 0.5f && index > 0) {
				GoToBuilding (_buildings[index - 1], 1);
				return;
			}
			if (ghostHere && ghost.position.X > currentBuilding.camBounds.Right + screenSize.X * 0.5f && index < _buildings.Length - 1) {
				GoToBuilding (_buildings[index + 1], -1);
				return;
			}
			
			// switching ghosts has a short cool down; the new ghost may be waiting in another building
			if (GhostManager.instance.isSwitchingGhost && ++_ghostSwitchCount >= GHOST_SWITCH_FRAMES) {
				_ghostSwitchCount = 0;
				GhostManager.instance.isSwitchingGhost = false;
				
				if (ghost.building != null && ghost.building != currentBuilding) {
					GoToBuilding (ghost.building, 0);
					return;
				}
			}
			
			// debug key
			if (Input2.GamePad0.Select.Down && Input2.GamePad0.Start.Press) {
				Cheat ();
			}
			
			if (GameStats.CheckComplete ()) {
				// Updates are turned off, so this fires only once.
				IrisToNextScene ();
			}
		}
		
		void UpdatePeopleCounts ()
		{
			if (BuildingManager.museum.peopleDirty) {
				BuildingManager.museum.peopleDirty = false;
				hud.UpdateMuseum ();
			}
			if (BuildingManager.hospital.peopleDirty) {
				BuildingManager.hospital.peopleDirty = false;
				hud.UpdateHospital ();
			}
			if (BuildingManager.theatre.peopleDirty) {
				BuildingManager.theatre.peopleDirty = false;
				hud.UpdateTheatre ();
			}
			if (BuildingManager.ship.peopleDirty) {
				BuildingManager.ship.peopleDirty = false;
				hud.UpdateShip ();
			}
		}
		
		// the museum's left and the ship's right are the ends of the town
		void GoToBuilding (Building building, int startPos)
		{
			SetBuilding (building, startPos, false, building == BuildingManager.museum, building == BuildingManager.ship);
		}
		
		public void SwapBuilding (Building building, int startPos, bool fromStartup, bool farLeft, bool farRight)
		{
			// The old building's physics thread is stopped before the current building changes.
			if (currentBuilding != null) {
				townContainer.RemoveChild (currentBuilding, true);
				
				if (currentBuilding.physics != null) {
					currentBuilding.physics.StopThread ();
				}
			}
			
			currentBuilding = building;
			
			// the controlled ghost moves in, at the side it comes from (1 right, -1 left, 0 middle)
			Ghost ghost = GhostManager.instance.ghost;
			if (ghost.building != null) {
				// The ghost leaves its old building before SetBuilding moves it into the new one.
				ghost.building.RemoveGhost (ghost);
			}
			GhostManager.instance.SetBuilding (building);
			
			// The ghost starts 300 past the right or left bound, or at x 0. Any other value keeps
			// its current x.
			switch (startPos) {
				case -1:
					ghost.position = new Vector2 (building.camBounds.Left - 300, ghost.position.Y);
					break;
				case 0:
					ghost.position = new Vector2 (0, ghost.position.Y);
					break;
				case 1:
					ghost.position = new Vector2 (building.camBounds.Right + 300, ghost.position.Y);
					break;
			}
			
			townContainer.AddChild (building);
			
			if (building.physics != null && AppMain.threadPhysics) {
				building.physics.running = true;
				ThreadPool.QueueUserWorkItem (building.physics.RunThread);
			}
			
			camera.SetBounds (building.camBounds);
			// SnapTo is used so the camera does not glide over from the last building.
			camera.SnapTo (ghost.position);
			townContainer.Position = -camera.Position;
			townContainer.Scale = camera.Scale;
			
			hud.SetBuilding (building);
			// The ground's colour is pixel 0 of its texture.
			ground.TextureInfo.Texture.SetPixels (0, building.groundColour);
			AudioManager.PlayMusic ("music/mp3/" + building.buildingName);
			
			// the ghost stays in the building's bounds, and past the ends of the town it cannot go
			Ghost.topLockEdge = building.camBounds.Top;
			Ghost.bottomLockEdge = building.camBounds.Bottom;
			Ghost.leftLockEdge = building.camBounds.Left;
			Ghost.rightLockEdge = building.camBounds.Right;
			Ghost.leftLock = farLeft;
			Ghost.rightLock = farRight;
			
			// Re-enables Update, which SetBuilding turned off for the iris.
			_updateEnabled = true;
		}
	}
}
