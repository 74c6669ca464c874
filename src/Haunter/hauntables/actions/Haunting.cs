/*
 * Drives a ghost while it possesses an object. Each frame it reads the gamepad to push the object,
 * fires up to three haunt powers, scares people in the same room and pins the ghost to the
 * object's face. Start must run before Act or Stop because it binds the ghost from Actor. While a
 * power plays, _hauntCount counts frames down and input is not read. scare keeps
 * _desensitizationLookup across calls, so repeated scares on one person weaken.
 */
using Sce.PlayStation.Core;
using Haunter.common;
using Haunter.hauntables;
using Haunter.ghosts;
using Haunter.people;
using System.Collections.Generic;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using SFB.audio;

namespace Haunter.hauntables.actions
{
	public class Haunting : HtHAction
	{
		/// <summary>
		/// Act's switch maps each of these states to the matching hauntable display state.
		/// </summary>
		public const int STATE_NORMAL = 0;	
		public const int STATE_STILL = 1;	
		public const int STATE_MOVING = 2;	
		public const int STATE_FLOATING = 3;
		public const int STATE_HAUNTING_FIRST = 4;	
		public const int STATE_HAUNTING_SECOND = 5;	
		public const int STATE_HAUNTING_THIRD = 6;
		/// <summary>
		/// Set from Actor in Start; Act and Stop use it without a null check.
		/// </summary>
		protected Ghost _ghost;
		public Hauntable hauntable;
		public List<HauntPower> powers = new List<HauntPower> ();
		/// <summary>
		/// Force added per frame for each held direction; analog input scales it by stick
		/// deflection.
		/// </summary>
		public float accelX = 18;
		public float accelY = 18;
		/// <summary>
		/// Per-person fear multiplier. It starts at 1 and shrinks with each scare until it is 0.5
		/// or below. reset does not clear it.
		/// </summary>
		protected Dictionary<Person, float> _desensitizationLookup = new Dictionary<Person, float> ();
		protected bool _moveKeyDown;
		protected bool _wasMoving;
		protected bool _isHaunting;
		/// <summary>
		/// Frames left in the current haunt; while nonzero, movement and power buttons are not
		/// read.
		/// </summary>
		protected int _hauntCount;
		/// <summary>
		/// Frames since Start, capped at 10; leaving by Cross is refused until it reaches 10.
		/// </summary>
		protected int _startCount;
		
		
		public Haunting (Hauntable hauntable)
		{
			this.hauntable = hauntable;
		}
		
		/// <summary>
		/// Leaves _startCount and the desensitization table alone; Start sets _startCount itself.
		/// </summary>
		protected void reset ()
		{
			_isHaunting = false;
			_hauntCount = 0;
			_wasMoving = false;
			state = STATE_STILL;
		}
		
		public override void Start ()
		{
			reset ();
			hauntable.Haunt ();
			_ghost = Actor as Ghost;
			_ghost.ResetSuck ();
			_ghost.haunting = true;
			AudioManager.PlaySound (_ghost.possessSound, false, 1f);
			_startCount = 0;
		}
		
		public override void Stop ()
		{
			reset ();
			AudioManager.StopShortSound (hauntable.moveSound);
			hauntable.Unhaunt ();
			hauntable.DisplayState = Hauntable.DISPLAY_NORMAL;
			AudioManager.PlaySound (_ghost.unpossessSound, false, 1f);
			_ghost.haunting = false;
		}
		
		public override void Act ()
		{
			if (enabled) {
				if (_startCount < 10)
					_startCount++;
				if (_hauntCount == 0) {
					// A speed above 2 (squared length above 4) shows as floating even with no
					// input, for example while drifting after release.
					if (hauntable.velocity.LengthSquared () > 2 * 2) {
						state = STATE_FLOATING;	
					} else {
						state = STATE_STILL;
					}
					// Force is rebuilt from input every frame, so releasing every key leaves zero
					// force.
					hauntable.force.X = 0;
					hauntable.force.Y = 0;
					_moveKeyDown = false;
					
					if (_ghost.controlsEnabled) {
						if (_ghost.leavingEnabled && _startCount >= 10 && Input2.GamePad0.Cross.Press) {
							if (_ghost.building.hud != null) {
								_ghost.building.hud.UnpossessHauntable ();
							}
							// Returning right after PopAction skips the rest of this frame's work.
							Actor.PopAction ();
							return;	
						}
						
						// Any move type above MOVE_NONE allows horizontal pushing; only MOVE_FLOAT
						// also allows vertical.
						if (hauntable.moveType > Hauntable.MOVE_NONE) {
							if (Input2.GamePad0.Right.Down) {
								hauntable.force.X += accelX;
								_moveKeyDown = true;
							}
							if (Input2.GamePad0.Left.Down) {
								hauntable.force.X -= accelX;
								_moveKeyDown = true;
							}
							// Digital and analog input add together, so Right held with the stick
							// fully right gives up to twice accelX.
							if (Input2.GamePad0.AnalogLeft.X != 0) {
								_moveKeyDown = true;
								hauntable.force.X += accelX * Input2.GamePad0.AnalogLeft.X;
							}
						}
						if (hauntable.moveType == Hauntable.MOVE_FLOAT) {
							if (Input2.GamePad0.Up.Down) {
								hauntable.force.Y += accelY;
								_moveKeyDown = true;
							}
							if (Input2.GamePad0.Down.Down) {
								hauntable.force.Y -= accelY;
								_moveKeyDown = true;
							}
							if (Input2.GamePad0.AnalogLeft.Y != 0) {
								_moveKeyDown = true;
								// Up adds to force.Y while stick Y is subtracted, so the stick's
								// sign is opposite to force.Y.
								hauntable.force.Y -= accelY * Input2.GamePad0.AnalogLeft.Y;	
							}
						}
						if (_moveKeyDown) {
							// Moving scares with a tenth of moveStrength and zero volume, so only
							// people who can see the ghost react.
							scare (hauntable.moveStrength / 10, 0);
							// _wasMoving detects the start and end of movement, so the looping
							// move sound starts once and stops once.
							if (!_wasMoving) {
								_wasMoving = true;
								AudioManager.PlayShortSound (hauntable.moveSound, true, 1f);
								// A hauntable's first movement adds to hauntsUsed only once,
								// tracked per hauntable ID.
								if (hauntable.building.stats != null && hauntable.building.stats.hauntsMovedLookup [hauntable.hauntableID] == false) {
									hauntable.building.stats.hauntsUsed++;
									hauntable.building.stats.hauntsMovedLookup [hauntable.hauntableID] = true;
								}
							}
						} else {
							if (_wasMoving) {
								_wasMoving = false;
								AudioManager.StopShortSound (hauntable.moveSound);
							}
						}
						if (powers.Count > 0) {
							// Each button fires its power only if the power's level is at or below
							// the building's atmosphere; with no stats there is no gate.
							if (Input2.GamePad0.Circle.Press && (hauntable.building.stats == null || powers [0].level <= hauntable.building.stats.atmosphere)) {
								Haunt (powers [0]);	
							}
						}
						if (powers.Count > 1) {
							if (Input2.GamePad0.Triangle.Press && (hauntable.building.stats == null || powers [1].level <= hauntable.building.stats.atmosphere)) {
								Haunt (powers [1]);	
							}
						}
						if (powers.Count > 2) {
							if (Input2.GamePad0.Square.Press && (hauntable.building.stats == null || powers [2].level <= hauntable.building.stats.atmosphere)) {
								Haunt (powers [2]);	
							}
						}
					}
				}
				
				// This also runs on the frame Haunt set the count, so length 15 gives 30 and
				// reaches 0 on the 30th Act, counting this one.
				if (_hauntCount > 0) {
					hauntable.isHaunting = true;
					_hauntCount--;
					if (_hauntCount <= 0) {
						hauntable.isHaunting = false;
						_isHaunting = false;
						state = STATE_STILL;
					}
				}
				
				Vector2 ghostPos;
				// Tries the face clips in order and keeps the first nonzero result; a tracked
				// point exactly at the origin counts as absent.
				ghostPos = hauntable.hauntedGraphic.Animation.GetTrackedClip ("$face");
				if (ghostPos == Vector2.Zero) {
					ghostPos = hauntable.hauntedGraphic.Animation.GetTrackedClip ("$faceA");
				}
				if (ghostPos == Vector2.Zero) {
					ghostPos = hauntable.hauntedGraphic.Animation.GetTrackedClip ("$faceB");
				}
				if (ghostPos == Vector2.Zero) {
					ghostPos = hauntable.hauntedGraphic.Animation.GetTrackedClip ("$faceC");
				}
				if (ghostPos != Vector2.Zero) {
					// Maps the clip's local point through the graphic's transform to get the
					// ghost's world position.
					_ghost.position = hauntable.hauntedGraphic.GetTransform().Matrix4().TransformPoint(new Vector3(ghostPos, 0)).Xy;
				} else {
					_ghost.position = hauntable.position;
				}
				
				// MOVING and FLOATING show motion only while input is held, otherwise the
				// possessed look.
				switch (state) {
				case STATE_NORMAL:
					hauntable.DisplayState = Hauntable.DISPLAY_NORMAL;
					break;
				case STATE_STILL:
					hauntable.DisplayState = Hauntable.DISPLAY_POSSESSED;
					break;
				case STATE_MOVING:
					hauntable.DisplayState = _moveKeyDown ? Hauntable.DISPLAY_MOVING : Hauntable.DISPLAY_POSSESSED;
					break;
				case STATE_FLOATING:
					hauntable.DisplayState = _moveKeyDown ? Hauntable.DISPLAY_FLOATING : Hauntable.DISPLAY_POSSESSED;
					break;
				case STATE_HAUNTING_FIRST:
					hauntable.DisplayState = Hauntable.DISPLAY_HAUNTING_FIRST;
					break;			
				case STATE_HAUNTING_SECOND:
					hauntable.DisplayState = Hauntable.DISPLAY_HAUNTING_SECOND;
					break;	
				case STATE_HAUNTING_THIRD:
					hauntable.DisplayState = Hauntable.DISPLAY_HAUNTING_THIRD;
					break;	
				}
				
				hauntable.Update ();
				
				_ghost.SuckTail ();
			}
		}
		
		/// <summary>
		/// Ignored while a haunt plays. The power ID 1 to 3 picks which display state the hauntable
		/// must support; any other ID, or a missing state, does nothing.
		/// </summary>
		protected void Haunt (HauntPower power)
		{
			if (!_isHaunting) {
				bool hasState = false;
				switch (power.powerID) {
				case 1:
					hasState = hauntable.HasDisplayState (Hauntable.DISPLAY_HAUNTING_FIRST);
					break;
				case 2:
					hasState = hauntable.HasDisplayState (Hauntable.DISPLAY_HAUNTING_SECOND);
					break;
				case 3:
					hasState = hauntable.HasDisplayState (Hauntable.DISPLAY_HAUNTING_THIRD);
					break;
				}
				if (hasState) {
					// scare runs before _isHaunting is set, because scare does nothing once it is
					// true.
					scare (power.strength, power.volume);
					makeNoise (power);
					_hauntCount = power.length * 2;
					_isHaunting = true;
					if (hauntable.building.stats != null && hauntable.building.stats.hauntsUsedLookup [hauntable.hauntableID, power.powerID] == false) {
						hauntable.building.stats.hauntsUsed++;
						hauntable.building.stats.hauntsUsedLookup [hauntable.hauntableID, power.powerID] = true;
					}
					// The state follows the power's slot in the list, not its ID.
					if (powers.Count >= 1 && power == powers [0]) {
						state = STATE_HAUNTING_FIRST;
						// With two powers, the first calls the pre-trigger and the second the
						// trigger; with three, the second and third take those roles.
						if (powers.Count == 2) {
							_ghost.building.specials.CheckHauntablePreTrigger (hauntable.hauntableID);
						}
					}
					if (powers.Count >= 2 && power == powers [1]) {
						state = STATE_HAUNTING_SECOND;
						if (powers.Count == 2) {
							_ghost.building.specials.CheckHauntableTrigger (hauntable.hauntableID);
						}
						if (powers.Count == 3) {
							_ghost.building.specials.CheckHauntablePreTrigger (hauntable.hauntableID);
						}
					}
					if (powers.Count >= 3 && power == powers [2]) {
						state = STATE_HAUNTING_THIRD;
						if (powers.Count == 3) {
							_ghost.building.specials.CheckHauntableTrigger (hauntable.hauntableID);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Runs the sound on the building after soundDelay frames at 60 per second; for example,
		/// delay 30 plays half a second later.
		/// </summary>
		protected void makeNoise (HauntPower power)
		{
			if (power.sound != null && power.sound != "") {
				Sequence sequence = new Sequence ();
				sequence.Add (new DelayTime (power.soundDelay * 1f / 60f));
				sequence.Add (new CallFunc (delegate {
					AudioManager.PlayShortSound (power.sound, false, 1f);
				}));
				hauntable.building.RunAction (sequence);
			}
		}
		
		/// <summary>
		/// Fear is volume plus strength if the person sees the ghost, scaled by distance. It is
		/// then reduced by desensitization, clamped to 0..strength and divided by bravery.
		/// </summary>
		protected void scare (float strength, float volume)
		{
			if (!_isHaunting) {
				if (hauntable.building.people != null) {
					List<Person> people = hauntable.building.people.GetPeopleInRoom (hauntable.roomID);
					for (int i = 0; i < people.Count; i++) {
						Person person = people [i];
						bool see = person.CanSee (_ghost.position);
						// Any volume reaches people who cannot see the ghost; with zero volume
						// only sight counts.
						bool instant = volume > 0;
						if (instant || see) {
							float fear = volume + (see ? 1 : 0) * strength;
							float distance = person.position.Distance (_ghost.position);
							if (distance < 0) {
								distance = -distance;
							}
							// Distances under 30 count as 30, so the factor (400 - (d - 30)) / 400
							// gives 1 at d 30, 0.5 at d 230, and goes negative past 430, which the
							// clamp turns into 0.
							if (distance < 30) {
								distance = 30;
							}
							distance -= 30;
							distance = 400 - distance;
							fear *= (distance / 400);
							float desensitized = _desensitizationLookup.ContainsKey (person) ? _desensitizationLookup [person] : 1;
							if (desensitized > 0.5f) {
								// The new factor already applies to this scare: strength 100 gives
								// 0.8, then 0.64, 0.512, 0.4096, and then it stays at 0.4096.
								desensitized *= (500 - strength) / 500;
							}
							_desensitizationLookup [person] = desensitized;
							fear *= desensitized;
							if (fear > strength) {
								fear = strength;
							} else if (fear < 0) {
								fear = 0;
							}
							// With bravery 4, a person gains half of the clamped fear.
							person.Fear += fear * 7 / (10 + person.bravery);
						}
					}
				}
			}
		}
	}
}
