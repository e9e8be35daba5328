/*
 * Drives a left and right arm model that follow a body position and roll set from outside through
 * set_jiki_state, and are steered by set_arm_roll, set_open_flg, set_set_flg and set_add_color.
 * Each UpdateGameObjects call eases the shared arm fields toward their targets and grows or
 * shrinks every spawned object. The instanced draw then sends that shared arm state to the shader
 * once per model part, taking only Scale and color alpha from each object. set_obj spawns an
 * object with fixed HP and snaps the arms to the spawn point.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace jalvaNex
{
    class boss_04_arm : BOSS_01_INC
    {


        const int MOD_MAX = 2;
        const int ARM_MAX = 2;


        /// <summary>
        /// HP given to every object spawned by set_obj.
        /// </summary>
        private float HP_def= 50000.0f;

        /// <summary>
        /// Per-arm state, index 0 left and 1 right as in mod_name; rolls and open_timer are in
        /// degrees and become radians only in rotation matrices or shader parameters.
        /// </summary>
        private Vector3[] arm_pos = new Vector3[ARM_MAX];
        private Vector3[] arm_roll = new Vector3[ARM_MAX];
        private Vector3[] arm_roll_target = new Vector3[ARM_MAX];
        private float[] arm_mode = new float[ARM_MAX];
        private bool[] open_flg = new bool[ARM_MAX];
        private float[] open_timer = new float[ARM_MAX];



        private Vector3 jiki_roll;
        private Vector3 jiki_pos;

        /// <summary>
        /// Phase in degrees, advanced 4 per update and wrapped below 1440, passed to the shader as
        /// radians.
        /// </summary>
        private float wave_timer;

        private  Vector4 add_color = Vector4.Zero;
        private Vector4 target_add_color = Vector4.Zero;

        private bool set_flg;
        /// <summary>
        /// Starting at -100 offsets the arms by (0, -10, -2) through SET_POS_OFFSET, shrinking to
        /// zero as it climbs to 0.
        /// </summary>
        private float set_timer = -100.0f;

        /// <summary>
        /// Registers the two arm models and starts both arms with open_timer at its 180 end and
        /// zeroed positions and rolls.
        /// </summary>
        public boss_04_arm(int id,Game game, EYE_STATE E, All_effect AL, int Random_Seed) : base(game,E,AL,MOD_MAX,Random_Seed)
        {
            ID = id;
            ID_count = 0;

          mod_name[0] = "MODEL/ENEMY/ST4/BOSS/arm/boss_04_arm_left";
          mod_name[1] = "MODEL/ENEMY/ST4/BOSS/arm/boss_04_arm_right";


            jiki_roll = Vector3.Zero;
            jiki_pos = Vector3.Zero;

            for (int i = 0; i < ARM_MAX; i++)
            {
                arm_mode[i] = 0;
                arm_pos[i] = Vector3.Zero;
                arm_roll[i] = Vector3.Zero;
                arm_roll_target[i] = Vector3.Zero;
                open_flg[i] = false;
                open_timer[i] = 180.0f;
            }

            damage = 100.0f;
            atk_damage = 100.0f;


          

            DrawOrder = 21;


            limit_timer = 6000.0f;
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }


        /// <summary>
        /// Degree and radian helpers for an object's RotateAxis; roll_convert_deg inverts
        /// roll_convert_set.
        /// </summary>
        private void roll_convert_set(int i, Vector3 R)
        {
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

        public void set_jiki_state(Vector3 P,  Vector3 R)
        {
            jiki_pos = P;
            jiki_roll = R;
        }

        /// <summary>
        /// Sets only the target; UpdateGameObjects eases arm_roll toward it plus a per-side Z bias.
        /// </summary>
        public void set_arm_roll(int i,Vector3 R)
        {
            arm_roll_target[i] = R;
        }

        public void set_arm_mode(int i, float x )
        {
            arm_mode[i] = x;
        }

        public void set_open_flg(int i, bool F)
        {
            open_flg[i] = F;
        }

        public void set_set_flg( bool F)
        {
            set_flg = F;
        }

        /// <summary>
        /// Calls Update on each object and sets dead_flg 4 on those returning true; objects
        /// returning false are left as they are, not removed here.
        /// </summary>
        public void void_part()
        {
            int i = 0;
            while (i < gameObjectCount)
            {
                if (gameObjects[i].Update(lost_range, eye) == false)
                {
                    i++;
                    continue;
                }
                gameObjects[i].dead_flg = 4;
                i++;
            }


        }
        public Vector3 get_arm_top_pos(int i)
        {
            // D is +1 for arm 0 and -1 for arm 1, mirroring every offset and angle between the two
            // sides.
            float D = (1- i) * 2.0f-1.0f;
            // The result is relative to jiki_pos, not a world position.
            Vector3 Pos = arm_pos[i] - jiki_pos;

            Vector3 OFS = new Vector3(-25.0f *D, 0, 0);

       

            // The tip sits 25 units out on X, swung around Y by the open angle, then turned by arm
            // roll Z and body roll Z and Y; arm 0 with open_timer 180 turns (-25,0,0) into about
            // (25,0,0) before the roll steps.
            OFS = Vector3.Transform(OFS, Matrix.CreateRotationY(MathHelper.ToRadians(open_timer[i] * D)));

            OFS = Vector3.Transform(OFS, Matrix.CreateRotationZ(MathHelper.ToRadians(arm_roll[i].Z)));



            OFS = Vector3.Transform(OFS, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));


            OFS = Vector3.Transform(OFS, Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));


          
            return Pos + OFS;
        }

        /// <summary>
        /// Sets only the target; add_color eases toward it in UpdateGameObjects.
        /// </summary>
        public void set_add_color(Vector4 COL)
        {
            target_add_color = COL;
        }

        protected override void UpdateGameObjects()
        {


            wave_timer += 4;
            if (wave_timer > 1440)
            {
                wave_timer-=1440;
            }

            // Closes 3% of the gap to the target per update: from 0 toward 1 it goes 0.03, then
            // 0.0591.
            add_color -= target_add_color;
            add_color *= 0.97f;
            add_color += target_add_color;


            int i = 0;
            while (i < gameObjectCount)
            {
                // A false Update spawns the explosion and voids the object; i is not advanced, so
                // the same index is checked again.
                if (gameObjects[i].Update(lost_range, eye) == false)
                {
                    set_bom(i);
                    void_obj(i);
                    continue;
                }

                
                // While set_flg is on, set_timer climbs 2 per update to 0 (50 updates from -100)
                // and Scale grows 0.1 per update up to 6; when off, Scale shrinks 10% per update
                // and set_timer keeps its value.
                if (set_flg == true)
                {
                    if (set_timer < 0)
                    {
                        set_timer += 2.0f;
                    }
                    else
                    {
                        set_timer = 0;
                    }
                    gameObjects[i].Scale += 0.1f;
                    if (gameObjects[i].Scale > 6)
                    {
                        gameObjects[i].Scale = 6;
                    }
                }
                else
                {
                    gameObjects[i].Scale *= 0.9f;
                }


                // At set_timer -100 this is (0, -10, -2), at -50 it is (0, -5, -1), and zero from
                // 0 on.
                Vector3 SET_POS_OFFSET = new Vector3(0.0f, 10.0f * set_timer / 100.0f,
                    2.0f * set_timer / 100.0f);


                // This arm update sits inside the object loop, so the shared arm state advances
                // once per live object per call and not at all when none exist.
                for (int j = 0; j < 2; j++)
                {
                    float D = (1 - j) * 2.0f - 1.0f;


                    // Places the arms 12.5 units either side of jiki_pos, turned with the body's Z
                    // then Y roll.
                    Vector3 OFS = new Vector3(-12.5f * D, 0, 0);

                    // 機体ロールON
                    OFS = Vector3.Transform(OFS, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));


                    OFS = Vector3.Transform(OFS, Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));




                    arm_pos[j] = jiki_pos +OFS + SET_POS_OFFSET;
                    // Same 3% easing as add_color, toward the target roll plus a Z bias of -90
                    // degrees for arm 0 and +90 for arm 1.
                    arm_roll[j] -= (arm_roll_target[j]+ new Vector3(0,0,D*-90.0f));
                    arm_roll[j] *= 0.97f;
                    arm_roll[j] += (arm_roll_target[j]+ new Vector3(0,0,D * -90.0f));

                    // open_timer moves 2.5 per step toward 0 while open_flg is true and back
                    // toward 180 otherwise, so a full swing takes 72 steps.
                    if (open_flg[j] == true)
                    {
                        open_timer[j] -= 2.5f;
                        if (open_timer[j] < 0)
                        {
                            open_timer[j] = 0;
                        }
                    }
                    else
                    {
                        open_timer[j] += 2.5f;
                        if (open_timer[j] > 180.0f)
                        {
                            open_timer[j] = 180.0f;
                        }
                    }
                }

                i++;
            }

            // Trims the live count if targetObjectCount has been lowered.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

        }

        /// <summary>
        /// Ramps shot_motion up 4 per call while stm is 1, else down 2; the clamp applies on the
        /// call after a bound is crossed, so 98 becomes 102 and then 100.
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

        /// <summary>
        /// Same ramp and clamp timing as shot_motion_update, applied to back_motion.
        /// </summary>
        private void back_motion_update(int i, float stm)
        {
            if (stm == 1)
            {
                if (gameObjects[i].back_motion < 100)
                {
                    gameObjects[i].back_motion +=4;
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
        public override void set_bom(int i)
        {
            base.set_bom(i);
            // Adds an orange effect at the dying object's position after the base explosion.
            all_e.bom_ef_3.set_obj(gameObjects[i].Position, 120, 4, 0.3f, new Vector4(1.0f, 0.4f, 0.0f, 1.0f));
        }

        public override void set_obj(Vector3 P,  int act)
        {

            Vector3 S;
            Vector4 R;
            Vector3 V;
            float L;
            int i;

            // Spawns only while below targetObjectCount; the arm and body positions after this
            // block are reset even when nothing spawned.
            if (gameObjectCount < targetObjectCount)
            {
                S = new Vector3(0.0f, 0.23f, 0.0f);
                R = new Vector4(0.0f, 0.0f, 180.0f, 0.0f);
                // Random Z velocity in [-2.5, 2.5).
                V = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f) * 5;

                gameObjects[gameObjectCount++].set_obj(
                 P, 6, S, R, V, new Vector4(1, 1, 1, 1), ID_count);
                // ID_count cycles from 0 to 29 across spawns.
                ID_count++;
                if (ID_count >= 30)
                {
                    ID_count = 0;
                }
                gameObjects[gameObjectCount - 1].action_mode = act;

                L = HP_def;
                gameObjects[gameObjectCount - 1].set_HP(L);
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4( 2,0,0,(10000+520.7f)));
            }



            // Snaps the arms and jiki_pos to the spawn point so the next update starts from P.
            for (i = 0; i < M_MAX; i++)
            {
                arm_pos[i] =  P;
            }
            jiki_pos = P;
        }
        public override void hit_damage(int i, float d)
        {
            // Damage counts only while dead_timer is 0; hit_bom_damage applies a quarter, so a
            // bomb hit of 400 removes 100 HP.
            if (gameObjects[i].dead_timer == 0)
            {
                gameObjects[i].add_HP(-d);
            }
        }
        public override void hit_bom_damage(int i, float d)
        {
            if (gameObjects[i].dead_timer == 0)
            {
                gameObjects[i].add_HP(-d*0.25f);
            }
        }

        public override int get_shot_type()
        {
            return 0;
        }



        protected override void DrawGameObjectsWithShaderInstancing()
        {

            for (int m = 0; m < M_MAX; m++)
            {
                int j = 0;
                int pass = 0;
                foreach (InstancePipeline.InstancedModelPart part in instancedModel[m].ModelParts)
                {

                    // Grows all three parameter arrays together when a part allows more instances
                    // than instanceParam0 holds; they are never shrunk.
                    if (instanceParam0.Length < part.MaxInstances)
                    {
                        instanceParam0 = new Vector4[part.MaxInstances];
                        instanceParam1 = new Vector4[part.MaxInstances];
                        instanceParam2 = new Vector4[part.MaxInstances];
                    }

                    Effect effect = part.Effect;






                    float S = 1.0f;



                    // The second part of each model (j == 1) draws with pass 0, every other part
                    // with pass 1.
                    if (j == 1)
                    {
                        pass = 0;
                    }
                    else
                    {
                        pass = 1;
                    }




                    // wave_timer and add_color apply to every instance drawn with this part.
                    effect.Parameters["timer"].SetValue(MathHelper.ToRadians(wave_timer));
                    effect.Parameters["add_color"].SetValue(add_color);

                    // ビュー行列をシェーダーに送る
                    part.Begin_tec(eye.get_view(), eye.get_projection(),
            eye.get_eye_pos(), pass);


                    int currentModelNum = 0;
                    while (currentModelNum < gameObjectCount)
                    {
                        // Draws in batches of at most MaxInstances: 5 objects with MaxInstances 4
                        // draw as 4 then 1, with currentModelNum carrying over between batches.
                        int numToDraw = Math.Min(gameObjectCount - currentModelNum, part.MaxInstances);

                        for (int i = 0; i < numToDraw; i++)
                        {
                            //BOSS01Object[] gameObjectをシェーダーに渡す
                            instanceParam0[i].X = arm_pos[m].X;
                            // Every instance uses the shared arm_pos[m] and arm roll; only Scale
                            // comes from the object here.
                            instanceParam0[i].Y = arm_pos[m].Y;
                            instanceParam0[i].Z = arm_pos[m].Z;
                            instanceParam0[i].W = gameObjects[currentModelNum].Scale * S;
                            instanceParam1[i].X = MathHelper.ToRadians(arm_roll[m].X);
                            instanceParam1[i].Y = MathHelper.ToRadians(arm_roll[m].Y);
                            instanceParam1[i].Z = MathHelper.ToRadians(arm_roll[m].Z);


                            // arm open
                            if (j < 2)
                            {
                                // Only the first two parts of a model get the open angle, signed
                                // by D as in get_arm_top_pos; later parts get 0 so they do not
                                // swing.
                                float D = (1 - m) * 2.0f - 1.0f;
                                instanceParam1[i].W = MathHelper.ToRadians(open_timer[m] * D);
                            }
                            else
                            {
                                instanceParam1[i].W = 0;
                            }

                             
                            // Body roll in radians, with the object's color alpha in W.
                            instanceParam2[i].X = MathHelper.ToRadians(jiki_roll.X);  
                            instanceParam2[i].Y = MathHelper.ToRadians(jiki_roll.Y);
                            instanceParam2[i].Z = MathHelper.ToRadians(jiki_roll.Z);
                            instanceParam2[i].W = gameObjects[currentModelNum].color.W;

                            currentModelNum++;
                        }
                        effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                        // Pushes the filled arrays to the effect before this batch is drawn.
                        effect.CommitChanges();

                        // 一括描画！
                        part.Draw(numToDraw);
                    }



                    // Ends the pass chosen for this part before the next part picks its own.
                    part.End_tec(pass);
                    j++;
                }




            }



        }

    }
}
