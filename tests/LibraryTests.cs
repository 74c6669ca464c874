using System.Collections.Generic;
using Xunit;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Haunter.buildings;
using Haunter.common;
using SFB.anim;
using SFB.textures;

namespace HauntTheHouse.Tests
{
	public class LibraryTests
	{
		class Step : HtHAction
		{
			public string name;
			public List<string> log;

			public override void Start() { log.Add(name + " start"); }
			public override void Stop() { log.Add(name + " stop"); }
			public override void Act() { log.Add(name + " act"); }
		}

		[Fact]
		public void ActorsStackTheirActions()
		{
			List<string> log = new List<string>();
			Step floating = new Step { name = "float", log = log };
			Step haunting = new Step { name = "haunt", log = log };
			Step relaxing = new Step { name = "relax", log = log };
			HtHActor actor = new HtHActor(null);

			actor.PushAction(floating);
			actor.PushAction(haunting);
			Assert.Same(actor, haunting.Actor);
			actor.PopAction();
			actor.ReplaceAction(relaxing);
			actor.ReplaceAction(relaxing);
			actor.Act();
			actor.PopAction();
			actor.Act();

			Assert.Equal(new[] { "float start", "float stop", "haunt start", "haunt stop", "float start", "float stop", "relax start", "relax act", "relax stop" }, log);
		}

		[Fact]
		public void AnimationsDrawTheirVariablesWhereTheyTrackThemAndNothingWithoutASequence()
		{
			Town.ContinueNewGame();
			FlAn anim = BuildingManager.clockTower.hauntables.hauntableList[0].hauntedAnimations;
			string map = "hauntable" + BuildingManager.clockTower.hauntables.hauntableList[0].hauntableID;
			List<TextureSprite> sprites = new List<TextureSprite> { new TextureSprite(map), new TextureSprite(map), new TextureSprite(map) };
			FlAnPlayer player = anim.CreatePlayer();
			player.SetSequence("still");
			player.SetVariable("$face", 3);
			anim.TrackClip("$face");

			Assert.Equal(2, anim.RenderFrame(player, sprites));
			Vector2 face = anim.GetTrackedClip("$face");
			Assert.NotEqual(Vector2.Zero, face);
			Assert.Equal(TextureManager.GetMap(map).texturePositions["face3"].size, sprites[1].Size);
			Assert.False(sprites[2].Visible);

			anim.RenderFrame(player, sprites, new Vector2(100, 50));
			Assert.Equal(face + new Vector2(100, 50), anim.GetTrackedClip("$face"));

			player.SetVariable("$face", 0);
			Assert.Equal(1, anim.RenderFrame(player, sprites));
			Assert.Equal(Vector2.Zero, anim.GetTrackedClip("$face"));
			Assert.False(sprites[1].Visible);

			player.SetSequence(null);
			Assert.Equal(0, anim.RenderFrame(player, sprites));
			Assert.False(sprites[0].Visible);
		}

		[Fact]
		public void MapsTrimTheBlackBoxesAndScaleTheAtmosphereBarFromItsWholeSize()
		{
			TownScene town = Town.ContinueNewGame();
			TextureMap clock = TextureManager.GetMap("clockGraphics");
			TexturePosition box = clock.texturePositions["instance2923"];
			TRS tile = clock.textureInfo.Tiles[clock.texturePositionCacheIDs["instance2923"]];
			Assert.Equal(box.uvPosition, tile.T);
			Assert.Equal(box.originalSize.X - 4, box.uvSize.X * clock.size.X, 3);

			TextureMap hud = TextureManager.GetMap("hud");
			town.hud.Atmosphere = 25;
			town.hud.Atmosphere = 50;
			Assert.Equal(hud.texturePositions["bar"].uvSize.X * 0.5f, hud.textureInfo.Tiles[hud.texturePositionCacheIDs["bar"]].S.X, 5);
		}
	}
}
