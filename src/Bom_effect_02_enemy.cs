/*
 * Keeps a pool of short-lived 2D effect particles and draws them in instanced batches. The set_obj
 * methods fill the next free slots with randomized motion until the cap of live objects is
 * reached. UpdateGameObjects advances every live object and swaps finished ones past the live
 * count. Draw then renders the live range twice with different shader parameters and blend states.
 * All of these methods share gameObjectCount, so only slots below it count as live.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using InstancePipeline;


namespace jalvaNex
{
	internal class Bom_effect_02_enemy : effect_base_enemy
	{
		#region Static Members

		protected const int InitialGameObjectCount = 700;	//オブジェクトの数
		
		#endregion
		
		#region Fields



		/// <summary>
		/// Array size for the pool; spawning stops at targetObjectCount (700), so 710 leaves slack
		/// beyond the live cap.
		/// </summary>
		protected const int MAX = 710;	//オブジェクトの数

		
		private EYE_STATE eye;
		protected int drop_count = 1;
		private Game this_game;

		//=== オブジェクト ===

		// ゲームオブジェクト
		private GameObject[] gameObjects;
		private int gameObjectCount;

		/// <summary>
		/// Upper limit on live objects, checked before every spawn and used to trim the count after
		/// each update.
		/// </summary>
		private int targetObjectCount = InitialGameObjectCount;

		// 乱数発生器
		private Random rnd;

		// モデルファイルデータ
		private Model mod;
		private InstancedModel instancedModel;

		// インスタンスパラメータ用のVector4の配列
		private Vector4[] instanceParam0 = new Vector4[50];
		/// <summary>
		/// Start at 50 entries and are replaced by larger arrays when a model part can take more
		/// instances per batch.
		/// </summary>
		private Vector4[] instanceParam1 = new Vector4[50];

		//GPUへのインスタンスデータの格納用構造体
		private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];
		
		
		#endregion

		#region Constructors

		/// <summary>
		/// Constructs a new Bom_effect_02_enemy.
		/// </summary>
		/// <param name="game">通常Gameクラスを指す</param>
		public Bom_effect_02_enemy(Game game, EYE_STATE E, ALL_Slow S, int Random_Seed)//*********************************************
			: base(game)
		{
			this_game = game;
			eye = E;
			slow = S;
			// Seeding from the caller makes the random spread repeatable for a given seed, so
			// different seeds give different patterns.
			this.rnd = new Random(Random_Seed);//初期値を変更：敵のパターンの違いに対応
			
			//描画順序を決める
			this.DrawOrder = 80;
		}

		#endregion
		
		#region GameSystem Members

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
		
		#endregion

		#region Loading



		protected override void LoadContent()
		{
			// モデルファイルの読み込み（1つのデータを複数のオブジェクトで共有する）
			mod = this_game.Content.Load<Model>("MODEL/BOM/bom_02_ef");
			// モデルファイルの読み込み ±instance用
			instancedModel = this_game.Content.Load<InstancedModel>("MODEL/BOM/bom_02_ef_in");
			// 初期の設定はハードウェアインスタンシングにしておく
			instancedModel.SetInstancingTechnique(InstancingTechnique.HardwareInstancing, null);

			InitializeGameObjects();
		}

		private void InitializeGameObjects()
		{
			gameObjects = new GameObject[MAX];
		}

		#endregion

		#region Update and Draw

		protected override void UpdateGameObjects(float dt)
		{
			int i = 0;
			while (i < gameObjectCount)
			{
				// When the element from the end is swapped in, i is not advanced. That element has
				// not been updated yet this pass, so it is updated at slot i on the next
				// iteration.
				if (gameObjects[i].Update(1,eye))
				{
					i++;
				}
				else
				{
					// 終了したオブジェクトは最後尾の要素最取り出し
					var tmp = gameObjects[i];
					// Swap-remove keeps live objects packed in slots below gameObjectCount without
					// shifting the array. Order is not preserved.
					gameObjects[i] = gameObjects[--gameObjectCount];
					gameObjects[gameObjectCount] = tmp;
				}
			}
			
			if (targetObjectCount < gameObjectCount)
			{
				gameObjectCount = targetObjectCount;
			}
		}
			

		public void set_obj(Vector3 P , int max1 , int max2,Vector4 COL)
		{

					for (float i = 0;i < max1; i++){
						if (gameObjectCount < targetObjectCount){

							Vector3 V = new Vector3((float)rnd.NextDouble() - 0.5f, (float)rnd.NextDouble() - 0.5f, 0);
							V.Normalize();
								// Speed is 0.04 to 0.12 along a random direction in the XY plane.
								V *= 0.04f + 0.08f * (float)rnd.NextDouble();
							Vector4 R = Vector4.Zero;
							Vector3 RV = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
								RV *= 10;
							gameObjects[gameObjectCount++].set_obj(P, 30 + ((float)rnd.NextDouble() * 30), 1.0f, 0.025f,  V, R, RV , COL);
						}
					}

					for (float i = 0; i < max2; i++){
						if (gameObjectCount < targetObjectCount){

							Vector3 V = Vector3.Zero;
							Vector4 R = new Vector4(0, 0, (float)rnd.NextDouble() - 0.5f, 0);
								// Rotation around Z falls in -45 to 45, since the random value
								// lies in -0.5 to 0.5.
								R *= 90;
							Vector3 RV = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
								RV *= 5;
							// The values grow with the loop index: i=0 gives 10, 1.5, 0.08 and i=1
							// gives 15, 3.0, 0.16.
							gameObjects[gameObjectCount++].set_obj(P, 5 + 5 * (i+1), 1.5f * (i+1), 0.08f * (i+1) , V, R, RV , COL);
						}
					}

		}

		//Effect2
		public void set_obj_2(Vector3 P , int max, float lt , Vector2 rm , float sv , float svr , float scl , float scls, Vector4 col)
		{

					for (float i = 0;i < max; i++){
						if (gameObjectCount < targetObjectCount){

							// rm scales each axis before normalizing, which biases direction;
							// rm=(1,0) gives only horizontal directions. Speed is then sv to
							// sv+svr.
							Vector3 V = new Vector3(((float)rnd.NextDouble() - 0.5f) * rm.X, ((float)rnd.NextDouble() - 0.5f) * rm.Y, 0);
							V.Normalize();
								V *= sv + svr * (float)rnd.NextDouble();
							Vector4 R = Vector4.Zero;
							Vector3 RV = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
								RV *= 10;
							gameObjects[gameObjectCount++].set_obj(P , lt ,  scl , scls ,V, R, RV  , col);
						
						}
					}

		}

		//effect1
		public void set_obj_3(Vector3 P , int max1 , float lt , float sc , float v ,Vector4 COL)
		{

					for (float i = 0;i < max1; i++){
						if (gameObjectCount < targetObjectCount){

							Vector3 V = new Vector3((float)rnd.NextDouble() - 0.5f, (float)rnd.NextDouble() - 0.5f, 0);
							V.Normalize();
								V *= 0.04f + 0.08f * (float)rnd.NextDouble();
								V *= v;
							Vector4 R = Vector4.Zero;
							Vector3 RV = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
								RV *= 10;
						// Same spread as the first loop of set_obj, scaled: lt=2 turns 30..60 into
						// 60..120, and v scales the 0.04..0.12 speed.
						gameObjects[gameObjectCount++].set_obj(P, (30 + ((float)rnd.NextDouble() * 30))*lt, 1.0f*sc, 0.025f*sc,  V, R, RV , COL);
						}
					}
		}

		//effect3
		public void set_obj_4(Vector3 P , int max1 , float lt , float sc , float scv , Vector3 V,Vector4 COL)
		{
					for (float i = 0;i < max1; i++){
						if (gameObjectCount < targetObjectCount){

							Vector4 R = Vector4.Zero;
							Vector3 RV = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
								// Every object gets the caller's V, and only the spin differs, in
								// -180 to 180.
								RV *= 360;
							gameObjects[gameObjectCount++].set_obj(P , lt ,  sc , scv , V, R, RV , COL);
						}
					}

		}



		public override void Draw(GameTime gameTime)
		{
			// オブジェクト描画
			if (gameObjectCount < 1)
			{
				return;
			}

			
			DrawGameObjects();
			
			}

		private void DrawGameObjects()
		{
			// The first pass uses Reversing -1 at 80% scale and 25% alpha with the current blend
			// state. The second pass is additive (destination One) at full scale and alpha.
			DrawGameObjectsWithShaderInstancing(-1.0f , 0.8f , 0.25f);
			GraphicsDevice.RenderState.DestinationBlend = Blend.One;
			DrawGameObjectsWithShaderInstancing( 1.0f , 1.0f  , 1.0f );
			// Restores the usual alpha blend so that later drawing is not left additive.
			GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
		}

		///シェーダインスタンシング使用の描画

		private void DrawGameObjectsWithShaderInstancing(float rev , float sc , float al)
		{
			foreach (InstancedModelPart part in instancedModel.ModelParts)
			{
				// 必要に応じて配列サイズを拡張
				if (instanceParam0.Length < part.MaxInstances)
				{
					instanceParam0 = new Vector4[part.MaxInstances];
					instanceParam1 = new Vector4[part.MaxInstances];
				}

				Effect effect = part.Effect;
				
				// インスタンスシェーダに対するパスの開始
				part.Begin(eye.get_view() , eye.get_projection() , eye.get_eye_pos());
				
				effect.Parameters["Reversing"].SetValue(rev);


				// 設定できる最大個数まで、分割しながら描画
				for (int i = 0; i < gameObjectCount; )
				{
					// Splits the live objects into batches of at most MaxInstances; 120 objects
					// with 50 per part give 50, 50, 20. Entries past count keep the previous
					// batch's data but are not drawn.
					int count = Math.Min(gameObjectCount - i, part.MaxInstances);
							
					// 描画個数分ループ
					for (int j = 0;  j < count; j ++,i++)
					{
									// インスタンスパラメータは float4 x 2の値
									instanceParam0[j].X = gameObjects[i].Position.X;
									instanceParam0[j].Y = gameObjects[i].Position.Y;
									// The Z slot carries the rotation value rather than a Z
									// position, and W carries the scale, so objects are placed
									// only by X and Y.
									instanceParam0[j].Z = gameObjects[i].RotateAxis.Z;
									instanceParam0[j].W = gameObjects[i].Scale * sc;

									instanceParam1[j].X = gameObjects[i].color.X;
									instanceParam1[j].Y = gameObjects[i].color.Y;
									instanceParam1[j].Z = gameObjects[i].color.Z;
									instanceParam1[j].W = gameObjects[i].color.W * al;
					}
					
					effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
					effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
					
					// 変更をコミット
					effect.CommitChanges();

					// 描画
					part.Draw(count);
				}
				
				// Each Begin is paired with End once per part, after all batches for that part.
				part.End();
			}
		}


		/// <summary>
		/// Number of live objects, the slots below gameObjectCount.
		/// </summary>
		public int get_gameObjectCount(){
			return gameObjectCount;
		}
	}

}
		#endregion
