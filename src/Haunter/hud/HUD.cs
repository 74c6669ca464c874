/*
 * Drives the in-game heads-up display by writing integer variables, offsets and positions into a
 * shared static Layout. Atmosphere (0–100) resizes the bar, picks one of eight meter frames, and
 * re-checks the power slots while a hauntable is selected. The $crossAction variable moves between
 * ranges as the player nears a ghost, moves over a hauntable, possesses it, releases it or leaves
 * it. The per-building Update methods show people remaining and record the ticks elapsed since
 * StartTime when a building empties.
 */
using System;

using Sce.PlayStation.Core;
using SFB.textures;
using SFB.layout;

using Haunter.buildings;
using Haunter.hauntables;

namespace Haunter.hud
{
	public class HUD {
		public const string MUSEUM = "museum";
		public const string HOSPITAL = "hospital";
		public const string CLOCK = "clock";
		public const string THEATRE = "theatre";
		public const string SHIP = "ship";

		/// <summary>
		/// Must be assigned before any HUD is constructed, because the constructor calls Load on
		/// it.
		/// </summary>
		public static Layout layout;
		public float Atmosphere {
			get { return _atmosphere; }
			// Only a real change triggers the texture rescale and the layout updates.
			set { if (value != _atmosphere) {
				_atmosphere = value;
				_map.ScaleCachedTexturePosition("bar", new Vector2(_atmosphere/100f, 1));
				// The bar width scales linearly: an atmosphere of 50 gives 374 of the full 748.
				layout.SetPositionSize("bar", new Vector2(748f * _atmosphere / 100f, 30f));
				// The frame is 1 + (int)(7·a/100): 0 gives 1, 50 gives 1 + 3 = 4, and 100 gives 8.
				layout.SetVariable("$atmosphere", 1 + (int)(7 * _atmosphere /100f));
				if (_currentHauntable != null) {
					UpdatePowers();
				}
			} }
		}
		
		public float GhostPos {
			set { layout.SetVariableOffset("$ghost", new Vector2(value, 0)); }
		}

		
		private SFB.textures.TextureMap _map;

		private float _atmosphere = 0f;

		private int _currentGhostID = 1;

		private Hauntable _currentHauntable;

		/// <summary>
		/// Each holds the people count seen on the previous update, so the Update methods can
		/// detect the step from 1 to 0.
		/// </summary>
		private int _museumPeople = 20;
		private int _hospitalPeople = 20;
		private int _shipPeople = 20;
		private int _theatrePeople = 20;

		public long startTicks;
		public long museumTicks;
		public long hospitalTicks;
		public long theatreTicks;
		public long shipTicks;
		
		private int _ghostsFound = 1;

		/// <summary>
		/// useCount is indexed by hauntableID and ghostCount by ghost ID, so IDs must stay below
		/// 150 and 12 respectively.
		/// </summary>
		public int[] useCount = new int[150];
		public int[] ghostCount = new int[12];
		
		public HUD() {
			_map = TextureManager.GetMap("hud");

			layout.Load();
			layout.SetVariable("$building", 3);
			layout.SetVariable("$atmosphere", 1);
			layout.SetVariable("$crossAction", 1);
			layout.SetVariable("$power1", 0);
			layout.SetVariable("$power2", 0);
			layout.SetVariable("$power3", 0);
			layout.SetVariable("$bells", 1);
			layout.SetVariable("$ghost", 1);

			// Ghost 1 is counted from the start, matching the default _currentGhostID.
			ghostCount[1] = 1;

			// Because 100 differs from the initial 0, the setter runs and sizes the bar to full;
			// no hauntable is set yet, so the powers are left alone.
			Atmosphere = 100;
		}

		public void StartTime() {
			startTicks = DateTime.Now.Ticks;
		}
		/// <summary>
		/// Writes the ticks (100 ns each) elapsed since startTicks into the given field; without an
		/// earlier StartTime, startTicks is 0 and the raw current tick count is stored.
		/// </summary>
		public void RecordTime(ref long time) {
			time = DateTime.Now.Ticks - startTicks;
		}
		
		public void GetNearGhost(int ghostID) {
			// The $crossAction ranges are: the ghost ID itself, 10 + ghostID when near a ghost, 20
			// + hauntableID when over a hauntable, and 161 + hauntableID when possessing.
			// Hauntable 5 gives 25 and then 166.
			layout.SetVariable("$crossAction", 10 + ghostID);
		}
		
		public void AwayFromGhost() {
			layout.SetVariable("$crossAction", _currentGhostID);
		}
		
		public void SetGhost(int ghostID) {
			_currentGhostID = ghostID;
			ghostCount[ghostID]++;
		}
		
		/// <summary>
		/// Must run before PossessHauntable, UnpossessHauntable or UpdatePowers, all of which
		/// dereference _currentHauntable.
		/// </summary>
		public void OverHauntable(Hauntable hauntable) {
			_currentHauntable = hauntable;

			UpdatePowers();
			
			layout.SetVariable("$crossAction", 20 + _currentHauntable.hauntableID);
		}
		
		protected void UpdatePowers() {
			// A static hauntable fills up to three slots with its first three powers, using frames
			// 1, 3 and 2. A moving one puts MOVE (frame 4) in slot 1 and shifts its first two
			// powers into slots 2 and 3. Any further powers are not shown.
			if (_currentHauntable.moveType == Hauntable.MOVE_NONE) {
				if (_currentHauntable.haunting.powers.Count >= 1) {
					SetPower("$power1", _currentHauntable.haunting.powers[0], 1);
				}
				if (_currentHauntable.haunting.powers.Count >= 2) {
					SetPower("$power2", _currentHauntable.haunting.powers[1], 3);
				}
				if (_currentHauntable.haunting.powers.Count >= 3) {
					SetPower("$power3", _currentHauntable.haunting.powers[2], 2);
				}
			} else {
				layout.SetVariable("$power1", 4);
				// The zero offset keeps the MOVE label from inheriting a width offset left by an
				// earlier SetPower on this slot.
				layout.SetVariableOffset("$power1", Vector2.Zero);
				layout.SetVariablePosition("$power1", "textPow", "MOVE");
				if (_currentHauntable.haunting.powers.Count >= 1) {
					SetPower("$power2", _currentHauntable.haunting.powers[0], 1);
				}
				if (_currentHauntable.haunting.powers.Count >= 2) {
					SetPower("$power3", _currentHauntable.haunting.powers[1], 3);
				}
			}
		}
		
		public void PossessHauntable() {
			layout.SetVariable("$crossAction", 161 + _currentHauntable.hauntableID);
			useCount[_currentHauntable.hauntableID]++;
		}
		
		public void UnpossessHauntable() {
			layout.SetVariable("$crossAction", 20 + _currentHauntable.hauntableID);
		}
		
		public void OutHauntable() {
			layout.SetVariable("$power1", 0);
			layout.SetVariable("$power2", 0);
			layout.SetVariable("$power3", 0);
			
			layout.SetVariable("$crossAction", _currentGhostID);
			
			// Clearing this stops later Atmosphere changes from calling UpdatePowers.
			_currentHauntable = null;
		}
		
		private void SetPower(string name, HauntPower power, int frame) {
			// The offset grows with the power level: level 40 gives 280 of 700.
			float width = 700f * power.level / 100f;
			layout.SetVariableOffset(name, new Vector2(width, 0));
			
			// A power is usable only when its level does not exceed the current atmosphere. At
			// atmosphere 50, a level-60 power shows frame 5 and gets no label.
			if (power.level <= _atmosphere) {
				layout.SetVariable(name, frame);
				layout.SetVariablePosition(name, "textPow", power.powerName);
			} else {
				layout.SetVariable(name, 5);
			}
		}
		
		public void SetBuilding(Building building) {
			// A building name matching none of the five constants leaves $building unchanged (it
			// starts at 3).
			switch (building.buildingName) {
				case MUSEUM:
					layout.SetVariable("$building", 1);
					break;
				case HOSPITAL:
					layout.SetVariable("$building", 2);
					break;
				case CLOCK:
					layout.SetVariable("$building", 3);
					break;
				case THEATRE:
					layout.SetVariable("$building", 4);
					break;
				case SHIP:
					layout.SetVariable("$building", 5);
					break;
			}
		}
		
		public void UpdateMuseum() {
			// The time is recorded only when the previous update saw exactly 1 person and this one
			// sees 0.
			if (HauntTheHouse.GameStats.museum.people == 0 && _museumPeople == 1) {
				RecordTime(ref museumTicks);
			}

			_museumPeople = HauntTheHouse.GameStats.museum.people;
			// The +1 turns the count into a frame number, so 0 people shows frame 1.
			layout.SetVariable("$museumLeft", HauntTheHouse.GameStats.museum.people + 1);
		}
		
		public void UpdateHospital() {
			if (HauntTheHouse.GameStats.hospital.people == 0 && _hospitalPeople == 1) {
				RecordTime(ref hospitalTicks);
			}
			
			_hospitalPeople = HauntTheHouse.GameStats.hospital.people;
			layout.SetVariable("$hospitalLeft", HauntTheHouse.GameStats.hospital.people + 1);
		}
		
		public void UpdateTheatre() {
			if (HauntTheHouse.GameStats.theatre.people == 0 && _theatrePeople == 1) {
				RecordTime(ref theatreTicks);
			}
			
			_theatrePeople = HauntTheHouse.GameStats.theatre.people;
			layout.SetVariable("$theatreLeft", HauntTheHouse.GameStats.theatre.people + 1);
		}
		
		public void UpdateShip() {
			if (HauntTheHouse.GameStats.ship.people == 0 && _shipPeople == 1) {
				RecordTime(ref shipTicks);
			}
			
			_shipPeople = HauntTheHouse.GameStats.ship.people;
			layout.SetVariable("$shipLeft", HauntTheHouse.GameStats.ship.people + 1);
		}
		
		public void UpdateGhosts() {
			_ghostsFound = HauntTheHouse.GameStats.ghostsFound;
			// The found-ghost count is used directly as the bells frame.
			layout.SetVariable("$bells", _ghostsFound);
		}
	}
}
