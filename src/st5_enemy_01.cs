/*
 * Drives a pool of enemies that either run a timed dive-and-attack routine (scale below 5) or
 * drift slowly while firing bursts and a sweeping triple laser (scale 5 and above). The enemy pool
 * is filled through set_obj_TP or set_obj_TP_big, and each frame UpdateGameObjects picks
 * move_small or move_big by Scale and advances that object's action_timer-driven phases. Both
 * routines spawn bullets into three shot pools and a trail effect that this class creates,
 * registers as game components and disposes. The shot_motion value raised during attacks is shared
 * by hit_damage (damage scaling) and the instanced draw (part sizes), so changing its range
 * affects both.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace jalvaNex
{
	//須佐之男　その4　
	class st5_enemy_01 : CHARACTER_INC
	{
		const int MOD_MAX = 1;//モデル数

		//ショット
		st4_enemy_03_shot_01 shot01;
		st5_enemy_01_shot_02 shot02;
		st5_enemy_01_shot_03 shot03;

		//ショット軌跡
		st4_enemy_03_shot_01_ef ef;

		public st5_enemy_01(int id, Game game, EYE_STATE E, All_effect AL, int Random_Seed)
			: base(game, E, AL, MOD_MAX, Random_Seed)
		{
			ID = id;//0～29

			ID_count = 0;

			mod_name[0] = "MODEL/ENEMY/ST5/e01/enemy_01";

			//ショット
			shot01 = new st4_enemy_03_shot_01(game, E, AL, Random_Seed);//0:棘
			// Each pool is added to Components so the game updates and draws it on its own; this
			// class only calls set_obj on it.
			this_game.Components.Add(shot01);
			shot02 = new st5_enemy_01_shot_02(game, E, AL, Random_Seed);//1:弾
			this_game.Components.Add(shot02);
			shot03 = new st5_enemy_01_shot_03(game, E, AL, Random_Seed);//2:弾
			this_game.Components.Add(shot03);

			//ショット軌跡
			ef = new st4_enemy_03_shot_01_ef(game, E, AL, Random_Seed);
			this_game.Components.Add(ef);

			damage = 100;//ダメージ

			DrawOrder = 50;


			lost_range = 1.4f;//敵が消失する距離
		}


		/// <summary>
		/// The shot pools and trail were created here, so they are disposed here before the base
		/// cleanup runs.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			shot01.Dispose();
			shot02.Dispose();
			shot03.Dispose();
			ef.Dispose();
			base.Dispose(disposing);
		}



		/// <summary>
		/// Phases are consecutive action_timer windows: approach until 45, charge 45–70, aim
		/// 70–130, attack 130–250, then retreat. Each window uses strict comparisons, so a frame
		/// exactly on a boundary value runs none of them.
		/// </summary>
		protected void move_small(int i)
		{
			//実体
			gameObjects[i].color.X += 4.5f;
			float m = 45f;
			float m_tmp = 0;

			// The offset from move_target_pos shrinks by 12% at timer 0, easing linearly to 0% at
			// timer 45, so the enemy glides in and settles near the target.
			if (gameObjects[i].action_timer < m)
			{
				gameObjects[i].move_roll.Z = 180f;
				gameObjects[i].Position -= gameObjects[i].move_target_pos;
				gameObjects[i].Position *= 1f - 0.12f * ((m - gameObjects[i].action_timer) / m);
				gameObjects[i].Position += gameObjects[i].move_target_pos;
			}

			m_tmp = m;
			m += 25;
			//攻撃モーション　エネルギー溜め
			if (gameObjects[i].action_timer > m_tmp && gameObjects[i].action_timer < m)
			{
				// With the strict lower bound this fires at timers 50 and 60 only: two charge
				// bursts, blue in action_mode 0 and green otherwise.
				if (gameObjects[i].action_timer >= m_tmp && gameObjects[i].action_timer <= m_tmp + 15 && gameObjects[i].action_timer % 10 == 0)
				{
					Vector4 color = new Vector4(0f, 1f, 0.3f, 1f);
					if (gameObjects[i].action_mode == 0)
					{
						color = new Vector4(0f, 0.3f, 1f, 1f);
					}

					all_e.bom_ef_3.set_obj(gameObjects[i].Position, 30, 2.2f, 0.4f, color);
				}

				//攻撃モーション
				shot_motion_update(i, 1f);
			}


			m_tmp = m;
			m += 60;
			//攻撃モーション　高速移動開始
			if (gameObjects[i].action_timer > m_tmp && gameObjects[i].action_timer < m)
			{
				gameObjects[i].RotateAxis.Y *= 0.94f;
				gameObjects[i].RollV.Y = 0f;

				// The 0.025 forward step is rotated by move_roll.Z (degrees), so the enemy creeps
				// along its current heading while it turns.
				Vector3 velocity_tmp = new Vector3(0f, 0.025f, 0f);
				velocity_tmp = Vector3.Transform(velocity_tmp, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));
				gameObjects[i].Position += velocity_tmp;

				gameObjects[i].Velocity *= 0.995f;


				//追い詰めモード
				if (gameObjects[i].action_mode == 0)
				{
					// Homing is applied twice per frame, doubling the turn rate toward target_pos
					// in this mode.
					for (int ii = 0; ii < 2; ii++)
					{
						gameObjects[i].move_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].move_roll, target_pos, 1.5f);
					}

				}

				if (gameObjects[i].action_mode == 1)
				{
					// Eases move_roll.Z toward move_target_roll, closing 10% of the remaining
					// angle each frame.
					gameObjects[i].move_roll.Z -= gameObjects[i].move_target_roll;
					gameObjects[i].move_roll.Z *= 0.9f;
					gameObjects[i].move_roll.Z += gameObjects[i].move_target_roll;
				}

				//攻撃パターン
				gameObjects[i].shot_roll = gameObjects[i].move_roll;
			}


			m_tmp = m;
			m += 120;
			//攻撃モーション　攻撃開始
			if (gameObjects[i].action_timer > m_tmp && gameObjects[i].action_timer < m)
			{
				gameObjects[i].RotateAxis.Y *= 0.90f;
				Vector3 velocity_tmp = gameObjects[i].Velocity;
				velocity_tmp = Vector3.Transform(velocity_tmp, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));
				gameObjects[i].Position += velocity_tmp;

				int timer = 420;
				// Within the 120-frame attack window (offset 1–119) only offsets below 60 pass,
				// since the 420 period is never wrapped; during them Velocity.Y is halved each
				// frame to brake.
				if ((gameObjects[i].action_timer - m_tmp) % timer < 60)
				{
					gameObjects[i].Velocity.Y *= 0.5f;
					if ((gameObjects[i].action_timer - m_tmp) % timer > 10 && gameObjects[i].action_timer % 9 == 0)
					{
						for (float ii = -1; ii < 2; ii += 2)
						{
							Vector3 v = new Vector3(0f, 0f, 0f);
							// color.X grows by 4.5 per frame and serves as a phase:
							// sin(color.X)*70+70 sweeps the fan spread between 0 and 140 degrees,
							// mirrored by ii = -1 and +1.
							v.Z = (float)Math.Sin(MathHelper.ToRadians(gameObjects[i].color.X));
							v.Z = v.Z * 70f + 70f;
							v.Z *= ii;
							for (float jj = 0; jj < 2; jj++)
							{
								// Two shots per side, differing only in the fifth argument (0.4
								// and 0.2).
								shot02.set_obj(gameObjects[i].Position, gameObjects[i].move_roll + v, 180f, 0.5f, 0.4f - 0.2f * jj, new Vector4(0.7f, 1f, 0.05f, 1f));
							}
						}
					}
				}

				// Hard mode lengthens the shot03 burst window from 60 to 90 frames but slows its
				// cadence from every 7th to every 9th frame.
				int timer2 = 60;
				if (all_e.get_hard() == 1)
				{
					timer2 = 90;
				}


				if (gameObjects[i].action_timer > m_tmp && gameObjects[i].action_timer < m_tmp + timer2)
				{
					int timer3 = 7;
					if (all_e.get_hard() == 1)
					{
						timer3 = 9;
					}

					if (gameObjects[i].action_timer % timer3 == 0)
					{
						for (float ii = -1; ii < 1.5f; ii += 2)
						{
							// The spawn point lies 1 to 3 units behind along the heading
							// (rnd.Next(0, 11) gives 0–10, times 0.2), and the pair fires at ±90
							// degrees to it.
							Vector3 vPos = new Vector3(0f, -1f - rnd.Next(0, 11) * 0.2f, 0f);
							vPos = Vector3.Transform(vPos, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));
							shot03.set_obj(gameObjects[i].Position + vPos, gameObjects[i].move_roll + new Vector3(0f, 0f, 90f * ii));
						}
					}
				}


			}


			m_tmp = m;
			//攻撃モーション　終了
			if (gameObjects[i].action_timer > m_tmp)
			{
				gameObjects[i].RollV.X = MathHelper.ToRadians(2f);

				// Velocity.Y drops 0.01 per frame until it passes -1.2, so the enemy reverses and
				// backs away faster and faster.
				if (gameObjects[i].Velocity.Y > -1.2f)
				{
					gameObjects[i].Velocity.Y -= 0.010f;
				}
				Vector3 velocity_tmp = gameObjects[i].Velocity;
				velocity_tmp = Vector3.Transform(velocity_tmp, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));
				gameObjects[i].Position += velocity_tmp;
			}

		}


		/// <summary>
		/// Called only for Scale of 5 or more; a big object spawned with scl below 5 runs
		/// move_small instead. color.X starts at 90 here, so the first fan opens at the full 140
		/// degrees.
		/// </summary>
		protected void move_big(int i)
		{
			//実体
			gameObjects[i].color.X += 1f;

			//攻撃モーション
			shot_motion_update(i, 1f);



			gameObjects[i].RotateAxis.Y *= 0.94f;
			gameObjects[i].RollV.Y = 0f;

			Vector3 velocity_tmp = gameObjects[i].Velocity;
			velocity_tmp = Vector3.Transform(velocity_tmp, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));
			gameObjects[i].Position += velocity_tmp;

			//遅くなっていく
			if (gameObjects[i].action_timer < 600)
			{
				if (gameObjects[i].Velocity.Y > 0.06f)
				{
					gameObjects[i].Velocity.Y *= 0.98f;
				}
				else
				{
					gameObjects[i].Velocity.Y = 0.06f;
				}
			}
			else
			{
				gameObjects[i].Velocity.Y += 0.001f;
			}


			//攻撃
			if (gameObjects[i].action_timer % 60 < 30 && gameObjects[i].action_timer % 5 == 0)
			{
				for (float ii = -1; ii < 2; ii += 2)
				{
					Vector3 v = new Vector3(0,0,0);
					v.Z = (float)Math.Sin(MathHelper.ToRadians(gameObjects[i].color.X));
					v.Z = v.Z * 70f + 70f;
					v.Z *= ii;
					for (float jj = 0; jj < 2; jj ++)
					{
						shot02.set_obj(gameObjects[i].Position, gameObjects[i].move_roll + v, 180f, 1f, 1f - 0.2f * jj, new Vector4(0.4f, 1f, 0.02f, 1.5f));
					}
				}
			}


			// timer%120 values 95, 100, 105, 110 and 115 pass, giving five paired volleys per 120
			// frames.
			if (gameObjects[i].action_timer % 120 > 90 && gameObjects[i].action_timer % 5 == 0)
			{
				for (float ii = -1; ii < 1.5f; ii += 2)
				{
					Vector3 vPos = new Vector3(0f, -1f - rnd.Next(0, 11)*0.2f, 0f);
					vPos = Vector3.Transform(vPos, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));
					shot03.set_obj(gameObjects[i].Position + vPos, gameObjects[i].move_roll + new Vector3(0f, 0f, 90f * ii));
				}
			}




			//攻撃（レーザー）

			int timer = 180;
			// The laser cycle repeats every 300 frames; its active part covers cycle positions
			// 181–299.
			int timer2 = 300;

			// Muzzle point 1.5 units ahead along the heading, shared by glow, trail and laser.
			Vector3 vp = new Vector3(0, 1.5f, 0);
			vp = Vector3.Transform(vp, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));



			if (gameObjects[i].action_timer % timer2 > timer)
			{
				// On the first active frame shot_roll is snapped toward the target through
				// homing_EX with a zero final argument.
				if (gameObjects[i].action_timer % timer2 == timer + 1)
				{
					gameObjects[i].shot_roll = all_e.homing_EX(gameObjects[i].Position, gameObjects[i].shot_roll, target_pos, 0f);
				}



				//グロー
				if (gameObjects[i].action_timer % 2 == 0)
				{
					all_e.bom_ef_2.set_obj_2(gameObjects[i].Position + vp, 1, 30, new Vector2(1f, 1f), 0.07f, 0.05f, 2.0f + (float)rnd.NextDouble() * 1.5f, -0.02f, new Vector4(0.4f, 1.5f, 0.2f, 1f));
				}

				//軌跡
				if (gameObjects[i].action_timer % 3 == 0)
				{
					float mv_range = 0;

					ef.set_obj(gameObjects[i].Position + vp, 25, new Vector3(0f, 0.75f, 0f), new Vector3(0f, 0f, gameObjects[i].shot_roll.Z + mv_range), new Vector3(0f, 0f, 0f), 4f, 0.04f, new Vector4(0.4f, 1f, 0.2f, 1f));
				}


				//レーザー
				int timer3 = timer + 45;
				if (gameObjects[i].action_timer % timer2 > timer3)
				{
					// tim counts from 1 after cycle position 225; chg = tim/20 grows the beams and
					// saturates at 2 when tim reaches 40.
					float tim = gameObjects[i].action_timer % timer2 - timer3;

					float chg = tim / 20f;
					if (chg > 2f)
					{
						chg = 2f;
					}

					// Three beams at ii = -0.1, 0 and 0.1; their offset ii*tim widens over time,
					// e.g. -4, 0, +4 at tim 40.
					for (float ii = -0.10f; ii < 0.15f; ii += 0.1f)
					{
						shot01.set_obj(gameObjects[i].Position + vp, new Vector3(0f, 0f, gameObjects[i].shot_roll.Z + ii * tim), 0.2f * chg, chg);
					}
				}



				//動き
				for (int ii = 0; ii < 1; ii++)
				{
					// A weak 0.2 homing step each active frame lets the laser trail the target
					// slowly.
					gameObjects[i].shot_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].shot_roll, target_pos, 0.2f);

				}



			}

		}






		//オブジェクトの更新
		override protected void UpdateGameObjects()
		{
			// The player position is passed to shot03 before any object fires this frame.
			shot03.set_target_pos(all_e.get_jiki_pos());

			for (int i = 0; i < gameObjectCount; )
			{
				// The small and large bodies use different ranges in Update (1.1 versus 2.5).
				float range = 2.5f;
				if (gameObjects[i].Scale < 5)
				{
					range = 1.1f;
				}



				//位置をー更新して生存していたら
				if (gameObjects[i].Update(range, eye))
				{

					if (gameObjects[i].Scale < 5)
					{
						move_small(i);
					}
					else
					{
						move_big(i);
					}


					// X and Y spin integrate RollV, while Z is rebuilt from move_roll.Z each frame
					// so the model faces its heading.
					gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
					gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
					gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(MathHelper.ToRadians(gameObjects[i].move_roll.Z));

					// i advances only for surviving objects; after void_obj the same slot is
					// examined again.
					i++;
				}
				else//倒したよ
				{
					//体力が０以下（倒した）ときに
					if (gameObjects[i].HP < 0)
					{
						set_bom(i);
						all_e.item.set_obj(gameObjects[i].Position, 30 + (int)(4 * gameObjects[i].Scale), new Vector4(0.3f, 6f, 0.5f, 1f), 1.5f + gameObjects[i].Scale * 0.2f, 1f, 180);
						all_e.add_score(1000);

						//爆発音
						all_e.se.play_se_bom(1);
					}

					void_obj(i);
				}
			}


			//打ち消し
			if (targetObjectCount < gameObjectCount)
			{
				// Lowering targetObjectCount drops the objects beyond it at once.
				gameObjectCount = targetObjectCount;
			}
		}


		//攻撃モーション
		private void shot_motion_update(int i, float stm)
		{
			// Positive stm raises shot_motion by 5 per call, capped at 100 (20 calls from 0);
			// otherwise it falls by 5 toward 0. This file passes only 1f.
			if (stm > 0)
			{
				if (gameObjects[i].shot_motion < 100)
				{
					gameObjects[i].shot_motion += 5;
				}
				else
				{
					gameObjects[i].shot_motion = 100;
				}

				return;
			}



			if (gameObjects[i].shot_motion > 0)
			{
				gameObjects[i].shot_motion -= 5;
			}
			else
			{
				gameObjects[i].shot_motion = 0;
			}
		}



		public override void set_bom(int i)
		{
			base.set_bom(i);
			
			// Adds an orange burst on top of the base explosion.
			all_e.bom_ef_3.set_obj(gameObjects[i].Position, 25, 4f, 0.6f, new Vector4(1f, 0.4f, 0f, 1f));
		}

		//オブジェクトの追加
		public void set_obj_TP(Vector3 P, Vector3 TP, int act, float tr)
		{
			// Spawning does nothing when the pool is already at targetObjectCount.
			if (gameObjectCount < targetObjectCount)
			{
				Vector3 scl = new Vector3(0f, 0.1f, 0f);//大きさ
				Vector4 angle = new Vector4(0f, 0f, 180f, 0f);//角度
				// rnd.Next(0, 2) yields 0 or 1, so the Y spin is randomly +7 or -7.
				Vector3 Roll = new Vector3(0f, 7f * (1f - rnd.Next(0, 2) * 2f), 0f);

				// Scale 3 keeps these objects below 5, so they always run move_small.
				gameObjects[gameObjectCount++].set_obj(P, TP, 3f, scl, angle, Roll, new Vector4(1f, 1f, 1f, 1f), ID_count);
				ID_count++;
				// ID_count cycles through 0–29 across spawns.
				if (ID_count >= 30) { ID_count = 0; }

				gameObjects[gameObjectCount - 1].action_mode = act;//行動タイプ

				float hp_tmp = 20000;
				if (all_e.get_hard() == 1)
				{
					hp_tmp = 24000;
				}
				gameObjects[gameObjectCount - 1].set_HP(hp_tmp);//HPを加算
				gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(5f, 0f, 0f, 10550.5f));//当たり判定

				gameObjects[gameObjectCount - 1].move_target_roll = tr;//追い詰めモードの際の角度差
			}
		}


		//オブジェクトの追加（大）
		public void set_obj_TP_big(Vector3 P, Vector3 R, int act, float tr, float scl)
		{
			if (gameObjectCount < targetObjectCount)
			{
				Vector3 v = new Vector3(0f, 0.4f, 0f);//大きさ
				Vector4 angle = new Vector4(R, 0f);//角度
				Vector3 Roll = new Vector3(0f, 7f * (1f - rnd.Next(0, 2) * 2f), 0f);

				gameObjects[gameObjectCount++].set_obj(P, Vector3.Zero, scl, v, angle, Roll, new Vector4(90f, 1f, 1f, 1f), ID_count);
				ID_count++;
				if (ID_count >= 30) { ID_count = 0; }

				gameObjects[gameObjectCount - 1].action_mode = act;//行動タイプ

				// HP scales with size, e.g. scl 8 gives 56000, or 70000 on hard.
				float hp_tmp = 7000 * scl;
				if (all_e.get_hard() == 1)
				{
					hp_tmp *= 1.25f;
				}
				gameObjects[gameObjectCount - 1].set_HP(hp_tmp);//HPを加算
				gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(scl * 1.25f, 0f, 0f, 10550.5f));//当たり判定

				gameObjects[gameObjectCount - 1].move_target_roll = tr;//追い詰めモードの際の角度差

			}
		}




		//**************************************************
		//当り判定    威力を返す
		public override float hit_check(Vector3 P, Vector4 H, float D)
		{
			// Sums damage from all three pools; the laser pool uses its own sword-style check.
			float damage_tmp = 0;

			//ショットの当り判定
			damage_tmp += shot01.hit_check_damage_sord(P, H, D);
			damage_tmp += shot02.hit_check_damage(P, H, D);
			damage_tmp += shot03.hit_check_damage(P, H, D);


			return damage_tmp;
		}



		//敵の耐性
		public override Vector4 get_resist(int i)
		{
			return new Vector4(1, 1.10f, 1, 1f);
		}



		//ショットのタイプを返す
		public override int get_shot_type()
		{
			return 2;
		}

		//ショットの個数を返す
		public override int get_shot_max(int sn)
		{
			// Only shot02 (index 0) and shot03 (index 1) are exposed through these accessors;
			// other indices give zero values.
			if (sn == 0)
			{
				return shot02.get_max();
			}
			else if (sn == 1)
			{
				return shot03.get_max();
			}
			return 0;
		}

		//ショットの位置を返す
		public override Vector3 get_shot_pos(int sn, int i)
		{
			if (sn == 0)
			{
				return shot02.get_pos(i);
			}
			else if (sn == 1)
			{
				return shot03.get_pos(i);
			}

			return Vector3.Zero;
		}

		//ショットの当たり判定を返す
		public override Vector4 get_shot_hit_size(int sn, int i)
		{
			if (sn == 0)
			{
				return shot02.get_hit_size(i);
			}
			else if (sn == 1)
			{
				return shot03.get_hit_size(i);
			}

			return Vector4.Zero;
		}

		//ショットのダメージを返す
		public override float get_shot_damage(int sn, int i)
		{
			if (sn == 0)
			{
				return shot02.get_damage(i);
			}
			else if (sn == 1)
			{
				return shot03.get_damage(i);
			}

			return 0f;
		}




		//ショットにダメージ
		public override void hit_shot_damage(int sn, int i, float D)
		{
			if (sn == 0)
			{
				shot02.set_damage(i, D);
			}
			else if (sn == 1)
			{
				shot03.set_damage(i, D);
			}
		}


		//オブジェクトにダメージ
		public override void hit_damage(int i, float d)
		{
			// Until shot_motion reaches 80 the object takes only a quarter of the damage.
			if (gameObjects[i].shot_motion < 80)
			{
				gameObjects[i].add_HP(-d * 0.25f);
			}
			else
			{
				gameObjects[i].add_HP(-d);
			}
		}


		//オブジェクトの判定を取る
		public override Vector4 get_hit_size(int i)
		{
			if (i <= gameObjectCount)
			{
				return gameObjects[i].get_hit_size();
			}

			return Vector4.Zero;
		}



		//まとめて描画
		protected override void DrawGameObjectsWithShaderInstancing()
		{
			//モデル数
			for (int mn = 0; mn < M_MAX; mn++)
			{

				//アニメーション数
				int amn = 0;

				//モデル毎の繰り返し
				foreach (InstancePipeline.InstancedModelPart part in this.instancedModel[mn].ModelParts)
				{
					// Parameter buffers grow to the largest MaxInstances seen and are reused
					// afterwards.
					if (instanceParam0.Length < part.MaxInstances)
					{
						instanceParam0 = new Vector4[part.MaxInstances];
						instanceParam1 = new Vector4[part.MaxInstances];
						instanceParam2 = new Vector4[part.MaxInstances];
					}


					Effect effect2 = part.Effect;
					Vector3 t = effect2.Parameters["EmissiveColor"].GetValueVector3();

					int Mat_num = 0;
					// Parts with emissive colour brighter than length 1 are drawn with material 1.
					if (t.Length() > 1f)
					{
						//光っているなら
						Mat_num = 1;
					}

					part.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), Mat_num);



					int lp = 1;

					//通常移動
					if (amn == 3 || amn == 4)
					{
						// Parts 3 and 4 are drawn three times to form a layered trail.
						lp = 3;
					}


					for (int l = 0; l < lp; l++)
					{

						// Objects are sent in batches no larger than part.MaxInstances; i advances
						// inside the inner loop.
						for (int i = 0; i < this.gameObjectCount; )
						{

							//一度に描画出来る個数
							int instanceCount = Math.Min(this.gameObjectCount - i, part.MaxInstances);
							for (int j = 0; j < instanceCount; j++)
							{
								this.instanceParam0[j].X = this.gameObjects[i].Position.X;
								this.instanceParam0[j].Y = this.gameObjects[i].Position.Y;
								this.instanceParam0[j].Z = this.gameObjects[i].Position.Z;
								if (amn == 0)
								{
									// Part 0 grows from 60% to full scale and the other parts from
									// zero to full as shot_motion goes from 0 to 100.
									this.instanceParam0[j].W = this.gameObjects[i].Scale * (1f - 0.4f * ((100 - gameObjects[i].shot_motion) / 100));
								}
								if (amn > 0)
								{
									this.instanceParam0[j].W = this.gameObjects[i].Scale * ((gameObjects[i].shot_motion) / 100);
								}

								this.instanceParam1[j].X = this.gameObjects[i].RotateAxis.X;
								this.instanceParam1[j].Y = this.gameObjects[i].RotateAxis.Y;
								this.instanceParam1[j].Z = this.gameObjects[i].RotateAxis.Z;
								this.instanceParam1[j].W = 0;

								//水平移動
								if (amn == 3 || amn == 4)
								{
									// Each extra pass lags the sweep phase by 25 degrees and steps
									// 0.1 back in Z; part 4 mirrors part 3, matching the shot fan
									// formula.
									float ang = (float)Math.Sin(MathHelper.ToRadians(this.gameObjects[i].color.X + l * 25f));
									ang = ang * 70f + 70f;

									if (amn == 4)
									{
										ang *= -1;
									}

									instanceParam1[j].W = MathHelper.ToRadians(ang);
									instanceParam0[j].Z -= l * 0.1f;
								}


								// Small objects draw untinted; big ones get a dimmer green-leaning
								// tint.
								if (this.gameObjects[i].Scale < 5)
								{
									this.instanceParam2[j].X = 1f;
									this.instanceParam2[j].Y = 1f;
									this.instanceParam2[j].Z = 1f;
									this.instanceParam2[j].W = 1f;
								}
								else
								{
									this.instanceParam2[j].X = 0.5f;
									this.instanceParam2[j].Y = 0.6f;
									this.instanceParam2[j].Z = 0.5f;
									this.instanceParam2[j].W = 1f;
								}


								i++;
							}

							effect2.Parameters["ShaderInstanceParams0"].SetValue(this.instanceParam0);
							effect2.Parameters["ShaderInstanceParams1"].SetValue(this.instanceParam1);
							effect2.Parameters["ShaderInstanceParams2"].SetValue(this.instanceParam2);
							effect2.CommitChanges();
							part.Draw(instanceCount);
						}
					}

					part.End_tec(Mat_num);
					amn++;
				}			
			}
		}
		



	}
}
