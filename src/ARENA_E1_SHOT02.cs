/*
 * Runs a pool of enemy homing shots. set_obj spawns a shot locked on to the current target.
 * UpdateGameObjects steers each shot, leaves trails and retires dead ones. hit_check_damage and
 * the target accessors let other code test and damage shots, and Draw renders them in instanced
 * batches. Live shots fill indices 0 to gameObjectCount-1. LoadContent must run before set_obj,
 * because it creates the pool array.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using InstancePipeline;

namespace jalvaNex
{
	class ARENA_E1_SHOT02 : Shot_base_enemy
	{
		/// <summary>
		/// Cap on live shots: set_obj adds nothing once the count reaches 100, although the array
		/// holds MAX slots.
		/// </summary>
		public const int InitialGameObjectCount = 100;

		protected const int MAX = 110;

		EYE_STATE eye;
		Game this_game;
		jiki_shot_03_obj[] gameObjects;
		int gameObjectCount;
		int targetObjectCount = InitialGameObjectCount;

		Random rnd;

		Model mod;
		InstancedModel instancedModel;

		/// <summary>
		/// Per-instance shader data: 0 holds position and scale, 1 holds rotation axis and angle,
		/// and 2 holds a tint fixed at white. Each array grows to a model part's MaxInstances when
		/// that is larger than 50.
		/// </summary>
		Vector4[] instanceParam0 = new Vector4[50];
		Vector4[] instanceParam1 = new Vector4[50];
		Vector4[] instanceParam2 = new Vector4[50];

		ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

		/*EFFECT*/
		jiki_shot_01_effect_enemy effect;
		//LIMIT
		float limit_timer;

		//HOMING
		Vector3 target_pos = Vector3.Zero;

		/// <summary>
		/// The trail effect is added as a separate game component and is disposed together with
		/// this one.
		/// </summary>
		public ARENA_E1_SHOT02(Game game,
			   EYE_STATE E, All_effect AL, int Random_Seed)
			: base(game)
		{
			this_game = game;
			eye = E;
			all_e = AL;
			this.rnd = new Random(Random_Seed);

			effect = new jiki_shot_01_effect_enemy(game, E, AL, Random_Seed);
			game.Components.Add(effect);
			this.DrawOrder = 65;
		}

		protected override void Dispose(bool disposing)
		{
			effect.Dispose();
			base.Dispose(disposing);
		}

		protected override void LoadContent()
		{
			mod = this_game.Content.Load<Model>("MODEL/jiki/jiki_shot_03");

			instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/jiki_shot_03_in");
			instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

			InitializeGameObjects();
		}

		private void InitializeGameObjects()
		{
			gameObjects = new jiki_shot_03_obj[MAX];
			gameObjectCount = 0;
		}

		/// <summary>
		/// P is flattened onto Z=0 and R is packed into a Vector4 with W set to 0. OP.Y is random
		/// in [-7.5, 7.5), and the last argument is an integer in [-10, 9]. Each new shot gets 10
		/// HP and 10 damage, and takes the target ID and position that all_e.target reports at
		/// spawn.
		/// </summary>
		public void set_obj(Vector3 P, Vector3 R)
		{
			P.Z = 0;

			if (gameObjectCount < targetObjectCount)
			{
				Vector3 SC = new Vector3(0.0f, 0.7f, 0.0f);
				Vector4 MM = new Vector4(R.X, R.Y, R.Z, 0);
				Vector3 OP = new Vector3(0, 0, 0);
				OP.Y = (float)(rnd.NextDouble() - 0.5) * 15;

				if (gameObjectCount < targetObjectCount)
				{
					Vector4 COR = new Vector4(1.2f, 0.2f, 0.5f, 1f);
					COR.W = 1;
					gameObjects[gameObjectCount++].set_obj(P, 380, 3.2f, 0.0f, SC, MM, OP, COR, rnd.Next(-10, 10));
					gameObjects[gameObjectCount - 1].set_HP(10);
					gameObjects[gameObjectCount - 1].set_damage(10);
					gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(1.5f, 0.0f, 0, 50350.1f));

					int TAR = all_e.target.get_ID();
					gameObjects[gameObjectCount - 1].set_target(TAR, all_e.target.get_pos(TAR));
				}
			}
		}

		public void set_target_pos(Vector3 P)
		{
			target_pos = P;
		}

		/// <summary>
		/// A shot whose Update returns true stays live. While its action_timer is between 41 and
		/// 199 it turns toward the latest set_target_pos value with three homing steps of 0.8, and
		/// after tick 5 it drops a trail puff on every even tick. A false return removes the shot;
		/// below-zero HP or spent LifeTime also adds a burst and a sound.
		/// </summary>
		protected override void UpdateGameObjects(float dt)
		{
			int i = 0;
			while (i < gameObjectCount)
			{
				if (gameObjects[i].Update(2.5f, eye))
				{
					//HOMING
					if (gameObjects[i].action_timer > 40 && gameObjects[i].action_timer < 200)
					{
						gameObjects[i].set_target_pos(target_pos);
						for (int j = 0; j < 3; j++)
						{
							gameObjects[i].move_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].move_roll, gameObjects[i].target_pos, 0.8f);
						}
					}
					if (gameObjects[i].action_timer > 5 && gameObjects[i].action_timer % 2 == 0)
					{
						effect.set_obj(15, gameObjects[i].Position, 1.2f, 0.05f, new Vector4(1.4f, 0.3f, 0.8f, 1));
					}
						i++;
				}
				else
				{
					if (gameObjects[i].HP < 0 || gameObjects[i].LifeTime <= 0)
					{
						// Only an HP kill while limit_timer is non-negative drops an item and
						// scores 20.
						if (limit_timer >= 0f && gameObjects[i].HP < 0)
						{
							all_e.item.set_obj(gameObjects[i].Position, 8, gameObjects[i].color, 1.0f * gameObjects[i].Scale, 0.6f, 120);
							all_e.add_score(20);
						}
						set_bom(i,1);
						all_e.se.play_se_bom(3);
					}
					// i is not advanced, because void_obj puts the last live shot into slot i and
					// that shot still needs its update.
					void_obj(i);
				}
			}

			if (targetObjectCount < gameObjectCount)
			{
				gameObjectCount = targetObjectCount;
			}
		}

		/// <summary>
		/// With 5 live shots, removing index 1 swaps slots 1 and 4, and the count drops to 4, so
		/// live shots stay packed at the front.
		/// </summary>
		void void_obj(int i)
		{
			jiki_shot_03_obj temp = gameObjects[i];
			gameObjects[i] = gameObjects[--gameObjectCount];
			gameObjects[gameObjectCount] = temp;
		}

		/// <summary>
		/// HP -1 sends every live shot down the HP&lt;0 path whenever it is next removed.
		/// </summary>
		public void void_shot()
		{
			for (int i = 0; i < gameObjectCount; i++)
			{ gameObjects[i].HP = -1; }
		}

		public void set_limit_timer(float lt)
		{
			limit_timer = lt;
		}

		/// <summary>
		/// Type 1 is the kill burst: a flash plus four light streaks 90 degrees apart from a random
		/// start angle in [0,180). Each streak has speed (3.0 + [0,1.5)) × 1.2, so between 3.6 and
		/// 5.4. Any other type is a small flash at half alpha.
		/// </summary>
		private void set_bom(int i, int type)
		{
			if (type == 1)
			{
				Vector4 COL = gameObjects[i].color;
				COL.W = 1;
				all_e.bom_ef_2.set_obj_3(gameObjects[i].Position, 8, 1.1f, 3.0f, 1.8f, COL);
				float AMOUNT = 4;
				float ROT = (float)rnd.NextDouble() * 180;
				for (float j = 0; j < AMOUNT; j++)
				{
					float SP = (3.0f + (float)rnd.NextDouble() * 1.5f) * 1.2f;
					all_e.light_01.set_obj(gameObjects[i].Position, 15, new Vector3(0.0f, 0.35f, 0.0f), new Vector3(0.0f, 0.0f, 360 / AMOUNT * j + ROT), Vector3.Zero, SP, SP * -0.05f, COL);
				}
			}
			else
			{
				Vector4 COLO = gameObjects[i].color;
				COLO.W = 0.5f;

				all_e.bom_ef.set_obj(gameObjects[i].Position, 2, 0, COLO);
			}
		}

		/// <summary>
		/// A shot is hit when its squared XY distance from P is below get_hit_range() plus H.X
		/// squared. Each hit adds the shot's damage to the total. Unless H.W is 999, the shot also
		/// flashes and loses 100 HP. D is not read.
		/// </summary>
		public float hit_check_damage(Vector3 P, Vector4 H, float D)//引数はポジションと半径と差分
		{
			if (gameObjectCount == 0) { return 0; }
			float dam = 0;

			for (int i = 0; i < gameObjectCount; i++)
			{
				Vector3 SV = gameObjects[i].Position - P;
				Vector2 SS = new Vector2(SV.X, SV.Y);

				if (SS.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
				{
					if (H.W != 999)
					{
						set_bom(i,0);
						gameObjects[i].add_HP(-100);
					}
					dam += gameObjects[i].get_damage();
				}
			}

			if (targetObjectCount < gameObjectCount)
			{
				gameObjectCount = targetObjectCount;
			}

			if (dam > 0)
			{
				return dam;
			}
			return 0;
		}

		//ターゲット用
		public int get_max()
		{
			return gameObjectCount;
		}
		/// <summary>
		/// These accessors address shots by pool index, and swap-removal moves shots between slots,
		/// so an index holds only until the next update.
		/// </summary>
		public Vector3 get_pos(int i)
		{
			Vector3 get = Vector3.Zero;
			if (i <= gameObjectCount)
			{
				get = gameObjects[i].Position;
			}
			return get;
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
			return 0.0f;
		}
		public void set_damage(int i, float D)
		{
			if (i <= gameObjectCount)
			{
				gameObjects[i].add_HP(-D);
			}
		}
		//EndTarget

		public override void Draw(GameTime gameTime)
		{
			if (gameObjectCount < 1) { return; }
			DrawGameObjects();
		}

		private void DrawGameObjects()
		{
			DrawGameObjectsWithShaderInstancing(1.0f);
		}

		/// <summary>
		/// Shots are drawn in batches of at most MaxInstances: 130 shots with a limit of 50 draw as
		/// 50, 50 and 30.
		/// </summary>
		private void DrawGameObjectsWithShaderInstancing(float scl)
		{
			foreach (InstancedModelPart modelPart in instancedModel.ModelParts)
			{
				if (instanceParam0.Length < modelPart.MaxInstances)
				{
					instanceParam0 = new Vector4[modelPart.MaxInstances];
					instanceParam1 = new Vector4[modelPart.MaxInstances];
					instanceParam2 = new Vector4[modelPart.MaxInstances];
				}

				Effect effect = modelPart.Effect;

				modelPart.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

				int gameObjectIndex = 0;
				while (gameObjectIndex < gameObjectCount)
				{
					int batchSize = Math.Min(gameObjectCount - gameObjectIndex, modelPart.MaxInstances);

					for (int n = 0; n < batchSize; n++)
					{
						instanceParam0[n].X = gameObjects[gameObjectIndex].Position.X;
						instanceParam0[n].Y = gameObjects[gameObjectIndex].Position.Y;
						instanceParam0[n].Z = gameObjects[gameObjectIndex].Position.Z;
						instanceParam0[n].W = gameObjects[gameObjectIndex].Scale * scl;

						instanceParam1[n].X = gameObjects[gameObjectIndex].RotateAxis.X;
						instanceParam1[n].Y = gameObjects[gameObjectIndex].RotateAxis.Y;
						instanceParam1[n].Z = gameObjects[gameObjectIndex].RotateAxis.Z;
						instanceParam1[n].W = gameObjects[gameObjectIndex].Rotation;

						instanceParam2[n].X = 1;
						instanceParam2[n].Y = 1;
						instanceParam2[n].Z = 1;
						instanceParam2[n].W = 1;

						gameObjectIndex++;
					}

					effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
					effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
					effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
					effect.CommitChanges();

					modelPart.Draw(batchSize);
				}

				modelPart.End();
			}
		}

		/// <summary>
		/// Always returns 0; damage from these shots is computed by hit_check_damage.
		/// </summary>
		public virtual float hit_check(Vector3 P, Vector4 H)
		{
			return 0;
		}
	}
}
