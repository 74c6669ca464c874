/*
 * Tests library parts one at a time by calling them directly rather than through frames: the
 * HtHActor action stack, FlAn animations and their players, texture maps, FilePackage paks, Layout
 * variables and digit numbers, Rect and GameCam. Tests that need game data first load it with
 * Town.ContinueNewGame or Game.Start. Several read private fields through Town.Get to see what a
 * call changed. Step only logs, so the order of Start, Stop and Act calls can be compared as a
 * list of strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;
using Sce.PlayStation.Core;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Haunter.buildings;
using Haunter.common;
using SFB.anim;
using SFB.core;
using SFB.files;
using SFB.geom;
using SFB.layout;
using SFB.tools;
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

			// Each call's log: pushing float starts float; pushing haunt stops float and starts
			// haunt; popping stops haunt and starts float again; the first replace stops float and
			// starts relax; the second replace with the same action logs nothing; Act reaches only
			// the top action; the last pop stops relax and starts nothing; and Act on the empty
			// stack logs nothing.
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
			// The clip is tracked before rendering so that RenderFrame records where $face is
			// drawn. With $face at 3, two sprites are used: the second is sized as the map's face3
			// frame and the third is hidden. An offset passed to RenderFrame moves the tracked
			// point by the same amount.
			anim.TrackClip("$face");

			Assert.Equal(2, anim.RenderFrame(player, sprites));
			Vector2 face = anim.GetTrackedClip("$face");
			Assert.NotEqual(Vector2.Zero, face);
			Assert.Equal(TextureManager.GetMap(map).texturePositions["face3"].size, sprites[1].Size);
			Assert.False(sprites[2].Visible);

			anim.RenderFrame(player, sprites, new Vector2(100, 50));
			Assert.Equal(face + new Vector2(100, 50), anim.GetTrackedClip("$face"));

			// A variable at 0 draws nothing for itself: one sprite is used, the second is hidden
			// and the tracked point goes back to zero. Without a sequence nothing is drawn and the
			// count is 0.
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
			// The entry name is used as it stands in the clock map. Its tile starts at the entry's
			// uv position, and its uv width times the map's pixel width is its original width less
			// 4, so an entry 100 pixels wide gets a 96-pixel tile.
			TexturePosition box = clock.texturePositions["instance2923"];
			TRS tile = clock.textureInfo.Tiles[clock.texturePositionCacheIDs["instance2923"]];
			Assert.Equal(box.uvPosition, tile.T);
			Assert.Equal(box.originalSize.X - 4, box.uvSize.X * clock.size.X, 3);

			TextureMap hud = TextureManager.GetMap("hud");
			// Setting 25 first checks that the bar at 50 does not build on the earlier width. At
			// 50, its tile is half the bar's full uv width.
			town.hud.Atmosphere = 25;
			town.hud.Atmosphere = 50;
			Assert.Equal(hud.texturePositions["bar"].uvSize.X * 0.5f, hud.textureInfo.Tiles[hud.texturePositionCacheIDs["bar"]].S.X, 5);
		}

		[Fact]
		public void PaksGiveTheirFilesByNameAndFailOnWhatTheyLack()
		{
			// 8388608 is 8 MiB. The package built with 16 throws ArgumentOutOfRangeException on
			// the same pak, so the constructor's number bounds what LoadPackage can take.
			FilePackage pak = new FilePackage(8388608);
			pak.LoadPackage("aPak/paks/endingfiles.pak");

			Assert.True(pak.HasFile("ending/end.lyb"));
			Assert.False(pak.HasFile("ending/none.lyb"));
			// GetFile and GetMemoryStream give the same bytes for a name. A missing name throws
			// KeyNotFoundException, and a missing pak throws FileNotFoundException.
			byte[] file = pak.GetFile("ending/end.lyb");
			Assert.Equal(file, pak.GetMemoryStream("ending/end.lyb").ToArray());
			Assert.Throws<KeyNotFoundException>(() => pak.GetFile("ending/none.lyb"));
			Assert.Throws<FileNotFoundException>(() => pak.LoadPackage("aPak/paks/none.pak"));
			Assert.Throws<ArgumentOutOfRangeException>(() => new FilePackage(16).LoadPackage("aPak/paks/endingfiles.pak"));
		}

		[Fact]
		public void LayoutsShowVariablesWhereTheyStandAndNumbersDigitByDigit()
		{
			// Game.Start replaces FileManager.fileSource with a fresh package, so the pak is
			// loaded after that call. The layerStart of $rank is the index of the sprite that
			// variable draws into.
			Game.Start(new Scene());
			FileManager.fileSource.LoadPackage("aPak/paks/endingfiles.pak");
			TextureMap map = TextureManager.AddMap("ending", "ending/library", false, false, true);
			Layout layout = new Layout("ending/end.lyb", "ending", true);
			layout.Load();
			List<RawSpriteTile> sprites = Town.Get<List<RawSpriteTile>>(layout, "_sprites");
			int rank = Town.Get<Dictionary<string, LayoutVariable>>(layout, "_variableData")["$rank"].layerStart;

			// A value picks the tile named after the variable plus the number, here rank3. An
			// offset moves the quad by exactly that vector, and a value of 0 leaves the sprite
			// with zero size.
			layout.SetVariable("$rank", 3);
			Assert.Equal(map.texturePositionCacheIDs["rank3"], sprites[rank].TileIndex2D.X);
			Vector2 at = sprites[rank].Quad.T;
			layout.SetVariableOffset("$rank", new Vector2(10, 0));
			Assert.Equal(at + new Vector2(10, 0), sprites[rank].Quad.T);
			layout.SetVariable("$rank", 0);
			Assert.Equal(Vector2.Zero, sprites[rank].Quad.S);

			// Each digit is stored as the digit plus one, with the leading digit of the two in
			// $scared1 and the ones digit in $scared2: 7 gives 1 and 8, and 40 gives 5 and 1. With
			// the last argument true, a leading zero is hidden (value 0), as with 7, while a zero
			// after a digit still shows, as the 1 for the ones digit of 10.
			layout.SetNumber("$scared", 2, 7, false);
			Assert.Equal(1, layout.GetVariable("$scared1"));
			Assert.Equal(8, layout.GetVariable("$scared2"));
			layout.SetNumber("$scared", 2, 40, false);
			Assert.Equal(5, layout.GetVariable("$scared1"));
			Assert.Equal(1, layout.GetVariable("$scared2"));
			layout.SetNumber("$scared", 2, 7, true);
			Assert.Equal(0, layout.GetVariable("$scared1"));
			layout.SetNumber("$scared", 2, 10, true);
			Assert.Equal(2, layout.GetVariable("$scared1"));
			Assert.Equal(1, layout.GetVariable("$scared2"));
		}

		[Fact]
		public void PlayheadsStepOnAnimationTicksAndWrapAtTheEndOfTheirSequence()
		{
			Town.ContinueNewGame();
			FlAnPlayer player = BuildingManager.clockTower.hauntables.hauntableList[0].hauntedAnimations.CreatePlayer();
			string sequence = null;
			// The last sequence met in the lookup that has more than one frame and a name not
			// starting with an underscore is used, and it starts two frames from its end, so a
			// 10-frame sequence starts at frame 8. With shouldUpdate false, NextFrameAll leaves it
			// there; with shouldUpdate true it steps to 9, the last frame, and the next step wraps
			// to 0.
			foreach (KeyValuePair<string, int> total in player.mainPlayhead.framesTotalLookup)
			{
				if (total.Value > 1 && !total.Key.StartsWith("_")) sequence = total.Key;
			}
			player.SetSequence(sequence, player.mainPlayhead.framesTotalLookup[sequence] - 2);

			AnimationAccumulator.shouldUpdate = false;
			player.NextFrameAll();
			Assert.False(player.IsOnLastFrame);
			AnimationAccumulator.shouldUpdate = true;
			player.NextFrameAll();
			Assert.True(player.IsOnLastFrame);
			player.NextFrameAll();
			Assert.Equal(0, player.mainPlayhead.frame);
		}

		[Fact]
		public void RectsKeepTheirFarEdgesWhenTheNearOnesMoveAndGrowToAUnion()
		{
			// Rect(10, 20, 30, 40) spans x 10 to 40 and y 20 to 60. Moving Left and Bottom to 0
			// keeps those far edges and grows the size. The union with x -10 to -5 and y 5 to 105
			// keeps right at 40 and bottom at 0, giving a size of (50, 105). Contains counts
			// points on the edge, so (40, 105) is in and 40.5 is out.
			Rect rect = new Rect(10, 20, 30, 40);
			rect.Left = 0;
			rect.Bottom = 0;
			Assert.Equal(new Vector2(40, 60), rect.TopRight);

			rect.Union(new Rect(-10, 5, 5, 100));
			Assert.Equal(new Vector2(-10, 0), rect.BottomLeft);
			Assert.Equal(new Vector2(50, 105), rect.Size);
			Assert.True(rect.Contains(40, 105));
			Assert.False(rect.Contains(40.5f, 50));
		}

		[Fact]
		public void CameraEasesAfterWhatItFollowsAndStopsAtItsBounds()
		{
			// Position is the view's corner, the followed point less half of the 960 by 544
			// screen, and the bounds clamp that point. Snapping to (-500, 272) clamps x to 0 and
			// gives (-480, 0). Following (5000, 5000) ends at the bounds' far corner (2000, 1000)
			// less (480, 272), which is (1520, 728).
			GameCam cam = new GameCam(960, 544);
			cam.SetBounds(new Rect(0, 0, 2000, 1000));

			cam.SnapTo(-500, 272);
			Assert.Equal(new Vector2(-480, 0), cam.Position);

			cam.Follow(1000, 272);
			Assert.True(cam.IsMoving);
			Assert.InRange(cam.Position.X, -479, 0);
			// Following (1000, 272) eases: after one call x has moved only part of the way, and
			// after 201 calls it has settled near 1000 minus 480, which is 520, and IsMoving is
			// false.
			for (int i = 0; i < 200; i++)
			{
				cam.Follow(1000, 272);
			}
			Assert.False(cam.IsMoving);
			Assert.InRange(cam.Position.X, 517, 521);

			for (int i = 0; i < 200; i++)
			{
				cam.Follow(5000, 5000);
			}
			Assert.Equal(new Vector2(1520, 728), cam.Position);
		}
	}
}
