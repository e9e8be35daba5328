/*
 * Keeps a fixed array of enemy bullets whose live entries are always the first gameObjectCount
 * slots. set_obj fills the next free slot, and UpdateGameObjects steps each bullet, removing
 * finished ones by swapping them with the last live slot. Killed bullets trigger explosion, item,
 * score, sound and chip effects through the shared all_e. hit_check_damage tests a circle against
 * the live bullets, damages and removes them, and returns their summed damage. Draw renders the
 * live bullets in two shader-instanced passes using the shared camera eye. LoadContent must run
 * before set_obj, because the array is created there.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using InstancePipeline;

namespace jalvaNex
{
    /// <summary>
    /// st3_enemy_03の弾. Pool of up to 500 aimed bullets with hit checks and death effects. It
    /// creates its own chip debris component.
    /// </summary>
    class st3_enemy_03_shot_01 : Shot_base_enemy
    {
        public const int InitialGameObjectCount = 500;
        /// <summary>
        /// This makes 510 slots, but set_obj stops at targetObjectCount (500 at start), so the
        /// extra slots are not filled by it.
        /// </summary>
        protected const int MAX = InitialGameObjectCount + 10;

        EYE_STATE eye;
        Game this_game;

        enemy_01_shot_01_obj[] gameObjects;
        int gameObjectCount;
        /// <summary>
        /// Caps the live count; both UpdateGameObjects and hit_check_damage trim gameObjectCount
        /// down to it.
        /// </summary>
        int targetObjectCount = InitialGameObjectCount;

        Random rnd;

        Model mod;
        InstancedModel instancedModel;
        /// <summary>
        /// These instance buffers start at 50 entries and are enlarged in
        /// DrawGameObjectsWithShaderInstancing to fit each part's MaxInstances.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];

        Chip_effect_01 chip;

        public st3_enemy_03_shot_01(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;

            // Because the generator is seeded, the same seed repeats the same spins and chip
            // spreads.
            rnd = new Random(Random_Seed);

            // chip is its own component and is disposed with this pool.
            chip = new Chip_effect_01(game, E, Random_Seed);
            // Registering chip with Game.Components lets it update and draw by itself, separately
            // from this pool.
            Game.Components.Add(chip);

            DrawOrder = 70;
        }

        protected override void Dispose(bool disposing)
        {
            chip.Dispose();

            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST3/e03/s1/enemy_03_shot_01");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST3/e03/s1/enemy_03_shot_01_in");

            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            // Creating the array here resets the pool to empty whenever content is loaded.
            InitializeGameObjects();
        }

        void InitializeGameObjects()
        {
            gameObjects = new enemy_01_shot_01_obj[MAX];
            gameObjectCount = 0;
        }

        //弾発射
        /// <summary>
        /// r is the heading in degrees. d sets the size, HP, damage and hit radius: d = 1 and
        /// get_dif() = 2 give scale 2, HP 30, damage 5.5 and radius 0.75.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 r, float d)
        {
            // Hit checks compare only X and Y, so bullets stay on Z = 0.
            P.Z = 0;

            // When the pool is at its target, the request is dropped without notice.
            if (gameObjectCount < targetObjectCount)
            {
                Vector3 V = new Vector3(0, 0.4f, 0);
                Vector4 R = new Vector4(r.X, r.Y, r.Z, 0);

                // Spin between -5 and 5 degrees per update.
                Vector3 RV = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                RV *= 10;

                // Post-increment claims the slot, so the following calls address it as
                // gameObjectCount - 1; the scale is 1 + d.
                gameObjects[gameObjectCount++].set_obj(P, 600, 1 + d, 0, V, R, RV, new Vector4(0.3f, 2f, 0.1f, 1));

                // With d = 0 the HP starts at 0, which is not below zero.
                gameObjects[gameObjectCount - 1].set_HP(30f * d);

                // For example, d = 0.5 and get_dif() = 0 give 2.5 + 0.5 + 0 = 3.
                float dm = 2.5f + 1 * d + all_e.get_dif() * 1;
                gameObjects[gameObjectCount - 1].set_damage(dm);

                // X grows by a quarter of d: d = 2 gives 1.0.
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(0.5f + d * 0.25f, 0, 0, 50350.1f));
            }
        }

        protected override void UpdateGameObjects(float dt)
        {
            // i advances only when a bullet survives, because removal moves a different bullet
            // into slot i.
            for (int i = 0; i < gameObjectCount; )
            {
                // Each bullet steps by a fixed 1 per call, and dt is not used.
                if (gameObjects[i].Update(1f, eye))
                {
                    i++;
                }
                else
                {
                    // Only a kill (HP below zero) gives the explosion, item, score, sound and chips.
                    if (gameObjects[i].HP < 0)
                    {
                        set_bom(i, 0, Vector3.Zero);
                        // The item spawns where the bullet was, in the bullet's colour brightened
                        // by 1.25, with a size of 0.7 times its scale.
                        all_e.item.set_obj(gameObjects[i].Position, 3, gameObjects[i].color * 1.25f, 0.7f * gameObjects[i].Scale, 0.6f, 120);
                        all_e.add_score(20);

                        all_e.se.play_se_bom(4);

                        for (int k = 0; k < 3; k++)
                        {
                            // 90..270 degrees.
                            float ang = 180 + ((float)rnd.NextDouble() - 0.5f) * 180;

                            // rnd.Next(0, 20) excludes 20, so the third argument ranges from 20 to
                            // 39.
                            chip.set_obj(gameObjects[i].Position, 1, 20 + rnd.Next(0, 20),
                                2f + (float)rnd.NextDouble(), -0.05f, new Vector3(0, 0.25f + (float)rnd.NextDouble() * 0.4f, 0), new Vector4(0, 0, ang, 0), new Vector4(0, 0.5f, 1, 1));
                        }
                    }
                    // Swap-remove: i is not advanced, so the moved bullet is updated next.
                    void_obj(i);
                }
            }

            // If the target was lowered below the live count, the bullets at the end leave the
            // live range without any effect.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        /// <summary>
        /// Removal swaps slot i with the last live slot and shrinks the count, so the removed
        /// object is parked just past the live range for reuse, and bullet order is not kept.
        /// </summary>
        void void_obj(int i)
        {
            enemy_01_shot_01_obj tmp = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = tmp;
        }

        /// <summary>
        /// ht 0 is the kill burst, 1 the hit burst, 999 a spark halfway between the bullet and TP.
        /// </summary>
        void set_bom(int i, int ht, Vector3 TP)
        {
            Vector4 col = gameObjects[i].color;
            // Effects use a copy of the bullet colour with alpha set to 0.5.
            col.W = 0.5f;

            if (ht == 0)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 3, 1, col);
            }
            if (ht == 1)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 3, 2, col);
            }
            if (ht == 999)
            {
                // The spark sits at the midpoint: a bullet at (0,0) and TP at (4,2) put it at
                // (2,1).
                Vector3 pos = TP - gameObjects[i].Position;
                pos = pos * 0.5f + gameObjects[i].Position;

                all_e.bom_ef_2.set_obj_2(pos, 1, 15, new Vector2(1, 1), 0.1f, 0.05f, 0.8f, -0.02f, col);
            }
        }

        /// <summary>
        /// Returns the summed damage of bullets within reach of P in the XY plane. H.W 999 only
        /// sparks; other values remove the bullet, and below 100 also shake the camera.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            if (gameObjectCount == 0)
            {
                return 0;
            }

            float d = 0;

            for (int i = 0; i < gameObjectCount; i++)
            {
                Vector3 to = gameObjects[i].Position - P;
                Vector2 To = new Vector2(to.X, to.Y);

                // The squared XY distance is compared with get_hit_range() plus H.X squared; an
                // offset of (3,4) gives 25, and Z is ignored.
                if (To.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                {
                    if (H.W != 999)
                    {
                        set_bom(i, 1, P);
                        if (H.W < 100)
                        {
                            eye.set_shake(0.5f, 0.8f);
                        }

                        gameObjects[i].HP -= D;
                    }
                    else
                    {
                        set_bom(i, 999, P);
                    }

                    // Damage is added for sparks (H.W 999) as well, even though those bullets stay
                    // in the pool.
                    d += gameObjects[i].get_damage();
                    if (H.W != 999)
                    {
                        void_obj(i);
                        // Stepping i back rechecks the bullet that was just swapped into slot i.
                        i--;
                    }
                }
            }

            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

            // A sum that is zero or negative is returned as 0.
            if (d > 0)
            {
                return d;
            }
            return 0;
        }

        /// <summary>
        /// Returns the live count, so valid indices for get_pos, get_hit_size, get_damage and
        /// set_damage run from 0 to get_max() - 1.
        /// </summary>
        public int get_max()
        {
            return gameObjectCount;
        }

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

        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                // This only lowers HP; any kill effects come from UpdateGameObjects on a later
                // update, if the bullet's Update then ends it with HP below zero.
                gameObjects[i].add_HP(-D);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // With no live bullets, drawing is skipped and the blend state is left untouched.
            if (gameObjectCount < 1)
            {
                return;
            }

            DrawGameObjects();
        }

        void DrawGameObjects()
        {
            // A 0.6 scale pass with SourceColor, then a full-size additive pass; the blend is
            // reset for later components.
            GraphicsDevice.RenderState.DestinationBlend = Blend.SourceColor;
            DrawGameObjectsWithShaderInstancing(0.6f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // The buffers only grow, so a part with MaxInstances above 50 causes a single
                // reallocation, which later draws reuse.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }

                Effect effect = part.Effect;
                // Begin and End enclose every batch of this part and are set up with the camera's
                // view, projection and eye position.
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                // Batches of MaxInstances; entries past count are not drawn.
                for (int i = 0; i < gameObjectCount; )
                {
                    // For example, 120 bullets with MaxInstances 50 are drawn in batches of 50, 50
                    // and 20.
                    int count = Math.Min(gameObjectCount - i, part.MaxInstances);

                    for (int j = 0; j < count; j++)
                    {
                        instanceParam0[j].X = gameObjects[i].Position.X;
                        instanceParam0[j].Y = gameObjects[i].Position.Y;
                        instanceParam0[j].Z = gameObjects[i].Position.Z;
                        // W carries the bullet's scale multiplied by the pass scale, so the first
                        // pass draws the bullets at 0.6 size.
                        instanceParam0[j].W = gameObjects[i].Scale * scl;

                        instanceParam1[j].X = gameObjects[i].RotateAxis.X;
                        instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
                        instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
                        instanceParam1[j].W = gameObjects[i].Rotation;

                        instanceParam2[j].X = gameObjects[i].color.X;
                        instanceParam2[j].Y = gameObjects[i].color.Y;
                        instanceParam2[j].Z = gameObjects[i].color.Z;
                        instanceParam2[j].W = gameObjects[i].color.W;

                        i++;
                    }

                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    // CommitChanges sends the parameter values, set after the effect has begun, to
                    // the device before the draw call.
                    effect.CommitChanges();

                    part.Draw(count);
                }

                part.End();
            }
        }
    }
}
