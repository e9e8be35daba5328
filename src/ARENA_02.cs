/*
 * Runs a boss enemy that picks a timed attack routine at random and drives three companion shot
 * components from it. Each frame UpdateGameObjects updates the boss, runs the routine for its
 * current action_mode, applies the shared boost_vector drift, and passes position, rotation and
 * time limit to the shot components. Every routine works in degrees on a copy of the rotation and
 * writes it back through roll_convert_set, so routines and the draw code share RotateAxis in
 * radians. Hit checks and shot queries are routed to the shot components. Drawing renders the
 * sword component first, then the body in instanced batches.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;



using InstancePipeline;

namespace jalvaNex
{
	/// <summary>
	/// アリーナ２面ボス
	/// </summary>
	class ARENA_02 : BOSS_01_INC
	{
		/// <summary>
		/// Passed to the base constructor as the model count; mod_name only has slot 0 filled
		/// below.
		/// </summary>
		private const int MOD_MAX = 1;
		private const int s1_max = 2;

		/// <summary>
		/// These three components are created and registered in the constructor and disposed in
		/// Dispose, so they live exactly as long as this boss.
		/// </summary>
		private ARENA_E2_SHOT01 shot01;
		private ARENA_E2_SHOT02 shot02;
		private ARENA_E2_SHOT03 shot03;

		/// <summary>
		/// Holds the last action mode that was forced to 1 because a random pick repeated it.
		/// </summary>
		private int act_mode_flg;
		/// <summary>
		/// Advances 4 degrees per frame and wraps back after 360; the draw pass sends it to the
		/// shader in radians.
		/// </summary>
		private float wave_timer;
		/// <summary>
		/// Only 0 or 1 is ever assigned, through set_sord_flg.
		/// </summary>
		private int sord_flg;
		/// <summary>
		/// Direction sign, +1 or -1, picked at random at the start of action_1 and action_2 and
		/// used for strafing and spin direction.
		/// </summary>
		private float shot02_roll_k;
		/// <summary>
		/// Counts how often mode 1 is picked; every second pick is turned into mode 3.
		/// </summary>
		private float shot01_act_counter;

		private Vector4 def_color = new Vector4(0.1f, 1f, 4f, 1f);//エフェクトの色

		private float HP_def = 5000f;//HPの初期設定数値

		private Vector3 move_act_roll = Vector3.Zero;//移動の時の機体角度
		private Vector3 add_eye_point = Vector3.Zero;

		#region//剣が敵反応したとサーの変数
		private float sord_scale = 1f;
		private Vector3 sord_roll = Vector3.Zero;
		private Vector3 sord_pos = Vector3.Zero;
		private float sord_timer;//剣の変形タイマー
		#endregion

		/// <summary>
		/// Velocity shared by all routines. Kicks are added to it, and UpdateGameObjects adds it to
		/// the position each frame while HP is not negative and decays it by 1 percent.
		/// </summary>
		private Vector3 boost_vector = Vector3.Zero;

		public ARENA_02(int id, Game game, EYE_STATE E, All_effect AL, int Random_Seed)
			: base(game, E, AL, MOD_MAX, Random_Seed)
		{
			// ID_count is handed to each spawned object in set_obj and wraps at 30.
			ID = id;
			ID_count = 0;

			mod_name[0] = "MODEL/ARENA/02/ARENA2";

			shot01 = new ARENA_E2_SHOT01(game, E, AL, Random_Seed);
			// Each shot component is registered with the game so it updates and draws on its own.
			this_game.Components.Add(shot01);
			shot02 = new ARENA_E2_SHOT02(game, E, AL, Random_Seed);
			this_game.Components.Add(shot02);
			shot03 = new ARENA_E2_SHOT03(game, E, AL, Random_Seed);
			this_game.Components.Add(shot03);

			damage = 100f;
			atk_damage = 0f;

			DrawOrder = 21;

			// Counted down by one each frame once the entry routine has finished, and forwarded to
			// shot01 and shot02.
			limit_timer = 7200f;
		}

		protected override void Dispose(bool disposing)
		{
			// The shot components are disposed before the base so they go away together with the
			// boss.
			shot01.Dispose();
			shot02.Dispose();
			shot03.Dispose();

			base.Dispose(disposing);
		}

		#region//基本設定変更操作/////////////////////////////////////////////
		/// <summary>
		/// 回転軸角度をラジアン値　⇔　度数値に変換
		/// </summary>
		/// <param name="i">オブジェクト番号</param>
		/// <param name="R">度数値の角度</param>
		private void roll_convert_set(int i, Vector3 R)
		{
			// RotateAxis is stored in radians, while every action routine computes in degrees and
			// calls this at the end of each frame.
			gameObjects[i].RotateAxis.X = MathHelper.ToRadians(R.X);
			gameObjects[i].RotateAxis.Y = MathHelper.ToRadians(R.Y);
			gameObjects[i].RotateAxis.Z = MathHelper.ToRadians(R.Z);
		}
		private Vector3 roll_convert_deg(int i)
		{
			Vector3 R = Vector3.Zero;
			R.X = MathHelper.ToDegrees(gameObjects[i].RotateAxis.X);
			R.Y = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Y);
			R.Z = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Z);
			return R;
		}

		/// <summary>
		/// Emits one effect at P on even values of act, so calling it every frame gives an effect
		/// every other frame.
		/// </summary>
		private void light(int i, float act, Vector3 P)
		{
			if (act % 2f == 0f)
			{
				all_e.bom_ef_2_enemy.set_obj_4(P, 1, 12f, 5f, -0.2f, Vector3.Zero, def_color);
			}
		}

		public override Vector3 get_add_eye_point()
		{
			return add_eye_point;
		}
		#endregion

		#region//剣の操作//////////////////////////////////////////////////////////////
		/// <summary>
		/// Setting 1 only takes effect from 0, while 0 always resets the flag.
		/// </summary>
		private void set_sord_flg(int x)
		{
			if (x == 1 && sord_flg == 0) sord_flg = 1;
			if (x == 0) sord_flg = 0;
		}
		/// <summary>
		/// Flag 0 shrinks the scale by 10 percent per frame while it is above 0.8 and eases the
		/// roll 5 percent of the way toward (-120,0,0) each frame. Flag 1 counts sord_timer up to
		/// 100, grows the scale 5 percent per frame until it is clamped at 1.2, and decays roll and
		/// position toward zero.
		/// </summary>
		private void sord_action(Vector3 R)
		{
			if (sord_flg == 0)
			{
				if (sord_scale > 0.8f) sord_scale *= 0.9f;
				sord_roll -= new Vector3(-120f, 0f, 0f);
				sord_roll *= 0.95f;
				sord_roll += new Vector3(-120f, 0f, 0f);
			}
			else
			{
				sord_timer++;
				if (sord_timer > 100f) sord_timer = 100f;
				if (sord_scale < 1.2f) sord_scale *= 1.05f;
				else sord_scale = 1.2f;
				
				sord_roll *= 0.85f;
				sord_pos *= 0.85f;
			}
		}
		#endregion

		/// <summary>
		/// Entry routine for mode 0. dead_timer stays above zero until act passes 240, which blocks
		/// damage and the limit countdown until then.
		/// </summary>
		private void action_0(int i, float act)
		{
			Vector3 d_roll = roll_convert_deg(i);

			gameObjects[i].dead_timer++;
			if (act < 120f)
			{
				// Subtracting the target, scaling and adding it back moves a value 5 percent of
				// the remaining distance per frame. Starting at 0, Z becomes 9, then about 17.5,
				// approaching 180.
				d_roll -= new Vector3(0f, 0f, 180f);
				d_roll *= 0.95f;
				d_roll += new Vector3(0f, 0f, 180f);

				shot_motion_update(i, 1f);
				gameObjects[i].eye_roll += 10f;

				// Subtracting -5 adds 5, so Y becomes (Y+5)*0.98-5 and eases toward -5.
				gameObjects[i].Position.Y -= -5f;
				gameObjects[i].Position.Y *= 0.98f;
				gameObjects[i].Position.Y += -5f;
			}
			else if(act < 150f)
			{
				//落下の予兆を敵機の動きで表現
				gameObjects[i].Position.Y -= 5f;
				// Same easing, now toward +5 at 5 percent per frame, for act 120 to 149.
				gameObjects[i].Position.Y *= 0.95f;
				gameObjects[i].Position.Y += 5f;

				
			}
			// One-frame burst at act 150 with two rings of growing size and a wave.
			if (act == 150f)
			{
				for (int l = 1; l < 3; l++)
				{
					all_e.bom_ef_2_enemy.set_obj_4(gameObjects[i].Position, 1, 30 * l, 7f * l, 0.2f * l, Vector3.Zero, def_color);
				}
				all_e.bom_ef_3_enemy.set_obj(gameObjects[i].Position, 90, 10, 0.5f, def_color);
				all_e.wave.set_obj(gameObjects[i].Position, 60, 6f, 0.3f, new Vector4(0.2f, 1f, 1f, 1f));

				// rnd.Next(-1,1) gives -1 or 0 and the 0 is replaced by 1, so X is ±1.
				// rnd.Next(-2,1) gives -2..0, so Y is -0.5, -0.25 or 0 before the 0.85 scale. The
				// kick is then rotated into the boss's facing.
				Vector3 add_v = new Vector3(rnd.Next(-1, 1), rnd.Next(-2, 1) * 0.25f, 0f);
				if (add_v.X == 0f) add_v.X = 1f;
				add_v *= 0.85f;
				add_v = Vector3.Transform(add_v, Matrix.CreateRotationZ(MathHelper.ToRadians(d_roll.Z)));
				boost_vector += add_v;
			}
			
			
			// From act 150 on, three homing passes per frame turn the boss toward target_pos.
			if (act >= 150f)
			{
				for (int l = 0; l < 3; l++)
				{
					d_roll = all_e.homing(gameObjects[i].Position, d_roll, target_pos, 2f);
				}
			}
			roll_convert_set(i, d_roll);

			// Ending the routine also zeroes dead_timer, which opens the boss to hit_damage and
			// starts the limit_timer countdown.
			if (act > 240f)
			{
				gameObjects[i].action_flg = false;
				gameObjects[i].dead_timer = 0f;
			}
		}
		/// <summary>
		/// Spawns two exhaust particles placed 5 units behind the boss at ±45 degrees off its
		/// facing, both drifting backward at 0.3 along that facing.
		/// </summary>
		private void boost_effect(int i, Vector3 R)
		{
			Vector3 add_v = new Vector3(0f, -3f * 0.1f, 0f);
			add_v = Vector3.Transform(add_v, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));

			for (int l = -1; l < 2; l += 2)
			{
				Vector3 add_P = new Vector3(0f, -5f, 0f);
				add_P = Vector3.Transform(add_P, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z + 45 * l)));
				all_e.bom_ef_enemy.set_obj_4(gameObjects[i].Position + add_P, 1, 30f, 1f * 4, -0.025f, add_v, new Vector4(1f, 0.5f, 0f, 0.8f));
			}

		}
		/// <summary>
		/// Sword dash routine, mode 1, ends after act 210. Act 0 to 5 also falls into the homing
		/// branch, because the first range starts above 5.
		/// </summary>
		private void action_1(int i, float act)
		{
			Vector3 d_roll = roll_convert_deg(i);
			// The attack trigger is cleared every frame, so setting it at act 155 lasts exactly
			// one frame.
			shot03.set_CPU_atk(0f);
			//テイハン　２変形
			if (act == 2f)
			{
				if (rnd.Next(0, 2) == 0) shot02_roll_k = 1f;
				else shot02_roll_k = -1f;
			}

			if (act > 5f && act < 65f)
			{
				set_sord_flg(1);
				
				shot03.set_selected_flg(true);

				// Spins 6 degrees per frame in the chosen direction, one full turn over the 60
				// frames of this phase.
				d_roll.Z += 6f * shot02_roll_k;

			}
			else if (act < 150f)
			{
				for (int l = 0; l < 5; l++) d_roll = all_e.homing(gameObjects[i].Position, d_roll, target_pos, 1.5f);
				// Strafes sideways in the chosen direction with a slight forward push, 20 percent
				// faster when get_hard returns 1.
				Vector3 add_v = new Vector3(1f * shot02_roll_k, 0.2f, 0f);
				if (all_e.get_hard() == 1f) add_v *= 1.2f;

				add_v = Vector3.Transform(add_v, Matrix.CreateRotationZ(MathHelper.ToRadians(d_roll.Z)));
				gameObjects[i].Position += add_v;

				if (act % 2f == 0f) boost_effect(i, d_roll);
			}
			else if (act < 180f)
			{
				if (act == 155f) shot03.set_CPU_atk(1f);
				// Half of the time the timer jumps back to 120, which repeats part of the strafe
				// phase and the charge at 155.
				if (act == 170f && rnd.Next(0, 2) == 0) gameObjects[i].action_timer = 120f;

				boost_effect(i, d_roll);

				Vector3 add_v = new Vector3(0f, 1f, 0f);
				add_v = Vector3.Transform(add_v, Matrix.CreateRotationZ(MathHelper.ToRadians(d_roll.Z)));
				gameObjects[i].Position += add_v;
			}
			else
			{
				set_sord_flg(0);
				for (int l = 0; l < 5; l++) d_roll = all_e.homing(gameObjects[i].Position, d_roll, target_pos, 1.5f);
				// Drifts opposite to the strafe direction while the sword retracts.
				Vector3 add_v = new Vector3(0.2f * -shot02_roll_k, 0.2f, 0f);
				add_v = Vector3.Transform(add_v, Matrix.CreateRotationZ(MathHelper.ToRadians(d_roll.Z)));
				gameObjects[i].Position += add_v;
			}

			roll_convert_set(i, d_roll);

			if (act > 210f)
			{
				set_sord_flg(0);
				shot03.set_selected_flg(false);
				gameObjects[i].action_flg = false;
			}
		}
		/// <summary>
		/// Mode 2 stream of shot01 bullets, ends after act 300. Firing happens every kan_f frames
		/// after act 45 and before act 240.
		/// </summary>
		private void action_2(int i, float act)
		{
			Vector3 d_roll = roll_convert_deg(i);

			if (act == 5f)
			{
				set_sord_flg(0);
				shot03.set_selected_flg(false);

				if (rnd.Next(0, 2) == 0) shot02_roll_k = 1f;
				else shot02_roll_k = -1f;
			}

			if (act > 5f && act < 240f)
			{
				if (act == 8f)
				{
					// One backward kick at act 8: 0.2, or 0.3 when get_hard returns 1.
					Vector3 add_v = new Vector3(0f, -1f, 0f);
					add_v *= 0.2f;
					if (all_e.get_hard() == 1f) add_v *= 1.5f;

					add_v = Vector3.Transform(add_v, Matrix.CreateRotationZ(MathHelper.ToRadians(d_roll.Z)));
					boost_vector += add_v;
				}

				if (act % 90f == 0f)
				{
					Vector3 add_v = new Vector3(rnd.Next(-1, 1), rnd.Next(0, 1) * 0.2f, 0f);
					if (add_v.X == 0f) add_v.X = 1f;
					add_v *= 0.2f;
					if (all_e.get_hard() == 1f) add_v *= 1.25f;

					add_v = Vector3.Transform(add_v, Matrix.CreateRotationZ(MathHelper.ToRadians(d_roll.Z)));
					boost_vector += add_v;
				}

				float kan_f = 15f;
				Vector3 add_roll_r = Vector3.Zero;
				// When get_hard returns 1, shots fire every 10 instead of 15 frames, each with a
				// random Z spread of -10 to +10 degrees.
				if (all_e.get_hard() == 1f)
				{
					add_roll_r.Z = rnd.Next(-10, 11);
					kan_f = 10f;
				}

				if (act > 45f && act % kan_f == 0f)
				{
					Vector3 add_v = new Vector3(0f, 2f, 0f);
					add_v = Vector3.Transform(add_v, Matrix.CreateRotationZ(MathHelper.ToRadians(d_roll.Z)));
					shot01.set_obj(gameObjects[i].Position + add_v, d_roll + add_roll_r);
				}
				for (int l = 0; l < 5; l++) d_roll = all_e.homing(gameObjects[i].Position, d_roll, target_pos, 1.5f);
			}

			roll_convert_set(i, d_roll);

			if (act > 300f)
			{
				gameObjects[i].action_flg = false;
			}
		}
		/// <summary>
		/// Mode 3 volley of shot02 bullets, ends after act 130; homing at rate 1 runs for the whole
		/// routine.
		/// </summary>
		private void action_3(int i, float act)
		{
			Vector3 d_roll = roll_convert_deg(i);

			if (act == 5f)
			{
				set_sord_flg(0);
				shot03.set_selected_flg(false);
			}

			if (act > 5f && act < 100f)
			{
				if (act % 30f == 0f)
				{
					// Every 30 frames a random kick with X of -1, 0 or 1 and Y of 0 or 0.5, scaled
					// by 0.4 and by 1.25 more on hard.
					Vector3 add_v = new Vector3(rnd.Next(-1, 2), rnd.Next(0, 2) * 0.5f, 0f);
					add_v *= 0.4f;
					if (all_e.get_hard() == 1f) add_v *= 1.25f;

					add_v = Vector3.Transform(add_v, Matrix.CreateRotationZ(MathHelper.ToRadians(d_roll.Z)));
					boost_vector += add_v;
				}

				float kan_f = 12f;
				if (all_e.get_hard() == 1f) kan_f = 10f;

				if (act % kan_f == 0f)
				{
					// x in -2..2 picks one of five directions 30 degrees apart. The bullet starts
					// 2 units behind the boss, and 180 degrees is subtracted from its heading.
					float x = rnd.Next(-2, 3);
					Vector3 add_v = new Vector3(0f, -2f, 0f);
					add_v = Vector3.Transform(add_v, Matrix.CreateRotationZ(MathHelper.ToRadians(d_roll.Z + x * 30f)));
					shot02.set_obj(gameObjects[i].Position + add_v, d_roll + new Vector3(0f, 0f, -180f + x * 30f));
				}
			}
			for (int l = 0; l < 5; l++) d_roll = all_e.homing(gameObjects[i].Position, d_roll, target_pos, 1f);


			roll_convert_set(i, d_roll);

			if (act > 130f)
			{
				gameObjects[i].action_flg = false;
			}
		}

		/// <summary>
		/// Mode 6 exit sequence. return_action_flg counts its frames, and map_eye_move stops moving
		/// the camera point after 120 of them.
		/// </summary>
		private void action_6(int i, float act)
		{
			return_action_flg++;
			Vector3 d_roll = roll_convert_deg(i);

			// Y and Z rotation decay 6 percent per frame toward level.
			d_roll.Z *= 0.94f;
			d_roll.Y *= 0.94f;

			float act_f_0 = 60f, act_f_1 = act_f_0 + 120f;

			if (act < act_f_0)
			{
				// For the first 60 frames the position eases 2 percent per frame toward the eye
				// position in X and Y.
				Vector3 add_v = eye.get_eye_pos();
				add_v.Z = 0f;
				gameObjects[i].Position -= add_v;
				gameObjects[i].Position *= 0.98f;
				gameObjects[i].Position += add_v;
			}
			else if (act < act_f_1)
			{
				Vector3 add_v = new Vector3(0f, 1f, 0f);
				add_v = Vector3.Transform(add_v, Matrix.CreateRotationZ(MathHelper.ToRadians(rnd.Next(-180, 180))));
				gameObjects[i].Position += add_v * (float)rnd.NextDouble();

				if (act % 2f == 0f) boost_effect(i, d_roll);

				// Sound 6 plays on the last frame of the shaking phase (act 179), and sound 7
				// plays on the first frame of the launch (act 180).
				if (act == act_f_1 - 1f) all_e.se.play_se_bom(6);
			}
			else
			{
				if (act == act_f_1) all_e.se.play_se_bom(7);

				boost_effect(i, d_roll);

				// After act 180 the boss flies 2.5 units per frame along its facing.
				Vector3 add_v = new Vector3(0f, 2.5f, 0f);
				add_v = Vector3.Transform(add_v, Matrix.CreateRotationZ(MathHelper.ToRadians(d_roll.Z)));
				gameObjects[i].Position += add_v;
			}

			roll_convert_set(i, d_roll);

		}
		/// <summary>
		/// Mode 7 destruction sequence, entered from UpdateGameObjects when HP drops below zero.
		/// After 460 frames it sets dead_flg 4 and removes the sword part.
		/// </summary>
		private void action_7(int i, float act)
		{
			Vector3 d_roll = roll_convert_deg(i);
			gameObjects[i].dead_timer++;

			// At act 10 the live shots are cleared and the sword is reset.
			if (act == 10f)
			{
				void_shots(i);
				set_sord_flg(0);
				shot03.set_selected_flg(false);
			}

			if (act < 180f + 240f + 40f)
			{
				// Small item drops and blasts every 8 frames, and a larger burst every 30 frames,
				// at random offsets around the boss.
				if (act % 8f == 0)
				{
					Vector3 add_p = new Vector3(0f, (float)rnd.NextDouble() * 8f, 0f);
					add_p = Vector3.Transform(add_p, Matrix.CreateRotationZ(MathHelper.ToRadians((float)rnd.NextDouble() - 0.5f) * 360f));

					all_e.item.set_obj(gameObjects[i].Position + add_p, 2, def_color * 1.5f, 2.0f, 1.25f, 180f);
					all_e.bom_ef_2.set_obj(gameObjects[i].Position + add_p, 2, 3, new Vector4(1f, 0.4f, 0.1f, 1f));
					all_e.se.play_se_bom(4);
				}
				if (act % 30 == 0)
				{
					Vector3 add_p = new Vector3(0f, (float)rnd.NextDouble() * 10f, 0f);
					add_p = Vector3.Transform(add_p, Matrix.CreateRotationZ(MathHelper.ToRadians((float)rnd.NextDouble() - 0.5f) * 360f));


					all_e.item.set_obj(gameObjects[i].Position + add_p, 10, def_color * 1.5f, 2.0f, 1.25f, 180f);
					all_e.bom_ef_2.set_obj(gameObjects[i].Position + add_p, 5, 3, new Vector4(1f, 0.4f, 0.1f, 1f));
					all_e.bom_ef_3.set_obj(gameObjects[i].Position + add_p, 30, 2, 0.4f, def_color);
					all_e.se.play_se_bom(1);
				}

				d_roll.X -= 0.15f;
				d_roll.Y += 0.1f;
			}
			if (act > 180f + 240f + 40f)
			{
				gameObjects[i].dead_flg = 4;
				shot03.void_part();
			}
			roll_convert_set(i, d_roll);

		}
		private void void_shots(int i)
		{
			shot01.void_shot();
			shot02.void_shot();
		}

		/// <summary>
		/// Places the camera point halfway between the target and the boss and raises Z by L =
		/// (distance - 25) * 2, clamped to 0..50. A distance of 40 gives L = 30.
		/// </summary>
		private void map_eye_move(int i)
		{
			if (return_action_flg < 120f)
			{
				Vector3 jouge_roll = gameObjects[i].Position - target_pos;
				float L = (jouge_roll.Length() - 25f)*2f;

				if (L < 0f) L = 0f;
				if (L > 50f) L = 50f;
				add_eye_point = new Vector3(0f, 0f, L);
				add_eye_point += target_pos + jouge_roll * 0.5f;
			}
		}
		protected override void UpdateGameObjects()
		{
			// Read from object 0 before the loop, so the sword and shot03 get the rotation from
			// the previous frame's write.
			Vector3 d_roll = roll_convert_deg(0);
			wave_timer+=4f;
			if (wave_timer > 360f) wave_timer -= 360f;

			#region//ゲームオブジェクトの動作設定
			// i only advances when Update returns true, so after a removal the same index is
			// examined again.
			for (int i = 0; i < gameObjectCount; )
			{
				if (gameObjects[i].Update(lost_range, eye))
				{
					all_e.set_boss_HP(gameObjects[i].HP);
					all_e.set_boss_HP_MAX(HP_def);
					
					// dead_flg below 2 lets the death switch happen once. dead_flg becomes 3 and
					// mode 7 starts with a fresh timer.
					if(gameObjects[i].HP < 0f && gameObjects[i].dead_flg < 2) 
					{
						gameObjects[i].dead_flg = 3;
						gameObjects[i].action_mode = 7;
						gameObjects[i].action_flg = true;
						gameObjects[i].action_timer = 0f;
					}//撃破処理に移行

					sord_action(d_roll);
					map_eye_move(i);
					//ここまで全機体共通処理


					//通常処理
					if (!gameObjects[i].action_flg)
					{
						// Picks 0..2 for modes 1, 2 or 3.
						int act_r = rnd.Next(0, 3);
						switch (act_r)
						{
							case 0: gameObjects[i].action_mode = 1; break;
							case 1: gameObjects[i].action_mode = 2; break;
							default: gameObjects[i].action_mode = 3; break;
						}
						// Picking the same mode as act_mode_flg forces mode 1 and stores 1 there.
						if (act_mode_flg == gameObjects[i].action_mode)
						{
							//回避
							gameObjects[i].action_mode = 1;
							act_mode_flg = gameObjects[i].action_mode;
						}
						// Every second selection of mode 1 is changed to mode 3, and the counter
						// resets.
						if (gameObjects[i].action_mode == 1)
						{
							shot01_act_counter++;
							if (shot01_act_counter > 1f)
							{
								shot01_act_counter = 0f;

								gameObjects[i].action_mode = 3;
							}
						}

						// A pending return overrides any pick with mode 6.
						if (return_flg) gameObjects[i].action_mode = 6;

						gameObjects[i].action_flg = true;
						gameObjects[i].action_timer = 0f;
					}
					else if (gameObjects[i].HP >= 0f && return_flg && gameObjects[i].action_mode != 6) gameObjects[i].action_flg = false;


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
					else if (gameObjects[i].action_mode == 6)
					{
						action_6(i, act);
					}
					else if (gameObjects[i].action_mode == 7)
					{
						action_7(i, act);
					}

					// The time limit only counts down after the entry routine has zeroed
					// dead_timer.
					if (gameObjects[i].dead_timer == 0f) limit_timer--;

					if (gameObjects[i].HP >= 0f)
					{
						// Drift from boost_vector applies only while HP is not negative. With 1
						// percent decay per frame, a kick keeps about 37 percent of its size after
						// 100 frames.
						Vector3 add_v = boost_vector;
						gameObjects[i].Position += add_v;
						boost_vector *= 0.99f;
					}
					
					// Shot components receive the current limit, positions and rotation every
					// frame the boss updates.
					shot01.set_limit_timer(limit_timer);
					shot02.set_limit_timer(limit_timer);
					shot02.set_target_pos(target_pos);
					shot02.set_jiki_pos(gameObjects[i].Position);

					shot03.set_jiki_state(gameObjects[i].Position, d_roll);


					i++;
				}
				else
				{
					// Score, items and the large blast are only given when the object left with
					// negative HP.
					if (gameObjects[i].HP < 0f)
					{
						set_bom(i);

						all_e.item.set_obj(gameObjects[i].Position, 108, def_color * 1.5f, 2.5f, 1.5f, 180f);
						all_e.add_score(50000f);
						all_e.se.play_se_bom(1);
					}

					void_shots(i);
					shot03.void_part();
					void_obj(i);
				}

				
			}
			// Trims the active count down to targetObjectCount.
			if (targetObjectCount < gameObjectCount) gameObjectCount = targetObjectCount;
			#endregion
		}

		/// <summary>
		/// stm 1 raises shot_motion by 4 up to 100, reaching it from 0 in 25 frames. Any other
		/// value lowers it by 2 down to 0.
		/// </summary>
		private void shot_motion_update(int i, float stm)
		{
			if (stm == 1f)
			{
				if (gameObjects[i].shot_motion < 100f) gameObjects[i].shot_motion += 4f * 1;
				else gameObjects[i].shot_motion = 100f;
			}
			else
			{
				if (gameObjects[i].shot_motion > 0f) gameObjects[i].shot_motion -= 2f;
				else gameObjects[i].shot_motion = 0f;
			}
		}

		private void back_motion_update(int i, float stm)
		{
			if (stm == 1f)
			{
				if (gameObjects[i].back_motion < 100f) gameObjects[i].back_motion += 4f * 1;
				else gameObjects[i].back_motion = 100f;
			}
			else
			{
				if (gameObjects[i].back_motion > 0f) gameObjects[i].back_motion -= 2f;
				else gameObjects[i].back_motion = 0f;
			}
		}

		public override void set_bom(int i)
		{
			base.set_bom(i);
			all_e.bom_ef_3.set_obj(gameObjects[i].Position, 120f, 4f, 0.3f, new Vector4(1f, 0.4f, 0f, 1f));
		}


		#region//impツールのモーションの色々
		/// <summary>
		/// Spawns only while the count is below targetObjectCount, but the sword part is placed at
		/// P either way.
		/// </summary>
		public override void set_obj(Vector3 P, int act)
		{
			if (gameObjectCount < targetObjectCount)
			{
				Vector3 R = new Vector3(0f, 0.23f, 0);
				Vector4 dece = new Vector4(0f, 0f, 180, 0f);
				Vector3 by_v = new Vector3(0, 0, ((float)rnd.NextDouble() - 0.5f) * 5f);
				// Spawns with scale 2.5 and a random Z spin speed between -2.5 and 2.5.
				gameObjects[gameObjectCount++].set_obj(P, 2.5f, R, dece, by_v, new Vector4(1f, 1f, 1f, 1f), ID_count++);
				
				if (ID_count >= 30) ID_count = 0;

				gameObjects[gameObjectCount - 1].action_mode = act;

				// HP starts at HP_def, which is also reported as the boss maximum each frame.
				gameObjects[gameObjectCount - 1].set_HP(HP_def);

				//当たり判定情報
				gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(3f, 0f, 0f, 10520.7f));

				// dead_timer of 1 marks the entry phase. hit_check and the damage methods ignore
				// the boss until action_0 resets it to 0.
				gameObjects[gameObjectCount - 1].dead_timer = 1f;
			}
			shot03.set_part(P, new Vector3(0f, 0f, 180f));
		}
		#endregion

		#region//当たり判定///////////////////////////////
		//自機からの当たり判定
		public override float hit_check(Vector3 P, Vector4 H, float D)
		{
			// While object 0 is still in its entry phase, the player takes no hits. Otherwise
			// damage from all three shot components is summed.
			if (gameObjects[0].dead_timer > 0f) return 0f;
			float re = 0f;
			re += shot01.hit_check_damage(P, H, D);
			re += shot02.hit_check_damage(P, H, D);
			re += shot03.hit_check(P, H, D);
			
			return re;
		}
		public override void hit_damage(int i, float d)
		{
			if (return_flg) d = 0f;
			// Normal hits deal 65 percent and bomb hits 30 percent. Both deal nothing during a
			// return or before the entry routine ends.
			if (gameObjects[i].dead_timer == 0f) gameObjects[i].add_HP(-d * 0.65f);
		}
		public override void hit_bom_damage(int i, float d)
		{
			if (return_flg) d = 0f;
			if (gameObjects[i].dead_timer == 0f) gameObjects[i].add_HP(-d * 0.30f);
		}
		public override Vector4 get_resist(int i)
		{
			// ff shrinks the first and third resistance values as get_hard grows. A value of 1
			// gives (0.75, 0.8, 0.3, 1).
			float ff = 1f - all_e.get_hard() * 0.25f;
			return new Vector4(1f * ff, 0.8f, 0.4f * ff, 1f);
		}
		#endregion

		#region//敵自身の攻撃
		//攻撃タイプ
		public override int get_shot_type()
		{
			return 2;
		}
		//最大値
		public override int get_shot_max(int sn)
		{
			// Shot index 0 maps to shot01 and 1 to shot02. Any other index reports no shots, so
			// shot03 is not exposed through these queries.
			if (sn == 0) return shot01.get_max();
			else if(sn == 1) return shot02.get_max();
			else return 0;
		}
		//弾情報
		public override Vector3 get_shot_pos(int sn, int i)
		{
			if (sn == 0) return shot01.get_pos(i);
			else if (sn == 1) return shot02.get_pos(i);
			else return Vector3.Zero;
		}
		public override Vector4 get_shot_hit_size(int sn, int i)
		{
			if (sn == 0) return shot01.get_hit_size(i);
			else if (sn == 1) return shot02.get_hit_size(i);
			else return Vector4.Zero;
		}
		public override float get_shot_damage(int sn, int i)
		{
			if (sn == 0) return shot01.get_damage(i);
			else if (sn == 1) return shot02.get_damage(i);
			else return 0;
		}
		public override void hit_shot_damage(int sn, int i, float D)
		{
			// Damage to shot01 bullets is halved; shot02 bullets take it in full.
			if (sn == 0) shot01.set_damage(i, D * 0.5f);
			if (sn == 1) shot02.set_damage(i, D);
		}
		#endregion

		#region//描写////////////////////////////////

		protected override void DrawGameObjectsWithShaderInstancing()
		{
			//剣（インスタンシング）
			shot03.draw_sub();
			
			//本体
			for (int j = 0; j < M_MAX; j++)
			{
				// part_j selects the shader technique. The part counter type sets it to 0 for
				// parts 1, 3, 5 and 7 and to 1 for every other part.
				int part_j = 0;
				int type = 0;

				foreach (InstancedModelPart mp in instancedModel[j].ModelParts)
				{
					//インスタンシング初期化
					if (instanceParam0.Length < mp.MaxInstances)
					{
						// Instance arrays only grow, to the largest MaxInstances seen, and are
						// reused across parts.
						instanceParam0 = new Vector4[mp.MaxInstances];
						instanceParam1 = new Vector4[mp.MaxInstances];
						instanceParam2 = new Vector4[mp.MaxInstances];
					}
					//シェーダーから描写設定
					Effect effect_mp = mp.Effect;

					float s = 1f;

					if (type == 1 || type == 3 || type == 5 || type == 7) part_j = 0;
					else part_j = 1;
					

					//飛び散るビームの設定
					Vector3 kasan_P = Vector3.Zero;
					// These offsets stay at zero and scale 1, so instances are drawn exactly at
					// each object's transform.
					Vector3 kasan_R = Vector3.Zero;
					float kasan_S = 1f;

					effect_mp.Parameters["timer"].SetValue(MathHelper.ToRadians(wave_timer));

					mp.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), part_j);
					for (int i = 0; i < gameObjectCount; )
					{
						// Objects are drawn in batches of at most MaxInstances. With 5 objects and
						// a limit of 2, batches hold 2, 2 and 1.
						int obj_num = Math.Min(gameObjectCount - i, mp.MaxInstances);

						for (int k = 0; k < obj_num; k++)
						{
							instanceParam0[k].X = gameObjects[i].Position.X + kasan_P.X;
							instanceParam0[k].Y = gameObjects[i].Position.Y + kasan_P.Y;
							instanceParam0[k].Z = gameObjects[i].Position.Z + kasan_P.Z;
							instanceParam0[k].W = gameObjects[i].Scale * s * kasan_S;

							instanceParam1[k].X = gameObjects[i].RotateAxis.X + kasan_R.X;
							instanceParam1[k].Y = gameObjects[i].RotateAxis.Y;
							instanceParam1[k].Z = gameObjects[i].RotateAxis.Z;
							instanceParam1[k].W = gameObjects[i].Rotation;

							instanceParam2[k].X = gameObjects[i].color.X;
							instanceParam2[k].Y = gameObjects[i].color.Y;
							instanceParam2[k].Z = gameObjects[i].color.Z;
							
							i++;
						}
						effect_mp.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
						effect_mp.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
						effect_mp.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
						effect_mp.CommitChanges();
						mp.Draw(obj_num);
					}
					mp.End_tec(part_j);

					type++;
				}
			}
		}
		#endregion

	}
}
