namespace Haunter.people.actions
{
	// panicked: runs for an exit, or to another room when too flustered to find one
	public class PersonPanicking : PersonThinking
	{
		public PersonPanicking()
			: base()
		{

		}

		public override void Act()
		{
			// A leaving person who has reached a target is sent to another room, so it never
			// stands idle.
			if (enabled && person.isLeaving && !person.isExiting && !person.isJumping && person.targetVert == null)
			{
				person.PickNewRoom();
			}

			base.Act();
		}
	}
}
