/*
 * Runs a pool of up to 30 motionless effect objects whose shader animation follows a shared wave
 * timer. set_obj adds an object with a random Z angle, Update advances and swap-removes finished
 * objects unless the slow state pauses it, and Draw renders every live object twice with shader
 * instancing. Live objects occupy indices 0 to gameObjectCount-1, the range that both updating and
 * the draw batches read.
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

    internal class Wave_test : DrawableGameComponent
    {
        protected const int InitialGameObjectCount = 30;
        protected const int MAX = 35;
        protected int drop_count = 1;
        /// <summary>
        /// Spawning stops at 30 live objects, below the array size MAX of 35; UpdateGameObjects
        /// also cuts gameObjectCount back to this.
        /// </summary>
        private int targetObjectCount = Wave_test.InitialGameObjectCount;
        #region Initialization

        private EYE_STATE eye;
        private Game this_game;

        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        GameObject[] gameObjects;
        int gameObjectCount;
        System.Random rnd;

        Model mod;
        InstancedModel instancedModel;

        public Wave_test(Game game, EYE_STATE E, ALL_Slow S, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            slow = S;

            rnd = new System.Random(Random_Seed);

            DrawOrder = 40;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        float wave_timer = 0f;
        ALL_Slow slow;
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/WTES/bom_01_ef");

            // Load the instanced model
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/WTES/bom_01_ef_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            gameObjects = new GameObject[MAX];
        }
        #endregion

        public override void Update(GameTime gameTime)
        {
            // While get_slow(0) is true, nothing advances, including the wave timer.
            if (slow.get_slow(0)) return;
            UpdateGameObjects(0f);
        }
        private void UpdateGameObjects(float dt)
        {
            // The timer counts once per update and wraps from 360 to 0; Draw turns it into
            // radians, so the shader sees a full 0 to 2π cycle every 360 updates.
            wave_timer++;
            if (wave_timer >= 360) wave_timer = 0;
            for (int i = 0; i < gameObjectCount; ) 
            {
                if (gameObjects[i].Update(1, eye))
                {
                    i++;
                    continue;
                }

                // Swap-remove: the last live object fills slot i and i is not advanced, so the
                // moved object is updated in this same pass.
                GameObject g = gameObjects[i];
                gameObjects[i] = gameObjects[--gameObjectCount];
                gameObjects[gameObjectCount] = g;
            }
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        /// <summary>
        /// Ignored when the pool already holds 30 objects; the object gets no speed or spin, only a
        /// Z angle.
        /// </summary>
        public void set_obj(Vector3 P, float LT, float SC, float SCV, Vector4 COL)
        {
            if (gameObjectCount < targetObjectCount)
            {
                Vector3 sp = Vector3.Zero;
                Vector4 r = Vector4.Zero;
                // rnd.Next(-180, 180) excludes its upper bound, so the angle is an integer from
                // -180 to 179.
                r.Z = rnd.Next(-180, 180);
                Vector3 spin = Vector3.Zero;

                gameObjects[gameObjectCount++].set_obj(P, LT, SC, SCV, sp, r, spin, COL);
            }
        }

        public int get_gameObjectCount() { return gameObjectCount; }

        #region Draw

        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1) return;

                DrawGameObjects();
        }

        private void DrawGameObjects()
        {
            // The first pass draws under whatever destination blend is current, with Reversing -1,
            // scale 0.8 and alpha 0.25; the second pass draws additively at full scale and alpha,
            // then restores InverseSourceAlpha.
            DrawGameObjectsWithShaderInstancing(-1f, 0.8f, 0.25f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1f, 1f, 1.0f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];

        private void DrawGameObjectsWithShaderInstancing(float rev, float sc, float al)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // Both parameter arrays start at 50 entries and are reallocated together when a
                // part allows more instances.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                }

                Effect effect = part.Effect;
                part.Begin(this.eye.get_view(), this.eye.get_projection(), this.eye.get_eye_pos());

                // Reversing and the timer are set once per part and apply to every batch of that
                // part.
                effect.Parameters["Reversing"].SetValue(rev);
                effect.Parameters["timer"].SetValue(MathHelper.ToRadians(wave_timer));

                // Draw instances in batches of no more than part.MaxInstances
                for (int i = 0; i < gameObjectCount; i += part.MaxInstances)
                {
                    int j = Math.Min(gameObjectCount - i, part.MaxInstances);

                    // For instances in this batch
                    for (int k = 0; k < j; k++)
                    {
                        instanceParam0[k].X = gameObjects[i + k].Position.X;
                        instanceParam0[k].Y = gameObjects[i + k].Position.Y;
                        // The Z slot carries RotateAxis.Z, where set_obj placed the random angle,
                        // instead of Position.Z.
                        instanceParam0[k].Z = gameObjects[i + k].RotateAxis.Z;
                        instanceParam0[k].W = gameObjects[i + k].Scale * sc;

                        instanceParam1[k].X = gameObjects[i + k].color.X;
                        instanceParam1[k].Y = gameObjects[i + k].color.Y;
                        instanceParam1[k].Z = gameObjects[i + k].color.Z;
                        // Each pass scales the stored alpha by al, so the first pass uses a
                        // quarter of it.
                        instanceParam1[k].W = gameObjects[i + k].color.W * al;
                    }

                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);

                    effect.CommitChanges();
                    part.Draw(j);
                }

                part.End();
            }

        }
        #endregion
    }
}
