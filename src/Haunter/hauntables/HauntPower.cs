/*
 * Holds one haunt power's settings. It reads them either from an XML element's attributes or from
 * a binary stream, then scales strength by length in both cases. The sound name gets a fixed
 * folder prefix. Copy builds a new instance with the same values, except hasUsedBefore, which
 * starts false.
 */
using System;
using System.Xml;
using System.IO;
using SFB.tools;

namespace Haunter.hauntables
{
	public class HauntPower
	{
		public int powerID;
		public String powerName;
		public String sound;
		public int soundDelay;
		public float level;
		public float strength;
		public int length;
		public float volume;	
		public bool hasUsedBefore;
		
		public HauntPower ()
		{
		}
		
		public HauntPower (XmlNode xml)
		{
			powerID = xml.AttrInt ("id");
			powerName = xml.AttrString ("name");
			sound = "sfx/hauntables mono/" + xml.AttrString ("sound");
			soundDelay = xml.AttrInt ("delay");
			level = xml.AttrFloat ("level");
			strength = xml.AttrFloat ("strength");
			volume = xml.AttrFloat ("volume");
			length = xml.AttrInt ("length");
			// Strength scales linearly with length: length 0 gives ×0.7, 30 gives ×1.0 and 60
			// gives ×1.3. The product 0.3f * length is formed first, so the division is done in
			// floats.
			float mult = 0.7f + 0.3f * length / 30;
			strength *= mult;
		}
		
		public HauntPower (int powerID, BinaryReader reader)
		{
			this.powerID = powerID;
			powerName = reader.ReadString ();
			sound = "sfx/hauntables mono/" + reader.ReadString ();
			// Each numeric field is one unsigned byte, so values run 0 to 255 with no fractions,
			// unlike the XML path.
			soundDelay = reader.ReadByte ();
			level = reader.ReadByte ();
			strength = reader.ReadByte ();
			volume = reader.ReadByte ();
			length = reader.ReadByte ();
			float mult = 0.7f + 0.3f * length / 30;
			strength *= mult;
		}
		
		public HauntPower Copy ()
		{
			return new HauntPower () {
				powerID = powerID, 
				powerName = powerName, 
				sound = sound, 
				soundDelay = soundDelay, 
				level = level, 
				strength = strength, 
				length = length, 
				volume = volume
			};
		}
	}
}
