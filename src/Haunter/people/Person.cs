/*
 * Models one person in a building: their fear level, personality, movement along the building's
 * graph, and the eye direction shown on screen. Setting Fear is the hub. Crossing a threshold can
 * start a shock, raises the building's atmosphere, and swaps in one of five reused behaviour
 * objects, from relaxing to freaking. Those behaviours call back into SetTarget, PickNewPos,
 * PickNewRoom and the other helpers here. Act runs each frame: fear decay, removal checks, shock
 * and jump timers and eye frames run only on every third call, while position is rebuilt from
 * currentVert and currentVertPosition every frame.
 */
using System;
using System.Collections.Generic;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.Physics2D;
using HauntTheHouse;
using Haunter.buildings;
using Haunter.common;
using Haunter.ghosts;
using Haunter.people.actions;
using SFB.geom;
using SFB.tools;



namespace Haunter.people
{
	public class Person : HtHActor
	{
		/// <summary>
		/// Fear thresholds on a 0 to 100 scale; the Fear setter clamps to that range and reacts
		/// when a value first reaches one of them on the way up.
		/// </summary>
		public const float FEAR_CALM = 0;
		public const float FEAR_NERVOUS = 20;
		public const float FEAR_SCARED = 40;
		public const float FEAR_PANICKED = 60;
		public const float FEAR_FREAKED = 90;

		public const string MALE = "M";
		public const string FEMALE = "F";

		public const string ADULT = "adult";
		public const string CHILD = "child";

		/// <summary>
		/// Offset added to position to get EyePosition, which is the origin of the gaze direction
		/// computed in Act.
		/// </summary>
		protected static Vector2 _eyeHeight = new Vector2(0, 100);

		// basic values
		public int personID;
		public float speed;
		public float direction;

		// path following
		public buildings.graph.BuildingVert currentVert;
		/// <summary>
		/// Distance along currentVert measured from its node1 end; MoveTowardsTarget advances it
		/// and Act turns it into a world position each frame.
		/// </summary>
		public float currentVertPosition;
		public buildings.graph.BuildingVert targetVert;
		public float targetVertPosition;
		/// <summary>
		/// Remaining route as a chain of node and next links; null when the target lies on the
		/// current vert.
		/// </summary>
		public buildings.graph.BuildingPath targetPath;

		/// <summary>
		/// Per-tick speed gains; with the 0.9 damping in MoveTowardsTarget speed settles at nine
		/// times the gain, so walking at 0.15 tops out at 1.35 and running at 0.35 at 3.15. The
		/// constructor adds up to 0.05 to each (0.02 for ladders).
		/// </summary>
		public float walkingAccel = 0.15f;
		public float runningAccel = 0.35f;
		public float ladderAccel = 0.08f;

		// personality
		public float bravery = 0.5f;
		/// <summary>
		/// These defaults are overwritten in the constructor: each trait is rolled in 1 to 5,
		/// except curiosity, which is rolled in 4 to 8.
		/// </summary>
		public float rationality = 0.5f;
		public float influence = 0.5f;
		public float curiosity = 1;
		public float attention = 0.5f;

		// state
		public bool isShocked;
		/// <summary>
		/// shockedType (1 to 3) picks the Shocked animation; shockedCount counts down in Act ticks,
		/// starting at 14 for each shock.
		/// </summary>
		public int shockedType;
		public int shockedCount;

		public bool isRunningUp;

		public bool isJumping;
		/// <summary>
		/// Act ticks left before a jumping person is removed; Jump sets it to 17.
		/// </summary>
		public int jumpCount;

		public bool isSuicidal;

		/// <summary>
		/// isLeaving is set by the Fear setter from panic upward, isExiting once the person stands
		/// on a room-0 vert, and isForcedOut makes PickNewRoom always head for an exit.
		/// </summary>
		public bool isLeaving;
		public bool isExiting;
		public bool isForcedOut;

		// gender and age
		public string gender;
		public string age;
		public PersonVoice voice;
		public PersonConvo convo;

		/// <summary>
		/// Point the eyes track; Vector2.Zero means no target, and a calm person with a non-zero
		/// value keeps inspecting it in PersonThinking.
		/// </summary>
		public Vector2 lookingAt;
		public Haunter.hauntables.Hauntable lastScaredBy = null;

		public PersonDisplay display;
		public int displayState;

		/// <summary>
		/// One instance of each behaviour is kept and reused; the Fear setter hands the matching
		/// one to ReplaceAction when the fear band changes.
		/// </summary>
		protected PersonRelaxing _relaxing = new PersonRelaxing();
		protected PersonWorrying _worrying = new PersonWorrying();
		protected PersonDreading _dreading = new PersonDreading();
		protected PersonPanicking _panicking = new PersonPanicking();
		protected PersonFreaking _freaking = new PersonFreaking();

		// state
		protected float _fear = 0;
		public float Fear
		{
			get { return _fear; }
			set
			{
				// Any value of scared or above pulls the person out of a conversation, even when
				// fear is falling.
				if (value >= FEAR_SCARED && convo != null) convo.Leave(this);

				bool fearIncreasing = false;
				// Each upward threshold crossing restarts _fearCount, and fear cannot drop until
				// Act has counted it back to zero.
				if (_fear < FEAR_PANICKED && value >= FEAR_PANICKED)
				{ _fearCount = 150; }
				if (_fear < FEAR_NERVOUS && value >= FEAR_NERVOUS)
				{ _fearCount = 150; }
				// Reaching scared triggers a short shock pose; Next(1,4) yields 1, 2 or 3.
				if (_fear < FEAR_SCARED && value >= FEAR_SCARED)
				{
					_fearCount = 150;
					shockedType = MathsTools.rnd.Next(1, 4);//4 is max +1
					shockedCount = 14;
					isShocked = true;
				}
				// Reaching freaked overrides the shock set just above, so a jump from 30 to 95
				// ends with isShocked false and _fearCount at 450.
				if (_fear < FEAR_FREAKED && value >= FEAR_FREAKED)
				{
					_fearCount = 150 * 3;
					isShocked = false;
					shockedCount = 0;
				}

				// Only rises feed the building atmosphere, at 0.034 per fear point, so going from
				// 10 to 30 adds 0.68.
				if (value > _fear)
				{
					fearIncreasing = true;
					if (building != null)
						building.stats.atmosphere += 0.034f * (value - _fear);
				}
				// Rises always apply, but drops are ignored while _fearCount is running; the
				// stored value is then clamped to 0 to 100.
				if (value > _fear || _fearCount == 0)
				{
					_fear = value;
					if (_fear > 100) _fear = 100;
					else if (_fear < 0) _fear = 0;
				}

				// Ten-point band from 0 to 10; the action changes only when the band changes, so a
				// fear of 65 gives band 6 and the panicking action.
				int newFearSimple = (int)(_fear / 10f);
				if (newFearSimple != _fearSimple)
				{
					_fearSimple = newFearSimple;
					switch (_fearSimple)
					{
						case 0:
						case 1:
							ReplaceAction(_relaxing);
							isLeaving = false;
							isSuicidal = false;
							break;
						case 2:
						case 3:
							// Voice cues play only on the way up and only when this action is not
							// already current.
							if (fearIncreasing && _currentAction != _worrying) voice.Worried(VoiceVolume);
							ReplaceAction(_worrying);
							isLeaving = false;
							isSuicidal = false;
							break;
						case 4:
						case 5:
							if (fearIncreasing && _currentAction != _dreading)
							{
								if (MathsTools.FlipCoin()) voice.Worried(VoiceVolume);
								else voice.Gasp(VoiceVolume);
							}
							ReplaceAction(_dreading);
							isLeaving = false;
							isSuicidal = false;
							break;
						case 6:
						case 7:
						case 8:
							if (fearIncreasing && _currentAction != _panicking) voice.Scream(VoiceVolume);
							ReplaceAction(_panicking);
							// From panic upward the person tries to leave.
							isLeaving = true;
							isSuicidal = false;
							break;
						case 9:
						case 10:
							if (fearIncreasing && _currentAction != _freaking) voice.Freakout(VoiceVolume);
							ReplaceAction(_freaking);
							// Freaking makes leaving a coin toss and marks the person suicidal.
							isLeaving = MathsTools.rnd.Next(2) == 1;
							isSuicidal = true;
							break;
					}
				}
			}
		}
		/// <summary>
		/// Band from the last setter call, kept so that band changes can be detected.
		/// </summary>
		protected int _fearSimple = 0;
		/// <summary>
		/// Act ticks, counted in the every-third-call block, during which fear cannot fall; set to
		/// 150, or 450 on reaching freaked.
		/// </summary>
		protected int _fearCount = 0;

		public bool OnLadder { get { return currentVert.type == buildings.graph.BuildingVert.LADDER; } }

		public Vector2 EyePosition { get { return position + _eyeHeight; } }

		public float VoiceVolume
		{
			get
			{
				// Falls off with distance to the ghost as 50 / distance, clamped to 0 to 1. At 200
				// units it is 0.25, and within 50 units it is 1. At zero distance, float division
				// gives infinity, which also clamps to 1.
				float volume = 50 / (position - GhostManager.instance.ghost.position).Length();
				if (volume > 1) volume = 1;
				if (volume < 0) volume = 0;
				return volume;
			}
		}
		
		/// <summary>
		/// Cycles through 0, 1 and 2 in Act, so the slow update runs on every third call.
		/// </summary>
		protected int _actCount = 0;


		/// <summary>
		/// Gender and age are rolled by coin flip before the display and voice that take them are
		/// built. The person then starts in the relaxing action, and movement gains and personality
		/// traits are randomized.
		/// </summary>
		public Person(Building building)
			: base(building)
		{
			gender = MathsTools.FlipCoin() ? MALE : FEMALE;
			age = MathsTools.FlipCoin() ? ADULT : CHILD;
			display = new PersonDisplay(gender, age);

			voice = PersonVoice.PickVoice(gender, age, building);
			
			PushAction(_relaxing);

			walkingAccel += MathsTools.rndf.NextFloat0_1() * 0.05f;
			runningAccel += MathsTools.rndf.NextFloat0_1() * 0.05f;
			ladderAccel += MathsTools.rndf.NextFloat0_1() * 0.02f;
			bravery = 1 + MathsTools.rndf.NextFloat0_1() * 4;
			rationality = 1 + MathsTools.rndf.NextFloat0_1() * 4;
			influence = 1 + MathsTools.rndf.NextFloat0_1() * 4;
			curiosity = 4 + MathsTools.rndf.NextFloat0_1() * 4;
			attention = 1 + MathsTools.rndf.NextFloat0_1() * 4;
		}
		
		/// <summary>
		/// Load readies both the voice and the display; Unload and Dispose release only the voice.
		/// </summary>
		public void Load()
		{
			voice.Load();
			display.Load();
		}
		public void Unload()
		{
			voice.Unload();
		}
		public void Dispose()
		{
			voice.Unload();
		}

		public override void Act()
		{
			base.Act();

			// Post-increment: the values 0 and 1 fall through, while 2 enters and resets the
			// counter, so this block runs once every three frames.
			if (_actCount++ > 1)
			{
				_actCount = 0;

				// A person far outside the horizontal range is removed, and nothing else is
				// updated for them this frame.
				if (position.X > 1300 || position.X < -1000)
				{
					building.people.RemovePerson(this);
					return;
				}

				// Fear decays by (1 + rationality × 0.3) × 0.1 per tick, which is 0.13 to 0.25 for
				// rationality 1 to 5. The setter ignores the drop until _fearCount reaches zero.
				if (_fearCount > 0) _fearCount--;
				if (_fear > 0)
					Fear = _fear - (1 + rationality * 0.3f) * 0.1f;
				
				// Nothing here clears isExiting once it is set, and it makes the pick methods
				// return early.
				if (currentVert.roomID == 0)
					isExiting = true;

				// Jumping is checked before shock; both freeze the person while their counters run
				// down, and a finished jump removes them.
				if (isJumping)
				{
					speed = 0;
					if (jumpCount > 0)
					{
						jumpCount--;
						if (jumpCount == 0) building.people.RemovePerson(this);
					}
				}
				else if (isShocked)
				{
					speed = 0;
					if (shockedCount > 0)
					{
						shockedCount--;
						if (shockedCount == 0) isShocked = false;
					}
				}

				// The gaze update skips the zero vector (no target) and the person's own position.
				if (lookingAt != Vector2.Zero && lookingAt != position)
				{
					Vector2 dir = lookingAt - EyePosition;
					if (dir == Vector2.Zero)
					{
						display.SetEyes(10);
					}
					else
					{
						// Only a nearly still person turns to face the gaze target; while moving,
						// PersonThinking sets facing from direction.
						if (speed < 1) display.flipped = (dir.X < 0);

						// Atan2 receives X first here, so the angle is measured from the +Y axis
						// and mirrored when flipped. Adding π/2 and wrapping keeps it in 0 to 2π,
						// which gives eye frames 1 to 21. A target straight above, (0,1), gives
						// π/2 and frame 6; one straight to the right, (1,0), unflipped gives π and
						// frame 11.
						float rot = display.flipped ? -FMath.Atan2(dir.X, dir.Y) : FMath.Atan2(dir.X, dir.Y);
						if (Single.IsNaN(rot)) rot = 0;
						rot += FMath.PI / 2;
						while (rot < 0) rot += FMath.PI * 2;
						while (rot > FMath.PI * 2) rot -= FMath.PI * 2;

						int frame = 1 + (int)(10 * rot / FMath.PI);
						display.SetEyes(frame);
					}
				}
				else
				{
					display.SetEyes(10);
				}
			}

			if (currentVert != null)
			{
				// This runs every frame, outside the throttled block, so motion stays smooth; on
				// ladders the body is shifted 10 units, right when flipped and left otherwise.
				Vector2 pos = currentVert.GetVector2(currentVertPosition);
				position.X = pos.X;
				position.Y = pos.Y;
				if (currentVert.type == buildings.graph.BuildingVert.LADDER)
				{
					if (display.flipped) position.X += 10;
					else position.X -= 10;
				}
			}
			
			display.Update(position);
		}

		protected void SetTarget(buildings.graph.BuildingGraphPosition pos) { SetTarget(pos.vert, pos.position); }
		public void SetTarget(buildings.graph.BuildingVert newVert, float newVertPos)
		{
			targetVert = newVert;
			targetVertPosition = newVertPos;
			// On the same vert no path is needed, and direction is just the sign toward the
			// target; equal positions give -1.
			if (targetVert == currentVert)
			{
				targetPath = null;

				if (currentVertPosition < targetVertPosition) direction = 1;
				else direction = -1;
			}
			else
			{
				// Otherwise the first node of the found path decides the heading: node2 means
				// moving up the vert (+1), anything else means moving down (-1).
				targetPath = building.graph.FindPath(currentVert, currentVertPosition, targetVert, targetVertPosition);
				if (targetPath.node == currentVert.node2)
					direction = 1;
				else
					direction = -1;
			}
		}


		/// <summary>
		/// Purely horizontal and based on walking direction, so points at the same X, or any point
		/// when direction is 0, count as unseen.
		/// </summary>
		public bool CanSee(Vector2 point) { return ( direction > 0 && point.X > position.X ) || ( direction < 0 && point.X < position.X ); }


		public void PickNewPos()
		{
			if (isExiting) return;
			if (RoomID <= 0) return;

			List<buildings.graph.BuildingVert> verts = building.roomLookup[RoomID].verts;
			// When scared by something in this same room, the random target is kept to part of the
			// room. If the scarer is near a wall, both edges are trimmed by 60. Otherwise the
			// target stays on the person's side, ending 20 short of the scarer: in a room spanning
			// 0 to 400, a scarer at 300 and a person at 100 give 0 to 280.
			if (_fear >= FEAR_SCARED && lastScaredBy != null && RoomID == lastScaredBy.roomID)
			{
				Rect sharedRect = building.roomLookup[RoomID].bounds.Clone();
				if (lastScaredBy.position.X - sharedRect.X < 60 || (sharedRect.X + sharedRect.Width) - lastScaredBy.position.X < 60)
				{
					sharedRect.Left += 60;
					sharedRect.Right -= 60;
				}
				else if (lastScaredBy.position.X > position.X)
				{
					sharedRect.Right = lastScaredBy.position.X - 20;
				}
				else if (lastScaredBy.position.X <= position.X)
				{
					sharedRect.Left = lastScaredBy.position.X + 20;
				}
				SetTarget(buildings.graph.BuildingVert.GetRandomPositionInRect(verts, sharedRect));
			}
			else
			{
				SetTarget(buildings.graph.BuildingVert.GetRandomPosition(verts));
			}
		}

		public void PickNewRoom()
		{
			if (isExiting) return;

			//if the person is leaving, they can opt to find an exit
			if (isForcedOut || (isLeaving && MathsTools.rndf.NextFloat0_1() < rationality / 2f))
			{
				//they can opt to find an exit
				buildings.graph.BuildingVert exit = building.graph.exitVerts.PickRandom();
				// Forced-out people always leave, and leaving ones do so with chance
				// rationality/2, which is at least 0.5 for the 1 to 5 range and certain from 2 up;
				// they aim for the middle of a random exit vert.
				SetTarget(exit, exit.length * 0.5f);
				return;
			}
			//pick a room, other than their own
			BuildingRoom room = building.roomList.PickRandom<BuildingRoom>();
			// Re-rolls until a different room comes up; with only one room the retry budget runs
			// out and it throws.
			int cap = 100;
			while (cap-- > 0 && room.roomID == RoomID)
				room = building.roomList.PickRandom<BuildingRoom>();

			if (cap < 0)
				throw new Exception("While Loop Too Long");
			
			buildings.graph.BuildingVert vert = room.verts.PickRandom<buildings.graph.BuildingVert>();
			// The target is a random point along a random vert of the chosen room.
			SetTarget(vert, vert.length * MathsTools.rndf.NextFloat0_1());
		}

		public void LookForConversation()
		{
			if (isExiting) return;
			if (RoomID <= 0) return;

			buildings.graph.BuildingVert vert = currentVert;
			// A vert under 90 units long never starts a conversation.
			if (vert.length < 90) return;

			List<Person> peopleOnVert = building.people.GetPeopleOnVert(vert);

			if (peopleOnVert.Count > 0)
			{
				Person person;
				for (int i = 0, l = peopleOnVert.Count; i < l; i++)
				{
					person = peopleOnVert[i];
					// The caller itself fails CanSee because its X equals its own position, so
					// only someone else ahead on the same vert can match; the first match ends the
					// search.
					if (person.currentVert == currentVert && CanSee(person.position))
					{
						if (person.convo != null)
						{
							person.convo.Join(this);
						}
						else
						{
							// A new conversation holds both people and is set on both of them.
							convo = person.convo = new PersonConvo(new List<Person>() { this, person });
						}
						targetPath = null;
						// Recomputes path and direction from the current spot toward the target
						// already held.
						if (targetVert != null) SetTarget(targetVert, targetVertPosition);
						break;
					}
				}
			}
		}

		public void LookForInterestingItem()
		{
			if (isExiting) return;
			if (RoomID <= 0) return;

			// Aims the eyes 60 units above a random hauntable in the current room.
			lookingAt = building.hauntables.hauntablesByRoomLookup[RoomID].PickRandom<Haunter.hauntables.Hauntable>().position + new Vector2(0, 60);
			voice.Curious(VoiceVolume);
		}

		public void RunUp(buildings.graph.BuildingNode window)
		{
			buildings.graph.BuildingVert vert = window.verts[0];
			float pos = 0;
			isRunningUp = true;
			// Targets one unit in from whichever end of the window's first vert touches the
			// window; PersonThinking then moves a running-up person at boosted speed.
			if (vert.node2 == window)
				pos = vert.length - 1;
			if (vert.node1 == window)
				pos = 1;
			SetTarget(vert, pos);
		}

		/// <summary>
		/// Freezes the person and turns them toward the window; Act removes them after 17 ticks.
		/// </summary>
		public void Jump(buildings.graph.BuildingNode window)
		{
			speed = 0;
			isJumping = true;
			jumpCount = 17;
			display.flipped = ( window.position.X < position.X );
		}

		protected override int GetRoomID() { return currentVert.roomID; }
		
	}
}
