// Stand-in for the PlayStation Mobile SDK: GameEngine2D scene graph, Director and sprites (nothing is drawn).
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;

namespace Sce.PlayStation.HighLevel.GameEngine2D
{
	public class Node
	{
		public Vector2 Position = Vector2.Zero;
		public Vector2 Scale = Vector2.One;
		public Vector2 Rotation = Vector2.UnitX;
		public bool Visible = true;
		public List<Node> Children = new List<Node>();
		public Node Parent { get; private set; }

		internal int _order;
		internal bool _running;
		internal bool _scheduled;
		internal int _priority;
		internal List<ActionBase> _actions = new List<ActionBase>();

		public void AddChild(Node child)
		{
			AddChild(child, 0);
		}

		public void AddChild(Node child, int order)
		{
			if (child.Parent != null)
			{
				child.Parent.RemoveChild(child, false);
			}
			child._order = order;
			int index = Children.Count;
			while (index > 0 && Children[index - 1]._order > order)
			{
				index--;
			}
			Children.Insert(index, child);
			child.Parent = this;
			if (_running)
			{
				child.OnEnter();
			}
		}

		public void RemoveChild(Node child, bool cleanup)
		{
			if (!Children.Contains(child))
			{
				return;
			}
			if (child._running)
			{
				child.OnExit();
			}
			if (cleanup)
			{
				child.Cleanup();
			}
			Children.Remove(child);
			child.Parent = null;
		}

		public void RemoveAllChildren(bool cleanup)
		{
			foreach (Node child in Children.ToArray())
			{
				RemoveChild(child, cleanup);
			}
		}

		internal void Cleanup()
		{
			StopAllActions();
			UnscheduleUpdate();
			foreach (Node child in Children.ToArray())
			{
				child.Cleanup();
			}
		}

		public virtual void OnEnter()
		{
			_running = true;
			foreach (Node child in Children.ToArray())
			{
				child.OnEnter();
			}
		}

		public virtual void OnExit()
		{
			foreach (Node child in Children.ToArray())
			{
				child.OnExit();
			}
			_running = false;
		}

		public virtual void Update(float dt)
		{
		}

		public virtual void Draw()
		{
		}

		public void ScheduleUpdate()
		{
			ScheduleUpdate(0);
		}

		public void ScheduleUpdate(int priority)
		{
			_scheduled = true;
			_priority = priority;
		}

		public void UnscheduleUpdate()
		{
			_scheduled = false;
		}

		public void RunAction(ActionBase action)
		{
			_actions.Add(action);
			action.Start(this);
		}

		public void StopAllActions()
		{
			foreach (ActionBase action in _actions)
			{
				action.Stop();
			}
			_actions.Clear();
		}

		public Matrix3 GetTransform()
		{
			return Matrix3.TRS(Position, Rotation, Scale);
		}

		internal bool InScene(Scene scene)
		{
			Node node = this;
			while (node.Parent != null)
			{
				node = node.Parent;
			}
			return scene != null && node == scene;
		}

		internal void StepActions(float dt)
		{
			foreach (ActionBase action in _actions.ToArray())
			{
				if (!_actions.Contains(action) || !InScene(Director.Instance.CurrentScene))
				{
					continue;
				}
				if (action.Step(dt))
				{
					action.Stop();
					_actions.Remove(action);
				}
			}
		}
	}

	public class Camera2D
	{
		/// <summary>
		/// Does nothing here, while the SDK camera fits its view to the viewport.
		/// </summary>
		public void SetViewFromViewport()
		{
		}
	}

	public class Scene : Node
	{
		public Camera2D Camera = new Camera2D();
	}

	public class GraphicsContextAlpha
	{
		public GraphicsContext Context;

		internal GraphicsContextAlpha(GraphicsContext context)
		{
			Context = context;
		}

		/// <summary>
		/// The mode is ignored, unlike the SDK, which sets the blend state.
		/// </summary>
		public void SetBlendMode(BlendMode mode)
		{
		}
	}

	public class SpriteShader
	{
		public void SetColor(ref Vector4 color)
		{
		}

		public void SetUVTransform(ref Vector4 transform)
		{
		}
	}

	public class SpriteRenderer
	{
		public bool FlipU;
		public bool FlipV;

		public void BeginSprites(TextureInfo textureInfo, SpriteShader shader, int count)
		{
		}

		public void AddSprite(ref TRS quad, Vector2i tile)
		{
		}

		public void AddSprite(ref TRS quad, ref TRS uv)
		{
		}

		public void EndSprites()
		{
		}
	}

	public class DrawHelpers
	{
		public void ImmBegin(DrawMode mode, uint maxVertices)
		{
		}

		public void ImmEnd()
		{
		}

		public void SetColor(Vector4 color)
		{
		}

		public void DrawLineSegment(Vector2 a, Vector2 b)
		{
		}

		public void DrawCircle(Vector2 center, float radius, uint segments)
		{
		}
	}

	public class Director
	{
		private const float FrameTime = 1f / 60f;

		public static Director Instance { get; private set; }

		public GraphicsContextAlpha GL { get; private set; }
		public SpriteRenderer SpriteRenderer { get; private set; }
		public DrawHelpers DrawHelpers { get; private set; }
		public Scene CurrentScene { get; private set; }

		public static void Initialize(uint spritesCapacity, uint drawHelpersCapacity, GraphicsContext context)
		{
			Instance = new Director();
			Instance.GL = new GraphicsContextAlpha(context ?? new GraphicsContext());
			Instance.SpriteRenderer = new SpriteRenderer();
			Instance.DrawHelpers = new DrawHelpers();
		}

		public static void Terminate()
		{
			Instance = null;
		}

		/// <summary>
		/// manualLoop is ignored: this only enters the scene and returns, unlike the SDK, which
		/// runs its own loop when manualLoop is false, so the caller must drive Update, Render and
		/// SwapBuffers.
		/// </summary>
		public void RunWithScene(Scene scene, bool manualLoop)
		{
			Enter(scene);
		}

		public void ReplaceScene(Scene scene)
		{
			Scene old = CurrentScene;
			if (old != null)
			{
				old.OnExit();
			}
			Enter(scene);
		}

		private void Enter(Scene scene)
		{
			CurrentScene = scene;
			// Each scene change is written to standard output, which the SDK Director does not do.
			Console.Out.WriteLine("scene " + scene.GetType().Name);
			Console.Out.Flush();
			scene.OnEnter();
		}

		public void Update()
		{
			Scene scene = CurrentScene;
			if (scene == null)
			{
				return;
			}
			List<Node> nodes = new List<Node>();
			Collect(scene, nodes);
			foreach (Node node in nodes)
			{
				if (node._actions.Count > 0 && node.InScene(CurrentScene))
				{
					node.StepActions(FrameTime);
				}
			}
			List<Node> scheduled = nodes.FindAll(n => n._scheduled);
			scheduled.Sort((a, b) => a._priority.CompareTo(b._priority));
			foreach (Node node in scheduled)
			{
				if (node._scheduled && node.InScene(CurrentScene))
				{
					node.Update(FrameTime);
				}
			}
		}

		private static void Collect(Node node, List<Node> nodes)
		{
			nodes.Add(node);
			foreach (Node child in node.Children)
			{
				Collect(child, nodes);
			}
		}

		public void Render()
		{
			if (CurrentScene != null)
			{
				Draw(CurrentScene);
			}
		}

		/// <summary>
		/// Only Visible and child order are honoured: no node transform or camera is applied,
		/// unlike the SDK's hierarchy drawing, which pushes each node's transform before drawing it
		/// and its children.
		/// </summary>
		private static void Draw(Node node)
		{
			if (!node.Visible)
			{
				return;
			}
			node.Draw();
			foreach (Node child in node.Children.ToArray())
			{
				Draw(child);
			}
		}

		public void PostSwap()
		{
		}
	}

	public class SpriteBase : Node
	{
		public TRS Quad = new TRS();
		public Vector4 Color = new Vector4(1, 1, 1, 1);
		public bool FlipU;
		public bool FlipV;
		public TextureInfo TextureInfo { get; set; }
	}

	public class SpriteUV : SpriteBase
	{
		public TRS UV = new TRS();

		public SpriteUV()
		{
		}

		public SpriteUV(TextureInfo textureInfo)
		{
			TextureInfo = textureInfo;
		}

		public override void Draw()
		{
			SpriteRenderer renderer = Director.Instance.SpriteRenderer;
			renderer.FlipU = FlipU;
			renderer.FlipV = FlipV;
			renderer.BeginSprites(TextureInfo, null, 1);
			renderer.AddSprite(ref Quad, ref UV);
			renderer.EndSprites();
		}
	}

	public struct RawSpriteTile
	{
		public TRS Quad;
		public Vector2i TileIndex2D;
		public bool FlipU;
		public bool FlipV;

		public RawSpriteTile(TRS quad, Vector2i tileIndex2D, bool flipU, bool flipV)
		{
			Quad = quad;
			TileIndex2D = tileIndex2D;
			FlipU = flipU;
			FlipV = flipV;
		}
	}

	public class RawSpriteTileList : Node
	{
		public List<RawSpriteTile> Sprites = new List<RawSpriteTile>();
		public TextureInfo TextureInfo;
		public Vector4 Color = new Vector4(1, 1, 1, 1);
		public BlendMode BlendMode;
		public SpriteShader Shader = new SpriteShader();

		public RawSpriteTileList(TextureInfo textureInfo)
		{
			TextureInfo = textureInfo;
		}

		public override void Draw()
		{
			SpriteRenderer renderer = Director.Instance.SpriteRenderer;
			renderer.BeginSprites(TextureInfo, Shader, Sprites.Count);
			foreach (RawSpriteTile tile in Sprites)
			{
				TRS quad = tile.Quad;
				renderer.FlipU = tile.FlipU;
				renderer.FlipV = tile.FlipV;
				renderer.AddSprite(ref quad, tile.TileIndex2D);
			}
			renderer.EndSprites();
		}
	}
}
