/*
 * Draws a stage backdrop of up to 200 instanced map objects from its own camera rather than the
 * shared eye's view and projection. Update eases the camera position and roll toward their
 * targets, advances the emissive and UV scroll timers, and rebuilds the view. The shared eye
 * contributes only its shaken eye position. Objects advance only when an outside caller runs
 * UpdateGameObjects, and they are drawn only through draw_EX, since Draw is empty. LoadContent
 * allocates the array and sets up the camera, so it must run before set_obj.
 */
namespace jalvaNex
{
	using System;
	using System.Linq;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Input;
	using InstancePipeline;

	class STAGE_6_MAP_BASE : DrawableGameComponent
	{
		public const int InitialGameObjectCount = 200;
		protected const int MAX = 210;
		EYE_STATE eye;

		//必要なコンポーネント制御機構の退避用
		Game this_game;
		All_effect all_e;

		Stage01mapobj[] gameObjects; //オブジェクト配列
		int gameObjectCount;      //オブジェクトの数
		Random rnd;

		int targetObjectCount = InitialGameObjectCount;

		Model mod;					//モデル
		InstancedModel instancedModel;

		Vector4[] instanceParam0 = new Vector4[50];	// float4 : x,y,z,w
		Vector4[] instanceParam1 = new Vector4[50];	// float4 : r,g,b,a
		Vector4[] instanceParam2 = new Vector4[50];	// float4 : r,g,b,a

		/// <summary>
		/// Degrees, advanced 0.25 per Update and wrapped after 360; it drives emissive_alfa and the
		/// per-instance spin angle.
		/// </summary>
		float emissive_timer;
		float emissive_alfa;

		ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

		/// <summary>
		/// Camera base position; set_view adds the eye's shaken position to it.
		/// </summary>
		protected Vector3 eye_pos;
		protected Vector3 eye_point;

		protected Vector3 eye_roll;
		protected Vector3 eye_top;

		protected Vector3 target_eye_pos;
		/// <summary>
		/// Easing factor: each Update keeps this fraction of the remaining gap, so 1 freezes the
		/// camera and 0 snaps it to the target.
		/// </summary>
		protected float target_eye_pos_K;

		protected Vector3 target_eye_point;
		protected float target_eye_point_K;

		protected Matrix projection = Matrix.Identity;
		protected Matrix view = Matrix.Identity;

		float[] uv_timer = new float[2]; //uvスクロールタイマー

		/// <summary>
		/// Passed to the shader as timer_2 (converted to radians), wave_pow and wave_hz.
		/// </summary>
		float wave_timer = 0;
		float wave_pow = 0;
		float wave_hz = 0;

		public STAGE_6_MAP_BASE(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
			: base(game)
		{
			this_game = game;
			eye = E;
			all_e = AL;
			rnd = new Random(Random_Seed);
			DrawOrder = 20;
			for(int i = 0; i < 2; i++)
			{
				uv_timer[i] = 0;
			}
		}



		#region 初期化


		//終了処理
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}


		//Load/Unload
		protected override void LoadContent()
		{
			// 3D資源の読み込み
			mod = this_game.Content.Load<Model>("MODEL/MAP/hdbase/crowd_ef");

			instancedModel = this_game.Content.Load<InstancedModel>("MODEL/MAP/hdbase/crowd_ef_in");
			instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

			//メモリ初期化
			this.InitializeGameObjects();

			//カメラ初期化
			eye_pos = new Vector3(0, 0, 0);
			// Looks 100 units down -Z before any roll is applied.
			eye_point = new Vector3(0, 0, -100f);
			target_eye_pos = eye_pos;
			target_eye_pos_K = 1f;
			target_eye_point = Vector3.Zero;
			target_eye_point_K = 1;

			eye_roll = new Vector3(0, 0, 0f);
			eye_top = new Vector3(0, 1, 0f);

			set_view_projection_def();
		}

		//メモリ初期化
		void InitializeGameObjects()
		{
			gameObjects = new Stage01mapobj[MAX];
		}

		public void set_view_projection_def()
		{
			set_view();
			// 45 degree field of view, viewport aspect ratio, near plane 0.1 and far plane 600.
			projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45), GraphicsDevice.Viewport.Width / (float)this.GraphicsDevice.Viewport.Height, 0.1f, 600);

		}

		public void set_view()
		{

			Vector3 e_p = eye.get_eye_pos_def_shake();
			Vector3 e_t = eye_top;

			
			// The up vector and the look offset get the same roll, X then Z then Y in degrees, so
			// the camera keeps its frame as it turns.
			e_t = Vector3.Transform(e_t, Matrix.CreateRotationX(MathHelper.ToRadians(eye_roll.X)));
			e_t = Vector3.Transform(e_t, Matrix.CreateRotationZ(MathHelper.ToRadians(eye_roll.Z)));
			e_t = Vector3.Transform(e_t, Matrix.CreateRotationY(MathHelper.ToRadians(eye_roll.Y)));

			Vector3 f_t = eye_point;

			f_t = Vector3.Transform(f_t, Matrix.CreateRotationX(MathHelper.ToRadians(eye_roll.X)));
			f_t = Vector3.Transform(f_t, Matrix.CreateRotationZ(MathHelper.ToRadians(eye_roll.Z)));
			f_t = Vector3.Transform(f_t, Matrix.CreateRotationY(MathHelper.ToRadians(eye_roll.Y)));

			// Eye and target both gain the shaken X and Y, so shake in those axes shifts the
			// camera without turning it.
			Vector3 dif = new Vector3(e_p.X + f_t.X, e_p.Y + f_t.Y, f_t.Z);

			view = Matrix.CreateLookAt(eye_pos + e_p, eye_pos + dif, e_t);
		}


		#endregion



		public void set_wave_state(float t, float pow, float hz)
		{
			wave_timer = t;
			wave_pow = pow;
			wave_hz = hz;
		}

		//派生先Updateに記載
		public void set_target_eye_pos(Vector3 EP, float K)
		{
			target_eye_pos = EP;
			target_eye_pos_K = K;
		}

		public void set_target_eye_point(Vector3 EP, float K)
		{
			target_eye_point = EP;
			target_eye_point_K = K;
		}

		public override void Update(GameTime gameTime)
		{

			// emissive_alfa is (sin + 1) / 2 halved, so it runs 0 to 0.5 over about 1440 updates:
			// 0.5 at 90 degrees, 0 at 270.
			emissive_timer += 0.25f;
			if(emissive_timer > 360)
			{
				emissive_timer = 0;
			}
			emissive_alfa = (float)Math.Sin(MathHelper.ToRadians(emissive_timer));
			emissive_alfa = emissive_alfa * 0.5f + 0.5f;
			emissive_alfa *= 0.5f;


			//対象座標との誤差を遅延で減らす
			
			eye_pos -= target_eye_pos;
			// Exponential easing, new = target + (old - target) × K, e.g. old 0, target 10 and K
			// 0.9 give 1, then 1.9.
			eye_pos *= target_eye_pos_K;
			eye_pos += target_eye_pos;

			eye_roll -= target_eye_point;
			// The roll eases toward target_eye_point the same way, so that setter drives camera
			// rotation in degrees rather than a look-at point.
			eye_roll *= target_eye_point_K;
			eye_roll += target_eye_point;

			for(int i = 0; i < 2; i++)
			{
				// Layer 0 scrolls by 1 and layer 1 by 1.35 per update; adding 2000 once below
				// -1000 keeps both roughly within -1000 to 1000.
				uv_timer[i] -= 1f + 0.35f * i;
				if(uv_timer[i] < -1000)
				{
					uv_timer[i] += 2000;
				}
			}
			
			// The view is rebuilt every update so easing and shake apply before drawing.
			set_view();
		}


		//マップオブジェクト更新
		public void UpdateGameObjects(float dt)
		{
			//更新
			for(int i = 0; i < gameObjectCount; )
			{
				// Swap-with-last removal as in the other pools; i stays put so the moved object is
				// updated too.
				if(gameObjects[i].Update(dt))
				{
					i++;
				}
				else
				{
					Stage01mapobj deleted_ob = gameObjects[i];
					//最後尾要素で上書きして消す
					gameObjects[i] = gameObjects[--gameObjectCount];
					//後ろに消えたオブジェクトを繋いでおく
					gameObjects[gameObjectCount] = deleted_ob;
				}
			}
			//エンジン都合の制限
			if(targetObjectCount < gameObjectCount)
			{
				gameObjectCount = targetObjectCount;
			}

		}

		public void set_obj(Vector3	 P, float S, Vector4 R, Vector3 RS)
		{
			Vector4 col = Vector4.One;

			for(float k = 0; k < 1; k++)
			{

				if(gameObjectCount < targetObjectCount)
				{
					Vector3 velocity = Vector3.Zero ;
					// Spawns white with zero velocity; does nothing once 200 objects are live.
					gameObjects[gameObjectCount++].set_obj(P, 1000, S, 0f, velocity, R, RS, col);
				}
			}
		}

		public void draw_EX()
		{
			//表示するものがないなら終了
			if(gameObjectCount < 1) return;

			//描画
			this.DrawGameObjects();

		}

		/// <summary>
		/// Empty, so the framework's draw call renders nothing here; rendering comes only from
		/// draw_EX.
		/// </summary>
		public override void Draw(GameTime gameTime)
		{
		}






		///////////

		void DrawGameObjects()
		{

			// Two layered passes with technique 2: full scale at half alpha under the current
			// blend, then additive at 0.95 scale and quarter alpha. Afterwards depth testing is
			// left disabled and standard alpha blending is set.
			this.DrawGameObjectsWithShaderInstancing(2, 1f, 0.5f);

			this.GraphicsDevice.RenderState.DestinationBlend = Blend.One;

			this.DrawGameObjectsWithShaderInstancing(2, 0.95f, 0.25f);

			this.GraphicsDevice.RenderState.DepthBufferEnable = false;
			this.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
			this.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;


		}



		//モデルを描画
		void DrawGameObjectsWithShaderInstancing(int tec_num, float scl, float alf)
		{
			
			foreach(InstancedModelPart part in instancedModel.ModelParts)
			{

				//カリング処理
				Effect effect = part.Effect;
				// A part is drawn when its EmissiveColor is nonzero or tec_num is not 1;
				// DrawGameObjects passes 2, so every part is drawn there.
				Vector3 emissive = effect.Parameters["EmissiveColor"].GetValueVector3();

				effect.Parameters["timer_2"].SetValue(MathHelper.ToRadians(wave_timer));
				effect.Parameters["wave_pow"].SetValue(wave_pow);
				effect.Parameters["wave_hz"].SetValue(wave_hz);

				//エミッシブのある奴は太陽表現
				if(emissive.Length() != 0 || tec_num != 1)
				{

					// Grow instance parameter arrays if required by the current batch size.
					if(instanceParam0.Length < part.MaxInstances)
					{
						instanceParam0 = new Vector4[part.MaxInstances];
						instanceParam1 = new Vector4[part.MaxInstances];
						instanceParam2 = new Vector4[part.MaxInstances];
					}

					// Begins with this class's own view, projection and eye_pos, not the shared
					// eye's.
					part.Begin_tec(view, projection, eye_pos, tec_num);


					// Draws two layers of every object. Layer 1 spins at -3 times layer 0's angle,
					// uses a scale factor 0.025 smaller and reads the second UV timer, e.g. with
					// scl 1 a scale of 4 draws as 4 and 3.9.
					for(int loop = 0; loop < 2; loop++)
					{
						for(int batchStart = 0; batchStart < gameObjectCount; )
						{
							float em_al = MathHelper.ToRadians(emissive_timer);
							if(loop % 2 == 1)
							{
								em_al *= -3;
							}

							// How many objects can we fit in this batch?
							int batchSize = Math.Min(gameObjectCount - batchStart, part.MaxInstances);



							// Fill in instance parameters for this batch.
							for(int i = 0; i < batchSize; i++)
							{

								instanceParam0[i].X = gameObjects[batchStart].Position.X;
								instanceParam0[i].Y = gameObjects[batchStart].Position.Y;
								instanceParam0[i].Z = gameObjects[batchStart].Position.Z;
								instanceParam0[i].W = gameObjects[batchStart].Scale * (scl - loop * 0.025f);

								instanceParam1[i].X = gameObjects[batchStart].RotateAxis.X;
								// Y and Z of this constant hold the spin angle and UV scroll value
								// instead of rotation-axis components.
								instanceParam1[i].Y = em_al;
								instanceParam1[i].Z = uv_timer[loop];
								instanceParam1[i].W = gameObjects[batchStart].Rotation;

								instanceParam2[i].X = gameObjects[batchStart].color.X;
								instanceParam2[i].Y = gameObjects[batchStart].color.Y;
								instanceParam2[i].Z = gameObjects[batchStart].color.Z;
								instanceParam2[i].W = gameObjects[batchStart].color.W * alf;
								batchStart++;
							}
							// Set shader constants for this batch.
							effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
							effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
							effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
							effect.CommitChanges();

							// Draw this batch.
							part.Draw(batchSize);
						}
					}
					// End_tec gets the same technique number given to Begin_tec.
					part.End_tec(tec_num);
				}
				
			}
		}
	}
}
