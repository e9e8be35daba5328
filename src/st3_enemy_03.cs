/*
 * Runs a pool of stage-three enemies and the single shot component `shot01`, which it creates,
 * registers with the game, and disposes. Each update advances the shared `wave_timer` and moves
 * every live enemy up toward the Z = 0 plane. It also sways and moves each enemy, runs a timed
 * cycle of charge particles, homing and bursts fired through `shot01`, and removes enemies whose
 * `Update` fails, rewarding only those whose HP went negative. `set_obj` fills the next free pool
 * slot, and all shot and hit queries are forwarded to `shot01`. Drawing uploads per-instance
 * position, rotation and colour in batches sized by each model part's `MaxInstances`.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InstancePipeline;

namespace jalvaNex
{
    /// <summary>
    /// st3ステージ敵その3
    /// </summary>
    class st3_enemy_03 : CHARACTER_INC
    {
        /// <summary>
        /// Passed to the base as the model count; only `mod_name[0]` is filled, so the draw loop
        /// runs over one model.
        /// </summary>
        const int MOD_MAX = 1;
        st3_enemy_03_shot_01 shot01;
        float wave_timer;
        public st3_enemy_03(int id, Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, AL, MOD_MAX, Random_Seed)
        {
            ID = id;
            ID_count = 0;
            mod_name[0] = "MODEL/ENEMY/ST3/e03/enemy_03";
            shot01 = new st3_enemy_03_shot_01(game, E, AL, Random_Seed);
            // Registering `shot01` as a game component lets it update and draw itself; `Dispose`
            // below must release it alongside this object.
            this.Game.Components.Add(shot01);
            lost_range = 1.25f;
            damage = 100.0f;
            this.DrawOrder = 50;
        }
        protected override void Dispose(bool disposing)
        {
            shot01.Dispose();
            base.Dispose(disposing);
        }
        /// <summary>
        /// Update your GameObjects.  Cull objects when they go off-screen to 
        /// make room for new objects.
        /// </summary>
        protected override void UpdateGameObjects()
        {
            // Degrees, advanced 4 per update and wrapped back under 360 (358 + 4 = 362 becomes 2);
            // the draw pass feeds it to the shader's `timer` in radians.
            wave_timer += 4f;
            if (wave_timer > 360)
            {
                wave_timer -= 360;
            }

            // `i` advances only when the object survives; after `void_obj(i)` the same index is
            // examined again.
            for (int i = 0; i < gameObjectCount; )
            {
                if (gameObjects[i].Update(lost_range, eye) == true)
                {
                    // Enemies below Z = 0 rise each frame: Z = -10 becomes (-10 + 0.25) × 0.985 ≈
                    // -9.60. `action_timer` drops only during this approach. Once Z reaches 0 it
                    // is pinned there.
                    if (gameObjects[i].Position.Z < 0f)
                    {
                        gameObjects[i].Position.Z += 0.25f;
                        gameObjects[i].Position.Z *= 0.985f;
                        gameObjects[i].action_timer--;
                    }
                    else
                    {
                        gameObjects[i].Position.Z = 0;
                    }
                    // Movement and `shot_timer` advance only while `action_timer` is above 2, so
                    // the shot cycle pauses otherwise.
                    if (gameObjects[i].action_timer > 2)
                    {
                        // Sway: rotating (x, 0, 0) by θ gives (x·cosθ, x·sinθ), and zeroing Y
                        // keeps x·cosθ. With `action_mode` 1 the push is 0.01 at θ = 0 and about 0
                        // at θ = 90°. It is 1.2× larger on hard.
                        Vector3 wave = new Vector3(0.01f, 0f, 0f);
                        wave.X *= gameObjects[i].action_mode;
                        if (all_e.get_hard() == 1)
                        {
                            wave.X *= 1.2f;
                        }
                        wave = Vector3.Transform(wave, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].action_timer % 360 * 2f)));
                        wave.Y = 0;
                        
                        Vector3 dd;
                        dd = gameObjects[i].Velocity;
                        // `move_roll.Z` is treated as degrees here.
                        dd = Vector3.Transform(dd, Matrix.CreateRotationZ
                            (MathHelper.ToRadians(gameObjects[i].move_roll.Z)));
                        gameObjects[i].Position += dd + wave;
                        gameObjects[i].shot_timer++;
                    }
                    // Muzzle point 2 units out along the aim direction `shot_roll`, used for both
                    // particles and shots.
                    Vector3 sv = new Vector3(0f, 2f, 0f);
                    sv = Vector3.Transform(sv, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].shot_roll.Z)));

                    // On even `shot_timer` values from 2 to 58, a charge particle appears each
                    // time, 29 per cycle.
                    if (gameObjects[i].shot_timer > 0 && gameObjects[i].shot_timer < 60 && gameObjects[i].shot_timer % 2 == 0)
                    {
                        all_e.bom_ef_2_enemy.set_obj_2(gameObjects[i].Position + sv, 1, 20f, new Vector2(1f, 1f), 0.07f, 0.05f, 1f + (float)rnd.NextDouble() * 1f, -0.01f, new Vector4(0, 1.5f, 0.2f, 1f));
                    }
                    // Between 41 and 59 the aim homes harder (10 steps at 1.5). It fires on
                    // multiples of 6, that is 42, 48 and 54, so three shots per cycle.
                    if (gameObjects[i].shot_timer > 40 && gameObjects[i].shot_timer < 60)
                    {
                        for (int j = 0; j < 10; j++)
                        {
                            gameObjects[i].shot_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].shot_roll, target_pos, 1.5f);
                        }
                        if (gameObjects[i].shot_timer % 6f == 0)
                        {
                            // Runs exactly once, with m = 0.
                            for (float m = 0; m < 1f; m++)
                            {
                                // Each burst is offset by `shot_motion` × 8 in `shot_roll` units.
                                // `shot_motion` then grows away from zero: starting at 1 the
                                // offsets are 8, 16, 24. A negative start mirrors them, and 0
                                // never fans.
                                Vector3 roll_offset = new Vector3(0f, 0f, gameObjects[i].shot_motion * 8f);
                                shot01.set_obj(gameObjects[i].Position + sv, gameObjects[i].shot_roll + roll_offset, 1f);
                            }

                            if (gameObjects[i].shot_motion > 0)
                            {
                                gameObjects[i].shot_motion = gameObjects[i].shot_motion + 1;
                            }
                            if (gameObjects[i].shot_motion < 0)
                            {
                                gameObjects[i].shot_motion = gameObjects[i].shot_motion - 1;
                            }
                        }
                    }
                    // `Math.Round(5f)` gives five homing steps of strength 1 every frame, so the
                    // aim keeps tracking `target_pos` outside the firing window too.
                    for (int j = 0; j < Math.Round(5f); j++)
                    {
                        gameObjects[i].shot_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].shot_roll, target_pos, 1f);
                    }

                    // Reset once past 180; the next increment restarts the cycle at 1.
                    if (gameObjects[i].shot_timer > 180f)
                    {
                        gameObjects[i].shot_timer = 0;
                    }

                    // Emits a drifting pop particle on every frame where `action_timer` is a
                    // multiple of 3, jittered up to ±2.5 in X and Y.
                    if(gameObjects[i].action_timer % 3==0)
                    {
                        all_e.pop.set_obj(gameObjects[i].Position + 
                            new Vector3(rnd.Next(-10,11) * 0.25f,rnd.Next(-10,11) * 0.25f,0f), 
                            new Vector3(rnd.Next(-10,11) * 0.012f,rnd.Next(10,35) * 0.01f,0f), 45 + rnd.Next(-20,11), rnd.Next(5,15)*0.025f, 0.01f,new Vector4(0,1f,1f,0.8f));
                    }

                    gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                    gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                    // The model's Z rotation follows the aim, converting `shot_roll.Z` from
                    // degrees, so the enemy visibly faces its target.
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(MathHelper.ToRadians(gameObjects[i].shot_roll.Z));

                    gameObjects[i].Rotation = 0f;
                    gameObjects[i].Tex_scale = 1f;
                    i++;
                }
                else
                {
                    // Only negative HP counts as a kill. Objects removed for other reasons, such
                    // as leaving `lost_range`, vanish without explosion, item or score.
                    if (gameObjects[i].HP < 0)
                    {
                        set_bom(i);
                        all_e.item.set_obj(gameObjects[i].Position, 15, new Vector4(0.2f, 1f, 1.5f, 1f), 2, 0.7f, 180);
                        all_e.add_score(500);
                        all_e.se.play_se_bom(1);
                        all_e.wave.set_obj(gameObjects[i].Position, 30f, 2f, 0.25f, new Vector4(0.2f, 1f, 2f, 1f));
                    }
                    void_obj(i);
                }
            }
            // Trims the live count when `targetObjectCount` has been lowered below it.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }
        /// <summary>
        /// Adds a `bom_ef_3` burst on top of whatever the base explosion spawns.
        /// </summary>
        public override void set_bom(int i)
        {
            base.set_bom(i);
            all_e.bom_ef_3.set_obj(gameObjects[i].Position, 25f, 4f, 0.6f, new Vector4(1.5f, 0.4f, 0.2f, 1f));
        }

        /// <summary>
        /// Ignored when the pool is full. `act` becomes `action_mode`, which scales the sway, and
        /// `st_roll` becomes `shot_motion`, which sets the fan direction. `ID_count` cycles 0–29.
        /// </summary>
        public void set_obj(Vector3 P, int act, Vector3 MR, float st_roll)
        {
            if (gameObjectCount < targetObjectCount)
            {
                Vector3 TR = new Vector3(0f, 0.16f, 0f);
                Vector4 rot = new Vector4(0f, 0f, MR.Z, 0f);
                // Random Y spin rate in [-5, 5).
                Vector3 rollv = new Vector3(0f, ((float)rnd.NextDouble() - 0.5f) * 10f, 0f);
                gameObjects[gameObjectCount++].set_obj(P, Vector3.Zero, 1.25f, TR, rot, rollv, new Vector4(1, 1, 1, 1), ID_count);
                ID_count++;
                if (ID_count >= 30)
                {
                    ID_count = 0;
                }
                gameObjects[gameObjectCount - 1].action_mode = act;
                // HP = 500 + difficulty × 150, raised 1.5× on hard; difficulty 2 gives 800, or
                // 1200 on hard.
                float h = 500 + all_e.get_dif()*150.0f;
                if (all_e.get_hard() == 1)
                {
                    h *= 1.5f;
                }
                gameObjects[gameObjectCount - 1].set_HP(h);
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(2f, 0f, 0f, 10550.5f));
                gameObjects[gameObjectCount - 1].shot_motion = st_roll;
            }
        }

        /// <summary>
        /// Returns only the damage dealt by `shot01`'s bullets at point `P`; this enemy's own body
        /// adds nothing here.
        /// </summary>
        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            float gd = 0f;
            gd += shot01.hit_check_damage(P, H, D);
            return gd;
        }
        /// <summary>
        /// There is one shot type, so the accessors below ignore `sn` and forward index `i` to
        /// `shot01`.
        /// </summary>
        public override int get_shot_type()
        {
            return 1;
        }
        public override int get_shot_max(int sn)
        {
            return shot01.get_max();
        }
        public override Vector3 get_shot_pos(int sn, int i)
        {
            return shot01.get_pos(i);
        }
        public override Vector4 get_shot_hit_size(int sn, int i)
        {
            return shot01.get_hit_size(i);
        }
        public override float get_shot_damage(int sn, int i)
        {
            return shot01.get_damage(i);
        }
        public override void hit_shot_damage(int sn, int i, float D)
        {
            shot01.set_damage(i, D);
        }

        #region Draw methods
        protected override void DrawGameObjectsWithShaderInstancing()
        {
            for (int mn = 0; mn < M_MAX; mn++)
            {
                int zu = 0;
                foreach (InstancedModelPart instancedModelPart in instancedModel[mn].ModelParts)
                {
                    #region Resize Vector4 Array
                    // Resize the Vector4 array for shader instance parameters if they can't hold
                    // our instances.
                    if (instanceParam0.Length < instancedModelPart.MaxInstances)
                    {
                        // Arrays grow to the largest `MaxInstances` seen and are never shrunk, so
                        // later parts can reuse them.
                        instanceParam0 = new Vector4[instancedModelPart.MaxInstances];
                        instanceParam1 = new Vector4[instancedModelPart.MaxInstances];
                        instanceParam2 = new Vector4[instancedModelPart.MaxInstances];
                    }
                    #endregion

                    #region setting model effects
                    Effect effect = instancedModelPart.Effect;
                    float opa = 1;
                    // An emissive colour brighter than length 1 selects technique 1. The same
                    // `MJU` must go to both `Begin_tec` and `End_tec`.
                    Vector3 MA = effect.Parameters["EmissiveColor"].GetValueVector3();
                    effect.Parameters["timer"].SetValue(MathHelper.ToRadians(wave_timer));
                    int MJU = 0;
                    if (MA.Length() > 1f)
                    {
                        MJU = 1;
                        
                    }
                    instancedModelPart.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), MJU);
                    #endregion

                    #region Draw ObjectInstance with InstancePipeline
                    #region Setup ShaderInstanceParams Parameters
                    // Setup the ShaderInstanceParams parameters.
                    int instanceStep = 0;
                    // Splits the pool into draw calls of at most `MaxInstances` each. With 120
                    // objects and a limit of 50, the batches hold 50, 50 and 20. `j` restarts per
                    // batch while `instanceStep` keeps counting through the pool.
                    for (int i = 0; i < gameObjectCount; i += instancedModelPart.MaxInstances)
                    {
                        int shaderInstances = Math.Min(gameObjectCount - i, instancedModelPart.MaxInstances);
                        for (int j = 0; j < shaderInstances; j++, instanceStep++)
                        {
                            #region instance pos & scl
                            instanceParam0[j].X = gameObjects[instanceStep].Position.X;
                            instanceParam0[j].Y = gameObjects[instanceStep].Position.Y;
                            instanceParam0[j].Z = gameObjects[instanceStep].Position.Z;
                            instanceParam0[j].W = gameObjects[instanceStep].Scale;
                            #endregion
                            #region instance rot
                            instanceParam1[j].X = gameObjects[instanceStep].RotateAxis.X;
                            instanceParam1[j].Y = gameObjects[instanceStep].RotateAxis.Y;
                            instanceParam1[j].Z = gameObjects[instanceStep].RotateAxis.Z;
                            instanceParam1[j].W = gameObjects[instanceStep].Rotation;
                            #endregion
                            #region instance color
                            instanceParam2[j].X = gameObjects[instanceStep].color.X;
                            instanceParam2[j].Y = gameObjects[instanceStep].color.Y;
                            instanceParam2[j].Z = gameObjects[instanceStep].color.Z;
                            instanceParam2[j].W = gameObjects[instanceStep].color.W * opa;
                            #endregion
                        }

                        // Set ShaderInstanceParams parameters on the effect.
                        effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);

                        // Commit the changes to the effect parameters we just made.
                        effect.CommitChanges();

                        #region Draw Model Mesh
                        // Only the first `shaderInstances` entries are drawn, so entries left over
                        // from an earlier, larger batch are ignored.
                        instancedModelPart.Draw(shaderInstances);
                        #endregion
                    }
                    #endregion

                    #region end tec
                    instancedModelPart.End_tec(MJU);
                    #endregion
                    #endregion
                    zu++;

                }
            }
        }
        #endregion
    }
}
