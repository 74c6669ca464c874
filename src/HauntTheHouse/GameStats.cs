/*
 * Keeps global static game progress: four building records, an unsaved clock record, ghost
 * discovery flags and end-of-game totals. Save writes version, ghostsFound, currentGhost, ten
 * ghost flags, then museum, hospital, theatre and ship through a BinaryWriter into one save file.
 * Load reads the same fields in the same order into the existing objects, so the two must change
 * in step. Reset builds fresh building records and ghost state but leaves version, ticks, rank and
 * totals as they were.
 */
using System.IO;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;

namespace HauntTheHouse
{
	public class GameStats
	{
		/// <summary>
		/// Twenty people with two special leaves 18 regular, and the ship's three special leave 17.
		/// </summary>
		public static BuildingStats museum = new BuildingStats(20,2);
		public static BuildingStats hospital = new BuildingStats(20,2);
		public static BuildingStats theatre = new BuildingStats(20,2);
		public static BuildingStats ship = new BuildingStats(20,3);
		
		public static BuildingStats clock = new BuildingStats(0,0);
		
		public static int version = 1;
		/// <summary>
		/// A new game starts with one ghost already counted as found.
		/// </summary>
		public static int ghostsFound = 1;
		
		public static int currentGhost = 0;
		
		public static bool[] ghostsFoundLookup = new bool[10];
		
		public static long gameTicks;
		public static int gameRank;
		
		public static int topGhost;
		public static int topHaunt;
		
		public static int totalScared;
		public static int totalJumped;
		public static int totalKilled;
		public static int totalHauntsUsed;
		public static int totalHaunts;
		
		public static void Reset()
		{
			museum = new BuildingStats(20,2);
			hospital = new BuildingStats(20,2);
			theatre = new BuildingStats(20,2);
			ship = new BuildingStats(20,3);
			
			clock = new BuildingStats(0,0);
			
			ghostsFound = 1;
			
			currentGhost = 0;
			
			ghostsFoundLookup = new bool[10];
		}
		
		public static void Wipe()
		{
			if (File.Exists("/Documents/savedata.sav")) File.Delete("/Documents/savedata.sav");
		}
		
		public static void Load()
		{
			// FileMode.Open throws when the file is missing, so callers can check HasSave before
			// loading.
			using (FileStream file = File.Open("/Documents/savedata.sav", FileMode.Open)) {	
				if(file != null){
					long length = file.Length;
					byte[] data = new byte[length];
					file.Read(data, 0, (int)length);
					file.Close();
					
					MemoryStream ms = new MemoryStream(data);
					BinaryReader br = new BinaryReader(ms);
					
					version = br.ReadInt32();
					ghostsFound = br.ReadInt32();
					currentGhost = br.ReadInt32();
					
					for (int a = 0; a < 10; a ++)
					{
						ghostsFoundLookup[a] = br.ReadBoolean();
					}
					
					ReadBuilding(museum, br);
					ReadBuilding(hospital, br);
					ReadBuilding(theatre, br);
					ReadBuilding(ship, br);
				}
			}
		}
		
		public static void Save()
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(ms);
			
			bw.Write(version);
			bw.Write(ghostsFound);
			bw.Write(currentGhost);
			
			for (int a = 0; a < 10; a ++)
			{
				bw.Write(ghostsFoundLookup[a]);
			}
			
			WriteBuilding(museum, bw);
			WriteBuilding(hospital, bw);
			WriteBuilding(theatre, bw);
			WriteBuilding(ship, bw);

			// GetBuffer returns the whole internal buffer, which can be longer than the data, so
			// only ms.Length bytes are written below.
			byte[] buffer = ms.GetBuffer();

			using (FileStream fs = File.Open("/Documents/savedata.sav", FileMode.Create)){
				fs.Write(buffer, 0, (int)ms.Length);
				fs.Close();
			}
			
			ms.Dispose();
		}
		
		private static void WriteBuilding(BuildingStats stats, BinaryWriter writer)
		{
			writer.Write(stats.ticks);
			writer.Write(stats.people);
			writer.Write(stats.regular);
			writer.Write(stats.special);
			writer.Write(stats.scared);
			writer.Write(stats.jumped);
			writer.Write(stats.killed);
			writer.Write(stats.atmosphere);
			writer.Write(stats.hauntsUsed);
			
			// Each building record takes 40 bytes of scalars plus 145 * 5 one-byte booleans, 765
			// bytes in all. The whole file is 12 + 10 + 4 * 765 = 3082 bytes.
			for (int a = 0; a < 145; a ++)
			{
				writer.Write(stats.hauntsMovedLookup[a]);
				
				for (int b = 0; b < 4; b ++)
				{
					writer.Write(stats.hauntsUsedLookup[a,b]);
				}
			}
		}
		
		private static void ReadBuilding(BuildingStats stats, BinaryReader reader)
		{
			stats.ticks = reader.ReadInt64();
			stats.people = reader.ReadInt32();
			stats.regular = reader.ReadInt32();
			stats.special = reader.ReadInt32();
			stats.scared = reader.ReadInt32();
			stats.jumped = reader.ReadInt32();
			stats.killed = reader.ReadInt32();
			stats.atmosphere = reader.ReadSingle();
			stats.hauntsUsed = reader.ReadInt32();
			
			for (int a = 0; a < 145; a ++)
			{				
				stats.hauntsMovedLookup[a] = reader.ReadBoolean();
				
				for (int b = 0; b < 4; b ++)
				{
					stats.hauntsUsedLookup[a,b] = reader.ReadBoolean();
				}
			}
		}
		
		public static bool CheckComplete()
		{
			// Completion needs every saved building emptied of people and all ten ghosts found.
			if(museum.people == 0 && hospital.people == 0 && theatre.people == 0 && ship.people == 0 && ghostsFound == 10)
			{
				return true;
			}
			
			return false;
		}
		
		public static bool HasSave()
		{
			return File.Exists("/Documents/savedata.sav");
		}
	}
}
