/*
 * Nervous-band behaviour that reuses the base thinking loop but ticks the attention counter once
 * more per call. When idle, it favours moving (two chances in three) over looking for a
 * conversation.
 */
using Sce.PlayStation.Core;
using SFB.tools;
using HauntTheHouse;


namespace Haunter.people.actions
{
	public class PersonWorrying : PersonThinking
	{
		public PersonWorrying()
			: base()
		{

		}

		public override void Act()
		{
			base.Act();
			// This extra tick makes the Converse and InspectItem attention checks come due sooner.
			_attentionCheck++;
		}

		protected override void PickNewActivity()
		{
			if (person != null)
			{
				if (++_curiosityCheck > 30)
				{
					_curiosityCheck = 0;

					float rand = MathsTools.rndf.NextFloat0_1();
					if (rand < person.curiosity / 5)
					{
						int rand2 = MathsTools.rnd.Next(3);
						switch (rand2)
						{
							case 0:
								person.LookForConversation();
								break;
							case 1:
							case 2:
								if (MathsTools.rndf.NextFloat0_1() > 0.5f)
								{
									person.PickNewPos();
								}
								else
								{
									person.PickNewRoom();
								}
								break;
						}
					}
				}
			}
		}
	}
}
