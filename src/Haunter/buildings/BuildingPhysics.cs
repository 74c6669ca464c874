/*
 * Builds and runs a 2D physics scene for one building: static walls, non-colliding room areas,
 * hauntable objects and one circular ghost body, loaded either from XML or from a packed 16-bit
 * binary stream. Each record becomes one or more boxes, box shapes are shared by half-size, and
 * multi-box records are merged into compounds whose shape and body ids are kept in dictionaries.
 * After loading, AddHauntable binds game objects to their bodies, and UpdateHauntablesAndGhost
 * pushes the ghost position and hauntable forces in and copies body state back out. Simulation
 * runs inline or on a worker thread, sharing a lock with that update step, and instances are
 * recycled through a static pool.
 */
using System.IO;
using System.Xml;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.Physics2D;

using System.Collections.Generic;
using SFB.geom;
using SFB.tools;
using SFB.memory;
using Haunter.ghosts;
using HauntTheHouse;
using Haunter.hauntables;

namespace Haunter.buildings {
	public class BuildingPhysics : PhysicsScene {
		/// <summary>
		/// Body type codes read by addBody, which sets mass, static state and filters from the
		/// code.
		/// </summary>
		public const int WALL = 1;
		public const int ROOM = 2;
		public const int HAUNTABLE = 3;
		public const int GHOST = 4;
		
		/// <summary>
		/// Keyed by physics id, the load-order index of the hauntable rather than its data id. Each
		/// array lists the boxes of one compound, and index 0 is the body that is positioned and
		/// read back.
		/// </summary>
		public Dictionary<int, uint[]> hauntableShapeIDs;
		public Dictionary<int, uint[]> hauntableBodyIDs;
		/// <summary>
		/// Position of a compound's first body before the record's own x/y was added. AddHauntable
		/// multiplies it by _scale to get the hauntable offset.
		/// </summary>
		public Dictionary<int, Vector2> hauntableCOMs;
		public Dictionary<int, int> hauntableRooms;
		/// <summary>
		/// Holds only hauntables bound through AddHauntable, and UpdateHauntablesAndGhost iterates
		/// just these, so unbound hauntable bodies are simulated but never synced.
		/// </summary>
		private Dictionary<int, Hauntable> _hauntableLookup = new Dictionary<int, Hauntable>();
		
		/// <summary>
		/// Room dictionaries are keyed by the room id from the data, unlike the hauntable ones.
		/// </summary>
		public Dictionary<int, uint[]> roomShapeIDs;
		public Dictionary<int, uint[]> roomBodyIDs;
		public Dictionary<int, Vector2> roomCOMs;

		/// <summary>
		/// Rebuilt on every UpdateHauntablesAndGhost call with the bound hauntables whose bodies
		/// touch the ghost.
		/// </summary>
		public List<Hauntable> overHauntables = new List<Hauntable>();
		
		/// <summary>
		/// Volatile because RunThread polls it from another thread; StopThread clears it to end
		/// that loop.
		/// </summary>
		public volatile bool running = true;
		
		/// <summary>
		/// Maps box half-extents in physics units to a shape slot, so boxes of equal size share one
		/// shape while position and rotation stay per body.
		/// </summary>
		private Dictionary<Vector2,int> _shapeLookup;
		/// <summary>
		/// The list position is the physics id and the value is the hauntable id; AddHauntable
		/// overwrites a matched entry with 0.
		/// </summary>
		private List<int> _hauntableIDs;
		private uint _ghostShapeID;
		private uint _ghostBodyID;
		
		public Building building;
		
		private static List<BuildingPhysics> _pool = new List<BuildingPhysics>();
		/// <summary>
		/// Set by RequestSimulate in threaded mode and consumed by RunThread.
		/// </summary>
		private volatile bool _requested = false;
		/// <summary>
		/// Keeps Simulate on the worker thread and UpdateHauntablesAndGhost from running at the
		/// same time.
		/// </summary>
		private object _lockKey = new object();
		
		/// <summary>
		/// Divides data units into physics units, e.g. x = 250 gives 25.
		/// </summary>
		protected float _scale = 10;
		
		/// <summary>
		/// Used by FillPool; the scene stays empty until StartScene is called.
		/// </summary>
		public BuildingPhysics()
		{
		}
		
		public BuildingPhysics(XmlElement physicsData, Building building) : base()
		{
			MemoryManager.TraceMemory("BuildingPhysics Created");
			this.StartScene(physicsData, building);
		}
		
		/// <summary>
		/// Loads hauntables, then rooms, then walls, then the ghost. Each room id must already be
		/// in building.roomLookup, because AddRoom runs as soon as that room's bodies exist.
		/// </summary>
		public void StartScene(XmlElement physicsXML, Building building)
		{
			this.InitScene();
			MemoryManager.TraceMemory("BuildingPhysics InitScene");
			
			this.SceneMin = new Vector2(-1000, -1000);
			this.SceneMax = new Vector2(1000, 1000);
			this._hauntableIDs = new List<int>();
			this.hauntableShapeIDs = new Dictionary<int, uint[]>();
			this.hauntableBodyIDs = new Dictionary<int, uint[]>();
			this.hauntableCOMs     = new Dictionary<int, Vector2>();
			this.hauntableRooms    = new Dictionary<int, int>();	
			this.roomShapeIDs = new Dictionary<int, uint[]>();
			this.roomBodyIDs = new Dictionary<int, uint[]>();
			this.roomCOMs     = new Dictionary<int, Vector2>();						
			
			// Each of the three section elements must be present, since element [0] of each is
			// dereferenced.
			XmlNodeList hauntablesXML = physicsXML.GetElementsByTagName("physHauntables")[0].ChildNodes;
			XmlNodeList wallsXML      = physicsXML.GetElementsByTagName("physWalls")[0].ChildNodes;
			XmlNodeList roomsXML      = physicsXML.GetElementsByTagName("physRooms")[0].ChildNodes;
			
			int numHaunts = hauntablesXML.Count;
			int numWalls  = wallsXML.Count;
			int numRooms  = roomsXML.Count;
			
			_shapeLookup = new Dictionary<Vector2, int>();
			
			for(var i = 0; i < numHaunts; ++i)
			{
				var hauntXML = hauntablesXML[i];
				var hauntChildrenXML = hauntXML.ChildNodes;
				var id = hauntXML.AttrInt("id");
				// Physics ids count up in load order, e.g. the third hauntable with id 57 gets
				// physics id 2.
				var physicsID = _hauntableIDs.Count;
				_hauntableIDs.Add(id);
				this.hauntableRooms[physicsID] = hauntXML.AttrInt("room");
				
				var pos = new Vector2(0);
				pos.X = hauntXML.AttrFloat("x") / _scale;
				pos.Y = hauntXML.AttrFloat("y") / _scale;
				addCompoundFromXml(hauntChildrenXML, HAUNTABLE, 1, pos, physicsID, hauntableShapeIDs, hauntableBodyIDs, hauntableCOMs);
			}	
			MemoryManager.TraceMemory("BuildingPhysics Added Hauntables");
			
			for(var i = 0; i < numRooms; ++i)
			{
				var roomXML = roomsXML[i];
				var roomChildrenXML = roomXML.ChildNodes;
				var id = roomXML.AttrInt("id");
				var pos = new Vector2(0);
				pos.X = roomXML.AttrFloat("x") / _scale;
				pos.Y = roomXML.AttrFloat("y") / _scale;
				addCompoundFromXml(roomChildrenXML, ROOM, 1, pos, id, roomShapeIDs, roomBodyIDs, roomCOMs);
				this.AddRoom(building.roomLookup[id]);
			}
			MemoryManager.TraceMemory("BuildingPhysics Added Rooms");
			
			for(var i = 0; i < numWalls; ++i)
			{
				var wallXML = wallsXML[i];
				addBoxFromXMl(wallXML, WALL, 1);
			}
			MemoryManager.TraceMemory("BuildingPhysics Added walls");
			
			// add the ghost
			_ghostShapeID = (uint)this.numShape;
			_ghostBodyID = (uint)this.numBody;
			this.addCircleShape((int)this._ghostShapeID, 30 / _scale);
			this.addBody(GHOST, (int)this._ghostBodyID, (int)this._ghostShapeID, new Vector2(0,0), 0, 1);
			MemoryManager.TraceMemory("BuildingPhysics Added Ghost");
		}
		
		/// <summary>
		/// Binary layout reads hauntables, then walls, then rooms, and the caller supplies all
		/// three counts. Positions are signed 16-bit values in twentieths, so raw 500 becomes 25,
		/// then 2.5 after _scale.
		/// </summary>
		public void StartScene(int numHaunts, int numWalls, int numRooms, BinaryReader reader, Building building)
		{
			this.InitScene();
			MemoryManager.TraceMemory("BuildingPhysics InitScene");
			
			this.SceneMin = new Vector2(-1000, -1000);
			this.SceneMax = new Vector2(1000, 1000);
			this._hauntableIDs = new List<int>();
			this.hauntableShapeIDs = new Dictionary<int, uint[]>();
			this.hauntableBodyIDs = new Dictionary<int, uint[]>();
			this.hauntableCOMs     = new Dictionary<int, Vector2>();
			this.hauntableRooms    = new Dictionary<int, int>();	
			this.roomShapeIDs = new Dictionary<int, uint[]>();
			this.roomBodyIDs = new Dictionary<int, uint[]>();
			this.roomCOMs     = new Dictionary<int, Vector2>();						
			
			_shapeLookup = new Dictionary<Vector2, int>();
			
			for(var i = 0; i < numHaunts; ++i)
			{
				var id = reader.ReadInt16();
				var physicsID = _hauntableIDs.Count;
				_hauntableIDs.Add(id);
				
				var pos = new Vector2(0);
				pos.X = (reader.ReadInt16() / 20f) / _scale;
				pos.Y = (reader.ReadInt16() / 20f) / _scale;
				// In this layout the room id follows the position and comes before the box count.
				this.hauntableRooms[physicsID] = reader.ReadInt16();
				
				addCompoundFromBytes(reader, HAUNTABLE, 1, pos, physicsID, hauntableShapeIDs, hauntableBodyIDs, hauntableCOMs);
			}	
			MemoryManager.TraceMemory("BuildingPhysics Added Hauntables");
			
			for(var i = 0; i < numWalls; ++i)
			{
				addBoxFromBytes(reader, WALL, 1);
			}
			MemoryManager.TraceMemory("BuildingPhysics Added walls");
			for(var i = 0; i < numRooms; ++i)
			{
				var id = reader.ReadInt16();
				var pos = new Vector2(0);
				pos.X = (reader.ReadInt16() / 20f) / _scale;
				pos.Y = (reader.ReadInt16() / 20f) / _scale;
				addCompoundFromBytes(reader, ROOM, 1, pos, id, roomShapeIDs, roomBodyIDs, roomCOMs);
				this.AddRoom(building.roomLookup[id]);
			}
			MemoryManager.TraceMemory("BuildingPhysics Added Rooms");
			// add the ghost
			_ghostShapeID = (uint)this.numShape;
			_ghostBodyID = (uint)this.numBody;
			this.addCircleShape((int)this._ghostShapeID, 30 / _scale);
			this.addBody(GHOST, (int)this._ghostBodyID, (int)this._ghostShapeID, new Vector2(0,0), 0, 1);
			MemoryManager.TraceMemory("BuildingPhysics Added Ghost");
			
		}
		
		/// <summary>
		/// After the base release, the arrays are replaced with fixed capacities (250 bodies, 100
		/// shapes, 100 joints) and the counters reset, so the next load fills slots from 0.
		/// </summary>
		public override void ReleaseScene()
		{
			base.ReleaseScene();
			
			_hauntableLookup.Clear();
			overHauntables.Clear();
			
			this.SceneBodies = new PhysicsBody[250];
			this.SceneShapes = new PhysicsShape[100];
			this.SceneJoints = new PhysicsJoint[100];
			this.numBody = 0;
			this.numShape = 0;
			this.numJoint = 0;
			
			this.building = null;
			
			// Resets compoundMap so each of the 250 body indices maps to itself, clearing what
			// MergeBody recorded.
			for(uint i = 0; i < 250; ++i)
			{
				this.compoundMap[(int)i] = i;
			}
		}
		
		/// <summary>
		/// In threaded mode this only raises the flag for RunThread. Otherwise it runs one step of
		/// 1/60 s times timeScale, e.g. timeScale 0.5 gives 1/120 s.
		/// </summary>
		public void RequestSimulate()
		{
			if (AppMain.threadPhysics == true)
			{
				this._requested = true;
				return;
			}
			var zeroVec = Vector2.Zero;
			this.SimDt = (1f/60f) * AppMain.timeScale;
			this.Simulate(-1, ref zeroVec, ref zeroVec);
		}
		
		/// <summary>
		/// Polls continuously without waiting. The flag is cleared before taking the lock, so a
		/// request made during a step starts another step afterwards.
		/// </summary>
		public void RunThread(object p)
		{
			while(running)
			{
				if (this._requested)
				{
					this._requested = false;
					lock (this._lockKey)
					{
						var g = Vector2.Zero;
						this.SimDt = (1f/60f) * AppMain.timeScale;
						this.Simulate(-1, ref g, ref g);
					}
				}
			}
		}
		
		/// <summary>
		/// A step already in progress still completes; the loop exits at its next check of running.
		/// </summary>
		public void StopThread()
		{
			this.running = false;
			this._requested = false;
		}
		
		/// <summary>
		/// Finds the physics id by searching for the hauntable's id, then zeroes that entry. If the
		/// id is absent, IndexOf gives -1 and the list indexer throws ArgumentOutOfRangeException.
		/// </summary>
		public void AddHauntable(Hauntable hauntable)
		{
			hauntable.physicsID = _hauntableIDs.IndexOf(hauntable.hauntableID);
			_hauntableIDs[hauntable.physicsID] = 0;
			_hauntableLookup[hauntable.physicsID] = hauntable;
			
			hauntable.roomID = this.hauntableRooms[hauntable.physicsID];
			hauntable.offset = this.hauntableCOMs[hauntable.physicsID] * _scale;
			foreach(var bodyID in this.hauntableBodyIDs[hauntable.physicsID])
			{
				var body = this.sceneBodies[bodyID];
				// These settings apply to every body of the compound, not just the first.
				if (hauntable.moveType == Hauntable.MOVE_NONE)
				{
					body.mass = 1.0E+37f;
					body.SetBodyStatic();
				}
				if (hauntable.isSolid == false)
				{
					body.GroupFilter = 2; // doesn't collide with ghost
				}
				if (hauntable.moveType == Hauntable.MOVE_SWING)
				{
					// The joint fixes the body to the first body of its room, pivoting at the body
					// position minus the offset converted back to physics units.
					this.addSwingJoint((int)bodyID, (int)roomBodyIDs[hauntable.roomID][0], body.position - hauntable.offset / _scale);
					// For swinging hauntables this overrides the group 2 set just above for
					// non-solid ones.
					body.GroupFilter = 1;
				}
			}
		}
		
		/// <summary>
		/// Room bounds are the union of the AABBs of the room's bodies, scaled back to data units
		/// by multiplying X, Y, Width and Height by _scale.
		/// </summary>
		public void AddRoom(BuildingRoom room)
		{
			uint[] bodyIDs = roomBodyIDs[room.roomID];
			PhysicsBody body = this.SceneBodies[bodyIDs[0]];
			Rect roomBounds = new Rect(body.AabbMin, body.AabbMax);
			for(int i = 1, il = bodyIDs.Length; i < il; ++i)
			{
				body = this.SceneBodies[bodyIDs[i]];
				roomBounds.Union(body.AabbMin, body.AabbMax);
			}
			roomBounds.X *= _scale;
			roomBounds.Y *= _scale;
			roomBounds.Width *= _scale;
			roomBounds.Height *= _scale;
			room.bounds = roomBounds;
		}
		
		public void UpdateHauntablesAndGhost()
		{
			// Holds the simulation lock so body state cannot change while it is read and written.
			lock (this._lockKey)
			{
				var ghostBody = this.sceneBodies[this._ghostBodyID];
				ghostBody.Position = GhostManager.instance.ghost.position / _scale;
				
				overHauntables.Clear();
				foreach(var hauntPair in this._hauntableLookup)
				{
					int hauntID = hauntPair.Key;
					Hauntable hauntable = hauntPair.Value;
					// Only the compound's first body is read, moved or tested for contact.
					uint bodyID = hauntableBodyIDs[hauntID][0];
					PhysicsBody body = this.sceneBodies[bodyID];
					// Side-moving hauntables have their rotation and spin cleared every frame,
					// before the state is copied out.
					if (hauntable.moveType == Hauntable.MOVE_SIDE)
					{
						body.AngularVelocity = 0;
						body.Rotation = 0;
					}
					
					hauntable.position = body.position * _scale;
					hauntable.velocity = body.velocity * _scale;
					hauntable.rotation = body.rotation;
					// A sleeping body is woken only while the hauntable applies a nonzero force.
					if (body.Sleep == true && hauntable.force.Length() > 0)
					{
						body.Sleep = false;
						body.SleepCount = 0;
						body.acceleration += body.force.Divide(body.mass);
						body.velocity += body.acceleration;
					}
					body.force += hauntable.force;
					// Velocity is zeroed after the force is added, so a haunting object keeps its
					// position for this frame.
					if (hauntable.isHaunting)
					{
						body.velocity.X = 0;
						body.velocity.Y = 0;
					}
					hauntable.UpdateGraphics();
					if (this.IsHauntableCollidingWithGhost(hauntID))
					{
						overHauntables.Add(hauntable);
					}
				}
			}
		}
		
		/// <summary>
		/// Returns true if any body of the compound has a contact with the ghost body; with ||, the
		/// remaining queries are skipped once one is found.
		/// </summary>
		private bool IsHauntableCollidingWithGhost(int physicsID)
		{
			uint[] ids = hauntableBodyIDs[physicsID];
			bool colliding = false;
			for(int i = 0; i < ids.Length; ++i)
			{
				colliding = colliding || this.QueryContact(ids[i], _ghostBodyID);
			}
			return colliding;
		}
		
		protected uint[][] addCompoundFromXml(XmlNodeList boxListXml,
		                                      int bodyType,
											  float mass,
		                                      Vector2 position,
											  int id,
											  Dictionary<int, uint[]> shapeIDsList,
		                                      Dictionary<int, uint[]> bodyIDsList,
											  Dictionary<int, Vector2> COMs)
		{
			var ids = this.addCompoundFromXml(boxListXml, bodyType, mass);
			var shapeIDs = ids[0];
			var bodyIDs = ids[1];
			shapeIDsList[id] = shapeIDs;
			bodyIDsList[id] = bodyIDs;
			// The first body's position is stored before the record position is added to it, so
			// the COM is relative to the record origin. With zero boxes, bodyIDs[0] throws
			// IndexOutOfRangeException.
			COMs[id] = sceneBodies[bodyIDs[0]].position;
			sceneBodies[bodyIDs[0]].Position += position;		
			return ids;
		}
		
		/// <summary>
		/// Each child node becomes one box body. Returns {shapeIDs, bodyIDs}; shape ids may repeat
		/// because shapes are shared.
		/// </summary>
		protected uint[][] addCompoundFromXml(XmlNodeList boxListXml,
		                                      int bodyType,
											  float mass)
		{
			var num = boxListXml.Count;
			var shapeIDs = new uint[num];
			var bodyIDs  = new uint[num];
			for (var i = 0; i < num; ++i)
			{
				XmlNode boxXML = boxListXml[i];
				var ids = this.addBoxFromXMl(boxXML, bodyType, mass);
				shapeIDs[i] = ids[0];
				bodyIDs[i] = ids[1];
			}
			
			if (num > 1)
			{
				PhysicsBody.MergeBody(this.sceneBodies, bodyIDs, (uint)num, this.sceneShapes, this.compoundMap, false);					
			}
			
			return new uint[][]{shapeIDs, bodyIDs};
		}
		
		/// <summary>
		/// x and y give the body position. Width and height are halved for the shape, e.g. w = 40
		/// and h = 20 give half-size (2, 1). The "r" value is used without scaling.
		/// </summary>
		protected uint[] addBoxFromXMl(XmlNode boxXML, int bodyType, float mass)
		{
			float x = boxXML.AttrFloat("x") / _scale;
			float y = boxXML.AttrFloat("y") / _scale;
			float width = boxXML.AttrFloat("w") / _scale;
			float height = boxXML.AttrFloat("h") / _scale;
			float rotation = boxXML.AttrFloat("r");
			
			var boxSize = new Vector2(width * 0.5f, height * 0.5f);				
			int shapeID;
			if (this._shapeLookup.ContainsKey(boxSize))
			{
				shapeID = this._shapeLookup[boxSize];
			} else
			{
				// A new shape takes the next free slot, and addBoxShape advances numShape.
				shapeID = this.numShape;
				this._shapeLookup[boxSize] = shapeID;
				addBoxShape(shapeID, boxSize);
			}
			
			var bodyID = this.numBody;
			addBody(bodyType, bodyID, shapeID, new Vector2(x, y), rotation, mass);
			
			return new uint[]{(uint)shapeID, (uint)bodyID};
		}
		
		protected uint[][] addCompoundFromBytes(BinaryReader reader,
		                                      int bodyType,
											  float mass,
		                                      Vector2 position,
											  int id,
											  Dictionary<int, uint[]> shapeIDsList,
		                                      Dictionary<int, uint[]> bodyIDsList,
											  Dictionary<int, Vector2> COMs)
		{
			var ids = this.addCompoundFromBytes(reader, bodyType, mass);
			var shapeIDs = ids[0];
			var bodyIDs = ids[1];
			shapeIDsList[id] = shapeIDs;
			bodyIDsList[id] = bodyIDs;
			COMs[id] = sceneBodies[bodyIDs[0]].position;
			sceneBodies[bodyIDs[0]].Position += position;		
			return ids;
		}
		
		protected uint[][] addCompoundFromBytes(BinaryReader reader,
		                                      int bodyType,
											  float mass)
		{
			// The box count is a 16-bit value read from the stream before the boxes.
			var num = reader.ReadInt16();
			var shapeIDs = new uint[num];
			var bodyIDs  = new uint[num];
			for (var i = 0; i < num; ++i)
			{
				var ids = this.addBoxFromBytes(reader, bodyType, mass);
				shapeIDs[i] = ids[0];
				bodyIDs[i] = ids[1];
			}
			
			if (num > 1)
			{
				PhysicsBody.MergeBody(this.sceneBodies, bodyIDs, (uint)num, this.sceneShapes, this.compoundMap, false);					
			}
			
			return new uint[][]{shapeIDs, bodyIDs};
		}
		
		protected uint[] addBoxFromBytes(BinaryReader reader, int bodyType, float mass)
		{
			float x = (reader.ReadInt16() / 20f) / _scale;
			float y = (reader.ReadInt16() / 20f) / _scale;
			float width = (reader.ReadInt16() / 20f) / _scale;
			float height = (reader.ReadInt16() / 20f) / _scale;
			// Rotation is read in thousandths and is also divided by _scale, e.g. raw 1571 gives
			// 0.1571.
			float rotation = (reader.ReadInt16() / 1000f) / _scale;
			
			var boxSize = new Vector2(width * 0.5f, height * 0.5f);				
			int shapeID;
			if (this._shapeLookup.ContainsKey(boxSize))
			{
				shapeID = this._shapeLookup[boxSize];
			} else
			{
				shapeID = this.numShape;
				this._shapeLookup[boxSize] = shapeID;
				addBoxShape(shapeID, boxSize);
			}
			
			var bodyID = this.numBody;
			addBody(bodyType, bodyID, shapeID, new Vector2(x, y), rotation, mass);
			return new uint[]{(uint)shapeID, (uint)bodyID};
		}
		
		/// <summary>
		/// numShape is incremented whatever slot is passed, so callers pass numShape to keep the
		/// two in step.
		/// </summary>
		protected void addCircleShape(int shapeID, float radius)
		{			
			this.sceneShapes[shapeID] = new PhysicsShape(radius);
			numShape++;
		}
		
		protected void addBoxShape(int shapeID, Vector2 boxSize)
		{			
			this.sceneShapes[shapeID] = new PhysicsShape(boxSize);
			numShape++;
		}
		
		/// <summary>
		/// Builds a four-vertex polygon box shifted by -offset and marks the shape with hint 1.
		/// </summary>
		protected void addBoxShape(int shapeID, Vector2 boxSize, Vector2 offset)
		{
			var vertex = new Vector2[]{
				-offset + new Vector2(-boxSize.X, -boxSize.Y),
				-offset + new Vector2(boxSize.X, -boxSize.Y),
				-offset + new Vector2(boxSize.X, boxSize.Y),
				-offset + new Vector2(-boxSize.X, boxSize.Y)				
			};
			this.sceneShapes[shapeID] = new PhysicsShape(vertex, 4);			this.sceneShapes[shapeID].hint = 1;
			numShape++;
		}
		
		/// <summary>
		/// HAUNTABLE keeps the given mass, while WALL and ROOM override it to act as static bodies.
		/// Type codes outside the four constants get no extra settings.
		/// </summary>
		protected void addBody(int bodyType, int bodyID, int shapeID, Vector2 position, float rotation, float mass)
		{
			var body = new PhysicsBody(this.sceneShapes[shapeID], mass);
			body.position = position;
			body.rotation = rotation;
			body.shapeIndex = (uint)shapeID;
			switch(bodyType)
			{
				case WALL:
					body.mass = 1.0E+37f; // max mass
					body.SetBodyStatic();
					body.GroupFilter = 1;
					break;
				case ROOM:
					body.mass = 1.0E+37f; // max mass
					body.SetBodyStatic();
					body.CollisionFilter = 0; // doesn't collide with anything
					body.GroupFilter = 0; // doesn't collide with ghost
					break;
				case HAUNTABLE:
					body.CollisionFilter = 0; // don't collide with outside walls, only houses walls
					body.GroupFilter = 1; // collide with only ghost
					break;
				case GHOST:
					body.SetBodyTrigger(); // collides with just bodies in collector group
					break;
			}
			
			sceneBodies[bodyID] = body;
			numBody++;
		}
		
		/// <summary>
		/// Adds a joint at pivot between fixTo and body, with axis limits set and the angle limited
		/// to -70..70 degrees.
		/// </summary>
		protected void addSwingJoint(int bodyID, int fixToID, Vector2 pivot)
		{
			var body = this.sceneBodies[bodyID];
			var fixTo = this.sceneBodies[fixToID];
			this.sceneJoints[numJoint] = new PhysicsJoint(fixTo, body, pivot, (uint)fixToID, (uint)bodyID);
			this.sceneJoints[numJoint].axis1Lim = new Vector2(1, 0);
			this.sceneJoints[numJoint].axis2Lim = new Vector2(0, 1);
			this.sceneJoints[numJoint].angleLim = 1;
			this.sceneJoints[numJoint].angleLower =  PhysicsUtility.GetRadian(-70.0f);
			this.sceneJoints[numJoint].angleUpper =  PhysicsUtility.GetRadian(70.0f);
			numJoint++;
		}
		
		// ===========
		// = Statics =
		// ===========
		public static void FillPool(int num)
		{			
			// Only tops the pool up to num and never shrinks it.
			for(var i = _pool.Count; i < num; ++i)
			{
				_pool.Add(new BuildingPhysics());
			}
		}
		
		public static BuildingPhysics GetFromPool()
		{
			// Takes the most recently returned instance; an empty pool throws
			// ArgumentOutOfRangeException.
			var phys = _pool[_pool.Count - 1];
			_pool.RemoveAt(_pool.Count - 1);
			return phys;
		}
		
		public static void ReturnToPool(BuildingPhysics phys)
		{
			// The scene is released before pooling, so a pooled instance holds empty arrays and
			// zero counters until StartScene.
			phys.ReleaseScene();
			_pool.Add(phys);
		}
	}
}
