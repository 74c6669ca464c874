/*
 * Holds five static Building slots that any code can reach; nothing here assigns them, so each
 * stays null until it is set elsewhere.
 */
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Environment;


using SFB.textures;
using SFB.audio;
using SFB.files;
using SFB.anim;
using SFB.memory;
using Haunter.hauntables;
using Haunter.ghosts;

namespace Haunter.buildings
{
	public class BuildingManager
	{
		public static Building museum;
		public static Building hospital;
		public static Building clockTower;
		public static Building theatre;
		public static Building ship;
		
		/// <summary>
		/// The private constructor blocks instances, so the class is used only through its static
		/// fields.
		/// </summary>
		private BuildingManager() {
			
		}
	}
}
