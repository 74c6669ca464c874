/*
 * Represents the building's walkable graph as edges (BuildingVert) between nodes. Positions are
 * stored as a distance along an edge. BuildingGraphPosition pairs an edge with that distance.
 * Static helpers find the nearest point on a set of edges or pick a random point weighted by edge
 * length.
 */
using System.Collections.Generic;
using Sce.PlayStation.Core;
using SFB.geom;

using SFB.tools;

namespace Haunter.buildings.graph
{
	public class BuildingGraphPosition
	{
		public BuildingVert vert;
		public float position;
		
		public BuildingGraphPosition()
		{
		}
		
		public BuildingGraphPosition(BuildingVert vert, float position)
		{
			this.vert = vert;
			this.position = position;
		}

		public Vector2 GetVector2()
		{
			return vert.GetVector2(position);
		}
	}

	public class BuildingVert
	{
		public const int FLOOR = 1;
		public const int STAIRS_FRONT = 2;
		public const int STAIRS_BACK = 3;
		public const int LADDER = 4;
		public const int TELEPORT = 5;
		
		public BuildingNode node1;
		public BuildingNode node2;

		public Vector2 nodeDiff;

		public float length;
		public float lengthSquared;

		public int type;
		
		public int roomID;

		/// <summary>
		/// An edge takes its nodes' roomID when they match, or -1 when it spans rooms.
		/// lengthSquared is computed before a TELEPORT edge's length is set to 0, so projection
		/// still uses the true geometry.
		/// </summary>
		public BuildingVert(BuildingNode node1, BuildingNode node2, int type)
		{
			this.node1 = node1;
			this.node2 = node2;
			this.type = type;
			
			if(node1.roomID == node2.roomID) roomID = node1.roomID;
			else roomID = -1;
			
			nodeDiff = node2.position - node1.position;
			
			length = nodeDiff.Length();
			lengthSquared = length * length;

			if(type == TELEPORT) length = 0;
		}

		/// <summary>
		/// p is a distance from node1, turned into a fraction. On an edge of length 200, p = 50
		/// gives the point a quarter of the way along.
		/// </summary>
		public Vector2 GetVector2(float p)
		{
			return node1.position.Lerp(node2.position, p / length);
		}

		public Vector2 GetClosestVector2(Vector2 pos)
		{
			Vector2 a = pos - node1.position;
			
			float num = a.Dot(nodeDiff);
			float t = num / lengthSquared;
			if(t < 0f) t = 0f;
			if(t > 1f) t = 1f;
			return node1.position.Lerp(node2.position, t);
		}

		/// <summary>
		/// Projects pos onto the segment, clamps the fraction to the range 0 to 1, and returns the
		/// distance. From (0,0) to (100,0), the point (150,20) gives 15000/10000 = 1.5, which
		/// clamps to 1 and returns 100.
		/// </summary>
		public float GetClosestPosition(Vector2 pos)
		{
			Vector2 a = pos - node1.position;
			
			float num = a.Dot(nodeDiff);
			float t = num / lengthSquared;
			if(t < 0) t = 0;
			if(t > 1) t = 1;
			return t * length;
		}

		/// <summary>
		/// Compares squared distances and keeps the first minimum. An empty list returns a position
		/// whose vert is null.
		/// </summary>
		public static BuildingGraphPosition GetNearestPosition(List<BuildingVert> verts, Vector2 pos)
		{
			BuildingGraphPosition bgp = new BuildingGraphPosition();
			float minDistSq = float.MaxValue;
			
			for(int i = 0, c = verts.Count; i < c; i++)
			{
				BuildingVert vert = verts[i];
				
				float newPos = vert.GetClosestPosition(pos);
				Vector2 vPos = vert.GetVector2(newPos);

				float distSq = (pos - vPos).LengthSquared();
				
				if(distSq < minDistSq)
				{
					minDistSq = distSq;
					bgp.vert = vert;
					bgp.position = newPos;
				}
			}
			
			return bgp;
		}
		
		/// <summary>
		/// Retries random positions up to 100 times, then throws.
		/// </summary>
		public static BuildingGraphPosition GetRandomPositionInRect(List<BuildingVert> verts, Rect rect)
		{
			BuildingGraphPosition bgp = GetRandomPosition(verts);
			
			int attempts = 100;
			while(attempts-- > 0 && !rect.Contains(bgp.GetVector2()))
			{
				bgp = GetRandomPosition(verts);
			}
			
			if(attempts < 0) throw new System.Exception("While Loop Too Long");
			
			return bgp;
		}
		
		/// <summary>
		/// Picks a point uniformly by total length, so zero-length edges add no weight. With
		/// lengths 100 and 300, rand = 250 goes to 150 and then to -150, and adding 300 back gives
		/// position 150 on the second edge. An empty list returns null.
		/// </summary>
		public static BuildingGraphPosition GetRandomPosition(List<BuildingVert> verts)
		{
			float totalLength = 0;
			
			for(int i = 0, c = verts.Count; i < c; i++)
			{
				totalLength += verts[i].length;
			}
			
			float rand = MathsTools.rndf.NextFloat0_1() * totalLength;
			
			for(int i = 0, c = verts.Count; i < c; i++)
			{
				rand -= verts[i].length;
				
				if(rand <= 0)
				{
					rand += verts[i].length;
					return new BuildingGraphPosition(verts[i], rand);
				}
			}

			return null;
		}
	}
}
