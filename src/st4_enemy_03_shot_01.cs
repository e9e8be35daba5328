/*
 * Pools blade-shaped enemy shots that grow and drift after spawning and can damage for a short
 * time. set_obj adds one blade per call, UpdateGameObjects moves, turns and ages each blade and
 * rebuilds its blade vector, and hit_check_damage_sord tests a point against every blade segment.
 * Dead shots leave the pool by a swap with the last live entry. Draw renders each shot twice, once
 * dim and once additive, and fades both passes as lifetime runs out.
 */
using System;



using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using InstancePipeline;

namespace jalvaNex
{
	/// <summary>
	/// 敵の弾です。
	/// </summary>
	class st4_enemy_03_shot_01 : Shot_base_enemy
	{
		public const int InitialGameObjectCount = 100;
		/// <summary>
		/// Spawn cap used by set_obj; it stays below MAX, the pool size.
		/// </summary>
		int targetObjectCount = InitialGameObjectCount;
		protected const int MAX = 110;

		Vector4[] instanceParam0 = new Vector4[50];      // Effect側 ShaderInstanceParams0 に値をセットするために使用／ xyz：位置 w：サイズ
		Vector4[] instanceParam1 = new Vector4[50];      // Effect側 ShaderInstanceParams1 に値をセットするために使用／ xy：直交行列(XY)用回転角度 z：移動方向の回転値をdegreeからradianに変換して使用 w：回転値(degree)
		Vector4[] instanceParam2 = new Vector4[50];      // Effect側 ShaderInstanceParams2 に値をセットするために使用／ xyz：色

		private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

		// ---
		EYE_STATE eye;
		Game this_game;
		//
		private enemy_02_shot_01_obj[] gameObjects;		// ゲームオブジェクトの配列
		private int gameObjectCount;				// 使用しているゲームオブジェクトの数
		private Random rnd;							// ランダマイザ
		private Model mod;							// 弾のモデル
		private InstancedModel instancedModel;  	// インスタンスモデル

		private int ef_timer;						// エフェクト用タイマー

		private enemy_02_shot_01_effect effect;
		/// <summary>
		/// Set through set_limit_timer; a destroyed shot drops an item and adds score only while
		/// this is positive.
		/// </summary>
		private float limit_timer;
		/// <summary>
		/// 敵の弾:コンストラクタ
		/// </summary>
		/// <param name="game"></param>
		public st4_enemy_03_shot_01(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
			: base(game)
		{
			this_game = game;
			eye = E;
			all_e = AL;
			rnd = new Random(Random_Seed);

			// The effect is added to the game's components and disposed in Dispose.
			effect = new enemy_02_shot_01_effect(game, E, AL, Random_Seed);
			game.Components.Add(effect);


			//---
			this.DrawOrder = 65;
		}
		protected override void Dispose(bool disposing)
		{
			effect.Dispose();
			base.Dispose(disposing);
		}

		protected override void LoadContent()
		{
			mod = this_game.Content.Load<Model>("MODEL/jiki/raser/raser_shot");
			instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/raser/raser_shot_in");
			instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

			// Creates the pool, so set_obj must not be called before content has loaded.
			InitializeGameObjects();
		}

		/// <summary>
		/// 監的なゲームオブジェクトの初期化処理
		/// </summary>
		private void InitializeGameObjects()
		{
			gameObjects = new enemy_02_shot_01_obj[MAX];
			gameObjectCount = 0;
		}

		//-------------------------------------------
		//-------------------------------------------
		//-------------------------------------------

		public void set_obj(Vector3 P, Vector3 r, float d,float s)
		{
			// Both loops run once, so each call spawns a single shot when the pool has room.
			float max = 1;
			for (float i = 0; i < max; i++)
			{
				if (gameObjectCount < targetObjectCount)
				{
					Vector3 Ve = new Vector3(0, 0.02f, 0);
					// The Y rotation is offset randomly from -180 to 179 and the Y spin from -10
					// to 10, so no two shots tumble alike.
					Vector4 Ro = new Vector4(r.X, r.Y+rnd.Next(-180,180), r.Z, 0);
					Vector3 Rl = new Vector3(0, rnd.Next(-10,11), 0);
					for (float ir = 0; ir < 1; ir++)
					{
						if (gameObjectCount < targetObjectCount)
						{
							// Drift speed scales with s, for example s = 2 gives 0.04 per frame
							// before rotation.
							gameObjects[gameObjectCount++].set_obj(P, 12, s, 0, Ve * s, Ro, Rl, new Vector4(0.4f, 1.5f, 0.2f, 1f));
							gameObjects[gameObjectCount - 1].set_HP(1*300);
							gameObjects[gameObjectCount - 1].set_damage(d);
							//
							float sz = gameObjects[gameObjectCount - 1].Scale;
							sz *= 2.5f;
							// Hit width is 2.5 times the scale and the second value is half of
							// that; Z holds the blade angle, which UpdateGameObjects keeps
							// refreshing.
							gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(sz,sz*0.5f, Ro.Z, 50150.5f));
						}
					}
				}
			}
		}

		protected override void UpdateGameObjects(float dt)
		{
			// Wraps from 101 back to 0.
			ef_timer++;
			if (ef_timer > InitialGameObjectCount) ef_timer = 0;

			//--
			for (int i = 0; i < gameObjectCount; )
			{
				if (gameObjects[i].Update(5, eye))
				{
					// Velocity is local to the shot and is turned by move_roll.Z before being
					// added, so the shot drifts along its facing.
					Vector3 V = gameObjects[i].Velocity;
					V = Vector3.Transform(V, Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));
					gameObjects[i].Position += V;

					gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
					gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
					gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(gameObjects[i].move_roll.Z);
					//
					gameObjects[i].hit_size.Z = gameObjects[i].RotateAxis.Z;
					// The blade is a 150-unit segment from Position, turned to the current angle;
					// hit_check_damage_sord reads this vector.
					Vector3 SV = new Vector3(0, 150, 0);
					SV = Vector3.Transform(SV, Matrix.CreateRotationZ(gameObjects[i].hit_size.Z));
					gameObjects[i].sord_vector = SV;

					// Scale grows by 1 per frame up to 15, which also widens the hit test and the
					// drawn size.
					if (gameObjects[i].Scale < 15)
					{
						gameObjects[i].Scale ++;
					}

					// Lifetime also drives the fade in Draw and the damage window in
					// hit_check_damage_sord.
					gameObjects[i].LifeTime--;

					//---
					i++;
				}
				else
				{//死亡
					if ((gameObjects[i].HP < 0))
					{
						// An HP of -999 marks removal without a reward, so only a real kill while
						// limit_timer is positive gives an item and 5000 score.
						if (limit_timer>0 && gameObjects[i].HP != -999)
						{
							all_e.item.set_obj(gameObjects[i].Position, 10*2, gameObjects[i].color, 1f, 0.6f, 2f*60);
							//
							all_e.add_score(5000f);
						}
					}
					void_obj(i);
				}
			}

			if (targetObjectCount < gameObjectCount)
			{
				gameObjectCount = targetObjectCount;
			}
		}

		/// <summary>
		/// Swap-remove: the last live shot fills slot i and the loop re-checks that slot.
		/// </summary>
		private void void_obj(int i)
		{
			enemy_02_shot_01_obj swp = gameObjects[i];
			gameObjects[i] = gameObjects[--gameObjectCount];
			gameObjects[gameObjectCount] = swp;
		}

		public void void_shot()
		{//消す
			for (int i = 0; i < gameObjectCount; i++)
			{
				gameObjects[i].HP = -1;
			}
		}

		public void set_limit_timer(float lt)
		{
			limit_timer = lt;
		}

		private void set_bom(int i,int ht, Vector3 TP)
		{

		}

		/// <summary>
		/// Adds the damage of every blade the point touches and returns the total, or 0 when none
		/// touch.
		/// </summary>
		public float hit_check_damage_sord(Vector3 P, Vector4 H, float D)
		{//判定
			float re = 0;
			for (int i = 0; i < gameObjectCount; i++)
			{//剣タイプ
				// Blades hurt only while more than 80% of their lifetime remains, so with a
				// lifetime of 100 that is ticks 100 down to 81.
				if (gameObjects[i].LifeTime > gameObjects[i].LifeTime_def * 0.8f)
				{
					Vector3 VEC = gameObjects[i].sord_vector;
					Vector3 V2 = P - gameObjects[i].Position;
					// Projects the point onto the blade: t is the fraction along the segment where
					// the closest point lies.
					float t = (VEC.X * V2.X + VEC.Y * V2.Y + VEC.Z * V2.Z)
						/ (VEC.X * VEC.X + VEC.Y * VEC.Y + VEC.Z * VEC.Z);

					// Points beyond either end of the blade never hit.
					if (t > 0 && t < 1)
					{
						Vector3 H2;
						H2.X = t * VEC.X;
						H2.Y = t * VEC.Y;
						H2.Z = t * VEC.Z;
						// For VEC (0,150,0) and an offset of (3,75,0), t is 0.5 and the squared
						// gap is 9; with H.X at 2 and scale at 15 the limit is 4 + 11.25 = 15.25,
						// so it hits.
						if ((V2 - H2).LengthSquared() < H.X * H.X + gameObjects[i].Scale * gameObjects[i].Scale * 0.05f)
						{
							re += gameObjects[i].damage;
							//---
							float temp = H.W;
							all_e.get_hit_type(0, temp);
							//
							Vector3 NV = P - (gameObjects[i].Position + VEC * t);

							// The spark sits halfway between the blade and the point.
							NV *= 0.5f;

							//---
							float max = 1;//爆発光
							// The spark angle follows the blade angle in degrees, plus a random
							// tilt of up to 22.5 degrees either way.
							float roll = ((float)rnd.NextDouble() - 0.5f) * 45;
							for (float j = 0; j < max; j++)
							{
								float tm = (2 + (float)rnd.NextDouble() * 2f) * 2;
								all_e.light_01.set_obj(gameObjects[i].Position + VEC * t + NV, 1, new Vector3(0, 0.35f, 0),
								new Vector3(0, 0, roll+MathHelper.ToDegrees(gameObjects[i].move_roll.Z)),
								Vector3.Zero,
								tm, -tm * 0.08f, new Vector4(1f,0.4f,0.15f, 0.2f));
							}
							//---
						}
					}
				}
			}

			if (re > 0) return re;
			return 0;
		}

		public int get_max()
		{
			return gameObjectCount;
		}
		public Vector3 get_pos(int i)
		{
			Vector3 re = Vector3.Zero;
			if (i <= gameObjectCount) re = gameObjects[i].Position;
			return re;
		}
		public Vector4 get_hit_size(int i)
		{
			if (i <= gameObjectCount) return gameObjects[i].get_hit_size();
			return Vector4.Zero;
		}
		public float get_damage(int i)
		{
			if (i <= gameObjectCount) return gameObjects[i].get_damage();
			return 0f;
		}
		public void set_damage(int i, float D)
		{
			if (i <= gameObjectCount) gameObjects[i].add_HP(-D);
		}
		/// <summary>
		/// 1枚のゲームスクリーンを描画する
		/// gameObject == null の場合、1 つも描画してはならない。
		/// </summary>
		/// <param name="gameTime">The time keeper.</param>
		public override void Draw(GameTime gameTime)
		{
			if (gameObjectCount < 1)
			{
				return;
			}
			DrawGameObjects();
		}
		private void DrawGameObjects()
		{
			// The first pass uses technique 0 with the normal blend at 0.8 size and 0.4 alpha.
			DrawGameObjectsWithShaderInstancing(0.8f,0,0.4f);

			// The second pass is additive, larger and fully opaque; the blend is then restored so
			// later draws are not affected.
			GraphicsDevice.RenderState.DestinationBlend = Blend.One;
			DrawGameObjectsWithShaderInstancing(1.5f,1,1 );

			GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
			//---
		}
		private void DrawGameObjectsWithShaderInstancing(float scl,int tec,float alf)
		{
			foreach (InstancedModelPart mep in instancedModel.ModelParts)
			{
				// インスタンス情報割り当て
				if (instanceParam0.Length < mep.MaxInstances)
				{
					instanceParam0 = new Vector4[mep.MaxInstances];     // 拡張することはあってもサイズダウンすることはないので、無駄のないようにMAXより若干小さめに8でも16でも毎回生成する必要はない
					instanceParam1 = new Vector4[mep.MaxInstances];
					instanceParam2 = new Vector4[mep.MaxInstances];
				}

				Effect myEffect = mep.Effect;

				//Effectを指定して描画開始する。引数には View Matrix、 Projection Matrix を指定する
				mep.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), tec);

				//モデルを複数個表示する
				for (int i = 0; i < gameObjectCount; )
				{
					// 描画している数
					//
					// 一度に表示できる数（ MaxInstances ）を超えないようにする。
					// ４９個を超えた場合は、
					// ４９ほかした残りの数が表示される。
					int length = Math.Min(gameObjectCount - i, mep.MaxInstances);

					for (int j = 0; j < length; ++j)
					{
						// ゲームオブジェクトの数分だけ、
						// インスタンス情報を登録する
					
						//情報の格納と設定

						instanceParam0[j].X = gameObjects[i].Position.X;
						instanceParam0[j].Y = gameObjects[i].Position.Y;
						instanceParam0[j].Z = gameObjects[i].Position.Z;
						instanceParam0[j].W = gameObjects[i].Scale * scl;

						instanceParam1[j].X = gameObjects[i].RotateAxis.X;		// 直交行列？で立体であることを表現
						instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;		// 直交行列？で立体であることを表現
						instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;

						instanceParam1[j].W = gameObjects[i].Rotation;

						instanceParam2[j].X = gameObjects[i].color.X;
						instanceParam2[j].Y = gameObjects[i].color.Y;
						instanceParam2[j].Z = gameObjects[i].color.Z;

						// Alpha falls linearly with remaining lifetime, for example half the
						// lifetime left with alf 0.4 gives 0.2 times the colour alpha.
						float trl = gameObjects[i].LifeTime/gameObjects[i].LifeTime_def * alf;
						instanceParam2[j].W = gameObjects[i].color.W * trl;

						//
						++i;

					}

					//指定したパラメータを格納して、Shader内で使用してもらう
					myEffect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
					myEffect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
					myEffect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);

					// 格納したパラメータを反映したものに書き出す
					myEffect.CommitChanges();

					// 描画する
					mep.Draw(length);
				}

				//Effectを指定して描画終了する
				mep.End_tec(tec);
			}

		}

		/// <summary>
		/// 当たり判定用
		/// x=点x
		/// y=点y
		/// z=反射半径
		/// w=自身の半径*2(これ引く距離) <0でヒット
		/// 戻り値が0以上でヒットしている
		/// </summary>
		/// <returns></returns>
		public virtual float hit_check(Vector3 P, Vector4 H)
		{
			return 0;
		}
	}
}
