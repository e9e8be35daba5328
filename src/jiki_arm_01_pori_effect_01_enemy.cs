/*
 * Draws a ribbon trail as one triangle strip built from up to 28 segments. Each segment's centre
 * plus and minus a rotated half-width vector gives two vertices, so consecutive segments form the
 * strip's quads. set_obj appends a segment and builds its vertices at once, Update calls each
 * segment's Update and rebuilds its vertices unless the slow flag is set, and Draw sends them all
 * as one strip. Removing a segment shifts the later ones down to keep the order the strip depends
 * on.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace jalvaNex
{
    #nullable disable
	using System;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	
	internal class jiki_arm_01_pori_effect_01_enemy : DrawableGameComponent
	{
		public jiki_arm_01_pori_effect_01_enemy(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
		{
			this_game = game;
			eye = E;
			all_e = AL;
			rnd = new System.Random(Random_Seed);

			this.DrawOrder = 40;

		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		protected override void LoadContent()
		{
			// Uses a vertex layout with a vertex-colored BasicEffect. View and projection are
			// refreshed from eye on every draw_pori call.
			vertexDeclaration = new VertexDeclaration(this.GraphicsDevice, VertexPositionColor.VertexElements);

			basicEffect = new BasicEffect(GraphicsDevice, null);
			basicEffect.VertexColorEnabled = true;

			basicEffect.View = eye.get_view();
			basicEffect.Projection = eye.get_projection();
			InitializeGameObjects();
		}

		protected const int InitialGameObjectCount = 28;
		protected const int MAX = 30;
		/// <summary>
		/// ver is a flat copy of vertices with two entries per segment, so it needs 2 × MAX slots.
		/// </summary>
		protected const int MAX_2 = 60;

		private EYE_STATE eye;
		private Game this_game;
		private All_effect all_e;
		private jiki_arm_01_pori_effect_01_obj[] gameObjects;
		
		private int gameObjectCount;

		private int targetObjectCount = InitialGameObjectCount;
		private System.Random rnd;

		private VertexDeclaration vertexDeclaration;
		private BasicEffect basicEffect;

		protected int drop_count=1;


		public override void Update(GameTime gameTime)
		{
			// While get_slow(0) is true, the trail freezes: no segment updates and no vertex
			// rebuild.
			if (all_e.get_slow(0))
			{
				return;
			}
			UpdateGameObjects(0);
		}

		private VertexPositionColor[,] vertices=new VertexPositionColor[MAX,2];
		private VertexPositionColor[] ver=new VertexPositionColor[MAX_2];


		private void InitializeGameObjects()
		{
			gameObjects = new jiki_arm_01_pori_effect_01_obj[MAX];

			for (int i = 0; i < MAX; i++)
			{
				for (int a=0; a<2; a++)
				{
					// Placeholder positions only; set_obj overwrites each slot when a segment is
					// added there.
					vertices[i,a] = new VertexPositionColor(new Vector3((float)(i / 2) * 1,(i % 2) * 1,0), Color.Blue);
				}				
			}
		}


		private void UpdateGameObjects(float dt)
		{
			for (int i = 0; i < gameObjectCount;  )
			{
				if (gameObjects[i].Update())
				{
					// The half-width vector starts as (Scale, 0, 0). It is turned by move_roll
					// (converted from degrees) about X, Y and Z in that order, then by jiki_roll
					// used directly as radians. Example: Scale 2 with all rolls zero puts the
					// vertices at Position ± (2, 0, 0).
					Vector3 scl = new Vector3(gameObjects[i].Scale, 0, 0);

					scl = Vector3.Transform(scl, Matrix.CreateRotationX(MathHelper.ToRadians(gameObjects[i].move_roll.X)));
					scl = Vector3.Transform(scl, Matrix.CreateRotationY(MathHelper.ToRadians(gameObjects[i].move_roll.Y)));
					scl = Vector3.Transform(scl, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));

					scl = Vector3.Transform(scl, Matrix.CreateRotationX(gameObjects[i].jiki_roll.X));
					scl = Vector3.Transform(scl, Matrix.CreateRotationY(gameObjects[i].jiki_roll.Y));
					scl = Vector3.Transform(scl, Matrix.CreateRotationZ(gameObjects[i].jiki_roll.Z));

					vertices[i,0].Position = gameObjects[i].Position+scl;
					vertices[i,1].Position = gameObjects[i].Position-scl;

					vertices[i,0].Color =new Color( gameObjects[i].color);
					vertices[i,1].Color =new Color( gameObjects[i].color);

					i++;
				}
				else
				{
					// Shifting instead of swapping keeps the segments in order, which the strip's
					// vertex sequence relies on. i is not advanced because the next segment now
					// sits at i.
					for (int mov = i; mov < gameObjectCount - 1; mov++)
					{
						vertices[mov,0] = vertices[mov + 1,0];
						vertices[mov,1] = vertices[mov + 1,1];
						gameObjects[mov] = gameObjects[mov + 1];
					}

					gameObjectCount--;
				}
			}
			
			if (targetObjectCount < gameObjectCount)
			{
				gameObjectCount = targetObjectCount;
			}

		}

		public void set_obj(Vector3 P,float LT,Vector3 R,Vector3 JR,Vector3 V,float SCL,Vector4 COL)
		{
			// Runs once; requests past 28 segments are dropped.
			for (float i = 0; i < 1; i++)
			{
				Vector4 Rv=new Vector4(R.X,R.Y,R.Z,0);
				

				if (gameObjectCount < targetObjectCount)
				{
					// Vertices are built here so a new segment has valid positions before the next
					// Update.
					gameObjects[gameObjectCount++].set_obj(P, LT, SCL, 0,V, Rv,JR,Vector3.Zero, COL);

					Vector3 scl = new Vector3(gameObjects[gameObjectCount-1].Scale, 0, 0);

					scl = Vector3.Transform(scl, Matrix.CreateRotationX(MathHelper.ToRadians(gameObjects[gameObjectCount-1].move_roll.X)));
					scl = Vector3.Transform(scl, Matrix.CreateRotationY(MathHelper.ToRadians(gameObjects[gameObjectCount-1].move_roll.Y)));
					scl = Vector3.Transform(scl, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[gameObjectCount-1].move_roll.Z)));
					
					scl = Vector3.Transform(scl, Matrix.CreateRotationX(gameObjects[gameObjectCount-1].jiki_roll.X));
					scl = Vector3.Transform(scl, Matrix.CreateRotationY(gameObjects[gameObjectCount-1].jiki_roll.Y));
					scl = Vector3.Transform(scl, Matrix.CreateRotationZ(gameObjects[gameObjectCount-1].jiki_roll.Z));

					vertices[gameObjectCount-1,0].Position = gameObjects[gameObjectCount-1].Position+scl;
					vertices[gameObjectCount-1,1].Position = gameObjects[gameObjectCount-1].Position-scl;

					vertices[gameObjectCount-1,0].Color =new Color( COL);
					vertices[gameObjectCount-1,1].Color =new Color( COL);
				}
			}
		}


		public override void Draw(GameTime gameTime)
		{
			// Fewer than four segments are not drawn.
			if (gameObjectCount < 4)
			{
				return;
			}

			DrawGameObjects();
		}

		private void DrawGameObjects()
		{
            // Culling is off so both sides of the ribbon show; it is restored afterwards.
            GraphicsDevice.RenderState.CullMode = CullMode.None;
			
			draw_pori();

            GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

		}


		private void draw_pori()
		{

			// Flattens the pairs in segment order: segment i fills ver[2i] and ver[2i+1].
			int a = 0;
			for (int i = 0; i < gameObjectCount; i++)
			{
				ver[a]=vertices[i,0];
				ver[a+1] = vertices[i,1];
				a += 2;
			}
			this.GraphicsDevice.VertexDeclaration = vertexDeclaration;
			basicEffect.View = eye.get_view();
			basicEffect.Projection = eye.get_projection();


			basicEffect.Begin();
			foreach (EffectPass pass in basicEffect.CurrentTechnique.Passes)
			{
				pass.Begin();

				// A strip of n segments has 2n vertices and 2n − 2 triangles; 5 segments give 10
				// vertices and 8 triangles.
				GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, ver, 0, gameObjectCount*2-2);

				pass.End();
			}		
			
			basicEffect.End();
		}

		public int get_gameObjectCount()
		{
			return gameObjectCount;
		}
	}
}
