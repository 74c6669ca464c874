using Haunter.buildings.graph;

namespace Haunter.people.actions
{
	// freaked out: runs up to a window near by and jumps out of it, or flees as a panicked person does
	public class PersonFreaking : PersonPanicking
	{
		public const float WINDOW_DISTANCE = 300;

		protected BuildingNode _window;

		public PersonFreaking()
			: base()
		{

		}

		/// <summary>
		/// Only the run-up flag is cleared, so a jump already started carries on.
		/// </summary>
		public override void Stop()
		{
			person.isRunningUp = false;
		}

		public override void Act()
		{
			if (enabled && !person.isJumping && !person.isExiting)
			{
				if (person.isRunningUp)
				{
					// MoveTowardsTarget clears targetVert on arrival. That marks the run-up as
					// done, and the jump goes through the stored window.
					if (person.targetVert == null) person.Jump(_window);
				}
				else if (person.isSuicidal && (_window = person.building.graph.GetNearbyWindow(person.position, WINDOW_DISTANCE)) != null)
				{
					person.RunUp(_window);
				}
				else if (person.targetVert == null)
				{
					person.PickNewRoom();
				}
			}

			base.Act();
		}
	}
}
