/*
 * Manages a pool of player projectiles as a drawable game component. set_obj launches shots in
 * pairs, and each frame UpdateGameObjects widens their sideways swing, grows their size and
 * damage, and removes dead shots by swapping them to the end of the array. hit_check_damage tests
 * an enemy point against every shot, returns the summed damage of those touching it, bursts chip
 * particles and lowers their HP. A Chip_effect_01 component is created, registered and disposed
 * with this one, and drawing renders every shot twice with different blend modes and scales.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using InstancePipeline;

namespace jalvaNex
{
	class jiki_gun_04_shot : DrawableGameComponent
	{
		public const int InitialGameObjectCount = 50 * 4;

		/// <summary>
		/// MAX leaves ten spare slots above the 200-shot cap.
		/// </summary>
		protected const int MAX = 50 * 4 + 10;
		EYE_STATE   eye;
		Game this_game;

		private jiki_shot_01_obj[] gameObjects;

		private int gameObjectCount;

		int targetObjectCount = 50 * 4;

		System.Random rnd;

		private Vector3  jiki_pos = new Vector3(0.00f, 0.00f, 0.00f);

		private Model mod;

		private InstancePipeline.InstancedModel instancedModel;

		Vector4[] instanceParam0 = new Vector4[50];
		Vector4[] instanceParam1 = new Vector4[50];
		Vector4[] instanceParam2 = new Vector4[50];

		ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

		All_effect all_e;

		float speed_K = 0.55f;

		Chip_effect_01 chip;

		public jiki_gun_04_shot(Game game, EYE_STATE E, All_effect   AL, int Random_Seed)
			: base(game)
		{
			this_game = game;

			eye = E;

			all_e = AL;

			rnd = new System.Random(Random_Seed);

			chip = new Chip_effect_01(game, E, Random_Seed);
			game.Components.Add(chip);

			DrawOrder = 65;
		}

		protected override void Dispose(bool disposing)
		{
			chip.Dispose();

			base.Dispose(disposing);
		}

		protected override void LoadContent()
		{
			mod = this_game.Content.Load<Model>("MODEL/jiki/jiki_shot_01");

			instancedModel = Game.Content.Load<InstancedModel>("MODEL/jiki/jiki_shot_01_in");

			instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

			// gameObjects stays null until this runs, so set_obj and Update need content loaded
			// first.
			InitializeGameObjects();
		}

		private void InitializeGameObjects()
		{
			gameObjects = new jiki_shot_01_obj[MAX];

			gameObjectCount = 0;
		}

		public void set_obj(Vector3 P, Vector3 r)
		{
			P.Z = 0.00f;
			P.Y = P.Y + 0.00f;
			
			// i takes -2, 0 and 2, and 0 is skipped, so each call launches up to two shots, one
			// with a negative and one with a positive fourth argument.
			for (float i=-2.0f; i<3.0f; i+=2.0f)
			{
				if (i != 0.0f)
				{
					if (gameObjectCount < targetObjectCount)
					{
						// Forward speed is 1.4 × 0.55 = 0.77.
						Vector3   V = new Vector3(0.00f, 1.4f*speed_K, 0.00f);
						Vector4   R = Vector4.Zero;
						R.Z = R.Z + r.Z;
						Vector3   S = new Vector3(0.00f, 0.00f, 0.00f);
						
						if (gameObjectCount < targetObjectCount)
						{
							gameObjects[gameObjectCount++].set_obj(P, 600.0f, 0.50f, i, V, R, S, new Vector4(0.00f, 1.20f, 0.40f, 1.00f));

							// Each shot starts with HP 0, damage 20 and hit radius 0.5.
							gameObjects[gameObjectCount-1].set_HP(0.00f);
							gameObjects[gameObjectCount-1].set_damage(20.00f);
							gameObjects[gameObjectCount-1].set_hit_size(new Vector4(0.50f, 0.00f, 0.00f, 10.00f));
						}
					}
				}
			}
		}

		public void set_jiki_pos(Vector3 P)
		{
			jiki_pos = P;
		}

		public override void  Update(GameTime gameTime)
		{
			float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
			UpdateGameObjects(dt);
		}

		private void UpdateGameObjects(float dt)
		{
			for (int i = 0; i < gameObjectCount; ++i)
			{
				if (gameObjects[i].Update(1.2f, eye) == true)
				{
					float speed_D = 0.00f;

					// speed_A is action_timer × 11 in degrees and sets the swing strength: below
					// 180 gives 0.25, below 360 gives 0.5, below 540 gives 1.0, and anything
					// higher gives 1.5; action_timer 20 gives 220 and 0.5.
					float speed_A = gameObjects[i].action_timer*20.0f*speed_K;
					if (speed_A < 180.0f)
					{
						speed_D = 0.25f;
					}
					else if (speed_A < 360.0f)
					{
						speed_D = 0.5f;
					}
					else if (speed_A < 540.0f)
					{
						speed_D = 1.0f;
					}
					else
					{
						speed_D = 1.5f;
					}

					// Only the X of the rotated vector is kept, so X speed swings as scall_vect ×
					// 0.825 × speed_D × cos(speed_A); with scall_vect 2, factor 0.25 and speed_A 0
					// that is about 0.41.
					Vector3 V = new Vector3(gameObjects[i].scall_vect*1.5f*speed_K*speed_D, 0.00f, 0.00f);
					V = Vector3.Transform(V, Matrix.CreateRotationZ(MathHelper.ToRadians(speed_A)));
					// Scale grows 5% per frame while under 3.5, taking 40 frames from 0.5 and
					// ending slightly above 3.5; the hit radius follows it.
					if (gameObjects[i].Scale < 3.50f)
					{
						gameObjects[i].Scale = gameObjects[i].Scale * 1.05f;
						gameObjects[i].set_hit_size(new Vector4(gameObjects[i].Scale, 0.00f, 0.00f, 10.00f));
					}

					// Damage rises 7% per frame up to a cap of 100, reached after 24 frames from
					// 20.
					gameObjects[i].damage = gameObjects[i].damage * 1.07f;
					if (gameObjects[i].damage > 100.00f)
					{
						gameObjects[i].damage = 100.00f;
					}

					gameObjects[i].Velocity.X = V.X;
				
				}
				else
				{
					if (gameObjects[i].HP < 0.00f)
					{
						set_bom(i);
					}

					// void_obj swaps the last live shot into slot i, so i is stepped back to
					// update that shot this frame.
					void_obj(i);
					i--;
				}
			}

			if (targetObjectCount < gameObjectCount)
			{
				gameObjectCount = targetObjectCount;
			}
		}

		private void void_obj(int i)
		{
			// Swapping parks the removed shot just past the live count and keeps live shots packed
			// at the front, though their order changes.
			jiki_shot_01_obj   TMP = gameObjects[i];
			gameObjects[i] = gameObjects[--gameObjectCount];
			gameObjects[gameObjectCount] = TMP;
		}

		private void set_bom(int i)
		{
			Vector4   C = gameObjects[i].color;
			C.W = 0.8f;

			for(int k=0 ; k<2 ; k++)
			{
				// Two particles fly at a random angle within 60 degrees either side of 180, with
				// alpha fixed at 0.8 and an integer argument from 15 to 29.
				float  Roty = 180.0f + ((float)rnd.NextDouble()-0.5f)*120.0f;
				chip.set_obj(gameObjects[i].Position,
					1 ,
					15 + rnd.Next(0 ,15), 1.5f + (float)rnd.NextDouble() , -0.01f,
					new Vector3(0.00f,0.35f + (float)rnd.NextDouble()*0.3f,0.00f),
				    new Vector4(0.00f,0.00f,Roty , 0.00f),
				    C);
			}
		}

		public float hit_check_damage(Vector3 P, Vector4 H, float D)
		{
			if (gameObjectCount == 0)
				return 0.00f;

			float DAMAGE = 0.00f;

			for (int i = 0; i < gameObjectCount; i++)
			{
				{
					// A quick Z-distance test skips shots that cannot touch before the planar
					// check.
					float k = P.Z - gameObjects[i].Position.Z;
					if ((k * k) > (gameObjects[i].get_hit_range() + H.X * H.X))
						continue;
				}

				Vector3 RANGE = gameObjects[i].Position - P;
				Vector2 RANGE2 = new Vector2(RANGE.X, RANGE.Y);

				// Squared XY distance is compared with the sum of the two squared radii: radii 0.5
				// and 1.5 give 0.25 + 2.25 = 2.5, so a hit lands within about 1.58 units.
				if (RANGE2.LengthSquared() < (gameObjects[i].get_hit_range() + H.X * H.X))
				{
					// Each touching shot bursts, adds its current damage and loses D HP; it stays
					// in the pool here.
					set_bom(i);
					DAMAGE += gameObjects[i].get_damage();
					gameObjects[i].add_HP(-D);
				}
			}

			if (targetObjectCount < gameObjectCount)
			{
				gameObjectCount = targetObjectCount;
			}
			if (DAMAGE > 0.00f)
			{
				return DAMAGE;
			}

			return 0.00f;
		}

		public int get_max()
		{
			return gameObjectCount;
		}
		public Vector3 get_pos(int i)
		{
			Vector3 R = Vector3.Zero;
			// Indices up to gameObjectCount read the array; larger ones give a zero vector, and
			// the getters below follow the same rule.
			if (i <= gameObjectCount)
			{
				R = gameObjects[i].Position;
			}
			return R;
		}
		public Vector4 get_hit_size(int i)
		{
			if (i <= gameObjectCount)
			{
				return gameObjects[i].get_hit_size();
			}
			return Vector4.Zero;
		}
		public float get_damage(int i)
		{
			if (i <= gameObjectCount)
			{
				return gameObjects[i].get_damage();
			}
			return 0.00f;
		}

		public void set_damage(int i, float D)
		{
			if (i <= gameObjectCount)
			{
				// Lowers the shot's HP by D; its damage value is untouched.
				gameObjects[i].add_HP(-D);
			}
		}

		public override void Draw(GameTime gameTime)
		{
			if (gameObjectCount < 1)
				return;

			DrawGameObjects();
		}

		private void DrawGameObjects()
		{
			// The first pass multiplies the scene by the shots' colour at 60% size, the second
			// adds them at full size, and the usual alpha blend is then restored.
			GraphicsDevice.RenderState.DestinationBlend = Blend.SourceColor;
			DrawGameObjectsWithShaderInstancing(0.6f);

			GraphicsDevice.RenderState.DestinationBlend = Blend.One;
			DrawGameObjectsWithShaderInstancing(1.0f);

			GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
		}

		private void DrawGameObjectsWithShaderInstancing(float scl)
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

				part.Begin(eye.get_view() , eye.get_projection() , eye.get_eye_pos());

				for (int i = 0; i < gameObjectCount; )
				{
					int instancesToDraw = Math.Min(gameObjectCount - i, part.MaxInstances);

					

					for (int j = 0; j < instancesToDraw; j++)
					{
						instanceParam0[j].X = gameObjects[i].Position.X;
						instanceParam0[j].Y = gameObjects[i].Position.Y;
						instanceParam0[j].Z = gameObjects[i].Position.Z;
						instanceParam0[j].W = gameObjects[i].Scale*scl;
						instanceParam1[j].X = gameObjects[i].RotateAxis.X;
						instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
						instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
						instanceParam1[j].W = gameObjects[i].Rotation;
						instanceParam2[j].X = gameObjects[i].color.X;
						instanceParam2[j].Y = gameObjects[i].color.Y;
						instanceParam2[j].Z = gameObjects[i].color.Z;
						instanceParam2[j].W = gameObjects[i].color.W;
						++i;
					}

					effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
					effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
					effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
					effect.CommitChanges();

					part.Draw(instancesToDraw);
				}

				part.End();
			}
		}

		public virtual float hit_check(Vector3 P, Vector4 H)
		{
			// Returns zero for any input; collision damage comes from hit_check_damage.
			return 0.0f;
		}


	};
}
