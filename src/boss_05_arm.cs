/*
 * Drives a pair of boss arms as one game object. Each update eases the left and right shoulder
 * positions toward targets offset from a tracked body pose, eases each arm's rotation toward the
 * body roll plus a per-arm target, and fades a tint toward a target colour. Outside code feeds it
 * through set_jiki_state, set_target_shol_state, set_arm_roll_target, set_shol_pos_add and
 * set_add_color, and reads back shoulders, arm tips and arm rotations. The draw pass pairs model d
 * with shol_pos[d], shol_roll[d] and arm_roll[d] rather than with each object's own pose. Shoulder
 * rolls are used as radians; body and arm rolls are used as degrees.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

using InstancePipeline;

namespace jalvaNex
{
    class boss_05_arm : BOSS_01_INC
    {
        /// <summary>
        /// Number of models and of arms. Index 0 uses the negative-X offsets, and index 1 mirrors
        /// them to positive X throughout.
        /// </summary>
        private const int MOD_MAX = 2;

        /// <summary>
        /// Body pose written by set_jiki_state, with roll in degrees. UpdateGameObjects copies it
        /// into arm_jiki_pos and arm_jiki_roll before using it.
        /// </summary>
        Vector3 jiki_roll,jiki_pos;
        Vector3 arm_jiki_roll, arm_jiki_pos;
        /// <summary>
        /// Grows 4 per update and wraps once past 1440, so the shader timer, converted from
        /// degrees, spans four full turns before repeating.
        /// </summary>
        float wave_timer;

        float HP_def=50000;

        /// <summary>
        /// Current shoulder positions. Each update moves them 20% of the remaining gap toward
        /// target_shol_pos plus the rotated shoulder offset.
        /// </summary>
        Vector3[] shol_pos=new Vector3[2];
        /// <summary>
        /// Shoulder rolls in radians, copied straight from target_shol_roll each update with no
        /// easing.
        /// </summary>
        Vector3[] shol_roll = new Vector3[2];
        /// <summary>
        /// Arm rotations in degrees, eased toward arm_jiki_roll plus target_arm_roll on every axis.
        /// </summary>
        Vector3[] arm_roll = new Vector3[2];

        Vector3[] target_arm_roll =new Vector3[2];

        Vector3[] target_shol_pos=new Vector3[2];
        Vector3[] target_shol_roll = new Vector3[2];

        /// <summary>
        /// Tint sent to the shader. Each update keeps 97% of its distance to target_add_color, so a
        /// jump from 0 to 1 reads 0.03 after one update and about 0.059 after two.
        /// </summary>
        Vector4 add_color =Vector4.Zero;
        Vector4 target_add_color = Vector4.Zero;

        public boss_05_arm(int id,Game game, EYE_STATE E,All_effect AL,int Random_Seed)
            : base(game, E,AL, MOD_MAX, Random_Seed)
        {
            ID = id;
            ID_count = 0;

            // Model 0 is drawn with the index-0 shoulder and arm state, and model 1 with the
            // index-1 state.
            mod_name[0] = @"MODEL/ENEMY/ST5/BOSS/arm/boss_05_arm_left";
            mod_name[1] = @"MODEL/ENEMY/ST5/BOSS/arm/boss_05_arm_right";

            for (int i = 0; i < MOD_MAX; i++)
            {
                shol_pos[i] = Vector3.Zero;
                shol_roll[i] = Vector3.Zero;
                target_shol_pos[i] = Vector3.Zero;
                target_shol_roll[i] = Vector3.Zero;
                
                arm_roll[i] = Vector3.Zero;
                target_arm_roll[i] = Vector3.Zero;
            }
            jiki_roll = Vector3.Zero;
            jiki_pos = Vector3.Zero;

            arm_jiki_pos = Vector3.Zero;
            arm_jiki_roll = Vector3.Zero;

            damage = 100;
            atk_damage = 100;

            DrawOrder = 21;

            limit_timer = 6000;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Writes a degree rotation into object i's RotateAxis as radians. roll_convert_deg
        /// performs the reverse conversion.
        /// </summary>
        private void roll_convert_set(int i,Vector3 R)
        {
            gameObjects[i].RotateAxis.X = MathHelper.ToRadians(R.X);
            gameObjects[i].RotateAxis.Y = MathHelper.ToRadians(R.Y);
            gameObjects[i].RotateAxis.Z = MathHelper.ToRadians(R.Z);
        }

        private Vector3 roll_convert_deg(int i)
        {
            Vector3 p = Vector3.Zero;
            p.X = MathHelper.ToDegrees(gameObjects[i].RotateAxis.X);
            p.Y = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Y);
            p.Z = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Z);

            return p;
        }


        /// <summary>
        /// The roll given here reaches shol_roll unchanged, and get_arm_top and the draw pass then
        /// treat it as radians.
        /// </summary>
        public void set_target_shol_state(int i,Vector3 P,Vector3 R)
        {
            target_shol_pos[i] = P;
            target_shol_roll[i] = R;
        }

        public void set_jiki_state(Vector3 P, Vector3 R)
        {
            jiki_pos = P;
            jiki_roll = R;
        }

        /// <summary>
        /// Added to the base shoulder offset (-10,-1,-1) before the mirror step, so its X flips
        /// sign for arm 1 as well.
        /// </summary>
        Vector3 shol_pos_add = new Vector3(0,0,0);
        public void set_shol_pos_add(Vector3 P)
        {
            shol_pos_add = P;
        }

        public Vector3 get_shol_pos(int ff)
        {
            return shol_pos[ff];
        }

        public void set_arm_roll_target(int ff,Vector3 R)
        {
            target_arm_roll[ff] = R;
        }

        /// <summary>
        /// Returns a point 20 units out from the shoulder, on -X for arm 0 and +X for arm 1. It is
        /// turned about Z by the shoulder roll in radians, then by the arm's Z roll in degrees.
        /// Example: arm 0 with shoulder roll 0 and arm roll 90 gives shol_pos[0] + (0,-20,0).
        /// </summary>
        public Vector3 get_arm_top(int ff)
        {
            Vector3 P = new Vector3(-20, 0, 0);
            if (ff == 1)
            {
                P.X *= -1;
            }
            P = Vector3.Transform(P, Matrix.CreateRotationZ(shol_roll[ff].Z));

            P = Vector3.Transform(P, Matrix.CreateRotationZ(MathHelper.ToRadians(arm_roll[ff].Z)));


            return shol_pos[ff] + P;
        }

        /// <summary>
        /// Computes the same point as get_arm_top, step for step.
        /// </summary>
        public Vector3 get_sord_top(int ff)
        { 
            Vector3 P = new Vector3(-20, 0, 0);
            if (ff == 1)
            {
                P.X *= -1;
            }
            P = Vector3.Transform(P, Matrix.CreateRotationZ(shol_roll[ff].Z));

            P = Vector3.Transform(P, Matrix.CreateRotationZ(MathHelper.ToRadians(arm_roll[ff].Z)));


            return shol_pos[ff] + P;
        }

        /// <summary>
        /// Returns the eased arm rotation in degrees for arm ff.
        /// </summary>
        public Vector3 get_arm_roll(int ff,int n)
        {
            return arm_roll[ff];
        }

        /// <summary>
        /// Steps every object's Update without touching the arms and sets dead_flg to 4 on each one
        /// whose Update returns true. Objects are neither exploded nor removed here.
        /// </summary>
        public void void_part()
        {
            for (int i = 0; i < gameObjectCount; )
            {
                if (gameObjects[i].Update(lost_range, eye))
                {
                    gameObjects[i].dead_flg = 4;
                }
                i++;
            }

        }

        public void set_add_color(Vector4 COL)
        {
            target_add_color = COL;
        }

        protected override void UpdateGameObjects()
        {
            // The wrap subtracts rather than resets, so values just past 1440 keep their
            // overshoot.
            wave_timer += 4;
            if (wave_timer > 360 * 4)
            {
                wave_timer -= 360 * 4;
            }

            // Snapshots the body pose once, so both arms in this update use the same roll even if
            // set_jiki_state is called mid-frame.
            arm_jiki_pos = jiki_pos;
            arm_jiki_roll = jiki_roll;

            // Exponential ease toward the target tint: add = (add - target) * 0.97 + target.
            add_color -= target_add_color;
            add_color *= 0.97f;
            add_color += target_add_color;

            // i only advances for objects that survive Update. For a failed object, the loop moves
            // on only if set_bom and void_obj change slot i or gameObjectCount.
            for (int i = 0; i < gameObjectCount; )
            {

                if (gameObjects[i].Update(lost_range,eye))
                {
                    // The arm easing sits inside the per-object loop, so it runs once per live
                    // object in each update.
                    for (int ab = 0; ab < 2; ab++)
                    {
                        // Shoulder offset relative to the body, mirrored in X for arm 1 after
                        // shol_pos_add is added.
                        Vector3 sp = new Vector3(-10, -1, -1);
                        sp += shol_pos_add;

                        if (ab == 1)
                        {
                            sp.X *= -1;
                        }

                        // The offset is rotated by the body's Y, then X, then Z roll, all taken as
                        // degrees. Changing this order changes where the shoulders land whenever
                        // more than one axis is nonzero.
                        sp = Vector3.Transform(sp, Matrix.CreateRotationY(MathHelper.ToRadians(arm_jiki_roll.Y)));
                        sp = Vector3.Transform(sp, Matrix.CreateRotationX(MathHelper.ToRadians(arm_jiki_roll.X)));
                        sp = Vector3.Transform(sp, Matrix.CreateRotationZ(MathHelper.ToRadians(arm_jiki_roll.Z)));

                        // Keeps 80% of the gap to the goal. Example: a shoulder 10 units from its
                        // goal ends 8 units away after one update.
                        shol_pos[ab] -= target_shol_pos[ab] + sp;
                        shol_pos[ab] *= 0.80f;
                        shol_pos[ab] += target_shol_pos[ab] + sp;

                        shol_roll[ab] = target_shol_roll[ab];  //set_roll
   
                        // spe works out to 0.9475, below the 0.98 cap, so each axis closes 5.25%
                        // of its gap per update.
                        float spe = 1.0f - 0.0525f;
                        if (spe > 0.98f)
                        {
                            spe = 0.98f;
                        }

                        // Goal rotation in degrees: the body roll plus the per-arm target from
                        // set_arm_roll_target.
                        Vector3 a = arm_jiki_roll + target_arm_roll[ab];

                        // Shifts the current angle by one full turn when it is more than 180
                        // degrees from the goal, so the ease takes the short way round. Example:
                        // goal 350 and current 10 become current 370, which then eases to about
                        // 368.95 instead of sweeping down through 180.
                        if (a.Z - arm_roll[ab].Z > 180)
                        {
                            arm_roll[ab].Z += 360;
                        }
                        if (a.Z - arm_roll[ab].Z < -180)
                        {
                            arm_roll[ab].Z -= 360;
                        }

                        if (a.Y - arm_roll[ab].Y > 180)
                        {
                            arm_roll[ab].Y += 360;
                        }
                        if (a.Y - arm_roll[ab].Y < -180)
                        {
                            arm_roll[ab].Y -= 360;
                        }
                        if (a.X - arm_roll[ab].X > 180)
                        {
                            arm_roll[ab].X += 360;
                        }
                        if (a.X - arm_roll[ab].X < -180)
                        {
                            arm_roll[ab].X -= 360;
                        }

                        // Same exponential ease as the shoulders, applied to the unwrapped angles.
                        arm_roll[ab] -= a;
                        arm_roll[ab] *= spe;
                        arm_roll[ab] += a;
                    }

                    i++;
                }
                else
                {
                    // Triggers the explosion effect at the object before passing the slot to
                    // void_obj.
                    set_bom(i);
                    void_obj(i);
                }
            }

            // Drops any objects beyond targetObjectCount once the pass is done.
            if (targetObjectCount < this.gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        /// <summary>
        /// With stm equal to 1, shot_motion climbs 4 per call and holds at 100; any other value
        /// lowers it 2 per call and holds at 0. From 0 it takes 25 calls to reach 100 and 50 calls
        /// to fall back.
        /// </summary>
        private void shot_motion_update(int i,float stm)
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
        /// Same ramp as shot_motion_update, applied to back_motion: up 4 toward 100 when stm is 1,
        /// otherwise down 2 toward 0.
        /// </summary>
        private void back_motion_update(int i,float stm)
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
        /// Adds an orange bom_ef_3 burst at the object's position on top of the base explosion.
        /// </summary>
        public override void set_bom(int i)
        {
            
            base.set_bom(i);
            
            all_e.bom_ef_3.set_obj(gameObjects[i].Position, 120, 4f, 0.3f, new Vector4(1.0f, 0.4f, 0f, 1f));
        }

        /// <summary>
        /// Spawns only while below targetObjectCount, so a call with the pool full does nothing.
        /// </summary>
        public override void set_obj(Vector3 P, int act)
        {
            
            if (gameObjectCount < targetObjectCount)
            {
                Vector3 R = new Vector3(0, 0.23f, 0);
                Vector4 RS = new Vector4(0, 0, 180, 0);


                // Z velocity is uniform in [-2.5, 2.5), because NextDouble falls in [0,1) and is
                // shifted by 0.5 and scaled by 5.
                Vector3 V = new Vector3(0, 0, ((float)rnd.NextDouble() - 0.5f)*5);

                gameObjects[gameObjectCount++].set_obj(P,6, R, RS, V, new Vector4(1, 1, 1, 1),ID_count);
                // ID_count cycles through 0 to 29 and is passed to each new object's set_obj.
                ID_count++;
                if (ID_count >= 30)
                {
                    ID_count = 0;
                }
                gameObjects[gameObjectCount - 1].action_mode = act;

                gameObjects[gameObjectCount - 1].set_HP(HP_def);

                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(2, 0, 0, 10520.7f));

                // Snaps both shoulders onto the spawn point so the first eased updates start
                // there. Their roll is set to RS in radians, a half turn about Z.
                for (int i = 0; i < 2; i++)
                {
                    shol_pos[i] = P;
                    shol_roll[i] = new Vector3(MathHelper.ToRadians(RS.X), MathHelper.ToRadians(RS.Y), MathHelper.ToRadians(RS.Z));
                }

                // These values hold only until the next UpdateGameObjects, which overwrites them
                // from jiki_pos and jiki_roll.
                arm_jiki_pos = P;
                arm_jiki_roll = new Vector3(MathHelper.ToRadians(RS.X), MathHelper.ToRadians(RS.Y), MathHelper.ToRadians(RS.Z));
            }


        }

        /// <summary>
        /// Damage applies only while dead_timer is 0, so an object that has started dying takes no
        /// further hits.
        /// </summary>
        public override void hit_damage(int i, float d)
        {
            if (gameObjects[i].dead_timer == 0)
            {
                gameObjects[i].add_HP(-d);
            }
        }

        public override void hit_bom_damage(int i, float d)
        {

            if (gameObjects[i].dead_timer == 0)
            {
                // Explosion damage is quartered; for example, a hit worth 400 removes 100 HP.
                gameObjects[i].add_HP(-d * 0.25f);
            }
        }

        public override int get_shot_type()
        {
            return 1;
        }

        protected override void DrawGameObjectsWithShaderInstancing()
        {

            // Draws model d with arm d's pose. The arm state is shared, so every object drawn with
            // one model shares that model's arm pose.
            for (int d = 0; d < M_MAX; d++)
            {
                int tech = 0, a1 = 0;
                foreach (InstancedModelPart instances in this.instancedModel[d].ModelParts)
                {
                    
                    // The shared parameter arrays grow to fit the largest MaxInstances seen and
                    // are never shrunk.
                    if (this.instanceParam0.Length < instances.MaxInstances)
                    {
                        this.instanceParam0 = new Vector4[instances.MaxInstances];
                        this.instanceParam1 = new Vector4[instances.MaxInstances];
                        this.instanceParam2 = new Vector4[instances.MaxInstances];
                    }

                    Effect effect = instances.Effect;
                    float sc = 1.0f;

                    
                    // tech counts parts within the current model. The first part gets technique
                    // argument 1, and every later part gets 0, which is also passed to End_tec.
                    if (tech ==1)
                    {
                        a1 = 0;
                    }
                    else
                    {
                        a1 = 1;
                    }
                    // wave_timer holds degrees, so it is converted to radians for the shader.
                    effect.Parameters["timer"].SetValue(MathHelper.ToRadians(wave_timer));
                    effect.Parameters["add_color"].SetValue(add_color);
                    instances.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(),a1 );

                    int instancesToDraw = 0;
                    for (int i = 0; i < gameObjectCount; )
                    {
                        // Draws in batches of at most MaxInstances. For example, 5 objects with a
                        // limit of 2 give batches of 2, 2 and 1.
                        instancesToDraw = Math.Min(gameObjectCount - i, instances.MaxInstances);
                        for (int j = 0; j < instancesToDraw; ++j)
                        {
                            // Position, Z roll and arm rotation come from the shared arm arrays.
                            // Only scale, alpha and Rotation come from the object itself.
                            this.instanceParam0[j].X = shol_pos[d].X;
                            this.instanceParam0[j].Y = shol_pos[d].Y;
                            this.instanceParam0[j].Z = shol_pos[d].Z;

                            this.instanceParam0[j].W = gameObjects[i].Scale * sc;

                            this.instanceParam2[j].X = 0;
                            this.instanceParam2[j].Y = 0;
                            // The shoulder's Z roll is passed as stored, in radians; X and Y are
                            // sent as zero.
                            this.instanceParam2[j].Z = shol_roll[d].Z;
                            
                            this.instanceParam2[j].W = gameObjects[i].color.W;

                            // Arm rotation is stored in degrees and sent to the shader in radians.
                            this.instanceParam1[j].X = MathHelper.ToRadians(arm_roll[d].X);
                            this.instanceParam1[j].Y = MathHelper.ToRadians(arm_roll[d].Y);
                            this.instanceParam1[j].Z = MathHelper.ToRadians(arm_roll[d].Z);
                            
                            this.instanceParam1[j].W = gameObjects[i].Rotation;
                            ++i;
                        }
                        effect.Parameters["ShaderInstanceParams0"].SetValue(this.instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(this.instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(this.instanceParam2);

                        effect.CommitChanges();

                        instances.Draw(instancesToDraw);
                    }

                    instances.End_tec(a1);
                    tech++;
                }
            }
        }

    }
}
