/*
 * Holds up to five layered layouts for a building (walls, foreground and three room backgrounds)
 * and loads, unloads and animates them. They are built either from XML child nodes matched by
 * their name attribute or read in sequence from a binary stream. Load also picks a random starting
 * frame for the foreground window variables, and Update advances those windows every second call.
 */
using System.IO;
using System.Xml;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using SFB.layout;
using SFB.textures;
using SFB.core;
using SFB.tools;
using Haunter.ghosts;

namespace Haunter.buildings
{
	public class BuildingBackground
	{
		public Layout wallsLayout;
		public Layout foregroundLayout;
		public Layout background1Layout;
		public Layout background2Layout;
		public Layout background3Layout;
		
		GameCam _camera;
		public Building building;
		
		bool _animFlip;

		/// <summary>
		/// Child nodes whose name matches none of the five cases are ignored, and their layout
		/// field stays null.
		/// </summary>
		public BuildingBackground (XmlElement backgroundData, Building building)
		{
			this.building = building;
			_camera = building.camera;
			
			XmlNodeList list = backgroundData.ChildNodes;
			for (int a = 0; a < list.Count; a++) {
				XmlNode node = list[a];
				string name = node.AttrString ("name");
				if (name == "walls") {
					wallsLayout = new Layout (node, building.buildingName + "Graphics");
				}
				else if (name == "foreground") {
					foregroundLayout = new Layout (node, building.buildingName + "Graphics");
				}
				else if (name == "rooms") {
					background1Layout = new Layout (node, building.buildingName + "Graphics");
				}
				else if (name == "roomsBG") {
					background2Layout = new Layout (node, building.buildingName + "Graphics");
				}
				else if (name == "roomsBG2") {
					background3Layout = new Layout (node, building.buildingName + "Graphics");
				}
			}
		}
		
		public BuildingBackground(int numBackgrounds, BinaryReader reader, Building building)
		{
			this.building = building;
			_camera = building.camera;
			
			for (int a = 0; a < numBackgrounds; a++) {
				// Layouts are read in reverse order: with 5 the stream holds roomsBG2, roomsBG,
				// rooms, foreground, walls. Values of t above 5 create no layout.
				int t = numBackgrounds-a;
				// With exactly two layouts the first one read is rooms, not foreground, so
				// foregroundLayout stays null and the stream order is rooms then walls.
				if (numBackgrounds == 2 && t == 2) t = 3;
				if (t == 1) {
					wallsLayout = new Layout (reader, building.buildingName + "Graphics");
				}
				else if (t == 2) {
					foregroundLayout = new Layout (reader, building.buildingName + "Graphics");
				}
				else if (t == 3) {
					background1Layout = new Layout (reader, building.buildingName + "Graphics");
				}
				else if (t == 4) {
					background2Layout = new Layout (reader, building.buildingName + "Graphics");
				}
				else if (t == 5) {
					background3Layout = new Layout (reader, building.buildingName + "Graphics");
				}
			}
		}
		
		/// <summary>
		/// Every layout is optional and null-checked. The window variables can only be set after
		/// the foreground has been loaded.
		/// </summary>
		public void Load()
		{
			if (wallsLayout != null) wallsLayout.Load ();
			if (foregroundLayout != null) foregroundLayout.Load ();
			if (background1Layout != null) background1Layout.Load ();
			if (background2Layout != null) background2Layout.Load ();
			if (background3Layout != null) background3Layout.Load ();
			
			if (foregroundLayout != null) {
				if (foregroundLayout.HasVariable ("$window1"))
					foregroundLayout.SetVariable ("$window1", 1+MathsTools.rnd.Next (20));
				if (foregroundLayout.HasVariable ("$window2"))
					foregroundLayout.SetVariable ("$window2", 1+MathsTools.rnd.Next (20));
				if (foregroundLayout.HasVariable ("$window3"))
					foregroundLayout.SetVariable ("$window3", 1+MathsTools.rnd.Next (20));
			}
		}
		
		public void Unload()
		{
			if (wallsLayout != null) wallsLayout.Unload ();
			if (foregroundLayout != null) foregroundLayout.Unload ();
			if (background1Layout != null) background1Layout.Unload ();
			if (background2Layout != null) background2Layout.Unload ();
			if (background3Layout != null) background3Layout.Unload ();
		}
		
		public void Dispose()
		{
			wallsLayout = null;
			foregroundLayout = null;
			background1Layout = null;
			background2Layout = null;
			background3Layout = null;
		}
		
		public void Update()
		{
			// Toggles on each call, so the windows step one frame on every second Update.
			_animFlip = !_animFlip;
			if (foregroundLayout != null) {
			if (_animFlip)
			{
				if (foregroundLayout.HasVariable ("$window1"))
				 foregroundLayout.SetVariableNextFrame ("$window1");
				if (foregroundLayout.HasVariable ("$window2"))
				 foregroundLayout.SetVariableNextFrame ("$window2");
				if (foregroundLayout.HasVariable ("$window3"))
				foregroundLayout.SetVariableNextFrame ("$window3");
			}
			}
		}
	}
}
