// Stand-in for the PlayStation Mobile SDK: GameEngine2D actions, advanced by the Director's frame time.
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;

namespace Sce.PlayStation.HighLevel.GameEngine2D
{
	public delegate float DTween(float t);

	public abstract class ActionBase
	{
		internal Node _target;
		internal bool _running;

		internal virtual void Start(Node target)
		{
			_target = target;
			_running = true;
		}

		internal void Stop()
		{
			_running = false;
		}

		internal abstract bool Step(float dt);
	}

	public class Sequence : ActionBase
	{
		private List<ActionBase> _actions = new List<ActionBase>();
		private int _index;

		public void Add(ActionBase action)
		{
			_actions.Add(action);
		}

		internal override void Start(Node target)
		{
			base.Start(target);
			_index = 0;
			if (_actions.Count > 0)
			{
				_actions[0].Start(target);
			}
		}

		internal override bool Step(float dt)
		{
			while (_running && _index < _actions.Count && _target.InScene(Director.Instance.CurrentScene))
			{
				if (!_actions[_index].Step(dt))
				{
					return false;
				}
				dt = 0;
				_index++;
				if (_running && _index < _actions.Count)
				{
					_actions[_index].Start(_target);
				}
			}
			return !_running || _index >= _actions.Count;
		}
	}

	public class DelayTime : ActionBase
	{
		private float _duration;
		private float _elapsed;

		public DelayTime(float duration)
		{
			_duration = duration;
		}

		internal override void Start(Node target)
		{
			base.Start(target);
			_elapsed = 0;
		}

		internal override bool Step(float dt)
		{
			_elapsed += dt;
			return _elapsed >= _duration;
		}
	}

	public class CallFunc : ActionBase
	{
		private Action _func;

		public CallFunc(Action func)
		{
			_func = func;
		}

		internal override bool Step(float dt)
		{
			_func();
			return true;
		}
	}

	// moves a node's Vector2 (position or scale) from where it is to a target over a duration
	public abstract class TweenAction : ActionBase
	{
		public DTween Tween = t => t;
		private float _duration;
		private float _elapsed;
		private Vector2 _to;
		private Vector2 _from;

		protected TweenAction(Vector2 target, float duration)
		{
			_to = target;
			_duration = duration;
		}

		internal override void Start(Node target)
		{
			base.Start(target);
			_elapsed = 0;
			_from = Value;
		}

		internal override bool Step(float dt)
		{
			_elapsed += dt;
			float t = _duration > 0 ? System.Math.Min(_elapsed / _duration, 1f) : 1f;
			Value = _from + (_to - _from) * Tween(t);
			return _elapsed >= _duration;
		}

		internal abstract Vector2 Value { get; set; }
	}

	public class MoveTo : TweenAction
	{
		public MoveTo(Vector2 target, float duration) : base(target, duration)
		{
		}

		internal override Vector2 Value
		{
			get { return _target.Position; }
			set { _target.Position = value; }
		}
	}

	public class ScaleTo : TweenAction
	{
		public ScaleTo(Vector2 target, float duration) : base(target, duration)
		{
		}

		internal override Vector2 Value
		{
			get { return _target.Scale; }
			set { _target.Scale = value; }
		}
	}
}
