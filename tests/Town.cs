/*
 * shared helpers for the town tests. Continue saves whatever GameStats holds, presses Cross on the
 * title, runs until the town scene and then one more frame. Get reads any instance field by
 * reflection.
 */
using System.Reflection;
using HauntTheHouse;
using Haunter.buildings;
using Haunter.ghosts;
using Sce.PlayStation.Core.Input;

namespace HauntTheHouse.Tests
{
	// a saved game continued from the title, up to the town
	public static class Town
	{
		public static TownScene Continue()
		{
			GameStats.Save();
			Game.Start(new TitleScene());
			Game.Press(GamePadButtons.Cross);
			TownScene town = Game.RunUntil<TownScene>();
			Game.Frame();
			return town;
		}

		// a new game's state, saved
		public static TownScene ContinueNewGame()
		{
			GameStats.Reset();
			return Continue();
		}

		public static Ghost Ghost
		{
			get { return GhostManager.instance.ghost; }
		}

		public static T Get<T>(object owner, string field)
		{
			// walks up from the runtime type, because GetField on a derived type does not return
			// private fields declared on its base classes.
			for (System.Type type = owner.GetType(); type != null; type = type.BaseType)
			{
				FieldInfo info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
				if (info != null)
				{
					// the cast throws if T does not match the field's type exactly.
					return (T)info.GetValue(owner);
				}
			}
			// reached only when no type in the chain declares the field.
			throw new System.MissingFieldException(field);
		}
	}
}
