using SFB.tools;

namespace Haunter.people.actions
{
	// scared: keeps moving about and no longer stops to chat
	public class PersonDreading : PersonThinking
	{
		public PersonDreading()
			: base()
		{

		}

		/// <summary>
		/// Roughly every 16 idle ticks, this moves to a new spot or a new room with equal odds. It
		/// never looks for a conversation.
		/// </summary>
		protected override void PickNewActivity()
		{
			if (person != null)
			{
				if (++_curiosityCheck > 15)
				{
					_curiosityCheck = 0;

					if (MathsTools.FlipCoin())
					{
						person.PickNewPos();
					}
					else
					{
						person.PickNewRoom();
					}
				}
			}
		}
	}
}
