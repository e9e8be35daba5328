/*
 * Runs one enemy type that moves along its velocity turned 180 degrees while swaying sideways, and
 * fires three-way spreads through its own shot pool. UpdateGameObjects moves, aims and fires each
 * live enemy, and rewards kills when removing those whose Update returns false. The action_mode
 * given at spawn selects the sway and the firing pattern. Collision and targeting questions about
 * its bullets are passed straight to shot01. Drawing uses shader instancing, adding a pulsing
 * additive pass on emissive model parts.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using InstancePipeline;

namespace jalvaNex
{
	class enemy_01 : CHARACTER_INC
	{
		const int MOD_MAX = 1;

		//Shot
		enemy_01_shot_01 shot01;

		public enemy_01(int id,
			   Game game,
			   EYE_STATE E, All_effect AL, int Random_Seed)
			: base(game, E, AL, MOD_MAX, Random_Seed)
		{
			// ID_count cycles from 0 to 29 across spawns and is handed to each new enemy.
			ID = id;
			ID_count = 0;

			mod_name[0] = "MODEL/ENEMY/ST1/enemy_01";

			shot01 = new enemy_01_shot_01(game, E, AL, Random_Seed);
			this_game.Components.Add(shot01);

			damage = 100;

			this.DrawOrder = 50;
		}

		protected override void Dispose(bool disposing)
		{
			shot01.Dispose();
			base.Dispose(disposing);
		}

		protected override void UpdateGameObjects()
		{
			int i = 0;
			while (i < gameObjectCount)
			{
				if (gameObjects[i].Update(lost_range, eye))
				{
					//横移動
					if (gameObjects[i].action_mode % 10 == 0)
					{
						// The units digit of action_mode picks the sway: 0 here, 1 in the mirrored
						// block below. The velocity is turned 180 degrees about Z before use, so
						// (0, 0.1, 0) becomes about (0, -0.1, 0).
						gameObjects[i].move_roll.Z = 180;
						Vector3 OP = new Vector3(0.18f, 0.0f, 0.0f);
						// Turning (0.18,0,0) by action_timer degrees and dropping Y leaves
						// 0.18·cos(timer): 0.18 at 0, 0 at 90 and -0.18 at 180.
						OP = Vector3.Transform(OP, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].action_timer % 360)));
						OP.Y = 0.0f;
						Vector3 VEL = gameObjects[i].Velocity;
						VEL = Vector3.Transform(VEL, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));
						gameObjects[i].Position += VEL + OP;
					}
					if (gameObjects[i].action_mode % 10 == 1)
					{
						gameObjects[i].move_roll.Z = 180;
						Vector3 OP = new Vector3(-0.18f, 0.0f, 0.0f);
						OP = Vector3.Transform(OP, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].action_timer % 360)));
						OP.Y = 0.0f;
						Vector3 VEL = gameObjects[i].Velocity;
						VEL = Vector3.Transform(VEL, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));
						gameObjects[i].Position += VEL + OP;
					}

					// Muzzle offset: two units along the aim, found by turning (0,2,0) by
					// shot_roll.Z degrees.
					Vector3 SM = new Vector3(0.0f, 2.0f, 0.0f);
					SM = Vector3.Transform(SM, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].shot_roll.Z)));
					gameObjects[i].shot_timer++;

					// In pattern 0, aim homes ten steps per frame only outside the firing window,
					// so it stays frozen during a burst. On shot_timer 33, 36, ..., 48, six
					// volleys of three shots go out at -30, 0 and +30 degrees.
					if (gameObjects[i].action_mode / 10 == 0)
					{
						shot_motion_update(i, 50);
						if (gameObjects[i].shot_timer > 30 && gameObjects[i].shot_timer < 50)
						{
							if (gameObjects[i].shot_timer % 3 == 0)
							{
								for (float j = 0; j < 3; j++)
								{
									Vector3 OP = new Vector3(0.0f, 0.0f, 30.0f * (j - 1));
									shot01.set_obj(gameObjects[i].Position + SM, gameObjects[i].shot_roll + OP, 1);
								}
							}
						}
						else
						{
							for (int j = 0; j < 10; j++)
							{
								gameObjects[i].shot_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].shot_roll, target_pos, 1.0f);
							}
						}
						// shot_timer wraps to 0 once it passes 120, which restarts the cycle.
						if (gameObjects[i].shot_timer > 120)
						{
							gameObjects[i].shot_timer = 0;
						}
					}
					// Pattern 1 keeps homing while firing, so the spread tracks the target, and it
					// passes 2 instead of 1 as the shot argument.
					if (gameObjects[i].action_mode / 10 == 1)
					{
						shot_motion_update(i, 50);
						for (int j = 0; j < 10; j++)
						{
							gameObjects[i].shot_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].shot_roll, target_pos, 1.0f);
						}
						if (gameObjects[i].shot_timer > 30 && gameObjects[i].shot_timer < 50)
						{
							if (gameObjects[i].shot_timer % 3 == 0)
							{
								for (float j = 0; j < 3; j++)
								{
									Vector3 OP = new Vector3(0.0f, 0.0f, 30.0f * (j - 1));
									shot01.set_obj(gameObjects[i].Position + SM, gameObjects[i].shot_roll + OP, 2);
								}
							}
						}
						if (gameObjects[i].shot_timer > 120)
						{
							gameObjects[i].shot_timer = 0;
						}
					}
					if (gameObjects[i].action_mode / 10 == 2)
					{
						shot_motion_update(i, 80);
						for (int j = 0; j < 10; j++)
						{
							gameObjects[i].shot_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].shot_roll, target_pos, 1.0f);
						}
						// Pattern 2 fires 11 volleys, on timers 33 to 63. When get_hard() returns
						// exactly 1, the window reaches 87 for 19 volleys and the shot argument
						// becomes 1.5.
						float sht_end = 65;
						float shot_bot = 1.0f;
						if (all_e.get_hard() == 1f)
						{
							shot_bot = 1.5f;
							sht_end = 90;
						}
						if (gameObjects[i].shot_timer > 30 && gameObjects[i].shot_timer < sht_end)
						{
							if (gameObjects[i].shot_timer % 3 == 0)
							{
								for (float j = 0; j < 3; j++)
								{
									Vector3 OP = new Vector3(0.0f, 0.0f, 30.0f * (j - 1));
									shot01.set_obj(gameObjects[i].Position + SM, gameObjects[i].shot_roll + OP, shot_bot);
								}
							}
						}
						if (gameObjects[i].shot_timer > 120)
						{
							gameObjects[i].shot_timer = 0;
						}
					}

					// X and Y accumulate the spin RollV, while Z is replaced by the aim angle in
					// radians, so the model turns with its aim.
					gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
					gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
					gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(MathHelper.ToRadians(gameObjects[i].shot_roll.Z));
					i++;
				}
				else
				{
					// Only an HP kill produces the burst, item, 1000 points and sound; any other
					// removal happens without them.
					if (gameObjects[i].HP < 0)
					{
						set_bom(i);
						all_e.item.set_obj(gameObjects[i].Position, 12, new Vector4(1.0f, 0.5f, 0.1f, 1.0f), 1.5f, 0.7f, 180);
						all_e.add_score(1000);
						all_e.se.play_se_bom(1);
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
		/// While shot_timer is below stm, shot_motion climbs 4 per frame up to 100, taking 25
		/// frames from 0. Afterwards it falls 2 per frame down to 0. The glow pass in drawing reads
		/// it.
		/// </summary>
		void shot_motion_update(int i, float stm)
		{
			if (gameObjects[i].shot_timer < stm)
			{
				if (gameObjects[i].shot_motion < 100)
				{ gameObjects[i].shot_motion += 4; }
				else
				{ gameObjects[i].shot_motion = 100; }
			}
			else
			{
				if (gameObjects[i].shot_motion > 0)
				{ gameObjects[i].shot_motion -= 2; }
				else
				{ gameObjects[i].shot_motion = 0; }
			}
		}

		public override void set_bom(int i)
		{
			base.set_bom(i);
			all_e.bom_ef_3.set_obj(gameObjects[i].Position, 25, 4.0f, 0.6f, new Vector4(1.0f, 0.4f, 0.0f, 1.0f));
		}

		/// <summary>
		/// Nothing spawns once targetObjectCount enemies are live. HP is 200 plus 50 per get_dif()
		/// level, so level 2 gives 300.
		/// </summary>
		public override void set_obj(Vector3 P, int act)
		{
			if (gameObjectCount < targetObjectCount)
			{
				Vector3 VEL = new Vector3(0.0f, 0.1f, 0.0f);
				Vector4 ROT = new Vector4(0.0f, 0.0f, 180.0f, 0);
				Vector3 SPIN = new Vector3(0.0f, (float)(rnd.NextDouble() - 0.5) * 20, 0.0f);

				gameObjects[gameObjectCount++].set_obj(P, Vector3.Zero, 3.0f, VEL, ROT, SPIN, new Vector4(1.0f, 1.0f, 1.0f, 1.0f), ID_count);
				ID_count++;
				if (ID_count >= 30) { ID_count = 0; }
				gameObjects[gameObjectCount - 1].action_mode = act;

				float hp_point = 200 + all_e.get_dif() * 50;
				gameObjects[gameObjectCount - 1].set_HP(hp_point);
				gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(2.0f, 0, 0, 10550.5f));
			}
		}

		/// <summary>
		/// Only this enemy's bullets are tested; the result is their summed damage against the
		/// circle at P.
		/// </summary>
		public override float hit_check(Vector3 P, Vector4 H, float D)//引数はポジションと当たり判定量とダメージ
		{
			float dam = 0;
			dam += shot01.hit_check_damage(P, H, D);

			return dam;
		}

		public override Vector4 get_resist(int i)
		{
			return new Vector4(1.25f, 0.5f, 1.0f, 1.0f);
		}

		public override int get_shot_type()
		{
			return 1;
		}

		/// <summary>
		/// sn is ignored by these five accessors; every query goes to shot01.
		/// </summary>
		public override int get_shot_max(int sn)
		{
			return shot01.get_max();
		}
		public override Vector3 get_shot_pos(int sn, int i)
		{
			return shot01.get_pos(i);
		}
		public override Vector4 get_shot_hit_size(int sn, int i)
		{
			return shot01.get_hit_size(i);
		}
		public override float get_shot_damage(int sn, int i)
		{
			return shot01.get_damage(i);
		}
		public override void hit_shot_damage(int sn, int i, float D)
		{
			shot01.set_damage(i, D);
		}

		/// <summary>
		/// Each model part is drawn with per-instance position, scale, rotation and color. Parts
		/// with a nonzero EmissiveColor use technique variant 1 at half scale, then get a second
		/// glow pass.
		/// </summary>
		protected override void DrawGameObjectsWithShaderInstancing()
		{
			for (int i = 0; i < M_MAX; i++)
			{
				int modelPartCount = 0;

				foreach (InstancedModelPart modelPart in instancedModel[i].ModelParts)
				{
					if (instanceParam0.Length < modelPart.MaxInstances)
					{
						instanceParam0 = new Vector4[modelPart.MaxInstances];
						instanceParam1 = new Vector4[modelPart.MaxInstances];
						instanceParam2 = new Vector4[modelPart.MaxInstances];
					}

					Effect effect = modelPart.Effect;
					bool Bloom = false;

					Vector3 emiColor = effect.Parameters["EmissiveColor"].GetValueVector3();
					int matDefinePart = 0;
					float scl = 1;
					if (emiColor.Length() != 0)
					{
						Bloom = true;
						matDefinePart = 1;
						scl = 0.5f;
					}

					modelPart.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), matDefinePart);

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

							instanceParam2[n].X = gameObjects[gameObjectIndex].color.X;
							instanceParam2[n].Y = gameObjects[gameObjectIndex].color.Y;
							instanceParam2[n].Z = gameObjects[gameObjectIndex].color.Z;
							instanceParam2[n].W = gameObjects[gameObjectIndex].color.W;

							gameObjectIndex++;
						}

						effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
						effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
						effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
						effect.CommitChanges();

						modelPart.Draw(batchSize);
					}

					// The glow pass switches to additive blending and rewrites only each
					// instance's W as Scale × (0.5 + 0.5·shot_motion/100), giving half size at 0
					// and full size at 100. It then redraws and restores InverseSourceAlpha.
					if (Bloom)
					{
						GraphicsDevice.RenderState.DestinationBlend = Blend.One;
						int gameObjectIndex1 = 0;
						while (gameObjectIndex1 < gameObjectCount)
						{
							int batchSize = Math.Min(gameObjectCount - gameObjectIndex1, modelPart.MaxInstances);
							for (int n1 = 0; n1 < batchSize; n1++)
							{
								instanceParam0[n1].W = gameObjects[gameObjectIndex1].Scale * (gameObjects[gameObjectIndex1].shot_motion / 100 * 0.5f + 0.5f);
								gameObjectIndex1++;
							}
							effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
							effect.CommitChanges();
							modelPart.Draw(batchSize);
						}
						GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
					}
					modelPart.End_tec(matDefinePart);
					modelPartCount++;
				}
			}
		}
	}
}
