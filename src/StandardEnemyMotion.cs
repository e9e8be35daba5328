/*
 * Updates and draws two enemy groups, each holding a pool of game objects that its base class
 * advances every frame and renders with shader instancing. st4_enemy_01_sub is driven by id:
 * callers spawn objects with set_obj_TP, read their position and rotation back, and push
 * velocities in, while each update grows shot_motion, eases Z up to zero, moves and spins.
 * boss_04_sub_arm draws two arm models anchored to a host pose supplied through set_jiki_state,
 * easing arm angles toward fixed poses and an additive color toward a target each frame. Its draw
 * reads arm_pos, arm_roll and jiki_roll, so the host pose should be set before each update.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace jalvaNex
{
    /// <summary>
    /// Group of id-tracked objects that rise toward Z = 0, drift by a caller-set velocity, and grow
    /// and fade in with shot_motion when drawn.
    /// </summary>
    class st4_enemy_01_sub : CHARACTER_INC
    {
        const int MOD_MAX = 1;
        public st4_enemy_01_sub(int id, Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, AL, 1, Random_Seed)
        {
            ID = id;
            ID_count = 0;

            mod_name[0] = "MODEL/ENEMY/ST4/e01sub/enemy_sub";
            lost_range = 1.25f;

            damage = 100;

            DrawOrder = 50;//プレイヤーの後に表示

        }
        protected override void Dispose(Boolean disposing)
        {
            base.Dispose(disposing);
        }
        protected override void UpdateGameObjects()
        {
            int i = 0;
            while (i < gameObjectCount)
            {
                // Update decides whether the object stays alive, with the range widened by 5% of
                // its scale. The index advances only when it stays, so after void_obj the same
                // index is examined again.
                if (gameObjects[i].Update(lost_range + gameObjects[i].Scale * 0.05f, eye))
                {


                    // Always called with a positive value, so shot_motion only climbs here and the
                    // object grows in.
                    shot_motion_update(i, 1);

                    // Only objects below the plane move upward; action_timer counts down only
                    // during this rise.
                    if (gameObjects[i].Position.Z < 0)
                    {
                        // Adding 0.25 and then shrinking by 1.5% pulls Z toward zero from below,
                        // e.g. -10 becomes -9.75, then about -9.60. Once Z reaches zero or above
                        // it is pinned to zero.
                        gameObjects[i].Position.Z += 0.25f;
                        gameObjects[i].Position.Z *= 0.985f;
                        gameObjects[i].action_timer--;
                    }
                    else
                    {
                        gameObjects[i].Position.Z = 0;
                    }

                    // Velocity comes from set_obj_TP (zero) or set_speed_id, and is applied as-is
                    // every frame.
                    Vector3 PLUS = gameObjects[i].Velocity;

                    gameObjects[i].Position += PLUS;

                    // X and Y spin by RollV each frame, but Z is overwritten from move_roll.Z in
                    // degrees, so it tracks that value rather than accumulating.
                    gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                    gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(MathHelper.ToRadians(gameObjects[i].move_roll.Z));

                    i++;
                }
                else
                {
                    void_obj(i);
                }
            }

            // If the allowed count was lowered below the live count, the excess objects at the end
            // of the pool are dropped.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }


        /// <summary>
        /// A positive stm raises shot_motion by 5 and clamps it once it reaches 100 (e.g. 98 steps
        /// to 103, then is clamped to 100 next call). Otherwise it drops by 2 and clamps at 0.
        /// </summary>
        void shot_motion_update(int i, float stm)
        {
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
        /// Spawns one object for the given id only when a slot is free and no live object already
        /// has that id; a duplicate id returns with nothing changed.
        /// </summary>
        public void set_obj_TP(Vector3 P, Vector3 R, float SCL, Vector3 TP, int id)
        {
            if (gameObjectCount < targetObjectCount)
            {
                for (int i = 0; i < gameObjectCount; i++)
                {
                    if (gameObjects[i].ID == id)
                    {
                        return;
                    }
                }
                Vector3 Velo = new Vector3(0, 0, 0);

                // The fourth rotation component is fixed at zero; R supplies the three axes.
                Vector4 Roll = new Vector4(R.X, R.Y, R.Z, 0f);

                gameObjects[gameObjectCount++].set_obj(P, TP, SCL, Velo, Roll, Vector3.Zero, new Vector4(1, 1, 1, 1), id);
                gameObjects[gameObjectCount - 1].action_mode = 0;

                // HP scales with difficulty, e.g. get_dif() of 2 gives 5000 + 10000 = 15000.
                float HP = 5000 + all_e.get_dif()*5000;

                gameObjects[gameObjectCount - 1].set_HP(HP);

            }
        }
        /// <summary>
        /// Reports whether an object with this id is currently live.
        /// </summary>
        public bool get_sort_flg(int id)
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                if (gameObjects[i].ID == id)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns Vector3.Zero when the id is not found, which looks the same as an object at the
        /// origin; get_sort_flg tells the two apart.
        /// </summary>
        public Vector3 get_pos_id(int id)
        {

            for (int i = 0; i < gameObjectCount; i++)
            {
                if (gameObjects[i].ID == id)
                {
                    return gameObjects[i].Position;
                }
            }
            return Vector3.Zero;
        }
        /// <summary>
        /// Returns the current RotateAxis of the first match, or Vector3.Zero when the id is
        /// absent.
        /// </summary>
        public Vector3 get_roll_id(int id)
        {

            for (int i = 0; i < gameObjectCount; i++)
            {
                if (gameObjects[i].ID == id)
                {
                    return gameObjects[i].RotateAxis;
                }
            }
            return Vector3.Zero;
        }
        /// <summary>
        /// Sets the velocity of the first object with this id, which UpdateGameObjects then adds to
        /// its position every frame. An unknown id is ignored.
        /// </summary>
        public void set_speed_id(int id, Vector3 V)
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                if (gameObjects[i].ID == id)
                {
                    gameObjects[i].Velocity = V;
                    return;
                }
            }
            return;
        }
        protected override void DrawGameObjectsWithShaderInstancing()
        {
            for (int i = 0; i < M_MAX; i++)
            {
                //モデルのパーツごと
                int partCounter = 0;
                // The parameter arrays are shared by all parts and only grow, so they always fit
                // the largest part seen.
                foreach (InstancePipeline.InstancedModelPart part in instancedModel[i].ModelParts)
                {
                    //Instanceの数だけパラメータの配列を用意する
                    if (instanceParam0.Length < part.MaxInstances)
                    {
                        instanceParam0 = new Vector4[part.MaxInstances];
                        instanceParam1 = new Vector4[part.MaxInstances];
                        instanceParam2 = new Vector4[part.MaxInstances];
                    }

                    Effect effect = part.Effect;
                    int tec = 0;

                    part.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), tec);


                    //Instance描画
                    int j = 0;
                    // Objects go out in batches of at most MaxInstances, e.g. 70 objects with
                    // MaxInstances 32 draw as 32, 32 and 6.
                    while (j < gameObjectCount)
                    {
                        //一度に表示する数
                        int maxInstances = Math.Min(gameObjectCount - j, part.MaxInstances);
                        //Instanceの数だけ描画
                        for (int k = 0; k < maxInstances; ++k)
                        {

                            instanceParam0[k].X = gameObjects[j].Position.X;
                            instanceParam0[k].Y = gameObjects[j].Position.Y;
                            instanceParam0[k].Z = gameObjects[j].Position.Z;
                            // Size follows shot_motion: at 100 the full Scale is used, and at 0
                            // the object has zero size.
                            instanceParam0[k].W = gameObjects[j].Scale * (gameObjects[j].shot_motion / 100);


                            instanceParam1[k].X = gameObjects[j].RotateAxis.X;
                            instanceParam1[k].Y = gameObjects[j].RotateAxis.Y;
                            instanceParam1[k].Z = gameObjects[j].RotateAxis.Z;
                            instanceParam1[k].W = gameObjects[j].Rotation;

                            instanceParam2[k].X = gameObjects[j].color.X;
                            instanceParam2[k].Y = gameObjects[j].color.Y;
                            instanceParam2[k].Z = gameObjects[j].color.Z;
                            // Alpha also follows shot_motion: at 100 it is the full color.W, and
                            // at 0 it is 1 - 0.8 = 20% of it.
                            instanceParam2[k].W = gameObjects[j].color.W * (1 - ((100 - gameObjects[j].shot_motion) / 100) * 0.8f);


                            ++j;
                        }

                        effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                        effect.CommitChanges();
                        part.Draw(maxInstances);
                    }

                    part.End_tec(tec);

                    ++partCounter;
                }
            }

        }
    }
    /// <summary>
    /// Two-arm boss part whose arms follow a host pose given from outside. Arm angles ease toward
    /// fixed poses, and a shared additive color and wave timer feed the shader.
    /// </summary>
    class boss_04_sub_arm : BOSS_01_INC
    {
        const int MOD_MAX = 2;
        const int ARM_MAX = 2;
        /// <summary>
        /// HP given to each object spawned by set_obj.
        /// </summary>
        float HP_def = 50000;

        /// <summary>
        /// Host rotation in degrees and host position, set through set_jiki_state or seeded by
        /// set_obj; both feed arm placement and drawing.
        /// </summary>
        Vector3 jiki_roll;
        Vector3 jiki_pos;

        float wave_timer;

        /// <summary>
        /// Index 0 and 1 are the two arms, matching the two models loaded into mod_name.
        /// </summary>
        Vector3[] arm_pos = new Vector3[ARM_MAX];
        Vector3[] arm_roll = new Vector3[ARM_MAX];
        Vector3[] arm_roll_target = new Vector3[ARM_MAX];
        float[] arm_mode = new float[ARM_MAX];

        bool[] open_flg = new bool[ARM_MAX];
        float[] open_timer = new float[ARM_MAX];

        /// <summary>
        /// add_color eases toward target_add_color in UpdateGameObjects and is sent to the shader
        /// each draw.
        /// </summary>
        Vector4 add_color = Vector4.Zero;
        Vector4 target_add_color = Vector4.Zero;

        public boss_04_sub_arm(int id, Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, AL, 2, Random_Seed)
        {
            ID = id;
            ID_count = 0;

            mod_name[0] = "MODEL/ENEMY/ST4/BOSS/sub_arm/boss_04_body_arm_left";
            mod_name[1] = "MODEL/ENEMY/ST4/BOSS/sub_arm/boss_04_body_arm_right";

            jiki_roll = Vector3.Zero;
            jiki_pos = Vector3.Zero;

            for (int i = 0; i < ARM_MAX; i++)
            {
                arm_mode[i] = 0;

                arm_pos[i] = Vector3.Zero;
                arm_roll[i] = Vector3.Zero;
                arm_roll_target[i] = Vector3.Zero;

                open_flg[i] = false;
                open_timer[i] = 180;
            }

            damage = 100;
            atk_damage = 100;
            DrawOrder = 21;//プレイヤーの後に表示

            limit_timer = 6000;

        }
        protected override void Dispose(Boolean disposing)
        {
            base.Dispose(disposing);
        }
        /// <summary>
        /// Writes degree angles into RotateAxis as radians.
        /// </summary>
        void roll_convert_set(int i, Vector3 R)
        {
            gameObjects[i].RotateAxis.X = MathHelper.ToRadians(R.X);
            gameObjects[i].RotateAxis.Y = MathHelper.ToRadians(R.Y);
            gameObjects[i].RotateAxis.Z = MathHelper.ToRadians(R.Z);
        }
        /// <summary>
        /// Reads RotateAxis back as degrees, the inverse of roll_convert_set.
        /// </summary>
        Vector3 roll_convert_deg(int i)
        {
            Vector3 R = Vector3.Zero;
            R.X = MathHelper.ToDegrees(gameObjects[i].RotateAxis.X);
            R.Y = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Y);
            R.Z = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Z);

            return R;
        }

        public void set_jiki_state(Vector3 P, Vector3 R)
        {
            jiki_pos = P;
            jiki_roll = R;
        }
        public void set_arm_roll(int i, Vector3 R)
        {
            arm_roll_target[i] = R;
        }
        public void set_arm_mode(int i, float x)
        {
            arm_mode[i] = x;
        }
        public void set_open_flg(int i,bool F)
        {
            open_flg[i] = F;
        }
        /// <summary>
        /// Marks every object that Update reports as still in range with dead_flg 4. Update is
        /// called here as well as in the normal frame loop.
        /// </summary>
        public void void_part()
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                if (gameObjects[i].Update(lost_range, eye))
                {
                    gameObjects[i].dead_flg = 4;
                }
            }
        }

        /// <summary>
        /// Tip position of arm i relative to the host position. mu is 1 for arm 0 and -1 for arm 1,
        /// so the tip offset starts at x = -5 or +5. It is turned by the arm's Y and Z angles, then
        /// by the host's Z and Y angles, and added to the arm base offset arm_pos - jiki_pos.
        /// </summary>
        public Vector3 get_arm_top_pos(int i)
        {
            float mu = 1f - (i*2);

            Vector3 x = arm_pos[i] - jiki_pos;

            Vector3 p = new Vector3(-5f * mu,0, 0);

            p = Vector3.Transform(p, Matrix.CreateRotationY(MathHelper.ToRadians(arm_roll[i].Y )));
            p = Vector3.Transform(p, Matrix.CreateRotationZ(MathHelper.ToRadians(arm_roll[i].Z )));
            p = Vector3.Transform(p, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z )));
            p = Vector3.Transform(p, Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));

            return x + p;
        }
        /// <summary>
        /// Only the Z angle of the arm is returned, in degrees.
        /// </summary>
        public float  get_arm_roll(int i)
        {
            return arm_roll[i].Z;
        }

        public void set_add_color(Vector4 COL)
        {
            target_add_color = COL;
        }

        protected override void UpdateGameObjects()
        {

            // Advances 4 degrees per update and wraps after 1440, i.e. four full turns, before
            // being sent to the shader as radians.
            wave_timer += 4;
            if(wave_timer > 1440)
            {
                wave_timer -= 1440;
            }


            // Subtract, scale, add back: add_color moves 3% of the way toward the target each
            // frame, so it approaches the target without overshooting.
            add_color -= target_add_color;
            add_color *= 0.97f;
            add_color += target_add_color;


            int i = 0;
            while (i < gameObjectCount)
            {
                if (gameObjects[i].Update(lost_range, eye))
                {

                    // Arm placement runs once per surviving object per frame, so with several live
                    // objects the easing steps below are applied more than once per frame.
                    for (int j = 0; j < ARM_MAX; j++)
                    {
                        float mu = 1f - j * 2;

                        // Each arm base sits 3 units to one side of the host, turned by the host's
                        // Y, X and Z angles in that order.
                        Vector3 p = new Vector3(-3f * mu,0, 0);
                        p = Vector3.Transform(p, Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
                        p = Vector3.Transform(p, Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
                        p = Vector3.Transform(p, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
                        arm_pos[j] = jiki_pos + p;

                        // The same 3% easing pulls arm 0 toward (-45, -45, 45) degrees and arm 1
                        // toward (-45, 45, -45).
                        arm_roll[j] -= new Vector3(-45, -45f * mu, 45f * mu);
                        arm_roll[j] *= 0.97f;
                        arm_roll[j] += new Vector3(-45, -45f * mu, 45f * mu);
                    }

                    i++;
                }
                else
                {

                    // The explosion is triggered before void_obj releases the slot, while the
                    // object's position is still valid.
                    set_bom(i);

                    void_obj(i);
                }


            }

            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }


        /// <summary>
        /// With stm exactly 1, shot_motion climbs by 4 (0, 4, ..., 100 lands exactly on 100) and is
        /// clamped there. Any other value lowers it by 2 down to 0.
        /// </summary>
        void shot_motion_update(int i, float stm)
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
        /// Same ramp as shot_motion_update, applied to back_motion.
        /// </summary>
        void back_motion_update(int i, float stm)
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
        /// After the base explosion, adds a burst from bom_ef_3 at the object's position, tinted
        /// orange (1, 0.4, 0).
        /// </summary>
        public override void set_bom(int i)
        {
            base.set_bom(i);

            all_e.bom_ef_3.set_obj(gameObjects[i].Position, 60*2, 4, 0.3f, new Vector4(1, 0.4f, 0, 1));

        }

        /// <summary>
        /// Spawns an object rising at 0.23 per frame with a 180-degree Z rotation and a random Z
        /// spin speed in [-2.5, 2.5).
        /// </summary>
        public override void set_obj(Vector3 P,int act)
        {
            if (gameObjectCount < targetObjectCount)
            {

                Vector3 Velo = new Vector3(0, 0.23f, 0);
                Vector4 Roll = new Vector4(0f, 0, 180, 0f);
                Vector3 RollV = new Vector3(0, 0, ((float)rnd.NextDouble() - 0.5f) * 5f);

                gameObjects[gameObjectCount++].set_obj(P, 6f, Velo, Roll, RollV, new Vector4(1, 1, 1, 1), ID_count);

                // IDs cycle through 0..29, so after 30 spawns they repeat.
                ID_count++;
                if (ID_count >= 30)
                {
                    ID_count = 0;
                }
                gameObjects[gameObjectCount - 1].action_mode = act;

                gameObjects[gameObjectCount - 1].set_HP(HP_def);

                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(2f, 0f, 0, 10520.7f));
            }

            // This runs even when no slot was free, so calling set_obj always moves both arm bases
            // and the host position to P.
            for (int i = 0; i < M_MAX; i++)
            {
                arm_pos[i] = P;
            }
            jiki_pos = P;
        }

        /// <summary>
        /// Damage only counts while dead_timer is zero.
        /// </summary>
        public override void hit_damage(int i, float d)
        {
            if (gameObjects[i].dead_timer == 0)
            {
                gameObjects[i].add_HP(-d);
            }
        }
        /// <summary>
        /// Bomb hits deal a quarter of their value, e.g. 400 removes 100 HP.
        /// </summary>
        public override void hit_bom_damage(int i, float d)
        {
            if (gameObjects[i].dead_timer == 0)
            {
                gameObjects[i].add_HP(-d*0.25f);
            }
        }

        /// <summary>
        /// Always reports shot type 0.
        /// </summary>
        public override int get_shot_type()
        {
            return 0;
        }

        protected override void DrawGameObjectsWithShaderInstancing()
        {
            //モデル数だけLoop
            for (int i = 0; i < M_MAX; i++)
            {
                //モデルのパーツごと
                int partCounter = 0;
                // The arm model for index i is drawn at arm_pos[i] with arm_roll[i], not at the
                // game object's own position.
                foreach (InstancePipeline.InstancedModelPart part in instancedModel[i].ModelParts)
                {
                    //Instanceの数だけパラメータの配列を用意する
                    if (instanceParam0.Length < part.MaxInstances)
                    {
                        instanceParam0 = new Vector4[part.MaxInstances];
                        instanceParam1 = new Vector4[part.MaxInstances];
                        instanceParam2 = new Vector4[part.MaxInstances];
                    }

                    Effect effect = part.Effect;
                    int tec = 0;

                    float add_z = 1;

                    // Part 1 of each model uses technique 0; every other part uses technique 1.
                    if (partCounter == 1)
                    {
                        tec = 0;
                    }
                    else
                    {
                        tec = 1;
                    }



                    // Both shader values are shared by every instance drawn in this pass.
                    effect.Parameters["timer"].SetValue(MathHelper.ToRadians(wave_timer));
                    effect.Parameters["add_color"].SetValue(add_color);

                    part.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), tec);

                    //Instance描画
                    int j = 0;
                    while (j < gameObjectCount)
                    {
                        //一度に表示する数
                        int maxInstances = Math.Min(gameObjectCount - j, part.MaxInstances);
                        //Instanceの数だけ描画
                        for (int k = 0; k < maxInstances; ++k)
                        {

                            instanceParam0[k].X = arm_pos[i].X;
                            instanceParam0[k].Y = arm_pos[i].Y;
                            instanceParam0[k].Z = arm_pos[i].Z;
                            // add_z is 1 here, so the object's Scale passes through unchanged.
                            instanceParam0[k].W = gameObjects[j].Scale * add_z;


                            // Arm angles are kept in degrees and converted to radians only for the
                            // shader; W is fixed at -9.
                            instanceParam1[k].X = MathHelper.ToRadians(arm_roll[i].X);
                            instanceParam1[k].Y = MathHelper.ToRadians(arm_roll[i].Y);
                            instanceParam1[k].Z = MathHelper.ToRadians(arm_roll[i].Z);
                            instanceParam1[k].W = -9f;

                            // The host rotation rides in the third parameter set so the shader can
                            // apply it after the arm rotation; W carries the object's alpha.
                            instanceParam2[k].X = MathHelper.ToRadians(jiki_roll.X);
                            instanceParam2[k].Y = MathHelper.ToRadians(jiki_roll.Y);
                            instanceParam2[k].Z = MathHelper.ToRadians(jiki_roll.Z);
                            instanceParam2[k].W = gameObjects[j].color.W;

                            ++j;

                        }

                        effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                        effect.CommitChanges();
                        part.Draw(maxInstances);
                    }

                    part.End_tec(tec);

                    ++partCounter;
                }
            }
        }

    }
}
