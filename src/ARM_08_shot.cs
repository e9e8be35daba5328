/*
 * Keeps a fixed pool of short-lived shots for ARM_08's fans and moves, collides and draws them.
 * set_obj fills the next free slot. Update advances every live shot by a fixed step and removes
 * finished shots by swapping. hit_check_damage sums the damage of the shots touching a target.
 * Shots dropped with HP below 0 spawn a two-piece burst through the Chip_effect_01 component owned
 * here, and so does each hit. The slot array is created only in LoadContent, so set_obj, Update
 * and the hit checks need it to have run. Draw renders all live shots twice with shader
 * instancing, in batches sized to the model part's limit.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using InstancePipeline;

namespace jalvaNex
{
    /// <summary>
    /// Pool of ARM_08's fan shots. Live shots fill slots 0 to gameObjectCount-1, and finished ones
    /// are swapped past that count so their instances are reused.
    /// </summary>
    class ARM_08_shot : Microsoft.Xna.Framework.DrawableGameComponent
    {
        /// <summary>
        /// A volley is 5 bursts of 9 shots from each of the two arms, 90 shots in all.
        /// </summary>
        public const int InitialGameObjectCount = 200;
        /// <summary>
        /// 210 slots, but set_obj stops at targetObjectCount (200), so the last 10 are never
        /// filled.
        /// </summary>
        protected const int MAX = InitialGameObjectCount + 10;

        private EYE_STATE eye;
        private Game this_game;

        private jiki_shot_01_obj[] gameObjects;
        /// <summary>
        /// Cap on live shots; after updates and hit checks, gameObjectCount is cut back to this
        /// value if it is ever higher.
        /// </summary>
        private int targetObjectCount = InitialGameObjectCount;
        private int gameObjectCount;
        private Random rnd;
        private Model mod;
        private InstancedModel instancedModel;
        /// <summary>
        /// Per-batch instance data: position with scale in W, rotation axis with angle in W, and
        /// color. The arrays grow to the part's MaxInstances when that exceeds 50.
        /// </summary>
        private Vector4[] instanceParam0 = new Vector4[50];
        private Vector4[] instanceParam1 = new Vector4[50];
        private Vector4[] instanceParam2 = new Vector4[50];

        private Chip_effect_01 chip;

        public ARM_08_shot(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            // Seeded, so shot speeds and bursts repeat for the same seed.
            rnd = new Random(Random_Seed);

            chip = new Chip_effect_01(game, E, Random_Seed);
            this_game.Components.Add(chip);

            DrawOrder = 65;
        }

        protected override void Dispose(bool disposing)
        {
            chip.Dispose();

            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            mod = Game.Content.Load<Model>("MODEL/jiki/jiki_shot_01");

            instancedModel = Game.Content.Load<InstancedModel>("MODEL/jiki/jiki_shot_01_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);
            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            gameObjects = new jiki_shot_01_obj[MAX];
            gameObjectCount = 0;
        }

        /// <summary>
        /// One shot heading along r.Z (degrees). The call does nothing when the pool is full.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 r)
        {
            // Every shot lives on the z=0 plane.
            P.Z = 0;

            // With 200 live shots, further calls are dropped, not queued.
            if (gameObjectCount < targetObjectCount)
            {
                // Speed 1.0 to 1.4, so the shots of one burst spread out along the fan.
                Vector3 v = new Vector3(0, 1.0f + (float)rnd.NextDouble() * 0.4f, 0);
                // Only r.Z is used; r.X and r.Y are ignored.
                Vector4 ro = Vector4.Zero;
                ro.Z += r.Z;
                Vector3 ro_v = Vector3.Zero;
                // Short range: 40 updates at most.
                gameObjects[gameObjectCount++]
                    .set_obj(P, 40f, 1.2f, 0f, v, ro, ro_v, new Vector4(1.4f, 0.5f, 0.15f, 1f));
                // A hit with D over 2 pushes HP below 0, so the shot bursts on the hit and again
                // when it is removed with HP still below 0.
                gameObjects[gameObjectCount - 1].set_HP(2f);
                gameObjects[gameObjectCount - 1].set_damage(30f);
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(1, 0, 0, 10));
            }
        }

        public override void Update(GameTime gameTime)
        {
            float dt = (float)(gameTime.ElapsedGameTime.TotalSeconds);
            UpdateGameObjects(dt);
        }

        private void UpdateGameObjects(float dt)
        {
            // i only advances on survivors, because removal swaps the last live shot into slot i.
            for (int i = 0; i < gameObjectCount; )
            {
                // Each shot advances a fixed step of 1 per call, so speeds are per frame; false
                // means the shot is finished.
                if (!gameObjects[i].Update(1f, eye))
                {
                    // Only shots dropped with HP below 0 burst; shots that simply run out vanish.
                    if (gameObjects[i].HP < 0)
                    {
                        set_bom(i);
                    }

                    void_obj(i);
                }
                else
                {
                    // Fades out over the second half of its life.
                    if (gameObjects[i].LifeTime < gameObjects[i].LifeTime_def * 0.5f)
                    {
                        // With LifeTime_def 40, alpha stays at 1 until LifeTime falls below 20; at
                        // 10 it is 10/20 = 0.5.
                        gameObjects[i].color.W = gameObjects[i].LifeTime / (gameObjects[i].LifeTime_def * 0.5f);
                    }
                    i++;
                }
            }

            if (targetObjectCount < gameObjectCount) gameObjectCount = targetObjectCount;
        }

        /// <summary>
        /// Swaps slot i with the last live shot and shrinks the count. Order is not kept, but
        /// removal costs one swap, and the finished object stays in the array to be overwritten
        /// later.
        /// </summary>
        private void void_obj(int i)
        {
            jiki_shot_01_obj gameObject = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = gameObject;
        }

        private void set_bom(int i)
        {
            // Burst pieces take the shot's color at alpha 0.8.
            Vector4 col = gameObjects[i].color; col.W = 0.8f;
            for (int j = 0; j < 2; j++)
            {
                // ro = 180 + (u - 0.5)*120 with u in [0,1), so each piece heads between 120 and
                // 240 degrees.
                float ro = 180 + ((float)rnd.NextDouble() - 0.5f) * 120;
                chip.set_obj(gameObjects[i].Position, 1, 15 + rnd.Next(0, 15), 1.5f + (float)rnd.NextDouble(), -0.01f,
                    new Vector3(0, 0.35f + (float)rnd.NextDouble() * 0.3f, 0), new Vector4(0, 0, ro, 0), col);
            }
        }

        //当たり判定出力用
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            if (gameObjectCount == 0) return 0;
            float damage = 0;
            for (int i = 0; i < gameObjectCount; i++)
            {
                float Z_H = (P.Z - gameObjects[i].Position.Z);
                // Both tests compare a squared distance with get_hit_range() + H.X*H.X; the Z test
                // skips shots far from the target's plane before the XY test runs.
                if (Z_H * Z_H > gameObjects[i].get_hit_range() + H.X * H.X) continue;
                Vector3 a = gameObjects[i].Position - P;
                Vector2 A = new Vector2(a.X, a.Y);
                if (A.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                {
                    // A hit shot bursts and loses D HP; below zero it is dropped on the next
                    // update.
                    set_bom(i);
                    gameObjects[i].add_HP(-D);
                    // Damage from every overlapping shot is summed, and a shot still alive next
                    // frame can hit again.
                    damage += gameObjects[i].get_damage();
                }
            }
            if (targetObjectCount < gameObjectCount) gameObjectCount = targetObjectCount;
            if (damage > 0) return damage;
            return 0;
        }

        public override void Draw(GameTime gameTime)
        {
            // With nothing to draw, the blend state is left untouched.
            if (gameObjectCount < 1) return;
            DrawGameObjects();
        }

        private void DrawGameObjects()
        {
            // A 0.6-scale core, then a full-size additive pass; normal blending is restored after.
            GraphicsDevice.RenderState.DestinationBlend = Blend.SourceColor;
            DrawGameObjectsWithShaderInstancing(0.6f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1.0f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // The arrays only grow, never shrink.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }

                Effect effect = part.Effect;

                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                // Batches of at most MaxInstances shots.
                for (int i = 0; i < gameObjectCount; )
                {
                    // With 130 live shots and MaxInstances 50, the batches are 50, 50 and 30.
                    // Entries past numInstances keep old data, but only numInstances are
                    // requested.
                    int numInstances = Math.Min(gameObjectCount - i, part.MaxInstances);

                    for (int j = 0; j < numInstances; j++, i++)
                    {
                        instanceParam0[j].X = gameObjects[i].Position.X;
                        instanceParam0[j].Y = gameObjects[i].Position.Y;
                        instanceParam0[j].Z = gameObjects[i].Position.Z;
                        instanceParam0[j].W = gameObjects[i].Scale * scl;

                        instanceParam1[j].X = gameObjects[i].RotateAxis.X;
                        instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
                        instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
                        instanceParam1[j].W = gameObjects[i].Rotation;
                        instanceParam2[j].X = gameObjects[i].color.X;
                        instanceParam2[j].Y = gameObjects[i].color.Y;
                        instanceParam2[j].Z = gameObjects[i].color.Z;
                        instanceParam2[j].W = gameObjects[i].color.W;
                    }

                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    effect.CommitChanges();
                    part.Draw(numInstances);
                }
                part.End();
            }
        }
    }
}
