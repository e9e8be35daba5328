/*
 * Runs a pool of up to 30 enemy shots that spawn in pairs, drift back toward a fixed upward speed,
 * soak up hits and are drawn with shader instancing. set_obj fills the pool and fires spawn
 * effects, UpdateGameObjects advances and removes shots each frame, and hit_check_damage and
 * set_damage let other code test and damage them, all through the shared gameObjects array and
 * gameObjectCount. Live shots always sit at indices 0 to gameObjectCount-1, and removal swaps a
 * finished shot just past that end. LoadContent must run before set_obj, since it creates the
 * gameObjects array.
 */
namespace jalvaNex
{
    #region Using Statements
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Media;
    using Microsoft.Xna.Framework.Net;
    using InstancePipeline;
    #endregion

    internal class ARENA_E2_SHOT01 : Shot_base_enemy
    {
        /// <summary>
        /// Spawning stops once this many shots (30) are live, below the array size MAX of 40;
        /// UpdateGameObjects and hit_check_damage also cut gameObjectCount back to it if it ever
        /// runs higher.
        /// </summary>
        private int targetObjectCount = ARENA_E2_SHOT01.InitialGameObjectCount;
        public const int InitialGameObjectCount = 30;
        protected const int MAX = 40;

        #region Initialization

        private EYE_STATE eye;
        private Game this_game;

        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        jiki_shot_01_obj[] gameObjects;
        int gameObjectCount;
        System.Random rnd;

        Model mod;
        InstancedModel instancedModel;

        Chip_effect_01 chip;

        /// <summary>
        /// The random generator is seeded from Random_Seed, so spawn offsets, light angles and chip
        /// scatter repeat for a given seed; the chip effect is its own component, added to the
        /// game's component list here.
        /// </summary>
        public ARENA_E2_SHOT01(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;

            all_e = AL;

            rnd = new System.Random(Random_Seed);

            chip = new Chip_effect_01(game, E, Random_Seed);
            game.Components.Add(chip);

            DrawOrder = 65;
        }
        /// <summary>
        /// Disposes the chip effect created in the constructor together with this component.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            chip.Dispose();

            base.Dispose(disposing);
        }

        private Vector3 jiki_pos = new Vector3(0f, 0f, 0f);

        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/jiki/jiki_shot_02");

            // Load the instanced model
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/jiki_shot_02_in");
            // The technique is chosen once at load; drawing then feeds per-instance data through
            // the effect's ShaderInstanceParams arrays.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            gameObjects = new jiki_shot_01_obj[MAX];
            gameObjectCount = 0;
        }
        #endregion
        /// <summary>
        /// Spawns up to two shots at P with Z forced to 0, then fires light and burst effects at P
        /// even when the pool is full and no shot was added.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 r)
        {
            P.Z = 0f;

            // def_speed is reset on every spawn and is also the speed UpdateGameObjects pulls
            // shots back toward and the reference for the speed floor in hit_check_damage.
            def_speed = new Vector3(0, 0.8f, 0);
            P.Y += 0.0f;
            // Two passes, i = 0 and 1, give the pair third arguments of 2.5 and 2.8; each pass
            // checks the cap on its own, so with 29 live shots only one is added.
            for (float i = 0; i < 2; i++) 
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 sp = def_speed;
                    Vector4 r2 = Vector4.Zero;
                    r2.Z += r.Z;
                    // Random X and Y in the range -12.5 to 12.5, passed to the shot as its seventh
                    // argument.
                    Vector3 P2 = new Vector3(((float)rnd.NextDouble() - 0.5f) * (25f), ((float)rnd.NextDouble() - 0.5f) * (25f), 0f);

                    def_color = new Vector4(0.2f, 2f, 0.2f, 1f);

                    gameObjects[gameObjectCount++].set_obj(P, 600f, 2.5f + 0.3f * i, 0f, sp, r2, P2, def_color);

                    float h = 700f;
                    // HP is 700, or 1050 when get_hard() returns exactly 1.
                    if (all_e.get_hard() == 1f) h *= 1.5f;
                    gameObjects[gameObjectCount - 1].set_HP(h);
                    gameObjects[gameObjectCount - 1].set_damage(0.2f);
                    // The hit size uses the shot's current Scale, which hits can grow, so
                    // UpdateGameObjects refreshes it every frame.
                    gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(gameObjects[gameObjectCount - 1].Scale, 0f, 0f, 50350.1f));
                }
            }

            float n = 3f;
            // Random start angle in 0 to 180 degrees; the three light_01 effects below are spaced
            // 360/3 = 120 degrees apart from it.
            float r0 = (float)rnd.NextDouble() * 180f;

            for (float i = 0; i < n; i++)
            {
                // sls falls in 0.4 to 5.2, since (0.5 + 0..6) * 0.8; the next argument, -sls *
                // 0.1, scales with it.
                float sls = (0.5f + (float)rnd.NextDouble() * 6f) * 0.8f;
                all_e.light_01.set_obj(P, 3f, new Vector3(0f, 0f, 0f), new Vector3(0f, 0f, 360f / n * i + r0), Vector3.Zero, sls, -sls * 0.1f, def_color);
            }

            all_e.bom_ef_2.set_obj_3(P, 2, 0.3f, 2.0f, -0.1f, def_color);
            all_e.bom_ef_3.set_obj(P, 30f, 4.0f, -0.5f, def_color);
        }
        public void set_jiki_pos(Vector3 P) { jiki_pos = P; }
        /// <summary>
        /// Advances each live shot; shots whose Update returns false are removed, with an item,
        /// score and burst first when their HP is below zero.
        /// </summary>
        protected override void UpdateGameObjects(float dt)
        {
            for (int i = 0; i < gameObjectCount; )
            {
                if (gameObjects[i].Update(1, eye))
                {
                    // Subtracting def_speed, damping by 0.9 and adding it back moves velocity 10%
                    // of the way toward def_speed each frame; e.g. Y of 0.12 with def_speed Y 0.8
                    // becomes 0.8 + (0.12 - 0.8) * 0.9 = 0.188.
                    gameObjects[i].Velocity -= def_speed;

                    gameObjects[i].Velocity *= 0.9f;

                    gameObjects[i].Velocity += def_speed;
                    gameObjects[i].set_hit_size(new Vector4(gameObjects[i].Scale, 0f, 0f, 50350.1f));

                    i++;
                    continue;
                }
                if (gameObjects[i].HP < 0f)
                {
                    // Item drop and 20 points happen only while limit_timer is zero or more; the
                    // burst happens either way.
                    if(limit_timer>=0) 
                    {
                        all_e.item.set_obj(gameObjects[i].Position, InitialGameObjectCount, gameObjects[i].color*1.2f, 2f, 0.6f, 120f);
                        all_e.add_score(20);
                    }
                    set_bom(i, 1, Vector3.Zero);
                }
                // i is not advanced after the swap, so the shot moved into slot i is updated in
                // this same pass.
                void_obj(i);
            }

            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }
        /// <summary>
        /// Swap-removes slot i: the last live shot fills it and the removed one is parked at the
        /// old end, so the array keeps every object.
        /// </summary>
        private void void_obj(int i)
        {
            jiki_shot_01_obj g = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = g;
        }
        /// <summary>
        /// x == 1 fires the two death bursts at the shot; x == 0 scatters three chips halfway
        /// between the shot and the hit point P; any other x does nothing. Colour alpha is forced
        /// to 0.8.
        /// </summary>
        private void set_bom(int i, int x, Vector3 P)
        {
            Vector4 a = gameObjects[i].color;
            a.W = 0.8f;

            if (x == 1)
            {
                all_e.bom_ef_2.set_obj(gameObjects[i].Position, 0, 3, a);
                all_e.bom_ef_3.set_obj(gameObjects[i].Position, 30f, 2.0f, 0.1f, a);

                return;
            }
            if (x == 0)
            {
                int cc = 3;
                for (int n = 0; n < cc; n++)
                {
                    // Chip angle lies in 90 to 270 degrees; rnd.Next(0, 15) gives 0 to 14, so the
                    // chip's third argument is 15 to 29.
                    float ttt = 180f + ((float)rnd.NextDouble() - 0.5f) * 180f;
                    chip.set_obj(gameObjects[i].Position + (P - gameObjects[i].Position) * 0.5f, 1, 15 + rnd.Next(0, 15), (1.5f + (float)rnd.NextDouble()), -0.01f, new Vector3(0, 0.35f + (float)rnd.NextDouble() * 0.35f, 0), new Vector4(0, 0f, ttt, 0), a);
                }
            }
        }
        /// <summary>
        /// Sums get_damage of every live shot that overlaps the circle at P with radius H.X on the
        /// XY plane and returns that sum, or 0 when none overlap or the pool is empty.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            if (gameObjectCount == 0) return 0;
            
            float damage = 0f;

            for (int k = 0; k < gameObjectCount; k++)
            {
                Vector3 t1 = gameObjects[k].Position - P;
                Vector2 t2 = new Vector2(t1.X, t1.Y);

                // Squared distance is compared against get_hit_range() plus H.X squared, not a
                // squared sum of radii; Z is ignored.
                if (t2.LengthSquared() < gameObjects[k].get_hit_range() + H.X * H.X)
                {
                    all_e.get_hit_type(0, H.W);

                    damage += gameObjects[k].get_damage();

                    // When H.W is 999 the shot deals damage but takes none: no chips, no HP loss,
                    // no slowdown or growth.
                    if(H.W!=999)
                    {   set_bom(k, 0, P);
                        // Each hit costs the shot twelve times its own damage value; growth of
                        // 0.12 per hit stops once Scale reaches 6.
                        gameObjects[k].add_HP(-gameObjects[k].get_damage() * 12f);

                        gameObjects[k].Velocity *= 0.5f;

                        if (gameObjects[k].Scale < 6f)
                            gameObjects[k].Scale += 0.12f;
                    }

                    // Vertical speed is floored at 15% of def_speed.Y, 0.12 for the 0.8 set in
                    // set_obj, so halving on repeated hits cannot stall or reverse a shot.
                    if (gameObjects[k].Velocity.Y < def_speed.Y * 0.15f)
                        gameObjects[k].Velocity.Y = def_speed.Y * 0.15f;
                }
            }

            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

            if (damage > 0) return damage;

            return 0f;
        }
        /// <summary>
        /// Sets every live shot's HP to -1, so any of them later removed by UpdateGameObjects take
        /// the HP-below-zero branch.
        /// </summary>
        public void void_shot()
        {
            for (int k = 0; k < gameObjectCount; k++)
            {
                gameObjects[k].HP = -1f;
            }
        }

        Vector4 def_color;

        Vector3 def_speed;
        float limit_timer;
        public void set_limit_timer(float lt) { limit_timer = lt; }

        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];

        public int get_max() { return gameObjectCount; }

        public Vector3 get_pos(int i) { if (i <= gameObjectCount) { return gameObjects[i].Position; } return Vector3.Zero; }
        public Vector4 get_hit_size(int i) { if (i <= gameObjectCount) { return gameObjects[i].get_hit_size(); } return Vector4.Zero; }
        public float get_damage(int i) { if (i <= gameObjectCount) { return gameObjects[i].get_damage(); } return 0f; }
        /// <summary>
        /// A positive D also grows the shot by 0.5 while its Scale is below 6, a larger step than
        /// the 0.12 in hit_check_damage.
        /// </summary>
        public void set_damage(int i, float D) { if (i <= gameObjectCount) { if (D > 0 && gameObjects[i].Scale < 6f) gameObjects[i].Scale += 0.5f; gameObjects[i].add_HP(-D); } }

        #region Draw

        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1) return;

            DrawGameObjects();
        }

        private void DrawGameObjects()
        {
            // Shots are drawn with additive blending; the destination blend is then set back to
            // InverseSourceAlpha.
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // The three parameter arrays start at 50 entries and are reallocated together when
                // a part allows more instances, so a batch never writes past their end.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }

                Effect effect = part.Effect;
                part.Begin(this.eye.get_view(), this.eye.get_projection(), this.eye.get_eye_pos());

                // Draw instances in batches of no more than part.MaxInstances
                for (int i = 0; i < gameObjectCount; i += part.MaxInstances)
                {
                    // Batch size is the rest of the pool capped at MaxInstances; e.g. 30 shots
                    // with MaxInstances 20 draw as batches of 20 and 10.
                    int j = Math.Min(gameObjectCount - i, part.MaxInstances);

                    // For instances in this batch
                    for (int k = 0; k < j; k++)
                    {
                        instanceParam0[k].X = gameObjects[i+k].Position.X;
                        instanceParam0[k].Y = gameObjects[i+k].Position.Y;
                        instanceParam0[k].Z = gameObjects[i+k].Position.Z;
                        instanceParam0[k].W = gameObjects[i + k].Scale*scl;

                        instanceParam1[k].X = gameObjects[i + k].RotateAxis.X;
                        instanceParam1[k].Y = gameObjects[i + k].RotateAxis.Y;
                        instanceParam1[k].Z = gameObjects[i + k].RotateAxis.Z;
                        instanceParam1[k].W = gameObjects[i + k].Rotation;

                        instanceParam2[k].X = gameObjects[i + k].color.X;
                        instanceParam2[k].Y = gameObjects[i + k].color.Y;
                        instanceParam2[k].Z = gameObjects[i + k].color.Z;
                        instanceParam2[k].W = gameObjects[i + k].color.W;
                    }
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);

                    effect.CommitChanges();
                    part.Draw(j);
                }

                part.End();
            }
        }
        #endregion
        /// <summary>
        /// Always returns 0.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }
    }
}
