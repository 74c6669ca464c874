/*
 * Owns the ghost roster, kept both in a list indexed by ghostID and in a lookup by name.
 * CreateGhosts fills the roster once, and DestroyGhosts disposes and clears it. Load and Unload
 * pass through to each ghost around the shared "ghosts" texture map. SetGhost makes one ghost the
 * player-controlled one, and SetBuilding keeps that ghost attached to the current building.
 */
using System.Collections.Generic;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Environment;

using SFB.textures;
using SFB.anim;
using SFB.audio;
using HauntTheHouse;

using Haunter.buildings;

namespace Haunter.ghosts
{
	public class GhostManager
	{
		/// <summary>
		/// Hauntable.Haunt reads the current ghost's face through this field, so instance must be
		/// assigned and have a ghost set before anything is haunted.
		/// </summary>
		public static GhostManager instance;
		
		public Dictionary<string, Ghost> ghostLookup = new Dictionary<string, Ghost>();
		public List<Ghost> ghostList = new List<Ghost>();
		public Ghost ghost;
		
		public bool isSwitchingGhost;
		
		private bool _ghostsCreated = false;
		private Building _currentBuilding;
		
		public GhostManager()
		{
		}
		
		public void CreateGhosts() {
			// The flag makes repeated calls do nothing; DestroyGhosts clears it so the roster can
			// be built again.
			if (!_ghostsCreated) {
				AddGhost("boy", 		new Vector2(0, 850),	Vector2.Zero, Vector2.Zero,							0, 1, 5);
				AddGhost("captain", 	new Vector2(120, 865),	new Vector2(-2000, 400), new Vector2(867, 327),		127, 5, 3);
				AddGhost("nurse", 		new Vector2(-100, 865),	new Vector2(2000, 400), new Vector2(-233, 504),		36, 8, 3);
				AddGhost("thief", 		new Vector2(230, 730),	new Vector2(2000, 400), new Vector2(499, 268),		30, 7, 2);
				AddGhost("chef", 		new Vector2(-210, 730),	new Vector2(-2000, 400), new Vector2(734, 65),		136, 9, 3);
				AddGhost("diver", 		new Vector2(200, 585),	new Vector2(-2000, 400), new Vector2(601, -362),	139, 6, 3);
				AddGhost("clown", 		new Vector2(-180, 585),	new Vector2(2000, 400), new Vector2(130, 115),		59, 10, 3);
				AddGhost("phantom", 	new Vector2(130, 465),	new Vector2(-2000, 400), new Vector2(455, -588),	96, 4, 3);
				AddGhost("actor", 		new Vector2(-115, 465),	new Vector2(-2000, 400), new Vector2(321, 61),		81, 2, 3);
				AddGhost("pharaoh", 	new Vector2(10, 425),	new Vector2(2000, 400), new Vector2(105, 431),		9, 3, 3);
				
				_ghostsCreated = true;
			}
		}
		
		public void DestroyGhosts() {
			for (int i = 0, l = ghostList.Count; i < l; ++i) {
				ghostList[i].Dispose();	
			}
			
			ghostList.Clear();
			ghostLookup.Clear();
			ghost = null;
			_currentBuilding = null;
			
			_ghostsCreated = false;
		}
		
		public void AddGhost(string name, Vector2 clockPosition, Vector2 leavePosition, Vector2 humanPosition, int hauntableTrigger, int hauntableFace, int moans) {
			// ghostID is the ghost's index in ghostList: "boy" is added first and gets 0, and
			// "pharaoh" is added last and gets 9.
			ghostList.Add(ghostLookup[name] = new Ghost(name, clockPosition, leavePosition, humanPosition, hauntableTrigger, hauntableFace, moans));
			ghostLookup[name].ghostID = ghostList.Count-1;
		}

		public void Load() {
			// The shared map loads before the ghosts load; in Unload it is released only after
			// every ghost has unloaded.
			TextureManager.GetMap("ghosts").LoadTexture();
			
			for (int i = 0, l = ghostList.Count; i < l; ++i) {
				ghostList[i].Load();
			}
		}

		public void Unload() {
			for (int i = 0, l = ghostList.Count; i < l; ++i) {
				ghostList[i].Unload();
			}
			
			TextureManager.GetMap("ghosts").UnloadTexture();
		}
		
		public void SetBuilding(Building building) {
			// Moves the controlled ghost from the old building to the new one. With no ghost set,
			// only the building reference changes, and passing null detaches the ghost without
			// reattaching it.
			if (_currentBuilding != null && ghost != null) {
				_currentBuilding.RemoveGhost(ghost);
			}
			
			_currentBuilding = building;
			
			if (_currentBuilding != null && ghost != null) {
				_currentBuilding.AddGhost(ghost);
			}
		}
		
		public void SetGhostBuilding(string ghostType, Building building, Building clock) {
			Ghost g = ghostLookup[ghostType];
	
			// Ghosts already found go to the clock building with their tail shown; the rest go to
			// the given building with the tail hidden.
			if (g.found) {
				clock.AddGhost(g);
				g.ShowTail();
			} else {
				building.AddGhost(g);
				g.HideTail();
			}
		}
		
		public void SetGhost(string ghostType) {
			// The previous ghost loses control first. An unknown name then throws
			// KeyNotFoundException from the lookup.
			if (ghost != null) {
				ghost.humanControl = false;
			}
			
			ghost = ghostLookup[ghostType];
			
			ghost.humanControl = true;
			ghost.found = true;
			// The HUD face is updated only when the ghost already has a building with a HUD.
			// isSwitchingGhost is set here and is not cleared here.
			if (ghost.building != null && ghost.building.hud != null) {
				ghost.building.hud.SetGhost(ghost.hauntableFace);
			}
			
			isSwitchingGhost = true;
		}
	}
}
