/*
 * Runs stage one as a script keyed to a frame counter. The constructor builds the scrolling tile
 * map, the enemy pools, the boss and the arena, and hands them to the game's component list. Each
 * Update first scrolls the map and spawns a row of tiles whenever enough scroll has built up.
 * Then, unless hit stop is on, it advances stage_timer and fires camera moves, sounds, texts and
 * spawns at offsets summed into constant_timer. An optional arena, offered when get_no_miss_flg is
 * true, holds stage_timer still while it runs, and collision checks close each update while
 * change_flg is 0.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace jalvaNex
{
	/// <summary>
	/// STAGE1
	/// </summary>
	class STAGE_01:STAGE_BASE
	{
		Stage01map map;
		enemy_01 e_01;
		enemy_02 e_02;
		enemy_03 e_03;
		st2_enemy_03 e_04;

		//boss
		boss_01 boss;

		//ARENA
		ARENA_01 arena;

		/// <summary>
		/// Nothing in this class assigns it, so it stays 0 and is passed as the second argument of
		/// the e_03, arena and boss set_obj calls.
		/// </summary>
		int debug_x;

		/// <summary>
		/// Creates the map, the four enemy pools, the boss and the arena with the same camera,
		/// effects and seed, and adds each to the game's Components so the framework runs them
		/// beside the stage.
		/// </summary>
		public STAGE_01(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
			: base(game, E, AL, Random_Seed)
		{
			map = new Stage01map(game, E, AL, Random_Seed);
			this_game.Components.Add(map);
			e_01 = new enemy_01(100, game, E, AL, Random_Seed);
			this_game.Components.Add(e_01);
			e_02 = new enemy_02(200, game, E, AL, Random_Seed);
			this_game.Components.Add(e_02);
			e_03 = new enemy_03(300, game, E, AL, Random_Seed);
			this_game.Components.Add(e_03);
			e_04 = new st2_enemy_03(500, game, E, AL, Random_Seed);
			this_game.Components.Add(e_04);

			boss = new boss_01(400, game, E, AL, Random_Seed);
			this_game.Components.Add(boss);

			arena = new ARENA_01(500, game, E, AL, Random_Seed);
			this_game.Components.Add(arena);

			all_e.st_tex.set_stage_num(1);

			// Starting at -10 delays the script, so music starts 40 counted updates in, when
			// stage_timer reaches 30.
			stage_timer = -10;
		}

		/// <summary>
		/// Disposes each child component this stage created, then the base class.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			e_01.Dispose();
			e_02.Dispose();
			e_03.Dispose();
			e_04.Dispose();

			boss.Dispose();

			arena.Dispose();

			map.Dispose();

			base.Dispose(disposing);
		}

		/// <summary>
		/// 0 before the boss, 1 once it spawns, 2 after get_boss_dead_flg reports true;
		/// ALL_HIT_CHECK switches from the enemy pools to the boss once this leaves 0.
		/// </summary>
		int boss_flg = 0;
		int boss_dead_timer;

		/// <summary>
		/// Arena state: 0 not offered, 1 announced, 2 fighting, 3 leaving, 4 finished; states 1 to
		/// 3 hold stage_timer still.
		/// </summary>
		int arena_flg = 0;
		/// <summary>
		/// Counts updates in states 1 and 3; it is reset to 0 when state 2 begins.
		/// </summary>
		float arena_timer = 0f;

		public override void Update(GameTime gameTime)
		{
			// Scrolling runs before the hit-stop check, so the background keeps moving during hit
			// stop.
			map_timer++;
			float map_speed = 0.5f;
			MAP_V += map_speed;
			map.UpdateGameObjects(-map_speed);
			float obj_size = 42;

			// First update only: runs 600 scroll steps of 0.5, 300 units in all, so about seven
			// rows (300 / 42) are spawned before play starts.
			if (map_initialize_flg == false)
			{
				map_initialize_flg = true;
				for (int A = 0; A < 600; A++)
				{
					MAP_V += map_speed;
					map.UpdateGameObjects(-map_speed);
					if (MAP_V >= obj_size)
					{
						float w = obj_size;
						float h = obj_size;
						int row_num = (int)(30 / (obj_size / 10));
						int col_num = (int)(20 / (obj_size / 10));
						float yazi_and = 0;
						// One row in three gets a z rotation of 90 or -90, each with even odds;
						// the other rows get 0.
						if (rnd.Next(0, 3) == 0)
						{
							if (rnd.Next(0, 2) == 0)
							{
								yazi_and = 90;
							}
							else
							{
								yazi_and = -90;
							}
						}
						for (int i = 0; i < col_num; i++)
						{
							map.set_obj(new Vector3(w * 0.5f - w * (col_num / 2) + w * i, h * (row_num / 2) + (obj_size - MAP_V), 0), obj_size / 10, new Vector4(0, 0, yazi_and, 0), new Vector3(0, 0, 0));
						}
						MAP_V -= obj_size;
					}
				}
			}

			// A row spawns each time 42 units of scroll build up, which at 0.5 per frame is every
			// 84 frames. col_num is (int)(20/4.2) = 4 tiles at x = -63, -21, 21, 63. row_num is
			// (int)(30/4.2) = 7, so y starts at 42*3 = 126, lowered by any overshoot past 42.
			// Subtracting rather than zeroing MAP_V keeps that overshoot, so rows stay 42 apart.
			if (MAP_V >= obj_size)
			{
				float w = obj_size;
				float h = obj_size;
				int row_num = (int)(30 / (obj_size / 10));
				int col_num = (int)(20 / (obj_size / 10));
				float yazi_and = 0;
				if (rnd.Next(0, 3) == 0)
				{
					if (rnd.Next(0, 2) == 0)
					{
						yazi_and = 90;
					}
					else
					{
						yazi_and = -90;
					}
				}
				for (int i = 0; i < col_num; i++)
				{
					map.set_obj(new Vector3(w * 0.5f - w * (col_num / 2) + w * i, h * (row_num / 2) + (obj_size - MAP_V), 0), obj_size / 10, new Vector4(0, 0, yazi_and, 0), new Vector3(0, 0, 0));
				}
				MAP_V -= obj_size;
			}
			//ヒットストップならポーズ
			if (all_e.get_slow(0) == true)
			{
				return_end();
				if (change_flg == 0)
				{
					all_e.hit_stop_update();
					all_e.item.set_target_pos(jiki.get_pos(0));
					all_e.target.re_set();
					ALL_HIT_CHECK();
					//SE
					all_e.se.timer_update();
				}
				return;
			}
			// Every event below compares stage_timer with constant_timer, a running offset each
			// section adds to, so lengthening one section shifts all later ones; == checks fire on
			// a single update.
			stage_timer++;
			int constant_timer = 0;
			int time;
			//ステージスタートタイマー
			constant_timer = 360;
			if (stage_timer == 30)
			{
				music_flg = 1;//曲スタート
			}
			// Camera moves at 240, intro texts appear at 330 and 360, and voice 1 with its text at
			// 495.
			if (stage_timer == constant_timer - 120)
			{
				map.set_target_eye_pos(new Vector3(0, 0, -10), 0.99f);
				map.set_target_eye_point(new Vector3(0, 10, 0), 0.99f);
			}
			if (stage_timer == constant_timer - 30)
			{
				all_e.st_tex.set_text_flg(1, 170, new Vector3(180, 140, 0), new Vector3(0, 0, 0), Vector3.One, Vector4.One, new Vector4(0, 0, 400, 100));
			}
			if (stage_timer == constant_timer)
			{
				all_e.st_tex.set_text_flg(1, 140, new Vector3(450, 380, 0), new Vector3(0, 0, 0), Vector3.One, Vector4.One, new Vector4(0, 200, 400, 200));//スタート！！
			}
			if (stage_timer == constant_timer + 135)//ゆっくり
			{
				all_e.se.play_se_voice(1);
				all_e.st_tex.set_text_flg(1, 120, new Vector3(320, 240, 0), new Vector3(0, 0, 0), Vector3.One, Vector4.One, new Vector4(0, 100, 400, 100));
			}
			//East1
			constant_timer += 285;
			// East1 begins at 645 (360 + 285).
			if (stage_timer == constant_timer)
			{
				map.set_target_eye_pos(new Vector3(10, 0, -10), 0.99f);
				map.set_target_eye_point(new Vector3(0, 10, 0), 0.99f);
			}
			time = 80;
			// Inclusive window of 4 × 80: e_02 spawns at offsets 0, 80, 160, 240 and 320, five in
			// all, from 645 to 965.
			if (stage_timer >= constant_timer && stage_timer <= constant_timer + (time * 4))
			{
				if ((stage_timer - constant_timer) % time == 0)
				{
					e_02.set_obj(new Vector3(15, eyes.get_sand_box(2, 1f), 0), 0, Vector3.Zero);
				}
				if (all_e.get_hard() == 1)
				{
					// On hard an extra spawn lands midway, at offsets 40, 120, 200 and 280; the
					// int remainder is compared with 40.0f.
					if ((stage_timer - constant_timer) % time == time * 0.5f)
					{
						e_02.set_obj(new Vector3(20, eyes.get_sand_box(2, 1f), 0), 0, Vector3.Zero);
					}
				}
			}
			//East2
			constant_timer += (time * 4) + 240;
			if (stage_timer == constant_timer - 120)
			{
				map.set_target_eye_pos(new Vector3(0, -20, 0), 0.99f);
				map.set_target_eye_point(new Vector3(0, 20, 0), 0.99f);
			}
			if (stage_timer == constant_timer)
			{
				all_e.se.play_se_voice(5);
				map.set_target_eye_pos(new Vector3(-10, 0, -10), 0.99f);
				map.set_target_eye_point(new Vector3(0, 10, 0), 0.99f);
			}
			time = 80;
			if (stage_timer >= constant_timer && stage_timer <= constant_timer + (time * 4))
			{
				if ((stage_timer - constant_timer) % time == 0)
				{
					e_02.set_obj(new Vector3(-15, eyes.get_sand_box(2, 1f), 0), 1, Vector3.Zero);
				}
				if (all_e.get_hard() == 1)
				{
					if ((stage_timer - constant_timer) % time == time * 0.5f)
					{
						e_02.set_obj(new Vector3(-20, eyes.get_sand_box(2, 1f), 0), 1, Vector3.Zero);
					}
				}
			}
			//East3
			constant_timer += (time * 4) + 240;
			// East3 starts at 1765; its two camera moves come 180 and 150 updates before that.
			if (stage_timer == constant_timer - 180)
			{
				all_e.se.play_se_voice(4);
				map.set_target_eye_pos(new Vector3(0, -40, 80), 0.98f);
				map.set_target_eye_point(new Vector3(0, -80, 80), 0.99f);
			}
			if (stage_timer == constant_timer - 150)
			{
				map.set_target_eye_pos(new Vector3(0, -40, 80), 0.99f);
				map.set_target_eye_point(new Vector3(0, 20, 0), 0.99f);
			}
			time = 80;
			// A window of 3 × 80 gives four e_01 spawns, at offsets 0, 80, 160 and 240.
			if (stage_timer >= constant_timer && stage_timer <= constant_timer + (time * 3))
			{
				if ((stage_timer - constant_timer) % time == 0)
				{
					e_01.set_obj(new Vector3(15, eyes.get_sand_box(2, 1f), 0), 0);
				}
				if (all_e.get_hard() == 1)
				{
					if ((stage_timer - constant_timer) % time == time * 0.5f)
					{
						e_01.set_obj(new Vector3(5, eyes.get_sand_box(2, 1f), 0), 0);
					}
				}
			}
			//East4
			constant_timer += (time * 3) + 240;
			time = 80;
			if (stage_timer >= constant_timer && stage_timer <= constant_timer + (time * 3))
			{
				if ((stage_timer - constant_timer) % time == 0)
				{
					e_01.set_obj(new Vector3(-15, eyes.get_sand_box(2, 1f), 0), 1);
				}
				if (all_e.get_hard() == 1)
				{
					if ((stage_timer - constant_timer) % time == time * 0.5f)
					{
						e_01.set_obj(new Vector3(-5, eyes.get_sand_box(2, 1f), 0), 1);
					}
				}
			}
			//フェイズ5/5
			constant_timer += (time * 3) + 280;
			if (stage_timer == constant_timer - 120)
			{
				map.set_target_eye_pos(new Vector3(0, -40, -25), 0.98f);
				map.set_target_eye_point(new Vector3(0, 0, 0), 0.99f);
			}
			// Normal gives singles at offsets 0, 320 and 640 and pairs at 120 and 440; hard gives
			// singles at 0, 240 and 480 and pairs at 120 and 360.
			time = 320;
			if (all_e.get_hard() == 1)
			{
				time = 240;
			}
			if (stage_timer >= constant_timer && stage_timer <= constant_timer + (time * 2))
			{
				if ((stage_timer - constant_timer) % time == 0)
				{
					e_03.set_obj(new Vector3(0, eyes.get_sand_box(2, 1f), 0), 0);
				}
				if ((stage_timer - constant_timer) % time == 120)
				{
					e_03.set_obj(new Vector3(-20, eyes.get_sand_box(2, 1f), 0), 0);
					e_03.set_obj(new Vector3(20, eyes.get_sand_box(2, 1f), 0), 0);
				}

			}
			//フェイズ1/4
			constant_timer += (time * 2) + 280;
			if (stage_timer == constant_timer - 120)
			{
				map.set_target_eye_pos(new Vector3(0, -15, -35), 0.98f);
				map.set_target_eye_point(new Vector3(0, 0, 0), 0.99f);
			}
			time = 300;
			if (all_e.get_hard() == 1)
			{
				time = 240;
			}
			if (stage_timer >= constant_timer && stage_timer <= constant_timer + (time * 2))
			{
				if ((stage_timer - constant_timer) % time == 0)
				{
					// Three e_02 at x -15, 0 and 15; temp2 is |i|, so the third vector's y is 15
					// at the center and 5 at the sides.
					for (int i = -1; i < 2; i++)
					{
						float temp2 = i;
						if (temp2 < 0)
						{
							temp2 = temp2 * -1;
						}

						e_02.set_obj(new Vector3(i * 15, eyes.get_sand_box(2, 1f), 0), 12, new Vector3(i * 15, 15 - (temp2 * 10), 0));
						if (all_e.get_hard() == 1)
						{
							e_02.set_obj(new Vector3(i * 20, eyes.get_sand_box(2, 1f), 0), 12, new Vector3(i * 20, 20 - (temp2 * 10), 0));
						}
					}
				}
				// Midway through each cycle e_01 comes in pairs, pattern 10 on the right and 11 on
				// the left.
				if ((stage_timer - constant_timer) % time == time / 2)
				{
					e_01.set_obj(new Vector3(10, eyes.get_sand_box(2, 1f), 0), 10);
					e_01.set_obj(new Vector3(-10, eyes.get_sand_box(2, 1f), 0), 11);
					if (all_e.get_hard() == 1)
					{
						e_01.set_obj(new Vector3(5, eyes.get_sand_box(2, 1f), 0), 10);
						e_01.set_obj(new Vector3(-5, eyes.get_sand_box(2, 1f), 0), 11);
					}
				}

			}
			//フェイズ2/4
			constant_timer += (time * 2) + 210;
			if (stage_timer == constant_timer - 60)
			{
				map.set_target_eye_pos(new Vector3(0, 0, 0), 0.99f);
				map.set_target_eye_point(new Vector3(0, 0, 0), 0.99f);
			}

			// On normal this moves to 4735, and the arena offer is checked 60 updates earlier, at
			// 4675.
			constant_timer += 240;
			if (stage_timer == constant_timer - 60 && all_e.get_no_miss_flg() == true && all_e.get_jiki_HP() >= 0)
			{
				// Only moves from 0 to 1, so a finished arena is never restarted.
				if (arena_flg == 0)
				{
					arena_flg = 1;
				}

				all_e.tex.set_text_flg(8);

				//仕様変更
				all_e.tex_warning.set_text_flg(0);
			}

			//ミス無しならアリーナへ
			if (arena_flg == 1)
			{
				all_e.set_repear_HP(0.6f);

				if (stage_timer == constant_timer - 50)
				{
					all_e.se.play_se_gia(2);
				}

				if (stage_timer >= constant_timer && stage_timer <= constant_timer + 180)
				{
					// Window 0..180 with modulus 180 plays the SE twice, at offsets 0 and 180.
					if ((stage_timer - constant_timer) % 180 == 0)
					{
						all_e.se.play_se_gia(1);
					}
				}
			}
			constant_timer += 210;
			// On normal this is 4945. stage_timer is incremented at the top of Update and
			// decremented here, so it holds at this value and later events wait while arena_timer
			// counts.
			if (arena_flg == 1 && stage_timer == constant_timer)
			{
				stage_timer--;
				arena_timer++;

				if (arena_timer == 30)
				{
					all_e.tex.set_text_flg(2);

					all_e.tex_bg.set_text_flg(6, 7);
					all_e.tex_bg.set_text_flg(0, 0);
				}

				if (arena_timer == 2)
				{
					all_e.se.play_se_voice(2);
				}

				// After 181 held updates the arena spawns, its limit timer is copied into all_e,
				// and the state moves to 2.
				if (arena_timer > 180)
				{
					arena_timer = 0;
					arena_flg = 2;
					arena.set_obj(new Vector3(0, eyes.get_sand_box(2, 1f), 0), debug_x);

					//エリアに入ったので制限
					all_e.set_limit_flg(true);
					all_e.set_limit_timer(arena.get_limit_timer());

					//エリアスタートボイス
					all_e.se.play_se_voice(1);
				}
			}
			else if (arena_flg == 2)
			{
				// Same hold as state 1: checks during the fight keep seeing the pinned
				// stage_timer.
				stage_timer--;
				if (arena.get_gameObjectCount() == 0)
				{
					arena_flg = 3;
				}
				else
				{
					all_e.set_limit_timer(arena.get_limit_timer());
					eyes.move_eye_add(arena.get_add_eye_point(), 0.5f);
					// Losing the player, or a limit timer at 0 or below, calls set_return_flg on
					// the arena.
					if (all_e.get_jiki_flg() == false || arena.get_limit_timer() <= 0)
					{
						//カメラ戻す,防御範囲戻す
						arena.set_return_flg();
					}
				}
			}
			else if (arena_flg == 3)//アリーナ(脱出)
			{
				stage_timer--;

				arena_timer++;
				if (arena_timer < 180)
				{
					if (arena.get_return_flg() == false)
					{
						// The weapon is released at arena_timer 150 only if get_return_flg is
						// false on that update.
						if (arena_timer == 150)
						{
							all_e.tex_get_w.set_text_flg(0, 1);
							all_e.weapon_relase(1);
						}
					}
				}
				else
				{
					// Waits for an exact Vector3 match with the default camera position. Until
					// then each update eases the camera by factor 0.95 and passes the negated
					// camera offset, with z zeroed, to set_jiki_arena_warp_vector.
					if (eyes.get_eye_pos() == eyes.get_def_pos())
					{
						//プレイヤーターゲットに戻す
						all_e.set_limit_flg(false);
						arena_flg = 4;
					}
					Vector3 temp_pos = eyes.get_eye_pos();
					temp_pos.Z = 0;
					all_e.set_jiki_arena_warp_vector(-temp_pos);
					eyes.rapid_def_eye_pos(0.95f);
				}
			}
			// On normal with the arena, the next wave starts at 4945 + 180 = 5125; without it, at
			// 4945 - 180 = 4765, 30 updates after the announcement point.
			if (arena_flg > 0)
			{
				constant_timer += 180;
			}
			else
			{
				constant_timer -= 180;
			}
			//東フェイズ1
			time = 140;
			// e_03 alternates sides: x 20 at offsets 0, 140 and 280, and x -20 at 70 and 210.
			if (stage_timer >= constant_timer && stage_timer <= constant_timer + (time * 2))
			{
				if ((stage_timer - constant_timer) % time == 0)
				{
					e_03.set_obj(new Vector3(20, eyes.get_sand_box(2, 1f), 0), debug_x);
				}
				if ((stage_timer - constant_timer) % time == time / 2)
				{
					e_03.set_obj(new Vector3(-20, eyes.get_sand_box(2, 1f), 0), debug_x);
				}
			}
			//南フェイズ1
			constant_timer += (time * 2) + 360;
			time = 150;
			// The inclusive one-cycle window fires twice, at offsets 0 and 150, each a fan of five
			// e_02 whose third vector has y 15 - 10|i| (15, 5, -5).
			if (stage_timer >= constant_timer && stage_timer <= constant_timer + time)
			{
				if ((stage_timer - constant_timer) % time == 0)
				{
					for (int i = -2; i < 3; i++)
					{
						float temp2 = i;
						if (temp2 < 0)
						{
							temp2 = temp2 * -1;
						}
						e_02.set_obj(new Vector3(i * 10, eyes.get_sand_box(2, 1f), 0), 12, new Vector3(i * 10, 15 - (temp2 * 10), 0));
					}
				}
			}
			//南フェイズ2
			constant_timer += time + 210;
			//中用難易度206↓
			if (all_e.get_hard() == 1)
			{
				// Hard moves this and every later event 120 updates earlier.
				constant_timer -= 120;
			}
			time = 140;
			// Fires once: three e_02 with pattern 22 and third-vector y of 10 + 5|i|, plus three
			// more at x -25, 0 and 25 on hard.
			if (stage_timer == constant_timer)
			{
				for (int i = -1; i < 2; i++)
				{
					float temp2 = i;
					if (temp2 < 0)
					{
						temp2 = temp2 * -1;
					}

					e_02.set_obj(new Vector3(i * 15, eyes.get_sand_box(2, 1f), 0), 22, new Vector3(i * 15, 10 + (temp2 * 5), 0));
				}
				if (all_e.get_hard() == 1)
				{
					for (int k = -1; k < 2; k++)
					{
						float temp3 = k;
						if (temp3 < 0)
						{
							temp3 = temp3 * -1;
						}

						e_02.set_obj(new Vector3(k * 25, eyes.get_sand_box(2, 1f), 0), 22, new Vector3(k * 25, 5 + (temp3 * 5), 0));
					}
				}
			}
			//南フェイズ3
			constant_timer += time + 60;
			time = 140;
			// Window 0..140 fires at offsets 0, 70 and 140, with the same fan each time.
			if (stage_timer >= constant_timer && stage_timer <= constant_timer + time)
			{
				if ((stage_timer - constant_timer) % time == 0)
				{
					for (int i = -2; i < 3; i++)
					{
						float temp2 = i;
						if (temp2 < 0)
						{
							temp2 = temp2 * -1;
						}
						e_02.set_obj(new Vector3(i * 10, eyes.get_sand_box(2, 1f), 0), 22, new Vector3(i * 10, 10 + (temp2 * 2), 0));
					}
				}
				if ((stage_timer - constant_timer) % time == time * 0.5f)
				{
					for (int i = -2; i < 3; i++)
					{
						float temp2 = i;
						if (temp2 < 0)
						{
							temp2 = temp2 * -1;
						}
						e_02.set_obj(new Vector3(i * 10, eyes.get_sand_box(2, 1f), 0), 22, new Vector3(i * 10, 10 + (temp2 * 2), 0));
					}
				}
			}
			//西フェイズ1
			constant_timer += time + 90;
			time = 150;
			// The equality check fires once, 150 updates after constant_timer; the inner remainder
			// is then 0, so the inner test always passes.
			if (stage_timer == constant_timer + time)
			{
				if ((stage_timer - constant_timer) % time == 0)
				{
					for (int i = -2; i < 3; i++)
					{
						float temp2 = i;
						if (temp2 < 0)
						{
							temp2 = temp2 * -1;
						}
						// The third vector mirrors x (i × -10) and has y 20 - 4|i|.
						e_02.set_obj(new Vector3(i * 10, eyes.get_sand_box(2, 1f), 0), 11, new Vector3(i * -10, 20 - (temp2 * 4), 0));
					}
				}
			}
			//西フェイズ2
			constant_timer += time + 60;
			time = 180;
			// Hard brings the pattern-10 and pattern-11 fans 60 updates apart instead of 180.
			if (all_e.get_hard() == 1)
			{
				time = 60;
			}
			if (stage_timer == constant_timer + time)
			{
				if ((stage_timer - constant_timer) % time == 0)
				{
					for (int i = -2; i < 3; i++)
					{
						float temp2 = i;
						if (temp2 < 0)
						{
							temp2 = temp2 * -1;
						}
						e_02.set_obj(new Vector3(i * 10, eyes.get_sand_box(2, 1f), 0), 10, new Vector3(i * -10, 20 - (temp2 * 4), 0));
					}
				}
			}
			constant_timer += time;
			time = 180;
			if (all_e.get_hard() == 1)
			{
				time = 60;
			}
			if (stage_timer == constant_timer + time)
			{
				if ((stage_timer - constant_timer) % time == 0)
				{
					for (int i = -2; i < 3; i++)
					{
						float temp2 = i;
						if (temp2 < 0)
						{
							temp2 = temp2 * -1;
						}
						e_02.set_obj(new Vector3(i * 10, eyes.get_sand_box(2, 1f), 0), 11, new Vector3(i * -10, 20 - (temp2 * 4), 0));
					}
				}
			}
			constant_timer += time + 210;
			// Camera moves come 180 and 60 updates before the e_01 waves.
			if (stage_timer == constant_timer - 180)
			{
				map.set_target_eye_pos(new Vector3(0, 10, -22), 0.99f);
				map.set_target_eye_point(new Vector3(0, 0, 0), 0.99f);
			}
			if (stage_timer == constant_timer - 60)
			{
				map.set_target_eye_pos(new Vector3(0, 0, -22), 0.99f);
				map.set_target_eye_point(new Vector3(0, 35, 0), 0.99f);
			}
			constant_timer += 40;
			time = 210;
			// The one-cycle window gives two e_01 pairs, at offsets 0 and 210.
			if (stage_timer >= constant_timer && stage_timer <= constant_timer + (time))
			{
				if ((stage_timer - constant_timer) % time == 0)
				{
					e_01.set_obj(new Vector3(15, eyes.get_sand_box(2, 1f), 0), 20);
					e_01.set_obj(new Vector3(-15, eyes.get_sand_box(2, 1f), 0), 21);
				}
			}
			constant_timer += time + 120;
			time = 160;
			// The same pairing repeats at offsets 0 and 160.
			if (stage_timer >= constant_timer && stage_timer <= constant_timer + (time))
			{
				if ((stage_timer - constant_timer) % time == 0)
				{
					e_01.set_obj(new Vector3(15, eyes.get_sand_box(2, 1f), 0), 20);
					e_01.set_obj(new Vector3(-15, eyes.get_sand_box(2, 1f), 0), 21);
				}
			}
			constant_timer += time + 180;
			//ボスBGM切り替え
			if (stage_timer == constant_timer + 60)
			{
				map.set_target_eye_pos(new Vector3(0, 0, -30), 0.98f);
				map.set_target_eye_point(new Vector3(0, 20, 0), 0.99f);
			}
			if (stage_timer == constant_timer + 300)
			{
				map.set_target_eye_pos(new Vector3(0, 40, 60), 0.98f);
				map.set_target_eye_point(new Vector3(0, -20, 0), 0.99f);
			}
			if (stage_timer == constant_timer + 420)
			{
				map.set_target_eye_pos(new Vector3(0, -40, 30), 0.98f);
				map.set_target_eye_point(new Vector3(0, 0, 0), 0.99f);
			}
			time = 600;
			// Music stops at +420 and switches at +600 (music_flg 2), when the warning texts are
			// cleared.
			if (stage_timer == constant_timer + time - 180)
			{
				music_flg = -1;
			}
			if (stage_timer >= constant_timer + time - 210 && stage_timer <= constant_timer + time + 60)
			{
				// Uses stage_timer itself, not the offset, so voice 3 plays on each multiple of 90
				// that falls inside +390..+660.
				if (stage_timer % 90 == 0)
				{
					all_e.se.play_se_voice(3);
				}
			}
			if (stage_timer == constant_timer + time)
			{
				music_flg = 2;
				//警告終了
				all_e.tex.set_text_flg(0);
				all_e.tex_bg.set_text_flg(6, 7);
				all_e.tex_bg.set_text_flg(0, 0);
			}
			//ボス戦
			constant_timer += time;
			if (stage_timer == constant_timer)
			{
				map.set_target_eye_pos(new Vector3(0, -20, -20), 0.995f);
				map.set_target_eye_point(new Vector3(0, 0, 0), 0.99f);
			}
			time = 300;
			// The boss spawns 300 updates after the boss camera move, with its limit timer copied
			// into all_e.
			if (stage_timer == constant_timer + time)
			{
				// From here ALL_HIT_CHECK stops testing the enemy pools and tests the boss
				// instead.
				boss_flg = 1;
				all_e.set_boss_flg(true);
				boss.set_obj(new Vector3(0, eyes.get_sand_box(2, 1f), 0), debug_x);
				//エリアに入ったので制限
				all_e.set_limit_flg(true);
				all_e.set_limit_timer(boss.get_limit_timer());
			}
			if (stage_timer > constant_timer + time)
			{
				//Boss戦リミット
				all_e.set_limit_timer(boss.get_limit_timer());
				
				//敵から羊に戻った瞬間
				if (boss_flg == 1 && boss.get_gameObjectCount() == 0)
				{
					boss_dead_timer++;
					// Passes a value offset by -260: -250 when boss_dead_timer is 10, and 0 when
					// it reaches 260.
					all_e.set_boss_dead_timer(boss_dead_timer - 260);

					if (boss_dead_timer == 10)
					{
						map.set_target_eye_pos(new Vector3(0, 0, 60), 0.995f);
						map.set_target_eye_point(new Vector3(0, 0, 0), 0.99f);
					}
					if (boss_dead_timer == 150)
					{
						//貴方の勝ちです！！
						all_e.tex.set_text_flg(7);
						all_e.tex_bg.set_text_flg(6, 7);
						all_e.tex_bg.set_text_flg(0, 0);
					}
					// Setting change_flg to 10 also stops the hit checks at the end of Update.
					if (all_e.get_boss_dead_flg() == true)
					{
						music_flg = -1;
						change_flg = 10;
						boss_flg = 2;
					}
				}
			}

			//終了
			constant_timer += time * 2;
			constant_timer += 90000;
			// Same tail as the hit-stop branch; it is skipped once change_flg is nonzero.
			return_end();
			if (change_flg == 0)
			{
				all_e.hit_stop_update();
				all_e.item.set_target_pos(jiki.get_pos(0));
				all_e.target.re_set();
				ALL_HIT_CHECK();

				all_e.se.timer_update();
			}
		}

		/// <summary>
		/// Item checks run on every call; the arena is tested only in state 2, and the enemy pools
		/// only before the boss spawns.
		/// </summary>
		void ALL_HIT_CHECK()
		{
			//アイテムだけターゲットが固定
			if (all_e.item.hit_check(1f) > 0)
			{
				all_e.se.play_se_hit(2);
			}
			if (arena_flg == 2)
			{
				HIT_CHECK_BOSS(arena, 1);
			}
			if (boss_flg == 0)
			{
				HIT_CHECK(e_01);
				HIT_CHECK(e_02);
				HIT_CHECK(e_03);
			}
			if (boss_flg > 0)
			{
				HIT_CHECK_BOSS(boss, 0);
			}
		}
		/// <summary>
		/// e is the arena (hit_t 1) or the boss (hit_t 0).
		/// </summary>
		void HIT_CHECK_BOSS(BOSS_01_INC e,int hit_t)
		{
			e.set_target_pos(jiki.get_pos(0));
			//ボス弾
			for (int i = 0; i < all_e.atk_bom.get_max(); i++)
			{
				// Each atk_bom slot is tested against e with its position, size and damage.
				e.hit_check(all_e.atk_bom.get_pos(i), all_e.atk_bom.get_hit_size(i), all_e.atk_bom.get_damage(i));
			}
			//味方攻撃(爆弾)
			if (all_e.get_star_timer() == 0)
			{
				float temp = e.hit_check(jiki.get_pos(0), jiki.get_hit_size(0), 0);

				//武器ダメージ
				jiki.hit_damage(0, temp);
				if(temp > 0)
				{
					//ボム当たりSE
					all_e.se.play_se_bom(4);
				}
				//武器ダメージをかすりに変換
				Vector4 temp_v4 = jiki.get_hit_size(0);
				temp_v4.W = 999;
				temp_v4.X *= 6.5f;
				all_e.add_kasuri(e.hit_check(jiki.get_pos(0), temp_v4, 0) * 0.1f);
			}

			for (int i = 0; i < e.get_max(); i++)
			{
				//抵抗率設定
				all_e.set_resist(e.get_resist(i));

				//攻撃判定チェック
				e.hit_damage(i, jiki.hit_check(e.get_pos(i), e.get_hit_size(i), e.get_damage()));

				//ボム
				e.hit_bom_damage(i, all_e.atk_bom.hit_check_damage(e.get_pos(i), e.get_hit_size(i)));

				//ボス用のターゲット登録のようなもの
				all_e.target.set_ID_pos(e.get_id(i), e.get_pos(i));
				// Contact damage reads boss.get_dead_timer() for both callers; once that is
				// nonzero the player is still checked, but with damage 0.
				if (boss.get_dead_timer() == 0)
				{
					jiki.hit_check_boss(e.get_pos(i), e.get_hit_size(i), e.get_atk_damage());
				}
				else
				{
					jiki.hit_check_boss(e.get_pos(i), e.get_hit_size(i), 0);
				}
			}
			//抵抗率戻し
			all_e.set_resist(Vector4.One);

			for (int i = 0; i < e.get_shot_type(); i++)
			{
				for (int I = 0; I < e.get_shot_max(i); I++)
				{
					// Only the boss (hit_t 0) handles shot type 0 with hit_check_EX and the extra
					// Vector3(3, 0.85, 0) and 1; all other shots use hit_check.
					if (hit_t == 0)
					{
						//超広範囲攻撃
						if (i == 0)
						{
							e.hit_shot_damage(i, I, jiki.hit_check_EX(e.get_shot_pos(i, I), e.get_shot_hit_size(i, I), e.get_shot_damage(i, I), new Vector3(3, 0.85f, 0), 1));
						}
						else
						{
							e.hit_shot_damage(i, I, jiki.hit_check(e.get_shot_pos(i, I), e.get_shot_hit_size(i, I), e.get_shot_damage(i, I)));
						}
					}
					else
					{
						e.hit_shot_damage(i, I, jiki.hit_check(e.get_shot_pos(i, I), e.get_shot_hit_size(i, I), e.get_shot_damage(i, I)));
					}
				}
			}
		}
	}
}
