/*
 * Manages a fixed pool of enemy shots: set_obj spawns them one at a time, UpdateGameObjects
 * advances and culls them each frame, hit_check_damage tests them against a circle at another
 * object's position, and they are drawn with shader instancing. Live shots occupy indices 0 to
 * gameObjectCount - 1. A removal swaps the finished shot with the last live one, so array order is
 * not spawn order. Spawning and destruction also feed shared effect systems in all_e, plus a
 * private Chip_effect_01. LoadContent must run before set_obj, because the pool array is allocated
 * there.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace jalvaNex
{
    class ARENA_E3_SHOT01 : jalvaNex.Shot_base_enemy
    {
        /// <summary>
        /// Spawn limit; targetObjectCount starts at this value and set_obj refuses to add shots
        /// past it.
        /// </summary>
        public const int InitialGameObjectCount = 200;

        /// <summary>
        /// Pool array length of 210, ten more than the spawn limit; set_obj never fills a slot
        /// beyond index 199.
        /// </summary>
        protected const int MAX = InitialGameObjectCount+10;

        private EYE_STATE eye;
        Game this_game;

        private jiki_shot_01_obj[] gameObjects;
        private int gameObjectCount;
        private Random rnd;

        Model mod;
        InstancePipeline.InstancedModel instancedModel;

        /// <summary>
        /// Cap on the live count, checked in set_obj; UpdateGameObjects and hit_check_damage also
        /// clamp gameObjectCount down to it.
        /// </summary>
        int targetObjectCount = InitialGameObjectCount;

        /// <summary>
        /// Per-batch shader buffers holding one Vector4 per instance: position and scale, rotation
        /// axis and angle, and colour. Drawing reallocates all three if a model part allows more
        /// than 50 instances.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];

        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        Chip_effect_01 chip;

        private Vector3 jiki_pos = new Vector3(0, 0, 0);

        /// <summary>
        /// While this is negative, a shot that dies is removed without dropping an item, adding
        /// score or bursting into chips.
        /// </summary>
        private float limit_timer;

        public ARENA_E3_SHOT01(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;

            // Seeded, so the same Random_Seed and the same call order give the same spins, flash
            // sizes and chip bursts.
            rnd = new Random(Random_Seed);

            // Added to Game.Components so the framework updates and draws the chips on its own;
            // Dispose below releases it together with this object.
            chip = new Chip_effect_01(game, E, Random_Seed);
            game.Components.Add(chip);

            this.DrawOrder = 65;
        }

        protected override void Dispose(bool disposing)
        {
            chip.Dispose();
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/jiki/jiki_gun_03_shot_01");

            instancedModel = this_game.Content.Load<InstancePipeline.InstancedModel>("MODEL/jiki/jiki_gun_03_shot_01_in");
            // Selects the shader-instancing path, which DrawGameObjectsWithShaderInstancing feeds
            // through the ShaderInstanceParams arrays.
            instancedModel.SetInstancingTechnique(InstancePipeline.InstancingTechnique.ShaderInstancing, null);

            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            gameObjects = new jiki_shot_01_obj[MAX];
            gameObjectCount = 0;
        }

        /// <summary>
        /// Spawns one shot at P with Z forced to 0, taking only r.Z into its spin vector. Nothing
        /// happens once the live count has reached targetObjectCount. Each spawn also places one
        /// light flash and one bom_ef_2 burst at the new shot.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 r, float d_col)
        {
            P.Z = 0f;
            P.Y += 0f;

            float s = 1f;
            // Runs exactly once because s is 1; the inner count check repeats the outer one.
            for (float i = 0; s > i; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector4 c = new Vector4(1.5f, 0.5f, 0.25f, 1.0f);

                    Vector3 ax = new Vector3(0, 0.8f, 0);
                    Vector4 _r = Vector4.Zero;
                    _r.Z += r.Z;
                    // Random spin amount between 0 and 30 about the Y axis.
                    Vector3 _r_a = new Vector3(0, (float)rnd.NextDouble() * 30.0f, 0);

                    if (gameObjectCount < targetObjectCount)
                    {
                        gameObjects[gameObjectCount++].set_obj(
                            P,
                            600,
                            1,
                            0,
                            ax,
                            _r,
                            _r_a,
                            c
                        );

                        float shot_hp = 500;

                        // Difficulty 1.0 doubles shot HP from 500 to 1000.
                        if (all_e.get_hard() == 1.0f)
                        {
                            shot_hp = 1000;
                        }

                        // Index gameObjectCount - 1 is the shot just written, because the count
                        // was post-incremented above.
                        gameObjects[gameObjectCount - 1].set_HP(shot_hp);
                        gameObjects[gameObjectCount - 1].set_damage(1f);

                        gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(2.0f, 0f, 0f, 50000.0f + 350.1f));

                        float bom_num = 1f;
                        // With bom_num at 1, a single flash is placed, rotated by a random 0 to
                        // 180 degrees; its scale lands between 0.2 and 2.6, that is (0.5 + 0..6) *
                        // 0.4.
                        float bom_rot = (float)rnd.NextDouble() * 180f;
                        for (float j = 0; j < bom_num; j++)
                        {
                            float bom_scl = (0.5f + (float)rnd.NextDouble() * 6.0f) * 0.4f;
                            all_e.light_01.set_obj(gameObjects[gameObjectCount - 1].Position,
                                3,
                                new Vector3(0, 0, 0),
                                new Vector3(0, 0, 360f / bom_num * j + bom_rot),
                                Vector3.Zero,
                                (bom_scl),
                                -bom_scl * 0.1f,
                                new Vector4(0.4f, 0.4f, 0.6f, 0.4f));
                        }

                        all_e.bom_ef_2.set_obj_3(gameObjects[gameObjectCount - 1].Position,
                        1,
                        0.3f, 1.5f, -0.1f,
                        new Vector4(0.6f, 0.8f, 1.0f, 0.5f)
                        );
                    }
                }
            }
        }

        public void set_jiki_pos(Vector3 P)
        {
            jiki_pos = P;
        }

        /// <summary>
        /// Steps every live shot with a fixed step of 1.0 rather than dt. A shot whose Update
        /// returns true speeds up and grows. One that returns false is removed, and i is not
        /// advanced, so the shot swapped into slot i is handled in the same pass.
        /// </summary>
        protected override void UpdateGameObjects(float dt)
        {
            int i = 0;
            while (i < gameObjectCount)
            {
                if (gameObjects[i].Update(1.0f, eye))
                {
                    // Velocity.Y grows 4% per frame only while it is below 5, so it can end
                    // slightly above 5.
                    if (gameObjects[i].Velocity.Y < 5.0f)
                    {
                        gameObjects[i].Velocity.Y *= 1.04f;
                    }
                    // Scale grows 7% per frame until it reaches 3.5, and the hit radius follows
                    // it; from 1.0 it passes 3.5 after 19 frames (1.07^19 ≈ 3.62).
                    if (gameObjects[i].Scale < 3.5f)
                    {
                        gameObjects[i].Scale *= 1.07f;
                        gameObjects[i].hit_size.X = gameObjects[i].Scale;
                    }
                    i++;
                }
                else
                {
                    if (limit_timer >= 0f)
                    {
                        // Only shots with negative HP drop an item, add 20 score and burst into
                        // chips.
                        if (gameObjects[i].HP < 0.0f)
                        {
                            all_e.item.set_obj(gameObjects[i].Position, 6, gameObjects[i].color * 1.5f, 0.6f * gameObjects[i].Scale, 0.6f, 120.0f);
                            all_e.add_score(20.0f);
                            set_bom(i);
                        }
                    }
                    // Removal comes after the reward step because the item and set_bom read slot i
                    // before it is overwritten.
                    void_obj(i);
                }
            }
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        /// <summary>
        /// Swap-remove: the last live shot moves into slot i and the removed one moves to index
        /// gameObjectCount, keeping the pool compact in constant time.
        /// </summary>
        private void void_obj(int i)
        {
            jiki_shot_01_obj temp = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = temp;
        }

        /// <summary>
        /// Emits two chip fragments in the shot's colour with alpha 0.8. Each gets a third argument
        /// of 15 to 29, a Vector3 Y of 0.35 to 0.65 and a Vector4 Z of 180 ± 60 (120 to 240).
        /// </summary>
        private void set_bom(int i)
        {
            Vector4 c = gameObjects[i].color;
            c.W = 0.8f;

            for (int i2 = 0; i2 < 2; i2++)
            {
                float add_r = (180f) + (((float)rnd.NextDouble() - 0.5f) * (120f));

                chip.set_obj(gameObjects[i].Position, 1, 15 + rnd.Next(0, 15), 1.5f + (float)rnd.NextDouble(), -0.01f,
                    new Vector3((0), 0.35f + (float)rnd.NextDouble() * 0.30f, 0), new Vector4(0, 0, add_r, 0), c);
            }
        }

        /// <summary>
        /// Tests each live shot against a circle at P of radius H.X in the XY plane, ignoring Z.
        /// Each overlapping shot bursts into chips, adds its damage to the returned sum and loses D
        /// HP; no shot is removed here. With a hit range of 4 and H.X of 3, any shot at squared
        /// distance below 13 counts.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            if (gameObjectCount == 0)
            {
                return 0.0f;
            }

            float damage = 0f;

            for (int i = 0; i < gameObjectCount; i++)
            {
                Vector3 _d = gameObjects[i].Position - P;
                Vector2 d = new Vector2(_d.X, _d.Y);

                if (d.LengthSquared() < gameObjects[i].get_hit_range() + (H.X * H.X))
                {
                    set_bom(i);
                    damage += gameObjects[i].get_damage();
                    gameObjects[i].add_HP(-D);
                }
            }

            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

            if (damage > 0.0f)
            {
                return damage;
            }

            return 0.0f;
        }

        /// <summary>
        /// Live count, the exclusive upper bound for indexes passed to get_pos and the other
        /// per-shot accessors.
        /// </summary>
        public int get_max()
        {
            return gameObjectCount;
        }

        /// <summary>
        /// Indexes greater than gameObjectCount return a zero value; the same check guards the
        /// three accessors below.
        /// </summary>
        public Vector3 get_pos(int i)
        {
            if (i <= gameObjectCount)
            {
                return gameObjects[i].Position;
            }
            return Vector3.Zero;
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
            return 0f;
        }
        /// <summary>
        /// Applies D as lost HP to one shot, without the chip burst that hit_check_damage adds.
        /// </summary>
        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                gameObjects[i].add_HP(-D);
            }
        }

        /// <summary>
        /// Sets each live shot's HP to -1, so any that UpdateGameObjects then removes while
        /// limit_timer is non-negative takes the reward path.
        /// </summary>
        public void void_shot()
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                gameObjects[i].HP = -1f;
            }
        }

        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
        }

        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1)
                return;

            DrawGameObjects();
        }

        /// <summary>
        /// Draws the shots twice: first at 0.6 scale with destination blend SourceColor, then at
        /// full scale with destination blend One for an additive glow. Afterwards
        /// InverseSourceAlpha is set for components that draw later.
        /// </summary>
        private void DrawGameObjects()
        {
            GraphicsDevice.RenderState.DestinationBlend = Blend.SourceColor;
            DrawGameObjectsWithShaderInstancing(0.6f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancePipeline.InstancedModelPart part in instancedModel.ModelParts)
            {
                // The buffers grow to the part's instance limit so a full batch fits.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }

                Effect effect = part.Effect;


                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                int gameObjectsDrawn = 0;
                // Splits the live shots into batches of at most MaxInstances; with 120 shots and a
                // limit of 50, it draws 50, 50 and then 20.
                while (gameObjectsDrawn < gameObjectCount)
                {
                    int currentInstanceCount = Math.Min(gameObjectCount - gameObjectsDrawn, part.MaxInstances);
                    for (int i = 0; i < currentInstanceCount; i++)
                    {
                        instanceParam0[i].X = gameObjects[gameObjectsDrawn].Position.X;
                        instanceParam0[i].Y = gameObjects[gameObjectsDrawn].Position.Y;
                        instanceParam0[i].Z = gameObjects[gameObjectsDrawn].Position.Z;
                        instanceParam0[i].W = gameObjects[gameObjectsDrawn].Scale * scl;

                        instanceParam1[i].X = gameObjects[gameObjectsDrawn].RotateAxis.X;
                        instanceParam1[i].Y = gameObjects[gameObjectsDrawn].RotateAxis.Y;
                        instanceParam1[i].Z = gameObjects[gameObjectsDrawn].RotateAxis.Z;
                        instanceParam1[i].W = gameObjects[gameObjectsDrawn].Rotation;

                        instanceParam2[i].X = gameObjects[gameObjectsDrawn].color.X;
                        instanceParam2[i].Y = gameObjects[gameObjectsDrawn].color.Y;
                        instanceParam2[i].Z = gameObjects[gameObjectsDrawn].color.Z;
                        instanceParam2[i].W = gameObjects[gameObjectsDrawn].color.W;

                        gameObjectsDrawn++;
                    }

                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    // Pushes the new parameter values to the device; they change between draws
                    // inside one Begin/End pair.
                    effect.CommitChanges();
                    part.Draw(currentInstanceCount);
                }
                part.End();
            }
        }

        /// <summary>
        /// Returns 0 for any input; hit_check_damage is the method in this class that computes
        /// hits.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0f;
        }
    }
}
