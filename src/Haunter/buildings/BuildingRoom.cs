/*
 * Holds one room's id, the graph nodes and edges in it, its hauntable ids and its bounds. All
 * three lists start empty.
 */
using System.Collections.Generic;
using SFB.geom;
using Haunter.buildings.graph;

namespace Haunter.buildings
{
	public class BuildingRoom
	{
		public int roomID;

		public List<BuildingNode> nodes;
		public List<BuildingVert> verts;
		public List<int> hauntableIDs;
		
		public Rect bounds;

		public BuildingRoom(int id)
		{
			roomID = id;
			nodes = new List<BuildingNode>();
			verts = new List<BuildingVert>();
			hauntableIDs = new List<int>();
		}
	}
}
