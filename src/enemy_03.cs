/*
 * Runs one enemy type that follows a timed script and fires fans of projectiles through an
 * enemy_03_shot_01 component, which it creates, registers with the game and disposes along with
 * itself. set_obj spawns an enemy and links it to the shot component under a recycled ID.
 * UpdateGameObjects advances each enemy's shot_timer through firing, homing and slowing phases,
 * moves the enemy, and pushes its position to the shot component under that ID. When an enemy's
 * Update reports it gone, it may explode and award score, and its shots are released by ID before
 * it is removed. Collision queries go to the shot component, and drawing batches the models with
 * shader instancing, adding a glow pass for emissive parts.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using InstancePipeline;

namespace jalvaNex
{
	class enemy_03 : CHARACTER_INC
	{
		const int   MOD_MAX = 1;

		enemy_03_shot_01   shot01;

		public enemy_03(int id ,Game game, EYE_STATE E, All_effect AL, int Random_Seed)
			: base(game, E, AL, MOD_MAX, Random_Seed)
		{
			ID = id;

			ID_count = 0;

			mod_name[0] = "MODEL/ENEMY/ST1/enemy_03";

			shot01 = new enemy_03_shot_01(game, E, AL, Random_Seed);
			this_game.Components.Add(shot01);

			damage = 100.0f;

			lost_range = 1.3f;

			DrawOrder = 50;
		}

		protected override void Dispose(bool disposing)
		{
			shot01.Dispose();

			base.Dispose(disposing);
		}

		protected override void UpdateGameObjects()
		{
			for (int i = 0; i < gameObjectCount; ++i)
			{
				if (gameObjects[i].Update(lost_range, eye) == true)
				{

					// The muzzle sits 3.5 units along local Y, turned by the firing angle in
					// degrees; at 180 degrees it lands at (0,-3.5,0) from the body.
					Vector3 BODY_POS = new Vector3(0.00f, 3.50f, 0.00f);
					BODY_POS = Vector3.Transform(BODY_POS, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].shot_roll.Z)));

					//制御
					gameObjects[i].shot_timer++;

					//少し減速
					if ((gameObjects[i].shot_timer > 80.0f) && (gameObjects[i].shot_timer < 90.0f))
					{
						gameObjects[i].Velocity = gameObjects[i].Velocity * 0.99f;
					}

					// Phases are tested in order and only the first match runs, so the next range
					// effectively starts at 40 because 31 to 39 land here. Each firing frame sends
					// three shots at the firing angle plus -80, 0 and +80 degrees (j = 0, 1, 2).
					if ((gameObjects[i].shot_timer > 0.0f) && (gameObjects[i].shot_timer < 40.0f))
					{
						if (gameObjects[i].shot_timer%2 == 0)
						{
							for (float j=0.0f; j<3.0f; j++)
							{
								Vector3 addroll = new Vector3(0.0f ,0.0f ,80.0f * (j-1.0f));

								shot01.set_obj(
									gameObjects[i].ID,
									gameObjects[i].Position + BODY_POS,
									gameObjects[i].shot_roll + addroll,1.00f);
							}
						}
					}
					else if ((gameObjects[i].shot_timer > 30.0f) && (gameObjects[i].shot_timer < 120.0f))
					{
						shot_motion_update(i , 1);

						// Only when get_hard() returns exactly 1 does this phase also fire, every
						// fourth frame; otherwise it only builds up shot_motion for the glow.
						if (all_e.get_hard() == 1.00f)
						{
							shot01.sort_one(gameObjects[i].ID);
							if (gameObjects[i].shot_timer%4 == 0)
							{
								for (float j=0.0f; j<3.0f; j++)
								{
									Vector3 addroll = new Vector3(0.0f ,0.0f ,80.0f * (j-1.0f));

									shot01.set_obj(
										gameObjects[i].ID,
										gameObjects[i].Position + BODY_POS,
										gameObjects[i].shot_roll + addroll,1.00f);
								}
							}
						}
					}
					else if ((gameObjects[i].shot_timer > 180.0f) && (gameObjects[i].shot_timer < 240.0f))
					{
						for (int j=0 ; j<5 ; j++)
						{
							// Five homing steps per frame turn the firing angle toward target_pos
							// faster than the single step used later; the heading follows, and
							// speed drops to 80% each frame, about a tenth after ten frames.
							gameObjects[i].shot_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].shot_roll, target_pos, 1.0f);
						}
						gameObjects[i].move_roll = gameObjects[i].shot_roll;

						//減速
						gameObjects[i].Velocity = gameObjects[i].Velocity * 0.80f;
					}
					else if ((gameObjects[i].shot_timer > 240.0f) && (gameObjects[i].shot_timer < 270.0f))
					{
						// Timer values 120 to 180, 240, 270 to 300 and from 360 up match no phase
						// and only move the enemy.
						shot01.sort_one(gameObjects[i].ID);
						//分配
						if (gameObjects[i].shot_timer%2 == 0)
						{
							for (float j=0.0f; j<3.0f; j++)
							{
								Vector3 addroll = new Vector3(0.0f ,0.0f ,80.0f * (j-1.0f));

								shot01.set_obj(
									gameObjects[i].ID,
									gameObjects[i].Position + BODY_POS,
									gameObjects[i].shot_roll + addroll,1.00f);
							}
						}
					}
					else if ((gameObjects[i].shot_timer > 300.0f) && (gameObjects[i].shot_timer < 360.0f))
					{
						for (int j=0 ; j<1 ; j++)
						{
							gameObjects[i].shot_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].shot_roll, target_pos, 1.0f);
						}
						gameObjects[i].move_roll = gameObjects[i].shot_roll;

						// Speed is not damped in this phase; local Y speed gains 0.01 per frame,
						// so the enemy speeds up along the homed heading.
						gameObjects[i].Velocity.Y = gameObjects[i].Velocity.Y + 0.01f;
					}

					Vector3 v = gameObjects[i].Velocity;
					// Movement turns by move_roll in degrees, so homing changes the path only
					// where move_roll is copied from shot_roll.
					v = Vector3.Transform(v, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));
					gameObjects[i].Position = gameObjects[i].Position + v;

					{
						gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
						gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
						// The Z angle is replaced by the firing angle in radians so the model
						// faces where it shoots, while X and Y keep spinning.
						gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(MathHelper.ToRadians(gameObjects[i].shot_roll.Z));
					}

					shot01.set_pos_ID(gameObjects[i].ID, gameObjects[i].Position, gameObjects[i].RotateAxis);
				}
				else
				{
					// Negative HP means the enemy was destroyed rather than having left the area,
					// so only then are the explosion, item drop, 1000 points and sound produced.
					if (gameObjects[i].HP < 0.00f)
					{
						set_bom(i);

						all_e.item.set_obj(gameObjects[i].Position, 12, new Vector4(1.00f,0.00f,1.00f,1.00f), 2.0f, 0.7f, 180.0f);
						all_e.add_score(1000.00f);
						all_e.se.play_se_bom(1);
					}

					// Shots are released by ID before the slot is freed, and i is stepped back so
					// slot i is processed again.
					shot01.void_ID(gameObjects[i].ID);

					void_obj(i);
					i--;
				}
			}

			// Keeps the live count within targetObjectCount if the target was lowered.
			if (targetObjectCount < gameObjectCount)
			{
				gameObjectCount = targetObjectCount;
			}
		}

		private void shot_motion_update(int i , float stm)
		{
			// With stm equal to 1, shot_motion climbs by 4 per call and settles at 100 after 25
			// calls from 0; any other stm makes it fall by 2 per call down to 0. The glow pass
			// maps it to a scale factor from 0.5 up to 1.3.
			if(stm == 1.00f)
			{
				if(gameObjects[i].shot_motion < 100.00f)
				{
					gameObjects[i].shot_motion = gameObjects[i].shot_motion + 4.00f;
				}
				else
				{
					gameObjects[i].shot_motion = 100.00f;
				}
			}
			else
			{
				if(gameObjects[i].shot_motion > 0.00f)
				{
					gameObjects[i].shot_motion = gameObjects[i].shot_motion - 2.00f;
				}
				else
				{
					gameObjects[i].shot_motion = 0.00f;
				}
			}
		}
		
		public override void set_bom(int i)
		{
			base.set_bom(i);

			all_e.bom_ef_3.set_obj(gameObjects[i].Position, 25f, 4f, 0.6f,    new  Vector4(1.00f,0.40f,0.00f,1.00f));
		}

		public override void set_obj(Vector3 P ,int act)
		{
			if (gameObjectCount < targetObjectCount)
			{
				Vector3   V = new Vector3(0.00f, 0.23f, 0.00f);
				Vector4   R = new Vector4(0.00f, 0.00f, 180.0f, 0.00f);
				// S.Y is random in [-10, 10).
				Vector3   S = new Vector3(0.00f, ((float)rnd.NextDouble()-0.5f)*20.0f , 0.00f);

				gameObjects[gameObjectCount++].set_obj(P, Vector3.Zero , 4.00f, V, R, S, new Vector4(1.00f,1.00f,1.00f,1.00f) , ID_count);

				// The shot component is told about this ID before the enemy's first update.
				shot01.set_ID_timer(ID_count , 0.0f);

				shot01.void_shot_ID_count(ID_count);
				shot01.set_pos_ID(ID_count, gameObjects[gameObjectCount-1].Position, gameObjects[gameObjectCount-1].RotateAxis);

				ID_count++;
				// IDs cycle through 0 to 29, so the 31st spawn reuses the first spawn's ID.
				if (ID_count >= 30)
				{
					ID_count = 0;
				}

				gameObjects[gameObjectCount-1].action_mode = act;

				// HP grows with get_dif(): a value of 2 gives 300 + 200 = 500.
				float HP = 300f + all_e.get_dif()*100.0f;
				gameObjects[gameObjectCount-1].set_HP(HP);
				gameObjects[gameObjectCount-1].set_hit_size(new Vector4(1.5f, 0.00f, 0.00f, 10550.50f));
			}
		}

		public override float hit_check(Vector3 P, Vector4 H, float D)
		{
			float DAMAGE = 0.00f;

			// Only the shots are tested against the given point; the enemy body adds nothing to
			// the returned damage.
			DAMAGE = DAMAGE + shot01.hit_check_damage(P, H, D);

			return DAMAGE;
		}

		public override void hit_bom_damage(int i , float d)
		{
			// Bomb damage is cut to a quarter, so d = 40 lowers HP by 10.
			gameObjects[i].add_HP(-d*0.25f);
		}

		public override int get_shot_type()
		{
			return 1;
		}
		/// <summary>
		/// The sn index is ignored because this enemy has a single shot type.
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

		protected override void DrawGameObjectsWithShaderInstancing()
		{
			for (int m=0 ; m<M_MAX ; m++)
			{
				int       p = 0;
				foreach (InstancedModelPart part in instancedModel[m].ModelParts)
				{
					// The parameter arrays grow to the part's batch limit and are shared by all
					// models and parts.
					if (instanceParam0.Length < part.MaxInstances)
					{
						instanceParam0 = new Vector4[part.MaxInstances];
						instanceParam1 = new Vector4[part.MaxInstances];
						instanceParam2 = new Vector4[part.MaxInstances];
					}

					Effect effect = part.Effect;

					bool emis_flg = false;

					Vector3   EMIS = effect.Parameters["EmissiveColor"].GetValueVector3();
					int       tec_num = 0;
					float     sc = 1.0f;
					// Parts with a non-zero emissive colour use technique 1 and draw at half scale
					// first, then get an additive glow pass below.
					if(EMIS.Length() != 0)
					{
						emis_flg = true;
						tec_num = 1;
						sc = 0.5f;
					}

					part.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos() , tec_num);

					for (int i = 0; i < gameObjectCount; )
					{
						// Objects go out in batches of at most MaxInstances: 70 enemies with a
						// limit of 50 draw as 50, then 20.
						int instancesToDraw = Math.Min(gameObjectCount - i, part.MaxInstances);

						for (int j = 0; j < instancesToDraw; j++)
						{
							instanceParam0[j].X = gameObjects[i].Position.X;
							instanceParam0[j].Y = gameObjects[i].Position.Y;
							instanceParam0[j].Z = gameObjects[i].Position.Z;
							instanceParam0[j].W = gameObjects[i].Scale*sc;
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

					if(emis_flg == true)
					{
						// Destination blend One adds the glow onto what is already drawn; only W
						// is rewritten in this pass, scaled by shot_motion from 0.5 to 1.3 times
						// the base.
						GraphicsDevice.RenderState.DestinationBlend = Blend.One;
						for (int i = 0; i < gameObjectCount; )
						{
							int instancesToDraw = Math.Min(gameObjectCount - i, part.MaxInstances);

							for (int j = 0; j < instancesToDraw; j++)
							{
								instanceParam0[j].W = gameObjects[i].Scale* (gameObjects[i].shot_motion/100.0f*0.8f+0.5f) ;
								++i;
							}
							effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
							effect.CommitChanges();
							part.Draw(instancesToDraw);
						}
						// Restores the usual alpha blend for later drawing.
						GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
					}
					part.End_tec(tec_num);

					p++;
				}
			}
		}
	};
}
