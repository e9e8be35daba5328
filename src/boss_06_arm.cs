/*
 * Drives a stage boss's two arms, a left and a right model, whose pose is held once per side and
 * shared by every spawned instance rather than kept per object. Other code feeds targets through
 * the setters: player position and roll, shoulder targets, arm roll targets, tint, alpha, wave and
 * laser light. UpdateGameObjects then eases the stored pose toward them, moving shoulders 20% per
 * frame, arm roll about 5% per frame with wrap-around handling, and the tint 3% per frame. The
 * getters report the eased shoulder and arm-tip positions back, and
 * DrawGameObjectsWithShaderInstancing sends the pose to the shader as per-instance parameters for
 * each model. set_obj resets the pose to the spawn point whenever it adds an object.
 */
namespace jalvaNex
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    internal class boss_06_arm : BOSS_01_INC
    {
        /// <summary>
        /// Index 0 of every per-side array is the left arm and 1 the right, matching mod_name;
        /// get_arm_top and UpdateGameObjects mirror X when the index is 1.
        /// </summary>
        private const int MOD_MAX = 2;
        private Vector3 jiki_roll;
        private Vector3 jiki_pos;
        /// <summary>
        /// Eased shoulder positions, one per side, pulled in UpdateGameObjects toward
        /// target_shol_pos plus an offset turned by the player's roll.
        /// </summary>
        private Vector3[] shol_pos = new Vector3[MOD_MAX];
        private Vector3[] shol_roll = new Vector3[MOD_MAX];
        /// <summary>
        /// Arm rotation per side in degrees, converted to radians only in get_arm_top and when
        /// drawn; components can sit outside ±180 because the unwrap step shifts them by 360.
        /// </summary>
        private Vector3[] arm_roll = new Vector3[MOD_MAX];
        private Vector3[] target_arm_roll = new Vector3[MOD_MAX];
        private Vector4 add_color = Vector4.Zero;
        private Vector4 target_add_color = Vector4.Zero;
        /// <summary>
        /// Advanced by 4 each update and wrapped at 1440, then sent to the shader through
        /// ToRadians.
        /// </summary>
        private float wave_timer;
        private float body_alfa;
        private float wave_pow;
        private float wave_hz;
        private Vector3[] target_shol_pos = new Vector3[MOD_MAX];
        private Vector3[] target_shol_roll = new Vector3[MOD_MAX];
        /// <summary>
        /// Added to the base shoulder offset before the right side is mirrored, so a positive X
        /// moves the two shoulders in opposite directions along X.
        /// </summary>
        private Vector3 shol_pos_add = new Vector3(0, 0, 0);

        /// <summary>
        /// HP given to each object when set_obj spawns it.
        /// </summary>
        private float HP_def = 50000;

        //  レーザーライトカラー 
        private Vector4 laser_light_color = new Vector4(0.0f, 0.0f, 0.0f, 0.0f);
        private Vector3 laser_light_pos = new Vector3(0.0f, 0.0f, 0.0f);
        /// <summary>
        /// Copies of jiki_pos and jiki_roll taken at the start of UpdateGameObjects, so one update
        /// reads a single player state; the roll is read there as degrees.
        /// </summary>
        private Vector3 arm_jiki_pos;
        private Vector3 arm_jiki_roll;
        /// <summary>
        /// Passes MOD_MAX to the base as the model count and fills both models' content paths; all
        /// pose state starts at zero, so the arms sit at the origin until set_obj or the first
        /// update moves them.
        /// </summary>
        public boss_06_arm(int id, Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, AL, MOD_MAX, Random_Seed)
        {
            this.ID = id;
            this.ID_count = 0;
            this.mod_name[0] = "MODEL/ENEMY/ST6/BOSS/arm/boss_6_arm_left";
            this.mod_name[1] = "MODEL/ENEMY/ST6/BOSS/arm/boss_6_arm_right";
            for (int i = 0; i < MOD_MAX; i++)
            {
                this.shol_pos[i] = Vector3.Zero;
                this.shol_roll[i] = Vector3.Zero;
                this.target_shol_pos[i] = Vector3.Zero;
                this.target_shol_roll[i] = Vector3.Zero;
                this.arm_roll[i] = Vector3.Zero;
                this.target_arm_roll[i] = Vector3.Zero;
            }
            this.jiki_roll = Vector3.Zero;
            this.jiki_pos = Vector3.Zero;
            this.arm_jiki_pos = Vector3.Zero;
            this.arm_jiki_roll = Vector3.Zero;
            this.damage = 100;
            this.atk_damage = 100;
            this.DrawOrder = 21;
            this.limit_timer = 6000;
        }


        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }


        //  レーザーライトセットルーチン 
        public void set_laser_light(Vector3 P, Vector4 COL)
        {
            this.laser_light_pos = P;
            this.laser_light_color = COL;
        }
        /// <summary>
        /// Writes a degree vector into object i's RotateAxis as radians; roll_convert_deg is the
        /// inverse, so a RotateAxis.X of π reads back as 180.
        /// </summary>
        private void roll_convert_set(int i, Vector3 R)
        {
            this.gameObjects[i].RotateAxis.X = MathHelper.ToRadians(R.X);
            this.gameObjects[i].RotateAxis.Y = MathHelper.ToRadians(R.Y);
            this.gameObjects[i].RotateAxis.Z = MathHelper.ToRadians(R.Z);
        }
        private Vector3 roll_convert_deg(int i)
        {
            Vector3 Zero = Vector3.Zero;
            Zero.X = MathHelper.ToDegrees(this.gameObjects[i].RotateAxis.X);
            Zero.Y = MathHelper.ToDegrees(this.gameObjects[i].RotateAxis.Y);
            Zero.Z = MathHelper.ToDegrees(this.gameObjects[i].RotateAxis.Z);
            return Zero;
        }
        /// <summary>
        /// These values go straight to the alfa, wave_pow and wave_hz shader parameters on the next
        /// draw, with no easing.
        /// </summary>
        public void set_body_alfa(float alf, float w_pow, float w_hz)
        {
            this.body_alfa = alf;
            this.wave_pow = w_pow;
            this.wave_hz = w_hz;
        }
        //  パーツ動作セットルーチン 
        public void set_target_shol_state(int i, Vector3 P, Vector3 R)
        {
            this.target_shol_pos[i] = P;
            this.target_shol_roll[i] = R;
        }
        //  自機の位置向きセットルーチン 
        public void set_jiki_state(Vector3 P, Vector3 R)
        {
            this.jiki_pos = P;
            this.jiki_roll = R;
        }
        public void set_shol_pos_add(Vector3 P)
        {
            this.shol_pos_add = P;
        }
        public Vector3 get_shol_pos(int ff)
        {
            return this.shol_pos[ff];
        }
        public void set_arm_roll_target(int ff, Vector3 R)
        {
            this.target_arm_roll[ff] = R;
        }
        /// <summary>
        /// The tip lies 20 units from the eased shoulder, along -X for the left arm and +X for the
        /// right, turned about Z by the shoulder roll (radians) and then the arm's Z roll
        /// (degrees); X and Y rolls are not used. Example: left arm, shoulder at (5,0,0), both
        /// rolls zero gives (-15,0,0); with an arm Z roll of 90 it gives (5,-20,0).
        /// </summary>
        public Vector3 get_arm_top(int ff)
        {
            Vector3 zero = new Vector3(-20, 0, 0);
            if (ff == 1)
            {
                zero.X = zero.X * -1;
            }
            zero = Vector3.Transform(zero, Matrix.CreateRotationZ(shol_roll[ff].Z));
            zero = Vector3.Transform(zero, Matrix.CreateRotationZ(MathHelper.ToRadians(this.arm_roll[ff].Z)));
            return this.shol_pos[ff] + zero;
        }
        /// <summary>
        /// Computes exactly the same point as get_arm_top.
        /// </summary>
        public Vector3 get_sord_top(int ff)
        {
            Vector3 zero = new Vector3(-20, 0, 0);
            if (ff == 1)
            {
                zero.X = zero.X * -1;
            }
            zero = Vector3.Transform(zero, Matrix.CreateRotationZ(shol_roll[ff].Z));
            zero = Vector3.Transform(zero, Matrix.CreateRotationZ(MathHelper.ToRadians(this.arm_roll[ff].Z)));
            return this.shol_pos[ff] + zero;
        }
        /// <summary>
        /// Returns the whole eased arm roll in degrees; n is not read.
        /// </summary>
        public Vector3 get_arm_roll(int ff, int n)
        {
            return this.arm_roll[ff];
        }

        //  パーツ外し 
        public void void_part()
        {
            int i = 0;
            while (i < this.gameObjectCount)
            {
                if (this.gameObjects[i].Update(this.lost_range, this.eye))
                {
                    this.gameObjects[i].dead_flg = 4;
                    i++;
                }
                else
                {
                    i++;
                }
            }
        }
        //  体色変化 
        public void set_add_color(Vector4 COL)
        {
            this.target_add_color = COL;
        }
        protected override void UpdateGameObjects()
        {
            int i;
            // Starting from 0 the timer climbs to 1440, then the next step gives 1444, which wraps
            // to 4, so it cycles from 4 to 1440.
            this.wave_timer += 4;
            if (this.wave_timer > 1440)
            {
                this.wave_timer -= 1440;
            }
            this.arm_jiki_pos = this.jiki_pos;
            this.arm_jiki_roll = this.jiki_roll;
            // Eases the tint 3% of the way to its target each frame, add = target + (add - target)
            // × 0.97; going from 0 toward 1 it passes 0.5 after about 23 frames.
            add_color -= this.target_add_color;
            add_color *= 0.97f;
            add_color += this.target_add_color;
            i = 0;
            // The pose arrays are per side, not per object, so the pass for each live object steps
            // the same shared shoulders and arms.
            while (i < this.gameObjectCount)
            {
                if (this.gameObjects[i].Update(this.lost_range, this.eye))
                {
                    for (int ff = 0; ff < MOD_MAX; ff++)
                    {
                        //  ショルダー 
                        Vector3 zero = new Vector3(-10f, -1f, -1f);
                        zero += shol_pos_add;
                        if (ff == 1)
                        {
                            zero.X = zero.X * -1;
                        }
                        zero = Vector3.Transform(zero, Matrix.CreateRotationY(MathHelper.ToRadians(arm_jiki_roll.Y)));
                        zero = Vector3.Transform(zero, Matrix.CreateRotationX(MathHelper.ToRadians(arm_jiki_roll.X)));
                        zero = Vector3.Transform(zero, Matrix.CreateRotationZ(MathHelper.ToRadians(arm_jiki_roll.Z)));
                        // Moves the shoulder 20% of the remaining distance to target plus offset:
                        // pos = goal + (pos - goal) × 0.8.
                        shol_pos[ff] -= this.target_shol_pos[ff] + zero;
                        shol_pos[ff] *= 0.8f;
                        shol_pos[ff] += this.target_shol_pos[ff] + zero;
                        // Shoulder roll follows its target at once, with no easing.
                        shol_roll[ff] = this.target_shol_roll[ff];
                        //  手 
                        float att_add = 0.9475f;

                        if (att_add > 0.98f)
                        {
                            att_add = 0.98f;
                        }
                        // The arm goal is the player's roll plus the requested arm roll, both in
                        // degrees.
                        Vector3 ar = arm_jiki_roll + this.target_arm_roll[ff];
                        // Each axis shifts the current angle by 360 when it is more than half a
                        // turn from the goal, so the easing below takes the short way. Example:
                        // current Z 170 with goal -170 gives a difference of -340, so current
                        // becomes -190, leaving 20 degrees instead of 340. Only one shift per axis
                        // happens per pass.
                        if (ar.Z - arm_roll[ff].Z > 180)
                        {
                            this.arm_roll[ff].Z += 360;
                        }
                        if (ar.Z - arm_roll[ff].Z < -180)
                        {
                            this.arm_roll[ff].Z -= 360;
                        }
                        if (ar.Y - arm_roll[ff].Y > 180)
                        {
                            this.arm_roll[ff].Y += 360;
                        }
                        if (ar.Y - arm_roll[ff].Y < -180)
                        {
                            this.arm_roll[ff].Y -= 360;
                        }
                        if (ar.X - arm_roll[ff].X > 180)
                        {
                            this.arm_roll[ff].X += 360;
                        }
                        if (ar.X - arm_roll[ff].X < -180)
                        {
                            this.arm_roll[ff].X -= 360;
                        }
                        // Eases about 5.25% of the remaining angle per frame, with a factor of
                        // 0.9475.
                        arm_roll[ff] -= ar;
                        arm_roll[ff] *= att_add;
                        arm_roll[ff] += ar;
                    }
                    i++;
                }
                else
                {
                    // A dead object gets its explosion first, while slot i still holds its
                    // position, then void_obj; i is not advanced, so whatever void_obj leaves in
                    // slot i is checked next.
                    this.set_bom(i);
                    this.void_obj(i);
                }
            }
            // Trims the active count if the target count has been lowered below it.
            if (this.targetObjectCount < this.gameObjectCount)
            {
                this.gameObjectCount = this.targetObjectCount;
            }
        }

        /// <summary>
        /// With stm exactly 1 the value rises 4 per call and is held at 100; any other stm makes it
        /// fall 2 per call, held at 0. From 0 it reaches 100 in 25 calls and falls back in 50.
        /// </summary>
        private void shot_motion_update(int i, float stm)
        {
            if (stm == 1)
            {
                if (this.gameObjects[i].shot_motion < 100)
                {
                    this.gameObjects[i].shot_motion += 4;
                }
                else
                {
                    this.gameObjects[i].shot_motion = 100;
                }
            }
            else if (this.gameObjects[i].shot_motion > 0)
            {
                this.gameObjects[i].shot_motion -= 2;
            }
            else
            {
                this.gameObjects[i].shot_motion = 0;
            }
        }
        /// <summary>
        /// Same ramp as shot_motion_update, applied to back_motion.
        /// </summary>
        private void back_motion_update(int i, float stm)
        {
            if (stm == 1)
            {
                if (this.gameObjects[i].back_motion < 100)
                {
                    this.gameObjects[i].back_motion += 4;
                }
                else
                {
                    this.gameObjects[i].back_motion = 100;
                }
            }
            else if (this.gameObjects[i].back_motion > 0)
            {
                this.gameObjects[i].back_motion -= 2;
            }
            else
            {
                this.gameObjects[i].back_motion = 0;
            }
        }
        //  爆発関数 
        public override void set_bom(int i)
        {
            base.set_bom(i);
            this.all_e.bom_ef_3.set_obj(this.gameObjects[i].Position, 1.5f * 80, 4, 0.3f, new Vector4(1.0f, 0.4f, 0.0f, 1.0f));
        }
        //  セッティング集合関数 
        public override void set_obj(Vector3 P, int act)
        {
            int j;
            if (this.gameObjectCount < this.targetObjectCount)
            {
                Vector3 res_rot_speed = new Vector3(0, 0.23f, 0);
                Vector4 ang = new Vector4(0, 0, 180, 0);
                Vector3 zero = new Vector3(0, 0, ((float)this.rnd.NextDouble() - 0.5f) * 5);
                this.gameObjects[this.gameObjectCount++].set_obj(P, 1.5f * 4, res_rot_speed, ang, zero, new Vector4(1.0f, 1.0f, 1.0f, 1.0f), this.ID_count);
                this.ID_count++;
                if (this.ID_count >= 30)
                {
                    this.ID_count = 0;
                }
                this.gameObjects[this.gameObjectCount - 1].action_mode = act;
                this.gameObjects[this.gameObjectCount - 1].set_HP(this.HP_def);
                this.gameObjects[this.gameObjectCount - 1].set_hit_size(new Vector4(2f, 0.0f, 0.0f, 10520.7f));
                // Snaps both shoulders to the spawn point with roll (0,0,π), so easing starts from
                // there.
                for (j = 0; j < MOD_MAX; j++)
                {
                    shol_pos[j] = P;
                    shol_roll[j] = new Vector3(MathHelper.ToRadians(ang.X), MathHelper.ToRadians(ang.Y), MathHelper.ToRadians(ang.Z));
                }
                // arm_jiki_pos and arm_jiki_roll are overwritten from jiki_pos and jiki_roll at
                // the start of the next UpdateGameObjects.
                this.arm_jiki_pos = P;
                this.arm_jiki_roll = new Vector3(MathHelper.ToRadians(ang.X), MathHelper.ToRadians(ang.Y), MathHelper.ToRadians(ang.Z));
            }
        }
        //  ダメージ判定 
        public override void hit_damage(int i, float d)
        {
            if (this.gameObjects[i].dead_timer == 0)
            {
                this.gameObjects[i].add_HP(d * -1);
            }
        }
        /// <summary>
        /// Bomb damage is cut to a quarter, so d = 400 removes 100 HP.
        /// </summary>
        public override void hit_bom_damage(int i, float d)
        {
            if (this.gameObjects[i].dead_timer == 0)
            {
                this.gameObjects[i].add_HP((d * 0.25f) * -1);
            }
        }
        public override int get_shot_type()
        {
            return 1;
        }
        protected override void DrawGameObjectsWithShaderInstancing()
        {
            // Model m is drawn with arm m's pose, so every instance of that model shares one
            // shoulder and arm pose.
            for (int m = 0; m < M_MAX; m++)
            {
                int j = 0;


                int tec = 0;
                // j numbers the parts within each model; the part at index 1 uses technique 0 and
                // every other part uses technique 1.
                foreach (InstancePipeline.InstancedModelPart part in this.instancedModel[m].ModelParts)
                {
                    // Grows the shared parameter arrays to the part's batch size; they are never
                    // shrunk.
                    if (this.instanceParam0.Length < part.MaxInstances)
                    {
                        this.instanceParam0 = new Vector4[part.MaxInstances];
                        this.instanceParam1 = new Vector4[part.MaxInstances];
                        this.instanceParam2 = new Vector4[part.MaxInstances];
                    }
                    Effect effect = part.Effect;
                    float scl = 1f;

                    if (j == 1)
                    {
                        tec = 0;
                    }
                    else
                    {
                        tec = 1;
                    }
                    // timer and timer_2 get the same angle, wave_timer converted from degrees.
                    effect.Parameters["timer"].SetValue(MathHelper.ToRadians(wave_timer));
                    effect.Parameters["add_color"].SetValue(add_color);
                    effect.Parameters["alfa"].SetValue(body_alfa);
                    effect.Parameters["timer_2"].SetValue(MathHelper.ToRadians(wave_timer));
                    effect.Parameters["wave_pow"].SetValue(wave_pow);
                    effect.Parameters["wave_hz"].SetValue(wave_hz);
                    effect.Parameters["add_light_color"].SetValue(laser_light_color);
                    effect.Parameters["add_light_pos"].SetValue(laser_light_pos);
                    part.Begin_tec(this.eye.get_view(), this.eye.get_projection(), this.eye.get_eye_pos(), tec);
                    int gameObjectIndex = 0;
                    // Objects go to the shader in batches of at most MaxInstances, so 5 objects
                    // with a limit of 3 draw as 3 and then 2.
                    while (gameObjectIndex < this.gameObjectCount)
                    {
                        int count = Math.Min(this.gameObjectCount - gameObjectIndex, part.MaxInstances);
                        for (int i = 0; i < count; i++)
                        {
                            // Params0 holds shoulder position and scale, Params1 the arm roll in
                            // radians plus the object's Rotation, and Params2 the shoulder Z roll
                            // as stored plus colour alpha; only scale, Rotation and alpha vary by
                            // object.
                            this.instanceParam0[i].X = shol_pos[m].X;
                            this.instanceParam0[i].Y = shol_pos[m].Y;
                            this.instanceParam0[i].Z = shol_pos[m].Z;
                            this.instanceParam0[i].W = this.gameObjects[gameObjectIndex].Scale * scl;
                            this.instanceParam2[i].X = 0.0f;
                            this.instanceParam2[i].Y = 0;
                            this.instanceParam2[i].Z = shol_roll[m].Z;
                            this.instanceParam2[i].W = gameObjects[gameObjectIndex].color.W;

                            this.instanceParam1[i].X = MathHelper.ToRadians(arm_roll[m].X);
                            this.instanceParam1[i].Y = MathHelper.ToRadians(arm_roll[m].Y);
                            this.instanceParam1[i].Z = MathHelper.ToRadians(arm_roll[m].Z);
                            this.instanceParam1[i].W = this.gameObjects[gameObjectIndex].Rotation;
                            gameObjectIndex++;
                        }
                        effect.Parameters["ShaderInstanceParams0"].SetValue(this.instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(this.instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(this.instanceParam2);
                        effect.CommitChanges();
                        part.Draw(count);
                    }
                    part.End_tec(tec);
                    j++;
                }
            }
        }
    }
}
