/*
 * Runs a pool of stage 6 enemies. set_obj activates up to targetObjectCount of the MAX slots.
 * UpdateGameObjects fades each enemy in, aims it at the player, then loops a 120-step
 * charge-and-fire cycle that spawns shots through two owned shot pools, and it removes dead
 * objects by swapping them past the active count. The class creates four child components,
 * registers them with the game and disposes them with itself. Other code reaches live objects
 * through get_max, get_pos, get_hit_size and set_damage, and the objects are drawn in batches by
 * shader instancing. LoadContent must run before set_obj or any update, because it creates the
 * object array.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Media;

using Microsoft.Xna.Framework.Graphics.PackedVector;
using InstancePipeline;

#region Attributes

#endregion

namespace jalvaNex
{
    class boss_06_enemy_01 : Shot_base_enemy
    {
        /// <summary>
        /// The number of initial game objects that will be displayed.
        /// </summary>
        public const int InitialGameObjectCount = 10;
        /// <summary>
        /// Capacity of the object array; targetObjectCount, not MAX, limits how many objects are
        /// active.
        /// </summary>
        protected const int MAX = 20;

        EYE_STATE eye;
        Game this_game;
        jiki_shot_03_obj[] gameObjects;
        /// <summary>
        /// Number of active objects; slots 0 to gameObjectCount - 1 are live, and later slots hold
        /// removed objects.
        /// </summary>
        int gameObjectCount;
        int targetObjectCount = InitialGameObjectCount;
        /// <summary>
        /// Per-instance shader parameter buffers, grown during drawing when a model part allows
        /// more instances than they hold.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];

        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];
        Random rnd;
        Model mod;

        InstancedModel instancedModel;

        jiki_shot_01_effect_enemy effect;
        stage6_map_effect_2 ef2;
        st6_enemy_01_shot_01 shot;
        boss_06_shot_07 shot02;

        /// <summary>
        /// Set through set_limit_timer; a kill drops an item and adds score only while this is zero
        /// or more.
        /// </summary>
        float limit_timer;
        /// <summary>
        /// Phase of the shader's wave in degrees, advanced 27 per update and kept below 360.
        /// </summary>
        float wave_timer;

        Vector3 target_pos = Vector3.Zero;
        /// <summary>
        /// Base color for dropped items and explosions.
        /// </summary>
        Vector4 def_color = new Vector4(2, 0.4f, 0.2f, 1);

        /// <summary>
        /// 0 selects the first attack pattern; any other value selects the second pattern, with
        /// faster acceleration.
        /// </summary>
        int boss_mode;
        /// <summary>
        /// Creates the explosion effect, the stage effect and the two shot pools and adds each to
        /// game.Components so the game runs them. The same seed feeds every child and this class's
        /// Random.
        /// </summary>
        public boss_06_enemy_01(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new Random(Random_Seed);

            effect = new jiki_shot_01_effect_enemy(game, E, AL, Random_Seed);
            game.Components.Add(effect);
            ef2 = new stage6_map_effect_2(game, E, AL.slow, Random_Seed);
            game.Components.Add(ef2);

            shot = new st6_enemy_01_shot_01(game, E, AL, Random_Seed);
            game.Components.Add(shot);

            shot02 = new boss_06_shot_07(game, E, AL, Random_Seed);
            game.Components.Add(shot02);

            DrawOrder = 50; //auraを描画出来る物には必須　
        }
        /// <summary>
        /// Disposes the four child components before the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            effect.Dispose();
            ef2.Dispose();
            shot.Dispose();
            shot02.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Loads the plain model and the instanced model, and selects shader instancing before
        /// creating the object array.
        /// </summary>
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>(@"MODEL/ENEMY/ST6/e01/enemy01");
            instancedModel = this_game.Content.Load<InstancedModel>(@"MODEL/ENEMY/ST6/e01/enemy01_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            gameObjects = new jiki_shot_03_obj[MAX];
            gameObjectCount = 0;
        }

        /// <summary>
        /// Activates one object at P, flattened to the Z = 0 plane, with rotation R and size SCL.
        /// Calls made while targetObjectCount objects are active do nothing. HP scales with size:
        /// SCL = 1.5 gives 2100 HP and a hit size X of 2.25.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 R, float SCL, float act)
        {
            P.Z = 0;

            if (gameObjectCount < targetObjectCount)
            {
                Vector4 roll = new Vector4(R.X, R.Y, R.Z, 0);
                Vector3 speed = Vector3.Zero;

                Vector4 HP = new Vector4(1400 * (float)SCL, 0, 0, 0);

                gameObjects[gameObjectCount].set_obj(P, 360, SCL, 0, Vector3.Zero, roll, speed, HP, 0);
                gameObjects[gameObjectCount].set_HP(HP.X);
                gameObjects[gameObjectCount].set_damage(1);
                gameObjects[gameObjectCount].set_hit_size(new Vector4(1.5f * SCL, 0, 0, 10550.5f));
                // Random 0 or 1. The draw code turns it into a spin direction of +1 or -1, and a 0
                // or 180 degree turn for parts other than 0 and 2.
                gameObjects[gameObjectCount].RollV.X = rnd.Next(0, 2);
                gameObjectCount++;

                // Two spawn effects at the same point, differing only in their third argument.
                ef2.set_obj(0, 140, 8, P, Vector3.Zero, Vector3.Zero, Vector3.Zero, new Vector4(1.0f, 0.2f, 0.1f, 1));
                ef2.set_obj(0, 140, 7, P, Vector3.Zero, Vector3.Zero, Vector3.Zero, new Vector4(1.0f, 0.2f, 0.1f, 1));

            }
        }
        public void set_target_pos(Vector3 P)
        {
            target_pos = P;
        }
        /// <summary>
        /// Publishes lock-on points to the target system under IDs 200 + slot index, for live
        /// objects above 0.75 alpha. Removal swaps slots, so an object's ID can change between
        /// calls.
        /// </summary>
        public void set_lock()
        {

            for (int i = 0; i < gameObjectCount; i++)
            {
                if (gameObjects[i].LifeTime > 0 && gameObjects[i].color.W > 0.75f)
                {
                    all_e.target.set_ID_pos(200 + i, gameObjects[i].Position);
                }
            }
        }

        public void set_boss_mode(int x)
        {
            boss_mode = x;
        }
        protected override void UpdateGameObjects(float dt)
        {
            wave_timer += 27f;
            wave_timer %= 360;

            // i advances only when the object survives. A removed object's slot is refilled from
            // the end by void_obj, and the same i is checked again.
            for (int i = 0; i < gameObjectCount; )
            {
                // While Update_mini returns true the object stays active; false leads to the
                // removal branch.
                if (gameObjects[i].Update_mini(1.2f, eye) == true)
                {
                    // Until action_timer passes 40, the object only turns toward the player; after
                    // that its alpha and the scall_vect pulse are handled.
                    if (gameObjects[i].action_timer > 40)
                    {
                        // Near the end of its lifetime, alpha follows LifeTime / 30 down toward 0.
                        if (gameObjects[i].LifeTime < 30)
                        {
                            gameObjects[i].color.W = gameObjects[i].LifeTime / 30;
                            gameObjects[i].scall_vect += 0.5f;
                            if (gameObjects[i].scall_vect > gameObjects[i].Scale * 0.6f)
                            {
                                gameObjects[i].scall_vect = gameObjects[i].Scale * 0.6f;
                            }
                        }
                        else
                        {
                            // Fades in by 0.02 per update up to 1; scall_vect only builds while
                            // alpha is still rising.
                            gameObjects[i].color.W += 0.02f;
                            if (gameObjects[i].color.W > 1)
                            {
                                gameObjects[i].color.W = 1;
                            }
                            else
                            {
                                gameObjects[i].scall_vect += 0.5f;
                                if (gameObjects[i].scall_vect > gameObjects[i].Scale * 0.5f)
                                {
                                    gameObjects[i].scall_vect = gameObjects[i].Scale * 0.5f;
                                }
                            }
                        }
                    }
                    else
                    {
                        gameObjects[i].move_roll = all_e.homing_EX(gameObjects[i].Position, gameObjects[i].move_roll, all_e.get_jiki_pos(), 0);

                    }

                    // Applied every update, so the growth above and this decay settle to a steady
                    // value. With Scale 1 the cap is 0.5, giving 0.5 * 0.7 = 0.35 each update;
                    // once alpha reaches 1, scall_vect decays toward 0 by a factor of 0.7 per
                    // update.
                    gameObjects[i].scall_vect *= 0.7f;
                    // Only objects above 0.8 alpha attack, and the same threshold makes them
                    // hittable. The phase is action_mode % 120: up to phase 60 the object stops
                    // and aims, from 31 to 60 it also sparks every other step, and from 61 to 119
                    // it accelerates and fires.
                    if (gameObjects[i].color.W > 0.8f)
                    {
                        gameObjects[i].action_mode++;
                        int timer = 120;
                        if ((gameObjects[i].action_mode % timer) > 30)
                        {
                            float d_scall = 1;
                            if ((gameObjects[i].action_mode % timer) > 60)
                            {
                                d_scall = 1.5f;
                            }
                            if (gameObjects[i].action_mode % 2 == 0)
                            {
                                all_e.bom_ef_2_enemy.set_obj_2(gameObjects[i].Position, 1, 10, new Vector2(1, 1), 0.07f, 0.05f, (2 + (float)rnd.NextDouble() * 0.5f) * d_scall, -0.025f, new Vector4(1f, 0.6f, 0.2f, 1));
                            }
                        }
                        if ((gameObjects[i].action_mode % timer) > 60)
                        {
                            // Shot size and speed grow with the phase. At phase 100, scl = 40 / 8
                            // = 5, so shot.set_obj gets 0.3 * 5 = 1.5 and 0.5 + 5 * 2.5 = 13.
                            float scl = ((gameObjects[i].action_mode % timer) - 60) / 8;
                            if (gameObjects[i].action_mode % 3 == 0)
                            {
                                shot.set_obj(gameObjects[i].Position, gameObjects[i].move_roll, 0.3f * scl, 0.5f + scl * 2.5f);
                            }
                            // Forward acceleration per update is 0.3 in boss_mode 0 (0.4 when
                            // get_hard() is 1), and 0.5 in any other mode.
                            if (boss_mode == 0)
                            {
                                if (all_e.get_hard() == 1)
                                {
                                    gameObjects[i].Velocity.Y += 0.4f;
                                }
                                else
                                {
                                    gameObjects[i].Velocity.Y += 0.3f;
                                }
                            }
                            else
                            {
                                gameObjects[i].Velocity.Y += (0.5f);
                            }

                            // Rotates the local velocity by the heading in degrees to get a world
                            // offset, where the trail and shot02 shots are spawned.
                            Vector3 w_vector = gameObjects[i].Velocity;
                            w_vector = Vector3.Transform(w_vector, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));

                            all_e.bom_ef_2_enemy.set_obj_2(gameObjects[i].Position + w_vector, 1, 5, new Vector2(1, 1), 0.07f, 0.05f, 3, -0.4f, new Vector4((1.0f * 1.5f), (0.5f * 1.5f), (0.25f), 1));
                            if (boss_mode == 0)
                            {
                                if (gameObjects[i].action_mode % 4 == 0)
                                {
                                    // j takes -1 and then 1, firing two shots at the heading plus
                                    // and minus 120 degrees.
                                    for (float j = -1; j < 1.5; j += 2)
                                    {

                                        shot02.set_obj(0, gameObjects[i].Position + w_vector, gameObjects[i].move_roll + new Vector3(0, 0, 120 * j), 3f, -0.15f, new Vector4((1.0f * 1.5f), (0.5f * 1.5f), (0.25f), 1));
                                    }
                                }
                            }
                            else
                            {
                                // The second pattern fires type 1 shots every 6 phase steps, or
                                // every 4 when get_hard() is 1.
                                int shot_interval = 6;
                                if (all_e.get_hard() == 1)
                                {
                                    shot_interval = 4;
                                }
                                if (gameObjects[i].action_mode % shot_interval == 0)
                                {
                                    for (float j = -1; j < 1.5; j += 2)
                                    {

                                        shot02.set_obj(1, gameObjects[i].Position + w_vector, gameObjects[i].move_roll + new Vector3(0, 0, 120 * j), 0.1f, 0.25f, new Vector4((1.0f * 1.5f), (0.5f * 1.5f), (0.25f), 1));
                                    }
                                }
                            }
                        }
                        else
                        {
                            // In the aiming phase the object stops and takes three homing steps of
                            // 0.5 toward the player's position each update.
                            gameObjects[i].Velocity = Vector3.Zero;
                            for (int j = 0; j < 3; j++)
                            {
                                gameObjects[i].move_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].move_roll, all_e.get_jiki_pos(), 0.5f);
                            }
                        }
                    }

                    // The shader gets the heading in radians in RotateAxis.Z, plus a separate spin
                    // in Rotation that advances 1 degree per update.
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(MathHelper.ToRadians(gameObjects[i].move_roll.Z));

                    gameObjects[i].Rotation = FastMath.NormalizeRotation(gameObjects[i].Rotation + MathHelper.ToRadians(1));

                    // Pulse: sin to the fourth power of (2 * action_timer) degrees, mapped to 0.5
                    // to 1, so color.Z runs from 0.75 to 1. At action_timer 45 it is 1; at 0 it is
                    // 0.75.
                    float alfa2 = (float)Math.Sin(MathHelper.ToRadians(gameObjects[i].action_timer * 2));
                    alfa2 *= alfa2;
                    alfa2 *= alfa2;
                    alfa2 = alfa2 * 0.5f + 0.5f;

                    gameObjects[i].color.Z = 0.5f + 0.5f * alfa2;
                    //元が0.5なので倍に

                    i++;
                }
                else
                {
                    // Only a death by damage (HP below 0) gives an explosion and sound, and the
                    // item and score also need limit_timer at 0 or above. Running out of LifeTime
                    // removes the object without either.
                    if (gameObjects[i].HP < 0 || gameObjects[i].LifeTime <= 0)
                    {
                        if (limit_timer >= 0 && gameObjects[i].HP < 0)
                        {
                            all_e.item.set_obj(gameObjects[i].Position, 35, def_color * 2.1f, 1 * gameObjects[i].Scale, 0.9f, 120);
                            all_e.add_score(20f);
                        }
                        if (gameObjects[i].HP < 0)
                        {

                            set_bom(i, 1);
                            all_e.se.play_se_bom(3);

                        }
                    }

                    // Marks the slot dead before it is swapped past the active count.
                    gameObjects[i].HP = -999;
                    gameObjects[i].LifeTime = -999;
                    void_obj(i);
                }

            }

            // Trims the active count if targetObjectCount is below it.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        /// <summary>
        /// Swap-with-last removal; it changes the order of the remaining objects, so their indices
        /// are not stable.
        /// </summary>
        private void void_obj(int i)
        {
            jiki_shot_03_obj temp0 = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = temp0;
        }
        /// <summary>
        /// Sets HP to -1 so the next update removes every object through the kill path, which still
        /// drops items and adds score while limit_timer is 0 or more. Also clears both shot pools.
        /// </summary>
        public void void_shot()
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                gameObjects[i].HP = -1;
            }

            shot.void_shot();
            shot02.void_shot();
        }

        /// <summary>
        /// Forwards the timer to both shot pools, so all three share one value.
        /// </summary>
        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
            shot.set_limit_timer(lt);
            shot02.set_limit_timer(lt);
        }


        /// <summary>
        /// Type 1 spawns a full-alpha burst plus ss light streaks spread over 360 degrees from a
        /// random 0 to 180 degree offset. With ss = 1 that is one streak, with st between 4 and 5
        /// and -0.05 * st. Other types spawn a half-alpha explosion.
        /// </summary>
        private void set_bom(int i, int type)
        {
            if (type == 1)
            {
                Vector4 me = def_color;
                me.W = 1;
                all_e.bom_ef_2.set_obj_3(gameObjects[i].Position, 2, 0.7f, 3, 1.8f, me);

                float ss = 1;
                float rr = (float)(rnd.NextDouble() * 180);
                for (float j = 0; j < ss; j++)
                {
                    float st = (2 + (float)rnd.NextDouble() * 0.5f) * 2;
                    all_e.light_01.set_obj(gameObjects[i].Position, 5, new Vector3(0, 0.35f, 0), new Vector3(0, 0, ((360 / ss) * j)+rr), Vector3.Zero, st, -st*0.05f, me);
                }
            }
            else
            {
                Vector4 me = def_color;
                me.W = 0.5f;

                all_e.bom_ef.set_obj(gameObjects[i].Position, 1, 0, me);
            }


        }

        /// <summary>
        /// Sums the sword hit damage of both shot pools at P; the enemy objects themselves are not
        /// tested here.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {

            float damage = 0;
            damage += shot.hit_check_damage_sord(P, H, D);

            damage += shot02.hit_check_damage_sord(P, H, D);

            return damage;
        }
        /// <summary>
        /// Active count for callers that loop over get_pos, get_hit_size and set_damage.
        /// </summary>
        public int get_max()
        {
            return gameObjectCount;
        }
        public Vector3 get_pos(int i)
        {
            Vector3 pos = Vector3.Zero;

            if (i <= gameObjectCount)
            {
                pos = gameObjects[i].Position;
            }
            return pos;
        }
        /// <summary>
        /// Returns zero while the object is below 0.8 alpha, so a fading object cannot be hit.
        /// </summary>
        public Vector4 get_hit_size(int i)
        {
            if (i <= gameObjectCount)
            {
                if (gameObjects[i].color.W < 0.8f)
                {
                    return Vector4.Zero;
                }

                return gameObjects[i].get_hit_size();
            }
            return Vector4.Zero;
        }
        public float get_damage(int i)
        {
            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_damage();
            }
            return 0;
        }
        /// <summary>
        /// Subtracts D from HP only at 0.8 alpha or more; the object is removed in the next update
        /// once HP is below 0.
        /// </summary>
        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                if (gameObjects[i].color.W < 0.8f)
                {
                    return;
                }
                gameObjects[i].add_HP(-D);
            }

        }

        /// <summary>
        /// Draws the instanced model.
        /// </summary>
        /// <param name="gameTime">Timing values.</param>
        public override void Draw(GameTime gameTime)
        {
            // The stage effect is drawn even when no enemies are active.
            ef2.DrawGameObjects();

            if (gameObjectCount < 1)
            {
                return;
            }
            DrawGameObjects();

        }
        private void DrawGameObjects()
        {
            DrawGameObjectsWithShaderInstancing(1f);
            // Leaves destination blending at InverseSourceAlpha after the instanced draw.
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

        }
        /// <summary>
        /// Draws each model part in batches of up to part.MaxInstances. Per object it packs params0
        /// = position X, Y, the color.Z pulse and Scale * scl; params1 = scall_vect, a
        /// part-specific spin, heading and Rotation; params2 = white with the object's alpha. With
        /// 25 objects and 10 instances per batch, each part draws 10, 10 and then 5.
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            int j = 0;
            // j counts model parts, so each part can get its own spin and scall_vect.
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }

                Effect effect = part.Effect;

                // The wave phase is the same for every instance and every part.
                effect.Parameters["timer"].SetValue(MathHelper.ToRadians(wave_timer));
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                for (int i = 0; i < gameObjectCount; )
                {
                    int count = Math.Min(gameObjectCount - i, part.MaxInstances);

                    for (int k = 0; k < count; k++)
                    {
                        instanceParam0[k].X = gameObjects[i].Position.X;
                        instanceParam0[k].Y = gameObjects[i].Position.Y;
                        instanceParam0[k].Z = gameObjects[i].color.Z;
                        instanceParam0[k].W = gameObjects[i].Scale * scl;

                        // Part 0 spins 2 degrees per action_timer step and part 2 turns 1 degree
                        // the other way; RollV.X = 1 reverses both. Other parts stay fixed at 0 or
                        // 180 degrees.
                        if (j == 0)
                        {
                            instanceParam1[k].Y = MathHelper.ToRadians(gameObjects[i].action_timer*2 * (1 - 2 * gameObjects[i].RollV.X));
                        }
                        else if (j == 2)
                        {
                            instanceParam1[k].Y = MathHelper.ToRadians(gameObjects[i].action_timer*(-1) * (1 - 2 * gameObjects[i].RollV.X));
                        }
                        else
                        {
                            instanceParam1[k].Y = MathHelper.ToRadians(gameObjects[i].RollV.X*180);
                        }
                        instanceParam1[k].Z = gameObjects[i].RotateAxis.Z;
                        instanceParam1[k].W = gameObjects[i].Rotation;
                        instanceParam2[k].X = 1;
                        instanceParam2[k].Y = 1;
                        instanceParam2[k].Z = 1;
                        instanceParam2[k].W = gameObjects[i].color.W;

                        // Part 2 gets a fifth of the scall_vect pulse.
                        if (j == 2)
                        {
                            instanceParam1[k].X = gameObjects[i].scall_vect*0.2f;
                        }
                        else
                        {
                            instanceParam1[k].X = gameObjects[i].scall_vect;
                        }

                        ++i;
                    }

                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    effect.CommitChanges();
                    part.Draw(count);
                }
                part.End();

                j++;
            }
        }


        /// <summary>
        /// Returns 0 for any P and H.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }

    }
}
