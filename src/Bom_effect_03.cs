/*
 * Keeps a pool of up to 50 3D explosion effects in a 60-slot array. set_obj spawns the effects,
 * and when an effect's Update returns false, the last live effect is swapped into its slot. Shader
 * instancing draws every effect twice per frame. DrawOrder 80 draws it after components with lower
 * DrawOrder values. LoadContent allocates the array, so it must run before set_obj.
 */
namespace jalvaNex
{
	using System;
	using System.Linq;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Input;
	using InstancePipeline;

	class Bom_effect_03 : bom_base
	{
		/// <summary>
		/// Spawn cap; the array holds MAX slots, and counts above the cap are cut back after each
		/// update.
		/// </summary>
		protected const int InitialGameObjectCount = 50;
		protected const int MAX = 60;
		EYE_STATE eye;

		//必要なコンポーネント制御機構の退避用
		Game this_game;

		GameObject[] gameObjects; //オブジェクト配列
		int gameObjectCount;      //オブジェクトの数
		Random rnd;

		int targetObjectCount = InitialGameObjectCount;

		Model mod;					//モデル
		InstancedModel instancedModel;

		Vector4[] instanceParam0 = new Vector4[InitialGameObjectCount];	// float4 : x,y,z,w
		Vector4[] instanceParam1 = new Vector4[InitialGameObjectCount];	// float4 : r,g,b,a

		protected int drop_count = 1;

		ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

		public Bom_effect_03(Game game, EYE_STATE E, ALL_Slow S, int Random_Seed)
			: base(game)
		{
			this_game = game;
			eye = E;
			slow = S;
			rnd = new Random(Random_Seed);
			DrawOrder = 80;
		}

		//終了処理
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}


		//Load/Unload
		protected override void LoadContent()
		{
			// 3D資源の読み込み
			mod = this_game.Content.Load<Model>("MODEL/BOM/3D/3d_bom");

			instancedModel = this_game.Content.Load<InstancedModel>("MODEL/BOM/3D/3d_bom_in");
			instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

			//メモリ初期化
			this.InitializeGameObjects();
		}

		//メモリ初期化
		void InitializeGameObjects()
		{
			gameObjects = new GameObject[MAX];
		}

		//更新
		protected override void UpdateGameObjects(float dt)
		{
			//更新
			for(int i = 0;i < gameObjectCount;)
			{
				// i advances only while the effect stays alive; a removal moves the last live
				// effect into slot i, which is checked next, and parks the finished one past the
				// count.
				if(gameObjects[i].Update(1, eye))
				{
					i++;
				}
				else
				{
					GameObject deleted_ob = gameObjects[i];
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

		public void set_obj(Vector3 P, float LT, float SCL, float SCLV, Vector4 COL)
		{
			if(gameObjectCount < targetObjectCount)
			{
				Vector3 R = Vector3.Zero;
				Vector4 R2 = Vector4.Zero;
				// The random Z rotation is drawn and then multiplied by zero, so spawns have no
				// rotation, though each still consumes one random value.
				Vector3 R3 = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
				R3 *= 0f;
				// Does nothing once 50 effects are live; otherwise the post-increment claims the
				// next free slot.
				gameObjects[gameObjectCount++].set_obj(P, LT, SCL, SCLV, R, R2, R3, COL);
			}
		}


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
			// The first pass uses Reversing -1 at 0.8 scale and quarter alpha under whatever
			// DestinationBlend is current. Then comes an additive full pass with Reversing 1, and
			// InverseSourceAlpha is restored at the end.
			this.DrawGameObjectsWithShaderInstancing(-1f, 0.8f, 0.25f);
			this.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
			this.DrawGameObjectsWithShaderInstancing(1f, 1f, 1f);
			this.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
		}

		//モデルを描画
		void DrawGameObjectsWithShaderInstancing(float rev, float sc, float al)
		{
			foreach(InstancedModelPart part in instancedModel.ModelParts)
			{
				// Grow instance parameter arrays if required by the current batch size.
				if(instanceParam0.Length < part.MaxInstances)
				{
					instanceParam0 = new Vector4[part.MaxInstances];
					instanceParam1 = new Vector4[part.MaxInstances];
				}

				Effect effect = part.Effect;
				part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

				// Set once per part before batching, so it holds for every batch of this pass.
				effect.Parameters["Reversing"].SetValue(rev);

				// Batches of at most MaxInstances, e.g. 50 effects with 20 per batch draw as 20,
				// 20 and 10.
				for(int batchStart = 0;batchStart < gameObjectCount;)
				{
					// How many objects can we fit in this batch?
					int batchSize = Math.Min(gameObjectCount - batchStart, part.MaxInstances);

					// Fill in instance parameters for this batch.
					for(int i = 0;i < batchSize;i++)
					{
						instanceParam0[i].X = gameObjects[batchStart].Position.X;
						instanceParam0[i].Y = gameObjects[batchStart].Position.Y;
						// The Z slot carries RotateAxis.Z, not Position.Z, so the shader receives
						// only X and Y of the position.
						instanceParam0[i].Z = gameObjects[batchStart].RotateAxis.Z;
						instanceParam0[i].W = gameObjects[batchStart].Scale * sc;

						instanceParam1[i].X = gameObjects[batchStart].color.X;
						instanceParam1[i].Y = gameObjects[batchStart].color.Y;
						instanceParam1[i].Z = gameObjects[batchStart].color.Z;
						instanceParam1[i].W = gameObjects[batchStart].color.W * al;

						batchStart++;
					}

					// Set shader constants for this batch.
					effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
					effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
					effect.CommitChanges();

					// Draw this batch.
					part.Draw(batchSize);
				}

				part.End();
			}
		}



		///// 外部使用関数

		public int get_gameObjectCount(){return gameObjectCount;} //オブジェクトの数を返す
	}
}
