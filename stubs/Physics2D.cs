// Stand-in for the PlayStation Mobile SDK: Physics2D bodies, compounds and a plain integrator (no collision response).
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace Sce.PlayStation.HighLevel.Physics2D
{
	public class PhysicsShape
	{
		public Vector2[] vertList;
		public int numVert;
		public int hint;

		public PhysicsShape(Vector2 halfSize)
		{
			vertList = new Vector2[] {
				new Vector2(-halfSize.X, -halfSize.Y),
				new Vector2(halfSize.X, -halfSize.Y),
				new Vector2(halfSize.X, halfSize.Y),
				new Vector2(-halfSize.X, halfSize.Y)
			};
			numVert = 4;
		}

		public PhysicsShape(float radius)
		{
			vertList = new Vector2[] { new Vector2(radius, 0) };
			numVert = 0;
		}

		public PhysicsShape(Vector2[] verts, int num)
		{
			vertList = new Vector2[System.Math.Max(num, 1)];
			Array.Copy(verts, vertList, num);
			numVert = num;
		}
	}

	public class PhysicsBody
	{
		public float mass;
		public Vector2 position;
		public float rotation;
		public Vector2 velocity;
		public Vector2 force;
		public Vector2 acceleration;
		public uint shapeIndex;
		public Vector2 localPosition;
		public float localRotation;
		public float AngularVelocity;
		public uint GroupFilter;
		public uint CollisionFilter;
		public bool Sleep;
		public int SleepCount;

		private PhysicsShape _shape;
		private bool _static;
		private bool _trigger;
		internal PhysicsBody _root;
		private List<PhysicsBody> _members = new List<PhysicsBody>();

		public PhysicsBody(PhysicsShape shape, float mass)
		{
			_shape = shape;
			this.mass = mass;
		}

		public Vector2 Position
		{
			get { return position; }
			set { position = value; MoveMembers(); }
		}

		public float Rotation
		{
			get { return rotation; }
			set { rotation = value; MoveMembers(); }
		}

		public void SetBodyStatic()
		{
			_static = true;
		}

		public void SetBodyTrigger()
		{
			_trigger = true;
		}

		public Vector2 AabbMin
		{
			get { Vector2 min, max; Bounds(out min, out max); return min; }
		}

		public Vector2 AabbMax
		{
			get { Vector2 min, max; Bounds(out min, out max); return max; }
		}

		private void Bounds(out Vector2 min, out Vector2 max)
		{
			if (_shape.numVert == 0)
			{
				Vector2 r = new Vector2(_shape.vertList[0].X);
				min = position - r;
				max = position + r;
				return;
			}
			Vector2 rot = Vector2.Rotation(rotation);
			min = new Vector2(float.MaxValue);
			max = new Vector2(float.MinValue);
			for (int i = 0; i < _shape.numVert; i++)
			{
				Vector2 v = _shape.vertList[i];
				Vector2 p = position + new Vector2(v.X * rot.X - v.Y * rot.Y, v.X * rot.Y + v.Y * rot.X);
				min = new Vector2(System.Math.Min(min.X, p.X), System.Math.Min(min.Y, p.Y));
				max = new Vector2(System.Math.Max(max.X, p.X), System.Math.Max(max.Y, p.Y));
			}
		}

		internal void MoveMembers()
		{
			Vector2 rot = Vector2.Rotation(rotation);
			foreach (PhysicsBody member in _members)
			{
				Vector2 l = member.localPosition;
				member.position = position + new Vector2(l.X * rot.X - l.Y * rot.Y, l.X * rot.Y + l.Y * rot.X);
				member.rotation = rotation + member.localRotation;
			}
		}

		internal bool Moves
		{
			get { return !_static && !_trigger && _root == null; }
		}

		public static void MergeBody(PhysicsBody[] bodies, uint[] ids, uint count, PhysicsShape[] shapes, uint[] compoundMap, bool flag)
		{
			PhysicsBody root = bodies[ids[0]];
			Vector2 back = Vector2.Rotation(-root.rotation);
			compoundMap[ids[0]] = ids[0];
			for (uint i = 1; i < count; i++)
			{
				PhysicsBody member = bodies[ids[i]];
				Vector2 d = member.position - root.position;
				member.localPosition = new Vector2(d.X * back.X - d.Y * back.Y, d.X * back.Y + d.Y * back.X);
				member.localRotation = member.rotation - root.rotation;
				member._root = root;
				root._members.Add(member);
				compoundMap[ids[i]] = ids[0];
			}
		}
	}

	public class PhysicsJoint
	{
		public PhysicsBody body1;
		public PhysicsBody body2;
		public Vector2 pivot;
		public uint index1;
		public uint index2;
		public Vector2 axis1Lim;
		public Vector2 axis2Lim;
		public float angleLim;
		public float angleLower;
		public float angleUpper;

		public PhysicsJoint(PhysicsBody body1, PhysicsBody body2, Vector2 pivot, uint index1, uint index2)
		{
			this.body1 = body1;
			this.body2 = body2;
			this.pivot = pivot;
			this.index1 = index1;
			this.index2 = index2;
		}
	}

	public static class PhysicsUtility
	{
		public static float GetRadian(float degrees)
		{
			return degrees * (float)System.Math.PI / 180f;
		}
	}

	public class PhysicsScene
	{
		public PhysicsBody[] sceneBodies;
		public PhysicsShape[] sceneShapes;
		public PhysicsJoint[] sceneJoints;
		public int numBody;
		public int numShape;
		public int numJoint;
		public uint[] compoundMap;
		public Vector2 SceneMin;
		public Vector2 SceneMax;
		public float SimDt = 1f / 60f;

		public PhysicsBody[] SceneBodies
		{
			get { return sceneBodies; }
			set { sceneBodies = value; }
		}

		public PhysicsShape[] SceneShapes
		{
			get { return sceneShapes; }
			set { sceneShapes = value; }
		}

		public PhysicsJoint[] SceneJoints
		{
			get { return sceneJoints; }
			set { sceneJoints = value; }
		}

		public virtual void InitScene()
		{
			sceneBodies = new PhysicsBody[250];
			sceneShapes = new PhysicsShape[100];
			sceneJoints = new PhysicsJoint[100];
			compoundMap = new uint[250];
			for (uint i = 0; i < compoundMap.Length; i++)
			{
				compoundMap[i] = i;
			}
			numBody = 0;
			numShape = 0;
			numJoint = 0;
		}

		public virtual void ReleaseScene()
		{
		}

		public virtual void DrawAllBody(ref GraphicsContext graphics, ref ShaderProgram program, Matrix4 renderMatrix, int clickID)
		{
		}

		/// <summary>
		/// A plain Euler step with 0.95 velocity damping. The click arguments, joints,
		/// AngularVelocity and Sleep are ignored and bodies pass through each other, unlike the SDK
		/// solver, which resolves collisions and joints. Static, trigger and merged bodies stay put
		/// but still have their force cleared. Example: force (60,0), mass 1 and SimDt 1/60 give
		/// velocity 1, move the body 1/60, then leave velocity 0.95.
		/// </summary>
		public void Simulate(int clickIndex, ref Vector2 clickPos, ref Vector2 clickAction)
		{
			for (int i = 0; i < numBody; i++)
			{
				PhysicsBody body = sceneBodies[i];
				if (body.Moves)
				{
					body.velocity += body.force / body.mass * SimDt;
					body.position += body.velocity * SimDt;
					body.velocity *= 0.95f;
					body.MoveMembers();
				}
				body.force = Vector2.Zero;
			}
		}

		/// <summary>
		/// Reports only overlap of the two bounding boxes, with touching edges counting, unlike the
		/// SDK, which reports contacts found by its collision step.
		/// </summary>
		public bool QueryContact(uint a, uint b)
		{
			PhysicsBody p = sceneBodies[a];
			PhysicsBody q = sceneBodies[b];
			Vector2 pMin = p.AabbMin, pMax = p.AabbMax, qMin = q.AabbMin, qMax = q.AabbMax;
			return pMin.X <= qMax.X && qMin.X <= pMax.X && pMin.Y <= qMax.Y && qMin.Y <= pMax.Y;
		}
	}
}
