/*
 * Manages the special humans in a building. Each constructor name whose ghost is not yet found
 * gets a texture map, an animation, a position, a hauntable trigger id and three voice sound
 * names. Load creates the sounds and, for specials still unfound, an animated sprite under
 * specialsNode; Unload removes those sprites and their textures, and Dispose releases the maps.
 * Each Update advances the sprites and now and then plays a speech line. Once the tracked appear
 * clip leaves zero, it marks the ghost found, adjusts building and game stats and moves the ghost
 * into this building.
 */
using System;
using System.Collections.Generic;

using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using SFB.textures;
using SFB.anim;
using SFB.tools;
using SFB.audio;
using SFB.memory;
using Haunter.ghosts;
using HauntTheHouse;

namespace Haunter.buildings
{
    public class BuildingSpecials
    {
        protected Building _building;

		public Node specialsNode = new Node();

        /// <summary>
        /// Filled only in AddSpecial and keyed by special name. Load and Unload iterate it, so it
        /// defines which specials this building holds.
        /// </summary>
        protected Dictionary<string, Vector2> _specialsPositions = new Dictionary<string, Vector2>();

        protected Dictionary<string, FlAn> _specialsAnims = new Dictionary<string, FlAn>();

        protected List<FlAnSprite> _specialsList = new List<FlAnSprite>();

        /// <summary>
        /// Holds only the specials whose sprite Load created. Update walks it, and both trigger
        /// checks index it.
        /// </summary>
        protected Dictionary<string, FlAnSprite> _specialsLookup = new Dictionary<string, FlAnSprite>();

        /// <summary>
        /// Maps a hauntable id to a special name; if two specials share a trigger, only the later
        /// one is kept.
        /// </summary>
        protected Dictionary<int, string> _specialHauntableLookup = new Dictionary<int, string>();

        /// <summary>
        /// Sound names built in AddSpecial from the capitalised special name.
        /// </summary>
        protected Dictionary<string, string> _specialDeathSounds = new Dictionary<string, string>();

        protected Dictionary<string, string> _specialSpeak1Sounds = new Dictionary<string, string>();

        protected Dictionary<string, string> _specialSpeak2Sounds = new Dictionary<string, string>();

        /// <summary>
        /// Throws if a name is missing from ghostLookup. Specials whose ghost is already found are
        /// skipped entirely and get no map, animation or sounds.
        /// </summary>
        public BuildingSpecials(string[] specialsList, Building building)
		{
            _building = building;

			for (int i = 0, l = specialsList.Length; i < l; i++)
            {
                string specialName = specialsList[i];
                Ghost ghost = GhostManager.instance.ghostLookup[specialName];

                if (ghost.found == false)
                {
                    Vector2 position = ghost.humanPosition;
                    int hauntableTrigger = ghost.hauntableTrigger;
                    AddSpecial(specialName, position, hauntableTrigger);
                }
			}
		}

		private void AddSpecial(string specialName, Vector2 position, int hauntableTrigger)
		{
            TextureManager.AddMap(specialName, "specials/" + specialName + "/library");
			_specialsAnims[specialName] = new FlAn("specials/" + specialName + "/" + specialName + ".flan");
            _specialsPositions[specialName] = position;
            _specialHauntableLookup[hauntableTrigger] = specialName;

            // Capitalises only the first letter, so a name "abc" gives "Abc Death" and "Abc speak
            // 1". An empty name would throw in Substring.
            string titleSpecialName = specialName.Substring(0, 1).ToUpper() + specialName.Substring(1);
            _specialDeathSounds[specialName] = "voices/Ghosts & Special Humans/" + titleSpecialName + " Death";
            _specialSpeak1Sounds[specialName] = "voices/Ghosts & Special Humans/" + titleSpecialName + " speak 1";
            _specialSpeak2Sounds[specialName] = "voices/Ghosts & Special Humans/" + titleSpecialName + " speak 2";
        }
			
		/// <summary>
		/// Sounds are created for every special in the position table, but a sprite is made only
		/// while its ghost is still unfound.
		/// </summary>
		public void Load()
		{
			foreach (KeyValuePair<string, Vector2> keyValue in _specialsPositions)
			{
                string specialName = keyValue.Key;
                Vector2 position = keyValue.Value;
                Ghost ghost = GhostManager.instance.ghostLookup[specialName];

                AudioManager.CreateSound(_specialDeathSounds[specialName]);
                AudioManager.CreateSound(_specialSpeak1Sounds[specialName]);
                AudioManager.CreateSound(_specialSpeak2Sounds[specialName]);

                if (ghost.found == false)
                {
                    TextureManager.GetMap(specialName).LoadTexture();

				    TextureManager.GetMap(specialName).ScaleTexturePosition("appear_" + specialName, Vector2.Zero);

					FlAnSprite flanSprite = new FlAnSprite(specialName);

					flanSprite.SetAnimation(_specialsAnims[specialName]);
					// The appear clip is tracked so Update can read its position each frame
					// through GetTrackedClip.
					flanSprite.Animation.TrackClip("appear_" + specialName);
					flanSprite.SetSequence("loop");
                    flanSprite.Position = position;

					specialsNode.AddChild(flanSprite);
					_specialsList.Add(flanSprite);
					_specialsLookup[specialName] = flanSprite;
				}
			}
		}

		/// <summary>
		/// Only sprites present in _specialsLookup are removed, so a second call, or a special that
		/// Load skipped, is passed over.
		/// </summary>
		public void Unload()
		{
			foreach (KeyValuePair<string, Vector2> keyValue in _specialsPositions)
			{
                string specialName = keyValue.Key;

                if (_specialsLookup.ContainsKey(specialName) == true)
                {
                    TextureManager.GetMap(specialName).UnloadTexture();

					FlAnSprite flanSprite = _specialsLookup[specialName];

					_specialsList.Remove(flanSprite);
					specialsNode.RemoveChild(flanSprite, true);
					_specialsLookup.Remove(specialName);
				}
			}
		}

		/// <summary>
		/// Releases each map added in AddSpecial, since the anims table has the same keys, and
		/// removes any sprites left under specialsNode.
		/// </summary>
		public void Dispose()
		{
			foreach (KeyValuePair<string, FlAn> keyValue in _specialsAnims)
			{
				TextureManager.ReleaseMap(keyValue.Key);
			}

			specialsNode.RemoveAllChildren(true);
		}

		public void Update()
		{
			foreach (KeyValuePair<string, FlAnSprite> valKey in _specialsLookup)
			{
				valKey.Value.NextFrame();

				Ghost ghost = GhostManager.instance.ghostLookup[valKey.Key];

				if (ghost.found == false)
				{
					// Each special has roughly a one-in-a-thousand chance per call of speaking.
					// pan is 100 over the distance to the player ghost, capped at 1, so 400 units
					// away gives 0.25; at zero distance the float division gives infinity, which
					// the cap turns into 1.
					if (MathsTools.FlipCoin(0.001f) == true)
					{
						float pan = 100 / (GhostManager.instance.ghost.position - _specialsPositions[valKey.Key]).Length();

						if (pan > 1.0f)
						{
							pan = 1.0f;
						}

						if (MathsTools.FlipCoin() == true)
						{
							AudioManager.PlaySound(_specialSpeak1Sounds[valKey.Key], false, pan);
						}
						else
						{
							AudioManager.PlaySound(_specialSpeak2Sounds[valKey.Key], false, pan);
						}
					}
				}

				// A non-zero tracked position triggers the rescue below, and the found check keeps
				// it to once per ghost.
				Vector2 position = valKey.Value.Animation.GetTrackedClip("appear_" + valKey.Key);

				if (position != Vector2.Zero && ghost.found == false)
				{
                    ghost.found = true;
                    _building.stats.killed++;
                    _building.stats.people--;
                    _building.stats.special--;
                    _building.peopleDirty = true;

					// The clip position is mapped through the sprite's transform before it is
					// given to the ghost, which then starts with velocity (0, 10).
					position = valKey.Value.GetTransform().Matrix4().TransformPoint(new Vector3(position, 0.0f)).Xy;
					ghost.position = position;
					ghost.velocity = new Vector2(0.0f, 10.0f);

					// The ghost is detached from its previous building before being added here, so
					// it belongs to one building at a time.
					if (ghost.building != null)
					{
						ghost.building.RemoveGhost(ghost);
					}

					_building.AddGhost(ghost);

					ghost.ShowTail();

                    // The count and the per-ghost flag are saved immediately, so a found ghost
                    // stays found.
                    GameStats.ghostsFound++;
                    GameStats.ghostsFoundLookup[ghost.ghostID] = true;
                    ghost.building.hud.UpdateGhosts();
                    GameStats.Save();
				}
			}
		}

        /// <summary>
        /// Starts the one-shot death sequence for the special tied to this hauntable. It skips
        /// unknown ids, found ghosts and a death already playing, so the death sound plays once.
        /// </summary>
        public void CheckHauntableTrigger(int hauntableID)
        {
            if (_specialHauntableLookup.ContainsKey(hauntableID) == true)
            {
                string specialID = _specialHauntableLookup[hauntableID];
                Ghost ghost = GhostManager.instance.ghostLookup[specialID];

                if (ghost.found == false && _specialsLookup[specialID].Player.mainPlayhead.sequence != "death")
                {
                    _specialsLookup[specialID].SetSequence("death");
                    _specialsLookup[specialID].loop = false;
                    AudioManager.PlaySound(_specialDeathSounds[specialID], false, 2.0f);
                }
            }
        }

        /// <summary>
        /// Adds 0.5 atmosphere on each call for a living special, so four calls add 2.0. It stops
        /// adding once the death sequence has begun.
        /// </summary>
        public void CheckHauntablePreTrigger(int hauntableID)
        {
            if (_specialHauntableLookup.ContainsKey(hauntableID) == true)
            {
                string specialID = _specialHauntableLookup[hauntableID];
                Ghost ghost = GhostManager.instance.ghostLookup[specialID];

                if (ghost.found == false && _specialsLookup[specialID].Player.mainPlayhead.sequence != "death")
                {
                    _building.stats.atmosphere += 0.5f;
                }
            }
        }
    }
}
