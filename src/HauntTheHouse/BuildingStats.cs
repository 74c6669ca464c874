/*
 * Holds one building's haunting tallies: people split into regular and special, outcome counts,
 * elapsed ticks, clamped atmosphere and per-haunt flag tables. GameStats serializes every field
 * except rank and hauntsTotal.
 */
namespace HauntTheHouse
{
	// this helper class just stores some basic stats for each haunting
	public class BuildingStats
	{
		public long ticks;
		
		public int people;
		public int regular;
		public int special;
		
		public int scared;
		public int jumped;
		public int killed;
		
		private float _atmosphere;
		public int hauntsUsed;
		public int hauntsTotal;
		
		public int rank;
		
		public float atmosphere
		{
			get {return _atmosphere;}
			set {
				_atmosphere = value;
				// Clamps to 0..100: setting 130 stores 100 and -5 stores 0, including values read
				// back from a save.
				if(_atmosphere < 0f) _atmosphere = 0f;
				if(_atmosphere > 100f) _atmosphere = 100f;
			}
		}
		
		public bool[] hauntsMovedLookup = new bool[145];
		public bool[,] hauntsUsedLookup = new bool[145,4];
		
		public BuildingStats(int people, int special)
		{
			this.people = people;
			regular = people - special;
			this.special = special;
		}
	}
}
