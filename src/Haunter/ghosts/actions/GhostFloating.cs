/*
 * When the ghost is floating in the clock tower, he has a few actions:
 * 
 * - Possess a hauntable
 * - Switch to another ghost
 * - Return to the clock tower
 * - Do nothing
 */
 
using System;
using System.Collections.Generic;
using Haunter.buildings;
using Haunter.common;
using Haunter.hauntables;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using SFB.tools;
using SFB.audio;
using SFB.actions;

using SFB.anim;

using Haunter;

namespace Haunter.ghosts.actions
{
	/// <summary>
	/// Pushed by Ghost.Load. Start must run before Act, since it caches the ghost.
	/// </summary>
	public class GhostFloating : HtHAction
	{
		////---- INFO ----////
		protected Ghost _ghost;
		protected Hauntable _overHauntable;
		protected Ghost _nearGhost;
		
		////---- METHODS ----////
		public GhostFloating()
		{
		}
		
		~GhostFloating()
		{
		}
		
		public override void Check(int state)
		{
		}
		
		////---- ACTION METHODS ----////
		public override void Start()
		{
			_ghost = Actor as Ghost;
			_ghost.faceLayer.visible = true; //show face on clock tower
		}
		
		public override void Stop()
		{
			_ghost.faceLayer.visible = false; //show transparent face on clock tower
		}
		
		public override void Act() //overwrite this funtion for ghost actions
		{
			float vel = 1f;
			
			if(!_ghost.found) return;
			
			if(_ghost.humanControl) //user's ghost
			{
				//switching ghosts has a short cool down, handled in the ghost manager
				if(_ghost.building.buildingName == "clock" && !GhostManager.instance.isSwitchingGhost)
				{
					if(Input2.GamePad0.L.Press)
					{
						_ghost.SwitchGhostLeft();
						return;
					}
					else if(Input2.GamePad0.R.Press)
					{
						_ghost.SwitchGhostRight();
						return;
					}
				}
				
				//special haunts and human ghost switching
				UpdateGhostSwitch();
				UpdateHauntable();
				
				//controls
				if(_ghost.controlsEnabled)
				{
					if (Input2.GamePad0.Right.Down) _ghost.velocity.X += vel;
					if (Input2.GamePad0.Left.Down) _ghost.velocity.X -= vel;
					if (Input2.GamePad0.Up.Down) _ghost.velocity.Y += vel;
					if (Input2.GamePad0.Down.Down) _ghost.velocity.Y -= vel;
					// The stick's Y is applied with the opposite sign to the Up button.
					_ghost.velocity.X += vel*(Input2.GamePad0.AnalogLeft.X);
					_ghost.velocity.Y -= vel*(Input2.GamePad0.AnalogLeft.Y);
					
					//possess something
					if(Input2.GamePad0.Cross.Press)
						Possess();
				}
			}
			else
			{
				//general ghost movement when not human-controlled
				
				//go back to clock tower if in clock tower or default
				Vector2 vec = (_ghost.building.buildingName == "clock") ? (_ghost.position - _ghost.clockPosition) : (_ghost.position - _ghost.leavePosition);
				// This pushes away from home with 20/distance, capped at 3 (9 is 3 squared). The
				// 0.01*distance pull below, capped at 1, brings it back. They balance near 45
				// units, where 20/45 ≈ 0.01*45, so idle ghosts circle there.
				Vector2 pull = (vec.Normalize() * (20/vec.Length()));
				if(pull.LengthSquared() > 9) pull = pull.Normalize()*3;
				
				//wander around move
				Vector2 pullPerp = vec.Perpendicular();
				pullPerp = pullPerp.Normalize() * (4/pullPerp.Length());
				if(pullPerp.LengthSquared() > 9) pullPerp = pullPerp.Normalize()*3;
				
				//anti-gravity
				vec *= 0.01f;
				if(vec.LengthSquared() > 1)
					vec = vec.Normalize();
				
				//do it
				_ghost.velocity -= vec;
				_ghost.velocity += pull;
				_ghost.velocity += pullPerp;
			}
			
			_ghost.UpdateTail();
			
			// Ghosts not under control leave half a screen past the camera bounds for the next
			// building in the row ship, theatre, clock, hospital, museum. They enter at the far
			// side. Leaving left of museum or right of ship has no case.
			if(GhostManager.instance.ghost != _ghost) //do for any but the main ghost
			{
				//move fugitives
				if(_ghost.position.X < _ghost.building.camBounds.Left - HauntTheHouse.AppMain.screenSize.X * 0.5f)
				{
					if(_ghost.building.buildingName == "ship")
						SetBuilding(BuildingManager.theatre,1);
					else if(_ghost.building.buildingName == "theatre")
						SetBuilding(BuildingManager.clockTower,1);
					else if(_ghost.building.buildingName == "clock")
						SetBuilding(BuildingManager.hospital,1);
					else if(_ghost.building.buildingName == "hospital")
						SetBuilding(BuildingManager.museum,1);
				}
				else if(_ghost.position.X > _ghost.building.camBounds.Right + HauntTheHouse.AppMain.screenSize.X * 0.5f)
				{
					if(_ghost.building.buildingName == "museum")
						SetBuilding(BuildingManager.hospital,-1);
					else if(_ghost.building.buildingName == "hospital")
						SetBuilding(BuildingManager.clockTower,-1);
					else if(_ghost.building.buildingName == "clock")
						SetBuilding(BuildingManager.theatre,-1);
					else if(_ghost.building.buildingName == "theatre")
						SetBuilding(BuildingManager.ship,-1);
				}
			}
		}
		
		protected void UpdateGhostSwitch()
		{
			bool wasNear = _nearGhost != null;
			_nearGhost = null;
			// Nearest found ghost within 80 units (6400 is 80 squared), and only in the clock
			// tower.
			float smallD = Single.PositiveInfinity;
			float distSq;
			
			foreach(KeyValuePair<string,Ghost> keyVal in GhostManager.instance.ghostLookup)
			{
				if(keyVal.Value != _ghost && keyVal.Value.found && _ghost.building.buildingName == "clock")
				{
					distSq = (keyVal.Value.position - _ghost.position).LengthSquared();
					
					if(distSq < 6400 && distSq < smallD)
					{
						_nearGhost = keyVal.Value;
						smallD = distSq;
					}
				}
			}
			
			if(_nearGhost != null)
				_ghost.building.hud.GetNearGhost(_nearGhost.hauntableFace);
			else
			{
				// AwayFromGhost is only sent once, when the last near ghost is lost.
				if(wasNear)
					_ghost.building.hud.AwayFromGhost();
			}
		}
		
		protected void UpdateHauntable()
		{
			if(_ghost.building.hauntables != null)
			{
				//check buildings hauntables to see what hauntable user is over
				Hauntable overHauntable = _ghost.building.hauntables.GetOverHauntable();
				
				//if was over nothing ...
				if(_ghost.building.hud != null)
				{
					// The HUD is only told of changes: entering, leaving, or moving straight from
					// one hauntable to another.
					if(overHauntable != null && _overHauntable == null)
					{ //and is now over something, display hud
						_ghost.building.hud.OverHauntable(overHauntable);
					}
					else if(overHauntable == null && _overHauntable != null)//if was over something...
					{ //and is now over nothing, display hud
						_ghost.building.hud.OutHauntable();
					}
					else if(overHauntable != null && _overHauntable != null && overHauntable != _overHauntable)
					{
						_ghost.building.hud.OutHauntable();
						_ghost.building.hud.OverHauntable(overHauntable);
					}
				}
				
				//store overHauntable for next frame
				_overHauntable = overHauntable;
			}
		}
		
		protected void Possess()
		{
			if(_overHauntable != null)
			{
				//display HUD
				if(_ghost.building.hud != null)
				{
					_ghost.building.hud.PossessHauntable();
				}
				
				//start haunt action, leave this one
				_ghost.PushAction(_overHauntable.haunting);
			}
			else if(_nearGhost != null)
			{
				//change ghosts to this one
				if(!GhostManager.instance.isSwitchingGhost)
				{
					GhostManager.instance.SetGhost(_nearGhost.ghostType);
					HauntTheHouse.GameStats.currentGhost = _nearGhost.ghostID;
					HauntTheHouse.GameStats.Save();
					
					_nearGhost.Moan();
				}
			}
			else
			{
				_ghost.Moan(); //ghost needs to produce a sound effect
			}
		}
		
		protected void SetBuilding(Building building, int startPos) //1 for right, -1 for left, 0 for middle
		{
			//update the current building this ghost is in
			if(_ghost.building != null)
				_ghost.building.RemoveGhost(_ghost);
			// Removed before added, so the ghost is never listed in two buildings.
			building.AddGhost(_ghost);
			
			//set new position beyond edge of screen
			switch(startPos)
			{
				case -1: //to left
					_ghost.position = new Vector2(building.camBounds.Left - 300, _ghost.position.Y);
					break;
				case 0: //to middle
					_ghost.position = new Vector2(0, _ghost.position.Y);
					break;
				case 1: //to right
					_ghost.position = new Vector2(building.camBounds.Right + 300, _ghost.position.Y);
					break;
			}
		}
	}
}
