using HauntTheHouse;
using Haunter.buildings;
using Sce.PlayStation.Core;
using SFB.geom;
using SFB.tools;
using Haunter.buildings.graph;
using Haunter.particles;
using Haunter.ghosts;
using Haunter.hauntables;
using HauntTheHouse.data;

namespace Haunter.people.actions
{
	public class PersonRelaxing : PersonThinking
	{
		public PersonRelaxing()
		{

		}
	}
}
