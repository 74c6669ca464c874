/*
 * Builds the hauntable objects for one building from either an XML description or a binary stream,
 * then manages their graphics and their visibility on screen. Each entry in the data describes one
 * type of hauntable, and the type is repeated for its instance count. Every instance is registered
 * with the building's physics and is stored both in a flat list and in a list grouped by room.
 * Load and Unload drive the hauntables' graphics. Update hides unhaunted hauntables that are well
 * outside the camera view. GetOverHauntable picks the one the ghost is over, using the physics
 * list of overlapped hauntables.
 */
using System.Xml;
using System.IO;
using System.Collections.Generic;

using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;

using SFB.textures;
using SFB.geom;
using SFB.tools;
using SFB.core;

using Haunter.hauntables;
using Haunter.ghosts;

namespace Haunter.buildings
{
	public class BuildingHauntables
	{
		public Building building;
		
		public List<Hauntable> hauntableList = new List<Hauntable>();
		/// <summary>
		/// Groups hauntables by roomID, which is read after physics.AddHauntable has been called. A
		/// list is created the first time a room appears.
		/// </summary>
		public Dictionary<int, List<Hauntable>> hauntablesByRoomLookup = new Dictionary<int, List<Hauntable>>();
		
		public TextureSpriteList hauntableSpriteList;
		public Node hauntableActiveLayer;

		public bool enabled = true;

		public BuildingHauntables(XmlElement hauntableData, Building building)
		{
			this.building = building;
			
			XmlNodeList hauntables = hauntableData.GetElementsByTagName("hauntable");
			int numTypes = hauntables.Count;
			
			for(int i = 0; i < numTypes; i++)
			{
				XmlNode hauntableNode = hauntables[i];
				
				string name = hauntableNode.AttrString("name");
				int type = hauntableNode.AttrInt("id");
				int numInstances = hauntableNode.AttrInt("instances");
				Vector2 center = new Vector2(hauntableNode.AttrFloat("cx"), hauntableNode.AttrFloat("cy"));
				
				int moveType = hauntableNode.AttrInt("move");
				float moveStrength = hauntableNode.AttrFloat("moveStrength");
				string moveSound =  hauntableNode.AttrString("moveSound");
				
				bool isSolid = hauntableNode.AttrInt("solid") == 1;

				for(int a = 0; a < numInstances; a++)
				{
					// Each instance gets its own Hauntable, and its powers are parsed again from
					// the XML, so instances share no power objects.
					Hauntable hauntable = new Hauntable(type, name, building.buildingName);
					hauntable.center = center;
					hauntable.moveType = moveType;
					hauntable.moveStrength = moveStrength;
					hauntable.moveSound = "sfx/hauntables mono/" + moveSound;
					hauntable.isSolid = isSolid;
					
					// ChildNodes counts every child node, so hauntsTotal grows by that count, plus
					// one more when the hauntable can move.
					XmlNodeList powerNodes = hauntableNode.ChildNodes;
					int numPowers = powerNodes.Count;
					
					int powerID = 0;
					if(building.stats != null)
					{
						building.stats.hauntsTotal += numPowers;
						if(hauntable.moveType != Hauntable.MOVE_NONE) building.stats.hauntsTotal++;
					}
					
					// Adds powers in id order 1, 2, 3 and so on, whatever their order in the XML.
					// Each pass scans all children for the next id, and a pass that adds nothing
					// ends the loop. For children with ids 2, 1, 3, the first pass adds 1, and the
					// second pass adds 2 and then 3.
					while (powerID < numPowers)
					{
						int powersFound = powerID;
						for(int j = 0; j < numPowers; j++)
						{
							XmlNode powerNode = powerNodes[j];
							int id = powerNode.AttrInt("id");

							if(id == powerID + 1)
							{
								hauntable.haunting.powers.Add(new HauntPower(powerNode));
								powerID++;
							}
						}
						if(powersFound == powerID) break;
					}
					
					hauntable.building = building;
					
					building.physics.AddHauntable(hauntable);

					hauntableList.Add(hauntable);
					if(!hauntablesByRoomLookup.ContainsKey(hauntable.roomID))
					{
						hauntablesByRoomLookup[hauntable.roomID] = new List<Hauntable>();
					}
					hauntablesByRoomLookup[hauntable.roomID].Add(hauntable);
				}
			}
		}

		/// <summary>
		/// Reads numHaunts records in this order: type, count, name, move type, solid flag, move
		/// strength as a whole byte, sound name, one skipped byte, center X and Y as Int16, the
		/// power count, and then each power as an id byte followed by its own data.
		/// </summary>
		public BuildingHauntables(int numHaunts, BinaryReader reader, Building building)
		{
			this.building = building;
			
			for(int a = 0; a < numHaunts; a++)
			{
				int type = reader.ReadByte();
				int numInstances = reader.ReadByte();
				string name = reader.ReadString();

				int moveType = reader.ReadByte();
				bool isSolid = reader.ReadByte() == 1;
				
				float moveStrength = reader.ReadByte();
				string moveSound =  reader.ReadString();
				
				reader.ReadByte();

				Vector2 center = new Vector2(0);
				center.X = reader.ReadInt16();
				center.Y = reader.ReadInt16();
				
				int numPowers = reader.ReadInt16();
				
				// Has numPowers + 1 slots so that power ids can index it directly. Slot 0 stays
				// null.
				List<HauntPower> powers = new List<HauntPower>();
				for(int i = 0; i <= numPowers; i++)
				{
					powers.Add(null);
				}
				
				// Ids must be 1 to numPowers, each appearing once. An id outside that range
				// throws, and a missing id leaves a null slot, which fails when it is copied
				// below.
				for(int i = 0; i < numPowers; i++)
				{
					int id = reader.ReadByte();
					powers[id] = new HauntPower(id, reader);
				}
				
				for(int i = 0; i < numInstances; i++)
				{
					Hauntable hauntable = new Hauntable(type, name, building.buildingName);
					hauntable.center = center;
					hauntable.moveType = moveType;
					hauntable.moveStrength = moveStrength;
					hauntable.moveSound = "sfx/hauntables mono/" + moveSound;
					hauntable.isSolid = isSolid;
					
					if(building.stats != null) 
					{
						building.stats.hauntsTotal += numPowers;
						if(hauntable.moveType != Hauntable.MOVE_NONE) building.stats.hauntsTotal++;
					}
					
					for(int j = 0; j < numPowers; j++)
					{
						hauntable.haunting.powers.Add(null);
					}
					
					// Copies the shared parsed power for each instance, shifting id j+1 down to
					// list index j.
					for(int j = 0; j < numPowers; j++)
					{
						hauntable.haunting.powers[j] = powers[j+1].Copy();
					}
					
					hauntable.building = building;
					building.physics.AddHauntable(hauntable);

					hauntableList.Add(hauntable);
					if(!hauntablesByRoomLookup.ContainsKey(hauntable.roomID))
					{
						hauntablesByRoomLookup[hauntable.roomID] = new List<Hauntable>();
					}
					hauntablesByRoomLookup[hauntable.roomID].Add(hauntable);
				}
			}
		}
		
		/// <summary>
		/// Every hauntable's unhaunted graphic goes into one sprite list that uses the building's
		/// "&lt;buildingName&gt;Graphics" texture map, which must already be registered with
		/// TextureManager.
		/// </summary>
		public void Load()
		{
			hauntableActiveLayer = new Node();
			
			TextureMap map = TextureManager.GetMap(building.buildingName + "Graphics");
			hauntableSpriteList = new TextureSpriteList(map.textureInfo);
			
			for(int i = 0, c = hauntableList.Count; i < c; i++)
			{
				Hauntable hauntable = hauntableList[i];
				hauntable.Load();
				hauntableSpriteList.AddChild(hauntable.unhauntedGraphic);
			}
		}
		
		public void Unload()
		{
			hauntableSpriteList = null;
			
			for(int i = 0, c = hauntableList.Count; i < c; i++)
			{
				Hauntable hauntable = hauntableList[i];
				hauntable.Unload();
			}
		}
		
		/// <summary>
		/// Sets hauntableList to null after releasing, so any later Load, Unload or
		/// GetOverHauntable would fail. ShowHideHauntables checks for null and skips.
		/// </summary>
		public void Release()
		{
			for(int i = 0, c = hauntableList.Count; i < c; i++)
			{
				Hauntable hauntable = hauntableList[i];
				hauntable.Release();
			}
			
			hauntableList = null;
		}

		#region update
		public void Update()
		{
			ShowHideHauntables();
		}
		
		/// <summary>
		/// Returns null when disabled or when nothing is overlapped. A single overlap is returned
		/// without any distance check. Otherwise it returns the hauntable nearest the ghost by
		/// squared distance, and the first one wins a tie.
		/// </summary>
		public Hauntable GetOverHauntable()
		{
			if(!enabled) return null;
			
			if(building.physics.overHauntables.Count == 0) return null;
			if(building.physics.overHauntables.Count == 1) return building.physics.overHauntables[0];
			
			Hauntable closest = null;
			float closestDistSq = float.MaxValue;
			
			for(int i = 0, c = building.physics.overHauntables.Count; i < c;  i++)
			{
				Hauntable h = building.physics.overHauntables[i];
				float distSq = (h.position - GhostManager.instance.ghost.position).LengthSquared();

				if(distSq < closestDistSq) 
				{
					closest = h;
					closestDistSq = distSq;
				}
			}
			
			return closest;
		}

		/// <summary>
		/// Screen position is the negated camera position plus the world position times Scale.X,
		/// used for both axes. The margin is 200 on every side. With a screen 960 wide at scale 1,
		/// anything with X between -200 and 1160 stays visible. Haunted hauntables are left as they
		/// are.
		/// </summary>
		private void ShowHideHauntables()
		{
			if(hauntableList != null && building.camera != null)
			{
				GameCam camera = building.camera;

				Vector2 viewPos = camera.Position.Negate();
				Vector2 screenSz = camera.ScreenSize;
				float scale = camera.Scale.X;
				
				float left = -200;
				float bottom = -200;
				float right = screenSz.X * camera.Scale.X + 200;
				float top = screenSz.Y * camera.Scale.Y + 200;

				for(int i = 0, c = hauntableList.Count; i < c; i++)
				{
					Hauntable h = hauntableList[i];
					if(!h.isHaunted)
					{
						float px = viewPos.X + h.position.X * scale;
						float py = viewPos.Y + h.position.Y * scale;
						
						if(px < left || py < bottom || px > right || py > top)
						{
							h.unhauntedGraphic.Visible = false;
						}
						else
						{
							h.unhauntedGraphic.Visible = true;
						}
					}
				}
			}
		}
		#endregion
	}
}
