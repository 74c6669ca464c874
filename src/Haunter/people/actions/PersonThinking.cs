/*
 * Per-frame behaviour shared by every fear band, with subclasses changing how a new activity is
 * chosen. Start binds the action to its Person. Act then takes one branch by priority (exiting,
 * leaving, shocked or jumping, running to a window, conversation, inspecting an item, walking to a
 * target, otherwise choosing something new) and calls back into Person's helpers.
 * MoveTowardsTarget advances currentVertPosition and carries any overshoot onto the next vert of
 * the stored path. Every fifth call, Act refreshes the face, body sequence and limb animations
 * from fear, speed and talking state.
 */
using Sce.PlayStation.Core;
using Haunter.common;
using Haunter.buildings.graph;
using SFB.geom;
using SFB.tools;
using HauntTheHouse;


namespace Haunter.people.actions
{
	public class PersonThinking : HtHAction
	{
		/// <summary>
		/// Face names passed to display.SetFace, chosen by the Emotion property.
		/// </summary>
		public const string EMOTION_CALM = "normal";
		public const string EMOTION_CALM_TALK = "talk";
		public const string EMOTION_NERVOUS = "worried";
		public const string EMOTION_NERVOUS_TALK = "talkNervous";
		public const string EMOTION_SCARED = "scared";
		public const string EMOTION_PANICKED = "panicked";
		public const string EMOTION_FREAKED = "freakout";

		public const string ACTION_STAND = "stand";
		public const string ACTION_NERVOUS = "nervous";
		public const string ACTION_WALK = "walk";
		public const string ACTION_RUN = "run";
		public const string ACTION_FREAKOUT = "freakout";
		public const string ACTION_TALK = "talk";
		public const string ACTION_CLIMB = "climb";

		public const string ANIMATION_STILL = "Still";
		public const string ANIMATION_SHOCKED = "Shocked";
		public const string ANIMATION_JUMP = "Jump";

		public const int STATE_NOTHING = 0;
		public const int STATE_SHOCKED = 1;
		public const int STATE_LISTENING = 2;
		public const int STATE_TALKING = 3;

		/// <summary>
		/// Tick counters that throttle the random checks; PersonWorrying also bumps
		/// _attentionCheck.
		/// </summary>
		protected int _curiosityCheck = 0;
		protected int _attentionCheck = 0;
		protected int _converseCount = 0;
		
		protected int _displayCount = 0;

		public Person person;
		
		
		/// <summary>
		/// Maps fear onto five faces, with talking variants only below scared: under 20 calm, under
		/// 40 nervous, under 60 scared, under 90 panicked, otherwise freaked.
		/// </summary>
		private string Emotion
		{
			get
			{
				if ( person.Fear < Person.FEAR_NERVOUS )
				{
					if ( state == STATE_TALKING )
						return EMOTION_CALM_TALK;

					return EMOTION_CALM;
				}

				if ( person.Fear < Person.FEAR_SCARED )
				{
					if ( state == STATE_TALKING )
						return EMOTION_NERVOUS_TALK;

					return EMOTION_NERVOUS;
				}

				if ( person.Fear < Person.FEAR_PANICKED )
				{
					return EMOTION_SCARED;
				}

				if ( person.Fear < Person.FEAR_FREAKED )
				{
					return EMOTION_PANICKED;
				}

				return EMOTION_FREAKED;
			}
		}


		public PersonThinking()
		{

		}
		
		
		/// <summary>
		/// Act reads person without a null check, so this has to run first.
		/// </summary>
		public override void Start()
		{
			person = Actor as Person;
			state = STATE_NOTHING;
		}
		

		public override void Act()
		{
			// Order matters: exiting beats everything, and a leaving person keeps moving even
			// while shocked or talking.
			if ( enabled )
			{
				if ( person.isExiting )
				{
					RunOut();
				}
				else if ( person.isLeaving )
				{
					MoveTowardsTarget();
				}
				else if ( person.isShocked || person.isJumping )
				{
					person.speed = 0;
				}
				else if ( person.isRunningUp )
				{
					// Running to a window resets speed to 6 each call before the usual gain and
					// 0.9 damping, so the person moves at about 5.5 to 5.8.
					person.speed = 6;
					MoveTowardsTarget();
				}
				else if ( person.convo != null )
				{
					if ( person.convo.personTalking == person )
						state = STATE_TALKING;
					else
						state = STATE_LISTENING;
					Converse();
				}
				else if ( person.lookingAt != Vector2.Zero && person.Fear < Person.FEAR_NERVOUS )
				{
					// Inspecting an item only holds a calm person; others with a gaze target fall
					// through to walking or choosing.
					state = STATE_NOTHING;
					InspectItem();
				}
				else if ( person.targetVert != null )
				{
					state = STATE_NOTHING;
					MoveTowardsTarget();
				}
				else
				{
					state = STATE_NOTHING;
					PickNewActivity();
				}
			}

			// The display refresh runs on every fifth call even when the action is disabled.
			if ( ++_displayCount >= 5 )
			{
				_displayCount = 0;
				// Ladders override everything else, including the shock and jump poses.
				if ( person.currentVert.type == BuildingVert.LADDER )
				{
					person.display.SetLegs(ACTION_CLIMB);
					person.display.SetHands(ACTION_CLIMB);
					return;
				}

				// Facing follows walking direction only while moving faster than 1.
				if ( person.speed > 1 )
					person.display.flipped = ( person.direction == -1 );

				bool calmer = person.Fear < Person.FEAR_NERVOUS;
				person.display.SetFace(Emotion);

				if ( person.isShocked )
				{
					// shockedType 1 to 3 gives sequence names such as "Shocked2".
					person.display.SetMainSequence(ANIMATION_SHOCKED + person.shockedType);
					return;
				}

				if ( person.isJumping )
				{
					person.display.SetMainSequence(ANIMATION_JUMP);
					return;
				}

				person.display.SetMainSequence(ANIMATION_STILL);
				// Speed bands: over 3 counts as running and over 0.5 as walking; settled running
				// speed (3.15 and up) just clears 3, while settled walking speed (1.35 to 1.8)
				// does not.
				if ( person.speed > 3 )
				{
					person.display.SetLegs(ACTION_RUN);
					person.display.SetHands(ACTION_RUN);
				}
				else if ( person.speed > 0.5f )
				{
					person.display.SetLegs(ACTION_WALK);
					if ( state == STATE_TALKING )
						person.display.SetHands(calmer ? ACTION_TALK : ACTION_NERVOUS);
					else
						person.display.SetHands(calmer ? ACTION_WALK : ACTION_NERVOUS);
				}
				else
				{
					person.display.SetLegs(calmer ? ACTION_STAND : ACTION_NERVOUS);
					if ( state == STATE_TALKING ) 
						person.display.SetHands(calmer ? ACTION_TALK : ACTION_NERVOUS);
					else 
						person.display.SetHands(calmer ? ACTION_STAND : ACTION_NERVOUS);
				}
			}
		}

		/// <summary>
		/// Runs the conversation every other call, faces the speaker and keeps moving toward any
		/// target. On every sixteenth of those runs it leaves with chance attention/60, about 1.7%
		/// to 8.3% for attention 1 to 5.
		/// </summary>
		protected void Converse()
		{
			if ( ++_converseCount > 1 )
			{
				_converseCount = 0;
				person.convo.Converse();
				if ( person.convo.personTalking != person )
					person.lookingAt = person.convo.personTalking.position;

				MoveTowardsTarget();

				if ( ++_attentionCheck > 15 )
				{
					_attentionCheck = 0;
					if ( MathsTools.rndf.NextFloat0_1() < person.attention / 60 )
					{
						person.convo.Leave(person);
					}
				}
			}
		}

		/// <summary>
		/// On every 31st call the person stops looking with chance 0.1 + attention/10, which is 0.2
		/// to 0.6 for attention 1 to 5.
		/// </summary>
		protected void InspectItem()
		{
			if ( ++_attentionCheck > 30 )
			{
				_attentionCheck = 0;
				if ( MathsTools.rndf.NextFloat0_1() < 0.1f + person.attention / 10 )
				{
					person.lookingAt = Vector2.Zero;
				}
			}
		}
		/// <summary>
		/// On every 31st call with a bound person, acts with chance curiosity/5, which is 0.8 or
		/// more for curiosity 4 to 8. Two outcomes in three look for a conversation; the third
		/// moves to a new spot or a new room at even odds.
		/// </summary>
		protected virtual void PickNewActivity()
		{
			if ( person != null )
			{
				if ( ++_curiosityCheck > 30 )
				{
					_curiosityCheck = 0;

					float rand = MathsTools.rndf.NextFloat0_1();
					if ( rand < person.curiosity / 5 )
					{
						int rand2 = MathsTools.rnd.Next(3);
						switch ( rand2 )
						{
							case 0:
								person.LookForConversation();
								break;
							case 1:
								person.LookForConversation();
								break;
							case 2:
								if ( MathsTools.rndf.NextFloat0_1() > 0.5f )
								{
									person.PickNewPos();
								}
								else
								{
									person.PickNewRoom();
								}
								break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Accelerates at the running rate along direction with no target, path or bounds checks;
		/// Person.Act removes the person once X leaves -1000 to 1300.
		/// </summary>
		protected void RunOut()
		{
			person.speed += person.runningAccel;
			person.speed *= 0.9f;
			person.currentVertPosition += person.speed * person.direction;
		}

		protected void MoveTowardsTarget()
		{
			if ( person.targetVert != null )
			{
				if ( person.OnLadder )
				{
					person.speed += person.ladderAccel;
				}
				else
				{
					if ( person.Fear >= Person.FEAR_SCARED )
					{
						person.speed += person.runningAccel;
					}
					else
					{
						person.speed += person.walkingAccel;
					}
				}
				// The 0.9 damping caps speed at nine times the per-tick gain.
				person.speed *= 0.9f;

				person.currentVertPosition += person.speed * person.direction * AppMain.timeScale;
			}



			// On the last vert, position is clamped to the vert's ends and anything within 20
			// units counts as arrival, which clears the whole target.
			if ( person.targetPath == null || person.targetPath.next == null )
			{
				if ( person.currentVertPosition < 0 )
				{
					person.currentVertPosition = 0;
					person.speed = 0;
				}
				if ( person.currentVertPosition > person.currentVert.length )
				{
					person.currentVertPosition = person.currentVert.length;
					person.speed = 0;
				}

				float d = person.targetVertPosition - person.currentVertPosition;
				if ( d < 20 && d > -20 )
				{
					person.targetPath = null;
					person.targetVert = null;
					person.targetVertPosition = 0;
					person.speed = 0;
					return;
				}
			}

			else
			{
				// Overshoot past the far end carries onto the next vert, and the loop repeats
				// while the position is still past the end.
				if ( person.currentVertPosition > person.currentVert.length )
				{
					while ( person.currentVertPosition > person.currentVert.length )
					{
						// If the path runs out mid-overshoot, arrival uses a 15-unit window and
						// the position is left past the end.
						if ( person.targetPath == null || person.targetPath.next == null )
						{
							float d = person.targetVertPosition - person.currentVertPosition;
							if ( d < 15 && d > -15 )
							{
								person.targetPath = null;
								person.targetVert = null;
								person.targetVertPosition = 0;
								person.speed = 0;
							}
							break;
						}

						// Leftover distance is first measured from node1. If the next node is
						// node1, direction flips and the distance is mirrored: on a length-100
						// vert, position 108 leaves 8, which becomes 92 on a length-100 next vert
						// headed for node1.
						person.currentVertPosition -= person.currentVert.length;
						person.currentVert = person.targetPath.node.vertLookup[person.targetPath.next.node];
						person.targetPath = person.targetPath.next;
						if ( person.targetPath.node == person.currentVert.node2 ) person.direction = 1;
						else
						{
							person.direction = -1;
							person.currentVertPosition = person.currentVert.length - person.currentVertPosition;
						}
					}
				}

				else if ( person.currentVertPosition < 0 )
				{
					while ( person.currentVertPosition < 0 )
					{
						if ( person.targetPath == null || person.targetPath.next == null )
						{
							float d = person.targetVertPosition - person.currentVertPosition;
							if ( d < 15 && d > -15 )
							{
								person.targetPath = null;
								person.targetVert = null;
								person.targetVertPosition = 0;
								person.speed = 0;
							}
							break;
						}

						// A negative overshoot becomes a positive distance before the same
						// hand-over to the next vert.
						person.currentVertPosition = -person.currentVertPosition;

						person.currentVert = person.targetPath.node.vertLookup[person.targetPath.next.node];
						person.targetPath = person.targetPath.next;
						if ( person.targetPath.node == person.currentVert.node2 ) person.direction = 1;
						else
						{
							person.direction = -1;
							person.currentVertPosition = person.currentVert.length - person.currentVertPosition;
						}
					}
				}
			}

		}
	}
}
