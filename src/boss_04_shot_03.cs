/*
 * Runs a pool of homing enemy missiles whose behaviour is timed by each object's action_timer and
 * scaled by its size. Live objects fill the front of a fixed array up to gameObjectCount. Spawning
 * appends to that range, and removal swaps the dead slot with the last live one. UpdateGameObjects
 * steers, accelerates, spawns trails and handles deaths, while hit_check_damage only lowers HP and
 * leaves removal to the update. Drawing batches all live objects through shader instancing, drawn
 * with white instance color.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using System;
using InstancePipeline;

namespace jalvaNex
{
    class boss_04_shot_03 : Shot_base_enemy
    {
        /// <summary>
        /// Pool capacity; MAX adds ten spare array slots beyond this.
        /// </summary>
        public const int InitialGameObjectCount = 200;
        protected const int MAX = InitialGameObjectCount + 10;

        private EYE_STATE eye;

        private Game this_game;

        private jiki_shot_03_obj[] gameObjects;
        private int gameObjectCount;
        int targetObjectCount = InitialGameObjectCount;

        private System.Random rnd;

        private Model mod;

        private InstancedModel instancedModel;
        private Vector4[] instanceParam0 = new Vector4[50];
        private Vector4[] instanceParam1 = new Vector4[50];
        private Vector4[] instanceParam2 = new Vector4[50];

        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        /// <summary>
        /// Trail effect component, added to Game.Components and disposed together with this one.
        /// </summary>
        private jiki_shot_01_effect_enemy effect;

        private float limit_timer;

        Vector3 target_pos = Vector3.Zero;

        /// <summary>
        /// Added to every spawn scale. UpdateGameObjects subtracts it again to get the size factor
        /// that drives the timing.
        /// </summary>
        float scale_def = 4f;

        public boss_04_shot_03(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            this.eye = E;
            this.all_e = AL;
            rnd = new System.Random(Random_Seed);
            effect = new jiki_shot_01_effect_enemy(game, E, AL, Random_Seed);
            Game.Components.Add(effect);

            DrawOrder = 65;
        }

        protected override void Dispose(bool disposing)
        {
            effect.Dispose();
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            // LOAD !!!!!!!!!!!!!!!!  MODEL

            mod = this_game.Content.Load<Model>("MODEL/jiki/jiki_shot_03");


            // LOAD !!!!!!!!!!!!!!!!  INSTANCE MODEL

            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/jiki_shot_03_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);


            // The pool array exists only after LoadContent, so set_obj depends on content having
            // been loaded.
            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            //loop through and add the game objects
            gameObjects = new jiki_shot_03_obj[MAX];

            // Initialize the game object count
            gameObjectCount = 0;
        }

        /// <summary>
        /// Adds scale_def to SCL and derives HP (15*SCL^2), damage (SCL) and hit radius (0.4*SCL)
        /// from the result. For example, SCL = 1 becomes 5, which gives HP 375, damage 5 and hit
        /// size 2. Z is zeroed for the 2D hit tests.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 R, float SCL)
        {
            SCL += scale_def;

            P.Z = 0;
            if (gameObjectCount < targetObjectCount)
            {
                Vector3 move_vec = new Vector3(0, 0.3f, 0);
                Vector4 roll_vec = new Vector4(R.X, R.Y, R.Z, 0);
                Vector3 move_rol = Vector3.Zero;
                // Random spin about Y in [-7.5, 7.5).
                move_rol.Y = ((float)rnd.NextDouble() - 0.5f) * 15;

                if (gameObjectCount < targetObjectCount)
                {
                    Vector4 colo = new Vector4(1.2f, 0.2f, 0.5f, 1);
                    colo.W = 1f;
                    gameObjects[gameObjectCount++].set_obj(P, 600f, SCL, 0, move_vec, roll_vec, move_rol, colo, rnd.Next(-10, 10));
                    gameObjects[gameObjectCount - 1].set_HP(15f * SCL*SCL);
                    gameObjects[gameObjectCount - 1].set_damage(1f*SCL);
                    gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(0.4f*SCL, 0, 0, 50350.1f));

                    // Each missile takes the current target ID and its position at spawn time.
                    int ta = all_e.target.get_ID();
                    gameObjects[gameObjectCount - 1].set_target(ta, all_e.target.get_pos(ta));
                }
            }
        }

        public void set_target_pos(Vector3 P)
        {
            target_pos = P;
        }

        protected override void UpdateGameObjects(float dt)
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                if (gameObjects[i].Update(2.5f, eye))
                {
                    // Size factor s = Scale - scale_def, floored at 1, and all phase timings scale
                    // with it. For s = 1 the object homes during ticks 31..89, has a speed cap of
                    // 1.0 in the cruise phase, and enters final acceleration after tick 120. For s
                    // = 2 it homes during 51..169 and has a cap of 0.6.
                    float scl_data = gameObjects[i].Scale - scale_def;
                    if (scl_data < 1)
                    {
                        scl_data = 1;
                    }

                    if(gameObjects[i].action_timer > 10 + 20*scl_data
                    && gameObjects[i].action_timer < 10 + 20 * scl_data + 60* scl_data)
                    {
                        Vector3 ta = all_e.get_jiki_pos();
                        for (int l = 0; l < 2; l++)
                        {
                            // Two homing steps per update toward the player, with strength 0.65 +
                            // 0.3/s, so small missiles turn harder: 0.95 at s = 1 and 0.8 at s =
                            // 2.
                            gameObjects[i].move_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].move_roll, ta, 0.65f+0.3f/ scl_data);
                        }
                    }
                    if (gameObjects[i].action_timer > 5 && gameObjects[i].action_timer % 3 == 0)
                    {
                        // Every third tick after tick 5 a trail puff is emitted. Its count is 10 *
                        // (int)(0.5 + 0.5*s), so any s below 3 gives 10, and its size is 0.75 +
                        // 0.25*s.
                        effect.set_obj(10 * (int)(0.5f + 0.5f * scl_data),
                            gameObjects[i].Position,
                            0.75f + 0.25f * scl_data, 0.05f, new Vector4(1.2f + 0.2f, 0.1f + 0.2f, 0.6f + 0.2f, 1));
                    }

                    if(gameObjects[i].action_timer > 30
                    && gameObjects[i].action_timer < 10 + 20 * scl_data + 60 * scl_data
                    && gameObjects[i].Velocity.Y < 0.2f + 0.8f / scl_data)
                    {
                        gameObjects[i].Velocity.Y += 0.003f;
                    }

                    // After the homing window plus 30 ticks, the missile speeds up by 0.005 per
                    // tick until Velocity.Y reaches 1.2.
                    if (gameObjects[i].action_timer > 10 + 20 * scl_data + 60 * scl_data + 30
                    && gameObjects[i].Velocity.Y < 1.2f)
                    {
                        gameObjects[i].Velocity.Y += 0.005f;
                    }
                }
                else
                {
                    // Death by damage or by expiry both trigger the burst and sound. Only a kill
                    // (HP below zero) while limit_timer >= 0 drops an item and adds score.
                    if (gameObjects[i].HP < 0 || gameObjects[i].LifeTime <= 0)
                    {
                        if (limit_timer >= 0 && gameObjects[i].HP < 0)
                        {
                            all_e.item.set_obj(gameObjects[i].Position, 8
                                , gameObjects[i].color, 0.5f*gameObjects[i].Scale, 0.6f
                                , 120f);

                            all_e.add_score(20);
                        }
                        set_bom(i, 1);

                        all_e.se.play_se_bom(3);
                    }
                    // Swap-removal moves the last live object into slot i, so i-- revisits that
                    // slot.
                    void_obj(i); i--;
                }
            }

            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        private void void_obj(int i)
        {
            jiki_shot_03_obj tmp_0 = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = tmp_0;
        }

        /// <summary>
        /// Sets every live object's HP to -1, which the death branch treats as a kill when the
        /// object is removed.
        /// </summary>
        public void void_shot()
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                gameObjects[i].HP = -1;
            }
        }

        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
        }

        /// <summary>
        /// Type 1 is the death burst plus four light rays 90 degrees apart, rotated by a random
        /// offset in [0, 180). Any other type makes a small half-alpha hit flash.
        /// </summary>
        private void set_bom(int i, int type)
        {
            if (type == 1)
            {
                Vector4 col = gameObjects[i].color;
                col.W = 1;
                all_e.bom_ef_2.set_obj_3(gameObjects[i].Position, 8, 1.1f, 3, 1.8f, col);

                float num = 4;
                float gld = (float)rnd.NextDouble() * 180f;
                for (float kk = 0; kk < num; kk++)
                {
                    // Ray size is in [3.6, 5.4), and the next argument passed is -5% of that size.
                    float s_ef = (3f + (float)rnd.NextDouble() * 1.5f) * 1.2f;
                    all_e.light_01.set_obj(gameObjects[i].Position, 15,
                        new Vector3(0, 0.35f, 0), new Vector3(0, 0, 360f / num * kk + gld), Vector3.Zero,
                        s_ef, -s_ef * 0.05f, col);
                }
            }
            else
            {
                Vector4 col = gameObjects[i].color;
                col.W = 0.5f;
                all_e.bom_ef.set_obj(gameObjects[i].Position, 2, 0, col);
            }
        }


        /// <summary>
        /// Sums contact damage from every missile within range (squared XY distance below hit range
        /// + H.X squared). Missiles are not removed here; they stay in the pool until
        /// UpdateGameObjects handles them.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            if (gameObjectCount == 0)
            {
                return 0;
            }
            float D_tmp = 0;

            for (int i = 0; i < gameObjectCount; i++)
            {
                Vector3 tmp = gameObjects[i].Position - P;
                Vector2 tmp_2 = new Vector2(tmp.X, tmp.Y);
                if (tmp_2.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                {
                    // H.W selects the hit kind. 999 does no harm, 90550.5 deals 10 times D, and
                    // any other value flashes and deals 90000. That is 240 times the 375 HP of a
                    // SCL-1 missile, so it will in most cases be lethal.
                    if (H.W != 999)
                    {
                        if (H.W != 90550.5f)
                        {
                            set_bom(i, 0);
                            gameObjects[i].add_HP(-90000f);
                        }
                        else
                        {
                            gameObjects[i].add_HP(-D*10f);
                        }
                    }

                    D_tmp += gameObjects[i].get_damage();
                }

            }

            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }


            if (D_tmp > 0)
            {
                return D_tmp;
            }
            else
            {
                return 0;
            }
        }

        public int get_max()
        {
            return gameObjectCount;
        }

        /// <summary>
        /// The index is checked only against gameObjectCount; a larger index returns Vector3.Zero.
        /// </summary>
        public Vector3 get_pos(int i)
        {
            Vector3 P = Vector3.Zero;
            if (i <= gameObjectCount)
            {
                P = gameObjects[i].Position;
            }
            return P;
        }

        public Vector4 get_hit_size(int i)
        {
            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_hit_size();
            }
            else
            {
                return Vector4.Zero;
            }
        }

        public float get_damage(int i)
        {
            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_damage();
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Lowers HP only; LifeTime is not touched here.
        /// </summary>
        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                gameObjects[i].add_HP(-D);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1)
            {
                return;
            }

            DrawGameObjects();
        }

        private void DrawGameObjects()
        {
            // Scale multiplier 1; unlike the boss_03 pool, the blend state is left unchanged.
            DrawGameObjectsWithShaderInstancing(1);
        }

        private void DrawGameObjectsWithShaderInstancing(float scl)
        {

            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {

                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }

                Effect effect = part.Effect;


                // Begin the effect, specifying the same view and projection matrices for the whole scene.
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                // Batches objects in chunks of at most MaxInstances per draw call; i is advanced
                // in the inner loop.
                for (int i = 0; i < gameObjectCount; )
                {
                    int count = System.Math.Min(gameObjectCount - i, part.MaxInstances);

                    for (int k = 0; k < count; k++)
                    {
                        instanceParam0[k].X = gameObjects[i].Position.X;
                        instanceParam0[k].Y = gameObjects[i].Position.Y;
                        instanceParam0[k].Z = gameObjects[i].Position.Z;
                        instanceParam0[k].W = gameObjects[i].Scale*scl;
                        instanceParam1[k].X = gameObjects[i].RotateAxis.X;
                        instanceParam1[k].Y = gameObjects[i].RotateAxis.Y;
                        instanceParam1[k].Z = gameObjects[i].RotateAxis.Z;
                        instanceParam1[k].W = gameObjects[i].Rotation;

                        // Instance color is fixed to white with full alpha, so each object's color
                        // field does not affect rendering.
                        instanceParam2[k].X = 1;
                        instanceParam2[k].Y = 1;
                        instanceParam2[k].Z = 1;
                        instanceParam2[k].W = 1f;

                        i++;
                    }

                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    effect.CommitChanges();

                    // Draw some instances.
                    part.Draw(count);
                }

                part.End();
            }

        }

        //TAMA CHECK
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            // Always returns 0; hit_check_damage does the real collision work.
            return 0;
        }
    }
}
