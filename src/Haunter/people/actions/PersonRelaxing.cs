/*
 * Calm-band behaviour that adds nothing to the base thinking loop and uses all of its choices
 * unchanged.
 */
using HauntTheHouse;
using Haunter.buildings;
using Sce.PlayStation.Core;
using SFB.geom;
using SFB.tools;
using Haunter.buildings.graph;
using Haunter.ghosts;
using Haunter.hauntables;

namespace Haunter.people.actions
{
	public class PersonRelaxing : PersonThinking
	{
		public PersonRelaxing()
		{

		}
	}
}
