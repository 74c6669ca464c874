/*
 * Keeps loaded audio in static tables keyed by numeric ID, with a name-to-ID map beside each table
 * so callers can use either key. Music and sounds are created once from a file package (".mp3" or
 * ".wav" is added to the name), cached, played by name or ID and destroyed explicitly. Every load
 * and unload is reported to MemoryManager by byte count. Music plays through one shared player, so
 * starting a track stops the previous one, while each cached sound owns a single reusable player.
 * Short sounds are reloaded on every play, keyed by name, and released when stopped or when
 * UpdateShortSounds finds them finished.
 */
using System;
using System.Collections.Generic;

using SFB.memory;
using SFB.files;
using Sce.PlayStation.Core.Audio;

namespace SFB.audio
{
    public class AudioManager
    {
        /// <summary>
        /// When false, no music, sound or short sound is created and no music or short sound is
        /// started. Sounds that already exist still play through PlaySound, which does not check
        /// this flag.
        /// </summary>
        public static bool enabled = true;
        /// <summary>
        /// Multiplies every player's volume. Music is scaled by a further 0.8, so with volume 1 and
        /// master 0.5 music plays at 0.4 and sounds at 0.5.
        /// </summary>
        public static float masterVolume = 1.0f;
        /// <summary>
        /// Read only when a music player is created, so changing it does not affect a track that is
        /// already playing.
        /// </summary>
        public static bool loopMusic = true;

        /// <summary>
        /// IDs are issued from 1 upward and never reused. 0 means none or failure, and every method
        /// here that takes an ID ignores 0.
        /// </summary>
        private static Dictionary<string, int> _soundIDs = new Dictionary<string,int>();
        private static Dictionary<int, string> _soundFiles = new Dictionary<int,string>();
        private static Dictionary<int, Sound> _soundInstances = new Dictionary<int, Sound>();
        private static Dictionary<int, SoundPlayer> _soundPlayers = new Dictionary<int, SoundPlayer>();
        /// <summary>
        /// Byte length per ID, kept so the same amount can be reported as unloaded on destroy.
        /// </summary>
        private static Dictionary<int, int> _soundBytes = new Dictionary<int, int>();
        private static int _currentSoundID = 0;
        /// <summary>
        /// Number of sounds currently alive; raised on create and lowered on destroy.
        /// </summary>
        private static int _currentSoundCount = 0;

        private static Dictionary<string, int> _musicIDs = new Dictionary<string, int>();
        private static Dictionary<int, string> _musicFiles = new Dictionary<int, string>();
        private static Dictionary<int, Bgm> _musicInstances = new Dictionary<int, Bgm>();
        private static Dictionary<int, int> _musicBytes = new Dictionary<int, int>();
        private static int _currentMusicID = 0;
        /// <summary>
        /// The only music player; null when no music is playing.
        /// </summary>
        private static BgmPlayer _musicPlayer;
        /// <summary>
        /// An empty string means no track; PlayMusic compares against it so it does not restart the
        /// current track.
        /// </summary>
        private static string _playingMusicFile = "";

        /// <summary>
        /// Must be assigned before the PlayShortSound overload without a source is used; otherwise
        /// that call returns without playing.
        /// </summary>
        public static FilePackage shortSoundSource;

        /// <summary>
        /// Keyed by file name, so at most one short sound per name exists at a time.
        /// </summary>
        private static Dictionary<string, Sound> _shortSoundInstances = new Dictionary<string, Sound>();
        private static Dictionary<string, SoundPlayer> _shortSoundPlayers = new Dictionary<string, SoundPlayer>();
        private static Dictionary<string, int> _shortSoundBytes = new Dictionary<string, int>();

        #region Music

        public static int CreateMusic(string file)
        {
            return CreateMusic(file, FileManager.fileSource);
        }

        public static int CreateMusic(string file, FilePackage fileSource)
        {
            if (enabled == false)
            {
                return 0;
            }

            if (file == null)
            {
                return 0;
            }

            if (file == "")
            {
                return 0;
            }

            //If the music is already loaded, don't load it again.
            int result = 0;

            // A cache hit returns the existing ID without using fileSource, so a later call that
            // passes a different package still gets the first load.
            if (_musicIDs.ContainsKey(file))
            {
                return _musicIDs[file];
            }

            //Load the music stuffs.
            if (fileSource != null)
            {
                // A missing file returns 0 without using up an ID.
                if (fileSource.HasFile(file + ".mp3"))
                {
                    _currentMusicID++;

                    result = _currentMusicID;

                    byte[] musicBytes;
                    fileSource.GetFile(file + ".mp3", out musicBytes);

                    Bgm bgm = new Bgm(musicBytes);
                    _musicInstances[result] = bgm;
                    // This length is what ReportResourceLoad receives now and ReportResourceUnload
                    // receives on destroy.
                    _musicBytes[result] = musicBytes.Length;

                    _musicIDs[file] = result;
                    _musicFiles[result] = file;

                    MemoryManager.ReportResourceLoad(musicBytes.Length);

                    return result;
                }
            }

            return 0;
        }

        public static void PlayMusic(string file)
        {
            AudioManager.PlayMusic(file, 1.0f);
        }

        public static void PlayMusic(string file, float volume)
        {
            // Asking for the current track does nothing, not even a volume change. The name stays
            // set until StopMusic runs, so a track that has ended without looping is not restarted
            // by this call either.
            if (file != _playingMusicFile)
            {
                AudioManager.PlayMusicInternal(file, volume);
            }
        }

        private static void PlayMusicInternal(string file, float volume)
        {
            // Runs before the checks, so a disabled manager, an empty name or an unknown file
            // still silences the current music.
            StopMusic();

            if (enabled == false)
            {
                return;
            }

            if (file == null)
            {
                return;
            }

            if (file == "")
            {
                return;
            }

            if (_musicIDs.ContainsKey(file) == false)
            {
                return;
            }

            int instanceID = _musicIDs[file];
            Bgm bgm = _musicInstances[instanceID];
            _musicPlayer = bgm.CreatePlayer();
            // Same formula as SetMusicVolume: volume 0.5 with master 1 gives 0.4.
            _musicPlayer.Volume = volume * masterVolume * 0.8f;
            _musicPlayer.Loop = loopMusic;
            _musicPlayer.Play();
            _playingMusicFile = file;
        }

        public static void StopMusic()
        {
            if (_musicPlayer != null)
            {
                _musicPlayer.Volume = 0;
                _musicPlayer.Stop();
                _musicPlayer.Dispose();
                _musicPlayer = null;
            }
            // Cleared even when no player existed, so the next PlayMusic call with any name goes
            // through.
            _playingMusicFile = "";
        }

        public static void SetMusicVolume(float volume)
        {
            // Affects only the current player; the next PlayMusic sets its own volume from its
            // argument.
            if (_musicPlayer != null)
            {
                _musicPlayer.Volume = volume * masterVolume * 0.8f;
            }
        }

        public static void DestroyMusic(int musicID)
        {
            if (musicID == 0)
            {
                return;
            }

            // Playback is stopped first only when this ID is the current track, so destroying a
            // different track leaves the music running.
            if (_musicFiles.ContainsKey(musicID) && _musicFiles[musicID] == _playingMusicFile)
            {
                StopMusic();
            }

            //Destroy in the instance mananger
            if (_musicInstances.ContainsKey(musicID))
            {
                // A null entry is removed without reporting an unload.
                if (_musicInstances[musicID] != null)
                {
                    _musicInstances[musicID].Dispose();
                    MemoryManager.ReportResourceUnload(_musicBytes[musicID]);
                }
                _musicInstances.Remove(musicID);
                _musicBytes.Remove(musicID);
            }

            //Remove all references if they exist.
            if (_musicFiles.ContainsKey(musicID))
            {
                string file = _musicFiles[musicID];
                _musicFiles.Remove(musicID);
                _musicIDs.Remove(file);
            }
        }

        public static void DestroyMusic(string musicFile)
        {
            // Unknown names are ignored.
            if (_musicIDs.ContainsKey(musicFile) == false)
            {
                return;
            }

            int musicID = _musicIDs[musicFile];

            AudioManager.DestroyMusic(musicID);
        }

        #endregion

        #region Sound


        public static int CreateSound(string file)
        {
            return CreateSound(file, FileManager.fileSource);
        }

        public static int CreateSound(string file, FilePackage fileSource)
        {
            if (enabled == false)
            {
                return 0;
            }

            if (file == null)
            {
                return 0;
            }

            if (file == "")
            {
                return 0;
            }

            //If the sound is already loaded, don't load it again.
            int result = 0;

            // As with music, a known name returns its ID and loads nothing.
            if (_soundIDs.ContainsKey(file))
            {
                return _soundIDs[file];
            }

            //Load the sound stuffs.
            if (fileSource != null)
            {
                if (fileSource.HasFile(file + ".wav"))
                {
                    _currentSoundID++;

                    result = _currentSoundID;

                    byte[] soundBytes;
                    fileSource.GetFile(file + ".wav", out soundBytes);

                    Sound sound = new Sound(soundBytes);
                    // One player is created per sound and reused by every PlaySound call, so a
                    // sound cannot overlap itself.
                    SoundPlayer soundPlayer = sound.CreatePlayer();
                    _soundInstances[result] = sound;
                    _soundPlayers[result] = soundPlayer;
                    _soundBytes[result] = soundBytes.Length;

                    _soundIDs[file] = result;
                    _soundFiles[result] = file;

                    _currentSoundCount++;

                    MemoryManager.ReportResourceLoad(soundBytes.Length);


                    return result;
                }
            }

            return 0;
        }

        public static void PlaySound(int soundID, bool loop, float volume)
        {
            AudioManager.PlaySound(soundID, loop, volume, 1.0f);
        }

        public static void PlaySound(int soundID, bool loop, float volume, float speed)
        {
            if (soundID == 0)
            {
                return;
            }

            // A nonzero ID that was never created, or has been destroyed, throws
            // KeyNotFoundException from the dictionary.
            SoundPlayer soundPlayer = _soundPlayers[soundID];
            soundPlayer.Volume = volume * masterVolume;
            soundPlayer.Loop = loop;
            soundPlayer.PlaybackRate = speed;
            // A sound that is already playing only takes the new volume, loop and rate; it is not
            // restarted.
            if (soundPlayer.Status != SoundStatus.Playing)
            {
                soundPlayer.Play();
            }
        }

        public static void PlaySound(string soundFile, bool loop, float volume)
        {
            AudioManager.PlaySound(soundFile, loop, volume, 1.0f);
        }

        public static void PlaySound(string soundFile, bool loop, float volume, float speed)
        {
            if (_soundIDs.ContainsKey(soundFile) == false)
            {
                return;
            }
            int soundID = _soundIDs[soundFile];

            AudioManager.PlaySound(soundID, loop, volume, speed);
        }

        public static void StopSound(int soundID)
        {
            if (soundID == 0)
            {
                return;
            }

            SoundPlayer soundPlayer = _soundPlayers[soundID];

            if (soundPlayer.Status == SoundStatus.Playing)
            {
                soundPlayer.Stop();
            }
        }

        public static void StopSound(string soundFile)
        {
            if (_soundIDs.ContainsKey(soundFile) == false)
            {
                return;
            }
            int soundID = _soundIDs[soundFile];


            AudioManager.StopSound(soundID);
        }

        public static void DestroySound(int soundID)
        {
            if (soundID == 0)
            {
                return;
            }

            //Destroy in the instance mananger
            if (_soundInstances.ContainsKey(soundID))
            {
                Sound sound = _soundInstances[soundID];
                SoundPlayer soundPlayer = _soundPlayers[soundID];

                // The player and the sound are checked separately, and an unload is reported only
                // for a non-null sound.
                if (soundPlayer != null)
                {
                    soundPlayer.Stop();
                    soundPlayer.Dispose();
                }

                if (sound != null)
                {
                    sound.Dispose();
                    MemoryManager.ReportResourceUnload(_soundBytes[soundID]);
                }
                
                _soundInstances.Remove(soundID);
                _soundPlayers.Remove(soundID);
                _soundBytes.Remove(soundID);
                _currentSoundCount--;
            }
            
            //Remove all references if they exist.
            if (_soundFiles.ContainsKey(soundID))
            {
                string file = _soundFiles[soundID];
                _soundFiles.Remove(soundID);
                _soundIDs.Remove(file);
            }
        }

        public static void DestroySound(string soundFile)
        {
            if (_soundIDs.ContainsKey(soundFile) == false)
            {
                return;
            }
            int soundID = _soundIDs[soundFile];

            AudioManager.DestroySound(soundID);
        }

        public static void DestroyAllSounds()
        {
            // The IDs are copied out first because DestroySound removes entries from _soundIDs,
            // and changing a dictionary while enumerating it throws.
            int[] keys = new int[_soundIDs.Count];
            _soundIDs.Values.CopyTo(keys, 0);
            int length = keys.Length;
            for (int i = 0; i < length; i++)
            {
                DestroySound(keys[i]);
            }            
        }

        #endregion

        #region Short Sound

        public static void PlayShortSound(string file, bool loop, float volume)
        {
            PlayShortSound(AudioManager.shortSoundSource, file, loop, volume);
        }

        public static void PlayShortSound(FilePackage source, string file, bool loop, float volume)
        {
            // Runs before the checks, so the previous copy under this name is released even when
            // the new play is refused. Because this is a dictionary lookup, a null file throws
            // here.
            StopShortSound(file);


            if (enabled == false)
            {
                return;
            }

            if (file == null)
            {
                return;
            }

            if (file == "")
            {
                return;
            }

            if (source == null)
            {
                return;
            }

            if (source.HasFile(file + ".wav") == false)
            {
                return;
            }

            byte[] soundBytes;
            // Every play reads the file again and builds a new Sound and player; nothing is cached
            // between plays.
            source.GetFile(file + ".wav", out soundBytes);

            Sound sound = new Sound(soundBytes);
            SoundPlayer soundPlayer = sound.CreatePlayer();            

            MemoryManager.ReportResourceLoad(soundBytes.Length);
            soundPlayer.Volume = volume * masterVolume;
            soundPlayer.Loop = loop;
            soundPlayer.Play();

            // Stored under the name after Play starts, taking the slot that StopShortSound emptied
            // above.
            _shortSoundInstances[file] = sound;
            _shortSoundPlayers[file] = soundPlayer;
            _shortSoundBytes[file] = soundBytes.Length;
        }

        public static void StopShortSound(string file)
        {
            if (_shortSoundPlayers.ContainsKey(file))
            {
                // The player is stopped and disposed before its sound.
                _shortSoundPlayers[file].Stop();
                _shortSoundPlayers[file].Dispose();
                _shortSoundPlayers.Remove(file);
            }

            if (_shortSoundInstances.ContainsKey(file))
            {
                _shortSoundInstances[file].Dispose();
                _shortSoundInstances.Remove(file);               
                MemoryManager.ReportResourceUnload(_shortSoundBytes[file]);
                _shortSoundBytes.Remove(file);
            }
        }

        public static void StopAllShortSounds()
        {
            // The keys are copied first because StopShortSound removes entries while the loop
            // runs.
            string[] keys = new string[_shortSoundInstances.Count];
            _shortSoundInstances.Keys.CopyTo(keys, 0);
            int length = keys.Length;
            for (int i = 0; i < length; i++)
            {
                StopShortSound(keys[i]);
            }
        }

        #endregion

        /// <summary>
        /// Has to be called regularly: short sounds that have reached Stopped are released here.
        /// Otherwise a finished sound stays loaded until its name is played or stopped again.
        /// </summary>
        public static void UpdateShortSounds()
        {
            string[] keys = new string[_shortSoundInstances.Count];
            _shortSoundInstances.Keys.CopyTo(keys, 0);
            int length = keys.Length;
            for (int i = 0; i < length; i++)
            {
                string shortSoundName = keys[i];
                if (_shortSoundPlayers[shortSoundName].Status == SoundStatus.Stopped)
                {
                    StopShortSound(shortSoundName);
                }
            }
        }


        /// <summary>
        /// Prints each cached sound name to the console, one per line.
        /// </summary>
        public static void TraceSounds()
        {
            foreach (KeyValuePair<string, int> pair in _soundIDs)
            {
                Console.WriteLine(pair.Key);
            }
        }
    }
}
