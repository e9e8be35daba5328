/*
 * Manages a fixed pool of up to 500 single enemy shots with circular hit tests and
 * shader-instanced drawing. This class adds no movement of its own and calls each shot's Update
 * once per frame. Live shots fill indices 0 to gameObjectCount-1 and are removed by swapping with
 * the last live one, so order is not kept. UpdateGameObjects, reached through the base Update,
 * retires finished shots. For shots whose HP fell below zero it spawns an explosion, an item, 20
 * score and three debris chips through the companion Chip_effect_01. hit_check_damage returns the
 * summed contact damage of shots touched by a probe point.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InstancePipeline;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace jalvaNex
{
    class st5_enemy_03_shot_2 : Shot_base_enemy
    {
        public const int InitialGameObjectCount = 500;
        /// <summary>
        /// Live-shot cap checked by set_obj and by the clamps after updates and hit checks; this
        /// class never reassigns it.
        /// </summary>
        private int targetObjectCount = InitialGameObjectCount;

        /// <summary>
        /// Array length, ten spare slots above the cap.
        /// </summary>
        protected const int MAX = InitialGameObjectCount + 10;

        EYE_STATE eye;
        Game this_game;
        enemy_01_shot_01_obj[] gameObjects;
        int gameObjectCount;
        Random rnd;

        Model mod;
        InstancedModel instancedModel;
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        int ef_timer;
        /// <summary>
        /// Debris component that the constructor creates, registers and seeds, disposed with this
        /// one; UpdateGameObjects feeds it three chips per destroyed shot.
        /// </summary>
        Chip_effect_01 chip;

        public st5_enemy_03_shot_2(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            this.eye = E;
            this.all_e = AL;

            rnd = new Random(Random_Seed);

            chip = new Chip_effect_01(game, E, Random_Seed);
            game.Components.Add(chip);
            this.DrawOrder = 70;
        }
        /// <summary>
        /// Disposes the chip component before the base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            chip.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Also allocates the pool, so set_obj must not run before LoadContent; shots are drawn
        /// from the instanced model.
        /// </summary>
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST1/e01s/enemy_01_shot");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST1/e01s/enemy_01_shot_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);
            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            gameObjects = new enemy_01_shot_01_obj[MAX];
            gameObjectCount = 0;
        }

        /// <summary>
        /// Spawns one shot at P with Z forced to 0, a fixed fifth argument (0, 0.35, 0), and r
        /// packed into a Vector4 with W = 0. dd is d plus 1 when all_e.get_hard() returns 1, and it
        /// drives HP = 700 * dd, damage = 1 + dd and hit X = 0.5 + 0.25 * dd. Example: d = 1 with
        /// get_hard() = 1 gives dd = 2, HP 1400, damage 3 and hit X 1, while d = 0 on the other
        /// setting gives HP 0. Calls past the 500 cap are ignored.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 r, float d)
        {

            float dd = d;
            if (all_e.get_hard() == 1)
            {
                dd += 1;
            }

            P.Z = 0;

            float e_num = 1;
            // e_num = 1 and the inner loop each run once, giving one shot per call.
            for (float h = 0; h < e_num; h++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 s = new Vector3(0, 0.35f, 0);
                    Vector4 g = new Vector4(r.X, r.Y, r.Z, 0);
                    // Random Z spin in [-5, 5), one draw per shot.
                    Vector3 rot = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    rot *= 10;

                    for (float i = 0; i < 1; i++)
                    {
                        if (gameObjectCount < targetObjectCount)
                        {
                            gameObjects[gameObjectCount++].set_obj(P, 600, 1 + dd, 0, s, g, rot,
                                new Vector4(0.2f, 0.7f, 0.1f, 1f));


                            float hp = 700 * dd;
                            gameObjects[gameObjectCount - 1].set_HP(hp);

                            float dam = 1 + 1 * dd;
                            gameObjects[gameObjectCount - 1].set_damage(dam);

                            gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(0.5f + dd * 0.25f, 0, 0, 80350.1f));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calls each shot's Update with argument 1 and only handles removal. i advances only when
        /// the shot survives, because void_obj swaps the last live shot into slot i. The dt
        /// argument is not read.
        /// </summary>
        protected override void UpdateGameObjects(float dt)
        {

            ef_timer++;
            if (ef_timer > 100)
            {
                ef_timer = 0;
            }

            for (int i = 0; i < gameObjectCount; )
            {
                if (gameObjects[i].Update(1, eye))
                {
                    i++;
                }
                else
                {
                    // Rewards come only when HP is strictly below zero; shots ending any other way
                    // vanish silently.
                    if (gameObjects[i].HP < 0)
                    {
                        this.set_bom(i, 0, Vector3.Zero);

                        this.all_e.item.set_obj(gameObjects[i].Position, 2,
                        new Vector4(0.1f, 7f, 0.25f, 1f), 0.7f * gameObjects[i].Scale, 0.6f, 120);

                        this.all_e.add_score(20);

                        this.all_e.se.play_se_bom(4);

                        // ss goes into Z of the Vector4 argument and is uniform in [90, 270). The
                        // third argument ranges from 20 to 39 because rnd.Next(0, 20) excludes 20.
                        // The other random terms fall in [2, 3) and [0.25, 0.65).
                        for (int hh = 0; hh < 3; hh++)
                        {
                            float ss = 180 + ((float)rnd.NextDouble() - 0.5f) * 180;
                            chip.set_obj(gameObjects[i].Position, 1, 20 + rnd.Next(0, 20), 2 + (float)rnd.NextDouble(), -0.05f, new Vector3(0, 0.25f + (float)rnd.NextDouble() * 0.4f, 0), new Vector4(0, 0, ss, 0), new Vector4(1f, 0.4f, 0f, 1f));
                        }
                    }
                    this.void_obj(i);
                }
            }

            // Clamps the live count to the cap.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        /// <summary>
        /// Constant-time swap removal that keeps the retired entry past the live range for set_obj
        /// to reuse.
        /// </summary>
        private void void_obj(int i)
        {
            enemy_01_shot_01_obj tt = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = tt;
        }

        /// <summary>
        /// Spawns an effect at shot i in its colour with alpha 0.5. ht 0 is used on HP death and ht
        /// 1 on a normal hit. ht 999 places it halfway between the shot and TP, so a shot at
        /// (2,0,0) and TP (6,4,0) give (4,2,0). Any other ht spawns nothing.
        /// </summary>
        private void set_bom(int i, int ht, Vector3 TP)
        {
            Vector4 NC = gameObjects[i].color;
            NC.W = 0.5f;

            if (ht == 0)
            {
                this.all_e.bom_ef.set_obj(gameObjects[i].Position, 3, 1, NC);
            }
            if (ht == 1)
            {
                this.all_e.bom_ef.set_obj(gameObjects[i].Position, 3, 2, NC);
            }
            if (ht == 999)
            {
                Vector3 NP = TP - gameObjects[i].Position;
                NP = NP * 0.5f + gameObjects[i].Position;

                this.all_e.bom_ef_2.set_obj_2(NP, 1, 15, new Vector2(1f, 1f), 0.1f, 0.05f, 0.8f, -0.02f, NC);

            }
        }

        /// <summary>
        /// Tests P with radius H.X against each shot as a circle in the XY plane, ignoring Z. When
        /// H.W is not 999, a hit applies the effect, D damage to HP and removal, with camera shake
        /// when H.W is below 100. H.W = 999 only spawns the midpoint effect and leaves the shot
        /// alive. Returns the summed get_damage of touched shots, or 0 when the pool is empty or
        /// the sum is not positive.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {

            if (gameObjectCount == 0)
            {
                return 0;
            }

            float damage = 0;

            for (int i = 0; i < gameObjectCount; i++)
            {
                Vector2 j = new Vector2(gameObjects[i].Position.X - P.X, gameObjects[i].Position.Y - P.Y);

                // The threshold is get_hit_range() plus H.X squared; for example, a squared
                // distance of 1.5 hits when get_hit_range() is 1 and H.X is 1.
                if (j.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                {
                    if (H.W != 999)
                    {
                        set_bom(i, 1, P);
                        gameObjects[i].HP -= D;
                        // Damage is read before void_obj moves another shot into slot i, and i--
                        // revisits that slot. A shot removed here never reaches the HP check in
                        // UpdateGameObjects, so it gives no score, item or chips.
                        damage += gameObjects[i].get_damage();
                        void_obj(i);
                        i--;
                        if (H.W < 100)
                        {
                            this.eye.set_shake(0.5f, 0.8f);
                        }
                    }
                    else
                    {
                        set_bom(i, 999, P);
                        damage += gameObjects[i].get_damage();
                    }
                }
            }

            // Clamps the live count to the cap, as at the end of UpdateGameObjects.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

            if (damage > 0)
            {
                return damage;
            }
            return 0;
        }

        /// <summary>
        /// Number of live shots, which is the index bound for the getters below; they return zero
        /// values for indices above it.
        /// </summary>
        public int get_max()
        {
            return gameObjectCount;
        }

        public Vector3 get_pos(int i)
        {
            Vector3 p = Vector3.Zero;
            if (i <= gameObjectCount)
            {
                p = gameObjects[i].Position;
            }
            return p;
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

        /// <summary>
        /// Lowers HP by D through add_HP; rewards follow only when UpdateGameObjects later sees the
        /// shot end with HP below zero.
        /// </summary>
        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                gameObjects[i].add_HP(-D);
            }
        }

        /// <summary>
        /// Nothing is drawn while the pool is empty.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1)
            {
                return;
            }
            DrawGameObjects();
        }

        /// <summary>
        /// Draws the shots twice: a 0.6-scale pass with destination blend SourceColor, then a
        /// full-scale pass with destination blend One. It finally restores InverseSourceAlpha for
        /// components drawn later.
        /// </summary>
        private void DrawGameObjects()
        {

            GraphicsDevice.RenderState.DestinationBlend = Blend.SourceColor;
            DrawGameObjectsWithShaderInstancing(0.6f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1);
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        /// <summary>
        /// For each model part, uploads per-shot position and size, rotation axis and angle, and
        /// colour in batches of at most MaxInstances, then draws each batch. Size here is Scale *
        /// scl alone, with no LifeTime factor. Example: 120 shots with MaxInstances 50 draw as 50,
        /// 50 and 20.
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            for (int k = 0; k < instancedModel.ModelParts.Count; k++)
            {
                InstancedModelPart instancedModelPart = instancedModel.ModelParts[k];
                // The buffers grow together so one batch always fits.
                if (instanceParam0.Length < instancedModelPart.MaxInstances)
                {
                    instanceParam0 = new Vector4[instancedModelPart.MaxInstances];
                    instanceParam1 = new Vector4[instancedModelPart.MaxInstances];
                    instanceParam2 = new Vector4[instancedModelPart.MaxInstances];
                }

                Effect e = instancedModelPart.Effect;
                instancedModelPart.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                for (int i = 0; i < gameObjectCount; )
                {
                    int count = Math.Min(gameObjectCount - i, instancedModelPart.MaxInstances);

                    // j indexes the batch and i the pool; both advance together, so the outer loop
                    // resumes where the batch ended.
                    for (int j = 0; j < count; )
                    {
                        instanceParam0[j].X = gameObjects[i].Position.X;
                        instanceParam0[j].Y = gameObjects[i].Position.Y;
                        instanceParam0[j].Z = gameObjects[i].Position.Z;
                        instanceParam0[j].W = gameObjects[i].Scale*scl;

                        instanceParam1[j].X = gameObjects[i].RotateAxis.X;
                        instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
                        instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
                        instanceParam1[j].W = gameObjects[i].Rotation;

                        instanceParam2[j].X = gameObjects[i].color.X;
                        instanceParam2[j].Y = gameObjects[i].color.Y;
                        instanceParam2[j].Z = gameObjects[i].color.Z;
                        instanceParam2[j].W = gameObjects[i].color.W;

                        j++;
                        i++;
                    }

                    e.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    e.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    e.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    e.CommitChanges();

                    instancedModelPart.Draw(count);
                }

                instancedModelPart.End();
            }
        }

        /// <summary>
        /// Returns 0 for every input here; derived classes can override it.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }
    }
}
