/*
 * Holds one playable building as a scene node, built from a binary data file whose sections are
 * read in a fixed order: room count, background, graph, physics, then hauntables, with people and
 * specials set up afterwards. Textures come in two groups: the building atlas, background and
 * hauntables are loaded in OnEnter and unloaded in OnExit, while people, the ghost list and
 * specials are set up by LoadPermanentTextures. AddChildren stacks the layers in a fixed sequence,
 * and Update runs physics, the subsystems and every ghost each frame, then moves the HUD ghost
 * marker. Dispose unloads textures and returns the physics object to its pool.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;

using Haunter.buildings.graph;
using Haunter.ghosts;
using Haunter.hud;
using Haunter.people;

using HauntTheHouse;

using SFB.core;
using SFB.files;
using SFB.geom;
using SFB.layered;
using SFB.memory;
using SFB.textures;
using SFB.tools;

namespace Haunter.buildings
{
	public class Building : Node
	{
		object _loadKey = new object();
		public Rect camBounds;
		public string buildingName;
		/// <summary>
		/// Caches the camera's horizontal scale; assigning null clears the camera but keeps the
		/// last cached scale.
		/// </summary>
		public GameCam Camera { 
			set {
				camera = value;
				if (camera != null)
				{
					_zoomScale = camera.Scale.X;
				}
			}
		}
		public BuildingPhysics physics;
		public BuildingGraph graph;
		public BuildingBackground background;
		public BuildingHauntables hauntables;
		public BuildingSpecials specials;
		public BuildingPeople people;
		public BuildingStats stats;
		public bool peopleDirty;
		
		// Ghosts
		public LayeredSpriteList ghostSpriteList;
		public List<Ghost> ghostList;
		
		// Rooms
		public Dictionary<int,BuildingRoom> roomLookup;
		public List<BuildingRoom> roomList;
		
		// HUD
		public float hudLeft;
		public float hudWidth;
		
		// Misc Data
		public byte[] groundColour;
		public string[] specialsList;
		
		public volatile float percentLoaded = 0;
		
		public HUD hud;
		public GameCam camera;
		
		public string manVoices;
		public string womVoices;
		public string boyVoices;
		public string girVoices;		
		
		private float _zoomScale = 1.0f;
		
		/// <summary>
		/// voices, when non-empty, must hold four entries in the order man, woman, boy, girl; an
		/// empty array leaves all four null. hudBounds packs the HUD's left and right edges into X
		/// and Y, so (100, 700) gives hudLeft 100 and hudWidth 600.
		/// </summary>
		public Building(string name, BuildingStats stats, Rect camBounds, Vector2 hudBounds, byte[] groundColour, string[] blackBoxes, string[] voices, string[] specialsList)
		{
			this.buildingName = name;
			this.stats = stats;
			this.peopleDirty = true;
			this.camBounds = camBounds; 
			this.groundColour = groundColour;
			this.specialsList = specialsList;
			
			if (voices.Length > 0)
			{
				manVoices = voices[0];
				womVoices = voices[1];
				boyVoices = voices[2];
				girVoices = voices[3];
			}
			
			hudLeft = hudBounds.X;
			hudWidth = hudBounds.Y-hudBounds.X;
			
			// The map is registered under buildingName+"Graphics", the key FixBlackBox, the
			// texture loaders and Dispose look it up by, so it must exist before the black-box
			// loop below.
			TextureManager.AddMap(buildingName+"Graphics","buildings/"+buildingName+"/building",false,false,true);

			for (int i = 0; i < blackBoxes.Length; i ++)
			{
				FixBlackBox(blackBoxes[i]);
			}

			MemoryManager.TraceMemory("Building " + buildingName + " Texture Added");

			
			// Each Setup call consumes its own section of the stream, so their order must match
			// the file. SetupRooms must also come before SetupGraph, because graph nodes add
			// themselves to roomLookup. The room count is a single byte, so at most 255 rooms.
			MemoryStream stream = FileManager.fileSource.GetMemoryStream("buildings/"+buildingName+"/buildingData.bub");
			BinaryReader reader = new BinaryReader(stream);
				byte numRooms = reader.ReadByte();
				SetupRooms(numRooms);
				MemoryManager.TraceMemory("Building " + buildingName + " SetupRooms");
				
				SetupBackground(reader);
				MemoryManager.TraceMemory("Building " + buildingName + " SetupBackground");
				
				SetupGraph(reader);
				MemoryManager.TraceMemory("Building " + buildingName + " SetupGraph");

				SetupPhysics(reader);
				MemoryManager.TraceMemory("Building " + buildingName + " SetupPhysics");

				SetupHauntables(reader);
				MemoryManager.TraceMemory("Building " + buildingName + " SetupHauntables");
			// The stream is closed once the last binary section is read; people and specials are
			// built from stats and specialsList, not from the file.
			reader.Dispose();
			reader = null;
			stream.Dispose();
			stream = null;
			MemoryManager.TraceMemory("Building " + buildingName + " stream.Dispose");

			SetupPeople();
			MemoryManager.TraceMemory("Building " + buildingName + " SetupPeople");
			
			SetupSpecials();	
			MemoryManager.TraceMemory("Building " + buildingName + " SetupSpecials");
		}
		
		/// <summary>
		/// Shrinks the named region's UV rectangle by 2 texels on every side; for a 1024-wide map,
		/// uvPosition.X grows by 2/1024 and uvSize.X shrinks by 4/1024.
		/// </summary>
		public void FixBlackBox(string blackBoxName)
		{
			TextureMap tmap = TextureManager.GetMap(buildingName+"Graphics");
			TexturePosition tpos = tmap.texturePositions[blackBoxName];
			tpos.uvPosition += new Vector2(2f/tmap.size.X,2f/tmap.size.Y);
			tpos.uvSize -= new Vector2(4f/tmap.size.X,4f/tmap.size.Y);
		}
		
		/// <summary>
		/// Also creates ghostSpriteList and ghostList, which AddGhost and Update use, so this must
		/// run before either of them.
		/// </summary>
		public void LoadPermanentTextures()
		{
			if(people != null) people.Load();
			
			SetupGhost();

			if(specials != null) specials.Load();
		}
		/// <summary>
		/// Reloads the building atlas plus background and hauntables; UnloadTemporaryTexture undoes
		/// the same three steps in reverse order.
		/// </summary>
		public void LoadTemporaryTextures()
		{
			TextureManager.GetMap(buildingName+"Graphics").LoadTexture(true);
			if(background != null) background.Load();
			if(hauntables != null) hauntables.Load();
		}
		
		public void UnloadTemporaryTexture()
		{
			if(hauntables != null) hauntables.Unload();
			if(background != null) background.Unload();
			TextureManager.GetMap(buildingName+"Graphics").UnloadTexture();
		}
		
		/// <summary>
		/// Textures are loaded before the layers are attached, so the children have their textures
		/// when they join the node.
		/// </summary>
		public override void OnEnter ()
		{
			base.OnEnter ();
			
			LoadTemporaryTextures();
			MemoryManager.TraceMemory("Building OnEnter LoadTemporaryTextures");
			
			AddChildren();
			MemoryManager.TraceMemory("Building OnEnter AddChildren");
		}
		
		public override void OnExit ()
		{
			base.OnExit();
			
			// Passing false detaches the layers without cleaning them up, so the next OnEnter can
			// add the same objects again.
			RemoveAllChildren(false);
			MemoryManager.TraceMemory("Building OnExit RemoveAllChildren");
			
			UnloadTemporaryTexture();
			MemoryManager.TraceMemory("Building OnExit UnloadTemporaryTexture");
		}
		
		/// <summary>
		/// Textures are unloaded and the atlas released before the owning objects are disposed.
		/// Each field is set to null after it is released, so a second call skips those parts.
		/// Physics goes back to the shared pool filled at startup rather than being destroyed.
		/// </summary>
		public void Dispose()
		{
			if(background != null) background.Unload();
			if(hauntables != null) hauntables.Unload();
			if(specials != null) specials.Unload();
			TextureManager.ReleaseMap(buildingName+"Graphics");
			MemoryManager.TraceMemory("Building  " + buildingName + " Dispose Release Texture");
			if(background != null)background.Dispose();
			background = null;
			MemoryManager.TraceMemory("Building  " + buildingName + " Dispose background.Dispose");
			if(hauntables != null) hauntables.Release();
			hauntables = null;
			MemoryManager.TraceMemory("Building  " + buildingName + " Dispose hauntables.Release");
			if(people != null) people.Dispose();
			people = null;
			MemoryManager.TraceMemory("Building  " + buildingName + " Dispose people.Dispose");
			if(physics != null) BuildingPhysics.ReturnToPool(physics);
			physics = null;
			MemoryManager.TraceMemory("Building  " + buildingName + " Dispose physics.ReleaseScene");
			if(specials != null) specials.Dispose();
			specials = null;
			MemoryManager.TraceMemory("Building  " + buildingName + " Dispose specials.Dispose");
		}
		
		#region Setup Functions
		//////////////////////////
		private void SetupRooms(int numRooms)
		{
			// Room ids run from 1 to numRooms (3 rooms gives ids 1, 2, 3); id 0 is never created,
			// and the graph uses it for exit nodes.
			roomLookup = new Dictionary<int, BuildingRoom>();
			roomList = new List<BuildingRoom>();
			for(int i = 1; i<=numRooms; i++)
			{
				BuildingRoom room = new BuildingRoom(i);
				roomLookup[i] = room;
				roomList.Add(room);
			}
		}
		
		/// <summary>
		/// XML variants of the binary loaders: a null element leaves that part unset.
		/// </summary>
		private void SetupBackground(System.Xml.XmlElement backgroundData)
		{
			if(backgroundData != null)
			{
				background = new BuildingBackground(backgroundData, this);
			}
		}
		
		private void SetupBackground(BinaryReader reader)
		{
			// A length of zero or less means the building has no background, and nothing more is
			// read, so the next section starts right after the Int16.
			int dataLength = reader.ReadInt16();
			if(dataLength > 0)
			{
				background = new BuildingBackground(dataLength, reader, this);
			}
		}
		
		private void SetupGraph(System.Xml.XmlElement graphData)
		{
			if(graphData != null)
			{
				graph = new BuildingGraph(graphData, this);
			}
			
		}
		
		private void SetupGraph(BinaryReader reader)
		{
			int numNodes = reader.ReadByte();
			if(numNodes > 0)
			{
				graph = new BuildingGraph(numNodes, reader, this);
			}
		}
		
		private void SetupPhysics(System.Xml.XmlElement physicsData)
		{
			if(physicsData != null)
			{
				physics = BuildingPhysics.GetFromPool();
				physics.StartScene(physicsData, this);
			}
		}
		
		private void SetupPhysics(BinaryReader reader)
		{
			// All three Int16 counts are always read, so the stream stays aligned; a physics
			// object is taken from the pool only when their sum is positive.
			int numHaunts = reader.ReadInt16();
			int numWalls = reader.ReadInt16();
			int numRooms = reader.ReadInt16();
			if(numHaunts+numWalls+numRooms > 0)
			{
				physics = BuildingPhysics.GetFromPool();
				physics.StartScene(numHaunts, numWalls, numRooms, reader, this);
			}
		}
		
		private void SetupHauntables(System.Xml.XmlElement hauntableData)
		{
			if(hauntableData != null)
			{
				hauntables = new BuildingHauntables(hauntableData, this);
			}
		}
		
		private void SetupHauntables(BinaryReader reader)
		{
			int dataLength = reader.ReadInt16();
			if(dataLength > 0)
			{
				hauntables = new BuildingHauntables(dataLength, reader, this);
			}
		}
		
		private void SetupSpecials()
		{
			if(specialsList != null && specialsList.Length>0)
			{
				specials = new BuildingSpecials(specialsList, this);
			}
		}
		
		private void SetupPeople()
		{
			// A building with no regular people has people left null, and every later use checks
			// for that.
			if(stats.regular > 0)
			{
				people = new BuildingPeople(stats.regular, this);
			}
		}
		
		private void SetupGhost()
		{
			ghostSpriteList = new LayeredSpriteList("ghosts");
			ghostList = new List<Ghost>();
		}
		
		/// <summary>
		/// Adds layers from back to front: background 3, people behind background 2, background 2,
		/// people behind background 1, background 1, hauntables and their active layer, specials,
		/// foreground people, foreground, ghosts, and walls last. Any layer whose owner or layer is
		/// null is skipped, and the rest keep their relative order.
		/// </summary>
		private void AddChildren()
		{		
			// Background 3
			if(background != null && background.background3Layout!=null)
			{
				AddChild(background.background3Layout);
			}
			
			// Person Background 2
			if(people != null && people.background2PersonSpriteList != null)
			{
				AddChild(people.background2PersonSpriteList);
			}

			// Background 2
			if(background != null && background.background2Layout != null)
			{
				AddChild(background.background2Layout);			
			}
			
			// Person Background 1
			if(people != null && people.background1PersonSpriteList != null)
			{
				AddChild(people.background1PersonSpriteList);
			}

			// Background 1
			if(background != null && background.background1Layout != null)
			{
				AddChild(background.background1Layout);			
			}
			
			// Hauntables
			if(hauntables != null && hauntables.hauntableSpriteList != null)
			{
				AddChild(hauntables.hauntableSpriteList);
			}
			
			if(hauntables != null && hauntables.hauntableActiveLayer != null)
			{
				AddChild(hauntables.hauntableActiveLayer);
			}
			
			//specials
			if(specials != null && specials.specialsNode != null)
			{
				AddChild(specials.specialsNode);
			}
			
			// Person Foreground
			if(people != null && people.personSpriteList != null)
			{
				AddChild(people.personSpriteList);
			}
			
			// Foreground
			if(background != null && background.foregroundLayout != null)
			{
				AddChild(background.foregroundLayout);			
			}
			
			// Ghosts
			if(ghostSpriteList != null)
			{
				AddChild(ghostSpriteList);
			}

			// Wall
			if(background != null && background.wallsLayout != null)
			{
				AddChild(background.wallsLayout);
			}

		}
		
		#endregion
		
		#region Ghost Functions
		//////////////////////////
		public void AddGhost(Ghost ghost)
		{
			// The face layer's membership in the sprite list marks a ghost as added, so adding the
			// same ghost twice does nothing.
			if (!ghostSpriteList.layerList.Contains(ghost.faceLayer))
			{
				ghost.AddToList(ghostSpriteList);
				ghost.building = this;
				ghostList.Add(ghost);
			}
		}
		
		public void RemoveGhost(Ghost ghost)
		{
			ghost.RemoveFromList(ghostSpriteList);
			ghost.building = null;
			ghostList.Remove(ghost);
		}
		#endregion
		
		#region Update
		////////////
		public override void Update(float dt)
		{
			base.Update(dt);
			
			if(physics != null)
			{
				// Hauntable and ghost state is pushed into physics before a new simulation step is
				// requested.
				physics.UpdateHauntablesAndGhost();
				physics.RequestSimulate();
			}
			
			if (hauntables!= null) hauntables.Update();
			
			if (specials != null) specials.Update();
			
			if (people != null) people.Update();
			
			if (background != null) background.Update();
			
			// need to copy the list because the Ghosts might call RemoveGhost,
			// otherwise this would throw InvalidOperationExceptions
			Ghost[] tempGhosts = new Ghost[ghostList.Count];
			ghostList.CopyTo(tempGhosts);
			for (int i=0, iE=tempGhosts.Length; i<iE; i++)
			{
				tempGhosts[i].Update();
			}
			
			if ((GhostManager.instance.ghost.building == this) && (hud != null))
			{
				// Maps the ghost's X onto the HUD bar over the camera range widened by half a
				// screen on each side. With camBounds.X 0, Width 1040, screen 960 and the ghost at
				// X 0, this gives 480/2000 = 0.24, and with hudLeft 100 and hudWidth 600 the
				// marker lands at 244.
				float hudPosition = ((GhostManager.instance.ghost.position.X - camBounds.X + AppMain.screenSize.X*0.5f))/(camBounds.Width+AppMain.screenSize.X);
				float hudHintPosition = hudLeft + hudWidth*hudPosition;
				hud.GhostPos = hudHintPosition;
			}
		}
		#endregion
		
		#region Debug
		////////////////
		public void DrawDebug()
		{
		}
		#endregion
		
	}
}
