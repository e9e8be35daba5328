/*
 * Manages a pool of enemy shots: set_obj spawns one shot whose stats come from a strength value d,
 * UpdateGameObjects moves them and handles destroyed ones, hit_check_damage tests them against a
 * circle and applies hits, and Draw renders them with shader instancing in one additive pass. Live
 * shots occupy indices 0 to gameObjectCount-1, and removal swaps a dead shot past the end. When a
 * shot's HP falls below zero, a Chip_effect_01 owned by this class and the shared All_effect
 * object receive the explosion, item, score and sound work. LoadContent must run before spawning,
 * since it creates the array.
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
using InstancePipeline;

namespace jalvaNex
{
    /// <summary>
    /// all_e, used throughout, is inherited from Shot_base_enemy and assigned in the constructor.
    /// </summary>
    class st2_enemy_01_shot_01 : Shot_base_enemy
    {
        /// <summary>
        /// Public cap on live shots; MAX adds ten spare slots that set_obj never fills.
        /// </summary>
        public const int InitialGameObjectCount = 500;
        protected const int MAX = InitialGameObjectCount + 10;
        protected EYE_STATE eye;
        protected int targetObjectCount = InitialGameObjectCount;
        Game this_game = null;

        st2_enemy_01_shot_01_obj[] gameObjects;
        int gameObjectCount;
        Random rnd;
        Model mod;
        InstancedModel instancedModel;

        int ef_timer;
        Chip_effect_01 chip;

        Vector3 target_pos;

        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        public st2_enemy_01_shot_01(Game game, EYE_STATE E, All_effect AL, int Random_Seed) : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;

            target_pos = Vector3.Zero;

            rnd = new Random(Random_Seed);
            // The chip effect reuses this pool's seed and is registered as its own game component,
            // so it updates and draws independently; Dispose releases it.
            chip = new Chip_effect_01(game,E,Random_Seed);
            game.Components.Add(chip);
            // DrawOrder 70 puts these shots before components with higher values, such as the item
            // effect at 80.
            DrawOrder = 70;
        }
        protected override void Dispose(bool disposing)
        {
            chip.Dispose();
            base.Dispose(disposing);
        }
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST2/e01/s1/enemy_01_shot_01");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST2/e01/s1/enemy_01_shot_01_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);
            InitializeGameObjects();
        }
        private void InitializeGameObjects()
        {
            gameObjects = new st2_enemy_01_shot_01_obj[MAX];
            // Resets the live count so a reload starts empty.
            gameObjectCount = 0;
        }
        public void set_target_pos(Vector3 TP)
        {
            target_pos = TP;
        }
        /// <summary>
        /// Spawns exactly one shot at P, since both loops run once. Z is forced to 0 so hit tests
        /// and bounds work on the XY plane. Stats scale with d: d = 2 with get_dif() returning 1
        /// gives lifetime 2000, scale 4, HP 1600, damage 0.15 + 0.3 + 0.2 = 0.65 and hit radius 3.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 r, float d, Vector4 COL)
        {
            float max = 1;

            P.Z = 0;
            for(float j = 0; j< max; j++){
            if (gameObjectCount < targetObjectCount)
            {
                // Zero velocity at spawn; UpdateGameObjects later speeds it up along Y.
                Vector3 v = new Vector3(0, 0, 0);
                Vector4 ro = new Vector4(r.X, r.Y, r.Z, 0);

                Vector3 R = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                R *= 10;

                for (float i = 0; i < 1; i++)
                {
                    if (gameObjectCount < targetObjectCount)
                    {
                        gameObjects[gameObjectCount++].set_obj(P, 1000.0f * d, 2 + d, 0, v, ro, R, COL);
                        float hp = 800 * d;
                        // gameObjectCount - 1 is the slot just filled by the post-increment above.
                        gameObjects[gameObjectCount - 1].set_HP(hp);

                        float dam = 0.15f + 0.15f * d + all_e.get_dif() * 0.2f;

                        gameObjects[gameObjectCount - 1].set_damage(dam);
                        gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(2.5f + d * 0.25f, 0, 0, 61090.99f));
                    }
                }
            }
            }
        }

        protected override void UpdateGameObjects(float dt)
        {
            ef_timer++;
            if (ef_timer > 100)
            {
                ef_timer = 0;
            }

            for (int i = 0; i < gameObjectCount; )
            {
                // Factor 1.1 goes to Update; survivors with action_timer past 150 gain 0.002 in
                // Velocity.Y per update until it reaches 0.8, which from rest takes about 400
                // updates.
                if (gameObjects[i].Update(1.1f, eye))
                {
                    if (gameObjects[i].action_timer > 150f && gameObjects[i].Velocity.Y < 0.8f)
                    {
                        gameObjects[i].Velocity.Y += 0.002f;
                    }

                    i++;
                }
                else
                {
                    // Only shots whose HP went below zero trigger an explosion, item drop, 20
                    // score and a sound; shots that expire or leave the bounds vanish with no
                    // effect.
                    if (gameObjects[i].HP < 0)
                    {
                     set_bom(i, 0, Vector3.Zero);
                     all_e.item.set_obj(gameObjects[i].Position, 6, gameObjects[i].color, 0.7f * gameObjects[i].scall_def, 0.6f, 120.0f);
                     all_e.add_score(20.0f);
                     all_e.se.play_se_bom(4);
                     for (int j = 0; j < 3; j++)
                     {
                         // Angle from 90 to 270 degrees, centered on 180; three chips per
                         // destroyed shot.
                         float angle = 180 + ((float)rnd.NextDouble() - 0.5f) * 180;
                         chip.set_obj(gameObjects[i].Position, 1, 20 + rnd.Next(0, 20), 2 + (float)rnd.NextDouble(), -0.05f, new Vector3(0, 0.25f + (float)rnd.NextDouble() * 0.4f, 0), new Vector4(0, 0, angle, 0), new Vector4(0, 0.5f, 1, 1));
                     }

                    }
                    // Swap-remove without advancing i, so the shot moved into slot i is updated in
                    // this same pass.
                    void_obj(i);
                }
            }
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }
        void void_obj(int i)
        {
            st2_enemy_01_shot_01_obj tmp = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = tmp;
        }
        /// <summary>
        /// ht selects the burst: 0 for a destroyed shot, 1 for a hit, 999 for a hit with H.W = 999,
        /// which places the burst halfway between the shot and TP; a shot at (0, 0) and TP at (4,
        /// 2) put it at (2, 1).
        /// </summary>
        void set_bom(int i, int ht, Vector3 TP)
        {

            Vector4 color = gameObjects[i].color;
            // Every burst uses the shot's color at half alpha.
            color.W = 0.5f;
            if (ht == 0)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 2, 1, color);
            }
            if (ht == 1)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 2, 2, color);
            }
            if (ht == 999)
            {
                Vector3 p = TP - (gameObjects[i].Position );
                p = p * 0.5f + gameObjects[i].Position;

                all_e.bom_ef_2.set_obj_2(p, 1, 15.0f, new Vector2(1,1), 0.1f, 0.05f,0.8f, -0.02f, color);
            }
        }
        /// <summary>
        /// Tests every live shot against a circle at P with radius H.X and returns the summed
        /// damage of all overlapping shots, or 0 if none overlap or the sum is not positive. Shots
        /// are not removed here; one whose HP drops below zero is handled on the next
        /// UpdateGameObjects.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            if (gameObjectCount == 0)
            {
                return 0.0f;
            }

            float damage = 0;

            for (int i = 0; i < gameObjectCount; i++)
            {
                Vector3 t = gameObjects[i].Position - P;
                Vector2 t2 = new Vector2(t.X, t.Y);
                // Compares squared XY distance with the sum of the squared radii: radii 3 and 2
                // give a threshold of 13, so centers closer than about 3.6 overlap.
                if (t2.LengthSquared() < (gameObjects[i].get_hit_range() + H.X * H.X))
                {
                    // H.W = 999 only spawns a burst and leaves the shot unharmed; below 100 adds
                    // shake, a burst and a light; any other value damages the shot without those
                    // effects.
                    if (H.W != 999)
                    {
                        if (H.W < 100)
                        {
                            eye.set_shake(0.5f, 0.8f);
                            set_bom(i, 1, P);

                            // Runs once, for j = 1.
                            for (float j = 1; j < 2; j++)
                            {
                                float angle = (((float)rnd.NextDouble() - 0.5f) * 90);
                                float er = (2f + (float)rnd.NextDouble() * 2f) * 2f;

                                // t points from P to the shot, so the light sits halfway between
                                // them.
                                all_e.light_01.set_obj(gameObjects[i].Position - t * 0.5f, 10f, new Vector3(0, 0.35f, 0), new Vector3(0, 0, angle), new Vector3(0, 0, 0), er, -er * (0.08f) , gameObjects[i].color);
                            }
                        }

                        gameObjects[i].HP -= D;
                        // Damage also shortens lifetime, which shrinks the radius reported by
                        // get_hit_size.
                        gameObjects[i].LifeTime -= D;
                    }
                    else
                    {
                        set_bom(i, 999, P);
                    }

                    // Added for every overlapping shot, the 999 case included.
                    damage += gameObjects[i].get_damage();
                }
            }
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

            if (damage > 0)
            {
                return damage;
            }

            return 0.0f;
        }
        /// <summary>
        /// Live count, the bound for indexing the per-shot accessors below.
        /// </summary>
        public int get_max()
        {
            return gameObjectCount;
        }
        public Vector3 get_pos(int i)
        {
            Vector3 p = Vector3.Zero;
            // Indices above gameObjectCount give Vector3.Zero.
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
                Vector4 hs = gameObjects[i].get_hit_size();
                // Radius shrinks with remaining lifetime: LifeTime 500 of 1000 halves it.
                hs.X *= (gameObjects[i].LifeTime / gameObjects[i].LifeTime_def);
                return hs;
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
        /// Harms the shot like a hit in hit_check_damage, but without a collision test or effects.
        /// </summary>
        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                gameObjects[i].add_HP(-D);
                gameObjects[i].LifeTime -= D;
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
            // Single additive pass at full scale and alpha; the blend returns to
            // InverseSourceAlpha afterward for later components.
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1,1);
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

        }

        /// <summary>
        /// Three arrays per batch, holding position with scale, rotation axis with angle, and color
        /// with scaled alpha, batched by MaxInstances as in Item_effect.
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(float scl, float alf)
        {

            foreach (InstancedModelPart modelPart in instancedModel.ModelParts)
            {
                if (instanceParam0.Length < modelPart.MaxInstances)
                {
                    instanceParam0 = new Vector4[modelPart.MaxInstances];
                    instanceParam1 = new Vector4[modelPart.MaxInstances];
                    instanceParam2 = new Vector4[modelPart.MaxInstances];
                }

                Effect effect = modelPart.Effect;

                modelPart.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                for (int i = 0; i < gameObjectCount; )
                {
                    // Calculate the number of instances to copy into the instance buffer
                    int instanceCount = Math.Min(gameObjectCount - i, modelPart.MaxInstances);

                    for (int index = 0; index < instanceCount; index++)
                    {
                        instanceParam0[index].X = gameObjects[i].Position.X;
                        instanceParam0[index].Y = gameObjects[i].Position.Y;
                        instanceParam0[index].Z = gameObjects[i].Position.Z;
                        instanceParam0[index].W = gameObjects[i].Scale * scl;

                        instanceParam1[index].X = gameObjects[i].RotateAxis.X;
                        instanceParam1[index].Y = gameObjects[i].RotateAxis.Y;
                        instanceParam1[index].Z = gameObjects[i].RotateAxis.Z;
                        instanceParam1[index].W = gameObjects[i].Rotation;

                        instanceParam2[index].X = gameObjects[i].color.X;
                        instanceParam2[index].Y = gameObjects[i].color.Y;
                        instanceParam2[index].Z = gameObjects[i].color.Z;
                        instanceParam2[index].W = gameObjects[i].color.W * alf;
                        i++;
                    }
                    // Send instance data to the effect
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    effect.CommitChanges();

                    modelPart.Draw(instanceCount);
                }
                modelPart.End();
            }
        }
        /// <summary>
        /// Returns 0 for any input; damage from overlaps is counted by hit_check_damage.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }

    }
}
