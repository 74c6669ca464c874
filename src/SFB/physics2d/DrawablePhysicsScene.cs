/*
 * Adds a debug view to a physics scene. It builds a line-strip outline for each shape and draws
 * every body's shape in red through a shader, mapped to clip space by a world matrix. enableDraw
 * must run after the shapes exist; until then UpdateWorldMatrix and DrawDebug do nothing.
 * DrawDebug applies an extra scale before drawing all bodies.
 */
using System;
using Sce.PlayStation.HighLevel.Physics2D;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace SFB.physics2d
{
	public class DrawablePhysicsScene : PhysicsScene
	{
		protected float _scale = 10;
		private ShaderProgram _shader;
		/// <summary>
		/// One buffer per shape index, so at most 100 shapes fit.
		/// </summary>
		private VertexBuffer[] verts = new VertexBuffer[100];
		private Matrix4 _worldMatrix;
		private volatile float _windowHalfWidth;
		private volatile float _windowHalfHeight;
		private volatile bool _drawEnabled = false;
		
		public DrawablePhysicsScene ()
		{
			
		}
		
		protected void enableDraw ()
		{
			// Shapes with numVert 0 are drawn as circles whose radius is vertList[0].X.
			for (int i = 0; i < numShape; i += 1) {
				
				// + 1 for repeated first vert + 4 for edge of screen
				if (sceneShapes [i].numVert == 0)
					verts [i] = new VertexBuffer (36 + 1 + 4, VertexFormat.Float3);
				else
					verts [i] = new VertexBuffer (sceneShapes [i].numVert + 1 + 4, VertexFormat.Float3);
				
				//making outlined shape in physics box
				MakeLineListConvex (sceneShapes [i], verts [i], sceneBodies [i]);
			}

			// The matrix divides world units times _scale by half the screen size; with _scale 10
			// on a 960-wide screen, one world unit spans 10 pixels. Translation starts at zero
			// until UpdateWorldMatrix sets it.
			_windowHalfWidth = Director.Instance.GL.Context.Screen.Width / 2f;
			_windowHalfHeight = Director.Instance.GL.Context.Screen.Height / 2f;
			
			//so, to normlize the world coords so that they're -1 to 1, I have to offset them in half the screen dimension.
			_worldMatrix = new Matrix4 (_scale / _windowHalfWidth, 0, 0, 0,
			                            0, _scale / _windowHalfHeight, 0, 0,
			                            0, 0, 1, 0, 
			                            -_scale / _windowHalfWidth * 0f, -_scale / _windowHalfHeight * 0f, 0, 1);
			
			//makeying shader to display shape in physics box
			_shader = new ShaderProgram ("/Application/shaders/test.cgx");
			// Slot 0 holds the matrix and slot 1 the color, the indices DrawAllBody writes.
			_shader.SetUniformBinding (0, "u_WorldMatrix");
			_shader.SetUniformBinding (1, "u_Color");
			
			// The flag is set last, so drawing begins only once buffers, matrix and shader are
			// ready.
			_drawEnabled = true;
		}
		
		/// <summary>
		/// pos is the screen pixel where the world origin appears, measured from the bottom-left;
		/// pos equal to half the screen puts the origin at the center.
		/// </summary>
		public void UpdateWorldMatrix (Vector2 pos)
		{
			if (_drawEnabled) {
				_worldMatrix.M41 = pos.X / _windowHalfWidth - 1;
				_worldMatrix.M42 = pos.Y / _windowHalfHeight - 1;
			}
		}
		
		
		/// <summary>
		/// Fills the buffer with the closed outline, followed by four fixed points at (±1, ±1),
		/// which DrawAllBody draws as a separate strip.
		/// </summary>
		private void MakeLineListConvex (PhysicsShape con, VertexBuffer verts, Sce.PlayStation.HighLevel.Physics2D.PhysicsBody body)
		{
			if (con.numVert == 0) {
				// 3 floats per point: 36 circle points, 1 closing point and 4 extra make 41.
				float[] vertArray = new float[3 * 41];
				int index = 0;
				float r = con.vertList [0].X;
				// Steps of 10 degrees from 0 to 350 give the 36 circle points.
				for (float i = 0; i < 360; i += 10) {
					float angle = i / 180 * (float)Math.PI;
					float x = r * (float)Math.Cos (angle);
					float y = r * (float)Math.Sin (angle);
					vertArray [3 * index] = x;
					vertArray [3 * index + 1] = y;
					vertArray [3 * index + 2] = 0;
					index++;
				}
				// Repeating the first point closes the loop when drawn as a line strip.
				vertArray [3 * index] = vertArray [0];
				vertArray [3 * index + 1] = vertArray [1];
				vertArray [3 * index + 2] = vertArray [2];
				index++;
				vertArray [3 * index] = -1;
				vertArray [3 * index + 1] = -1;
				vertArray [3 * index + 2] = 0;
				index++;
				vertArray [3 * index] = 1;
				vertArray [3 * index + 1] = 1;
				vertArray [3 * index + 2] = 0;
				index++;
				vertArray [3 * index] = 1;
				vertArray [3 * index + 1] = -1;
				vertArray [3 * index + 2] = 0;
				index++;
				vertArray [3 * index] = -1;
				vertArray [3 * index + 1] = 1;
				vertArray [3 * index + 2] = 0;
				index++;
				verts.SetVertices (0, vertArray);
			} else {
				// Polygons copy their own vertices, then add the same closing point and four
				// extras.
				float[] vertArray = new float[3 * (con.numVert + 1 + 4)];
				int index = 0;
				for (; index < con.numVert; index++) {
					vertArray [3 * index] = con.vertList [index].X;
					vertArray [3 * index + 1] = con.vertList [index].Y;
					vertArray [3 * index + 2] = 0;
				}
				vertArray [3 * index] = vertArray [0];
				vertArray [3 * index + 1] = vertArray [1];
				vertArray [3 * index + 2] = vertArray [2];
				index++;
				vertArray [3 * index] = -1;
				vertArray [3 * index + 1] = -1;
				vertArray [3 * index + 2] = 0;
				index++;
				vertArray [3 * index] = 1;
				vertArray [3 * index + 1] = 1;
				vertArray [3 * index + 2] = 0;
				index++;
				vertArray [3 * index] = 1;
				vertArray [3 * index + 1] = -1;
				vertArray [3 * index + 2] = 0;
				index++;
				vertArray [3 * index] = -1;
				vertArray [3 * index + 1] = 1;
				vertArray [3 * index + 2] = 0;
				index++;
				verts.SetVertices (0, vertArray);
			}
		}
		
		/// <summary>
		/// scale is multiplied onto the view matrix, so it scales world positions about the world
		/// origin.
		/// </summary>
		public void DrawDebug (float scale)
		{
			if (_drawEnabled) {
				GraphicsContext graphics = Director.Instance.GL.Context;
				graphics.SetShaderProgram (_shader);
				DrawAllBody (ref graphics, ref _shader, _worldMatrix * Matrix4.Scale (new Vector3 (scale, scale, 1)), -1);
			}
		}

		
		public override void DrawAllBody (ref GraphicsContext graphics, ref ShaderProgram program, Matrix4 renderMatrix, int clickID)
		{
			// Binds each shape's buffer once, then draws every body whose shapeIndex matches it.
			for (uint i = 0; i < numShape; i++) {
				graphics.SetVertexBuffer (0, verts [i]);
				for (int j = 0; j < numBody; j++) {
					
					uint s = sceneBodies [j].shapeIndex;
					if (i == s) {
						Matrix4 rotMat = Matrix4.RotationZ (sceneBodies [j].rotation);
						Matrix4 transMat = Matrix4.Translation (new Vector3 (sceneBodies [j].position.X, 
						                                                    sceneBodies [j].position.Y, 
						                                                    0));
						Matrix4 lrotMat = Matrix4.RotationZ (sceneBodies [j].localRotation);
						Matrix4 ltransMat = Matrix4.Translation (new Vector3 (sceneBodies [j].localPosition.X, 
						                                                     sceneBodies [j].localPosition.Y,
						                                                     0));
						
						
						// Combines the view with each body's position, rotation and local offset.
						Matrix4 worldMatrix = renderMatrix * transMat * rotMat * ltransMat * lrotMat;
						program.SetUniformValue (0, ref worldMatrix);
						Vector4 worldColor = new Vector4 (1.0f, 0, 0, 1.0f);
						program.SetUniformValue (1, ref worldColor);
						
						if (sceneShapes [s].numVert == 0) {
							// The first strip draws the closed outline; the second draws the four
							// extra points right after it.
							graphics.DrawArrays (DrawMode.LineStrip, 0, 36 + 1);
							graphics.DrawArrays (DrawMode.LineStrip, 36 + 1, 4);
						} else {
							graphics.DrawArrays (DrawMode.LineStrip, 0, sceneShapes [s].numVert + 1);
							graphics.DrawArrays (DrawMode.LineStrip, sceneShapes [s].numVert + 1, 4);
						}
					}
				}
			}
		}
		
		
	}
}
