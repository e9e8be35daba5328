/*
 * Runs one boss enemy as a per-update state machine. The boss has a single body model, two arms
 * and several pools of projectiles and effects, which are owned and registered as separate game
 * components. UpdateGameObjects picks an action mode whenever the current one ends, then runs the
 * matching action_N routine with the action timer. The routine moves the body, turns it and fires
 * patterns from the arm tips and shoulders. Health thresholds force a phase change at half health
 * and a death sequence below zero. Hit queries and damage calls from outside are routed to the
 * projectile pools or scaled before they reach the body's HP, and drawing batches the bodies
 * through shader instancing.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Matrix = Microsoft.Xna.Framework.Matrix;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Vector3 = Microsoft.Xna.Framework.Vector3;
using Vector4 = Microsoft.Xna.Framework.Vector4;
using MathHelper = Microsoft.Xna.Framework.MathHelper;

using Microsoft.Xna.Framework.Graphics.PackedVector;
using InstancePipeline;

namespace jalvaNex
{
    /// <summary>
    /// Boss built on BOSS_01_INC. The base supplies gameObjects, the random source rnd, all_e, the
    /// eye state and the model and instancing fields this class fills in and reads.
    /// </summary>
    class boss_02 : BOSS_01_INC
    {
        /// <summary>
        /// Model count passed to the base constructor; only mod_name[0] is filled below.
        /// </summary>
        const int MOD_MAX = 1;

        /// <summary>
        /// Orange tint reused by the burst effects and, scaled by 1.5, by the items dropped during
        /// the death sequences.
        /// </summary>
        Vector4 def_color = new Vector4 ( 1.0f , 0.4f , 0.1f , 1.0f);

        /// <summary>
        /// One arm-shot pool per arm. Index h here matches the arm index given to
        /// arm.get_arm_top(h) and arm.get_arm_roll(h, 0).
        /// </summary>
        boss_02_shot_01[] shot01 = new boss_02_shot_01[2]; 
        boss_02_shot_02 shot02;
        boss_02_shot_03 shot03;
        boss_02_shot_04 shot04;

        /// <summary>
        /// Compared against the freshly chosen action mode in UpdateGameObjects; a match forces
        /// mode 1.
        /// </summary>
        int act_mode_flg;

        /// <summary>
        /// Slot picked by action_1 on its previous run, kept so the same slot is not chosen twice
        /// in a row.
        /// </summary>
        int move_target_id;

        /// <summary>
        /// Number of arms and shoulders; every per-arm loop and array in this class is sized by it.
        /// </summary>
        const int s1_max = 2;

        /// <summary>
        /// Full HP given to each body in set_obj. Half of it (25000) is the threshold that starts
        /// phase two.
        /// </summary>
        float HP_def = 50000;

        boss_02_arm arm;

        /// <summary>
        /// ef1 gives muzzle-style flashes at set positions. ef2 slots are also polled in action_4
        /// for their position, roll and shot flag, which seed extra shot02 fire.
        /// </summary>
        boss_02_effect_01 ef1;boss_02_effect_02 ef2;

        /// <summary>
        /// Degrees added to the body rotation R on each call while an action is in its turning
        /// window. A zero Z in action_1 marks the centre slots.
        /// </summary>
        Vector3 move_act_roll = Vector3.Zero;
        /// <summary>
        /// Aim of each shoulder in degrees, steered by repeated all_e.homing calls and used as the
        /// base angle for shoulder shots.
        /// </summary>
        Vector3[] shol_shot_roll = new Vector3[s1_max];

        /// <summary>
        /// Extra eye offset exposed through get_add_eye_point. It is set to z 15 in action_2 and z
        /// 20 in action_4, and reset to zero whenever a new action is chosen.
        /// </summary>
        Vector3 add_eye_point = Vector3.Zero;

        /// <summary>
        /// Phase in degrees of the sine that gates shot04 fire in action_4 on hard difficulty;
        /// action_4 resets it at act 2.
        /// </summary>
        float s04_timer;

        /// <summary>
        /// Builds the body model name and creates each sub-component: two shot01 pools, shot02,
        /// shot03, shot04, the arm and two effects. Each is added to Game.Components so XNA updates
        /// and draws it alongside this boss.
        /// </summary>
        public boss_02(int id , Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, AL, MOD_MAX, Random_Seed)
        {

            ID = id;
            ID_count = 0;

            // Body model path for model slot 0, the only slot given by MOD_MAX.
            mod_name[0] = "MODEL/ENEMY/ST2/BOSS/boss_02_body"; 

            // One shot01 pool and one zeroed shoulder aim per arm.
            for (int i = 0; i < s1_max;i++ )
            {
                shot01[i] = new boss_02_shot_01(game, E, AL, Random_Seed);
                this_game.Components.Add(shot01[i]);

                shol_shot_roll[i] = Vector3.Zero;
            }

            shot02 = new boss_02_shot_02(game, E, AL, Random_Seed);
            this_game.Components.Add(shot02);

            shot03 = new boss_02_shot_03(game, E, AL, Random_Seed);
            this_game.Components.Add(shot03);

            shot04 = new boss_02_shot_04(game, E, AL, Random_Seed);
            this_game.Components.Add(shot04);

            // The leading 100 is passed as the arm's id, separate from this boss's id.
            arm = new boss_02_arm(100, game, E, AL, Random_Seed);
            this_game.Components.Add(arm);

            ef1 = new boss_02_effect_01(game, E, AL, Random_Seed);
            this_game.Components.Add(ef1);

            ef2 = new boss_02_effect_02(game, E, AL, Random_Seed);
            this_game.Components.Add(ef2);

            damage = 100;
            atk_damage = 30;

            DrawOrder = 21;

            // Countdown shared with every shot pool through set_limit_timer. UpdateGameObjects
            // decrements it only while dead_timer is zero.
            limit_timer = 9000;
        }

        /// <summary>
        /// Disposes every component the constructor created before the base disposes itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            for (int i = 0; i < s1_max; i++)
            {
                shot01[i].Dispose();
            }

            shot02.Dispose();
            shot03.Dispose();
            shot04.Dispose();

            arm.Dispose();
            
            ef1.Dispose();
            ef2.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// gameObjects store RotateAxis in radians while the action code works in degrees. This
        /// writes a degree vector back as radians; roll_convert_deg reads it out again.
        /// </summary>
        void roll_convert_set(int i, Vector3 R)
        {
            gameObjects[i].RotateAxis.X = MathHelper.ToRadians ( R.X );
            gameObjects[i].RotateAxis.Y = MathHelper.ToRadians ( R.Y );
            gameObjects[i].RotateAxis.Z = MathHelper.ToRadians ( R.Z );
        }

        /// <summary>
        /// Reads the body's RotateAxis as degrees so the actions can ease and add angles in degrees
        /// and store them back through roll_convert_set.
        /// </summary>
        Vector3 roll_convert_deg(int i)
        {
            Vector3 R = Vector3.Zero;

            R.X = MathHelper.ToDegrees ( gameObjects[i].RotateAxis.X ) ;
            R.Y = MathHelper.ToDegrees ( gameObjects[i].RotateAxis.Y ) ;
            R.Z = MathHelper.ToDegrees ( gameObjects[i].RotateAxis.Z ) ;

            return R;
        }

        /// <summary>
        /// Spawns a glow at P on even act values only, so it blinks on alternate timer values; i is
        /// not read.
        /// </summary>
        void light ( int i , float act , Vector3 P)
        {
            if(act % 2 == 0)all_e.bom_ef_2.set_obj_4(P , 1 , 12 , 5 , -0.2f , Vector3.Zero , def_color );
        }

        /// <summary>
        /// Fires the two-shot arm fan from both arm tips. It fires on act multiples of 5, or of 3
        /// on hard difficulty, so each firing adds 2 arms times 2 shots.
        /// </summary>
        void set_gia ( int i , float act , float d)
        {
            Vector3 R = roll_convert_deg(i);

            float S = 1f;

            float cnt_max = 5f;

            if(all_e.get_hard()==1)cnt_max = 3f;

            for (int h = 0; h < s1_max; h++)
            {
                // The same act test runs for each arm, so both arms fire on the same timer values.
                if (act % cnt_max == 0)
                {
                    for (int k = 0; k < 2; k++)
                    {
                        // In phase two (dead_flg above 0) the shot size argument goes from 1 to
                        // 1.5.
                        if (gameObjects[i].dead_flg > 0)S = 1.5f;

                        Vector3 RR = R;

                        // Arm 0 aims 90 and 180 degrees below its current arm roll, and arm 1 aims
                        // 90 and 180 above it. For example, an arm roll Z of 10 gives arm 0
                        // offsets of -80 and -170.
                        if(h == 0)RR += new Vector3 ( 0 , 0 , arm.get_arm_roll(h,0).Z -90 - k*90);
                        if(h == 1)RR += new Vector3 ( 0 , 0 , arm.get_arm_roll(h,0).Z +90 + k*90);

                        shot01[h].set_obj(gameObjects[i].ID,arm.get_arm_top(h) , RR , S , 0.1f);
                    }
                }
            }
        }

        /// <summary>
        /// Entry sequence. It ends after act 300 by clearing action_flg and zeroing dead_timer.
        /// dead_timer starts at 1 in set_obj and is increased here, so damage and the limit
        /// countdown stay blocked until this action ends.
        /// </summary>
        void action_0(int i, float act)
        {
            Vector3 R = roll_convert_deg(i);

            gameObjects[i].dead_timer += 1;

            // First 120 values: each call closes 1% of the gap between R and (20, 0, -360) and 2%
            // of the gap between height Y and 5, while the eye roll spins up.
            if (act < 120)
            {
                R -= new Vector3 ( 20 , 0 , -360 );
                R *= 0.99f;
                R += new Vector3 ( 20 , 0 , -360 );

                gameObjects[i].eye_roll += 10f;

                gameObjects[i].Position.Y -= 5f;
                gameObjects[i].Position.Y *= 0.98f;
                gameObjects[i].Position.Y += 5f;
            }

            // After 120 the rotation closes 5% of its gap to Z 180 per call and the shot motion
            // ramps toward 100.
            if (act > 120)
            {
                R -= new Vector3 ( 0 , 0 , 180 );
                R *= 0.95f;
                R += new Vector3 ( 0 , 0 , 180 );

                shot_motion_update ( i , 1);

                gameObjects[i].eye_roll -= 15f;
            }

            // On act 230, 235 and 240, w runs from -3 to 2 and fires six shot03 shots 60 degrees
            // apart, which covers the full circle.
            if (act >= 230 && act <= 240 && act % 5 == 0)
            {
                Vector4 dc = new Vector4 ( 1.0f , 0.25f , 0.1f , 1.0f );

                for(float w = -3 ; w < 3 ; w ++)shot03.set_obj(gameObjects[i].Position , new Vector3 (0 , 0 , 60*w) , 210 , 1.5f , 0.3f , dc , 5);
           

                ef1.set_obj(gameObjects[i].Position , R , 45 , 10 , 0.5f , new Vector4 ( 1.0f , 0.4f , 0.1f , 1f ) , new Vector3(0 , 0 , rnd.Next(-5,6)) , 1);
            }

            // At act 270 two growing bursts (w = 1 and 2 scale size, life and spread) plus a ring
            // mark the end of the entry.
            if (act == 270)
            {
                for(int w = 1 ; w < 3 ; w++)all_e.bom_ef_2.set_obj_4(gameObjects[i].Position , 1 , 30 * w , 7 * w , 0.2f * w , Vector3.Zero , def_color );

                all_e.bom_ef_3.set_obj(gameObjects[i].Position , 90 , 10 , 0.5f , def_color );
            }

            roll_convert_set(i, R);

            if (act > 300)
            {
                gameObjects[i].action_flg = false;
                gameObjects[i].dead_timer = 0;
            }
        }

        /// <summary>
        /// Main move-and-shoot cycle. At act 10 it picks one of several slots and eases toward it.
        /// Side slots turn the body and fire set_gia fans; centre slots open the arms and fire
        /// three-shot fans. It then runs two shoulder volleys and ends after act 420.
        /// </summary>
        void action_1(int i, float act)
        {
            Vector3 R = roll_convert_deg(i);

            if (act == 10)
            {
                // rd0 ranges 0 to 6. On a repeat it becomes rd0 + 1, so a repeated 6 becomes 7.
                // Values 5, 6 and 7 all fall to the default slot.
                int rd0 = rnd.Next(0, 7);

                if (move_target_id != rd0)
                {
                    move_target_id = rd0;
                }
                else
                {
                    rd0 += 1;
                    move_target_id = rd0;
                }

                switch (rd0)
                {
                    case 0://正面中央
                        gameObjects[i].target_pos = new Vector3(0, 20, 0);
                        move_act_roll = Vector3.Zero;
                        break;
                    case 1://左・中央・高
                        gameObjects[i].target_pos = new Vector3(15, 12, 0);
                        move_act_roll = new Vector3(0, 0, 2);               
                        break;
                    case 2://右・中央・高
                        gameObjects[i].target_pos = new Vector3(-15, 12, 0);
                        move_act_roll = new Vector3(0, 0, -2);
                        break;
                    case 3://左・中央・低
                        gameObjects[i].target_pos = new Vector3(10, 5, 0);
                        move_act_roll = new Vector3(0, 0, 1.5f);
                        break;
                    case 4://右・中央・低
                        gameObjects[i].target_pos = new Vector3(-10, 5, 0);
                        move_act_roll = new Vector3(0, 0, -1.5f);
                        break;
                    default://正面中央2
                        gameObjects[i].target_pos = new Vector3(0, 15, 0);
                        move_act_roll = Vector3.Zero;
                        break;
                }
            }
          
            // Each call moves the body 2.5% of its remaining distance to target_pos. For example,
            // 40 units away becomes 39 units away after one call.
            gameObjects[i].Position -= gameObjects[i].target_pos;
            gameObjects[i].Position *= 0.975f;
            gameObjects[i].Position += gameObjects[i].target_pos;

            // Turning window. R gains move_act_roll per call; on side slots the arms also fire
            // from act 31.
            if (act > 10 && act < 180)
            {
                arm.set_target_arm_roll_all(0,new Vector3 ( 0 , 0 , 0 ));
                arm.set_target_arm_roll_all(1,new Vector3 ( 0 , 0 , 0 ));

                R += move_act_roll;

                for (int i0 = 0; i0 < s1_max; i0++) light(i, act, arm.get_arm_top(i0));

                if (move_act_roll.Z != 0 && act > 30)set_gia(i, act, 1);
            }

            // Centre slots have zero turn. The arms spread to -45 and +45, and R is passed through
            // all_e.homing twice per call toward target_pos.
            if (move_act_roll.Z == 0)
            {
                arm.set_target_arm_roll_all(0,new Vector3 ( 0 , 0 , -45 ));
                arm.set_target_arm_roll_all(1,new Vector3 ( 0 , 0 , 45 ));

                for (int j = 0; j < s1_max; j++)R = all_e.homing(gameObjects[i].Position, R, target_pos, 0.5f);

                if (act > 10 && act < 180)
                {
                    for (int i0 = 0; i0 < s1_max; i0++) light(i, act, arm.get_arm_top(i0));

                    if (act > 60)
                    {
                        float S = 1f;

                        for (int j = 0; j < s1_max; j++)
                        {
                            // From act 61 to 179, on multiples of 7, each arm fires three shots 45
                            // degrees apart. Arm 0 gets offsets -90, -135 and -180 from its arm
                            // roll; arm 1 gets the mirrored ones.
                            if (act % 7 == 0)
                            {
                                for (int k = 0; k < 3; k++)
                                {
                                    if (gameObjects[i].dead_flg > 0)S = 1.5f;

                                    Vector3 RR = R;

                                    if(j == 0)RR += new Vector3 ( 0 , 0 , arm.get_arm_roll(j,0).Z -90 - k*45);
                                    if(j == 1)RR += new Vector3 ( 0 , 0 , arm.get_arm_roll(j,0).Z +90 + k*45);

                                    shot01[j].set_obj(gameObjects[i].ID , arm.get_arm_top(j) , RR , S , 0.4f);
                                }
                            }
                        }
                    }
                }
            }

            // At act 260 both shoulder aims are reset to the body rotation before the second
            // volley, and homing continues from there.
            if (act == 260)for (int i0 = 0; i0 < s1_max;i0++ )shol_shot_roll[i0 ] = R;

            // From act 211 each shoulder aim gets ten homing steps per call toward target_pos.
            if (act > 210)
            {
                for (int i0 = 0; i0 < s1_max;i0++ )
                {
                    Vector3 A = arm.get_shol_pos (i0);

                    for(int j = 0 ; j < 10 ;j++)shol_shot_roll[i0] = all_e.homing(A,shol_shot_roll[i0] , target_pos , 2f);
                }
            }

            // Two volley windows, acts 211 to 240 and 301 to 330. Flashes come at 211, 215, 301
            // and 305, and three-way shot03 bursts (-40, 0 and +40 degrees) on multiples of 10.
            if ((act > 210 && act <= 240) ||  (act > 300 && act <= 330))
            {
                for (int i0 = 0; i0 < s1_max; i0++)
                {
                    Vector3 A = arm.get_shol_pos ( i0 );

                    if (act == 211 || act == 215 || act == 301 || act == 305)
                        ef1.set_obj(A , R , 45 , 12 , -0.4f , new Vector4 ( 1.4f , 0.5f , 0.15f , 1f ) , new Vector3(0 , 0 , rnd.Next(-5,6)) , 1);

                    // The last shot03 argument is 5 in phase two and 3 otherwise, the only
                    // difference between the two phases here.
                    if (act % 10 == 0)
                    {
                        Vector4 dc = new Vector4 ( 1.0f , 0.25f , 0.1f , 1.0f );

                        for(float w = -1 ; w < 2 ; w ++)
                        {
                            if (gameObjects[i].dead_flg > 0)
                                shot03.set_obj(A , new Vector3 (0 , 0 , 40*w) + shol_shot_roll[i0] , 360 , 1 , 0.3f , dc , 5);
                            else
                                shot03.set_obj(A , new Vector3 (0 , 0 , 40*w) + shol_shot_roll[i0] , 360 , 1 , 0.3f , dc , 3);
                        }
                    }
                }
            }

            roll_convert_set(i, R);

            // On exit the arms are straightened and each arm pool is told move_start.
            if (act > 420)
            {
                arm.set_target_arm_roll_all(0,new Vector3 ( 0 , 0 , 0 ));
                arm.set_target_arm_roll_all(1,new Vector3 ( 0 , 0 , 0 ));

                for (int j = 0; j < s1_max; j++)shot01[j].move_start();

                gameObjects[i].action_flg = false;
            }
        }

        /// <summary>
        /// Rolling dash. At act 2 it picks a spot and pushes the eye forward. It rolls around X
        /// until 120, then sweeps a blue shot02 fan from both shoulders between 151 and 219, and
        /// ends after 280.
        /// </summary>
        void action_2(int i, float act)
        {
            Vector3 R = roll_convert_deg(i);

            // Two homing steps per call toward the origin, run before any other change to R.
            for (int j = 0; j < s1_max; j++)R = all_e.homing(gameObjects[i].Position, R, Vector3.Zero, 0.5f);

            if (act == 2)
            {
                move_act_roll = new Vector3(3.5f, 0, 0);

                // x is -25, 0 or 25; y is 15 to 25.
                gameObjects[i].target_pos = new Vector3(rnd.Next(-1, 2) * 25, 20 + rnd.Next(-5, 6), 0);
                add_eye_point = new Vector3(0, 0, 15);
            }

            if (act > 2)
            {
                gameObjects[i].Position -= gameObjects[i].target_pos;
                gameObjects[i].Position *= 0.975f;
                gameObjects[i].Position += gameObjects[i].target_pos;
            }

            // Between 11 and 119 R.X gains 3.5 per call and drops by 360 once past 360, keeping it
            // in range.
            if (act > 10 && act < 120)
            {
                R += move_act_roll;

                if (R.X > 360)
                    R.X -= 360;

                // Hard difficulty only: the shoulders aim (three extra strong steps before act
                // 30), glow on even values, and from 71 to 119 fire a three-way shot04 spread
                // every 4 values.
                if (all_e.get_hard() == 1)
                {
                    for (int j = 0; j < s1_max; j++)
                    {
                        Vector3 A = arm.get_shol_pos(j);

                        for (int j2 = 0; j2 < 2; j2++)shol_shot_roll[j] = all_e.homing(A, shol_shot_roll[j], target_pos, 1f);
                        if (act < 30)
                        {
                            for (int j2 = 0; j2 < 3; j2++)shol_shot_roll[j] = all_e.homing(A, shol_shot_roll[j], target_pos, 5f);
                        }

                        if (act > 10 && act % 2 == 0)all_e.bom_ef_2.set_obj_4(A, 1, 20, 4, -0.1f, Vector3.Zero, new Vector4(1.2f, 0.15f, 0.5f, 1f));

                        if (act > 70 && act < 120 && act % 4 == 0)
                        {
                            for (float k = -1; k < 2; k++)shot04.set_obj(1, A, new Vector3(0, 0, 45 * k) + shol_shot_roll[j], 1.4f, 1f);            
                        }
                    }
                }   
            }

            // After 120 the X roll decays by 10% per call. Each shoulder aims at a point 25 units
            // from the body along its local Y, rotated by the body's Z angle.
            if (act > 120)
            {
                R.X *= 0.9f;

                Vector3 kaiten = new Vector3 ( 0 , 25 , 0 );

                kaiten = Vector3.Transform ( kaiten , Matrix.CreateRotationZ ( MathHelper.ToRadians(R.Z) ) );

                for (int i0 = 0; i0 < s1_max; i0++)
                {
                    Vector3 A = arm.get_shol_pos ( i0 );
                    for (int j = 0; j < 10; j++)shol_shot_roll[i0] = all_e.homing(A, shol_shot_roll[i0], gameObjects[i].Position + kaiten, 4f);
                }                    
            }

            // Flashes every 3 values. The inner even test means the fan itself fires only on
            // multiples of 6 from 156 to 216.
            if (act > 150 && act < 220 && act % 3 == 0)
            {
                float hch = 0.85f;

                for(int j = 0 ; j < 2 ;j++)
                {
                    Vector3 A = arm.get_shol_pos ( j );
                    ef1.set_obj(A , R , 10 , 5 , 0.4f , new Vector4 ( 0.1f , 0.7f , 1.5f , 1f ) , new Vector3(0 , 0 , rnd.Next(-5,6)) , 1);

                    if (act % 2 == 0)
                    {
                        Vector4 dc = new Vector4 ( 0.0f , 0.25f , 0.8f , 1f );

                        float kz = 2;

                        float keisu = 1;

                        if(gameObjects[i].dead_flg > 0)keisu = 0.5f;

                        // With keisu 1, w takes -2, -1, 0, 1 and 2, so 5 shots. In phase two keisu
                        // is 0.5, giving ten values from -2 to 2.5.
                        for(float w = -kz ; w < kz + 1 ;w+=keisu)
                        {
                            // wy grows with w squared and takes w's sign, and is zero at w = 0.
                            // For example, w = 2 gives wy = 4 and V_a = (1.275, 0.68, 0) with hch
                            // = 0.85; w = 0 gives (2.125, 0, 0).
                            float wy = 2 + (w*w)*0.5f;

                            if (w < 0)wy *= -1;
                            if (w == 0)wy = 0;

                            Vector3 V_a = new Vector3 ( (2.5f - (w*w)*0.25f) * hch , 0.2f * wy * hch , 0 );

                            shot02.set_obj(A , new Vector3 (0 , 0 , 0) + shol_shot_roll[j] , 360 / hch , 1 , 0.3f*hch , dc , V_a , 0f);
                        }
                    }
                }
            }

            // Clears the eye offset and the turn before releasing the action, so the next action
            // starts from zero turn.
            if (act > 280)
            {
                add_eye_point = new Vector3(0, 0, 0);
                move_act_roll = Vector3.Zero;

                gameObjects[i].action_flg = false;
            }

            roll_convert_set(i, R);
        }

        /// <summary>
        /// Long scripted action measured from fixed offsets. The windows end at 60, 90, 300 (90 +
        /// 210), 420, 540 and the end value 780. The values 300, 420 and 540 lie in no window, so
        /// target_pos and move_act_roll carry over on those calls.
        /// </summary>
        void action_3(int i, float act)
        {
            Vector3 R = roll_convert_deg(i);

            float sz = 0.975f;

            float target_next = 60;

            float sr_0 = 90;  
            
            float s_0 = 210;

            float s_0_y = 120;  
            
            float s_1 = 120;

            float s_1_y = 240;

            // Before act 60 the body heads to the origin and Z closes 1.5% of its gap to 180 per
            // call.
            if (act < target_next)
            {
                gameObjects[i].target_pos = new Vector3(0, 0, 0);
                R.Z -= 180;
                R.Z *= 0.985f;
                R.Z += 180;

                move_act_roll = Vector3.Zero;
            }
            // At exactly 60 the target becomes (0, 20, 0) and a 2-degree turn per call starts,
            // lasting until the next window zeroes it.
            if (act == target_next)
            {
                gameObjects[i].target_pos = new Vector3(0, 20, 0);
                move_act_roll = new Vector3(0, 0, 2);
            }

            if (act > target_next && act < sr_0)
            {
                arm.set_target_arm_roll_all(0,new Vector3 ( 0 , 0 , 0 ));
                arm.set_target_arm_roll_all(1,new Vector3 ( 0 , 0 , 0 ));
            }

            // Shoulder aims are reset to the body rotation once, at act 90.
            if (act == sr_0)for (int i0 = 0; i0 < s1_max;i0++ )shol_shot_roll[i0 ] = R;

            // Acts 91 to 299: no turn, and Z eases 3% toward 180. From 121 to 210 the shoulders
            // home and fire three-way shot03 on multiples of 25, which gives 125, 150, 175 and
            // 200.
            if (act > sr_0 && act < sr_0 + s_0)
            {
                if (act > sr_0 + 30 && act <= sr_0 + 120)
                {
                    for (int i0 = 0; i0 < s1_max; i0++)
                    {
                        Vector3 A = arm.get_shol_pos ( i0 );

                        for(int j = 0 ; j < 10 ; j ++)shol_shot_roll[i0] = all_e.homing(A, shol_shot_roll[i0], target_pos, 2f);

                        if (act % 25 == 0)
                        {    
                            Vector4 dc = new Vector4 ( 1.0f , 0.25f , 0.1f , 1.0f );

                            for(float w = -1 ; w < 2 ; w ++)
                            {
                                if (gameObjects[i].dead_flg > 0)
                                    shot03.set_obj(A , new Vector3 (0 , 0 , 40*w) + shol_shot_roll[i0] , 360 , 1 , 0.3f , dc , 5);
                                else
                                    shot03.set_obj(A , new Vector3 (0 , 0 , 40*w) + shol_shot_roll[i0] , 360 , 1 , 0.3f , dc , 3);
                            }
                        }
                    }
                }

                arm.set_target_arm_roll_all(0,new Vector3 ( 0 , 0 , 0 ));
                arm.set_target_arm_roll_all(1,new Vector3 ( 0 , 0 , 0 ));

                move_act_roll = new Vector3(0, 0,0);
                R.Z -= 180;
                R.Z *= 0.97f;
                R.Z += 180;

                for (int i0 = 0; i0 < s1_max; i0++) light(i, act, arm.get_arm_top(i0));
            }

            // Acts 301 to 419: a faster 3% approach to (0, -30, 0), arms at +45 and -45, and
            // set_gia fans.
            if (act > sr_0 + s_0 && act < sr_0 + s_0 + s_0_y)
            {
                sz = 0.97f;

                gameObjects[i].target_pos = new Vector3(0, -30, 0);
                move_act_roll = new Vector3(0, 0, 0);

                arm.set_target_arm_roll_all(0,new Vector3 ( 0 , 0 , 45 ));
                arm.set_target_arm_roll_all(1,new Vector3 ( 0 , 0 , -45 ));

                R.Z -= 180;
                R.Z *= 0.95f;
                R.Z += 180;

                for (int i0 = 0; i0 < s1_max; i0++) light(i, act, arm.get_arm_top(i0));

                set_gia ( i , act , 1);
            }

            // Acts 421 to 539: back toward the origin while turning -1 degree per call.
            if (act > sr_0 + s_0 + s_0_y && act < sr_0 + s_0 + s_0_y + s_1)
            {
                arm.set_target_arm_roll_all(0,new Vector3 ( 0 , 0 , 0 ));
                arm.set_target_arm_roll_all(1,new Vector3 ( 0 , 0 , 0 ));

                sz = 0.975f;

                gameObjects[i].target_pos = new Vector3(0, 0, 0);
                move_act_roll = new Vector3(0, 0, -1);

                for (int i0 = 0; i0 < s1_max; i0++) light(i, act, arm.get_arm_top(i0));
            }

            // Hard difficulty only, acts 421 to 719 (780 minus 60). The shoulders glow, and from
            // 466 on multiples of 5 fire three shot04 shots 30 degrees apart. The fan is offset
            // +90 for shoulder 0 and -90 for shoulder 1.
            if (act > sr_0 + s_0 + s_0_y  && act < sr_0 + s_0 + s_0_y + s_1 + s_1_y - 60 && all_e.get_hard() == 1)
            {    
                for (int i0 = 0; i0 < s1_max; i0++)
                {
                    Vector3 A = arm.get_shol_pos ( i0 );

                    if (act > sr_0 + s_0 + s_0_y && act % 2 == 0)all_e.bom_ef_2.set_obj_4(A, 1, 20, 4, -0.1f, Vector3.Zero, new Vector4(1.2f, 0.15f, 0.5f, 1f));

                    if (act > sr_0 + s_0 + s_0_y + 45 && act % 5 == 0)
                    {
                        for (float j = -1; j < 2; j++)shot04.set_obj(1, A, R + new Vector3(0, 0, 30 * j + 90 * (1 - 2 * i0)), 1f, 0.5f);
                    }
                }
            }

            // sz is 0.975 by default and 0.97 only in the 301 to 419 window.
            gameObjects[i].Position -= gameObjects[i].target_pos;
            gameObjects[i].Position *= sz;
            gameObjects[i].Position += gameObjects[i].target_pos;

            R += move_act_roll;

            roll_convert_set(i, R);

            // Ends after 780, straightening the arms and starting the arm shots' move phase.
            if (act > sr_0 + s_0 + s_0_y + s_1 + s_1_y)
            {
                arm.set_target_arm_roll_all(0,new Vector3 ( 0 , 0 , 0 ));
                arm.set_target_arm_roll_all(1,new Vector3 ( 0 , 0 , 0 ));

          
                for (int j = 0; j < s1_max; j++)shot01[j].move_start();

                gameObjects[i].action_flg = false;
            }
        }

        /// <summary>
        /// Spin attack. The body rises to (0, 25, 0) and turns 1.5 degrees per call. ef2 rings
        /// spawned every 90 values emit shot02 crosses, plus a sine-gated shoulder barrage on hard
        /// difficulty. It eases Z toward 180 after 600 and ends after 660.
        /// </summary>
        void action_4(int i, float act)
        {
            Vector3 R = roll_convert_deg(i);

            if (act == 2)
            {
                move_act_roll = new Vector3(0, 0, 1.5f);

                gameObjects[i].target_pos = new Vector3(0, 25, 0);
                add_eye_point = new Vector3(0, 0, 20);

                s04_timer = 0;
            }

            if (act > 2)
            {
                gameObjects[i].Position -= gameObjects[i].target_pos;
                gameObjects[i].Position *= 0.975f;
                gameObjects[i].Position += gameObjects[i].target_pos;
            }

            // Z wraps by 360 once past 360, as X does in action_2.
            if (act > 10 && act < 600)
            {
                R += move_act_roll;

                if (R.Z > 360)
                    R.Z -= 360;
            }

            // Fires on 90, 180 and so on up to 540.
            if (act > 50 && act < 600 && act % 90 == 0)
            {
                // rnd.Next(-1, 1) yields -1 or 0. A 0 becomes 1, so the ring spin is -1.5 or 1.5.
                float rrd = rnd.Next (-1,1);

                if (rrd == 0)rrd = 1;

                rrd *= 1.5f;

                // The loop runs once, with i0 = 1.
                for(int i0 = 1 ; i0 < 2 ; i0+=2)ef2.set_obj( target_pos , Vector3.Zero , 180 , 0.5f , 0.06f , new Vector4 ( 1.4f , 0.4f , 0.2f , 1f ) , new Vector3(0 , 0 , rrd*i0) , 0);
            }

            if (act > 120 && act < 600)
            {
                if (all_e.get_hard() == 1)
                {
                    // From act 181, s04_timer advances 10 degrees while the sine is positive and 2
                    // while it is not. The positive half therefore lasts 18 calls and the other
                    // half about 90.
                    float sc = (float)Math.Sin(MathHelper.ToRadians ( s04_timer ) );

                    if(act > 180)
                    {
                        if (sc > 0)s04_timer += 10;
                        else s04_timer += 2;
                    }

                    for (int i0 = 0; i0 < s1_max; i0++)
                    {
                        Vector3 A = arm.get_shol_pos ( i0 );

                        for(int j = 0 ; j < 2 ; j ++)shol_shot_roll[i0] = all_e.homing(A, shol_shot_roll[i0], target_pos, 1f);
                        if (act < 180)
                        {
                            for(int j = 0 ; j < 3 ; j ++)shol_shot_roll[i0] = all_e.homing(A, shol_shot_roll[i0], target_pos, 5f);
                        }

                        if (act > 150 && act % 2 == 0)all_e.bom_ef_2.set_obj_4(A, 1, 20, 4, -0.1f, Vector3.Zero, new Vector4(1.2f, 0.15f, 0.5f, 1f));

                        // Shoulders fire only in the positive half of the sine and on multiples of
                        // 4.
                        if (act > 180 && sc > 0 && act % 4 == 0)
                        {
                            for (float w = -1; w < 2; w++)shot04.set_obj(1, A, new Vector3(0, 0, 45 * w) + shol_shot_roll[i0], 1.8f, 0.8f);            
                        }
                    }
                }

                // Polls every ef2 slot. Slots flagged by get_shot_flg(i0, 120) fire four shot02
                // shots every 4 life-timer values. The four shots are get_shot_pos rotated by 0,
                // 90, 180 and 270 degrees around the slot position, each aimed along the ring roll
                // plus 90 * j - 180.
                for(int i0 = 0 ; i0 < ef2.get_max();i0++)
                {
                    float G = ef2.get_life_timer(i0);
                    bool S = ef2.get_shot_flg (i0,120);

                    if (S && G % 4 == 0)
                    {
                        for(int j = 0 ; j < 4 ; j ++)
                        {
                            Vector3 A = ef2.get_shot_pos(i0);

                            A = Vector3.Transform ( A , Matrix.CreateRotationZ ( MathHelper.ToRadians(90*j) ) );

                            A += ef2.get_pos ( i0 );

                            shot02.set_obj_2(A , ef2.get_roll ( i0 ) + new Vector3 ( 0 , 0 , 90*j-180 ) , 1.5f , 0.3f , new Vector4 ( 1.5f , 0.2f , 0.1f , 1f ));
                        } 
                    }

                    // G % 1 is zero whenever the life timer is a whole number, so the four glows
                    // are placed on those values.
                    if (G % 1 == 0)
                    {
                        for(int j = 0 ; j < 4 ; j ++)
                        {
                            Vector3 A = ef2.get_shot_pos(i0);

                            A = Vector3.Transform ( A , Matrix.CreateRotationZ ( MathHelper.ToRadians(90*j) ) );

                            A += ef2.get_pos ( i0 );

                            all_e.bom_ef_2.set_obj_4(A,1,10,3 , -0.2f , Vector3.Zero , new Vector4(1.5f , 0.25f , 0.15f , 1));        
                        }  
                    }
                }
            }

            if (act > 600)
            {
                R -= new Vector3 ( 0 , 0 , 180 );
                R *= 0.975f;
                R += new Vector3 ( 0 , 0 , 180 );
            }

            if (act > 660)
            {
                add_eye_point = new Vector3(0, 0, 0);
                move_act_roll = Vector3.Zero;

                gameObjects[i].action_flg = false;
            }

            roll_convert_set(i, R);
        }

        /// <summary>
        /// Phase-two transition, entered from UpdateGameObjects when HP drops below half. It clears
        /// the boss shots at act 10 and sheds items and bursts every 5 values until 360. At 480 it
        /// hands over to action_4 with dead_flg 2 and dead_timer 0, which re-enables damage.
        /// </summary>
        void action_6(int i, float act)
        {
            Vector3 R = roll_convert_deg(i);

            // While dead_timer keeps rising, hit_damage and hit_bom_damage apply nothing and
            // limit_timer is paused.
            gameObjects[i].dead_timer += 1;
            gameObjects[i].Position *= 0.98f;

            if (act == 10)shot_void(i);

            if (act < 360)
            {
                if (act % 5 == 0)
                {
                    // Random offset up to 6 units, turned by (r - 0.5) * 360 degrees, so anywhere
                    // within 180 degrees either way.
                    Vector3 pv = new Vector3 ( 0 , (float)(rnd.NextDouble()) * 6 , 0);
                    pv = Vector3.Transform(pv , Matrix.CreateRotationZ ( MathHelper.ToRadians((float)(rnd.NextDouble())-0.5f)*360));

                    all_e.item.set_obj(gameObjects[i].Position + pv , 3 , def_color * 1.5f , 2 , 1.25f , 180);
                    all_e.bom_ef_2.set_obj(gameObjects[i].Position + pv , 2 , 3 , new Vector4 ( 1.0f , 0.4f , 0.1f , 1.0f ));

                    all_e.se.play_se_bom(4);
                }

                R.X *= 0.995f;
                R.Z -= 0.3f;
            }
            else
            {
                R -= new Vector3 ( 0 , 0 , 180 );
                R *= 0.9f;
                R += new Vector3 ( 0 , 0 , 180 );
            }

            if (act == 420)
            {
                // The arm tint becomes (1, 1, 1, 1) minus (2, 1.2, 0.4, 1), which is (-1, -0.2,
                // 0.6, 0).
                arm.set_tex_col(Vector4.One - new Vector4 ( 2.0f , 1.2f , 0.4f , 1f ));

                all_e.se.play_se_voice(6);
            }

            if (act > 480)
            {
                gameObjects[i].dead_flg = 2;
                gameObjects[i].dead_timer = 0;

                gameObjects[i].action_flg = true;
                gameObjects[i].action_mode = 4;
                gameObjects[i].action_timer = 0;
            }

            roll_convert_set(i, R);
        }

        /// <summary>
        /// Final death sequence, entered when HP drops below zero in phase two. Small item bursts
        /// come every 8 values and large ones every 30 until 460. After 460 the text effect is set,
        /// dead_flg becomes 4 and the arm parts are voided, on every call past that point.
        /// </summary>
        void action_7(int i, float act)
        {
            Vector3 R = roll_convert_deg(i);

            gameObjects[i].dead_timer += 1;

            gameObjects[i].Position *= 0.99f;

            // Clears this boss's shots once, at act 10.
            if (act == 10)shot_void(i);

            if (act < 460)
            {
                if (act % 8 == 0)
                {
                    Vector3 pv = new Vector3 ( 0 , (float)(rnd.NextDouble()) * 8 , 0);
                    pv = Vector3.Transform(pv , Matrix.CreateRotationZ ( MathHelper.ToRadians((float)(rnd.NextDouble())-0.5f)*360));

                    all_e.item.set_obj(gameObjects[i].Position + pv , 2 , def_color * 1.5f , 2 , 1.25f , 180);
                    all_e.bom_ef_2.set_obj(gameObjects[i].Position + pv , 2 , 3 , new Vector4 ( 1.0f , 0.4f , 0.1f , 1.0f ));

                    all_e.se.play_se_bom(4);
                }

                // Every 30 values a larger drop (10 items) with a ring and a heavier explosion
                // sound.
                if (act % 30 == 0)
                {
                    Vector3 pv = new Vector3 ( 0 , (float)(rnd.NextDouble()) * 10 , 0);
                    pv = Vector3.Transform(pv , Matrix.CreateRotationZ ( MathHelper.ToRadians((float)(rnd.NextDouble())-0.5f)*360));

                    all_e.item.set_obj(gameObjects[i].Position + pv , 10 , def_color * 1.5f , 2 , 1.25f , 180);
                    all_e.bom_ef_2.set_obj(gameObjects[i].Position + pv , 5 , 3 , new Vector4 ( 1.0f , 0.4f , 0.1f , 1.0f ));
                    all_e.bom_ef_3.set_obj(gameObjects[i].Position + pv , 30 , 2 , 0.4f , def_color );

                    all_e.se.play_se_bom(1);
                }

                R.Z -= 0.15f;
            }

            if (act > 460)
            {
                all_e.inte.set_text_flg ( 120 , gameObjects[i].Position , 1 , 40 , true , new Vector4 ( 1.0f , 0.4f , 0.1f , 1.0f ) );

                gameObjects[i].dead_flg = 4;

                arm.void_part();
            }

            roll_convert_set(i, R);
        }

        /// <summary>
        /// Per-update driver. It updates each body, reports HP, applies the HP thresholds, picks
        /// the next action when the current one has ended, and dispatches on action_mode. It then
        /// syncs the arm shots and the arm to the body and pushes the limit countdown to every shot
        /// pool. Bodies whose Update returns false are exploded, scored and voided.
        /// </summary>
        protected override void UpdateGameObjects()
        {
            // i is advanced only on the live branch; the removal branch calls void_obj on the same
            // index.
            for (int i = 0; i < gameObjectCount; )
            {
                if (gameObjects[i].Update(lost_range, eye))
                {
                    all_e.set_boss_HP(gameObjects[i].HP);
                    all_e.set_boss_HP_MAX(HP_def);

                    // Phase-two trigger. HP is clamped to exactly half, so one large hit cannot
                    // skip the phase. For example, HP 25100 hit down to 24800 is set back to
                    // 25000.
                    if (gameObjects[i].dead_flg == 0 && gameObjects[i].HP < HP_def*0.5f)
                    {
                        gameObjects[i].HP = HP_def*0.5f;

                        gameObjects[i].dead_flg = 1;
                        gameObjects[i].action_mode = 6;
                        gameObjects[i].action_flg = true;
                        gameObjects[i].action_timer = 0;
                    }

                    // Death trigger, checked only once action_6 has set dead_flg to 2.
                    if (gameObjects[i].dead_flg == 2 && gameObjects[i].HP < 0)
                    {
                        gameObjects[i].dead_flg = 3;
                        gameObjects[i].action_mode = 7;
                        gameObjects[i].action_flg = true;
                        gameObjects[i].action_timer = 0;
                    }

                    // After mode 1, a roll of 0 to 3 picks mode 2, 3, then 4 or 1, then 4 or 2;
                    // the 4 needs phase two. Any other finished mode returns to 1, so mode 1
                    // alternates with the others.
                    if (!gameObjects[i].action_flg)
                    {
                        add_eye_point = new Vector3 ( 0 , 0 , 0);
                        //行動を変化させる
                        if (gameObjects[i].action_mode == 1)
                        {
                            int rd_act = rnd.Next(0, 4);

                            switch (rd_act)
                            {
                                case 0:
                                    gameObjects[i].action_mode = 2;
                                    break;
                                case 1:
                                    gameObjects[i].action_mode = 3;
                                    break;
                                case 2:
                                    if (gameObjects[i].dead_flg > 0)
                                        gameObjects[i].action_mode = 4;
                                    else
                                        gameObjects[i].action_mode = 1;
                                    break;
                                case 3:
                                    if (gameObjects[i].dead_flg > 0)
                                        gameObjects[i].action_mode = 4;
                                    else
                                        gameObjects[i].action_mode = 2;
                                    break;
                                default:
                                    gameObjects[i].action_mode = 1;
                                    break;
                            }

                            if (act_mode_flg == gameObjects[i].action_mode)
                            {
                                gameObjects[i].action_mode = 1;
                                act_mode_flg = gameObjects[i].action_mode;
                            }
                        }
                        else
                        {
                            gameObjects[i].action_mode = 1;
                        }

                        gameObjects[i].action_flg = true;
                        gameObjects[i].action_timer = 0;
                    }

                    // Modes without a branch here, such as 5, run no action.
                    float timer_sub = gameObjects[i].action_timer;
                   
                    if (gameObjects[i].action_mode == 0)
                        action_0(i, timer_sub);
                    else if (gameObjects[i].action_mode == 1)
                        action_1(i, timer_sub);
                    else if (gameObjects[i].action_mode == 2)
                        action_2(i, timer_sub);
                    else if (gameObjects[i].action_mode == 3)
                        action_3(i, timer_sub);
                    else if (gameObjects[i].action_mode == 4)
                        action_4(i, timer_sub);
                    else if (gameObjects[i].action_mode == 6)
                        action_6(i, timer_sub);
                    else if (gameObjects[i].action_mode == 7)
                        action_7(i, timer_sub);

                    // Keeps each arm pool's position and rotation tied to its arm tip every
                    // update.
                    for (int i0 = 0; i0 < s1_max; i0++)shot01[i0].set_pos_ID(gameObjects[i].ID, arm.get_arm_top ( i0 ), gameObjects[i].RotateAxis);
                    for (int i0 = 0; i0 < s1_max; i0++)shot01[i0].sort_one(gameObjects[i].ID);

                    // The arm follows the body position, and its jiki state receives the body
                    // rotation converted back to degrees.
                    for (int i0 = 0; i0 < s1_max; i0++)
                    {
                        arm.set_target_shol_state(i0, gameObjects[i].Position , Vector3.Zero);

                        arm.set_jiki_state(gameObjects[i].Position , new Vector3 ( MathHelper.ToDegrees(gameObjects[i].RotateAxis.X) , MathHelper.ToDegrees(gameObjects[i].RotateAxis.Y) , MathHelper.ToDegrees(gameObjects[i].RotateAxis.Z) ) );
                    }

                    // The countdown pauses while dead_timer is non-zero, that is during entry and
                    // the death sequences.
                    if (gameObjects[i].dead_timer == 0)
                        limit_timer--;

                    for (int i0 = 0; i0 < s1_max; i0++)shot01[i0].set_limit_timer(limit_timer);

                    shot02.set_limit_timer(limit_timer);
                    shot03.set_limit_timer(limit_timer);
                    shot04.set_limit_timer(limit_timer);

                    i++;
                }
                else
                {
                    // Removal path: explosion, 108 items, 50000 score, and the arm shots tied to
                    // this body's ID are voided before the slot is released.
                    set_bom(i);

                    all_e.item.set_obj(gameObjects[i].Position , 108 , def_color * 1.5f , 2.5f , 1.5f , 180);
                    all_e.add_score(50000);
                    all_e.se.play_se_bom(1);

                    for (int i0 = 0; i0 < s1_max; i0++)shot01[i0].void_ID(gameObjects[i].ID);

                    void_obj(i);
                }
            }

            // Trims the live count if targetObjectCount was lowered.
            if (targetObjectCount < gameObjectCount)gameObjectCount = targetObjectCount;
        }

        /// <summary>
        /// Voids the arm shots tied to this body's ID and clears shot02, shot03 and shot04.
        /// </summary>
        void shot_void(int i)
        {
            for(int j = 0 ; j < s1_max ;j++)
            shot01[j].void_ID(gameObjects[i].ID);
            shot02.void_shot();
            shot03.void_shot();
            shot04.void_shot();
        }

        /// <summary>
        /// stm of 1 ramps shot_motion up by 4 per call to 100; any other value eases it down by 2
        /// per call to 0.
        /// </summary>
        void shot_motion_update(int i , float stm)
        {
            if (stm == 1)
            {
                if (gameObjects[i].shot_motion < 100)
                    gameObjects[i].shot_motion += 4;
                else
                    gameObjects[i].shot_motion = 100;
            }
            else
            {
                if (gameObjects[i].shot_motion > 0)
                    gameObjects[i].shot_motion -= 2;
                else
                    gameObjects[i].shot_motion = 0;
            }
        }

        /// <summary>
        /// Same ramp as shot_motion_update, applied to back_motion.
        /// </summary>
        void back_motion_update(int i , float stm)
        {
            if (stm == 1)
            {
                if (gameObjects[i].back_motion < 100)
                    gameObjects[i].back_motion += 4;
                else
                    gameObjects[i].back_motion = 100;
            }
            else
            {
                if (gameObjects[i].back_motion > 0)
                    gameObjects[i].back_motion -= 2;
                else
                    gameObjects[i].back_motion = 0;
            }
        }

        /// <summary>
        /// Adds a large orange ring on top of the base explosion.
        /// </summary>
        public override void set_bom(int i)
        {
            base.set_bom(i);

            all_e.bom_ef_3.set_obj(gameObjects[i].Position , 120 , 4 , 0.3f , new Vector4 ( 1.0f , 0.4f , 0 , 1 ) );
        }

        /// <summary>
        /// Spawns one body at P with action mode act, if there is room below targetObjectCount. It
        /// also resets the arm pools for the new ID, sets HP and hit size, and places the arm.
        /// </summary>
        public override void set_obj(Vector3 P , int act)
        {
            if (gameObjectCount < targetObjectCount)
            {
                Vector3 scale = new Vector3(0, 0.23f, 0);
                Vector4 rol = new Vector4 ( 0 , 0 , 180 , 0 );

                // Random Z value between -2.5 and 2.5, passed to the body as r_timer.
                Vector3 r_timer = new Vector3 ( 0 , 0 , (float)((rnd.NextDouble() - 0.5) * 5) );

                gameObjects[gameObjectCount++].set_obj(P, 6, scale, rol, r_timer, new Vector4(1,1,1,1), ID_count);

                for(int i0 = 0 ; i0 < s1_max ;i0++)
                {
                shot01[i0].set_ID_timer(ID_count,0);
                shot01[i0].void_shot_ID_count(ID_count);

                shot01[i0].set_pos_ID(ID_count, gameObjects[gameObjectCount - 1].Position, gameObjects[gameObjectCount - 1].RotateAxis);
                }
                // IDs cycle 0 to 29; after 29 the next body gets 0.
                ID_count ++;
                if(ID_count >= 30)ID_count = 0;

                //数値をセットする。
                gameObjects[gameObjectCount - 1].action_mode = act;
                gameObjects[gameObjectCount - 1].set_HP(HP_def);
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(5, 0, 0, 10520.7f));

                // Starts at 1 so the body takes no damage until action_0 zeroes it.
                gameObjects[gameObjectCount - 1].dead_timer = 1;

                arm.set_obj(gameObjects[gameObjectCount - 1].Position , 0);
            }
        }

        /// <summary>
        /// Sums the damage every projectile pool deals to a target at P with hit size H. shot04 is
        /// checked through its own hit_check_damage_sord.
        /// </summary>
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            float ret_d = 0;

            for(int i = 0 ; i < s1_max ;i++)ret_d += shot01[i].hit_check_damage(P, H, D);

            ret_d += shot02.hit_check_damage(P, H, D);
            ret_d += shot03.hit_check_damage(P, H, D);
            ret_d += shot04.hit_check_damage_sord(P, H, D);

            return ret_d;
            
          }

        /// <summary>
        /// Same resistance vector for every body index.
        /// </summary>
        public override Vector4 get_resist(int i)
        {
            return new Vector4 ( 1 , 0.8f , 0.7f, 1 );
        }

        /// <summary>
        /// Scales incoming damage: 0.8, then 0.75 on hard, 0.8 in phase two, and 0.7 when applied,
        /// only while dead_timer is zero. For example, 100 on hard in phase two gives 80, then 60,
        /// then 48, so 33.6 is removed.
        /// </summary>
        public override void hit_damage(int i, float d)
        {
            d *= 0.8f;

            if (all_e.get_hard() == 1)d *= 0.75f;

            if (gameObjects[i].dead_flg > 0)
                d *= 0.8f;

            if (gameObjects[i].dead_timer == 0)gameObjects[i].add_HP(-d * 0.7f);
        }

        /// <summary>
        /// Same chain as hit_damage, but the hard factor is 0.8. For example, 100 on hard in phase
        /// two removes 35.84.
        /// </summary>
        public override void hit_bom_damage(int i, float d)
        {
            d *= 0.8f;

            if (all_e.get_hard() == 1)d *= 0.8f;

            if (gameObjects[i].dead_flg > 0)
                d *= 0.8f;

            if (gameObjects[i].dead_timer == 0) gameObjects[i].add_HP(-d * 0.7f);
        }

        public override int get_shot_type()
        {
            return 3;
        }

        /// <summary>
        /// Shot index 0 and 1 map to the two arm pools and 2 to shot02. Any other index yields 0
        /// here and a zero result in the matching getters below.
        /// </summary>
        public override int get_shot_max(int sn)
        {
            if (sn == 0)return shot01[0].get_max();
            if (sn == 1)return shot01[1].get_max();
            if (sn == 2)return shot02.get_max();

            return 0;
        }

        public override Vector3 get_shot_pos(int sn, int i)
        {
            if (sn == 0)return shot01[0].get_pos(i);
            if (sn == 1)return shot01[1].get_pos(i);
            if (sn == 2)return shot02.get_pos(i);

            return Vector3.Zero;
        }

        public override Vector4 get_shot_hit_size(int sn, int i)
        {
            if (sn == 0)return shot01[0].get_hit_size(i);
            if (sn == 1)return shot01[1].get_hit_size(i);
            if (sn == 2)return shot02.get_hit_size(i);

            return Vector4.Zero;
        }

        public override float get_shot_damage(int sn, int i)
        {
            if (sn == 0)return shot01[0].get_damage(i);
            if (sn == 1)return shot01[1].get_damage(i);
            if (sn == 2)return shot02.get_damage(i);

            return 0;
        }

        /// <summary>
        /// Forwards damage to one shot in the pool chosen by sn; other sn values are ignored.
        /// </summary>
        public override void hit_shot_damage(int sn , int i , float D)
        {
            if (sn == 0)shot01[0].set_damage(i,D);
            if (sn == 1)shot01[1].set_damage(i,D);
            if (sn == 2)shot02.set_damage(i,D);
        }

        public override Vector3 get_add_eye_point()
        {
            return add_eye_point;
        }

        /// <summary>
        /// Draws every body of each model through shader instancing. Per model part it sizes the
        /// instance arrays and begins the technique with the eye matrices. It then uploads position
        /// and scale, rotation axis and angle, and colour into three Vector4 arrays, one batch at a
        /// time.
        /// </summary>
        protected override void DrawGameObjectsWithShaderInstancing()
        {
            for (int i = 0; i < M_MAX; i++)
            {
                int P = 0;
                int T = 0;

                foreach (InstancedModelPart part in instancedModel[i].ModelParts)
                {
                    // Arrays only grow, so they always hold at least MaxInstances entries for the
                    // current part.
                    if (instanceParam0.Length < part.MaxInstances)
                    {
                        instanceParam0 = new Vector4[part.MaxInstances];
                        instanceParam1 = new Vector4[part.MaxInstances];
                        instanceParam2 = new Vector4[part.MaxInstances];
                    }

                    Effect effect = part.Effect;

                    float a = 1;

                    T = 0;

                    part.Begin_tec(eye.get_view(), eye.get_projection() , eye.get_eye_pos() , T );

                    //全display分のnoallの描画を一気に行う。
                    int numObjectsRemaining = gameObjectCount;
                    // Reset for each part so every part draws all bodies from the start.
                    int gameObjectIndex = 0;

                    while (numObjectsRemaining > 0)
                    {
                        // Batches are capped at the part's MaxInstances. For example, 70 bodies
                        // with a cap of 30 draw as 30, 30 and 10.
                        int objectsThisBatch = Math.Min(numObjectsRemaining, part.MaxInstances);

                        for (int j = 0; j < objectsThisBatch; j++)
                        {
                            instanceParam0[j].X = gameObjects[gameObjectIndex].Position.X;
                            instanceParam0[j].Y = gameObjects[gameObjectIndex].Position.Y;
                            instanceParam0[j].Z = gameObjects[gameObjectIndex].Position.Z;
                            instanceParam0[j].W = gameObjects[gameObjectIndex].Scale*a;

                            instanceParam1[j].X = gameObjects[gameObjectIndex].RotateAxis.X;
                            instanceParam1[j].Y = gameObjects[gameObjectIndex].RotateAxis.Y;
                            instanceParam1[j].Z = gameObjects[gameObjectIndex].RotateAxis.Z;
                            instanceParam1[j].W = gameObjects[gameObjectIndex].Rotation;

                            instanceParam2[j].X = gameObjects[gameObjectIndex].color.X;
                            instanceParam2[j].Y = gameObjects[gameObjectIndex].color.Y;
                            instanceParam2[j].Z = gameObjects[gameObjectIndex].color.Z;
                            instanceParam2[j].W = gameObjects[gameObjectIndex].color.W;

                            gameObjectIndex++;
                        }

                        effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                        // In the XNA Effect API, changed parameters inside an active pass are sent
                        // to the device only after CommitChanges, so it must come before Draw.
                        effect.CommitChanges();

                        part.Draw(objectsThisBatch);

                        numObjectsRemaining -= objectsThisBatch;
                    }

                    //　モデルの描画を終了する。
                    part.End_tec(T);

                    P++;
                }
            }
        }
    }
}
