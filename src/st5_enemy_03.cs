/*
 * Runs a stage enemy type as a pool of instances that close in on a point, fire three-way shot
 * volleys and charged beams, then fly off once their action time runs out. Each instance keeps its
 * movement mode in RollV.Z, its heading in shot_roll.Z and, in color.X/Y/Z, a wobble phase and two
 * lagged copies of the heading. The drawing code uses those copies to bend rendering parts 4 to 7
 * behind the body. The two shot pools are owned here: the update loop spawns into them, hit_check
 * totals their damage, and only the second pool is exposed through the shot queries.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace jalvaNex
{
    class st5_enemy_03 : CHARACTER_INC
    {
        /// <summary>
        /// One model slot is passed to the base class; mod_name[0] is the only path filled.
        /// </summary>
        const int MOD_MAX = 1;
        /// <summary>
        /// Pool for the beam shots spawned in the timed beam window of the update loop.
        /// </summary>
        st5_enemy_03_shot shot01;
        /// <summary>
        /// Pool for the three-way volleys; the get_shot_* and hit_shot_damage overrides all route
        /// to this pool.
        /// </summary>
        st5_enemy_03_shot_2 shot02;
        /// <summary>
        /// Both shot pools are created and added to the game's components, so XNA updates and draws
        /// them on their own alongside this enemy.
        /// </summary>
        public st5_enemy_03(int id, Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, AL, MOD_MAX, Random_Seed)
        {
            ID = id;
            ID_count = 0;
            mod_name[0] = "MODEL/ENEMY/ST5/e03/enemy_03";//傍
            shot01 = new st5_enemy_03_shot(game, E, AL, Random_Seed);
            this_game.Components.Add(shot01);
            shot02 = new st5_enemy_03_shot_2(game, E, AL, Random_Seed);
            this_game.Components.Add(shot02);
            damage = 100;//ダメージ量
            DrawOrder = 50;
            // Passed to each instance's Update on every frame of UpdateGameObjects.
            lost_range = 1.5f;
        }
        /// <summary>
        /// The shot pools are owned by this enemy, so they are disposed together with it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            shot01.Dispose();
            shot02.Dispose();
            base.Dispose(disposing);
        }
        /// <summary>
        /// Index i only advances for live instances; after void_obj the same index is examined
        /// again.
        /// </summary>
        protected override void UpdateGameObjects()
        {
            int i = 0;
            while (i < gameObjectCount)
            {
                if (gameObjects[i].Update(lost_range, eye))
                {
                    // Wobble phase in degrees, advanced 21 per frame; the draw code takes its sine
                    // for parts 2 and 3.
                    gameObjects[i].color.X += 21;
                    // action_mode holds the act value given at spawn, the length of the attack
                    // phase checked against action_timer.
                    if (gameObjects[i].action_timer < gameObjects[i].action_mode)
                    {


                        // Depth decays toward 0 by 2% per frame while attacking.
                        gameObjects[i].Position.Z *= 0.98f;
                        // Mode 0 circles target_pos: a point at radius move_target_pos.Y and angle
                        // move_target_pos.X degrees, with the angle stepped by move_target_pos.Z
                        // each frame.
                        if (gameObjects[i].RollV.Z == 0)
                        {
                            Vector3 Up = new Vector3(0, gameObjects[i].move_target_pos.Y, 0);
                            Up = Vector3.Transform(Up, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_target_pos.X)));
                            gameObjects[i].move_target_pos.X += gameObjects[i].move_target_pos.Z;
                            Up += target_pos;

                            // Subtract, scale, add back: the instance closes 5% of its distance to
                            // the orbit point per frame, e.g. 10 units away becomes 9.5.
                            gameObjects[i].Position -= Up;
                            gameObjects[i].Position *= 0.95f;;
                            gameObjects[i].Position += Up;
                        }
                        else if(gameObjects[i].RollV.Z == 1)
                        {
                            Vector3 Up = new Vector3(0, gameObjects[i].move_target_pos.Y, 0);
                            Up = Vector3.Transform(Up, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_target_pos.X)));
                            gameObjects[i].move_target_pos.X += gameObjects[i].move_target_pos.Z;
                            Up.X += gameObjects[i].RollV.X;
                            Up.Y += gameObjects[i].RollV.Y;

                            gameObjects[i].Position -= Up;
                            gameObjects[i].Position *= 0.95f; ;
                            gameObjects[i].Position += Up;
                        }
                        else
                        {
                            // Any other mode flies straight along Velocity rotated by the heading
                            // in degrees.
                            Vector3 M = gameObjects[i].Velocity;
                            M = Vector3.Transform(M, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].shot_roll.Z)));
                            gameObjects[i].Position += M;
                        }
                        if (gameObjects[i].RollV.Z != 2)
                        {
                            // Fires on even timer values in 50..59 of each 60-frame cycle after
                            // frame 20, so five volleys per cycle (50, 52, 54, 56, 58).
                            if (gameObjects[i].action_timer > 20 && gameObjects[i].action_timer % 60 > 49 && gameObjects[i].action_timer % 2 == 0)
                            {
                                // The float j takes -1, 0 and 1, giving three shots spread 120
                                // degrees apart, at 60, 180 and 300 relative to the heading.
                                for (float j = -1; j < 1.5; j++)
                                {
                                    shot02.set_obj(gameObjects[i].Position, gameObjects[i].shot_roll + new Vector3(0, 0, 180 + 120 * j), 1.5f);
                                }
                            }
                        }
                        else
                        {
                            if (gameObjects[i].action_timer > 20 && gameObjects[i].action_timer % 60 > 49 && gameObjects[i].action_timer % 2 == 0)
                            {
                                for (float j = -1; j < 1.5; j++)
                                {
                                    // Mode 2 gets rnd.Next(-5, 5) degrees of jitter (-5 to 4) per
                                    // shot and 0.5 as the third argument instead of 1.5.
                                    shot02.set_obj(gameObjects[i].Position, gameObjects[i].shot_roll + new Vector3(0, 0, 180 + 120 * j + rnd.Next(-5, 5)), 0.5f);
                                }
                            }
                        }
                    }
                    else
                    {
                        // After the attack phase the heading is frozen into move_roll and the
                        // local Y velocity drops by 0.05 each frame, so the exit speeds up along
                        // that fixed direction.
                        gameObjects[i].move_roll.Z = gameObjects[i].shot_roll.Z;
                        gameObjects[i].Velocity.Y -= 0.05f;
                        Vector3 M = gameObjects[i].Velocity;
                        M = Vector3.Transform(M, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));
                        gameObjects[i].Position += M;
                    }
                    
                    // Mode 2 instances never reach here, so their shot_timer stays put and their
                    // heading never homes.
                    if (gameObjects[i].RollV.Z != 2 && gameObjects[i].action_timer < gameObjects[i].action_mode)
                    {
                        #region 前方に向かたら
                        // Muzzle point 0.5 units along the local Y axis, turned by the heading.
                        Vector3 shot_pos0 = new Vector3(0, 0.5f, 0);
                        shot_pos0 = Vector3.Transform(shot_pos0, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].shot_roll.Z)));
                        gameObjects[i].shot_timer++; ;
                        //ごぅん!!!!
                        if (gameObjects[i].shot_timer > 0 && gameObjects[i].shot_timer < 50 && gameObjects[i].shot_timer % 2 == 0)
                        {
                            all_e.bom_ef_2.set_obj_2(gameObjects[i].Position+shot_pos0, 1, 20, new Vector2(1,1), 0.07f, 0.05f, 1+(float)rnd.NextDouble()*1, -0.01f, new Vector4(1.0f, 0.5f, 0.15f, 1));
                        }
                        //ビーム攻撃。
                        if (gameObjects[i].shot_timer > 30 && gameObjects[i].shot_timer < 40)
                        {
                            // Ten homing steps at 1.5 make the heading snap toward the target
                            // during the 31..39 beam window.
                            for (int j = 0; j < 10; j++)
                            {
                                gameObjects[i].shot_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].shot_roll, target_pos, 1.5f);
                            }
                            // With shot_timer between 31 and 39, this fires on 33, 36 and 39.
                            if (gameObjects[i].shot_timer > 0 && gameObjects[i].shot_timer % 3 == 0)
                            {
                                // The float loop runs once, so one beam shot per firing frame.
                                for (float j = 0; j < 1; j++)
                                {
                                    // Random spread of -0.5 to 0.5 on X and Y around the muzzle.
                                    Vector3 P = new Vector3(((float)rnd.NextDouble() - 0.5f) * 1F, ((float)rnd.NextDouble() - 0.5f) * 1F, 0);
                                    Vector3 shot_pos2 = new Vector3(0, 0, 0);
                                    // Mode 1 (mode 2 is excluded above) sweeps the beam angle
                                    // sinusoidally, phase-shifted by 45 degrees per instance ID so
                                    // neighbours sweep out of step.
                                    if (gameObjects[i].RollV.Z != 0)
                                    {
                                        if (all_e.get_hard() == 1)
                                        {
                                            // When get_hard() is 1 the sweep is ±45 degrees at 3
                                            // degrees of phase per action_timer frame; otherwise
                                            // ±15 degrees at 2.
                                            shot_pos2 = new Vector3(0, 0, 45 * (float)Math.Sin(MathHelper.ToRadians(gameObjects[i].action_timer * 3 - (gameObjects[i].ID * 45))));
                                        }
                                        else
                                        {
                                            shot_pos2 = new Vector3(0, 0, 15 * (float)Math.Sin(MathHelper.ToRadians(gameObjects[i].action_timer * 2 - (gameObjects[i].ID * 45))));
                                        }
                                    }
                                    shot01.set_obj(gameObjects[i].Position + shot_pos0 + P, gameObjects[i].shot_roll + shot_pos2, 1.2f, 0.8f);
                                }
                            }
                        }
                        // Five slower homing steps run every attack frame, so the heading keeps
                        // tracking the target outside the beam window.
                        for (int j = 0; j < 5; j++)
                        {
                            gameObjects[i].shot_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].shot_roll, target_pos, 1f);
                        }
                        // shot_timer counts 1..71 and is then reset, so each charge-and-beam cycle
                        // lasts 71 frames.
                        if (gameObjects[i].shot_timer > 70)
                        {
                            gameObjects[i].shot_timer = 0;
                        }
                        #endregion
                    }
                    // The body's draw rotation follows the heading directly, normalised in
                    // radians.
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(MathHelper.ToRadians(gameObjects[i].shot_roll.Z));
                    // color.Y trails the heading in degrees; shifting it by 360 when they differ
                    // by more than 180 makes it ease the short way round.
                    float ROT = gameObjects[i].shot_roll.Z - gameObjects[i].color.Y;
                    if(ROT > 180)
                    {
                        gameObjects[i].color.Y += 360;
                    }
                    if (ROT < -180)
                    {
                        gameObjects[i].color.Y -= 360;
                    }
                    // Eases color.Y 4% toward the heading per frame: heading 10 and color.Y 350
                    // give ROT -340, color.Y becomes -10, then 10 + (-20 × 0.96) = -9.2.
                    gameObjects[i].color.Y -= gameObjects[i].shot_roll.Z;
                    gameObjects[i].color.Y *= 0.96f;
                    gameObjects[i].color.Y += gameObjects[i].shot_roll.Z;

                    // color.Z trails color.Y the same way at 0.965, a second, slower stage of lag
                    // that the draw code uses for parts 6 and 7.
                    ROT = gameObjects[i].color.Y - gameObjects[i].color.Z;

                    if (ROT > 180)
                    {
                        gameObjects[i].color.Z += 360;
                    }
                    if (ROT < -180)
                    {
                        gameObjects[i].color.Z -= 360;
                    }
                    gameObjects[i].color.Z -= gameObjects[i].color.Y;
                    gameObjects[i].color.Z *= 0.965f;
                    gameObjects[i].color.Z += gameObjects[i].color.Y;

                    // Rotation and texture scale are reset to fixed values every frame.
                    gameObjects[i].Rotation = 0;
                    gameObjects[i].Tex_scale = 1;
                    i++;
                }
                else
                {
                    // Death rewards (explosion, item drop, 250 points, sound) only apply when HP
                    // went below zero; other removals just free the slot.
                    if (gameObjects[i].HP < 0)
                    {
                        set_bom(i);
                        all_e.item.set_obj(gameObjects[i].Position, 25, new Vector4(4,0.2f,0.1f,1)*2, 1.5f, 0.8f, 120);
                        all_e.add_score(250);
                        all_e.se.play_se_bom(1);
                    }
                    void_obj(i);
                }
            }
            // Lowering targetObjectCount trims the live count after the pass.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }
        //ボムエフェクト
        public override void set_bom(int i)
        {
            base.set_bom(i);
            all_e.bom_ef_3.set_obj(gameObjects[i].Position, 25, 4, 0.6f, new Vector4(1.5f, 0.4f, 0.2f, 1));
        }
        //セットオブジェクト
        public void set_obj(Vector3 P, int act, Vector3 TP, Vector3 T_SP)
        {
            if (gameObjectCount < targetObjectCount)
            {



                gameObjectCount++;


                Vector3 I;
                Vector4 C_V;
                I = new Vector3(0, 0, 0);
                // C_V.Z of 180 is the starting angle; color.Y and color.Z are set to it below so
                // both lagged angles start aligned with it.
                C_V = new Vector4(0, 0, 180, 0);
                // Random Y component in the range -5 to 5.
                Vector3 R_ex = new Vector3(0, ((float)rnd.NextDouble() - 0.5f) * 10, 0);
                gameObjects[gameObjectCount - 1].set_obj(P, TP, 3, I, C_V, R_ex, new Vector4(1, 1, 1, 1), ID_count);
                // IDs cycle 0..29, which feeds the 45-degree sweep phase offset in the beam code.
                ID_count++;
                if (ID_count >= 30)
                {
                    ID_count = 0;
                }
                gameObjects[gameObjectCount - 1].RollV = T_SP;
                gameObjects[gameObjectCount - 1].action_mode = act;
                if (T_SP.Z == 0)
                {
                    // Mode 0 always starts its first charge at the same delay; other modes get a
                    // random start between -30 and -10.
                    gameObjects[gameObjectCount - 1].shot_timer = -15;
                }
                else
                {
                    gameObjects[gameObjectCount - 1].shot_timer = -1*15 + rnd.Next(-15,6);
                }
                // HP scales with get_dif(): 900 at 0, 1800 at 1.
                float HP = 900+all_e.get_dif()*900;
                gameObjects[gameObjectCount - 1].set_HP(HP);
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(2.5f, 0, 0, 10450.5f));
                gameObjects[gameObjectCount - 1].color.Y = C_V.Z;
                gameObjects[gameObjectCount - 1].color.Z = C_V.Z;
            }
        }
        /// <summary>
        /// Same spawn as set_obj, but with a caller-given velocity V and angles R; R.Z seeds both
        /// lagged angles, and HP is a fixed 1000 regardless of get_dif().
        /// </summary>
        public void set_obj_2(Vector3 P, int act, Vector3 V, Vector3 R, Vector3 TP, Vector3 T_SP)
        {
            if (gameObjectCount < targetObjectCount)
            {

                Vector4 C_V;
                C_V = new Vector4(R, 0);
                Vector3 R_ex = new Vector3(0, ((float)rnd.NextDouble() - 0.5f) * 10, 0);
                // gameObjectCount++ indexes the free slot before counting it, so gameObjectCount -
                // 1 below refers to the same slot.
                gameObjects[gameObjectCount++].set_obj(P, TP, 2, V, C_V, R_ex, new Vector4(1, 1, 1, 1), ID_count);
                ID_count++;
                if (ID_count >= 30)
                {
                    ID_count = 0;
                }
                gameObjects[gameObjectCount - 1].RollV = T_SP;
                gameObjects[gameObjectCount - 1].action_mode = act;
                if (T_SP.Z == 0)
                {
                    gameObjects[gameObjectCount - 1].shot_timer = -15;
                }
                else
                {
                    gameObjects[gameObjectCount - 1].shot_timer = -15 + rnd.Next(-15, 6);
                }
                float HP = 1000;
                gameObjects[gameObjectCount - 1].set_HP(HP);
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(2.5f, 0, 0, 10450.5f));
                gameObjects[gameObjectCount - 1].color.Y = R.Z;
                gameObjects[gameObjectCount - 1].color.Z = R.Z;
            }
        }
        #region 当たり判定
        /// <summary>
        /// Sums the damage from both shot pools against the given position, hit size and value D;
        /// the first pool is tested through its sword-style check.
        /// </summary>
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            float damage = 0;
            damage += shot01.hit_check_damage_sord(P, H, D);
            damage += shot02.hit_check_damage(P, H, D);
            return damage;
        }
        #endregion
        #region 防御力
        public override Vector4 get_resist(int i)
        {
            // Fixed resistance for every instance, regardless of i.
            return new Vector4(1, 2.5f, 1, 1);
        }
        #endregion
        #region 一個下の階層描画
        /// <summary>
        /// The shot queries below ignore sn and always answer for the volley pool, so beam shots
        /// are not reported through them.
        /// </summary>
        public override int get_shot_type()
        {
            return 1;
        }
        public override int get_shot_max(int sn)
        {
            return shot02.get_max();
        }
        public override Vector3 get_shot_pos(int sn, int i)
        {
            return shot02.get_pos(i);
        }
        public override Vector4 get_shot_hit_size(int sn, int i)
        {
            return shot02.get_hit_size(i);
        }
        public override float get_shot_damage(int sn, int i)
        {
            return shot02.get_damage(i);
        }
        public override void hit_shot_damage(int sn, int i, float D)
        {
            shot02.set_damage(i, D);
        }
        #endregion
        #region 描画
        /// <summary>
        /// Draws every model part in instanced batches, picking per part index k how each instance
        /// is offset, turned and blended; the prior destination blend is restored at the end.
        /// </summary>
        protected override void DrawGameObjectsWithShaderInstancing()
        {
            Blend beforeDB = GraphicsDevice.RenderState.DestinationBlend;//前の合成方法記入
            for (int model = 0; model < M_MAX; model++)
            {
                int k = 0;
                foreach (InstancePipeline.InstancedModelPart part in instancedModel[model].ModelParts)
                {
                    {
                        // Parts 2 and 3 are drawn additively; all other parts use normal alpha
                        // blending.
                        if (k == 2 || k == 3)
                        {
                            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
                        }
                        else
                        {
                            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
                        }


                        // Parameter arrays only grow, to the largest MaxInstances seen, and are
                        // reused across parts.
                        if (instanceParam0.Length < part.MaxInstances)
                        {
                            instanceParam0 = new Vector4[part.MaxInstances];
                            instanceParam1 = new Vector4[part.MaxInstances];
                            instanceParam2 = new Vector4[part.MaxInstances];
                        }


                        Effect effect = part.Effect;

                        float opacity = 1.0f;

                        //発光判定
                        Vector3 E_color = effect.Parameters["EmissiveColor"].GetValueVector3();
                        int brighting = 0;
                        // An emissive colour longer than 1 switches the part to its glowing
                        // technique, with the same flag passed to Begin_tec and End_tec.
                        if (E_color.Length() > 1)
                        {
                            brighting = 1;
                        }
                        part.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), brighting);
                        // Loop over the model batches within the submesh.
                        for (int i = 0; i < gameObjectCount; )
                        {
                            // Figure out how many instances should be in this batch.
                            int batchSize = Math.Min(gameObjectCount - i, part.MaxInstances);

                            // Take as many instances as we can fit in the instance data array.
                            for (int j = 0; j < batchSize; j++)
                            {
                                instanceParam0[j].X = gameObjects[i].Position.X;
                                instanceParam0[j].Y = gameObjects[i].Position.Y;
                                instanceParam0[j].Z = gameObjects[i].Position.Z;
                                instanceParam0[j].W = gameObjects[i].Scale;

                                instanceParam1[j].X = gameObjects[i].RotateAxis.X;
                                instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
                                instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
                                instanceParam1[j].W = gameObjects[i].Rotation;

                                instanceParam2[j].X = 1;
                                instanceParam2[j].Y = 1;
                                instanceParam2[j].Z = 1;
                                if (k == 2 || k == 3)
                                {
                                    // Parts 2 and 3 swing in mirror image (part 3 negates the
                                    // sine) by up to 45 degrees about axis Y and 6 about Z, at 70%
                                    // alpha.
                                    float sin_num = (float)Math.Sin(MathHelper.ToRadians(gameObjects[i].color.X));
                                    if (k == 3)
                                    {
                                        sin_num *= -1;
                                    }
                                    instanceParam1[j].Y += MathHelper.ToRadians(sin_num * 45);
                                    instanceParam1[j].Z += MathHelper.ToRadians(sin_num * -6);
                                    instanceParam2[j].W = gameObjects[i].color.W * opacity*0.7f;
                                }
                                else
                                {
                                    instanceParam2[j].W = gameObjects[i].color.W * opacity;

                                    if (k == 4 || k == 5)
                                    {
                                        // Parts 4 and 5 sit 0.75 × Scale back along the body's
                                        // local Y axis and turn with the first lagged angle
                                        // color.Y.
                                        Vector3 M = new Vector3(0, -0.75f*gameObjects[i].Scale, 0);
                                        M = Vector3.Transform(M, Matrix.CreateRotationZ(gameObjects[i].RotateAxis.Z));
                                        instanceParam0[j].X += M.X;
                                        instanceParam0[j].Y += M.Y;
                                        instanceParam1[j].Z = MathHelper.ToRadians(gameObjects[i].color.Y);
                                    }
                                    if(k == 6 || k == 7)
                                    {
                                        // Parts 6 and 7 add a second 0.75 × Scale offset along the
                                        // color.Y direction and turn with color.Z, so they hang
                                        // off parts 4 and 5 as a further trailing link.
                                        Vector3 M = new Vector3(0, -0.75f * gameObjects[i].Scale, 0);
                                        M = Vector3.Transform(M, Matrix.CreateRotationZ(gameObjects[i].RotateAxis.Z));
                                        Vector3 M2 = new Vector3(0, -0.75f * gameObjects[i].Scale, 0);
                                        M2 = Vector3.Transform(M2, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].color.Y)));
                                        instanceParam0[j].X += M.X + M2.X;
                                        instanceParam0[j].Y += M.Y + M2.Y;
                                        instanceParam1[j].Z = MathHelper.ToRadians(gameObjects[i].color.Z);
                                    }
                                    
                                }
                                i++;
                            }

                            // Set the instance data array parameter.
                            effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                            effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                            effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);

                            // Commits the new instance arrays to the effect before Draw, so each
                            // batch renders with its own data.
                            effect.CommitChanges();

                            part.Draw(batchSize);
                        }

                        part.End_tec(brighting);
                    }
                    k++;
                }
            }
            // Restores the blend mode captured before the loop so later drawing is unaffected by
            // the additive parts.
            GraphicsDevice.RenderState.DestinationBlend = beforeDB;
        }
        #endregion
    }
}
