/*
 * Runs an arena boss made of one model, three attached weapon components and a ring effect, and
 * works as a per-frame state machine. UpdateGameObjects updates each object, reports its HP and
 * starts the death sequence when HP drops below zero. When the boss is idle it picks a random
 * attack mode, then calls the matching action_N method with that mode's own timer. Modes 2, 3 and
 * 4 chain into each other and mode 4 leads into mode 1. Every action reads the rotation from
 * RotateAxis in degrees, changes it, and writes it back in radians. Drawing uses shader
 * instancing, with additive blending on some model parts.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Audio;
using InstancePipeline;

namespace jalvaNex
{
    class ARENA_05 : BOSS_01_INC
    {
        //--変数--//
        private const int MOD_MAX = 1;

        /// <summary>
        /// Starting and maximum HP. set_obj passes it to each spawned object, and the HP gauge
        /// receives it every frame.
        /// </summary>
        private float HP_def = 8000;

        private const int s1_max = 2;

        //剣
        private ARENA_E5_SHOT01 shot01;

        //機雷
        private ARENA_E5_SHOT02 shot02;

        //ビーム反射
        private ARENA_E5_SHOT03 shot03;

        /// <summary>
        /// Glow colour for effects and items; the death sequence and the final drop scale it by
        /// 1.5.
        /// </summary>
        private Vector4 def_color = new Vector4(0.5f, 4.5f, 4.5f, 1.0f);

        /// <summary>
        /// Last attack mode that was chosen. The random pick in UpdateGameObjects compares against
        /// it to avoid repeating a mode, and the chained modes update it when they switch.
        /// </summary>
        private int act_mode_flg;

        private Vector3 move_act_roll = Vector3.Zero;

        /// <summary>
        /// Camera offset that map_eye_move computes and get_add_eye_point returns.
        /// </summary>
        private Vector3 add_eye_point = Vector3.Zero;

        /// <summary>
        /// Phase in degrees, kept between 0 and 360. It grows by 4 each frame and goes to the
        /// shader as radians.
        /// </summary>
        private float wave_timer;

        /// <summary>
        /// Counts frames while the sword flag is set and stops at 100.
        /// </summary>
        private float sord_timer;
        /// <summary>
        /// 0 means the sword is stowed and 1 means it is out; set_sord_flg is the only method that
        /// changes it.
        /// </summary>
        private int sord_flg;
        /// <summary>
        /// Sword size factor. sord_action eases it between about 0.8 and 1.2.
        /// </summary>
        private float sord_scale = 1;
        /// <summary>
        /// Sword angle in degrees. It eases toward (-120,0,0) while stowed and decays toward zero
        /// while out.
        /// </summary>
        private Vector3 sord_roll = Vector3.Zero;
        /// <summary>
        /// Sword offset. It only decays toward zero, in sord_action.
        /// </summary>
        private Vector3 sord_pos = Vector3.Zero;

        //攻撃実行パーティクル
        private jiki_gun_13_effect_02_enemy ring_ef;

        //移動パーティクル用変数
        private Vector3 boost_vector = Vector3.Zero;

        /// <summary>
        /// Counter for the orbit in action_4; it is reset at the start of that mode.
        /// </summary>
        private float roll_timer;
        /// <summary>
        /// Orbit radius for action_4; it is set to 30 units at the start of that mode.
        /// </summary>
        private float roll_R;
        /// <summary>
        /// Orbit angle in degrees for action_4. It advances 3 per frame, so one full circle takes
        /// 120 frames.
        /// </summary>
        private float roll_roll;
        //--変数--//

        //--前処理--//
        public ARENA_05(int id, Game game, EYE_STATE E, All_effect AL,int Random_Seed)
            : base(game, E, AL, MOD_MAX,Random_Seed)
        {
            // ID_count is the rolling id handed to each spawned object. set_obj wraps it back to 0
            // after 29.
            ID = id;
            ID_count = 0;

            mod_name[0] = "MODEL/ARENA/05/ARENA5";

            //剣ビーム
            shot01 = new ARENA_E5_SHOT01(game, E, AL, Random_Seed);
            // Each weapon component is registered with the game, so it gets its own update and
            // draw calls from the framework. This class only steers the components through
            // setters.
            this_game.Components.Add(shot01);

            //機雷用設定
            shot02 = new ARENA_E5_SHOT02(game, E, AL, Random_Seed);
            this_game.Components.Add(shot02);

            //ビーム反射
            shot03 = new ARENA_E5_SHOT03(game, E, AL, Random_Seed);
            this_game.Components.Add(shot03);

            //攻撃用エフェクト
            ring_ef = new jiki_gun_13_effect_02_enemy(game, E, AL, Random_Seed);
            game.Components.Add(ring_ef);

            // damage and atk_damage are base-class fields; this boss sets them to 100 and 0.
            damage = 100;
            atk_damage = 0;

            DrawOrder = 21;

            // The limit timer starts at 9000 updates and counts down only on frames where the
            // object's dead_timer is 0. The mine component receives its current value every frame.
            limit_timer = 150 * 60;
        }
        //--前処理--//

        //--DISPOSE--//
        protected override void Dispose(bool disposing)
        {
            // The child components are disposed before the base class.
            shot01.Dispose();
            shot02.Dispose();
            shot03.Dispose();

            ring_ef.Dispose();

            base.Dispose(disposing);
        }
        //--DISPOSE--//

        //--座標変換--//
        private void roll_convert_set(int i, Vector3 R)
        {
            // Converts a rotation given in degrees into the radians that RotateAxis stores. It is
            // the inverse of roll_convert_deg.
            gameObjects[i].RotateAxis.X = MathHelper.ToRadians(R.X);
            gameObjects[i].RotateAxis.Y = MathHelper.ToRadians(R.Y);
            gameObjects[i].RotateAxis.Z = MathHelper.ToRadians(R.Z);
        }

        //--行列からdeg角に変換--//
        private Vector3 roll_convert_deg(int i)
        {
            //roll_matrixを送ったら、そのオブジェクトのR座標をdegに変換して返してくれる関数
            Vector3 dummy = Vector3.Zero;

            // Reads RotateAxis back as degrees. Every action method calls it first and ends with
            // roll_convert_set, so angles stay in degrees for the whole frame's work.
            dummy.X = MathHelper.ToDegrees(gameObjects[i].RotateAxis.X);
            dummy.Y = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Y);
            dummy.Z = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Z);

            return dummy;
        }
        //--座標変換--//

        //--ライト--//
        private void light(int i, float act, Vector3 P)
        {
            if (act % 2 == 0)
            {
                all_e.bom_ef_2.set_obj_4(P, 1, 12, 5, -0.2f, Vector3.Zero, def_color);
            }
        }

        //--EYE位置ずらし分取得--//
        public override Vector3 get_add_eye_point()
        {
            return add_eye_point;
        }
        //--EYE位置ずらし--//

        //--ソード--//
        private void set_sord_flg(int x)
        {
            // Setting 1 only raises the flag when it is 0, so repeated calls do nothing. Setting 0
            // always clears it.
            if (x == 1)
            {
                if (sord_flg == 0)
                {
                    sord_flg = 1;
                }
            }

            if (x == 0)
            {
                sord_flg = 0;
            }
        }

        private void sord_action(Vector3 R)
        {
            // Sword stowed: the scale shrinks by 10% per frame until it reaches 0.8 or less.
            if (sord_flg == 0)
            {
                if (sord_scale > 0.8f)
                {
                    sord_scale *= 0.9f;
                }

                // Eases sord_roll 5% of the way toward (-120,0,0): subtract the target, scale by
                // 0.95, add the target back. From X=0 one frame gives -6.
                sord_roll -= new Vector3(-120, 0, 0);
                sord_roll *= 0.95f;
                sord_roll += new Vector3(-120, 0, 0);
            }
            else
            {
                // Sword drawn: the timer climbs and is held at 100.
                sord_timer++;
                if (sord_timer > 100)
                {
                    sord_timer = 100;
                }

                // Scale grows by 5% per frame, and once it reaches 1.2 it is set to exactly 1.2.
                if (sord_scale < 1.2f)
                {
                    sord_scale *= 1.05f;
                }
                else
                {
                    sord_scale = 1.2f;
                }
                // Angle and offset decay 15% per frame toward zero.
                sord_roll *= 0.85f;
                sord_pos *= 0.85f;
            }
        }

        //--前攻--//
        private void action_0(int i, float act)
        {
            // Entry sequence (mode 0). It settles the pose, dashes, and then makes the boss
            // hittable.
            Vector3 R = roll_convert_deg(i);

            // dead_timer stays above zero for the whole entry. While it does, hit_check returns 0,
            // hit damage is ignored and the limit timer does not count down.
            gameObjects[i].dead_timer++;

            // Before frame 120 all weapons are off and the Z angle eases 5% per frame toward 180
            // degrees.
            if (act < 120)
            {
                //攻撃OFF
                shot01.set_action_flg(false);
                // The support arm opens through shot_motion_update, gaining 4 per frame up to 100.
                shot01.set_selected_flg(false);

                //初期姿勢移動
                R -= new Vector3(0, 0, 180);
                R *= 0.95f;
                R += new Vector3(0, 0, 180);

                //サポートアーム初期化
                shot_motion_update(i, 1);

                gameObjects[i].eye_roll += 10;

                //-5含む
                gameObjects[i].Position.Y -= -5;
                // Eases Y 2% per frame toward -5: (Y+5)*0.98-5. For example, Y=20 becomes 19.5.
                gameObjects[i].Position.Y *= 0.98f;
                gameObjects[i].Position.Y += -5;
            }
            else if (act < 150)
            {
                // From frame 120 to 149, Y eases 5% per frame toward +5.
                gameObjects[i].Position.Y -= 5;
                gameObjects[i].Position.Y *= 0.95f;
                gameObjects[i].Position.Y += 5;
            }
            // Frame 150 fires two burst rings, with size, life and spread scaled by a=1 and a=2,
            // plus a flash. It also gives a sideways dash.
            if (act == 150)
            {
                for (int a = 1; a < 3; a++)
                {
                    all_e.bom_ef_2.set_obj_4(gameObjects[i].Position, 1, 30 * a, 7 * a, 0.2f * a, Vector3.Zero, def_color);
                }
                all_e.bom_ef_3.set_obj(gameObjects[i].Position, 90, 10, 0.5f, def_color);

                //ダッシュ
                Vector3 dummy = new Vector3(rnd.Next(-1, 1), 0, 0);
                if (dummy.X == 0)
                {
                    dummy.X = 1;
                }
                dummy *= 1.25f;
                boost_vector += dummy;
            }

            //ホーミングカウンター処理
            if (act >= 150)
            {
                // From frame 150 the boss turns toward the target with three homing steps per
                // frame.
                for (int s = 0; s < 3; s++)
                {   //ホーミング処理
                    R = all_e.homing(gameObjects[i].Position, R, target_pos, 2f);
                }
            }
            roll_convert_set(i, R);

            // After frame 175 the entry ends. Clearing action_flg lets the next update pick a
            // random attack, and dead_timer 0 makes the boss vulnerable.
            if (act > 175)
            {
                gameObjects[i].action_flg = false;
                gameObjects[i].dead_timer = 0;
            }
        }
        //--前攻--//

        //--BOOSTEF--//
        private void boost_effect(int i, Vector3 R)
        {
            // Two exhaust flames are placed 5 units from the centre, at ±45 degrees off the body's
            // down axis. Both are rotated by R.Z and drift down that axis at 0.3 per frame.
            Vector3 eject = new Vector3(0, -0.3f, 0);
            eject = Vector3.Transform(eject, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));

            for (int r = -1; r < 2; r += 2)
            {
                Vector3 pos = new Vector3(0, -5, 0);
                pos = Vector3.Transform(pos, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z + 45 * r)));
                all_e.bom_ef.set_obj_4(gameObjects[i].Position + pos, 1, 30, 4, -0.025f, eject, new Vector4(1f, 0.5f, 0f, 0.8f));
            }
        }

        //--剣突撃--//
        private void action_1(int i, float act)
        {
            Vector3 R = roll_convert_deg(i);
            Vector3 dummy;
            // Offset from the target to the boss. Its length scales the dash impulses below.
            dummy = gameObjects[i].Position - target_pos;

            if (act < 30)
            {
                // At frame 10 the boss dashes sideways (-1.4, 0 or 1.4) and forward by
                // 0.01*ya*(1+0.01*ya), with the distance capped at 40. The cap gives at most
                // 0.4*1.4 = 0.56.
                if (act == 10)
                {
                    float ya = dummy.Length();
                    if (ya > 40)
                    {
                        ya = 40;
                    }
                    Vector3 dummy2 = new Vector3((rnd.Next(-1, 2) * 1.4f), 0.01f * ya * (1f + 0.01f * ya), 0);
                    boost_vector += dummy2;
                }

                // Mode 1 draws the sword and selects shot03 without firing it, while shot01 is
                // switched off.
                set_sord_flg(1);
                shot03.set_selected_flg(true);
                shot03.set_action_flg(false);
                shot01.set_action_flg(false);
                shot01.set_selected_flg(false);
                for (int s = 0; s < 5; s++)
                {
                    R = all_e.homing(gameObjects[i].Position, R, target_pos, 2f);
                }
            }
            // This block also runs for act<30, so the first 30 frames get ten homing steps at
            // strength 2.
            if (act < 30)
            {
                for (int s = 0; s < 5; s++)
                {
                    R = all_e.homing(gameObjects[i].Position, R, target_pos, 2f);
                }
            }
            else if (act < 240)
            {
                // Until frame 119 the boss homes more loosely. Every 30 frames it gets a random
                // sideways nudge and a backward pull of 0.005 per unit of distance, at most 0.2.
                if (act < 120)
                {
                    //ホーミング処理
                    for (int s = 0; s < 5; s++)
                    {
                        R = all_e.homing(gameObjects[i].Position, R, target_pos, 1f);
                    }

                    if (act % 30 == 0)
                    {
                        float ya = dummy.Length();
                        if (ya > 40)
                        {
                            ya = 40;
                        }
                        Vector3 dummy2 = new Vector3((rnd.Next(-1, 2) * 1f), -0.005f * ya, 0);
                        boost_vector += dummy2;
                    }
                }

                // After frame 120 shot03 is active and turning slows to strength 0.5. At exactly
                // frame 120 neither branch runs.
                if (act > 120)
                {
                    shot03.set_action_flg(true);
                    for (int s = 0; s < 3; s++)
                    {
                        R = all_e.homing(gameObjects[i].Position, R, target_pos, 0.5f);
                    }
                }
            }
            else
            {
                for (int s = 0; s < 2; s++)
                {
                    R = all_e.homing(gameObjects[i].Position, R, target_pos, 1f);
                }
            }

            roll_convert_set(i, R);

            // After frame 270 the sword and shot03 are put away. action_flg goes false with no
            // next mode set, so the next update picks a random mode.
            if (act > 270)
            {
                set_sord_flg(0);
                shot03.set_selected_flg(false);
                shot03.set_action_flg(false);

                gameObjects[i].action_flg = false;
            }
        }

        //--機雷散布--//
        private void action_2(int i, float act)
        {
            Vector3 R = roll_convert_deg(i);

            // At frame 5 the sword is stowed and shot01 is selected; from frame 11 on it is
            // active.
            if (act == 5)
            {
                set_sord_flg(0);
                shot01.set_selected_flg(true);
                shot01.set_action_flg(false);
                shot03.set_selected_flg(false);
            }
            if (act > 10)
            {
                shot01.set_action_flg(true);
            }

            // Until frame 119 the boss turns with homing_EX. Every 20 frames it gets a sideways
            // nudge of ±0.5, which is 0.625 when get_hard() is 1.
            if (act > 5 && act < 120)
            {
                //ホーミング処理
                R = all_e.homing_EX(gameObjects[i].Position, R, target_pos, 2f);

                if (act % 20 == 0)
                {
                    Vector3 dummy = new Vector3((rnd.Next(-1, 2) * 0.5f), 0, 0);
                    dummy *= 1f;
                    if (all_e.get_hard() == 1.0f)
                    {
                        dummy *= 1.25f;
                    }
                    boost_vector += dummy;
                }
            }
            Vector3 tmp = gameObjects[i].Position - target_pos;
            float ta = tmp.Length();

            // After frame 120 the boss charges along its facing. The speed is 0.04*(15+distance),
            // with the distance capped at 15, times 1+(act-120)/20. At full range the speed is 1.2
            // per frame and reaches 2.4 at frame 140; act is a float, so the ratio is not
            // truncated.
            if (act > 120)
            {
                if (act == 121)
                {
                    all_e.se.play_se_bom(7);
                }
                if (ta > 15)
                {
                    ta = 15;
                }
                Vector3 dummy = new Vector3(0, 0.04f * (15 + ta), 0);
                dummy *= 1f + (act - 120) / 20;

                //ホーミング処理
                for (int s = 0; s < 3; s++)
                {
                    R = all_e.homing(gameObjects[i].Position, R, target_pos, 1f);
                }
                dummy = Vector3.Transform(dummy, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
                gameObjects[i].Position += dummy;

                // The charge gets two extra sideways nudges, at frames 140 and 160.
                if (act == 140 || act == 160)
                {
                    Vector3 dummy2 = new Vector3((rnd.Next(-1, 2) * 0.5f), 0, 0);
                    if (all_e.get_hard() == 1.0f)
                    {
                        dummy2 *= 1.25f;
                    }
                    boost_vector += dummy2;
                }
            }

            roll_convert_set(i, R);

            // After frame 185 the charge ends and the boss goes straight into mode 3 with its
            // timer reset, skipping the random pick.
            if (act > 185)
            {
                gameObjects[i].action_flg = false;
                shot01.set_action_flg(false);
                shot01.set_selected_flg(false);

                gameObjects[i].action_mode = 3;
                gameObjects[i].action_flg = true;
                gameObjects[i].action_timer = 0;
                act_mode_flg = gameObjects[i].action_mode;
            }
        }

        //--全弾発射--//
        private void action_3(int i, float act)
        {
            Vector3 R = roll_convert_deg(i);
            if (act == 5)
            {
                set_sord_flg(0);
                shot03.set_selected_flg(false);
                shot01.set_action_flg(false);
                shot01.set_selected_flg(false);
            }

            // Until frame 119 the boss turns hard, with ten homing steps per frame. Every 25
            // frames a nudge of ±0.4 sideways and 0.1 backward is added, in local axes.
            if (act < 120)
            {
                //ホーミング処理
                for (int s = 0; s < 10; s++)
                {
                    R = all_e.homing(gameObjects[i].Position, R, target_pos, 2f);
                }

                if (act % 25 == 0)
                {
                    Vector3 dummy = new Vector3((rnd.Next(-1, 2) * 0.4f), -0.1f, 0);
                    dummy = Vector3.Transform(dummy, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
                    boost_vector += dummy;
                }

                // Mine interval: every 50 frames, or 35 when get_hard() is 1. Counting from frame
                // 31, normal mode fires at 50 and 100, and hard mode at 35, 70 and 105.
                int ys = 50;
                if (all_e.get_hard() == 1f)
                {
                    ys = 35;
                }

                if (act > 30)
                {
                    if (act % ys == 0)
                    {
                        all_e.se.play_se_shot(3);

                        // Mines spawn 4 units below the centre along the rotated axis, facing
                        // opposite the boss (R.Z+180).
                        Vector3 shot_p = new Vector3(0, -4, 0);
                        shot_p = Vector3.Transform(shot_p, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
                        shot02.set_obj(gameObjects[i].Position + shot_p, R + new Vector3(0, 0, 180));
                    }
                }
            }

            roll_convert_set(i, R);

            // After frame 150 the boss goes straight into mode 4.
            if (act > 150)
            {
                gameObjects[i].action_flg = false;
                gameObjects[i].action_mode = 4;
                gameObjects[i].action_flg = true;
                gameObjects[i].action_timer = 0;
                act_mode_flg = gameObjects[i].action_mode;
            }
        }

        //--オーディエントライン--//
        private void action_4(int i, float act)
        {
            Vector3 R = roll_convert_deg(i);

            // At frame 2 shot01 is selected and the orbit starts with radius 30 and angle 0. From
            // frame 11 on, shot01 is active.
            if (act == 2)
            {
                set_sord_flg(0);
                shot01.set_selected_flg(true);
                shot01.set_action_flg(false);
                shot03.set_selected_flg(false);

                roll_timer = 0;
                roll_R = 30;
                roll_roll = 0;
            }
            if (act > 10)
            {
                shot01.set_action_flg(true);
            }

            if (act > 5 && act < 210)
            {
                roll_timer++;
                R = all_e.homing_EX(gameObjects[i].Position, R, target_pos, 2f);

                // The orbit point is the target plus (0,30) rotated by roll_roll.
                Vector3 dummy = new Vector3(0, roll_R, 0);
                dummy = Vector3.Transform(dummy, Matrix.CreateRotationZ(MathHelper.ToRadians(roll_roll)));
                Vector3 dummy2 = target_pos + dummy;
                // The boss eases toward the orbit point, keeping (0.98-0.05*act/60) of its offset
                // each frame. At frame 60 it keeps 93%, and at frame 209 about 81%, so the pull
                // tightens over time.
                gameObjects[i].Position -= dummy2;
                gameObjects[i].Position *= (0.98f - 0.05f * act / 60f);
                gameObjects[i].Position += dummy2;
                roll_roll += 3;

                // Every 45 frames a sideways nudge of ±0.5 is added, or ±0.6 when get_hard() is 1.
                if (act % 45 == 0)
                {
                    Vector3 dummy3 = new Vector3((rnd.Next(-1, 2) * 0.5f), 0, 0);
                    dummy3 *= 1f;
                    if (all_e.get_hard() == 1.0f)
                    {
                        dummy3 *= 1.2f;
                    }
                    boost_vector += dummy3;
                }
            }

            Vector3 tmp = gameObjects[i].Position - target_pos;
            float ta = tmp.Length();

            // After frame 210 the boss leaves the orbit. At frame 211 it gets a 3.5 forward
            // impulse, then it flies 0.4 per frame along its facing while homing.
            if (act > 210)
            {
                if (act == 211)
                {
                    all_e.se.play_se_bom(7);
                    boost_vector += new Vector3(0, 3.5f, 0);
                }

                for (int s = 0; s < 2; s++)
                {
                    R = all_e.homing(gameObjects[i].Position, R, target_pos, 1f);
                }
                Vector3 dummy = new Vector3(0, 0.4f, 0);
                dummy = Vector3.Transform(dummy, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
                gameObjects[i].Position += dummy;
            }

            roll_convert_set(i, R);

            // After frame 300 the boss goes straight into mode 1, the sword charge.
            if (act > 300)
            {
                gameObjects[i].action_flg = false;
                shot01.set_action_flg(false);
                shot01.set_selected_flg(false);

                gameObjects[i].action_mode = 1;
                gameObjects[i].action_flg = true;
                gameObjects[i].action_timer = 0;
                act_mode_flg = gameObjects[i].action_mode;
            }
        }

        //--撤退--//
        private void action_6(int i, float act)
        {
            // return_action_flg counts retreat frames; once it reaches 120, map_eye_move stops
            // moving the camera point.
            return_action_flg++;
            Vector3 R = roll_convert_deg(i);
            // Y and Z angles decay toward zero every frame.
            R.Z *= 0.95f;
            R.Y *= 0.94f;

            float time1 = 60;
            float time2 = time1 + 120;

            // Every weapon is turned off on each retreat frame.
            set_sord_flg(0);
            shot03.set_selected_flg(false);
            shot03.set_action_flg(false);
            shot01.set_selected_flg(false);
            shot01.set_action_flg(false);

            // For the first 60 frames the boss drifts 2% per frame toward the camera position in X
            // and Y.
            if (act < time1)
            {
                Vector3 eye_pos = eye.get_eye_pos();
                eye_pos.Z = 0;
                gameObjects[i].Position -= eye_pos;
                gameObjects[i].Position *= 0.98f;
                gameObjects[i].Position += eye_pos;
            }
            else if (act < time2)
            {
                // From frame 60 to 179 the boss shakes by up to 1 unit in a random direction,
                // emits flames every other frame, and plays a sound at frame 179.
                Vector3 dummy = new Vector3(0, 1, 0);
                dummy = Vector3.Transform(dummy, Matrix.CreateRotationZ(MathHelper.ToRadians(rnd.Next(-180, 180))));

                gameObjects[i].Position += dummy * (float)rnd.NextDouble();

                if (act % 2 == 0)
                {
                    boost_effect(i, R);
                }

                if (act == time2 - 1)
                {
                    all_e.se.play_se_bom(6);
                }
            }
            else
            {
                // From frame 180 on, the boss flies 2.5 per frame along its facing with flames.
                // Nothing here clears action_flg, so the boss stays in mode 6.
                if (act == time2)
                {
                    all_e.se.play_se_bom(7);
                }

                boost_effect(i, R);
                Vector3 dummy = new Vector3(0, 2.5f, 0);

                dummy = Vector3.Transform(dummy, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));

                gameObjects[i].Position += dummy;
            }

            roll_convert_set(i, R);
        }

        //--END--//
        private void action_7(int i, float act)
        {
            // Death sequence (mode 7). Incrementing dead_timer every frame keeps the boss immune
            // to damage and stops the limit timer.
            Vector3 R = roll_convert_deg(i);

            gameObjects[i].dead_timer++;

            // At frame 10 all live projectiles are cleared and the weapons are deselected.
            if (act == 10)
            {
                void_shots(i);
                set_sord_flg(0);
                shot03.set_selected_flg(false);
                shot01.set_selected_flg(false);
                shot01.set_action_flg(false);
            }

            if (act < 460)
            {
                // Every 8 frames an item and a small explosion appear up to 8 units away.
                // ToRadians of a value in [-0.5,0.5), times 360, gives an angle between -π and π
                // radians.
                if (act % 8 == 0)
                {
                    Vector3 dummy = new Vector3(0, (float)rnd.NextDouble() * 8, 0);
                    dummy = Vector3.Transform(dummy, Matrix.CreateRotationZ(MathHelper.ToRadians((float)rnd.NextDouble() - 0.5f) * 360f));
                    all_e.item.set_obj(gameObjects[i].Position + dummy, 2, def_color * 1.5f, 2f, 1.25f, 180);
                    all_e.bom_ef_2.set_obj(gameObjects[i].Position + dummy, 2, 3, new Vector4(1f, 0.4f, 0.1f, 1f));
                    all_e.se.play_se_bom(4);
                }

                // Every 30 frames a larger drop, an explosion, a ring and a louder sound appear up
                // to 10 units away.
                if (act % 30 == 0)
                {
                    Vector3 dummy2 = new Vector3(0, (float)rnd.NextDouble() * 10, 0);
                    dummy2 = Vector3.Transform(dummy2, Matrix.CreateRotationZ(MathHelper.ToRadians((float)rnd.NextDouble() - 0.5f) * 360f));
                    all_e.item.set_obj(gameObjects[i].Position + dummy2, 10, def_color * 1.5f, 2f, 1.25f, 180);
                    all_e.bom_ef_2.set_obj(gameObjects[i].Position + dummy2, 5, 3, new Vector4(1f, 0.4f, 0.1f, 1f));
                    all_e.bom_ef_3.set_obj(gameObjects[i].Position + dummy2, 30, 2f, 0.4f, def_color);
                    all_e.se.play_se_bom(1);
                }

                // The wreck tumbles slowly: -0.15 degrees per frame on X and +0.1 on Y.
                R.X -= 0.15f;
                R.Y += 0.1f;
            }

            // After frame 460 dead_flg 4 marks the object for removal and the attached parts are
            // removed. At exactly frame 460 neither branch runs.
            if (act > 460)
            {
                gameObjects[i].dead_flg = 4; //消去OK
                shot03.void_part();
                shot01.void_part();
            }

            roll_convert_set(i, R);
        }

        //--ミサイル無効--//
        private void void_shots(int i)
        {
            // Clears the mines and the projectiles owned by shot03. shot01 and shot03 themselves
            // are removed separately, with void_part.
            shot02.void_shot();
            shot03.shot.void_shot();
        }

        //--マップ座標注視点--//
        private void map_eye_move(int i)
        {
            // Until the retreat has run 120 frames, the camera looks at the midpoint between the
            // boss and the target. It is raised in Z by (distance-25)*2, clamped to 0..50. A
            // distance of 40 gives 30, and any distance of 50 or more gives 50.
            if (return_action_flg < 120)
            {
                Vector3 tmp = gameObjects[i].Position - target_pos;
                float ta = tmp.Length();
                ta = (ta - 25) * 2;
                if (ta < 0)
                {
                    ta = 0;
                }
                if (ta > 50)
                {
                    ta = 50;
                }
                add_eye_point = new Vector3(0, 0, ta);
                add_eye_point += target_pos + tmp * 0.5f;
            }
        }

        //--オブジェクト全体処理--//
        protected override void UpdateGameObjects()
        {
            // The rotation of object 0 is read once, before any action runs. The sword, the dash
            // direction and the weapon states therefore use the orientation from the start of this
            // frame.
            Vector3 R = roll_convert_deg(0);

            wave_timer += 4;
            if (wave_timer > 360)
            {
                wave_timer -= 360;
            }

            // i is advanced only when Update returns true. The removal branch does not advance it.
            for (int i = 0; i < gameObjectCount; )
            {
                if (gameObjects[i].Update(lost_range, eye) == true)
                {
                    all_e.set_boss_HP(gameObjects[i].HP);
                    all_e.set_boss_HP_MAX(HP_def);

                    // A negative HP switches to the death mode once. dead_flg 3 stops this from
                    // firing again, because the check requires a value below 2.
                    if (gameObjects[i].HP < 0 && gameObjects[i].dead_flg < 2)
                    {
                        gameObjects[i].dead_flg = 3;
                        gameObjects[i].action_mode = 7;
                        gameObjects[i].action_flg = true;
                        gameObjects[i].action_timer = 0;
                    }

                    //ソード
                    sord_action(R);

                    //注視点移動
                    map_eye_move(i);

                    //行動初期化＋共通処理
                    if (gameObjects[i].action_flg == false)
                    {
                        // rnd.Next(0,3) gives 0, 1 or 2, which become modes 1, 2 and 3.
                        int ra = rnd.Next(0, 3);
                        switch (ra)
                        {
                            case 0:
                                gameObjects[i].action_mode = 1;
                                break;
                            case 1:
                                gameObjects[i].action_mode = 2;
                                break;
                            case 2:
                                gameObjects[i].action_mode = 3;
                                break;
                            default:
                                gameObjects[i].action_mode = 3;
                                break;
                        }

                        // If the pick repeats the last mode, one reroll chooses 1 or 2. That can
                        // still land on the same mode.
                        if (act_mode_flg == gameObjects[i].action_mode)
                        {
                            gameObjects[i].action_mode = rnd.Next(1, 3);
                        }
                        act_mode_flg = gameObjects[i].action_mode;

                        // A pending retreat overrides any pick.
                        if (return_flg == true)
                        {
                            gameObjects[i].action_mode = 6;
                        }
                        gameObjects[i].action_flg = true;
                        gameObjects[i].action_timer = 0;
                    }
                    else
                    {
                        //追い込み撤退指令
                        if (gameObjects[i].HP >= 0)
                        {
                            // During any other mode, a retreat order clears action_flg, so the
                            // next frame's pick switches the boss to mode 6.
                            if (return_flg == true && gameObjects[i].action_mode != 6)
                            {
                                gameObjects[i].action_flg = false;
                            }
                        }
                    }

                    // action_timer is passed in as act. The base class is expected to advance it,
                    // because the action methods only read it or reset it.
                    float tmr = gameObjects[i].action_timer;

                    //0以上：通常行動
                    if (gameObjects[i].action_mode == 0)
                    {
                        action_0(i, tmr);
                    }
                    else if (gameObjects[i].action_mode == 1)
                    {
                        action_1(i, tmr);
                    }
                    else if (gameObjects[i].action_mode == 2)
                    {
                        action_2(i, tmr);
                    }
                    else if (gameObjects[i].action_mode == 3)
                    {
                        action_3(i, tmr);
                    }
                    else if (gameObjects[i].action_mode == 4)
                    {
                        action_4(i, tmr);
                    }
                    else if (gameObjects[i].action_mode == 6)
                    {
                        action_6(i, tmr);
                    }
                    else if (gameObjects[i].action_mode == 7)
                    {
                        action_7(i, tmr);
                    }
                    // The limit timer runs only while the boss is vulnerable.
                    if (gameObjects[i].dead_timer == 0)
                    {
                        limit_timer--;
                    }

                    //ダッシュ処理
                    if (gameObjects[i].HP >= 0)
                    {
                        // The dash impulse is in local axes: it is rotated by the facing, added to
                        // the position, and decays 2% per frame. An impulse of 1.25 falls to about
                        // 0.68 after 30 frames.
                        Vector3 dash_position = boost_vector;
                        dash_position = Vector3.Transform(dash_position, Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
                        gameObjects[i].Position += dash_position;
                        boost_vector *= 0.98f;
                    }

                    // The weapons get the boss's position, rotation and target for this frame
                    // after the movement has been applied.
                    shot02.set_limit_timer(limit_timer);
                    shot02.set_target_pos(target_pos);
                    shot02.set_jiki_pos(gameObjects[i].Position);

                    shot01.set_jiki_state(gameObjects[i].Position, R);
                    shot03.set_jiki_state(gameObjects[i].Position, R);
                    i++;
                }
                else
                {
                    // A removed object with negative HP gives the kill reward: explosion, item
                    // drop and 50000 score. In every removal case the shots and parts are cleared
                    // first.
                    if (gameObjects[i].HP < 0)
                    {
                        set_bom(i);
                        all_e.item.set_obj(gameObjects[i].Position, 108, def_color * 1.5f, 2.50f, 1.5f, 180);
                        all_e.add_score(50000);
                        all_e.se.play_se_bom(1);
                    }
                    void_shots(i);
                    shot01.void_part();
                    shot03.void_part();
                    void_obj(i);
                }
            }

            // The active object count is never allowed to exceed the target count.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount; //処理の進んだオブジェクト配列を進める
            }
        }
        //--オブジェクト全体処理--//

        //--MOTSION処理--//
        private void shot_motion_update(int i, float stm)
        {
            //開く
            if (stm == 1)
            {
                // Opening adds 4 per frame up to 100, taking 25 frames from 0. Closing subtracts 2
                // per frame down to 0, taking 50 frames.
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

        /// <summary>
        /// Same ramp as shot_motion_update, applied to back_motion.
        /// </summary>
        private void back_motion_update(int i, float stm)
        {
            //開く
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
        //--MOTION処理--//

        //--ユーザ用BOM関数--//
        public override void set_bom(int i)
        {
            // The base explosion is followed by an extra orange ring.
            base.set_bom(i);
            all_e.bom_ef_3.set_obj(gameObjects[i].Position, 120, 4, 0.3f, new Vector4(1f, 0.4f, 0, 1f));
        }
        //--ユーザ用BOM関数--//

        //--オブジェクト出現時初期化--//
        public override void set_obj(Vector3 P, int act)
        {
            // A new object is spawned only while the count is below the target count. The parts
            // below are placed at P even when no object is spawned.
            if (gameObjectCount < targetObjectCount)
            {   //オン数以下
                //3.5
                Vector3 roll = new Vector3(0, 0.23f, 0);
                Vector4 roll_matrix = new Vector4(0, 0, 180, 0);
                // The spin speed about Z is random in [-2.5, 2.5).
                Vector3 speed = new Vector3(0, 0, ((float)rnd.NextDouble() - 0.5f) * 5);
                gameObjects[gameObjectCount++].set_obj(P, 3.5f, roll, roll_matrix, speed, new Vector4(1, 1, 1, 1), ID_count);
                ID_count++;
                if (ID_count >= 30)
                {
                    ID_count = 0;
                }
                // act is the starting mode, for example 0 to run the entry sequence.
                gameObjects[gameObjectCount - 1].action_mode = act;

                gameObjects[gameObjectCount - 1].set_HP(HP_def);
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(4, 0, 0, 10520.7f));

                // A dead_timer of 1 keeps the new boss immune and hidden from hit checks until
                // action_0 sets it back to 0.
                gameObjects[gameObjectCount - 1].dead_timer = 1;//DRAW非表示対象
            }
            shot01.set_part(P, new Vector3(0, 0, 180));
            shot03.set_part(P, new Vector3(0, 0, 180));
        }
        //--オブジェクト出現時初期化--//

        //--当たり判定--//
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            // While object 0 is in its entry or death sequence, none of the weapons hit anything.
            if (gameObjects[0].dead_timer > 0)
            {
                return 0;
            }

            float return_num = 0;

            // The hits from the mines, shot03 and the sword are summed against the probe P/H/D.
            return_num += (float)(shot02.hit_check_damage(P, H, D));
            return_num += (float)(shot03.hit_check(P, H, D));

            //開始後、ソードの場合
            return_num += (float)(shot01.hit_check(P, H, D));

            return return_num;
        }

        //--被ダメージ処理--//
        public override void hit_damage(int i, float d)
        {
            // While the boss is retreating, any damage is zeroed.
            if (return_flg == true)
            {
                d = 0;
            }

            // Damage lands only when the boss is vulnerable, and only a quarter of it: d=100
            // removes 25 HP.
            if (gameObjects[i].dead_timer == 0)
            {
                gameObjects[i].add_HP(-d * 0.25f);
            }
        }

        public override void hit_bom_damage(int i, float d)
        {
            // Bomb damage follows the same rules: nothing during a retreat or while dead_timer is
            // nonzero, otherwise a quarter.
            if (return_flg == true)
            {
                d = 0;
            }

            if (gameObjects[i].dead_timer == 0)
            {
                gameObjects[i].add_HP(-d * 0.25f);
            }
        }
        //--当たり判定--//

        //--敵耐性設定--//
        public override Vector4 get_resist(int i)
        {
            // The same resistance vector is returned for every object.
            return new Vector4(1, 0.9f, 0.3f, 1);
        }

        public override int get_shot_type()
        {
            return 3;
        }

        /// <summary>
        /// Shot group 0 is shot02 itself, group 1 is shot02's inner shots and group 2 is shot03's
        /// shots. Any other group reports 0.
        /// </summary>
        public override int get_shot_max(int sn)
        {
            if (sn == 0)
            {
                return shot02.get_max();
            }
            if (sn == 1)
            {
                return shot02.shot.get_max();
            }
            if (sn == 2)
            {
                return shot03.shot.get_max();
            }
            return 0;
        }

        /// <summary>
        /// Uses the same group numbers as get_shot_max, returning the zero vector for unknown
        /// groups.
        /// </summary>
        public override Vector3 get_shot_pos(int sn, int i)
        {
            if (sn == 0)
            {
                return shot02.get_pos(i);
            }
            if (sn == 1)
            {
                return shot02.shot.get_pos(i);
            }
            if (sn == 2)
            {
                return shot03.shot.get_pos(i);
            }
            return Vector3.Zero;
        }

        public override Vector4 get_shot_hit_size(int sn, int i)
        {
            if (sn == 0)
            {
                return shot02.get_hit_size(i);
            }
            if (sn == 1)
            {
                return shot02.shot.get_hit_size(i);
            }
            if (sn == 2)
            {
                return shot03.shot.get_hit_size(i);
            }
            return Vector4.Zero;
        }

        public override float get_shot_damage(int sn, int i)
        {
            if (sn == 0)
            {
                return shot02.get_damage(i);
            }
            if (sn == 1)
            {
                return shot02.shot.get_damage(i);
            }
            if (sn == 2)
            {
                return shot03.shot.get_damage(i);
            }
            return 0;
        }

        /// <summary>
        /// Unknown groups are ignored.
        /// </summary>
        public override void hit_shot_damage(int sn, int i, float D)
        {
            if (sn == 0)
            {
                shot02.set_damage(i, D);
            }
            if (sn == 1)
            {
                shot02.shot.set_damage(i, D);
            }
            if (sn == 2)
            {
                shot03.shot.set_damage(i, D);
            }
        }
        //--敵耐性設定--//

        //--オブジェクト表示処理--//
        protected override void DrawGameObjectsWithShaderInstancing()
        {
            // The weapon models are drawn before the body.
            shot03.draw_sub();
            shot01.draw_sub();

            // The current destination blend is saved here and restored after all parts are drawn.
            Blend de = base.GraphicsDevice.RenderState.DestinationBlend;

            for (int mn = 0; mn < M_MAX; mn++)
            {

                int modelPart = 0;

                int what_mesh_tec_num = 0;
                //パーツ分ループ
                foreach (InstancedModelPart part in instancedModel[mn].ModelParts)
                {

                    // The shared parameter arrays grow to the largest instance count any part
                    // needs, and are never shrunk.
                    if (instanceParam0.Length < part.MaxInstances)
                    {
                        instanceParam0 = new Vector4[part.MaxInstances];
                        instanceParam1 = new Vector4[part.MaxInstances];
                        instanceParam2 = new Vector4[part.MaxInstances];
                    }

                    Effect curEffect = part.Effect;

                    //パーツごとにブレンド
                    if (modelPart == 1 || modelPart == 4)
                    {
                        base.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
                        what_mesh_tec_num = 0;
                    }
                    else
                    {
                        base.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
                        what_mesh_tec_num = 1;
                    }

                    curEffect.Parameters["timer"].SetValue(MathHelper.ToRadians(wave_timer));

                    // インスタンシングの開始
                    part.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), what_mesh_tec_num);

                    // Objects are sent in batches of at most MaxInstances. This loop's i walks the
                    // object array across the batches.
                    for (int i = 0; i < gameObjectCount; )
                    {
                        int cnt = Math.Min((gameObjectCount - i), part.MaxInstances);
                        for (int j = 0; j < cnt; j++)
                        {

                            // ワールド変換行列は使わずに3次元座標ベクトルを作る
                            this.instanceParam0[j].X = this.gameObjects[i].Position.X;
                            this.instanceParam0[j].Y = this.gameObjects[i].Position.Y;
                            this.instanceParam0[j].Z = this.gameObjects[i].Position.Z;
                            this.instanceParam0[j].W = this.gameObjects[i].Scale;

                            // 回転行列としてクォータニオンを使わずにオイラー角で作る
                            if (modelPart >= 3 && modelPart <= 4)
                            {
                                float dummy = -180 * shot03.get_select_timer() / 100;
                                instanceParam1[j].X = MathHelper.ToRadians(dummy);
                                instanceParam1[j].X += gameObjects[i].RotateAxis.X;
                            }
                            else
                            {
                                instanceParam1[j].X = this.gameObjects[i].RotateAxis.X;
                            }
                            instanceParam1[j].Y = this.gameObjects[i].RotateAxis.Y;
                            instanceParam1[j].Z = this.gameObjects[i].RotateAxis.Z;
                            instanceParam1[j].W = this.gameObjects[i].Rotation;

                            // Param2 carries only the RGB colour; W is not written.
                            instanceParam2[j].X = this.gameObjects[i].color.X;
                            instanceParam2[j].Y = this.gameObjects[i].color.Y;
                            instanceParam2[j].Z = this.gameObjects[i].color.Z;
                            i++;
                        }

                        curEffect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        curEffect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        curEffect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                        curEffect.CommitChanges();

                        // The changed parameters are committed before drawing cnt instances.
                        part.Draw(cnt);
                    }
                    part.End_tec(what_mesh_tec_num);
                    modelPart++;
                }

            }
            base.GraphicsDevice.RenderState.DestinationBlend = de;
        }
        //--オブジェクト表示処理--//
    }
}
