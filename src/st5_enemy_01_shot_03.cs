/*
 * Runs a pool of enemy shots that are spawned, steered toward a target, drawn and removed. set_obj
 * and set_obj_2 fill the next free slot until targetObjectCount (300) shots are live.
 * UpdateGameObjects advances each live shot once per frame: it applies homing, acceleration and
 * trail particles, and removes shots that Update reports as finished, with an explosion and
 * possibly an item. hit_check_damage and the get_/set_ accessors let other code test and damage
 * the live shots. Draw renders them in two shader-instanced passes. LoadContent must run before
 * any spawn, because it allocates the pool.
 */
using System;
using System.Linq;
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
    class st5_enemy_01_shot_03 : Shot_base_enemy
    {
        /// <summary>
        /// Camera state, used for the view and projection when drawing and passed to every shot's
        /// Update.
        /// </summary>
        EYE_STATE eye;
        Game this_game;


        /// <summary>
        /// The first gameObjectCount entries are live shots. The entries after them are spare slots
        /// that spawning reuses.
        /// </summary>
        jiki_shot_03_obj[] gameObjects;
        public const int InitialGameObjectCount = 300;
        /// <summary>
        /// Spawn cap; gameObjectCount is also clamped to it after updates and hit checks.
        /// </summary>
        int targetObjectCount = InitialGameObjectCount;
        /// <summary>
        /// Pool and instance array size, 10 above the spawn cap.
        /// </summary>
        protected const int MAX = (InitialGameObjectCount + 10);
        int gameObjectCount;

        /// <summary>
        /// Per-instance shader data; each array grows to a model part's MaxInstances on first draw
        /// if it is smaller.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];

        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];


        /// <summary>
        /// Trail particle component, registered with the game in the constructor and disposed
        /// together with this one.
        /// </summary>
        jiki_shot_01_effect_enemy effect;

        Random rnd;
        Model mod;
        InstancedModel instancedModel;
        /// <summary>
        /// Point that shots home toward; set_target_pos sets it, and UpdateGameObjects copies it
        /// into each shot during its homing window.
        /// </summary>
        Vector3 target_pos = Vector3.Zero;

        float limit_timer;

        /// <summary>
        /// Seeding rnd from Random_Seed makes spawn speeds, spin and bursts repeat for the same
        /// seed; the trail effect gets the same seed.
        /// </summary>
        public st5_enemy_01_shot_03(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new Random(Random_Seed);

            effect = new jiki_shot_01_effect_enemy(game, eye, all_e, Random_Seed);
            game.Components.Add(effect);

            DrawOrder = 65;//描画順
        }
        protected override void Dispose(bool disposing)
        {
            effect.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// InitializeGameObjects is called here, so the pool exists only after content loads.
        /// </summary>
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST5/e03/s1/enemy_03_shot");

            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST5/e03/s1/enemy_03_shot_in");
            // Shader instancing matches DrawGameObjectsWithShaderInstancing, which writes the
            // ShaderInstanceParams arrays.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);


            InitializeGameObjects();
        }

        void InitializeGameObjects()
        {
            gameObjects = new jiki_shot_03_obj[MAX];
            gameObjectCount = 0;
        }

        /// <summary>
        /// Spawns a light shot at P flattened to Z = 0; does nothing once the cap is reached. A
        /// slower speed gives a bigger, tougher shot: V.Y = 0.4 gives 2 + 0.6 * 1.5 = 2.9 for the
        /// third set_obj argument, HP 50 + 0.6 * 500 = 350, and hit size X 1.6.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 R)//その他セットオブジェ
        {
            P.Z = 0;
            if (gameObjectCount < targetObjectCount)
            {
                // rnd.Next(0, 5) yields 0 to 4, so V.Y ranges from 0.4 to 0.6 in steps of 0.05.
                Vector3 V = new Vector3(0, 0.4f+rnd.Next(0, 5) * 0.05f, 0);
                Vector4 RL = new Vector4(R.X, R.Y, R.Z, 0);
                Vector3 RA = Vector3.Zero;
                // Spin around Y, uniform in [-7.5, 7.5).
                RA.Y = ((float)rnd.NextDouble() - 0.5f) * 15;

                if (gameObjectCount < targetObjectCount)
                {
                    Vector4 c = new Vector4(0.75f, 4f, 0.1f, 1f);
                    c.W = 1f;
                    // The post-increment claims the slot, so gameObjectCount - 1 below addresses
                    // the new shot.
                    gameObjects[gameObjectCount++].set_obj(P, 420f, 2+(1-V.Y)*1.5f, 0.45f, V, RL, RA, c,rnd.Next(-10,10));
                    gameObjects[gameObjectCount - 1].set_HP(50 + (1 - V.Y) * 500);
                    gameObjects[gameObjectCount - 1].set_damage(3);
                    gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(1.5f+ (1 - V.Y) * 1, 0, 0, 80350.1f));
                    int T = all_e.target.get_ID();
                    gameObjects[gameObjectCount - 1].set_target(T, all_e.target.get_pos(T));
                }
            }
        }
        /// <summary>
        /// Heavier variant of set_obj: V.Y ranges from 0.5 to 1.2 in steps of 0.1, and size and HP
        /// scale more steeply. At V.Y = 0.5 the third argument is 8.5, HP is 450 and hit size X is
        /// 3.25.
        /// </summary>
        public void set_obj_2(Vector3 P, Vector3 R)
        {
            P.Z = 0;
            if (gameObjectCount < targetObjectCount)
            {
                Vector3 V = new Vector3(0, 0.5f + rnd.Next(0, 8) * 0.1f, 0);
                Vector4 RL = new Vector4(R.X, R.Y, R.Z, 0);
                Vector3 RA = Vector3.Zero;
                RA.Y = ((float)rnd.NextDouble() - 0.5f) * 15;

                if (gameObjectCount < targetObjectCount)
                {
                    Vector4 c = new Vector4(0.75f, 4f, 0.1f, 1f);
                    c.W = 1f;
                    gameObjects[gameObjectCount++].set_obj(P, 420f, 6 + (1 - V.Y) * 5, 0.6f, V, RL, RA, c, rnd.Next(-10, 10));
                    gameObjects[gameObjectCount - 1].set_HP(50 + (1 - V.Y) * 800);
                    gameObjects[gameObjectCount - 1].set_damage(3);
                    gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(2.5f + (1 - V.Y) * 1.5f, 0, 0, 80350.1f));
                    int T = all_e.target.get_ID();
                    gameObjects[gameObjectCount - 1].set_target(T, all_e.target.get_pos(T));
                }
            }
        }
        public void set_target_pos(Vector3 P)
        {
            target_pos = P;
        }

        /// <summary>
        /// i advances only for surviving shots; a removed shot is replaced by the last live one, so
        /// the same index is checked again.
        /// </summary>
        protected override void UpdateGameObjects(float dt)
        {
            for (int i = 0; i < gameObjectCount; )
            {
                // A false return means the shot leaves the pool. Only HP below zero or LifeTime at
                // most zero also produces an explosion.
                if (gameObjects[i].Update(2, eye))
                {
                    // While action_timer is between 31 and 209, homing is applied three times per
                    // frame, so the shot turns three times as fast.
                    if (gameObjects[i].action_timer > 30 && gameObjects[i].action_timer < 210)
                    {
                        gameObjects[i].set_target_pos(target_pos);

                        for (int I = 0; I < 3; I++)
                        {
                            gameObjects[i].move_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].move_roll, gameObjects[i].target_pos, gameObjects[i].scall_vect);//自機に向かう
                        }
                    }
                    // After frame 270, speed rises by 0.02 per frame until it reaches 1; a shot at
                    // 0.4 takes 30 frames.
                    if (gameObjects[i].action_timer > 270 && gameObjects[i].Velocity.Y < 1)
                    {
                        gameObjects[i].Velocity.Y += 0.02f;
                    }

                    // Drops a trail particle on every even frame after frame 5.
                    if (gameObjects[i].action_timer > 5 && gameObjects[i].action_timer % 2 == 0)
                    {
                        effect.set_obj(10, gameObjects[i].Position, 1.2f, 0.05f, new Vector4(0.65f, 1, 0.15f, 1));
                    }

                    i++;
                }

                else
                {
                    if (gameObjects[i].HP < 0|| gameObjects[i].LifeTime <= 0)
                    {
                        // Only destruction by HP gives an item and 20 points; a shot whose
                        // lifetime ran out explodes with no reward.
                        if (gameObjects[i].HP < 0)
                        {
                            all_e.item.set_obj(gameObjects[i].Position, 5, gameObjects[i].color * 1.8f, 0.7f * gameObjects[i].Scale, 0.6f, 120f);//アイテム生成
                            all_e.add_score(20);
                        }
                        set_bom(i, 1);
                        all_e.se.play_se_bom(3);
                    }
                    void_obj(i);
                }
            }
            if (targetObjectCount < gameObjectCount)
                gameObjectCount = targetObjectCount;

        }

        /// <summary>
        /// Swap-with-last removal takes constant time but does not keep order. The removed shot
        /// stays just past the live range and becomes the next spawn slot.
        /// </summary>
        void void_obj(int i)
        {
            jiki_shot_03_obj g = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = g;
        }

        /// <summary>
        /// Sets every live shot's HP to -1, so if Update then reports them finished, they are
        /// destroyed with item, score and explosion.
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
        /// Type 1 makes a large burst plus four light streaks; any other type makes a small burst
        /// at half alpha.
        /// </summary>
        void set_bom(int i, int type)
        {
            if (type == 1)
            {
                Vector4 C = gameObjects[i].color;
                C.W = 1f;
                all_e.bom_ef_2.set_obj_3(gameObjects[i].Position, 3, 0.9f, 2f, 1.8f, C);

                float L = 4;
                float R = (float)rnd.NextDouble() * 180;

                for (float j = 0; j < L; j++)
                {
                    float SCL = 3 + (float)rnd.NextDouble() * 1.5f;
                    SCL *= 1.2f;
                    // Streaks are 360 / 4 = 90 degrees apart, starting at offset R; for example, R
                    // = 30 gives 30, 120, 210 and 300.
                    all_e.light_01.set_obj(gameObjects[i].Position, 15, new Vector3(0, 0.35f, 0), new Vector3(0, 0f, 360 / L * j + R), Vector3.Zero, SCL, -SCL * 0.05f, C);//ライト生成
                }

            }
            else
            {
                Vector4 C = gameObjects[i].color;
                C.W = 0.5f;

                all_e.bom_ef.set_obj(gameObjects[i].Position, 2, 0, C);//ばくはつエフェクト            
            }
        }

        /// <summary>
        /// Tests a circle in the XY plane: the squared distance is compared with the shot's
        /// get_hit_range() plus H.X squared. It returns the sum of get_damage over all overlapping
        /// shots. Each hit shot bursts and loses 150 HP unless H.W is 999, in which case its damage
        /// still counts.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            if (gameObjectCount == 0)
                return 0;

            float ret = 0;

            for (int i = 0; i < gameObjectCount; i++)
            {
                Vector3 E = gameObjects[i].Position - P;
                Vector2 length = new Vector2(E.X, E.Y);
                if (length.LengthSquared() < gameObjects[i].get_hit_range() + (H.X * H.X))
                {
                    if (H.W != 999)
                    {
                        set_bom(i, 0);
                        gameObjects[i].add_HP(-150);

                    }
                    ret += gameObjects[i].get_damage();
                }
            }

            if (targetObjectCount < gameObjectCount)
                gameObjectCount = targetObjectCount;

            if (ret > 0)
                return ret;
            return 0;
        }
        /// <summary>
        /// Number of live shots, not the pool size.
        /// </summary>
        public int get_max()
        {
            return gameObjectCount;
        }

        /// <summary>
        /// Indices above gameObjectCount return Vector3.Zero.
        /// </summary>
        public Vector3 get_pos(int i)
        {
            Vector3 V = Vector3.Zero;
            if (i <= gameObjectCount)
                V = gameObjects[i].Position;
            return V;
        }

        public Vector4 get_hit_size(int i)
        {
            if (i <= gameObjectCount)
                return gameObjects[i].get_hit_size();

            return Vector4.Zero;
        }
        public float get_damage(int i)
        {

            if (i <= gameObjectCount)
                return gameObjects[i].get_damage();

            return 0;
        }
        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
                gameObjects[i].add_HP(-D);
        }


        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1)
                return;

            DrawGameObjects();
        }

        /// <summary>
        /// The first pass uses the current blend state. The second pass sets DestinationBlend to
        /// One for an additive halo at 1.05 scale and 0.5 alpha, then restores the saved blend.
        /// </summary>
        private void DrawGameObjects()
        {

            Blend B = GraphicsDevice.RenderState.DestinationBlend;
            DrawGameObjectsWithShaderInstancing(1.0f,1.0f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1.05f,0.5f);
            GraphicsDevice.RenderState.DestinationBlend = B;
        }
            /// <summary>
            /// Splits live shots into batches of at most MaxInstances; for example, 120 shots with
            /// MaxInstances 50 draw 50, 50, then 20. Params0 holds position and scaled size,
            /// Params1 holds rotation axis and angle, and Params2 holds white with the pass alpha.
            /// </summary>
            private void DrawGameObjectsWithShaderInstancing(float scl,float alf)
        {

            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                if(instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }
                Effect Ef = part.Effect;
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());
                for (int instanceOffset = 0; instanceOffset < gameObjectCount; )
                {
                    int instanceBatchSize = Math.Min(gameObjectCount - instanceOffset, part.MaxInstances);



                    // instanceOffset advances here, so the outer loop has no increment of its own.
                    for (int i = 0; i < instanceBatchSize; ++i,instanceOffset++)
                    {
                        instanceParam0[i].X = gameObjects[instanceOffset].Position.X;
                        instanceParam0[i].Y = gameObjects[instanceOffset].Position.Y;

                        instanceParam0[i].Z = gameObjects[instanceOffset].Position.Z;
                        instanceParam0[i].W = gameObjects[instanceOffset].Scale * scl;

                        instanceParam1[i].X = gameObjects[instanceOffset].RotateAxis.X;
                        instanceParam1[i].Y = gameObjects[instanceOffset].RotateAxis.Y;
                        instanceParam1[i].Z = gameObjects[instanceOffset].RotateAxis.Z;
                        instanceParam1[i].W = gameObjects[instanceOffset].Rotation;

                        instanceParam2[i].X = 1;
                        instanceParam2[i].Y = 1;
                        instanceParam2[i].Z = 1;
                        instanceParam2[i].W = alf;

                    
                    }
                    Ef.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    Ef.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    Ef.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    // Parameters change between batches after Begin, so they must be committed
                    // before each draw.
                    Ef.CommitChanges();
                    part.Draw(instanceBatchSize);
                }
                part.End();
            }
        }

        /// <summary>
        /// Always returns 0; collision for these shots goes through hit_check_damage.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }
    }
}
