/*
 * Draws one scrolling stage map layer as shader-instanced copies of a model, and owns a MAPBASE
 * component that the constructor creates, adds to the game's components, pre-scrolls and fills
 * with rows of tiles. This class also keeps the camera. LoadContent resets it and builds the
 * projection. Update eases eye_pos and eye_roll toward their targets and rebuilds the view. The
 * set_target_* methods pass the same targets on to map_base. Draw either renders the instances
 * directly or, when all_e's render flag is set, between all_e.render.being and end, followed by a
 * background sprite, map_base.draw_EX and all_e.render.draw_sprite.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InstancePipeline;

namespace jalvaNex
{
    class Stage02map : DrawableGameComponent
    {
        #region variable

        /// <summary>
        /// There are MAX (210) slots, but set_obj stops adding once the count reaches
        /// targetObjectCount, which starts at 200.
        /// </summary>
        public const int InitialGameObjectCount = 200;
        protected const int MAX = InitialGameObjectCount + 10;
        protected int targetObjectCount = InitialGameObjectCount;
        /// <summary>
        /// These start with room for 50 instances; DrawGameObjectsWithShaderInstancing replaces all
        /// three when a model part allows more instances per batch.
        /// </summary>
        protected Vector4[] instanceParam0 = new Vector4[1 * 50];
        protected Vector4[] instanceParam1 = new Vector4[1 * 50];
        protected Vector4[] instanceParam2 = new Vector4[1 * 50];
        protected ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

		// いろいろ
		EYE_STATE eye; 
		Game this_game;
		All_effect all_e;

		Stage01mapobj[] gameObjects;
		int gameObjectCount;

		Random rnd;

		Model mod;
		InstancedModel instancedModel;

		// マップエレメント
		float emissive_timer;
		/// <summary>
		/// Update keeps this between 0 and 0.5, using a sine of emissive_timer.
		/// </summary>
		float emissive_alfa;

		protected Matrix projection = Matrix.Identity;
		protected Matrix view = Matrix.Identity;

		protected Vector3 eye_pos = new Vector3(0, 0, 0);
		protected Vector3 eye_point = new Vector3(0, 0, -100);
		protected Vector3 eye_roll = new Vector3(0, 0, 0);
		protected Vector3 eye_top = new Vector3(0, 1, 0);

		protected Vector3 target_eye_pos;
		/// <summary>
		/// This is the fraction of the remaining distance to target_eye_pos that Update keeps each
		/// frame: 1 leaves eye_pos where it is, 0 jumps straight to the target.
		/// </summary>
		protected float target_eye_pos_K;

		protected Vector3 target_eye_point;
		protected float target_eye_point_K;

		Texture2D tex;
		Texture2D white_tex;
		SpriteBatch sprite;

		MAPBASE map_base;
		#endregion

		public Stage02map(Game game, EYE_STATE E, All_effect AL ,int Random_Seed)
			: base(game)
		{
			this_game = game;
			eye = E;
			all_e = AL;
			rnd = new Random(Random_Seed);

			// map_base is added to Game.Components, so the game drives it as a component; Dispose
			// below disposes it too.
			map_base = new MAPBASE(game, E, AL, Random_Seed);
			Game.Components.Add(map_base);

			// 画面を埋め尽くす
			float map_z = 0;
			// In the pre-scroll, each of the 601 steps adds 0.6 to map_z and passes -0.6 to
			// map_base.UpdateGameObjects, so rows placed earlier go through every later step.
			float scl = 0.6f;

			// update
			map_z += scl; 
			map_base.UpdateGameObjects(-scl);

			float size = 42;
			for (int j = 0; j < 600; j++)
			{
				// update
				map_z += scl;
				map_base.UpdateGameObjects(-scl);


				// A row is placed each time map_z reaches the 42-unit size, about every 70 steps
				// and roughly eight rows in all; subtracting size afterwards keeps the leftover,
				// so the spacing stays even.
				if (map_z >= size)
				{ 
					float sx = size;
					float sy = size;
					// With size 42, these give Num_y = 11 and Num_x = 7.
					int Num_y = (int)(50 / (size / 10));
					int Num_x = (int)(30 / (size / 10));

					// 通路
					float roll_z = 0;
					// About one row in three gets roll_z of +90 or -90 with equal chance; the
					// others stay at 0.
					if (rnd.Next(0, 3) == 0)
					{
						if (rnd.Next(0, 2) == 0)
						{
							roll_z = 90;
						}
						else
						{
							roll_z = -90;
						}
					}

					for (int i = 0; i < Num_x; i++)
					{
						// x runs from -126 to 126 in steps of 42, and the scale is 4.2. y is 210
						// plus (42 - map_z), so a row where map_z overshot 42 starts lower by the
						// same amount.
						map_base.set_obj(new Vector3(- sx * (Num_x/2) + sx * i, sy * (Num_y/2) + (size - map_z), 0), size / 10, new Vector4(0, 0, roll_z, 0), Vector3.Zero);
					}


					map_z -= size;
				}
			}

			DrawOrder = 20;
		}

		protected override void Dispose(bool disposing)
		{
			map_base.Dispose();
			base.Dispose(disposing);
		}

		protected override void LoadContent()
		{
			// 3Dモデル
			mod = Game.Content.Load<Model>("MODEL/MAP/st2/stage_02_map");
			instancedModel = Game.Content.Load<InstancedModel>("MODEL/MAP/st2/stage_02_map_in");
			instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

			tex = Game.Content.Load<Texture2D>("TEX/BG_TEX_1");
			white_tex = Game.Content.Load<Texture2D>("TEX/white");
			sprite = new SpriteBatch(GraphicsDevice);

			InitializeGameObjects();

			// Both targets match the current values and K is 1, so Update leaves the camera
			// unchanged until set_target_eye_pos or set_target_eye_point is called.
			eye_pos = new Vector3(0, 0, 0);
			eye_point = new Vector3(0, 0, -100);
			target_eye_pos = eye_pos;
			target_eye_pos_K = 1;
			target_eye_point = Vector3.Zero;
			target_eye_point_K = 1;
			eye_roll = new Vector3(0, 0, 0);
			eye_top = new Vector3(0, 1, 0);

			set_view_projection_def();

		}

		private void InitializeGameObjects()
		{
			// maxの大きさで確保
			gameObjects = new Stage01mapobj[MAX];
		}

		#region eye

		public void set_view_projection_def()
		{
			set_view();
			// The projection uses a 45° field of view, the viewport's aspect ratio and a clip
			// range of 0.1 to 600; the view is built first from the current eye fields.
			projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f),
													GraphicsDevice.Viewport.Width /
													(float)GraphicsDevice.Viewport.Height,
													0.1f, 600.0f);
		}

		public void set_view()
		{
			// The up vector and the look offset eye_point are both rotated by eye_roll, in
			// degrees, around X, then Z, then Y; swapping this order changes the result when rolls
			// are combined.
			Vector3 camera_Top = eye_top;
			camera_Top = Vector3.Transform(camera_Top, Matrix.CreateRotationX(MathHelper.ToRadians(eye_roll.X)));
			camera_Top = Vector3.Transform(camera_Top, Matrix.CreateRotationZ(MathHelper.ToRadians(eye_roll.Z)));
			camera_Top = Vector3.Transform(camera_Top, Matrix.CreateRotationY(MathHelper.ToRadians(eye_roll.Y)));

			Vector3 camera_ALook = eye_point;
			camera_ALook = Vector3.Transform(camera_ALook, Matrix.CreateRotationX(MathHelper.ToRadians(eye_roll.X)));
			camera_ALook = Vector3.Transform(camera_ALook, Matrix.CreateRotationZ(MathHelper.ToRadians(eye_roll.Z)));
			camera_ALook = Vector3.Transform(camera_ALook, Matrix.CreateRotationY(MathHelper.ToRadians(eye_roll.Y)));

			// The look target takes X and Y from the shaken eye position but Z only from the
			// offset. Example: with zero roll, zero shake and eye_point (0,0,-100), the camera
			// looks from eye_pos toward eye_pos + (0,0,-100).
			Vector3 camera_Look = new Vector3(eye.get_eye_pos_def_shake().X + camera_ALook.X, eye.get_eye_pos_def_shake().Y + camera_ALook.Y, camera_ALook.Z);
			view = Matrix.CreateLookAt(eye_pos + eye.get_eye_pos_def_shake(), eye_pos + camera_Look, camera_Top);
		}

		public void set_target_eye_pos(Vector3 EP, float K)
		{
			target_eye_pos = EP;
			target_eye_pos_K = K;
			// The same target and factor go to map_base, so its camera eases in step with this
			// one.
			map_base.set_target_eye_pos(EP, K);
		}

		public void set_target_eye_point(Vector3 EP, float K)
		{
			target_eye_point = EP;
			target_eye_point_K = K;
			map_base.set_target_eye_point(EP, K);
		}

		#endregion

		#region update
		public override void Update(GameTime gameTime)
		{
			// emissive
			emissive_timer+=0.5f;
			// The timer advances 0.5 per update and wraps to 0 once it passes 360, a cycle of
			// about 720 updates.
			if (emissive_timer > 360)
			{
				emissive_timer = 0;
			}

			emissive_alfa = (float)Math.Sin(MathHelper.ToRadians(emissive_timer));
			// This maps sin from -1..1 to 0..1 and then halves it: a timer of 90 gives 0.5, a
			// timer of 270 gives 0.
			emissive_alfa = emissive_alfa * 0.5f + 0.5f;
			emissive_alfa *= 0.5f;

			// This computes new = target + (old - target) * K. Example: old 0, target 10 and K 0.9
			// give 1 after one update.
			eye_pos -= target_eye_pos;
			eye_pos *= target_eye_pos_K;
			eye_pos += target_eye_pos;

			// eye_roll, not eye_point, is the value eased toward target_eye_point.
			eye_roll -= target_eye_point;
			eye_roll *= target_eye_point_K;
			eye_roll += target_eye_point;

			set_view();
		}

		public void UpdateGameObjects(float dt)
		{
			// Update and remove dead particles
			int i = 0;
			// i only advances when the object survives. After a swap, the same index holds the
			// former last object, which is checked in this same pass; the order of live objects is
			// not kept.
			while (i < gameObjectCount)
			{
				if (gameObjects[i].Update(dt))
				{
					i++;
				}
				else
				{
					// Instead of removing the particlesin the beginning, we put the dead particle on the last index. This way it
					// will be update next frames immediately while we don't need to go past the gameObjectCount index when looping
					// through the particles array.
					Stage01mapobj ex = gameObjects[i];
					gameObjects[i] = gameObjects[--gameObjectCount];
					gameObjects[gameObjectCount] = ex;
				}
			}

			// Make sure we don't have too many particles by removing the extra ones.
			// The extra particles are at the end of the array, so just 
			// set the gameObjectCount variable to the target amount
			if (targetObjectCount < gameObjectCount)
			{
				gameObjectCount = targetObjectCount;
			}
		}


		/// <summary>
		/// Adds one object with a fixed grey colour, lifetime 1000 and zero velocity. The loop body
		/// runs once, and once the count has reached targetObjectCount the call does nothing.
		/// </summary>
		public void set_obj(Vector3 P, float S, Vector4 R, Vector3 RS)
		{

			Vector4 colr = new Vector4(0.6f, 0.6f, 0.6f, 1.0f);
			

			for (float j = 0; j < 1; j++)
			{
				if (gameObjectCount < targetObjectCount)
				{
					Vector3 ls = Vector3.Zero;

					gameObjects[gameObjectCount++].set_obj(P, 1000.0f, S, 0, ls, R, RS, colr);

				}
			}


		}

		#endregion

		#region Draw

		public override void Draw(GameTime gameTime)
		{
			if (gameObjectCount < 1) { return; }

			// With the flag set, the map is drawn between all_e.render.being and end, and
			// draw_sprite comes after the background texture and map_base.draw_EX; otherwise the
			// map is drawn straight to the current target.
			if (all_e.get_render_flg())
			{
				// RenderSceeneToTexture
				Vector4 bg_col = new Vector4(0.25f, 0.25f, 0.25f, 0.0f);
				all_e.render.being();
				all_e.render.clear(bg_col);

				DrawGameObjects();


				all_e.render.end();
				

				all_e.render.clear(bg_col);

				// EX
				sprite.Begin();
				// The background is tinted to 80% grey and drawn at the top-left corner at the
				// texture's own size.
				sprite.Draw(tex, Vector2.Zero, new Color(new Vector4(0.8f, 0.8f, 0.8f, 1.0f)));
				sprite.End();

				map_base.draw_EX();
				//ドレインの放出による歪のためのシェーダをかける
				all_e.render.draw_sprite(0, Vector4.One);


			}
			else
			{
				DrawGameObjects();
			}
		}


		private void DrawGameObjects()
		{
			// These set standard alpha blending with depth testing; the render states stay set for
			// later draws.
			GraphicsDevice.RenderState.AlphaBlendEnable = true;
			GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
			GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

			GraphicsDevice.RenderState.DepthBufferEnable = true;

			DrawGameObjectsWithShaderInstancing(0 ,1, 1);
		}


		private void DrawGameObjectsWithShaderInstancing(int tec_num , float scl, float alf)
		{

			foreach (InstancedModelPart part in instancedModel.ModelParts)
			{
				Effect effect = part.Effect;


				// Parts whose EmissiveColor is zero are skipped only when tec_num is 1; with
				// tec_num 0, which DrawGameObjects passes, every part is drawn.
				Vector3 K_FF = effect.Parameters["EmissiveColor"].GetValueVector3();
				// 光らない面はtec_num==0で描く
				if (K_FF.Length() != 0 || tec_num != 1)
				{

					// Resize the instance parameters array, if required
					if (instanceParam0.Length < part.MaxInstances)
					{
						instanceParam0 = new Vector4[part.MaxInstances];
						instanceParam1 = new Vector4[part.MaxInstances];
						instanceParam2 = new Vector4[part.MaxInstances];
					}

					// This uses this class's own view, projection and eye_pos rather than
					// EYE_STATE's, and each Begin_tec is paired with End_tec for the same tec_num.
					part.Begin_tec(view, projection, eye_pos, tec_num);

					int ii = 0;
					while (ii < gameObjectCount)
					{
						// Objects are drawn in batches of at most part.MaxInstances: 200 objects
						// with a limit of 60 draw as 60, 60, 60 and 20. In a short batch the array
						// tail keeps older values, but only currCount instances are drawn.
						int currCount = Math.Min(gameObjectCount - ii, part.MaxInstances);
						for (int j = 0; j < currCount; j++)
						{
							instanceParam0[j].X = gameObjects[ii].Position.X;
							instanceParam0[j].Y = gameObjects[ii].Position.Y;
							instanceParam0[j].Z = gameObjects[ii].Position.Z;
							// Params0 holds the position and the scale times scl, Params1 holds
							// the rotation axis and angle, and Params2 holds the colour with its
							// alpha times alf.
							instanceParam0[j].W = gameObjects[ii].Scale * scl;
							instanceParam1[j].X = gameObjects[ii].RotateAxis.X;
							instanceParam1[j].Y = gameObjects[ii].RotateAxis.Y;
							instanceParam1[j].Z = gameObjects[ii].RotateAxis.Z;
							instanceParam1[j].W = gameObjects[ii].Rotation;
							instanceParam2[j].X = gameObjects[ii].color.X;
							instanceParam2[j].Y = gameObjects[ii].color.Y;
							instanceParam2[j].Z = gameObjects[ii].color.Z;
							instanceParam2[j].W = gameObjects[ii].color.W * alf;


							ii++;
						}

						// Set the instance data parameters in one batch
						effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
						effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
						effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
						effect.CommitChanges();

						// Draw the particles using DrawInstanced
						part.Draw(currCount);
					}

					part.End_tec(tec_num);



				}
			}
		}

		#endregion

	}
}
