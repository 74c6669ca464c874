/*
 * Base actor holding a world position, a graphics node and its building; RoomID goes through the
 * virtual GetRoomID and SetRoomID, which by default just read and write _roomID.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;

using Haunter.buildings;

using SFB.actions;

namespace Haunter.common
{
	public class HtHActor : AbstractActor
	{		
		public Vector2 position;
		public Node graphics;
		public Building building;
		protected int _roomID;

		public int RoomID {
			get {
				return GetRoomID();
			}
			set {
				SetRoomID(value);
			}
		}
		
		public HtHActor(Building building)
		{
			this.building = building;
		}
		
		~HtHActor()
		{
		}
		
		protected virtual int GetRoomID()
		{
			return _roomID;
		}
		
		protected virtual void SetRoomID(int roomID)
		{
			_roomID = roomID;
		}
		 
	}
}
