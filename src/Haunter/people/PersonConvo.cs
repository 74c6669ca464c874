/*
 * Arranges a group of people into a conversation along the talker's edge. Listeners stand at slots
 * spaced _convoDist apart, to the left and right of the talker's position. members and
 * memberPositions are parallel lists, and personTalkingMemberID indexes the talker in both.
 * Converse occasionally changes the talker or where they look. Join and Leave add or remove
 * members and shift the others to close gaps. The conversation breaks up when only one member is
 * left.
 */
using System.Collections.Generic;
using Sce.PlayStation.Core;
using SFB.tools;
using Haunter.people;
using Haunter.buildings.graph;

namespace Haunter.people
{
	public class PersonConvo
	{
		protected const float _convoDist = 70;
		
		public Person personTalking;
		public int personTalkingMemberID;
		
		public List<Person> members;
		public int membersNum;
		
		public List<float> memberPositions;
		
		protected int _convoCount;
		
		protected float _center;
		/// <summary>
		/// Counters start at 1, so the first slot on each side is one spacing away from the center.
		/// </summary>
		protected int _onLeft = 1;
		protected int _onRight = 1;
		
		public BuildingVert vert;

		/// <summary>
		/// Needs at least two members so the talker and listener picks can finish. The ID is preset
		/// to 1 so that, with two members, PickTalker chooses member 0. The talker's own position
		/// is inserted at its index last, which keeps memberPositions in step with members.
		/// </summary>
		public PersonConvo(List<Person> members)
		{
			this.members = members;
			
			membersNum = members.Count;
			
			memberPositions = new List<float>();
			
			personTalkingMemberID = 1;
			
			PickTalker();
			
			vert = personTalking.currentVert;
			_center = personTalking.currentVertPosition;
			
			for(int i = 0; i < membersNum; i++)
			{
				if(i == personTalkingMemberID) continue;
				PickPos(i);
			}
			
			memberPositions.Insert(personTalkingMemberID, _center);
			
			
		}
		
		/// <summary>
		/// The random checks run only once every membersNum calls. Each time there is a 2/300
		/// chance of a new talker and a 5/300 chance of a new gaze. The gaze is a random point
		/// within ±50 of the talker's eyes, or the eyes of a random member, which may be the
		/// talker.
		/// </summary>
		public void Converse()
		{
			if(membersNum > 0)
			{
				if(++_convoCount >= membersNum)
				{
					_convoCount = 0;
					
					if(MathsTools.rndf.NextFloat0_1() < 2f / 300f)
					{
						PickTalker();
					}
					
					if(MathsTools.rndf.NextFloat0_1() < 5f / 300f)
					{
						if(MathsTools.rndf.NextFloat0_1() > 0.5f)
						{
							personTalking.lookingAt = personTalking.EyePosition + MathsTools.rndf.NextVector2(-50, 50);
						}
						else
						{
							personTalking.lookingAt = members.PickRandom().EyePosition;
						}
					}
				}
			}
		}

		public void Join(Person person)
		{
			// Capacity depends on edge length. A 700-long edge gives 700 × 0.9 / 70 = 9, so joins
			// succeed while there are fewer than 9 members. PickPos appends the new position at
			// the matching index.
			if(membersNum < vert.length * 0.9 / _convoDist)
			{
				members.Add(person);
				membersNum++;
				person.convo = this;
				PickPos(membersNum - 1);
			}
		}
		
		/// <summary>
		/// The talker cannot leave. A coin flip picks the side that closes the gap: members before
		/// the leaver move right by about 70 ± 5, or members after it move left. i-- re-checks the
		/// slot the removal shifted. The talker index moves down when an earlier member is removed.
		/// </summary>
		public void Leave(Person person)
		{
			if(person == personTalking) return;
			bool left = MathsTools.FlipCoin();
			
			bool done = false;
			for(int i = 0; i < membersNum; i++)
			{
				
				if(!left && !done)
				{
					memberPositions[i] += _convoDist + MathsTools.rndf.NextFloatMinus1_1() * 5;
					members[i].SetTarget(vert, memberPositions[i]);
				}
				else if(left == true)
				{
					if(done)
					{
						memberPositions[i] -= _convoDist + MathsTools.rndf.NextFloatMinus1_1() * 5;
						members[i].SetTarget(vert, memberPositions[i]);
					}
				}
				
				if(members[i] == person)
				{
					if(memberPositions[i] < _center)
					{
						_onLeft--;
					}
					else if(memberPositions[i] > _center)
					{
						_onRight--;
					}
					
					PersonLeaves(members[i]);
					
					members.RemoveAt(i);
					memberPositions.RemoveAt(i);
					if(i < personTalkingMemberID) personTalkingMemberID--;
					done = true;
					
					membersNum--;
					i--;
				}
			}
			
			if(membersNum == 1)
			{
				PersonLeaves(members[0]);
				
				members.RemoveAt(0);
				membersNum = 0;
			}
			
		}
		
		protected void PersonLeaves(Person person)
		{
			person.convo = null;
			person.lookingAt = Vector2.Zero;
			person.PickNewPos();
		}

		/// <summary>
		/// With two members the talker simply swaps. Otherwise the pick is random and must differ
		/// from the current talker. The talker then looks at a random other member and speaks in a
		/// voice chosen by fear: bored or interested on a coin flip, or nervous from FEAR_NERVOUS
		/// upward.
		/// </summary>
		protected void PickTalker()
		{
			int newID;
			if(membersNum == 2)
			{
				if(personTalkingMemberID == 0) newID = 1;
				else newID = 0;
			}
			else
			{
				newID = MathsTools.rnd.Next(membersNum);
				while(newID == personTalkingMemberID) newID = MathsTools.rnd.Next(membersNum);
			}
			
			personTalkingMemberID = newID;
			
			personTalking = members[personTalkingMemberID];
			
			newID = MathsTools.rnd.Next(membersNum);
			while(newID == personTalkingMemberID) newID = MathsTools.rnd.Next(membersNum);
			
			personTalking.lookingAt = members[newID].EyePosition;
			
			if(personTalking.Fear < Person.FEAR_NERVOUS)
			{
				if(MathsTools.FlipCoin())
				{
					personTalking.voice.ConverseBored(personTalking.VoiceVolume);
				}
				else
				{
					personTalking.voice.ConverseInterested(personTalking.VoiceVolume);
				}
			}
			else
			{
				personTalking.voice.ConverseNervous(personTalking.VoiceVolume);
			}
		}
		
		
		/// <summary>
		/// A member at or right of the center takes the next right slot, _center + _onRight × 70 ±
		/// 10. If that goes past the edge end, they take the next left slot instead, and the left
		/// case mirrors this below 0. With a center of 300, the first right member goes to about
		/// 370 and the next to about 440.
		/// </summary>
		protected void PickPos(int memberID)
		{
			Person p = members[memberID];

			float offset = p.currentVertPosition - _center;
			float pos;

			if(offset >= 0)
			{
				pos = _center + _onRight * _convoDist + (MathsTools.rndf.NextFloatMinus1_1() * 10);
				
				if(pos > vert.length)
				{
					pos = _center - _onLeft * _convoDist + (MathsTools.rndf.NextFloatMinus1_1() * 10);
					_onLeft++;
				}
				else
				{
					_onRight++;
				}
			}
			else
			{
				pos = _center - _onLeft * _convoDist + (MathsTools.rndf.NextFloatMinus1_1() * 10);
				
				if(pos < 0)
				{
					pos = _center + _onRight * _convoDist + (MathsTools.rndf.NextFloatMinus1_1() * 10);
					_onRight++;
				}
				else
				{
					_onLeft++;
				}
			}

			memberPositions.Add(pos);
			p.SetTarget(vert, pos);
		}
	}
}
