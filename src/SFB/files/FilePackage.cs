using System;
using System.IO;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using SFB.audio;

namespace SFB.files
{
	/// <summary>
	/// Archive held whole in memory. It starts with a uint32 entry count; each entry is a
	/// BinaryReader length-prefixed name, a uint32 offset and a uint32 length. Offsets index the
	/// whole file buffer, header included.
	/// </summary>
	public class FilePackage
	{
		protected byte[] 								_fileBytes;
		protected Dictionary<string, FileData> 			_fileLookup;
		
		/// <summary>
		/// LoadPackage must run before HasFile or GetFile, because _fileLookup is null until then.
		/// </summary>
		public FilePackage(int size)
		{
			_fileBytes = new byte[size];
		}
		
		public FilePackage(string filePath)
		{
			// the .pkg file must be in the resources folder
			GC.Collect();
			_fileBytes = File.ReadAllBytes("/Application/resources/" + filePath);
			
			_fileLookup = new Dictionary<string, FileData>();
			
			MemoryStream fileBuffer = new MemoryStream(_fileBytes);
			BinaryReader br = new BinaryReader (fileBuffer);
			uint numFiles = br.ReadUInt32();
		
			for (int i = 0; i < numFiles; i++) {
				string name = br.ReadString();
				uint pos = br.ReadUInt32();
				uint len = br.ReadUInt32();
				
				// for large files, just remember where they are
				_fileLookup[name] = new FileData((int)pos, (int)len);
				
				
			}
		
			br.Dispose();
			fileBuffer.Dispose();
		}
		
		public void LoadPackage(string filePath) 
		{
			using (FileStream fs = File.OpenRead("/Application/resources/" + filePath)) {
				// Reads into the buffer from the size constructor, which must be at least the file
				// length.
				fs.Read(_fileBytes, 0, (int)fs.Length);
				fs.Dispose();
			}
			
			_fileLookup = new Dictionary<string, FileData>();
			
			MemoryStream fileBuffer = new MemoryStream(_fileBytes);
			BinaryReader br = new BinaryReader (fileBuffer);
			uint numFiles = br.ReadUInt32();
		
			for (int i = 0; i < numFiles; i++) {
				string name = br.ReadString();
				uint pos = br.ReadUInt32();
				uint len = br.ReadUInt32();
				
				// for large files, just remember where they are
				_fileLookup[name] = new FileData((int)pos, (int)len);
				
				
			}
		
			br.Dispose();
			fileBuffer.Dispose();
		}
		
		// return true/false if a file exists
		public virtual bool HasFile(string filename) {
			return _fileLookup.ContainsKey(filename);
		}
		
		// return a specific file as a byte array
		public virtual byte[] GetFile(string filename) {	
			// for large files, just return a block of the main file
			
			FileData file = _fileLookup[filename];
			
			byte[] bytes = new byte[file.len];
			
			System.Buffer.BlockCopy(_fileBytes, file.pos, bytes, 0, file.len);
			
			return bytes;
		}
		
		// return a specific file as a byte array through an out parameter
		public virtual void GetFile(string filename, out byte[] file) {
			
			FileData data = _fileLookup[filename];
			
			file = new byte[data.len];
			
			System.Buffer.BlockCopy(_fileBytes, data.pos, file, 0, data.len);
		}
		
		// return a specific file as a Memory Stream
		public virtual MemoryStream GetMemoryStream(string filename) {
			
			FileData file = _fileLookup[filename];
			
			// Unlike GetFile, the stream shares _fileBytes instead of copying the entry.
			return new MemoryStream(_fileBytes, file.pos, file.len);
		}
		
		public virtual void Dispose() {
			Dispose(true);
		}
		
		public virtual void Dispose(bool collect) {
			_fileBytes = null;
			_fileLookup = null;
			
			// Replaced with a 1-byte array and an empty lookup instead of null, so later HasFile
			// calls return false instead of throwing.
			_fileBytes = new byte[1];
			_fileLookup = new Dictionary<string, FileData>();
			
			if (collect) {
				GC.Collect();
				GC.WaitForPendingFinalizers();
			}
		}
		
		public void CreateSounds()
		{
			foreach(KeyValuePair<string, FileData> entry in _fileLookup)
			{
				string fileName = entry.Key;
				
				if (fileName.Contains(".wav"))
				{
					// Drops the last four characters, e.g. "hit.wav" becomes "hit". CreateSound
					// appends ".wav" again to find the same entry.
					fileName = fileName.Substring(0, fileName.Length-4);
					AudioManager.CreateSound(fileName, this);
					
					// Collects after each sound so the byte array CreateSound read can be
					// reclaimed before the next load.
					GC.Collect();
					GC.WaitForPendingFinalizers();
				}
			}
		}
		
		public void DestroySounds()
		{
			foreach(KeyValuePair<string, FileData> entry in _fileLookup)
			{
				string fileName = entry.Key;
				
				if (fileName.Contains(".wav"))
				{
					fileName = fileName.Substring(0, fileName.Length-4);
					AudioManager.DestroySound(fileName);
				}
			}
		}
	}
}
