/*
 * Extension methods that read typed values from an XML element's attributes. Only AttrFloat
 * tolerates a missing attribute, returning 0; the others read Value directly and throw. The
 * single-number readers return 0 for an empty string. The list readers split on commas and parse
 * each piece.
 */
using System;
using System.Xml;
using System.Globalization;

namespace SFB.tools
{
	public static class XMLExtensions
	{
		public static bool HasAttr (this XmlNode node, string name)
		{
			XmlAttribute attr = node.Attributes [name];
			if (attr == null) {
				return false;	
			}
			return true;
		}	
		
		public static float AttrFloat (this XmlNode node, string name)
		{
			XmlAttribute attr = node.Attributes [name];
			if (attr == null) {
				return 0;	
			}
			string val = attr.Value;
			if (val == "") {
				return 0;	
			}
			// Invariant culture makes '.' the decimal mark whatever the device locale.
			return Single.Parse (val, CultureInfo.InvariantCulture);
		}
	
		public static float[] AttrFloatList (this XmlNode node, string name)
		{ 
			// Split keeps empty items, so "1,,2" or an empty attribute fails to parse.
			string[] strs = node.Attributes [name].Value.Split (','); 
			float[] fs = new float[strs.Length]; 
			for (int i = 0; i < strs.Length; i++) { 
				fs [i] = Single.Parse (strs [i], CultureInfo.InvariantCulture);
			} 
			return fs;
		}

		public static int AttrInt (this XmlNode node, string name)
		{
			string val = node.Attributes [name].Value;
			if (val == "") {
				return 0;	
			}
			// int.Parse uses the current culture, unlike the float readers.
			return int.Parse (node.Attributes [name].Value);
		}

		public static int[] AttrIntList (this XmlNode node, string name)
		{ 
			string[] strs = node.Attributes [name].Value.Split (','); 
			int[] ints = new int[strs.Length]; 
			for (int i = 0; i < strs.Length; i++) { 
				ints [i] = int.Parse (strs [i]);
			} 
			return ints; 
		}

		public static uint AttrUint (this XmlNode node, string name)
		{
			string val = node.Attributes [name].Value;
			if (val == "") {
				return 0;	
			}
			return uint.Parse (node.Attributes [name].Value);
		} 

		public static uint[] AttrUintList (this XmlNode node, string name)
		{ 
			string[] strs = node.Attributes [name].Value.Split (','); 
			uint[] uints = new uint[strs.Length]; 
			for (int i = 0; i < strs.Length; i++) { 
				uints [i] = uint.Parse (strs [i]);
			} 
			return uints; 
		} 

		/// <summary>
		/// Returns the raw value, empty string included.
		/// </summary>
		public static string AttrString (this XmlNode node, string name)
		{
			return node.Attributes [name].Value;
		} 

		public static string[] AttrStringList (this XmlNode node, string name)
		{
			return node.Attributes [name].Value.Split (',');
		}
	}
}
