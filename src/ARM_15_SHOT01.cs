/*
 * Keeps a pool of up to 100 short-lived sparks and moves, collides and draws them. set_obj fills
 * the next free slot. Update advances each live spark, slows it by 5% and fades it linearly, and
 * removes finished sparks by swapping the last live spark into their slot. hit_check_damage sums
 * the damage of the sparks touching a target. Hits, and sparks dropped with HP below 0, spawn
 * two-piece bursts through the Chip_effect_01 component created here. The slot array is allocated
 * in LoadContent, which must run before the other calls. Draw renders the live sparks twice with
 * shader instancing, batched to the part's limit.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InstancePipeline;


namespace jalvaNex
{
	/// <summary>
	/// Pool of the sparks ARM_15 throws off its blade tip while it swings. Live shots fill slots 0
	/// to gameObjectCount-1, and finished ones are swapped past that count.
	/// </summary>
	class ARM_15_SHOT01 : Microsoft.Xna.Framework.DrawableGameComponent
	{
		public const int InitialGameObjectCount = 100;
		/// <summary>
		/// 110 slots; set_obj stops at 100, so the last 10 stay empty.
		/// </summary>
		protected const int MAX = InitialGameObjectCount + 10;
		//--------------------------------------------

		EYE_STATE eye;
		Game this_game;

		jiki_shot_01_obj[] gameObjects;
		int targetObjectCount = InitialGameObjectCount;
		int gameObjectCount;
		Random rnd;
		Model mod;
		InstancedModel instancedModel;
		/// <summary>
		/// Per-batch instance data, grown to the part's MaxInstances when that is above 50.
		/// </summary>
		Vector4[] instanceParam0 = new Vector4[50];
		Vector4[] instanceParam1 = new Vector4[50];
		Vector4[] instanceParam2 = new Vector4[50];

		Chip_effect_01 chip;
		//--------------------------------------------

		public ARM_15_SHOT01(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
			: base(game)
		{
			this_game = game;
			eye = E;
			// Seeded, so bursts repeat for the same seed.
			rnd = new Random(Random_Seed);

			chip = new Chip_effect_01(game, E, Random_Seed);
			Game.Components.Add(chip);

			DrawOrder = 65;
		}

//---------------------------------------------------------------
		protected override void Dispose(bool disposing)
		{
			chip.Dispose();

			base.Dispose(disposing);
		}

		protected override void LoadContent()
		{
			mod = this_game.Content.Load<Model>("MODEL/jiki/jiki_shot_01");

			instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/jiki_shot_01_in");
			instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

			gameObjects = new jiki_shot_01_obj[MAX];
			gameObjectCount = 0;
		}

//---------------------------------
		/// <summary>
		/// One spark heading along r.Z (degrees). ARM_15 passes the arm's own roll, turned by 180
		/// on the back swing, so sparks fly the way the blade moves.
		/// </summary>
		public void set_obj(Vector3 P, Vector3 r)
		{
			// Sparks stay on the z=0 plane.
			P.Z = 0.0f;

			// When the pool is full, the call is dropped.
			if (gameObjectCount < targetObjectCount)
			{
				// Fixed start speed 1.2, unlike the random speeds of ARM_08's shots; Update then
				// damps it.
				Vector3 v = new Vector3(0.0f, 1.2f, 0.0f);
				Vector4 ro = Vector4.Zero;
				ro.Z += r.Z;
				Vector3 ro_v = new Vector3(0.0f, 0.0f, 15.0f);

				gameObjects[gameObjectCount++].set_obj(P, 30.0f, 1.5f, 0.0f, v, ro, ro_v,
					new Vector4(1.0f, 0.25f, 0.3f, 1.0f));
				// Half the damage of ARM_08's shots. A hit with D over 2 leaves HP below 0, so the
				// spark bursts on the hit and again when it is dropped.
				gameObjects[gameObjectCount - 1].set_HP(2.0f);
				gameObjects[gameObjectCount - 1].set_damage(15.0f);
				gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(1.2f, 0.0f, 0.0f, 10.0f));
			}
		}

		public override void Update(GameTime gameTime)
		{
			for (int i = 0; i < gameObjectCount; )
			{
				// True means the spark lives on. Its speed is multiplied by 0.95 each frame, so
				// after 20 frames about 0.36 of it remains, 1.2 down to about 0.43. Alpha falls
				// linearly from 1 at full life (30) to 0.
				if (gameObjects[i].Update(1.0f, eye) == true)
				{
					// Slows and fades over its life.
					gameObjects[i].Velocity *= 0.95f;
					gameObjects[i].color.W = gameObjects[i].LifeTime / gameObjects[i].LifeTime_def;
					i++;
				}
				else
				{
					// Only sparks dropped with HP below 0 burst.
					if (gameObjects[i].HP < 0.0f)
					{
						set_bom(i);
					}

					//入れ替えて消す
					jiki_shot_01_obj temp = gameObjects[i];
					// i is not advanced, so the spark swapped in is processed in the same pass.
					gameObjects[i] = gameObjects[--gameObjectCount];
					gameObjects[gameObjectCount] = temp;
				}
			}
		}

		void set_bom(int i)
		{
			Vector4 col = gameObjects[i].color;
			col.W = 0.8f;
			for (int q0 = 0; q0 < 2; q0++)
			{
				// Each piece heads between 120 and 240 degrees.
				float spark_roll = 180.0f + ((float)(rnd.NextDouble() - 0.5f) * 120.0f);
				chip.set_obj(gameObjects[i].Position,
						1,
						15 + rnd.Next(0, 15),
						1.50f + (float)rnd.NextDouble(),
						-0.01f,
						new Vector3(0.0f, 0.35f + (float)rnd.NextDouble() * 0.3f, 0.0f),
						new Vector4(0.0f, 0.0f, spark_roll, 0.0f),
						col);
			}
		}

//--------------------------------
		public float hit_check_damage(Vector3 P, Vector4 H, float D)
		{
			if (gameObjectCount == 0)
			{
				return 0.0f;
			}

			float ret = 0.0f;
			for (int i = 0; i < gameObjectCount; i++)
			{
				float z = P.Z - gameObjects[i].Position.Z;
				// The Z gap is tested first to skip distant sparks; both tests compare squared
				// distances with get_hit_range() + H.X*H.X.
				if (z * z > gameObjects[i].get_hit_range() + H.X * H.X)
				{
					continue;
				}

				Vector3 a = gameObjects[i].Position - P;
				Vector2 A = new Vector2(a.X, a.Y);
				if (A.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
				{
					// The spark bursts and loses D HP; below zero it is dropped on the next update.
					set_bom(i);
					gameObjects[i].add_HP(-D);
					// Summed over every overlapping spark.
					ret += gameObjects[i].get_damage();
				}
			}

			if (ret > 0.0f)
			{
				return ret;
			}
			return 0.0f;
		}

//--------------------------------
		public override void Draw(GameTime gameTime)
		{
			// Returning early when empty also leaves the blend state untouched.
			if (gameObjectCount < 1)
			{
				return;
			}

			// A 0.6-scale core, then a full-size additive pass; normal blending is restored after.
			GraphicsDevice.RenderState.DestinationBlend = Blend.SourceColor;
			draw_instancing(0.6f);
			GraphicsDevice.RenderState.DestinationBlend = Blend.One;
			draw_instancing(1.0f);
			GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
		}

		void draw_instancing(float scl)
		{
			foreach (InstancedModelPart part in instancedModel.ModelParts)
			{
				if (instanceParam0.Length < part.MaxInstances)
				{
					instanceParam0 = new Vector4[part.MaxInstances];
					instanceParam1 = new Vector4[part.MaxInstances];
					instanceParam2 = new Vector4[part.MaxInstances];
				}

				Effect effect = part.Effect;

				part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

				// Batches of at most MaxInstances sparks.
				for (int i = 0; i < gameObjectCount; )
				{
					// For example, 70 sparks with MaxInstances 50 give batches of 50 and 20.
					int num = Math.Min(gameObjectCount - i, part.MaxInstances);

					for (int j = 0; j < num; j++, i++)
					{
						instanceParam0[j].X = gameObjects[i].Position.X;
						instanceParam0[j].Y = gameObjects[i].Position.Y;
						instanceParam0[j].Z = gameObjects[i].Position.Z;
						instanceParam0[j].W = gameObjects[i].Scale * scl;

						instanceParam1[j].X = gameObjects[i].RotateAxis.X;
						instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
						instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
						instanceParam1[j].W = gameObjects[i].Rotation;

						instanceParam2[j].X = gameObjects[i].color.X;
						instanceParam2[j].Y = gameObjects[i].color.Y;
						instanceParam2[j].Z = gameObjects[i].color.Z;
						instanceParam2[j].W = gameObjects[i].color.W;
					}

					effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
					effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
					effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
					effect.CommitChanges();
					part.Draw(num);
				}

				part.End();
			}
		}
	}
}
