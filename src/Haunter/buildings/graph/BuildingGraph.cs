/*
 * Builds a walkable graph of nodes joined by edges (verts) from XML or packed binary data,
 * registering each node and edge with its room or with the exit lists, and finds routes across it.
 * Every edge is stored on both endpoints and in each endpoint's vertLookup, keyed by the
 * neighbour. The edge-based FindPath snaps the start and goal positions to edge endpoints and runs
 * a lowest-cost-first search with no heuristic term over edge lengths. It then trims or extends
 * the route so it runs along the goal edge. Routes come back as doubly linked BuildingPath chains.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

using SFB.tools;

using HauntTheHouse;

namespace Haunter.buildings.graph
{	
    public class BuildingGraph
    {
        protected DrawHelpers _drawHelpers;
        public Building building;
	/// <summary>
	/// Kept in load order; GetNearbyWindow scans this list, so the earliest loaded matching window
	/// wins.
	/// </summary>
	public List<BuildingNode> nodesList = new List<BuildingNode>();
        public Dictionary<int, BuildingNode> nodes = new Dictionary<int, BuildingNode>();
        public List<BuildingVert> verts = new List<BuildingVert>();

        /// <summary>
        /// Nodes with room id 0, and edges touching such a node, are treated as exits.
        /// </summary>
        public List<BuildingNode> exitNodes = new List<BuildingNode>();
        public List<BuildingVert> exitVerts = new List<BuildingVert>();

        /// <summary>
        /// A type attribute of "wind" makes a window node; any other value, or no attribute, makes
        /// a plain node.
        /// </summary>
        public BuildingGraph(XmlElement graphData, Building building)
        {
            this.building = building;
            XmlNodeList nodeList = graphData.GetElementsByTagName("node");
            for(int i = 0; i < nodeList.Count; i++)
            {
                XmlNode node = nodeList[i];
                int id = XMLExtensions.AttrInt(node, "id");
                int roomID = XMLExtensions.AttrInt(node, "room");
                float posX = XMLExtensions.AttrFloat(node, "x");
                float posY = XMLExtensions.AttrFloat(node, "y");
                string[] connectionIDs = XMLExtensions.AttrStringList(node, "connections");
                
                int typeID = BuildingNode.NODE;
                if(XMLExtensions.HasAttr(node, "type"))
                {
                    string type = XMLExtensions.AttrString(node, "type");
                    if(type == "wind")
                    {
                        typeID = BuildingNode.WINDOW;
                    }
                    else
                    {
                        typeID = BuildingNode.NODE;
                    }
                }
                AddNode(id, roomID, typeID, new Vector2(posX, posY), connectionIDs);
            }
        }
        
        /// <summary>
        /// Positions are stored as Int16 in twentieths of a unit, so 2050 becomes 102.5; the type
        /// byte is passed through unchanged.
        /// </summary>
        public BuildingGraph(int numNodes, BinaryReader reader, Building building)
        {
            this.building = building;
            for(int i = 0; i < numNodes; i++)
            {
                int id = reader.ReadByte();
                float posX = reader.ReadInt16() / 20f;
                float posY = reader.ReadInt16() / 20f;
                int roomID = reader.ReadInt16();
                string[] connectionIDs = reader.ReadString().Split(',');
                int type = reader.ReadByte();
                AddNode(id, roomID, type, new Vector2(posX, posY), connectionIDs);
            }
        }

        /// <summary>
        /// A positive roomID needs a matching entry in roomLookup or the lookup throws; 0 marks an
        /// exit node, and a negative id joins neither list. A repeated id replaces the dictionary
        /// entry, but both nodes stay in nodesList.
        /// </summary>
        public BuildingNode AddNode(int id, int roomID, int type, Vector2 position)
        {
            BuildingNode node = new BuildingNode(id, roomID, type, position);
            nodes[id] = node;
            if(roomID > 0)
            {
                building.roomLookup[roomID].nodes.Add(node);
            }
            else if(roomID == 0)
            {
                exitNodes.Add(node);
            }
            nodesList.Add(node);
            return node;
        }
        /// <summary>
        /// Links are made only to nodes already loaded, so an edge exists when the later of its two
        /// nodes lists the earlier one. A leading t, f, b or l picks teleport, front stairs, back
        /// stairs or ladder, and anything else means floor: "f12" is front stairs to node 12, "12"
        /// is floor. The rest must parse as an integer.
        /// </summary>
        public BuildingNode AddNode(int id, int roomID, int type, Vector2 position, string[] connectionIDs)
        {
            BuildingNode node = AddNode(id, roomID, type, position);
            for(int i = 0; i < connectionIDs.Length; i++)
            {
                string connectionStr = connectionIDs[i];
                int connectionType = BuildingVert.FLOOR;
                if(connectionStr[0] == 't')
                {
                    connectionType = BuildingVert.TELEPORT;
                    connectionStr = connectionStr.Substring(1);
                }
                else if(connectionStr[0] == 'f')
                {
                    connectionType = BuildingVert.STAIRS_FRONT;
                    connectionStr = connectionStr.Substring(1);
                }
                else if(connectionStr[0] == 'b')
                {
                    connectionType = BuildingVert.STAIRS_BACK;
                    connectionStr = connectionStr.Substring(1);
                }
                else if(connectionStr[0] == 'l')
                {
                    connectionType = BuildingVert.LADDER;
                    connectionStr = connectionStr.Substring(1);
                }
                int connectionID = int.Parse(connectionStr);
                if(nodes.ContainsKey(connectionID))
                {
                    BuildingNode connection = nodes[connectionID];
                    node.connections.Add(connection);
                    connection.connections.Add(node);
                    BuildingVert vert;
                    // node1 is the endpoint with the smaller X, or the smaller Y when X is equal:
                    // nodes at (10,0) and (5,0) give node1 (5,0). Equal positions fall to the last
                    // branch.
                    if(node.position.X < connection.position.X)
                    {
                        vert = new BuildingVert(node, connection, connectionType);
                    }
                    else if(node.position.X > connection.position.X)
                    {
                        vert = new BuildingVert(connection, node, connectionType);
                    }
                    else if(node.position.Y < connection.position.Y)
                    {
                        vert = new BuildingVert(node, connection, connectionType);
                    }
                    else
                    {
                        vert = new BuildingVert(connection, node, connectionType);
                    }
                    connection.verts.Add(vert);
                    node.verts.Add(vert);
                    connection.vertLookup[node] = vert;
                    node.vertLookup[connection] = vert;
                    // An edge touching an exit node gets room 0 and is listed as an exit; any edge
                    // whose room id is positive is also registered with that room.
                    if(node.roomID == 0 || connection.roomID == 0)
                    {
                        vert.roomID = 0;
                        exitVerts.Add(vert);
                    }
                    verts.Add(vert);
                    if(vert.roomID > 0)
                    {
                        building.roomLookup[vert.roomID].verts.Add(vert);
                    }
                }
            }
            return node;
        }
        /// <summary>
        /// Compares squared distances to avoid a square root; the test is strict, so a window at
        /// exactly dist is not found. Returns null when no window is close enough.
        /// </summary>
        public BuildingNode GetNearbyWindow(Vector2 pos, float dist)
        {
            for(int i = 0, iE = nodesList.Count; i < iE; i ++)
            {
                if(nodesList[i].position.DistanceSquared(pos) < dist*dist &&
                   nodesList[i].type == BuildingNode.WINDOW)
                {
                    return nodesList[i];
                }
            }
            return null;
        }
        
        #region DEBUG - drawing graph
        public void EnableDraw()
        {
            _drawHelpers = Director.Instance.DrawHelpers;
        }
        
        /// <summary>
        /// Debug drawing that runs only after EnableDraw. It walks the graph depth first from every
        /// unvisited node, so disconnected parts are drawn too, and colours each edge by type
        /// before drawing a circle at the node.
        /// </summary>
        public void DrawGraph()
        {
            if(_drawHelpers != null)
            {
                HashSet<BuildingNode> drawnNodes = new HashSet<BuildingNode>();
                _drawHelpers.ImmBegin(DrawMode.Lines, 1000);
                foreach (KeyValuePair<int, BuildingNode> pair in nodes)
                {
                    if(!drawnNodes.Contains(pair.Value))
                    {
                        DrawNode(pair.Value, drawnNodes);
                    }
                }
                _drawHelpers.ImmEnd();
            }
        }
        
        protected void DrawNode(BuildingNode node, HashSet<BuildingNode> drawnNodes)
        {
            drawnNodes.Add(node);
            for (int i = 0; i < node.connections.Count; i++)
            {
                BuildingNode connection = node.connections[i];
                switch (node.vertLookup[connection].type)
                {
                    case BuildingVert.FLOOR:
                        _drawHelpers.SetColor(Colors.Red);
                    break;
                    case BuildingVert.STAIRS_FRONT:
                        _drawHelpers.SetColor(Colors.Blue);
                    break;
                    case BuildingVert.STAIRS_BACK:
                        _drawHelpers.SetColor(Colors.Blue);
                    break;
                    case BuildingVert.LADDER:
                        _drawHelpers.SetColor(Colors.Yellow);
                    break;
                    case BuildingVert.TELEPORT:
                        _drawHelpers.SetColor(Colors.Green);
                    break;
                }
                _drawHelpers.DrawLineSegment(node.position,connection.position);
                if(!drawnNodes.Contains(connection))
                {
                    DrawNode(connection, drawnNodes);
                }
            }
            _drawHelpers.SetColor(Colors.Grey50);
            _drawHelpers.DrawCircle(node.position,5f,18);
        }
        #endregion

        /// <summary>
        /// vertPos and goalVertPos are distances from node1 along their edges. Each snaps to the
        /// nearer endpoint, with ties going to node1: on a length-10 edge, 4 or 5 picks node1 and 6
        /// picks node2.
        /// </summary>
        public BuildingPath FindPath(BuildingVert vert, float vertPos, BuildingVert goalVert, float goalVertPos)
        {
            BuildingNode start;
            if(vertPos <= vert.length*0.5)
            {
                start = vert.node1;
            }
            else
            {
                start = vert.node2;
            }
            BuildingNode goal;
            if(goalVertPos <= goalVert.length*0.5)
            {
                goal = goalVert.node1;
            }
            else
            {
                goal = goalVert.node2;
            }
            BuildingPath path = FindPath(start, goal);
            if(path.next != null)
            {
                // If the route's first step runs along the edge the walker is already on, that
                // first entry is dropped.
                if( (path.node == vert.node1 && path.next.node == vert.node2) ||
               	    (path.node == vert.node2 && path.next.node == vert.node1) )
                {
                    path = path.next;
                }
            }
            BuildingPath pathTail = path;
            int tailCount = 100;
            // Walks to the next-to-last entry. A route that needs 100 or more steps leaves
            // tailCount at -1 and throws.
            while(tailCount-- > 0 && (pathTail.next != null && pathTail.next.next != null))
            {
                pathTail = pathTail.next;
            }
            if(tailCount < 0) throw new Exception("While Loop Too Long");
            // If the route does not already end by crossing the goal edge, the tail moves to the
            // last entry and the goal edge's other endpoint is appended. A route ending at
            // goalVert.node1 gets node2 added.
            if(pathTail.next == null ||
               !((pathTail.node == goalVert.node1 && pathTail.next.node == goalVert.node2) ||
                 (pathTail.node == goalVert.node2 && pathTail.next.node == goalVert.node1)   ))
            {
                if(pathTail.next != null)
                {
                    pathTail = pathTail.next;
                }
                BuildingPath newPath;
                if(pathTail.node == goalVert.node1)
                {
                    newPath = new BuildingPath(goalVert.node2);
                }
                else
                {
                    newPath = new BuildingPath(goalVert.node1);
                }
                pathTail.next = newPath;
                newPath.prev = pathTail;
            }
            return path;
        }
        
        /*
            A-Star search algorithm (A*)
        */
        public BuildingPath FindPath(BuildingNode start, BuildingNode goal)
        {
            List<BuildingPath> closedSet = new List<BuildingPath>();
            List<BuildingPath> openSet = new List<BuildingPath>() {new BuildingPath(start)};
            while (openSet.Count > 0)
            {
                BuildingPath path = LowestCostPath(openSet);
                openSet.Remove(path);
                if (path.node == goal)
                {
                    path.next = null;
                    while (path.prev != null)
                    {
                        path.prev.next = path;
                        path = path.prev;
                    }
                    return path;
                }
                Propagate(path, closedSet, openSet);
                closedSet.Add(path);
            }
            return null;
        }

        /// <summary>
        /// A new step is dropped when an entry for the same node has an equal or lower cost, so
        /// ties keep the existing path; otherwise that entry is removed and the new step is opened.
        /// Only matches at an index above zero take part in this check.
        /// </summary>
        protected void Propagate(BuildingPath path, List<BuildingPath> closedSet, List<BuildingPath> openSet)
        {
            foreach (BuildingVert vert in path.node.verts)
            {
                BuildingPath newPath = new BuildingPath(path, vert);
                int closedPath = SameEndNode(closedSet, newPath);
                int openPath = SameEndNode(openSet, newPath);
                if(closedPath > 0 && newPath.cost >= closedSet[closedPath].cost)
                {
                    continue;
                }
                if(openPath > 0 && newPath.cost >= openSet[openPath].cost)
                {
                    continue;
                }
                if(closedPath > 0) closedSet.RemoveAt(closedPath);
                if(openPath > 0) openSet.RemoveAt(openPath);
                openSet.Add(newPath);
            }
        }
        /// <summary>
        /// Returns the index of the first entry ending at the same node, or -1 if none does.
        /// </summary>
        protected int SameEndNode(List<BuildingPath> list, BuildingPath path)
        {
            for(int i = 0; i < list.Count; i++)
            {
                if(list[i].node == path.node)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Strict comparison means the first of several equal-cost paths is chosen; an empty list
        /// gives null.
        /// </summary>
        protected BuildingPath LowestCostPath(List<BuildingPath> paths)
        {
            float minCost = float.PositiveInfinity;
            BuildingPath chosenPath = null;
            for(int i = 0; i < paths.Count; i++)
            {
                BuildingPath path = paths[i];
                if(path.cost < minCost)
                {
                    minCost = path.cost;
                    chosenPath = path;
                }
            }
            return chosenPath;
        }
    }
    /*
    Node
    */
    public class BuildingNode
    {
        public const int NODE = 1;
        public const int WINDOW = 2;
        public int nodeID;
        public int roomID;
        public int type;
        public Vector2 position;
        public List<BuildingNode> connections;
        public List<BuildingVert> verts;
        /// <summary>
        /// Maps each neighbour to the edge shared with it; AddNode fills this on both ends.
        /// </summary>
        public Dictionary<BuildingNode,BuildingVert> vertLookup;
        public BuildingNode(int id, int roomID, int type, Vector2 position)
        {
            nodeID = id;
            this.roomID = roomID;
            this.type = type;
            this.position = position;
            connections = new List<BuildingNode>();
            verts = new List<BuildingVert>();
            vertLookup = new Dictionary<BuildingNode,BuildingVert>();
        }

    }
    /*
    A path through the graph, linked node by node
    */
    public class BuildingPath
    {
        public BuildingNode node;
        public BuildingPath prev;
        public BuildingPath next;
        public float cost;
        public int verts;
        public BuildingPath(BuildingNode node)
        {
            this.node = node;
            prev = null; next = null;
            cost = 0; verts = 0;
        }
        public BuildingPath(BuildingPath previous, BuildingVert vert)
        {
            prev = previous;
            cost = previous.cost + vert.length;
            verts = previous.verts + 1;
            // The new entry ends at whichever endpoint of vert is not the previous node; next
            // stays null.
            node = (previous.node == vert.node1) ? vert.node2 : vert.node1;
        }
        public void Print()
        {
            BuildingPath path = this;
            Console.WriteLine("Start Path");
            for (; path != null; path = path.next)
            {
                Console.WriteLine("Point X:{0}, Y:{1}", path.node.position.X, path.node.position.Y);
            }
            Console.WriteLine("End Path");
        }
    }
}
