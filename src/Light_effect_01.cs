using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InstancePipeline;

namespace jalvaNex
{
	/// <summary>
	/// Pooled light particles, up to 500 live at once. Each frame they are drawn twice, the second
	/// time with additive blending.
	/// </summary>
	class Light_effect_01 : DrawableGameComponent
	{
		#region variable

		public const int InitialGameObjectCount = 500;
		protected const int MAX = InitialGameObjectCount + 10;
		protected int targetObjectCount = InitialGameObjectCount;
		protected Vector4[] instanceParam0 = new Vector4[1 * 50];
		protected Vector4[] instanceParam1 = new Vector4[1 * 50];
		protected Vector4[] instanceParam2 = new Vector4[1 * 50];
		protected ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

		// いろいろ
		EYE_STATE eye;
		Game this_game;

		Light_effect_01_obj[] gameObjects;
		int gameObjectCount;

		Random rnd;

		Model mod;
		InstancedModel instancedModel;

		// タイマー
		int ef_timer;

		#endregion

		public Light_effect_01(Game game, EYE_STATE E, int Random_Seed)
			: base(game)
		{
			this_game = game;
			eye = E;
			rnd = new Random(Random_Seed);

			// Draws after components with a lower DrawOrder, such as the stage map at 20.
			DrawOrder = 80;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		protected override void LoadContent()
		{
			// 3Dモデル
			mod = Game.Content.Load<Model>("MODEL/Light_ef/light_effect_02");
			instancedModel = Game.Content.Load<InstancedModel>("MODEL/Light_ef/light_effect_02_in");
			instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

			InitializeGameObjects();

		}

		private void InitializeGameObjects()
		{
			// maxの大きさで確保
			gameObjects = new Light_effect_01_obj[MAX];
			gameObjectCount = 0;
		}

		/// <summary>
		/// Angles in r are in degrees and may be negative. The starting rotation W is always 0. The
		/// particle is dropped once the pool is full.
		/// </summary>
		public void set_obj(
			Vector3 P,
			float LT,
			Vector3 V,
			Vector3 r,//角度なので-にも対応
			Vector3 RS,
			float slc,
			float slcv,
			Vector4 COL)
		{
			for (float i = 0; i < 1 * 1; i++)
			{
				if (gameObjectCount < targetObjectCount)
				{
					Vector4 R = new Vector4(r.X, r.Y, r.Z, 0.0f);

					for (float j = 0; j < 1; j++)
					{
						if (gameObjectCount < targetObjectCount)
						{
							gameObjects[gameObjectCount++].set_obj(P, LT, slc, slcv, V, R, RS, COL);
						}
					}
				}
			}
		}



		#region update
		public override void Update(GameTime gameTime)
		{
			// GameTime から ElapsedGameTime を取得
			float elapsedGameTimeSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
			// Motion is per update call, not per second. Each particle gets the fixed 1.5 as its
			// play-area margin.
			UpdateGameObjects(elapsedGameTimeSeconds);
			// ef_timer cycles through 0 to 100.
			ef_timer++;

			if (ef_timer > 100)
			{
				ef_timer = 0;
			}
		}

		private void UpdateGameObjects(float dt)
		{
			// Update and remove dead particles
			int i = 0;
			while (i < gameObjectCount)
			{
				if (gameObjects[i].Update(1.5f, eye))
				{
					i++;
				}
				else
				{
					// i is not advanced, because void_obj moves the last live particle into slot i
					// and that one still needs checking.
					void_obj(i);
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
		/// Swaps the dead particle past the live range, where set_obj can reuse the slot. The order
		/// of particles is not kept.
		/// </summary>
		private void void_obj(int i)
		{
			// Instead of removing the particlesin the beginning, we put the dead particle on the last index. This way it
			// will be update next frames immediately while we don't need to go past the gameObjectCount index when looping
			// through the particles array.
			Light_effect_01_obj trans = gameObjects[i];
			gameObjects[i] = gameObjects[--gameObjectCount];
			gameObjects[gameObjectCount] = trans;
		}

		/// <summary>
		/// Returns the live count, not the pool capacity.
		/// </summary>
		public int get_max()
		{
			return gameObjectCount;
		}

		#endregion

		#region Draw

		public override void Draw(GameTime gameTime)
		{
			if (gameObjectCount < 1) { return; }

			DrawGameObjects();
		}


		private void DrawGameObjects()
		{
			// The first pass draws at 90% scale with the current blend. The second draws at full
			// size adding onto the destination, then DestinationBlend is restored so later draws
			// do not inherit additive blending.
			DrawGameObjectsWithShaderInstancing( 0.9f);
			 GraphicsDevice.RenderState.DestinationBlend = Blend.One;

			DrawGameObjectsWithShaderInstancing(1.0f);
			GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
		}


		private void DrawGameObjectsWithShaderInstancing(float scl)
		{
			foreach (InstancedModelPart part in instancedModel.ModelParts)
			{
				// Resize the instance parameters array, if required
				if (instanceParam0.Length < part.MaxInstances)
				{
					instanceParam0 = new Vector4[part.MaxInstances];
					instanceParam1 = new Vector4[part.MaxInstances];
					instanceParam2 = new Vector4[part.MaxInstances];
				}


				Effect effect = part.Effect;

				// Begin the shader
				part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

				int ii = 0;
				while (ii < gameObjectCount)
				{

					// Particles are sent in batches of at most MaxInstances. Slots past currCount
					// keep stale data that Draw(currCount) ignores.
					int currCount = Math.Min(gameObjectCount - ii, part.MaxInstances);

					// Loop through the particles and init the instance parameters
					for (int j = 0; j < currCount; j++)
					{
						instanceParam0[j].X = gameObjects[ii].Position.X;
						instanceParam0[j].Y = gameObjects[ii].Position.Y;
						instanceParam0[j].Z = gameObjects[ii].Position.Z;
						instanceParam0[j].W = gameObjects[ii].Scale * scl;
						instanceParam1[j].X = gameObjects[ii].RotateAxis.X;
						instanceParam1[j].Y = gameObjects[ii].RotateAxis.Y;
						instanceParam1[j].Z = gameObjects[ii].RotateAxis.Z;
						instanceParam1[j].W = gameObjects[ii].Rotation;
						instanceParam2[j].X = gameObjects[ii].color.X;
						instanceParam2[j].Y = gameObjects[ii].color.Y;
						instanceParam2[j].Z = gameObjects[ii].color.Z;
						instanceParam2[j].W = gameObjects[ii].color.W;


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

				part.End();
			}
		}

		#endregion

	}
}
