/*
 * Owns every person in a building. It places each person on the building graph, runs their
 * per-frame behaviour, and keeps each sprite in the right draw layer. Update first culls people
 * outside the view, then calls Act on each person and fixes their layer. After that it removes
 * people queued by RemovePerson and updates the building stats. Every 30 updates it spreads fear
 * between people who share an edge.
 */
using System;
using System.Collections.Generic;

using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

using Haunter.people;
using Haunter.buildings;
using Haunter.buildings.graph;

using SFB.tools;
using SFB.textures;
using SFB.geom;
using SFB.core;
using SFB.layered;

namespace Haunter.buildings
{
	public class BuildingPeople
	{
		public LayeredSpriteList personSpriteList;
		public LayeredSpriteList background1PersonSpriteList;
		public LayeredSpriteList background2PersonSpriteList;
		
		public Building building;

		public Dictionary<int, Person> personLookup = new Dictionary<int, Person>();
		public List<Person> personList = new List<Person>();
		/// <summary>
		/// RemovePerson only queues people here. They are removed after the foreach in Update, so
		/// personList never changes while it is being iterated.
		/// </summary>
		protected List<Person> _toRemove = new List<Person>();

		private int _influenceCount;
		
		public BuildingPeople(int numPeople, Building building)
		{
			this.building = building;
			
			// Each person is placed on a random edge with roomID 1 or more, and retries stop after
			// 100 attempts with an exception. The start position is a random distance along that
			// edge. personLookup is keyed by creation index.
			for(int p = 0; p < numPeople; p++)
			{
				Person person = new Person(building);
				person.RoomID = 1;
				person.currentVert = building.graph.verts.PickRandom();
				
				int attempt = 100;
				while(attempt-- > 0 && person.currentVert.roomID < 1)
				{
					person.currentVert = building.graph.verts.PickRandom();
				}
				
				if(attempt < 0) throw new System.Exception("While Loop Too Long");
				
				person.currentVertPosition = person.currentVert.length *
					MathsTools.rndf.NextFloat0_1();
					
				personLookup[p] = person;
				personList.Add(person);
			}
		}
		
		/// <summary>
		/// All three lists share the "person" texture. Every display starts in the front list, and
		/// PutPersonInCorrectLayer moves it later if needed.
		/// </summary>
		public void Load()
		{
			TextureInfo peopleTexInfo = TextureManager.GetMap("person").textureInfo;
			personSpriteList = new LayeredSpriteList(peopleTexInfo);
			background1PersonSpriteList = new LayeredSpriteList(peopleTexInfo);
			background2PersonSpriteList = new LayeredSpriteList(peopleTexInfo);
			
			for(int i = 0, c = personList.Count; i < c; i++)
			{
				personList[i].Load();
				personSpriteList.AddLayer(personList[i].display);
			}
		}
		
		public void Dispose()
		{
			for(int i = 0, c = personList.Count; i < c; i++)
			{
				personList[i].Dispose();
			}
			
			// Clears the static animation that all PersonDisplay instances share.
			PersonDisplay.animation = null;
		}
		
		public List<Person> GetPeopleInRoom(int roomID)
		{
			List<Person> peopleInRoom = new List<Person>();
			
			for(int i = 0, c = personList.Count; i < c; i++)
			{
				Person p = personList[i];
				if(p.RoomID == roomID) peopleInRoom.Add(p);
			}
			
			return peopleInRoom;
		}
		
		public List<Person> GetPeopleOnVert(BuildingVert vert)
		{
			List<Person> peopleOnVert = new List<Person>();
			
			for(int i = 0, c = personList.Count; i < c; i++)
			{
				Person p = personList[i];
				if(p.currentVert == vert) peopleOnVert.Add(p);
			}
			
			return peopleOnVert;
		}
		
		public void Update()
		{
			ShowHidePeople();
			
			foreach(Person person in personList)
			{
				person.Act();
				PutPersonInCorrectLayer(person);
			}
			// Each removal counts as jumped or scared depending on isJumping, lowers people and
			// regular, and marks the building's people as dirty. stats is used here without a null
			// check.
			if(_toRemove.Count > 0)
			{
				foreach(Person p in _toRemove)
				{
					personList.Remove(p);
					if(p.display.parent != null) p.display.parent.RemoveLayer(p.display);

					if(p.isJumping) building.stats.jumped++;
					else building.stats.scared++;
					building.stats.people--;
					building.stats.regular--;
					building.peopleDirty = true;
				}
				_toRemove.Clear();
			}

			// Moves each person's fear toward that of everyone on the same edge, by
			// b.influence/200 of the gap. If a has 10, b has 50 and b's influence is 20, a gains
			// 40 × 0.1 = 4 and ends at 14. Updates apply in order, so later pairs see the new
			// values.
			if(++_influenceCount >= 30)
			{
				_influenceCount = 0;
				foreach(Person a in personList)
				{
					foreach(Person b in personList)
					{
						if(a.currentVert == b.currentVert)
						{
							a.Fear += (b.Fear-a.Fear) * b.influence/200f;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// People who are not jumping go behind the building on front stairs (background1) or back
		/// stairs (background2). Everyone else uses the main list.
		/// </summary>
		private void PutPersonInCorrectLayer(Person person)
		{
			if(!person.isJumping && person.currentVert.type == BuildingVert.STAIRS_FRONT)
			{
				if(person.display.parent != background1PersonSpriteList)
				{
					SwapCharacterLayers(person, background1PersonSpriteList);
				}
			}
			else if(!person.isJumping && person.currentVert.type == BuildingVert.STAIRS_BACK)
			{
				if(person.display.parent != background2PersonSpriteList)
				{
					SwapCharacterLayers(person, background2PersonSpriteList);
				}
			}
			else
			{
				if(person.display.parent != personSpriteList)
				{
					SwapCharacterLayers(person, personSpriteList);
				}
			}
		}
		
		public void SwapCharacterLayers(Person person, LayeredSpriteList toLayer)
		{
			// Removes the display only if its parent really lists it, so a parent that is stale or
			// already cleared does not fail.
			if(person.display.parent != null &&
				person.display.parent.layerList.Contains(person.display))
			{
				person.display.parent.RemoveLayer(person.display);
			}
			toLayer.AddLayer(person.display);
		}
		
		public void RemovePerson(Person person)
		{
			_toRemove.Add(person);
		}
		
		/// <summary>
		/// Uses the same screen mapping as the hauntable culling, but with margins of 50
		/// horizontally and 100 vertically.
		/// </summary>
		private void ShowHidePeople()
		{
			if(personList != null && building.camera != null)
			{
				GameCam camera = building.camera;

				Vector2 viewPos = camera.Position.Negate();
				Vector2 screenSz = camera.ScreenSize;
				float scale = camera.Scale.X;
				
				float left = -50;
				float bottom = -100;
				float right = screenSz.X * camera.Scale.X + 50;
				float top = screenSz.Y * camera.Scale.Y + 100;

				for(int i = 0, c = personList.Count; i < c; i++)
				{
					Person p = personList[i];
					
					float px = viewPos.X + p.position.X * scale;
					float py = viewPos.Y + p.position.Y * scale;
					
					if(px < left || py < bottom || px > right || py > top)
					{
						p.display.visible = false;
					}
					else
					{
						p.display.visible = true;
						
					}
				}
			}
		}
	}
}
