/*
 * Runs a boss enemy whose behaviour is a per-object state machine. The constructor creates four
 * shot pools and four attached part components and registers them with the game. Each frame
 * UpdateGameObjects reads action_timer into act and calls the action_N method that matches
 * action_mode. When an action clears action_flg it picks the next mode from the current dead_flg
 * phase, and it changes phase when HP crosses a threshold. It then sends the body's position and
 * rotation to the parts. Every action reads RotateAxis as degrees through roll_convert_deg, edits
 * that copy and writes it back once at the end, so an early return would lose the frame's
 * rotation. Fields such as act_10_shot_timer, act5_roll_mode and add_eye_point persist across
 * frames and across actions.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using InstancePipeline;

namespace jalvaNex
{
	class boss_04 : BOSS_01_INC
	{
		/// <summary>
		/// Passed to the base constructor as the model count; DrawGameObjectsWithShaderInstancing
		/// loops over M_MAX models and mod_name has a single entry.
		/// </summary>
		const int MOD_MAX = 1;
		const int s1_max = 2;
		/// <summary>
		/// Sets the length of the four shot_04_* arrays below.
		/// </summary>
		const int s4_max = 10;

		boss_04_shot_01 shot01;
		boss_04_shot_02 shot02;
		boss_04_shot_03 shot03;
		boss_04_shot_04 shot04;
		/// <summary>
		/// Holds the last random destination index chosen in action_1, so the next pick can be
		/// bumped away from a repeat.
		/// </summary>
		int move_target_id = 0;
		boss_04_arm arm;
		boss_04_sub_arm sub_arm;
		boss_04_box box;
		boss_04_sub sub;

		/// <summary>
		/// Base glow colour for most explosion, debris and item effects in this class. Its
		/// components above 1 give an over-bright orange.
		/// </summary>
		Vector4 def_color = new Vector4(2.0f, 0.4f, 0.1f, 1.0f);
		/// <summary>
		/// Per-frame rotation increment in degrees. Only action_2 adds it to R; the other actions
		/// reset it to zero when they finish.
		/// </summary>
		Vector3 move_act_roll = new Vector3(0, 0, 0);
		/// <summary>
		/// Full HP. It is also the reference for the half-HP phase switch and the value written
		/// back when the hard-mode final phase starts.
		/// </summary>
		float HP_def = 50000;
		/// <summary>
		/// Side selector shared by several actions: 1 or -1 picks a side target at ±25 or ±40 on X,
		/// and 0 means centred.
		/// </summary>
		float act5_roll_mode = 0;
		/// <summary>
		/// Streak counter for choosing between modes 10 and 11. It goes positive for runs of mode
		/// 10 picks and negative for runs of mode 11 picks.
		/// </summary>
		float act5_old = 0;
		Vector3[] arm_shot_pos = new Vector3[2];
		Vector3[] shol_d_pos = new Vector3[2];
		/// <summary>
		/// Phase in degrees of the sine wave that sets the pulse strength of the rotating shot
		/// rings. action_10 and action_11 reset it, while action_3, action_4 and action_20 continue
		/// from the phase they find.
		/// </summary>
		float act_10_shot_timer = 0;
		float act_9_shot_timer = 0;
		float act1_timer = 0;
		/// <summary>
		/// Camera offset returned by get_add_eye_point. Actions set it when they start and restore
		/// it when they end.
		/// </summary>
		Vector3 add_eye_point = new Vector3(0, 0, 0);

		/// <summary>
		/// Frame counter that wraps within 0..360. The draw code passes it to the shader "timer"
		/// parameter after converting degrees to radians.
		/// </summary>
		float wave_timer = 0;
		/// <summary>
		/// Next mode in the final-phase cycle. It is set to 22 when that phase starts and is
		/// stepped down as 21, 20, then back to 22.
		/// </summary>
		int parge_act = 0;
		float[] shot_04_roll = new float[s4_max];
		float[] shot_04_roll_lim = new float[s4_max];
		float[] shot_04_shot_timer = new float[s4_max];
		Vector3[] shot_04_shot_pos = new Vector3[s4_max];
		/// <summary>
		/// Current tint sent to the shader. Each frame it eases toward target_add_color.
		/// </summary>
		Vector4 add_color = new Vector4(0, 0, 0, 0);
		Vector4 target_add_color = new Vector4(0, 0, 0, 0);
		/// <summary>
		/// Accumulated dash velocity for action_21, in the body's local frame. It is rotated by the
		/// body angle before being added to Position.
		/// </summary>
		Vector3 boost_vector = new Vector3(0, 0, 0);
		/// <summary>
		/// Extra tilt in degrees driven by how the body moves across its own axes. It is clamped to
		/// ±45 and decays each frame, and it is applied only to model parts with index 2 and up.
		/// </summary>
		Vector3 slide_roll = new Vector3(0, 0, 0);
		Vector3 slide_vect = new Vector3(0, 0, 0);
		/// <summary>
		/// Position from the previous frame. The slide tilt uses it to find this frame's
		/// displacement.
		/// </summary>
		Vector3 old_pos = new Vector3(0, 0, 0);

		public boss_04(int id, Game game, EYE_STATE E, All_effect AL, int Random_Seed) : base(game, E, AL, MOD_MAX, Random_Seed)
		{
			// The four attached parts get fixed IDs 100, 200, 300 and 400 so their objects can be
			// told apart from the body's ID.
			ID = id;
			ID_count = 0;

			mod_name[0] = "MODEL/ENEMY/ST4/BOSS/boss_04_body";

			shot01 = new boss_04_shot_01(game, E, AL, Random_Seed);
			// Adding each sub-object to Components lets XNA update and draw it on its own, so this
			// class only sends it commands and state.
			this_game.Components.Add(shot01);
			shot02 = new boss_04_shot_02(game, E, AL, Random_Seed);
			this_game.Components.Add(shot02);
			shot03 = new boss_04_shot_03(game, E, AL, Random_Seed);
			this_game.Components.Add(shot03);
			shot04 = new boss_04_shot_04(game, E, AL, Random_Seed);
			this_game.Components.Add(shot04);

			arm = new boss_04_arm(100, game, E, AL, Random_Seed);
			this_game.Components.Add(arm);
			sub = new boss_04_sub(200, game, E, AL, Random_Seed);
			this_game.Components.Add(sub);
			box = new boss_04_box(300, game, E, AL, Random_Seed);
			this_game.Components.Add(box);
			sub_arm = new boss_04_sub_arm(400, game, E, AL, Random_Seed);
			this_game.Components.Add(sub_arm);

			damage = 100.0f;
			atk_damage = 50.0f;
			DrawOrder = 21;
			limit_timer = 15000;
		}

		#region xna

		/// <summary>
		/// Disposes the child shots and parts before calling the base. They were created here and
		/// are owned by this boss.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			shot01.Dispose();
			shot02.Dispose();
			shot03.Dispose();
			shot04.Dispose();
			arm.Dispose();
			box.Dispose();
			sub.Dispose();
			sub_arm.Dispose();

			base.Dispose(disposing);
		}

		#endregion

		/// <summary>
		/// Converts a rotation in degrees to the radians stored in RotateAxis. Every action ends
		/// with this call so that its edits in degrees take effect.
		/// </summary>
		private void roll_convert_set(int i, Vector3 R)
		{
			gameObjects[i].RotateAxis.X = MathHelper.ToRadians(R.X);
			gameObjects[i].RotateAxis.Y = MathHelper.ToRadians(R.Y);
			gameObjects[i].RotateAxis.Z = MathHelper.ToRadians(R.Z);
		}
		/// <summary>
		/// Reads RotateAxis back in degrees. All the easing constants in the actions, such as 180
		/// and the ±30 offsets, are in degrees.
		/// </summary>
		private Vector3 roll_convert_deg(int i)
		{
			Vector3 R = new Vector3(0, 0, 0);

			R.X = MathHelper.ToDegrees(gameObjects[i].RotateAxis.X);
			R.Y = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Y);
			R.Z = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Z);

			return R;
		}

		/// <summary>
		/// Spawns a small glow at P only on even act values, which halves the effect rate. The
		/// index i is not read.
		/// </summary>
		private void light(int i, float act, Vector3 P)
		{
			if (act % 2 == 0)
			{
				all_e.bom_ef_2_enemy.set_obj_4(P, 1, 12, 5, -0.2f, new Vector3(0, 0, 0), def_color);
			}
		}

		/// <summary>
		/// Returns the camera offset that the active action last set.
		/// </summary>
		public override Vector3 get_add_eye_point()
		{
			return add_eye_point;
		}

		/// <summary>
		/// Entry motion. Y eases toward -5 for 210 frames while the body turns toward Z = 180
		/// degrees. Y then eases toward +5 for 120 frames. At act 330 a burst plays and Z depth is
		/// zeroed. The action ends after act 390.
		/// </summary>
		private void action_0(int i, float act)
		{
			// Shrinks the depth offset by 1.5% each frame, so the body slides toward the Z = 0
			// plane before that plane is forced at act 330.
			gameObjects[i].Position.Z *= 0.985f;
			Vector3 R = roll_convert_deg(i);

			// dead_timer stays non-zero through the entry, because set_obj starts it at 1. Damage
			// and limit_timer are skipped until this action sets it to 0.
			gameObjects[i].dead_timer++;

			float act_time = 210;

			if (act < act_time)
			{
				// The subtract, scale, add pattern eases toward a target. The offset from
				// (0,0,180) shrinks by 5% each frame. For example, Z = 200 becomes 180 + 20*0.95 =
				// 199 on the next frame.
				R -= new Vector3(0, 0, 180);
				R *= 0.95f;
				R += new Vector3(0, 0, 180);
				shot_motion_update(i, 1);
				gameObjects[i].eye_roll += 10;

				// Subtracting -5 and adding -5 back makes Y ease toward -5. Each frame keeps 98%
				// of the gap.
				gameObjects[i].Position.Y -= -5;
				gameObjects[i].Position.Y *= 0.98f;
				gameObjects[i].Position.Y += -5;
			}
			else if (act < act_time+120)
			{
				gameObjects[i].Position.Y -= 5;
				gameObjects[i].Position.Y *= 0.95f;
				gameObjects[i].Position.Y += 5;
			}

			// This test is true on exactly one frame, so the arrival burst fires once.
			if (act == act_time+120)
			{
				gameObjects[i].Position.Z = 0;

				for (int o=1;o<3;o++)
				{
					all_e.bom_ef_2_enemy.set_obj_4(gameObjects[i].Position, 1, 30*o, 7*o, 0.2f*o, new Vector3(0, 0, 0), def_color);
				}
				all_e.bom_ef_3_enemy.set_obj(gameObjects[i].Position, 90.0f, 10, 0.5f, def_color);
			}

			roll_convert_set(i, R);


			// Clearing action_flg and dead_timer hands control back to the selector in
			// UpdateGameObjects and makes the body damageable.
			if (act > act_time + 120 + 60)
			{
				gameObjects[i].action_flg = false;
				gameObjects[i].dead_timer = 0;
			}
		}

		/// <summary>
		/// Arm-cannon attack. At act 5 it picks a destination and opens both arms. The body drifts
		/// and homes, toggling between a centre point and a side point. From act 90 to 439 each arm
		/// tip fires a volley every 90 frames. At act 441 the arms close, and the action ends after
		/// act 540.
		/// </summary>
		private void action_1(int i, float act)
		{
			Vector3 R = roll_convert_deg(i);

			if (act == 5)
			{
				// rnd.Next(0, 3) gives 0 to 2. If it matches the last pick it is bumped by one, so
				// id can reach 3 and land in the default case.
				int id = rnd.Next(0, 3);
				if (move_target_id != id)
				{
					move_target_id = id;
				}
				else
				{
					id += 1;
					move_target_id = id;
				}

				switch (id)
				{
					case 0:
						gameObjects[i].target_pos = new Vector3(0, 55, 0);
						move_act_roll = new Vector3(0, 0, 0);
						add_eye_point = new Vector3(0, 0, 65);
						break;
					case 1:
						gameObjects[i].target_pos = new Vector3(0, 55, 0);
						move_act_roll = new Vector3(0, 0, 0);
						add_eye_point = new Vector3(0, 0, 65);
						break;
					default:
						gameObjects[i].target_pos = new Vector3(0, 55, 0);
						move_act_roll = new Vector3(0, 0, 0);
						add_eye_point = new Vector3(0, 0, 65);
						break;
				}

				arm.set_open_flg(0, true);
				arm.set_open_flg(1, true);

				// Starting act1_timer at 60 means the first toggle check (act1_timer > 120)
				// happens about 61 frames later instead of 121.
				act1_timer = 60;
			}

			act1_timer++;

			for (int o = 0; o < 2; o++)
			{
				// Homing calls are repeated in loops of 2 to 5 passes, which multiplies the
				// per-frame turn step given as the last argument.
				R = all_e.homing(gameObjects[i].Position, R, target_pos, 0.4f);
			}

			if (act < 50)
			{
				// Exponential approach to target_pos. At 0.975 an offset of 40 becomes 39, and
				// after about 90 frames roughly 10% of it is left.
				gameObjects[i].Position -= gameObjects[i].target_pos;
				gameObjects[i].Position *= 0.975f;
				gameObjects[i].Position += gameObjects[i].target_pos;

				for (int o = 0; o < 2; o++)
				{
					R = all_e.homing(gameObjects[i].Position, R, target_pos, 0.1f);
				}
			}

			if ((act > 60) && (act < 360))
			{
				gameObjects[i].Position -= gameObjects[i].target_pos;
				gameObjects[i].Position *= 0.985f;
				gameObjects[i].Position += gameObjects[i].target_pos;

				if (act1_timer > 120)
				{
					act1_timer = 0;

					Vector3 D = gameObjects[i].Position - target_pos;

					// The destination flips only when the body is within 28 units of it. From
					// centre (Y 55) it moves to a side point. From a side point it returns to
					// centre.
					if (D.Length() < 28)
					{
						if (gameObjects[i].target_pos.Y != 55)
						{
							gameObjects[i].target_pos = new Vector3(0, 55, 0);
						}
						else
						{
							// rnd.Next(-1, 1) returns -1 or 0, and 0 is turned into 1, so the side
							// is ±1 and the point is (±55, 10, 0).
							float r = rnd.Next(-1, 1);
							if (r == 0)
							{
								r = 1;
							}

							gameObjects[i].target_pos = new Vector3(r * 55, 10, 0);
						}
					}
				}
				else
				{
					for (int o = 0; o < 2; o++)
					{
						R = all_e.homing(gameObjects[i].Position, R, target_pos, 0.4f);
					}
				}
			}


			if ((act >= 60) && (act < 440))
			{
				float r = 12;
				for (int o = 0; o < 2; o++)
				{
					// Arm tip offsets come from the arm component and are added to the body
					// position.
					Vector3 P = arm.get_arm_top_pos(o);
					if (act % 2 == 0)
					{
						all_e.bom_ef_2_enemy.set_obj_4(gameObjects[i].Position + P, 1, 4, 6, -0.1f, new Vector3(0, 0, 0), new Vector4(1.2f, 0.25f, 0.05f, 1.0f));
						all_e.bom_ef_2_enemy.set_obj_4(gameObjects[i].Position + P, 1, 4, 4, -0.1f, new Vector3(0, 0, 0), new Vector4(1.0f, 0.4f, 0.15f, 1.0f));
					}

					if (act >= 90)
					{
						// With act >= 90 and act % 90 == 0, volleys fire at 90, 180, 270 and 360
						// for each arm.
						if (act % 90 == 0)
						{
							Vector3 n = new Vector3(0, 1, 0);
							// The fan direction is the body's Z angle plus 180 degrees, applied to
							// the up vector.
							n = Vector3.Transform(n, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z + 180)));

							for (float l = 0; l < 5; l++)
							{
								all_e.bom_ef_2_enemy.set_obj_4(gameObjects[i].Position + P, 1, 30, 12, -0.15f, n * (0.5f + l * 0.1f), new Vector4(1.2f, 0.25f, 0.05f, 1.0f));
							}


							shot01.set_obj_2(gameObjects[i].Position + P, R, 3, 0.6f);

							// l runs from -6 to 5, which is 12 steps. Each ring shot is offset 4
							// units at l*30 degrees, forming a full circle around the tip.
							for (float l = -r * 0.5f; l < r * 0.5f; l++)
							{
								Vector3 a = new Vector3(0, 4, 0);
								a = Vector3.Transform(a, Matrix.CreateRotationZ(MathHelper.ToRadians(l * 360 / r)));

								shot01.set_obj(gameObjects[i].Position + P + a, R, 2, 0.6f);
							}
							// Twelve extra shots with random heading jitter of ±60 degrees and
							// randomised speed and size factors.
							for (float l = -r * 0.5f; l < r * 0.5f; l++)
							{
								shot01.set_obj_3(gameObjects[i].Position + P, R + new Vector3(0, 0, rnd.Next(-60, 61)), 1.0f + rnd.Next(0, 10) * 0.1f, 0.3f + rnd.Next(-5, 6) * 0.1f);
							}
						}
					}
				}
			}


			roll_convert_set(i, R);

			// From act 441 the arms close and the body heads to (0,5,0). Once act passes 540 the
			// action ends and the camera offset is cleared.
			if (act > 380+60)
			{
				arm.set_open_flg(0, false);
				arm.set_open_flg(1, false);
				gameObjects[i].target_pos = new Vector3(0, 5, 0);
			}
			if (act > 380 + 160)
			{
				arm.set_open_flg(0, false);
				arm.set_open_flg(1, false);
				gameObjects[i].action_flg = false;
				add_eye_point = new Vector3(0, 0, 0);
			}
		}

		/// <summary>
		/// Spin attack with timer 110. It settles down and then to the origin while Z turns to 180.
		/// From 110 to 220 it moves up to Y 35 and rolls on X by 3.5 degrees per frame while firing
		/// fans. From 220 to 490 the roll decays and paired side shots fire. After 550 it returns
		/// to the origin, and it ends after 640.
		/// </summary>
		private void action_2(int i, float act)
		{
			Vector3 R = roll_convert_deg(i);

			// The act 10 step sets the roll rate used in the 110 to 220 window. The act 5 step
			// stores a random 1 to 3 in act5_roll_mode.
			if (act == 10)
			{
				move_act_roll = new Vector3(3.5f, 0, 0);
			}

			if (act == 5)
			{
				act5_roll_mode = rnd.Next(1, 4);
			}

			float timer = 110;
			if (act < timer*0.5f)
			{
				gameObjects[i].target_pos = new Vector3(0, -10, 0);

				gameObjects[i].Position -= gameObjects[i].target_pos;
				gameObjects[i].Position *= 0.975f;
				gameObjects[i].Position += gameObjects[i].target_pos;

				R.Z -= 180;
				R.Z *= 0.98f;
				R.Z += 180;
			}
			else if (act < timer)
			{
				gameObjects[i].target_pos = new Vector3(0, 0, 0);

				gameObjects[i].Position -= gameObjects[i].target_pos;
				gameObjects[i].Position *= 0.99f;
				gameObjects[i].Position += gameObjects[i].target_pos;

				R.Z -= 180;
				R.Z *= 0.98f;
				R.Z += 180;
			}

			if ((act > timer) && (act < timer*2))
			{
				add_eye_point = new Vector3(0, 0, 30);
				gameObjects[i].target_pos = new Vector3(0, 35, 0);

				gameObjects[i].Position -= gameObjects[i].target_pos;
				gameObjects[i].Position *= 0.98f;
				gameObjects[i].Position += gameObjects[i].target_pos;

				// From act 141, every 18 frames 11 shots spread at o*30 degrees, covering -150 to
				// +150 with ±10 jitter. Each starts up to 4 units from the body in a random
				// direction.
				if ((act > timer+30) && ((act % 18) == 0))
				{
					for (int o=-5;o<6;o++)
					{
						Vector3 S = new Vector3(0, rnd.Next(1, 5), 0);
						S = Vector3.Transform(S, Matrix.CreateRotationZ(MathHelper.ToRadians(rnd.Next(-180, 180))));

						shot03.set_obj(gameObjects[i].Position + S, new Vector3(0, 0, R.Z + o * 30 + rnd.Next(-10, 11)), 0.4f * (rnd.Next(0, 11)));
					}
				}
				// X roll advances 3.5 degrees per frame and is pulled back by 360 once it passes
				// 360, keeping it inside one turn.
				R += move_act_roll;
				if (R.X > 360)
				{
					R.X -= 360;
				}

				R.Z -= 180;
				R.Z *= 0.98f;
				R.Z += 180;
			}

			if ((act > timer*2) && (act < timer*5-60))
			{
				// Multiplying by 0.9 each frame unwinds the X roll toward 0 after the spin window.
				R.X *= 0.9f;

				// From act 251, every 19 frames one shot leaves from each side at ±12.5 units,
				// aimed 40 degrees outward with ±20 jitter and speed 1 to 6.
				if ((act > timer * 2 + 30) && ((act % 19) == 0))
				{
					for (int o = -1; o < 2; o += 2)
					{
						Vector3 S = new Vector3(o*12.5f, rnd.Next(-5, 11), 0);

						shot03.set_obj(gameObjects[i].Position + S, new Vector3(0, 0, R.Z + o *40 + rnd.Next(-20, 21)), 1 + 1.0f*(rnd.Next(0, 6)));
					}
				}
			}

			if (act > timer * 5)
			{
				gameObjects[i].target_pos = new Vector3(0, 0, 0);


				gameObjects[i].Position -= gameObjects[i].target_pos;
				gameObjects[i].Position *= 0.975f;
				gameObjects[i].Position += gameObjects[i].target_pos;

				R.X *= 0.9f;

				R.Z -= 180;
				R.Z *= 0.98f;
				R.Z += 180;
			}

			if (act > timer * 5+90)
			{
				add_eye_point = new Vector3(0, 0, 0);
				move_act_roll = new Vector3(0, 0, 0);
				gameObjects[i].action_flg = false;
			}

			roll_convert_set(i, R);
		}

		/// <summary>
		/// Shot-wall plus rotating flame ring with timer 60. The target is (0,25) with eye offset
		/// 40. Sideways pairs fire from 60 to 300. Denser mixed pairs fire from 300 to 510. A
		/// pulsing twin ring fires from 180 to 600. The body returns from 600, and the action ends
		/// after 780.
		/// </summary>
		private void action_3(int i, float act)
		{
			Vector3 R = roll_convert_deg(i);

			if (act == 5)
			{
				add_eye_point = new Vector3(0, 0, 40);
				gameObjects[i].target_pos = new Vector3(0, 25, 0);
			}

			float timer = 60;

			if (act < timer * 5)
			{
				R.Z -= 180;
				R.Z *= 0.97f;
				R.Z += 180;

				gameObjects[i].Position -= gameObjects[i].target_pos;
				gameObjects[i].Position *= 0.985f;
				gameObjects[i].Position += gameObjects[i].target_pos;
			}


			if ((act > timer * 0.5f) && (act < timer * 5))
			{
				if ((act > timer) && ((act % 15) == 0))
				{
					for (int o = -1; o < 2; o += 2)
					{
						Vector3 S = new Vector3(o * 12.5f, rnd.Next(-5, 11), 0);
						// Each side shot points 90 degrees from the body angle, to the left for o
						// = -1 and to the right for o = 1, at speed 0.25 times a random 2 to 10.
						shot03.set_obj(gameObjects[i].Position + S, new Vector3(0, 0, R.Z + 90 * o), 0.25f * rnd.Next(2, 11));
					}
				}
			}

			if ((act > timer * 5) && (act < timer * 9-30))
			{
				if ((act > timer) && ((act % 22) == 0))
				{
					for (int o = -1; o < 2; o += 2)
					{
						Vector3 S = new Vector3(o * 12.5f, rnd.Next(-5, 11), 0);
						shot03.set_obj(gameObjects[i].Position + S, new Vector3(0, 0, R.Z + 90 * o), 0.25f * rnd.Next(2, 11));
					}
				}


				if ((act % 20) == 0)
				{
					for (int o = -1; o < 2; o += 2)
					{
						Vector3 S = new Vector3(o * 12.5f, rnd.Next(-5, 11), 0);
						// A second stream every 20 frames aims roughly backward, between 120 and
						// 150 degrees off the body angle on each side, at speed 2.5, 5 or 7.5.
						shot03.set_obj(gameObjects[i].Position + S, new Vector3(0, 0, R.Z + 180 - rnd.Next(30, 61) * o), 2.5f * rnd.Next(1, 4));
					}
				}
			}

			if ((act > timer * 3) && (act < timer*10))
			{
				if (act > timer)
				{
					// Advances the ring pulse phase by 9.11 degrees per frame. The phase is not
					// reset here.
					act_10_shot_timer += 9.11f;
				}

				// t follows 2*sin(phase). While it is negative the phase gets an extra 7.5
				// degrees, plus 7.2 when all_e.get_hard() is 1, so the quiet half of the wave
				// passes faster. t is then floored at 0.5.
				float t = (float)(Math.Sin(MathHelper.ToRadians(act_10_shot_timer)) * 2);
				if (t > 2.5f)
				{
					t = 2.5f;
				}
				if (t < 0)
				{
					if (act >= timer)
					{
						act_10_shot_timer += 7.5f;
						if (all_e.get_hard() == 1)
						{
							act_10_shot_timer += 7.2f;
						}
					}
				}

				if (t < 0.5f)
				{
					t = 0.5f;
				}

				float speed = 0.87f;
				float c = 3;

				// o = -1 and 1 give two rings of radius 5 and 15 that turn in opposite directions
				// at 0.87 degrees per act. For c = 3, n takes -1.5, -0.5, 0.5, 1.5 and 2.5, so the
				// base angles are n*120.
				for (float o = -1; o < 2; o += 2)
				{
					for (float n = -c * 0.5f; n < c; n++)
					{
						// From act 241, every third frame while t > 0.6, each spoke fires three
						// shots. Their positions are jittered by up to ±5 degrees times s, and
						// their speed scales with t squared.
						if ((act > timer * 3 + 60) && (act % 3 == 0) && (t > 0.6f))
						{
							for (float s=-1;s<2;s++)
							{
								Vector3 S = new Vector3(0, 10 + 5 * o, 0);
								S = Vector3.Transform(S, Matrix.CreateRotationZ(MathHelper.ToRadians(n * 360 / c + act * speed * o + rnd.Next(-5, 6) * s)));
								shot02.set_obj(1, gameObjects[i].Position + S, R + new Vector3(0, 0, n * 360 / c + 180 + act * speed * o), 0.8f * t*t, 0.8f);

							}
						}
						// The glow trail is drawn every even frame from act 181, whether or not
						// the spoke fires. Its size grows with t squared.
						if ((act > timer * 3))
						{
							if (act % 2 == 0)
							{
								Vector3 S = new Vector3(0, 10 + 5 * o, 0);
								S = Vector3.Transform(S, Matrix.CreateRotationZ(MathHelper.ToRadians(n * 360 / c + act*speed*o)));
								all_e.bom_ef_2_enemy.set_obj_4(gameObjects[i].Position + S, 1, 20, 1.5f + t*t*0.5f, -0.01f, S*0.02f, new Vector4(2.0f, 0.1f, 0.2f, 1.0f));
							}
						}
					}
				}

			}


			if (act > timer * 10)
			{
				gameObjects[i].target_pos = new Vector3(0, 0, 0);

				gameObjects[i].Position -= gameObjects[i].target_pos;
				gameObjects[i].Position *= 0.975f;
				gameObjects[i].Position += gameObjects[i].target_pos;

				R.X *= 0.9f;

				R.Z -= 180;
				R.Z *= 0.98f;
				R.Z += 180;
			}


			// 5 + 5 + 3 gives 13 timer units, so the action ends after act 780.
			if (act > timer * (5 + 5 + 3))
			{
				add_eye_point = new Vector3(0, 0, 0);
				move_act_roll = new Vector3(0, 0, 0);
				gameObjects[i].action_flg = false;
			}

			roll_convert_set(i, R);
		}

		/// <summary>
		/// Side-switch ring attack with timer 60. The body starts on a random side at (±25, 10). At
		/// act 240 it may relocate. A pulsing ring runs from 30 to 420, angled side pairs fire from
		/// 120 to 480, the body recentres after 480, and the action ends after 600.
		/// </summary>
		private void action_4(int i, float act)
		{
			Vector3 R = roll_convert_deg(i);

			if (act == 5)
			{
				add_eye_point = new Vector3(0, 0, 20);
				// 1 - rnd.Next(0, 2) * 2 gives either 1 or -1.
				act5_roll_mode = 1 - rnd.Next(0, 2) * 2;
				gameObjects[i].target_pos = new Vector3(act5_roll_mode * 25, 10, 0);
			}

			for (int o = 0; o < 2; o++)
			{
				R = all_e.homing(gameObjects[i].Position, R, target_pos, 0.1f);
			}

			float timer = 60;

			// With a 50% chance at act 240, a body on a side moves to centre (0,25). A centred
			// body moves to side r, and since r is ±1 that branch is always taken from centre.
			// Only the local act is set to 60, so the rest of this frame's logic runs as at 60
			// while the stored action_timer is unchanged.
			if ((act == timer * 4) && (rnd.Next(0, 2) == 0))
			{
				float r = 1 - rnd.Next(0, 2) * 2;

				if (act5_roll_mode != 0)
				{
					act5_roll_mode = 0;
					act = timer*1;
					gameObjects[i].target_pos = new Vector3(0, 25, 0);
				}
				else if (act5_roll_mode != r)
				{
					act5_roll_mode = r;
					act = timer * 1;
					gameObjects[i].target_pos = new Vector3(act5_roll_mode * 25, 10, 0);
				}
			}

			if (act < timer * 5)
			{
				gameObjects[i].Position -= gameObjects[i].target_pos;
				gameObjects[i].Position *= 0.985f;
				gameObjects[i].Position += gameObjects[i].target_pos;
			}


			if ((act > timer * 0.5f) && (act < timer * 7))
			{
				if (act > 60)
					{
						// The ring phase advances 2.15 degrees per frame. While t is negative it
						// gains a further 13.5, or 20.7 when all_e.get_hard() is 1. t is floored
						// at 1, and shots need t > 1.1.
						act_10_shot_timer += 2.15f;
					}

					float t = (float)(Math.Sin(MathHelper.ToRadians(act_10_shot_timer)) * 2);
					if (t > 2.5f)
					{
						t = 2.5f;
					}
					if (t < 0)
					{
						if (act >= 60)
						{
							act_10_shot_timer += 13.5f;
							if (all_e.get_hard() == 1)
							{
								act_10_shot_timer += 7.2f;
							}
						}
					}

					if (t < 1)
					{
						t = 1;
					}

					float speed = 0.51f;
					float c = 3;

					for (float o = -1; o < 2; o += 2)
					{
						for (float n = -c * 0.5f; n < c; n++)
						{
							// Rings of radius 10 and 20 turning in opposite directions at 0.51
							// degrees per act. The glow spawns every even frame from act 31, and
							// shots fire every third frame from act 61.
							Vector3 S = new Vector3(0, 15 + 5 * o, 0);
							S = Vector3.Transform(S, Matrix.CreateRotationZ(MathHelper.ToRadians(n * 360 / c + act * speed * o)));

							if (act > 60)
							{
								if (act % 3 == 0)
								{
									if (t > 1.1f)
									{
										shot02.set_obj( 1, gameObjects[i].Position + S, R + new Vector3(0, 0, n * 360 / c + 180 + act * speed * o), 0.5f * t*t, 1);
									}
								}
							}

							if ((act > 30))
							{
								if (act % 2 == 0)
								{
									all_e.bom_ef_2_enemy.set_obj_4(gameObjects[i].Position + S, 1, 20, 1+ t*t, -0.01f, S*0.02f, new Vector4(2.0f, 0.1f, 0.2f, 1.0f));
								}
							}
						}
					}
			}

			if ((act > timer * 2) && (act < timer * 8))
			{
				if ((act % 12) == 0)
				{
					for (int o = -1; o < 2; o += 2)
					{
						// The side offset is rotated by the body angle, so the pair fires from the
						// body's flanks wherever it faces.
						Vector3 S = new Vector3(-o * 12.5f, rnd.Next(-5, 11), 0);
						S = Vector3.Transform(S, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
						shot03.set_obj(gameObjects[i].Position + S, new Vector3(0, 0, R.Z + 90.0f * o), 0.25f * rnd.Next(2, 11));
					}
				}
			}

			if (act > timer * 8)
			{
				gameObjects[i].target_pos = new Vector3(0, 0, 0);

				gameObjects[i].Position -= gameObjects[i].target_pos;
				gameObjects[i].Position *= 0.975f;
				gameObjects[i].Position += gameObjects[i].target_pos;

				R.X *= 0.9f;

				R.Z -= 180;
				R.Z *= 0.98f;
				R.Z += 180;
			}


			if (act > timer * (2 + 8))
			{
				add_eye_point = new Vector3(0, 0, 0);
				move_act_roll = new Vector3(0, 0, 0);
				gameObjects[i].action_flg = false;
			}

			roll_convert_set(i, R);
		}

		/// <summary>
		/// Mode 5 runs no action. UpdateGameObjects also skips the arm state update for this mode.
		/// </summary>
		private void action_5(int i, float act)
		{

		}


		/// <summary>
		/// First-phase break sequence, entered at half HP. It clears all shots, scatters debris and
		/// items for 360 frames while tilting, then straightens and tints the arm at 420. It
		/// enables sub and arm flags from 500 and 560. After act 720 it bursts and hands over to
		/// the second phase in mode 1.
		/// </summary>
		private void action_6(int i, float act)
		{
			Vector3 R = roll_convert_deg(i);
			// Incrementing dead_timer keeps it non-zero, so hit_damage and hit_bom_damage ignore
			// hits and limit_timer holds during the sequence.
			gameObjects[i].dead_timer++;

			// Scaling the position by 0.995 each frame drifts the body toward the origin.
			gameObjects[i].Position *= 0.995f;

			if (act == 10)
			{
				void_shots(i);
			}


			if (act < 360)
			{
				if ((act % 5) == 0)
				{
					// Debris points are random within 6 units at a random angle. Every fifth frame
					// each point gets an item drop, a small blast and a sound.
					Vector3 P = new Vector3(0, (float)(rnd.NextDouble()*6), 0);
					P = Vector3.Transform(P, Matrix.CreateRotationZ(MathHelper.ToRadians(((float)rnd.NextDouble() - 0.5f) * 360)));

					all_e.item.set_obj(gameObjects[i].Position+P, 3, def_color*1.5f, 2, 1.25f, 180);
					all_e.bom_ef_2.set_obj(gameObjects[i].Position + P, 2, 3, new Vector4(1.0f, 0.4f, 0.1f, 1.0f));
					all_e.se.play_se_bom(4);
				}

				R.X -= 0.07f;
			}
			else
			{
				R -= new Vector3(0, 0, 180);
				R *= 0.95f;
				R += new Vector3(0, 0, 180);

			}



			if (act == 420)
			{
				all_e.se.play_se_voice(6);
				// target_add_color is scaled by 0.25. add_color in UpdateGameObjects then eases
				// toward it at 3% of the gap per frame.
				target_add_color = new Vector4(0.15f, 0.1f, -0.1f, 0) * 0.25f;
				arm.set_add_color(target_add_color);
			}


			if (act > 500)
			{
				sub.set_set_flg(true);
			}
			if (act > 560)
			{
				arm.set_set_flg(true);
			}


			if (act > 560+160)
			{
				for (int o=1;o<3;o++)
				{
					all_e.bom_ef_2.set_obj_4(gameObjects[i].Position, 1, 30 * o, 7 * o, 0.2f * o, new Vector3(0, 0, 0), def_color);
				}
				all_e.bom_ef_3.set_obj(gameObjects[i].Position, 90.0f, 10, 0.5f, def_color);

				R = new Vector3(0, 0, 180);

				move_act_roll = new Vector3(0, 0, 0);

				// Setting dead_flg 2 with mode 1 already active means the selector does not run,
				// and the next frame starts action_1 directly. dead_timer 0 makes the body take
				// damage again.
				gameObjects[i].dead_flg = 2;
				gameObjects[i].dead_timer = 0;

				gameObjects[i].action_flg = true;
				gameObjects[i].action_mode = 1;
				gameObjects[i].action_timer = 0;
			}

			roll_convert_set(i, R);


		}

		/// <summary>
		/// Hard-mode second break, entered from phase 2 when HP drops below 0 and all_e.get_hard()
		/// is 1. It clears shots, scatters debris, voids the arm, sub and box parts at act 355,
		/// tints, then rises to Y 35 while pitching. After act 680 it refills HP and starts the
		/// final phase.
		/// </summary>
		private void action_7(int i, float act)
		{
			Vector3 R = roll_convert_deg(i);

			gameObjects[i].dead_timer++;

			if (act == 10)
			{
				void_shots(i);
			}
			if (act == 120)
			{
				add_eye_point = new Vector3(0, 0, 0);
			}

			if (act < 360)
			{
				gameObjects[i].Position *= 0.99f;


				if ((act % 5) == 0)
				{
					Vector3 P = new Vector3(0, (float)(rnd.NextDouble() * 6), 0);
					P = Vector3.Transform(P, Matrix.CreateRotationZ(MathHelper.ToRadians(((float)rnd.NextDouble() - 0.5f) * 360)));

					all_e.item.set_obj(gameObjects[i].Position + P, 3, def_color * 1.5f, 2, 1.25f, 180);
					all_e.bom_ef_2.set_obj(gameObjects[i].Position + P, 2, 3, new Vector4(1.0f, 0.4f, 0.1f, 1.0f));
					all_e.se.play_se_bom(4);
				}

				R.X -= 0.07f;

				if (act == 360-5)
				{
					all_e.inte.set_text_flg(60, gameObjects[i].Position, 1, 40, true, new Vector4(1.2f, 0.3f, 0.2f, 1));
					arm.void_part();
					sub.void_part();
					box.void_part();
				}
			}
			else if(act < 420)
			{
				R -= new Vector3(0, 0, 180);
				R *= 0.95f;
				R += new Vector3(0, 0, 180);

			}


			if (act == 420)
			{
				all_e.se.play_se_voice(6);
				target_add_color = new Vector4(0.15f, 0.1f, -0.1f, 0) * 0.25f;
				arm.set_add_color(target_add_color);
			}

			if (act > 460)
			{
				add_eye_point = new Vector3(0, 0, 30);
				gameObjects[i].Position -= new Vector3(0, 35, 0);
				gameObjects[i].Position *= 0.985f;
				gameObjects[i].Position += new Vector3(0, 35, 0);
			}
			if (act > 460)
			{
				if (act < 520)
				{
					// From act 461 to 519 the rotation eases toward X 30 and Z 180, a forward
					// pitch. After act 520 it eases back toward X 0.
					R -= new Vector3(30, 0, 180);
					R *= 0.98f;
					R += new Vector3(30, 0, 180);
				}
			}

			if (act > 520)
			{
				R -= new Vector3(0, 0, 180);
				R *= 0.97f;
				R += new Vector3(0, 0, 180);
			}


			if (act > 680)
			{
				for (int o = 1; o < 3; o++)
				{
					all_e.bom_ef_2.set_obj_4(gameObjects[i].Position, 1, 30 * o, 7 * o, 0.2f * o, new Vector3(0, 0, 0), def_color);
				}
				all_e.bom_ef_3.set_obj(gameObjects[i].Position, 90.0f, 10, 0.5f, def_color);

				R = new Vector3(0, 0, 180);

				move_act_roll = new Vector3(0, 0, 0);

				gameObjects[i].dead_flg = 6;
				// HP returns to HP_def, so the final phase starts at full health with dead_flg 6.
				// parge_act is seeded at 22 to match the mode set directly here.
				gameObjects[i].HP = HP_def;
				gameObjects[i].dead_timer = 0;

				gameObjects[i].action_flg = true;
				gameObjects[i].action_mode = 22;
				parge_act = 22;
				gameObjects[i].action_timer = 0;
			}

			roll_convert_set(i, R);
		}

		/// <summary>
		/// Final destruction. For 460 frames it shrinks toward the origin and tumbles while
		/// emitting small debris every 8 frames and larger blasts every 30 frames. After that, each
		/// frame it sets dead_flg 4, raises the text flag and voids all four parts, because nothing
		/// here changes the action.
		/// </summary>
		private void action_8(int i, float act)
		{
			Vector3 R = roll_convert_deg(i);

			gameObjects[i].dead_timer++;

			gameObjects[i].Position *= 0.99f;

			if (act == 10)
			{
				void_shots(i);
			}


			if (act < 360+100)
			{
				if ((act % 8) == 0)
				{
					Vector3 P = new Vector3(0, (float)(rnd.NextDouble() * 8), 0);
					P = Vector3.Transform(P, Matrix.CreateRotationZ(MathHelper.ToRadians(((float)rnd.NextDouble() - 0.5f) * 360)));

					all_e.item.set_obj(gameObjects[i].Position + P, 2, def_color * 1.5f, 2, 1.25f, 180);
					all_e.bom_ef_2.set_obj(gameObjects[i].Position + P, 2, 3, new Vector4(1.0f, 0.4f, 0.1f, 1.0f));
					all_e.se.play_se_bom(4);
				}
				if ((act % 30) == 0)
				{
					Vector3 P = new Vector3(0, (float)(rnd.NextDouble() * 10), 0);
					P = Vector3.Transform(P, Matrix.CreateRotationZ(MathHelper.ToRadians(((float)rnd.NextDouble() - 0.5f) * 360)));

					// The larger blasts drop items with a second argument of 10, where the small
					// ones use 2.
					all_e.item.set_obj(gameObjects[i].Position + P, 10, def_color * 1.5f, 2, 1.25f, 180);

					all_e.bom_ef_2.set_obj(gameObjects[i].Position + P, 5, 3, new Vector4(1.0f, 0.4f, 0.1f, 1.0f));
					all_e.bom_ef_3.set_obj(gameObjects[i].Position+P, 30.0f, 2, 0.4f, def_color);
					all_e.se.play_se_bom(1);
				}

				R.X -= 0.15f;
				R.Y += 0.1f;
			}
			

			if (act > 360 + 100)
			{
				all_e.inte.set_text_flg(30 + 90, gameObjects[i].Position, 1, 40, true, new Vector4(1.2f, 0.3f, 0.2f, 1));

				gameObjects[i].dead_flg = 4;

				arm.void_part();
				sub.void_part();
				box.void_part();
				sub_arm.void_part();
			}

			roll_convert_set(i, R);

		}

		/// <summary>
		/// First-phase ring attack. The target is (0,15). A 6-spoke inner ring fires shot04 from
		/// act 151. A pulsing 3-spoke ring (5 spokes when all_e.get_hard() is 1) starts glowing at
		/// 241 and fires from 331. The action ends after act 910 and leaves the eye offset at 20.
		/// </summary>
		private void action_10(int i, float act)
		{
			Vector3 R = roll_convert_deg(i);

			if (act == 5)
			{
				gameObjects[i].target_pos = new Vector3(0, 15, 0);
				move_act_roll = new Vector3(0, 0, 0);
				add_eye_point = new Vector3(0, 0, 20);

				// Both pulse phases restart at zero so each use of this attack begins on the same
				// wave.
				act_10_shot_timer = 0;
				act_9_shot_timer = 0;
			}

			gameObjects[i].Position -= gameObjects[i].target_pos;
			gameObjects[i].Position *= 0.98f;
			gameObjects[i].Position += gameObjects[i].target_pos;

			float t_n = 60;
			#region shot

			if (act > t_n)
			{
				float timer_n = t_n + 90;
				if (act >= timer_n)
				{
					if (all_e.get_hard() == 1)
					{
						// The inner phase steps 1.13 degrees per frame when all_e.get_hard() is 1
						// and 1.51 otherwise, with an extra 2.79 or 2.5 while the wave is
						// negative.
						act_9_shot_timer += 1.13f;
					}
					else
					{
						act_9_shot_timer += 1.51f;
					}
				}


				// Multiplying by 6 and capping at 2.5 makes the inner ring saturate for most of
				// the positive half-wave. Shots need t >= 0, so nothing fires in the negative
				// half.
				float t = (float)(Math.Sin(MathHelper.ToRadians(act_9_shot_timer)) * 6);
				if (t > 2.5f)
				{
					t = 2.5f;
				}
				if (t < 0)
				{
					if (act >= timer_n)
					{
						if (all_e.get_hard() == 1)
						{
							act_9_shot_timer += 2.79f;
						}
						else
						{
							act_9_shot_timer += 2.5f;
						}
					}
				}

				float speed = 0.101f;
				float c = 6;

				for (float o = -1; o < 2; o += 2)
				{
					for (float n = -c * 0.5f; n < c; n++)
					{
						Vector3 S = new Vector3(0, 5.5f, 0);
						// The inner ring has radius 5.5 and turns slowly at 0.101 degrees per act,
						// in opposite directions for the two o passes. For c = 6, n runs -3 to 5,
						// which gives 9 spokes per pass.
						S = Vector3.Transform(S, Matrix.CreateRotationZ(MathHelper.ToRadians(n * 360 / c + act * speed * o)));

						if (act > timer_n)
						{
							if (act % 2 == 0)
							{
								if (t >= 0)
								{
									shot04.set_obj(gameObjects[i].Position + S, R + new Vector3(0, 0, n * 360 / c + 180 + act * speed * o), t, 3 * t);
								}
							}
						}

						float timer_2 = t_n + 30;
						if ((act > timer_2) && (act % 2 == 0))
						{
							all_e.bom_ef_2_enemy.set_obj_4(gameObjects[i].Position + S, 1, 20, 3, -0.01f, S * 0.1f, new Vector4(1.2f, 0.25f, 0.05f, 1.0f));
						}
					}
				}

			}
			#endregion

			float shot_timer = t_n + 180;

			if (act > shot_timer)
			{
				if (act > shot_timer+90)
				{
					act_10_shot_timer += 2.35f;
					if (all_e.get_hard() == 1)
					{
						act_10_shot_timer += 0.71f;
					}
				}
				float t = (float)(Math.Sin(MathHelper.ToRadians(act_10_shot_timer)) * 2);
				if (t > 2.5f)
				{
					t = 2.5f;
				}
				if (t < 0)
				{
					if (act >= shot_timer)
					{
						if (all_e.get_hard() == 1)
						{
							act_10_shot_timer += 23.1f;
						}
						else
						{
							act_10_shot_timer += 13.5f;
						}
					}
				}

				if (t < 1)
				{
					t = 1;
				}

				float speed = 0.51f;
				float c = 3;
				// The second ring uses 5 spokes when all_e.get_hard() is 1. n then runs -2.5 to
				// 4.5, which is 8 values, at 72 degrees each.
				if (all_e.get_hard() == 1)
				{
					c = 5;
				}

				for (float o = -1; o < 2; o += 2)
				{
					for (float n = -c * 0.5f; n < c; n++)
					{
						Vector3 S = new Vector3(0, 15 + 5 * o, 0);
						S = Vector3.Transform(S, Matrix.CreateRotationZ(MathHelper.ToRadians(n * 360 / c + act * speed * o)));

						if (act > shot_timer+90)
						{
							if (act % 3 == 0)
							{
								if (t > 1.1f)
								{
									shot02.set_obj(1, gameObjects[i].Position + S, R + new Vector3(0, 0, n * 360 / c + 180 + act * speed * o), 0.5f * t*t, 1);
								}
							}
						}

						if ((act > shot_timer) && (act % 2 == 0))
						{
							all_e.bom_ef_2_enemy.set_obj_4(gameObjects[i].Position + S, 1, 20, 1 + t*t, -0.01f, S * 0.02f, new Vector4(2.0f, 0.1f, 0.2f, 1.0f));
						}
					}
				}

			}
			


			if (act > 910)
			{
				add_eye_point = new Vector3(0, 0, 20);
				gameObjects[i].action_flg = false;
			}

			roll_convert_set(i, R);
		}
		/// <summary>
		/// First-phase box attack. The body holds at (0,30). It queues commands for the box
		/// component while the ring starts at act 320 and fires from 410. The action ends after act
		/// 930.
		/// </summary>
		private void action_11(int i, float act)
		{
			Vector3 R = roll_convert_deg(i);

			if (act == 5)
			{
				gameObjects[i].target_pos = new Vector3(0, 30, 0);
				move_act_roll = new Vector3(0, 0, 0);
				add_eye_point = new Vector3(0, 0, 20);

				act_10_shot_timer = 0;
			}

			gameObjects[i].Position -= gameObjects[i].target_pos;
			gameObjects[i].Position *= 0.98f;
			gameObjects[i].Position += gameObjects[i].target_pos;

			if (act == 80)
			{
				// At act 80 the first command pair is set. get_box_set hands each value out once
				// and then clears it.
				box_right = new Vector4(5, 2, 0, 0);
				box_left = new Vector4(6, 2, 0, 0);
			}

			float timer = 80;
			float pt = timer + 240;

			if ((act > timer) && (act < pt+240))
			{
				// The first repeat is at act 160 and then every 80 frames until 559. Ten times in
				// eleven each side gets (random 0 to 3, 3), otherwise the same (5,2) and (6,2)
				// pair as at act 80.
				if ((act-timer) % 80 == 0)
				{
					if (rnd.Next(0, 11) > 0)
					{
						box_right = new Vector4(rnd.Next(0, 4), 3, 0, 0);
						box_left = new Vector4(rnd.Next(0, 4), 3, 0, 0);
					}
					else
					{
						box_right = new Vector4(5, 2, 0, 0);
						box_left = new Vector4(6, 2, 0, 0);
					}
				}
			}

			if (act > pt)
			{
				if (act > pt + 90)
				{
					act_10_shot_timer += 2.75f;
					if (all_e.get_hard() == 1)
					{
						act_10_shot_timer += 1.17f;
					}
				}
				float t = (float)(Math.Sin(MathHelper.ToRadians(act_10_shot_timer)) * 2);
				if (t > 2.5f)
				{
					t = 2.5f;
				}
				if (t < 0)
				{
					if (act >= pt)
					{
						act_10_shot_timer += 12.5f;
						if (all_e.get_hard() == 1)
						{
							act_10_shot_timer += 3.7f;
						}
					}
				}

				if (t < 1)
				{
					t = 1;
				}

				float speed = 0.51f;
				float c = 3;
				if (all_e.get_hard() == 1)
				{
					c = 5;
				}

				for (float o = -1; o < 2; o += 2)
				{
					for (float n = -c * 0.5f; n < c; n++)
					{
						Vector3 S = new Vector3(0, 12 + 5 * o, 0);
						S = Vector3.Transform(S, Matrix.CreateRotationZ(MathHelper.ToRadians(n * 360 / c + act * speed * o)));

						if (act > pt + 90)
						{
							if (act % 3 == 0)
							{
								if (t > 1.1f)
								{
									shot02.set_obj(1, gameObjects[i].Position + S, R + new Vector3(0, 0, n * 360 / c + 180 + act * speed * o), 0.5f * t * t, 1);
								}
							}
						}

						if ((act > pt) && (act % 2 == 0))
						{
							all_e.bom_ef_2_enemy.set_obj_4(gameObjects[i].Position + S, 1, 20, 1 + t * t, -0.01f, S * 0.02f, new Vector4(2.0f, 0.1f, 0.2f, 1.0f));
						}
					}
				}

			}


			if (act > 930)
			{
				add_eye_point = new Vector3(0, 0, 20);
				gameObjects[i].action_flg = false;
			}

			roll_convert_set(i, R);
		}

		/// <summary>
		/// Final-phase side attack, a faster variant of action_4 with timer 40 and homing rate 0.8.
		/// It may relocate at act 160, fires side pairs until 200 and runs a fast ring from 30 to
		/// 280. It returns after 320 and ends after 360.
		/// </summary>
		private void action_20(int i, float act)
		{
			Vector3 R = roll_convert_deg(i);

			if (act == 5)
			{
				add_eye_point = new Vector3(0, 0, 20);
				act5_roll_mode = 1 - rnd.Next(0, 2) * 2;
				gameObjects[i].target_pos = new Vector3(act5_roll_mode * 25, 10, 0);
			}

			for (int o = 0; o < 2; o++)
			{
				R = all_e.homing(gameObjects[i].Position, R, target_pos, 0.8f);
			}

			float timer = 40;

			// On the 50% relocation, the stored action_timer is set back to 80 and the local act
			// to 40. The sequence replays from that point, so the attack can extend itself several
			// times.
			if ((act == timer * 4) && (rnd.Next(0, 2) == 0))
			{
				float r = 1 - rnd.Next(0, 2) * 2;

				if (act5_roll_mode != 0)
				{
					act5_roll_mode = 0;
					act = timer * 1;
					gameObjects[i].target_pos = new Vector3(0, 25, 0);
				}
				else if (act5_roll_mode != r)
				{
					act5_roll_mode = r;
					act = timer * 1;
					gameObjects[i].target_pos = new Vector3(act5_roll_mode * 25, 10, 0);
				}
				gameObjects[i].action_timer = timer * 2;
			}

			if (act < timer * 5)
			{
				gameObjects[i].Position -= gameObjects[i].target_pos;
				gameObjects[i].Position *= 0.975f;
				gameObjects[i].Position += gameObjects[i].target_pos;

				if (act % 12 == 0)
				{
					for (int o = -1; o < 2; o += 2)
					{
						Vector3 S = new Vector3(-o * 3.5f, rnd.Next(-3, 4), 0);
						S = Vector3.Transform(S, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
						shot03.set_obj(gameObjects[i].Position + S, new Vector3(0, 0, R.Z + 90.0f * o), 0.25f * rnd.Next(2, 5));
					}
				}
			}


			if ((act > 30) && (act < timer * 7))
			{
				if (act > 30)
				{
					act_10_shot_timer += 8.11f;
				}

				float t = (float)(Math.Sin(MathHelper.ToRadians(act_10_shot_timer)) * 2);
				// The pulse here is capped at 2 instead of 2.5, and it gets an extra 13.7 degrees
				// while negative from act 60.
				if (t > 2)
				{
					t = 2;
				}
				if (t < 0)
				{
					if (act >= 60)
					{
						act_10_shot_timer += 13.7f;
					}
				}

				if (t < 0.5f)
				{
					t = 0.5f;
				}

				float speed = 2.1f;
				float c = 3;

				for (float o = -1; o < 2; o += 2)
				{
					for (float n = -c * 0.5f; n < c; n++)
					{
						if ((act > timer * 1 + 60) && (act % 3 == 0) && (t > 0.6f))
						{
							for (float s = -1; s < 2; s++)
							{
								// The rings are small, radius 4 and 10, and spin fast at 2.1
								// degrees per act. Shots start at act 101.
								Vector3 S = new Vector3(0, 7 + 3 * o, 0);
								S = Vector3.Transform(S, Matrix.CreateRotationZ(MathHelper.ToRadians(n * 360 / c + act * speed * o + rnd.Next(-5, 6) * s)));
								shot02.set_obj(1, gameObjects[i].Position + S, R + new Vector3(0, 0, n * 360 / c + 180 + act * speed * o), 0.8f* t*t, 1);
							}
						}

						if ((act > timer * 1))
						{
							if (act % 2 == 0)
							{
								Vector3 S = new Vector3(0, 7 + 3*o, 0);
								S = Vector3.Transform(S, Matrix.CreateRotationZ(MathHelper.ToRadians(n * 360 / c + act * speed * o)));
								all_e.bom_ef_2_enemy.set_obj_4(gameObjects[i].Position + S, 1, 20, 1.5f + t*t*0.5f, -0.01f, S * 0.02f, new Vector4(2.0f, 0.1f, 0.2f, 1.0f));
							}
						}
					}
				}

			}


			if (act > timer * 8)
			{
				gameObjects[i].target_pos = new Vector3(0, 0, 0);

				gameObjects[i].Position -= gameObjects[i].target_pos;
				gameObjects[i].Position *= 0.975f;
				gameObjects[i].Position += gameObjects[i].target_pos;

				R.X *= 0.9f;

				R.Z -= 180;
				R.Z *= 0.98f;
				R.Z += 180;
			}


			if (act > timer * (2 + 7))
			{
				add_eye_point = new Vector3(0, 0, 0);
				move_act_roll = new Vector3(0, 0, 0);
				gameObjects[i].action_flg = false;
			}

			roll_convert_set(i, R);
		}

		/// <summary>
		/// Final-phase dash attack. It moves to a random side point, then from act 120 to 420 it
		/// makes rotating kicks sized by distance to all_e.get_jiki_pos() while both sub-arm tips
		/// fire pulsed streams. It returns to the origin after 420 and ends after 480.
		/// </summary>
		private void action_21(int i, float act)
		{
			Vector3 R = roll_convert_deg(i);

			// D is computed once at the top, from the position at the start of the frame, and is
			// reused by the boost steps.
			Vector3 D = gameObjects[i].Position-all_e.get_jiki_pos();

			if (act == 2)
			{
				
				add_eye_point = new Vector3(0, 0, 40);
				act5_roll_mode = 1 - rnd.Next(0, 2) * 2;
				// The side point is at X ±40 and Y in {-20, -10, 0, 10, 20}.
				gameObjects[i].target_pos = new Vector3(act5_roll_mode * 40, rnd.Next(-2,3)*10, 0);
				act_9_shot_timer = 0;
				boost_vector = new Vector3(0, 0, 0);
			}

			float timer = 60;

			if (act < timer*2)
			{
				gameObjects[i].Position -= gameObjects[i].target_pos;
				gameObjects[i].Position *= 0.975f;
				gameObjects[i].Position += gameObjects[i].target_pos;

				for (int o = 0; o < 5; o++)
				{
					R = all_e.homing(gameObjects[i].Position, R, target_pos, 2.1f);
				}
			}

			if (act == timer * 2)
			{
				// The kick size uses the distance minus 10, capped at 15. For example, a distance
				// of 30 gives 15, so Y = 0.025*15*0.9 ≈ 0.34. A distance under 10 gives a negative
				// forward kick.
				float boost_length = D.Length();

				boost_length -= 10;
				if (boost_length > 15)
				{
					boost_length = 15;
				}

				// rnd.Next(-1, 1) returns -1 or 0, and 0 becomes 1. The sideways part is therefore
				// ±1.2*0.9 = ±1.08.
				Vector3 b = new Vector3(rnd.Next(-1, 1), 0.025f * boost_length, 0);
				if (b.X == 0)
				{
					b.X = 1;
				}
				b.X *= 1.2f;

				b *= 0.9f;

				boost_vector += b;
			}

			if ((act > timer * 2) && (act < timer * 7))
			{
				// Every 45 frames a smaller kick is added, using the distance minus 15 and a
				// factor of 0.015. Between kicks boost_vector decays to 98% each frame.
				if (act % 45 == 0)
				{
					float boost_length = D.Length();

					boost_length -= 15;
					if (boost_length > 15)
					{
						boost_length = 15;
					}

					Vector3 c = new Vector3(rnd.Next(-1, 1), 0.015f * boost_length, 0);

					if (c.X == 0)
					{
						c.X = 1;
					}
					c.X *= 1.2f;

					c *= 0.9f;

					boost_vector += c;
				}

				Vector3 V = boost_vector;
				// boost_vector is in body space, so it is rotated by the body angle before being
				// added to the position.
				V = Vector3.Transform(V, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));

				gameObjects[i].Position += V;

				boost_vector *= 0.98f;

				for (int o = 0; o < 4; o++)
				{
						R = all_e.homing(gameObjects[i].Position, R, target_pos, 0.9f);
				}

				// The stream pulse is sin(phase), with the phase advancing 4 degrees per frame and
				// 10 while the value is negative. t2 = 2*t must exceed 0.2 for shots.
				float t = (float)(Math.Sin(MathHelper.ToRadians(act_9_shot_timer)));
				float t2 = t * 2;
				act_9_shot_timer += 4;
				if (t < 0)
				{
					act_9_shot_timer += 6;
				}


				for (int o=0;o<2;o++)
				{
					Vector3 S = sub_arm.get_arm_top_pos(o);

					// Each tip offset is turned first by that arm's own roll and then by the body
					// angle, which gives a world-space muzzle position.
					S = Vector3.Transform(S, Matrix.CreateRotationZ(MathHelper.ToRadians(sub_arm.get_arm_roll(o))));
					S = Vector3.Transform(S, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));

					if (act % 4 == 0)
					{
						if (t2 > 0.2f)
						{
							// Three passes, each firing one shot along the arm roll and one at
							// minus half the roll, every fourth frame.
							for (float l = -1; l < 2; l++)
							{
								shot02.set_obj(1, gameObjects[i].Position + S, R + new Vector3(0, 0, 0+sub_arm.get_arm_roll(o)), 0.8f * t2 * t2, 1);
								shot02.set_obj(1, gameObjects[i].Position + S, R + new Vector3(0, 0, 0 - sub_arm.get_arm_roll(o) * 0.5f), 0.8f * t2 * t2, 1);
							}
						}
					}
					if (act % 2 == 0)
					{
						all_e.bom_ef_2_enemy.set_obj_4(gameObjects[i].Position + S, 1, 40, 1.5f + t2*t2 * 0.5f, -0.01f, S * 0.02f, new Vector4(2.0f, 0.1f, 0.2f, 1.0f));
					}
				}
			}



			if (act > timer * 7)
			{
				gameObjects[i].target_pos = new Vector3(0, 0, 0);

				gameObjects[i].Position -= gameObjects[i].target_pos;
				gameObjects[i].Position *= 0.975f;
				gameObjects[i].Position += gameObjects[i].target_pos;

				R.X *= 0.9f;

				R.Z -= 180;
				R.Z *= 0.98f;
				R.Z += 180;
			}


			if (act > timer * (8))
			{
				add_eye_point = new Vector3(0, 0, 20);
				move_act_roll = new Vector3(0, 0, 0);
				gameObjects[i].action_flg = false;
			}

			roll_convert_set(i, R);
		}
		/// <summary>
		/// Final-phase spiral attack. Behind-angled pairs fire while it moves to a side point. Over
		/// the next stretch the ring contracts and speeds up while shot04 streams build in
		/// strength. It returns after 360 and ends after 420.
		/// </summary>
		private void action_22(int i, float act)
		{
			Vector3 R = roll_convert_deg(i);

			if (act == 5)
			{
				add_eye_point = new Vector3(0, 0, 20);
				act5_roll_mode = 1 - rnd.Next(0, 2) * 2;
				gameObjects[i].target_pos = new Vector3(act5_roll_mode * 40, rnd.Next(-2,3)*10, 0);
				act_9_shot_timer = 0;
			}

			float timer = 60;

			if (act < 40)
			{
				gameObjects[i].Position -= gameObjects[i].target_pos;
				gameObjects[i].Position *= 0.975f;
				gameObjects[i].Position += gameObjects[i].target_pos;

				for (int o = 0; o < 5; o++)
				{
					R = all_e.homing(gameObjects[i].Position, R, target_pos, 2.1f);
				}

				if (act % 5 == 0)
				{
					for (int o = -1; o < 2; o += 2)
					{
						Vector3 S = new Vector3(-o * 5.5f, 0, 0);
						S = Vector3.Transform(S, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
						shot03.set_obj(gameObjects[i].Position + S, new Vector3(0, 0, R.Z + 150.0f * o), 1.0f);
					}
				}
			}

			if ((act < timer * 6) && (act % 20 == 0))
			{
				for (int o = -1; o < 2; o += 2)
				{
					Vector3 S = new Vector3(-o * 5.5f, 0, 0);
					S = Vector3.Transform(S, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
					shot03.set_obj(gameObjects[i].Position + S, new Vector3(0, 0, R.Z + 120.0f * o), 1);
					shot03.set_obj(gameObjects[i].Position + S, new Vector3(0, 0, R.Z + 165.0f * o), 1.5f);
				}
			}

			float start_timer = 30;

			if ((act > start_timer) && (act < timer * 6))
			{
				act_9_shot_timer += 1.25f;

				// The phase grows 1.25 per frame, so t reaches 1 after 96 frames. From then on the
				// target is the origin and the ring radius 15 - 12.5*t has shrunk to 2.5.
				float t = act_9_shot_timer / 120;
				if (t > 1)
				{
					t = 1;
					gameObjects[i].target_pos = new Vector3(0, 0, 0);
					gameObjects[i].Position -= gameObjects[i].target_pos;
					gameObjects[i].Position *= 0.985f;
					gameObjects[i].Position += gameObjects[i].target_pos;
				}


				// t2 ramps from 0 to its cap of 2.5 as the phase goes from 120 to 270, which takes
				// another 120 frames. Homing rate, spin speed and shot strength all grow with it,
				// and shots need t2 > 0.1.
				float t2 = (act_9_shot_timer - 120) / 60;
				if (t2 > 2.5f)
				{
					t2 = 2.5f;
				}
				if (t2 < 0)
				{
					t2 = 0;
				}

				for (int o = 0; o < 2; o++)
				{
					R = all_e.homing(gameObjects[i].Position, R, target_pos, 0.1f+0.25f*t2);
				}


				float speed = 0.9f+1.1f*t2;
				float c = 3;

				for (float o = -1; o < 2; o += 2)
				{
					for (float n = -c * 0.5f; n < c; n++)
					{
						Vector3 S = new Vector3(0, (15 - t*12.5f), 0);
						S = Vector3.Transform(S, Matrix.CreateRotationZ(MathHelper.ToRadians(n * 360 / c + act * speed * o)));

						if (act  % 2  == 0)
						{
							if (t2 > 0.1f)
							{
								shot04.set_obj(gameObjects[i].Position + S, R, t2*0.2f, 3 * t2);
							}
						}

						if (act % 2 == 0)
						{
							all_e.bom_ef_2_enemy.set_obj_4(gameObjects[i].Position + S, 1, 20, 3, -0.01f, S * 0.1f, new Vector4(1.2f, 0.25f, 0.05f, 1.0f));
						}
					}
				}

			}


			if (act > timer * 6)
			{
				gameObjects[i].target_pos = new Vector3(0, 0, 0);

				gameObjects[i].Position -= gameObjects[i].target_pos;
				gameObjects[i].Position *= 0.975f;
				gameObjects[i].Position += gameObjects[i].target_pos;

				R.X *= 0.9f;

				R.Z -= 180;
				R.Z *= 0.98f;
				R.Z += 180;
			}


			if (act > timer * (7))
			{
				add_eye_point = new Vector3(0, 0, 0);
				move_act_roll = new Vector3(0, 0, 0);
				gameObjects[i].action_flg = false;
			}

			roll_convert_set(i, R);
		}

		/// <summary>
		/// Read-and-clear accessor. Side 0 returns box_right and side 1 returns box_left, then
		/// resets that side to zero, so each queued command is delivered once. Any other index
		/// returns zero.
		/// </summary>
		public Vector4 get_box_set(int i)
		{
			if (i == 0)
			{
				Vector4 b = box_right;
				box_right = new Vector4(0, 0, 0, 0);
				return b;
			}
			else if (i == 1)
			{
				Vector4 b = box_left;
				box_left = new Vector4(0, 0, 0, 0);
				return b;
			}
			return new Vector4(0, 0, 0, 0);
		}
		Vector4 box_right = new Vector4(0, 0, 0,0);
		Vector4 box_left = new Vector4(0, 0, 0, 0);

		/// <summary>
		/// Clears every live shot in all four pools. The index i is not read.
		/// </summary>
		private void void_shots(int i)
		{
			shot01.void_shot();
			shot02.void_shot();
			shot03.void_shot();
			shot04.void_shot();
		}

		/// <summary>
		/// Per-frame driver. It advances the shader timer and tint, then for each object checks
		/// phase transitions, chooses a new action if needed, runs the current action, syncs the
		/// parts, updates slide tilt, limit timer and hit size.
		/// </summary>
		protected override void UpdateGameObjects()
		{
			wave_timer++;
			if (wave_timer > 360)
			{
				wave_timer -= 360;
			}

			// Eases add_color toward target_add_color, keeping 97% of the gap each frame.
			add_color -= target_add_color;
			add_color *= 0.97f;
			add_color += target_add_color;

			// i is advanced only for objects whose Update returns true. After void_obj(i) the same
			// index is examined again.
			for (int i = 0; i < gameObjectCount; )
			{
				if (gameObjects[i].Update(lost_range, eye))
				{
					all_e.set_boss_HP(gameObjects[i].HP);
					all_e.set_boss_HP_MAX(HP_def);

					if (gameObjects[i].dead_flg == 0)
					{
						// Below half HP, HP is clamped to exactly half and mode 6 starts at once,
						// so overkill damage cannot skip the break sequence.
						if (gameObjects[i].HP < HP_def * 0.5f)
						{
							gameObjects[i].HP = HP_def * 0.5f;

							gameObjects[i].dead_flg = 1;
							gameObjects[i].action_mode = 6;
							gameObjects[i].action_flg = true;
							gameObjects[i].action_timer = 0;
						}
					}

					if (gameObjects[i].dead_flg == 2)
					{
						// In phase 2, HP below 0 goes to mode 7 (another phase) when
						// all_e.get_hard() is 1, or mode 8 (destruction) otherwise.
						if (gameObjects[i].HP < 0)
						{
							gameObjects[i].dead_flg = 3;
							if (all_e.get_hard() == 1)
							{
								gameObjects[i].action_mode = 7;
							}
							else
							{
								gameObjects[i].action_mode = 8;
							}

							gameObjects[i].action_flg = true;
							gameObjects[i].action_timer = 0;
						}
					}

					if (gameObjects[i].dead_flg == 6)
					{
						if (gameObjects[i].HP < 0)
						{
							gameObjects[i].dead_flg = 5;
							gameObjects[i].action_mode = 8;

							gameObjects[i].action_flg = true;
							gameObjects[i].action_timer = 0;
						}
					}


					if (gameObjects[i].action_flg == false)
					{
						if (gameObjects[i].dead_flg == 0)
						{
							// Streak logic. Picking mode 10 increments act5_old from at least 0,
							// and a second consecutive 10 pick becomes mode 11. Picking 11
							// decrements from at most 0, and at -3 it becomes mode 10, so three 11
							// picks in a row give 11, 11, 10.
							int r = rnd.Next(0, 2);
							if (r == 0)
							{
								if (act5_old < 0)
								{
									act5_old = 0;
								}
								gameObjects[i].action_mode = 10;
								act5_old += 1;
								if (act5_old >= 2)
								{
									act5_old = 0;
									gameObjects[i].action_mode = 11;
								}
							}
							else
							{
								if (act5_old > 0)
								{
									act5_old = 0;
								}
								gameObjects[i].action_mode = 11;
								act5_old -= 1;
								if (act5_old <= -3)
								{
									act5_old = 0;
									gameObjects[i].action_mode = 10;
								}
							}
						}
						else if (gameObjects[i].dead_flg == 2)
						{
							// In phase 2 every other action is mode 1. After mode 1 comes a random
							// choice of 2, 3 or 4.
							if (gameObjects[i].action_mode == 1)
							{
								int r = rnd.Next(0, 3);
								if (r == 0)
								{
									gameObjects[i].action_mode = 2;
								}
								else if (r == 1)
								{
									gameObjects[i].action_mode = 3;
								}
								else
								{
									gameObjects[i].action_mode = 4;
								}
							}
							else
							{
								gameObjects[i].action_mode = 1;
							}
						}
						else if (gameObjects[i].dead_flg == 6)
						{
							// Starting from 22, the final phase cycles 21, 20, 22, 21 and so on.
							// When 19 is reached it wraps to 22.
							parge_act -= 1;
							if (parge_act < 20)
							{
								parge_act = 22;
							}
							gameObjects[i].action_mode = parge_act;
						}


						gameObjects[i].action_flg = true;
						gameObjects[i].action_timer = 0;
					}

					// The action receives a copy of the timer. Local changes to act inside an
					// action do not affect action_timer.
					float act = gameObjects[i].action_timer;
					if (gameObjects[i].action_mode == 0)
					{
						action_0(i, act);
					}
					else if (gameObjects[i].action_mode == 1)
					{
						action_1(i, act);
					}
					else if (gameObjects[i].action_mode == 2)
					{
						action_2(i, act);
					}
					else if (gameObjects[i].action_mode == 3)
					{
						action_3(i, act);
					}
					else if (gameObjects[i].action_mode == 4)
					{
						action_4(i, act);
					}
					else if (gameObjects[i].action_mode == 5)
					{
						action_5(i, act);
					}
					else if (gameObjects[i].action_mode == 6)
					{
						action_6(i, act);
					}
					else if (gameObjects[i].action_mode == 7)
					{
						action_7(i, act);
					}
					else if (gameObjects[i].action_mode == 8)
					{
						action_8(i, act);
					}
					else if (gameObjects[i].action_mode == 10)
					{
						action_10(i, act);
					}
					else if (gameObjects[i].action_mode == 11)
					{
						action_11(i, act);
					}
					else if (gameObjects[i].action_mode == 20)
					{
						action_20(i, act);
					}
					else if (gameObjects[i].action_mode == 21)
					{
						action_21(i, act);
					}
					else if (gameObjects[i].action_mode == 22)
					{
						action_22(i, act);
					}


					// The arm receives body position and rotation in degrees except in mode 5. The
					// box receives RotateAxis in radians, unlike the other parts.
					if (gameObjects[i].action_mode != 5)
					{
						arm.set_jiki_state(gameObjects[i].Position, new Vector3(MathHelper.ToDegrees(gameObjects[i].RotateAxis.X), MathHelper.ToDegrees(gameObjects[i].RotateAxis.Y), MathHelper.ToDegrees(gameObjects[i].RotateAxis.Z)));
					}
					else

					{
						for (int o = 0; o < 2; o++)
						{
							shol_d_pos[o] *= 0.98f;
						}

					}

					sub.set_jiki_state(gameObjects[i].Position, new Vector3(MathHelper.ToDegrees(gameObjects[i].RotateAxis.X), MathHelper.ToDegrees(gameObjects[i].RotateAxis.Y), MathHelper.ToDegrees(gameObjects[i].RotateAxis.Z)));
					box.set_jiki_state(gameObjects[i].Position, gameObjects[i].RotateAxis);
					sub_arm.set_jiki_state(gameObjects[i].Position, new Vector3(MathHelper.ToDegrees(gameObjects[i].RotateAxis.X), MathHelper.ToDegrees(gameObjects[i].RotateAxis.Y), MathHelper.ToDegrees(gameObjects[i].RotateAxis.Z)));

					//スライド
					Vector3 D = gameObjects[i].Position - old_pos;
					float dot = 0;
					// get_dot projects the displacement on the body's up and right axes. Moving 1
					// unit along body-up lowers slide_roll.X by 1.6 degrees that frame.
					dot = get_dot(i, new Vector3(0, 1, 0), D);
					slide_roll.X -= dot * 1.6f;
					dot = get_dot(i, new Vector3(1, 0, 0), D);
					slide_roll.Y += dot * 1.6f;

					float set = 45.0f;
					if (slide_roll.X > set)
					{
						slide_roll.X = set;
					}
					if (slide_roll.X < -set)
					{
						slide_roll.X = -set;
					}
					if (slide_roll.Y > set)
					{
						slide_roll.Y = set;
					}
					if (slide_roll.Y < -set)
					{
						slide_roll.Y = -set;
					}
					slide_roll *= 0.97f;
					old_pos = gameObjects[i].Position;



					// limit_timer counts down only while the body is damageable, and every shot
					// pool receives the new value.
					if (gameObjects[i].dead_timer == 0)
					{
						limit_timer -= 1;
					}

					shot01.set_limit_timer(limit_timer);
					shot02.set_limit_timer(limit_timer);
					shot03.set_limit_timer(limit_timer);
					shot04.set_limit_timer(limit_timer);


					// Hit size shrinks by phase: 6 in phases 0 and 1, 5 in phases 2 and 3, and 3
					// in the later phases.
					if ((gameObjects[i].dead_flg == 0) || (gameObjects[i].dead_flg == 1))
					{
						gameObjects[i].set_hit_size(new Vector4(6, 0, 0, 10520.7f));
					}
					else if ((gameObjects[i].dead_flg == 2) || (gameObjects[i].dead_flg == 3))
					{
						gameObjects[i].set_hit_size(new Vector4(5, 0, 0, 10520.7f));
					}
					else
					{
						gameObjects[i].set_hit_size(new Vector4(3, 0, 0, 10520.7f));
					}

					i++;
				}
				else
				{
					// When Update returns false the body explodes, drops items, adds 50000 score
					// and its slot is voided.
					set_bom(i);

					all_e.item.set_obj(gameObjects[i].Position, 108, def_color * 1.5f, 2.5f, 1.5f, 180);
					all_e.add_score(50000);
					all_e.se.play_se_bom(1);
					void_obj(i);
				}
			}

			// Trims the live count down to targetObjectCount if it is now over that limit.
			if (targetObjectCount < gameObjectCount)
			{
				gameObjectCount = targetObjectCount;
			}
		}

		/// <summary>
		/// Rotates unit axis V by the body's Z rotation (already radians) and returns its 2D dot
		/// product with dp. Depth is ignored.
		/// </summary>
		private float get_dot(int i, Vector3 V, Vector3 dp)
		{
			V = Vector3.Transform(V, Matrix.CreateRotationZ(gameObjects[i].RotateAxis.Z));
			return V.X * dp.X + V.Y * dp.Y;
		}
		/// <summary>
		/// Moves shot_motion 4 per call toward 100 when stm is 1, otherwise 2 per call toward 0.
		/// Reaching the limit clamps it on the following call.
		/// </summary>
		private void shot_motion_update(int i, float stm)
		{
			if (stm == 1)
			{
				if (gameObjects[i].shot_motion < 100)
				{
					gameObjects[i].shot_motion += 4;
				}
				else
				{
					gameObjects[i].shot_motion = 100;
				}
			}
			else
			{
				if (gameObjects[i].shot_motion > 0)
				{
					gameObjects[i].shot_motion -= 2;
				}
				else
				{
					gameObjects[i].shot_motion = 0;
				}
			}
		}
		private void back_motion_update(int i, float stm)
		{
			if (stm == 1)
			{
				if (gameObjects[i].back_motion < 100)
				{
					gameObjects[i].back_motion += 4;
				}
				else
				{
					gameObjects[i].back_motion = 100;
				}
			}
			else
			{
				if (gameObjects[i].back_motion > 0)
				{
					gameObjects[i].back_motion -= 2;
				}
				else
				{
					gameObjects[i].back_motion = 0;
				}
			}
		}

		/// <summary>
		/// Adds a larger orange blast on top of the base explosion.
		/// </summary>
		public override void set_bom(int i)
		{
			base.set_bom(i);

			all_e.bom_ef_3.set_obj(gameObjects[i].Position, 120, 4, 0.3f, new Vector4(1.0f, 0.4f, 0.0f, 1));

		}


		/// <summary>
		/// Spawns only while below capacity. The new body starts with full HP, phase-0 hit size,
		/// the requested action_mode and dead_timer 1 so it cannot be damaged yet. It also spawns
		/// all four parts at P. ID_count wraps within 0..29.
		/// </summary>
		public override void set_obj(Vector3 P, int act)
		{
			if (gameObjectCount < targetObjectCount)
			{
				Vector3 B = new Vector3(0, 0.23f, 0);
				Vector4 BR = new Vector4(0, 0, 180, 0);
				Vector3 BV = new Vector3(0, 0, ((float)rnd.NextDouble() - 0.5f) * 5.0f);
				gameObjects[gameObjectCount++].set_obj(P, 6.0f, B, BR, BV, new Vector4(1, 1, 1, 1), ID_count);
				ID_count++;
				if (ID_count >= 30)
				{
					ID_count = 0;
				}
				gameObjects[gameObjectCount - 1].action_mode = act;

				gameObjects[gameObjectCount - 1].set_HP(HP_def);
				gameObjects[gameObjectCount-1].set_hit_size(new Vector4(5, 0, 0, 10520.7f));

				gameObjects[gameObjectCount - 1].dead_timer = 1;

				arm.set_obj(P, 0);
				sub.set_obj(P, 0);
				box.set_obj(P, 0);
				sub_arm.set_obj(P, 0);
			}
		}

		/// <summary>
		/// Sums the damage all four shot pools deal to the probe at P. shot02 and shot04 use the
		/// _sord check variant.
		/// </summary>
		public override float hit_check(Vector3 P, Vector4 H, float D)
		{
			float k = 0;
			k += shot01.hit_check_damage(P, H, D);
			k += shot02.hit_check_damage_sord(P, H, D);
			k += shot03.hit_check_damage(P, H, D);
			k += shot04.hit_check_damage_sord(P, H, D);
			return k;
		}

		/// <summary>
		/// Returns one of two fixed resistance vectors depending on all_e.get_hard(), whatever the
		/// index.
		/// </summary>
		public override Vector4 get_resist(int i)
		{
			if (all_e.get_hard() == 1)
			{
				return new Vector4(0.95f, 0.9f, 0.5f, 1);
			}

			return new Vector4(0.85f, 0.85f, 0.7f, 1);
		}



		/// <summary>
		/// Damage applies only when dead_timer is 0. Phase 0 takes 18%, phase 2 takes 22% or 17%
		/// depending on all_e.get_hard(), and any other phase takes 120%. For example, d = 100 in
		/// phase 0 removes 18 HP.
		/// </summary>
		public override void hit_damage(int i, float d)
		{
			if (gameObjects[i].dead_timer == 0)
			{
				if (gameObjects[i].dead_flg == 0)
				{
					gameObjects[i].add_HP(-d * 0.18f);
				}
				else if (gameObjects[i].dead_flg == 2)
				{
					if (all_e.get_hard() == 1)
					{
						gameObjects[i].add_HP(-d * 0.22f);
					}
					else
					{
						gameObjects[i].add_HP(-d * 0.17f);
					}
				}
				else
				{
					gameObjects[i].add_HP(-d * 1.2f);
				}
			}
		}
		/// <summary>
		/// Same gating as hit_damage, except phase 0 takes 20% of the damage.
		/// </summary>
		public override void hit_bom_damage(int i, float d)
		{


			if (gameObjects[i].dead_timer == 0)
			{
				if (gameObjects[i].dead_flg == 0)
				{
					gameObjects[i].add_HP(-d*0.2f);
				}
				else if (gameObjects[i].dead_flg == 2)
				{
					if (all_e.get_hard() == 1)
					{
						gameObjects[i].add_HP(-d * 0.22f);
					}
					else
					{
						gameObjects[i].add_HP(-d * 0.17f);
					}
				}
				else
				{
					gameObjects[i].add_HP(-d * 1.2f);
				}
			}
		}

		public override int get_shot_type()
		{
			return 2;
		}
		/// <summary>
		/// Only two shot groups are exposed here: sn 0 maps to shot01 and sn 1 to shot03. Every
		/// other sn returns 0, a zero vector, or does nothing in the accessors below.
		/// </summary>
		public override int get_shot_max(int sn)
		{
			if (sn == 0)
			{
				return shot01.get_max();
			}
			else if (sn == 1)
			{
				return shot03.get_max();
			}

			return 0;
		}
		public override Vector3 get_shot_pos(int sn, int i)
		{
			if (sn == 0)
			{
				return shot01.get_pos(i);
			}
			else if (sn == 1)
			{
				return shot03.get_pos(i);
			}
			return Vector3.Zero;
		}
		public override Vector4 get_shot_hit_size(int sn, int i)
		{
			if (sn == 0)
			{
				return shot01.get_hit_size(i);
			}
			else if (sn == 1)
			{
				return shot03.get_hit_size(i);
			}
			return Vector4.Zero;
		}
		public override float get_shot_damage(int sn, int i)
		{
			if (sn == 0)
			{
				return shot01.get_damage(i);
			}
			else if (sn == 1)
			{
				return shot03.get_damage(i);
			}
			return 0;
		}
		public override void hit_shot_damage(int sn, int i, float D)
		{
			if (sn == 0)
			{
				shot01.set_damage(i, D);
			}
			if (sn == 1)
			{
				shot03.set_damage(i, D);
			}
		}

		protected override void DrawGameObjectsWithShaderInstancing()
		{
			for (int o = 0; o < M_MAX; o++)
			{
				int part_num = 0;
				int tec_num = 0;

				// part_num is the part index within the model. Part 1 draws with technique 0
				// and every other part with technique 1. Parts from index 2 up also receive
				// slide_roll as extra rotation, while parts 0 and 1 get zero.
				foreach (InstancedModelPart part in instancedModel[o].ModelParts)
				{
					// The shared instance arrays grow to the largest MaxInstances seen and are
					// reused across parts and frames.
					if (instanceParam0.Length < part.MaxInstances)
					{
						instanceParam0 = new Vector4[part.MaxInstances];
						instanceParam1 = new Vector4[part.MaxInstances];
						instanceParam2 = new Vector4[part.MaxInstances];
					}
					Effect effect = part.Effect;

					float c = 1;

					if (part_num == 1)
					{
						tec_num = 0;
					}
					else
					{
						tec_num = 1;
					}

					// wave_timer is stored in degrees and converted to radians for the shader.
					effect.Parameters["timer"].SetValue(MathHelper.ToRadians(wave_timer));
					effect.Parameters["add_color"].SetValue(add_color);
					part.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), tec_num);

					// Objects are sent in batches of up to MaxInstances. For example, 5 objects
					// with a limit of 2 draw as 2, 2 and 1.
					for (int w = 0; w < gameObjectCount; )
					{
						int count = Math.Min(gameObjectCount - w, part.MaxInstances);

						for (int k = 0; k < count; )
						{
							instanceParam0[k].X = gameObjects[w].Position.X;
							instanceParam0[k].Y = gameObjects[w].Position.Y;
							instanceParam0[k].Z = gameObjects[w].Position.Z;
							// The W components carry the scale (times c, which is 1) in param0 and
							// a fixed -9 in param1.
							instanceParam0[k].W = gameObjects[w].Scale * c;

							instanceParam1[k].X = gameObjects[w].RotateAxis.X;
							instanceParam1[k].Y = gameObjects[w].RotateAxis.Y;
							instanceParam1[k].Z = gameObjects[w].RotateAxis.Z;
							instanceParam1[k].W = -9;

							if (part_num < 2)
							{
								instanceParam2[k].X = 0;
								instanceParam2[k].Y = 0;
								instanceParam2[k].Z = 0;
							}
							else
							{
								instanceParam2[k].X = MathHelper.ToRadians(slide_roll.X);
								instanceParam2[k].Y = MathHelper.ToRadians(slide_roll.Y);
								instanceParam2[k].Z = MathHelper.ToRadians(slide_roll.Z);

							}

							k++; w++;
						}

						effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
						effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
						effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
						// CommitChanges pushes the new array values to the effect before the batch
						// is drawn.
						effect.CommitChanges();

						part.Draw(count);
					}


					part.End_tec(tec_num);

					part_num++;
				}
			}

		}

	}


}
