/*
 * Pools up to 50 enemy explosion sprites and draws them with shader instancing. set_obj fills the
 * next free slot of a fixed array, UpdateGameObjects advances every live GameObject and swaps
 * finished ones past the live count, and Draw renders the live set twice, first faint and
 * shrunken, then additive at full size. The object array is created only in LoadContent, so
 * set_obj must not be called before content has loaded.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace jalvaNex
{
    #nullable disable
	using System;
	using System.Linq;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Content;
	using Microsoft.Xna.Framework.Graphics;
	using InstancePipeline;
	
	
	// Manages instanced drawing of simple objects.
	internal class Bom_effect_03_enemy : effect_base_enemy
	{
		public Bom_effect_03_enemy(Game game, EYE_STATE E, ALL_Slow S, int Random_Seed)
            : base(game)
		{
			this_game = game;
			eye = E;
			slow = S;
			rnd = new System.Random(Random_Seed);

			this.DrawOrder = 80;
		}

		protected override void Dispose(bool disposing)					
		{
			base.Dispose(disposing);
		}

		protected override void LoadContent()
		{
            mod = this_game.Content.Load<Model>("MODEL/BOM/3D/3d_bom");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/BOM/3D/3d_bom_in");

			// The shader path is fed by DrawGameObjectsWithShaderInstancing through the
			// ShaderInstanceParams arrays.
			instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

			InitializeGameObjects();
		}

		protected const int InitialGameObjectCount = 50;
		protected const int MAX = 60;

		private EYE_STATE eye;
		private Game this_game;

		private GameObject[] gameObjects;


        private int gameObjectCount;


		/// <summary>
		/// Live objects are capped at 50 even though the array has MAX (60) slots.
		/// </summary>
		private int targetObjectCount = InitialGameObjectCount;

		private System.Random rnd;

		private Model mod;
		private InstancedModel instancedModel;

		/// <summary>
		/// Per-batch upload buffers, regrown to a model part's MaxInstances when that is larger
		/// than 50.
		/// </summary>
		private Vector4[] instanceParam0 = new Vector4[50];
		private Vector4[] instanceParam1 = new Vector4[50];
		private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

		protected int drop_count=1;

		private void InitializeGameObjects()
		{
			gameObjects = new GameObject[MAX];
		}

		protected override void UpdateGameObjects(float dt)
		{
			int i = 0;
			while (i < gameObjectCount)
			{

				// A finished object is swapped with the last live one and the count drops. i is
				// not advanced, so the swapped-in object is updated in this same pass. Example:
				// with three live objects and slot 0 finished, slot 0 takes object 2, the count
				// becomes 2 and slot 0 is checked again. The order of live objects is not kept.
				if (gameObjects[i].Update(1f, eye))
				{
					i++;
				}
				else
				{
					GameObject tmp = gameObjects[i];
					gameObjects[i] = gameObjects[--gameObjectCount];

					gameObjects[gameObjectCount] = tmp;
				}
			}

			if (targetObjectCount < gameObjectCount)
			{
				gameObjectCount = targetObjectCount;
			}
		}


		public void set_obj(Vector3 P, float LT,float SCL, float SCLV, Vector4 COL)
		{
			// Requests beyond targetObjectCount are dropped without notice.
			if (gameObjectCount < targetObjectCount)
			{
				Vector3 V = Vector3.Zero;


				Vector4 R = Vector4.Zero;

				// Multiplying by zero leaves the roll speed at zero, but the random draw still
				// advances rnd's sequence.
				Vector3 RV = new Vector3(0, 0, (float)rnd.NextDouble()-0.5f);
				RV*= 0;

				gameObjects[gameObjectCount++].set_obj(P,LT, SCL, SCLV,V, R, RV, COL);
			}
		}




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
			// First pass: Reversing -1, 80% size and 25% alpha, under whatever destination blend
			// is already set.
			DrawGameObjectsWithShaderInstancing(-1,0.8f,0.25f);
		

			// The second pass adds onto the frame at full size and alpha. The blend is then reset
			// to InverseSourceAlpha for later components.
			GraphicsDevice.RenderState.DestinationBlend = Blend.One;
			DrawGameObjectsWithShaderInstancing(1,1,1);
			
			GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
		}
		

	    private void DrawGameObjectsWithShaderInstancing(float rev,float sc,float al)
		{
			foreach (InstancedModelPart part in instancedModel.ModelParts)
			{
				if (instanceParam0.Length < part.MaxInstances)
				{
					instanceParam0 = new Vector4[part.MaxInstances];
					instanceParam1 = new Vector4[part.MaxInstances];
				}

				Effect effect = part.Effect;
				part.Begin(eye.get_view(), eye.get_projection(),eye.get_eye_pos());
				
				effect.Parameters["Reversing"].SetValue(rev);


				for (int i = 0; i < gameObjectCount; )
				{
					// Each batch uploads at most MaxInstances objects. With 50 live objects and
					// MaxInstances 20, the part draws 20, 20, then 10. Slots past num keep values
					// from the previous batch but are not drawn.
					int num = Math.Min(gameObjectCount - i, part.MaxInstances);
					
					for (int j = 0; j < num; )
					{
						instanceParam0[j].X = gameObjects[i].Position.X;//P
						instanceParam0[j].Y = gameObjects[i].Position.Y;
						// The Z slot carries the roll angle, not depth, so the sprites are placed
						// only by X and Y.
						instanceParam0[j].Z = gameObjects[i].RotateAxis.Z;
						instanceParam0[j].W = gameObjects[i].Scale*sc;//S
						
						instanceParam1[j].X = gameObjects[i].color.X;
						instanceParam1[j].Y = gameObjects[i].color.Y;
						instanceParam1[j].Z = gameObjects[i].color.Z;
						instanceParam1[j].W = gameObjects[i].color.W*al;
						
						j++;
						i++;
					}

					effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
					effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
					effect.CommitChanges();

					part.Draw(num);
				}

				part.End();
			}
		}


		public int get_gameObjectCount()
		{
			return gameObjectCount;
		}
	}
}
