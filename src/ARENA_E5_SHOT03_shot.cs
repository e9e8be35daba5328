/*
 * Keeps a pool of up to 200 enemy shots in a 210-slot array. set_obj spawns the shots,
 * UpdateGameObjects advances them each frame, hit_check_damage tests them against a caller's hit
 * volume, and shader instancing draws them. Live shots occupy indices 0 to gameObjectCount - 1.
 * Removal moves the last live shot into the freed slot, so order is not kept. When a shot's Update
 * reports it finished and its HP is below zero, it yields an item, 20 score and a chip burst.
 * LoadContent allocates the array, so it must run before set_obj.
 */
namespace jalvaNex
{
	using System;
	using System.Linq;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Input;
	using InstancePipeline;

	class ARENA_E5_SHOT03_shot : Shot_base_enemy
	{
		/// <summary>
		/// Spawn cap below the MAX-slot array size; counts above it are cut back after each update
		/// and each hit check.
		/// </summary>
		public const int InitialGameObjectCount = 200;
		protected const int MAX = 210;
		EYE_STATE eye;

		//必要なコンポーネント制御機構の退避用
		Game this_game;

		jiki_shot_01_obj[] gameObjects; //オブジェクト配列
		int gameObjectCount;      //オブジェクトの数
		Random rnd;

		int targetObjectCount = InitialGameObjectCount;

		Model mod;					//モデル
		InstancedModel instancedModel;

		/// <summary>
		/// Per-instance shader constants for one batch; they start at 50 entries and grow to the
		/// model part's MaxInstances when that is larger.
		/// </summary>
		Vector4[] instanceParam0 = new Vector4[50];	// float4 : x,y,z,w
		Vector4[] instanceParam1 = new Vector4[50];	// float4 : rx,ry,rz,rr
		Vector4[] instanceParam2 = new Vector4[50];	// float4 : r,g,b,a

		ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

		Chip_effect_01 chip;

		Vector3 jiki_pos = new Vector3(0, 0, 0);

		/// <summary>
		/// Creates the chip particle effect and registers it with the game's components so it
		/// updates and draws on its own; Dispose releases it.
		/// </summary>
		public ARENA_E5_SHOT03_shot(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
			: base(game)
		{
			this_game = game;
			eye = E;
			all_e = AL;
			rnd = new Random(Random_Seed);
			chip = new Chip_effect_01(game, E, Random_Seed);
			game.Components.Add(chip);
			DrawOrder = 65;
		}

		//終了処理
		protected override void Dispose(bool disposing)
		{
			chip.Dispose();
			base.Dispose(disposing);
		}


		//Load/Unload
		protected override void LoadContent()
		{
			// 3D資源の読み込み
			mod = this_game.Content.Load<Model>("MODEL/jiki/jiki_gun_03_shot_01");

			// Drawing uses only this instanced model, switched to shader instancing.
			instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/jiki_gun_03_shot_01_in");
			instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

			//メモリ初期化
			this.InitializeGameObjects();
		}

		//メモリ初期化
		void InitializeGameObjects()
		{
			gameObjects = new jiki_shot_01_obj[MAX];
			gameObjectCount = 0;
		}




		public void set_obj(Vector3 P, Vector3 r, float d_col)
		{
			// Shots are pinned to the Z = 0 plane whatever Z the caller passes.
			P.Z = 0;
			P.Y += 0;

			float j_num = 1;

			for(float k = 0; k < j_num;k++)
			{
				if(gameObjectCount < targetObjectCount)
				{
					Vector4 R = new Vector4(1.5f, 0.5f, 0.25f, 1f);
					Vector3 R2 = new Vector3(0f, 1, 0f);
					Vector4 R3 = Vector4.Zero;
					// Z rotation is the caller's r.Z plus a random jitter of up to 2.5 either way.
					R3.Z += r.Z + ((float)rnd.NextDouble() - 0.5f) * 5;
					Vector3 R4 = new Vector3(0f, (float)rnd.NextDouble() * 30f, 0f);
					if(gameObjectCount < targetObjectCount)
					{
						// The post-increment claims the next free slot, so the following calls
						// address it as gameObjectCount - 1.
						gameObjects[gameObjectCount++].set_obj(P, 600, 3f, 0f, R2, R3, R4, R);
						gameObjects[gameObjectCount - 1].set_HP(200f);
						gameObjects[gameObjectCount - 1].set_damage(1f);
						gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(3.5f, 0, 0, 10f));

						float light_num = 1;
						// Random 0 to 180 offset added to the light's Z rotation; with one light
						// the l term is always zero.
						float timer = (float)rnd.NextDouble() * 180;
						for(float l = 0; l < light_num; l++)
						{
							// Light strength ranges 0.2 to 2.6, that is (0.5 + 0..6) × 0.4, and
							// the next argument is minus a tenth of it.
							float light_pow = (0.5f + (float)rnd.NextDouble() * 6f) * 0.4f;
							all_e.light_01.set_obj(
								gameObjects[gameObjectCount - 1].Position,
								3,
								new Vector3(0, 0, 0),
								new Vector3(0, 0, (360f / light_num) * l + timer),
								Vector3.Zero,
								light_pow,
								-light_pow * 0.1f,
									new Vector4(0.4f, 0.4f, 0.6f, 0.4f));
						}

						// 敵用ボムエフェクト
						all_e.bom_ef_2_enemy.set_obj_3(gameObjects[gameObjectCount - 1].Position, 1, 0.3f, 1.5f, -0.1f, new Vector4(0.6f, 0.8f, 1f, 0.5f));

					}
				}
			}
		}

		public void set_jiki_pos(Vector3 P)
		{
			jiki_pos = P;
		}

		protected override void UpdateGameObjects(float dt)
		{
			//更新
			for(int i = 0; i < gameObjectCount; )
			{
				// i advances only when the shot stays alive, because a removal moves the last shot
				// into slot i and that one must be updated too.
				if(gameObjects[i].Update(1, eye))
				{
					// Speeds up 10% per frame until the Y speed reaches 3, e.g. 2.8 becomes 3.08
					// and then stops growing.
					if(gameObjects[i].Velocity.Y < 3)
					{
						gameObjects[i].Velocity.Y *= 1.1f;
					}

					if(gameObjects[i].Scale < 3.5f)
					{
						// Grows 8% per frame until 3.5 and keeps the hit radius at 1.2 × scale,
						// e.g. 3.4 becomes 3.672 with hit radius about 4.41.
						gameObjects[i].Scale *= 1.08f;
						gameObjects[i].hit_size.X = gameObjects[i].Scale * 1.2f;
					}

					i++;
				}
				else
				{
					// Only a shot whose HP fell below zero pays out; one that ended any other way
					// is removed with no reward.
					if(gameObjects[i].HP < 0)
					{
						all_e.item.set_obj(gameObjects[i].Position, 1, gameObjects[i].color * 2f, 0.4f * gameObjects[i].Scale, 0.6f, 120f);
						all_e.add_score(20f);
						set_bom(i);
					}
					void_obj(i);
				}
			}
			//エンジン都合の制限
			if(targetObjectCount < gameObjectCount)
			{
				gameObjectCount = targetObjectCount;
			}

		}

		/// <summary>
		/// Removes slot i by moving the last live shot into it and parking the removed one just
		/// past the live range, e.g. with 5 live and i = 1, slot 1 gets shot 4, the count becomes 4
		/// and the removed shot sits at index 4.
		/// </summary>
		void void_obj(int i)
		{
			jiki_shot_01_obj deleted_ob = gameObjects[i];
			//最後尾要素で上書きして消す
			gameObjects[i] = gameObjects[--gameObjectCount];
			//後ろに消えたオブジェクトを繋いでおく
			gameObjects[gameObjectCount] = deleted_ob;
		}
		/// <summary>
		/// Marks every live shot with HP -1 without removing any; removal waits until each shot's
		/// Update returns false, and then the reward path applies.
		/// </summary>
		public void void_shot()
		{
			for(int k = 0; k < gameObjectCount; k++)
			{
				gameObjects[k].HP = -1;
			}
		}



		/// <summary>
		/// Sprays three chip particles in the shot's colour at alpha 0.8, with a random angle of
		/// 107.5 to 252.5, a random whole value of 15 to 35 and a random Y component of 0.3 to
		/// 0.75.
		/// </summary>
		void set_bom(int i)
		{
			Vector4 D_col = gameObjects[i].color;
			D_col.W = 0.8f;
			for(int k = 0; k < 3; k++)
			{
				float r = 180 + ((float)rnd.NextDouble() - 0.5f) * 145f;
				chip.set_obj(gameObjects[i].Position, 1,
					15 + rnd.Next(0, 21),
					1.5f + (float)rnd.NextDouble() * 1.2f,
					-0.01f,
					new Vector3(0, 0.3f + (float)rnd.NextDouble() * 0.45f, 0),
					new Vector4(0, 0, r, 0),
					D_col);
			}
		}


		//当たり判定
		public float hit_check_damage(Vector3 P, Vector4 H, float D)
		{
			// Sums get_damage() of every shot overlapping the caller's volume, with H.X as the
			// caller's radius, and subtracts D from each hit shot's HP; hit shots stay in the pool
			// until the next update.
			if(gameObjectCount == 0) return 0;

			//当たり判定用の当たりサイズはスケール値となる

			float Damege = 0;

			for(int i = 0; i < gameObjectCount; i++)
			{
				float range_1 = P.Z - gameObjects[i].Position.Z;
				// Cheap depth reject: the squared Z gap is compared with get_hit_range() plus H.X
				// squared, the same threshold used below.
				if(range_1 * range_1 > gameObjects[i].get_hit_range() + H.X * H.X)
				{
					continue;
				}

				Vector3 rr = gameObjects[i].Position - P;
				Vector2 len = new Vector2(rr.X, rr.Y);

				// A hit needs the squared XY distance under that threshold, e.g. get_hit_range()
				// 16 and H.X 2 give 20, so offsets (3, 3) with squared length 18 hit.
				if(len.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
				{
					// Every hit sprays a chip burst, even when the shot survives it.
					set_bom(i);
					Damege += gameObjects[i].get_damage();
					gameObjects[i].add_HP(-D);
				}
			}
			//エンジン都合の制限
			if(targetObjectCount < gameObjectCount)
			{
				gameObjectCount = targetObjectCount;
			}

			if(Damege > 0f)
			{
				return Damege;
			}
			return 0f;
		}








		//外部用関数

		//アクセス
		public int get_max() { return gameObjectCount; }

		public Vector3 get_pos(int i) 
		{
			Vector3 On = Vector3.Zero;
			// Indices above gameObjectCount give zero; the accessors below use the same bound.
			if(i <= gameObjectCount)
			{
				On = gameObjects[i].Position;
			}
			return On; 
		}

		public Vector4 get_hit_size(int i)
		{
			if(i <= gameObjectCount)
			{
				return gameObjects[i].get_hit_size();
			}
			return Vector4.Zero;
		}

		public float get_damage(int i)
		{
			if(i <= gameObjectCount)
			{
				return gameObjects[i].get_damage();
			}
			return 0f;
		}

		public void set_damage(int i, float D)
		{
			if(i <= gameObjectCount)
			{
				gameObjects[i].add_HP(-D);
			}
		}



		//***************************************//
		//モデル描画専用の関数
		//***************************************//		

		//描画
		public override void Draw(GameTime gameTime)
		{
			//表示するものがないなら終了
			if(gameObjectCount < 1) return;

			//描画
			this.DrawGameObjects();
		}

		void DrawGameObjects()
		{
			
			//Z値の代わりにブレンド
			this.GraphicsDevice.RenderState.DestinationBlend = Blend.SourceColor;

			// Draws the same shots twice: first at 0.6 scale with DestinationBlend SourceColor,
			// then full size additively; the default InverseSourceAlpha is restored afterwards.
			this.DrawGameObjectsWithShaderInstancing(0.6f);

			this.GraphicsDevice.RenderState.DestinationBlend = Blend.One;

			DrawGameObjectsWithShaderInstancing(1f);

			this.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
		}


		//モデルを描画
		void DrawGameObjectsWithShaderInstancing(float scl)
		{

			foreach(InstancedModelPart part in instancedModel.ModelParts)
			{
				// Grow instance parameter arrays if required by the current batch size.
				if(instanceParam0.Length < part.MaxInstances)
				{
					instanceParam0 = new Vector4[part.MaxInstances];
					instanceParam1 = new Vector4[part.MaxInstances];
					instanceParam2 = new Vector4[part.MaxInstances];
				}

				Effect effect = part.Effect;
				part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

				// Splits the live shots into batches of at most MaxInstances, e.g. 130 shots with
				// 50 per batch draw as 50, 50 and 30; batchStart advances inside the fill loop.
				for(int batchStart = 0; batchStart < gameObjectCount; )
				{
					// How many objects can we fit in this batch?
					int batchSize = Math.Min(gameObjectCount - batchStart, part.MaxInstances);

					// Fill in instance parameters for this batch.
					for(int i = 0; i < batchSize; i++)
					{
						// Each instance sends its position with scaled size, its rotation axis
						// with angle, and its colour; entries past batchSize keep old data but are
						// not drawn.
						instanceParam0[i].X = gameObjects[batchStart].Position.X;
						instanceParam0[i].Y = gameObjects[batchStart].Position.Y;
						instanceParam0[i].Z = gameObjects[batchStart].Position.Z;
						instanceParam0[i].W = gameObjects[batchStart].Scale * scl;

						instanceParam1[i].X = gameObjects[batchStart].RotateAxis.X;
						instanceParam1[i].Y = gameObjects[batchStart].RotateAxis.Y;
						instanceParam1[i].Z = gameObjects[batchStart].RotateAxis.Z;
						instanceParam1[i].W = gameObjects[batchStart].Rotation;

						instanceParam2[i].X = gameObjects[batchStart].color.X;
						instanceParam2[i].Y = gameObjects[batchStart].color.Y;
						instanceParam2[i].Z = gameObjects[batchStart].color.Z;
						instanceParam2[i].W = gameObjects[batchStart].color.W;
						batchStart++;
					}

					// Set shader constants for this batch.
					effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
					effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
					effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
					// Pushes the new constants to the effect already begun by part.Begin before
					// this batch is drawn.
					effect.CommitChanges();

					// Draw this batch.
					part.Draw(batchSize);
				}

				part.End();
				
			}
		}

		#region ひな形

		/// <summary>
		/// Placeholder hit test that always reports no damage.
		/// </summary>
		public virtual float hit_check(Vector3	P,	Vector4 H)
		{
			return 0f;
		}

		#endregion

	}
}
