/*
 * Keeps a pool of ring effects with at most 50 active out of 60 slots; set_obj adds at most one
 * per call, and each frame advances them unless the effect manager reports slow-down for index 0,
 * then draws them additively with shader instancing. Update removes a finished effect by swapping
 * it with the last active slot, so the active effects always fill the front of the array. The slot
 * array is created in LoadContent, so set_obj and Update rely on content having been loaded first.
 */
namespace jalvaNex
{
    using System;
    using System.Runtime.CompilerServices;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    internal class st4_enemy_03_shot_01_ef : DrawableGameComponent
    {
        public const int InitialGameObjectCount = 50;
        protected const int MAX = 60;
        private EYE_STATE eye;
        private Game this_game;
        private All_effect all_e;
        private Light_effect_01_obj[] gameObjects;
        private int gameObjectCount;
        /// <summary>
        /// The active limit of 50 is below the 60-slot array size, so set_obj never fills slots 50
        /// to 59.
        /// </summary>
        private int targetObjectCount = InitialGameObjectCount;
        private Random rnd;
        private Model mod;
        private InstancePipeline.InstancedModel instancedModel;
        private int ef_timer;
        /// <summary>
        /// These start at 50 entries and grow in the draw loop if a model part allows larger
        /// batches.
        /// </summary>
        private Vector4[] instanceParam0 = new Vector4[50];
        private Vector4[] instanceParam1 = new Vector4[50];
        private Vector4[] instanceParam2 = new Vector4[50];
        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        public st4_enemy_03_shot_01_ef(Game game, EYE_STATE E, All_effect AL, int Random_Seed) : base(game)
        {
            this.this_game = game;
            this.all_e = AL;
            this.eye = E;
            this.rnd = new Random(Random_Seed);
            // Drawn at order 80, after components with a lower DrawOrder.
            this.DrawOrder = 80;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            this.mod = this.this_game.Content.Load<Model>("MODEL/jiki/raser/ring/raser_ring");
            this.instancedModel = this.this_game.Content.Load<InstancePipeline.InstancedModel>("MODEL/jiki/raser/ring/raser_ring_in");
            // Selects shader instancing, the path DrawGameObjectsWithShaderInstancing uses, then
            // builds the slot array.
            this.instancedModel.SetInstancingTechnique(InstancePipeline.InstancingTechnique.ShaderInstancing, null);
            this.InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            // Creates 60 slots with none active.
            this.gameObjects = new Light_effect_01_obj[60];
            this.gameObjectCount = 0;
        }

        /// <summary>
        /// r.Y gets a random offset from -180 to 179, since the upper bound of Random.Next is
        /// exclusive. The loop runs only for i = 0, so each call adds at most one effect, and calls
        /// made at the active limit are dropped.
        /// </summary>
        public void set_obj(Vector3 P, float LT, Vector3 V, Vector3 r, Vector3 RS, float slc, float slcv, Vector4 COL)
        {
            if (this.gameObjectCount < this.targetObjectCount)
            {
                Vector4 ang = new Vector4(r.X, r.Y + this.rnd.Next(-180, 180), r.Z, 0f);
                for (float i = 0f; i < 1f; i++)
                {
                    if (this.gameObjectCount < this.targetObjectCount)
                    {
                        this.gameObjects[this.gameObjectCount++].set_obj(P, LT, slc, slcv, V, ang, RS, COL);
                    }
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            // While get_slow(0) is true the effects freeze in place; ef_timer cycles through 0 to
            // 100.
            if (!this.all_e.get_slow(0))
            {
                this.UpdateGameObjects(0f);
                this.ef_timer++;
                if (this.ef_timer > 100)
                {
                    this.ef_timer = 0;
                }
            }
        }

        private void UpdateGameObjects(float dt)
        {
            int i = 0;
            while (i < this.gameObjectCount)
            {
                // When Update(1.5f, eye) returns false the effect ends; i is not advanced, so the
                // effect swapped into slot i is checked in the same pass.
                if (this.gameObjects[i].Update(1.5f, this.eye))
                {
                    i++;
                    continue;
                }
                this.void_obj(i);
            }
            if (this.targetObjectCount < this.gameObjectCount)
            {
                this.gameObjectCount = this.targetObjectCount;
            }
        }

        /// <summary>
        /// Swaps slot i with the last active slot and cuts the count by one, so the dead object
        /// stays in the array for reuse and the order changes. Example: active A, B, C with B
        /// removed gives A, C, with B parked at index 2.
        /// </summary>
        private void void_obj(int i)
        {
            Light_effect_01_obj obj2 = this.gameObjects[i];
            this.gameObjects[i] = this.gameObjects[--this.gameObjectCount];
            this.gameObjects[this.gameObjectCount] = obj2;
        }

        public int get_max()
        {
            return this.gameObjectCount;
        }

        public override void Draw(GameTime gameTime)
        {
            if (this.gameObjectCount >= 1)
            {
                this.DrawGameObjects();
            }
        }

        private void DrawGameObjects()
        {
            // Switches to additive blending with destination One for the rings, then sets
            // InverseSourceAlpha for the components drawn after.
            base.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            this.DrawGameObjectsWithShaderInstancing(1f);
            base.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancePipeline.InstancedModelPart part in this.instancedModel.ModelParts)
            {
                if (this.instanceParam0.Length < part.MaxInstances)
                {
                    this.instanceParam0 = new Vector4[part.MaxInstances];
                    this.instanceParam1 = new Vector4[part.MaxInstances];
                    this.instanceParam2 = new Vector4[part.MaxInstances];
                }
                Effect effect = part.Effect;
                part.Begin(this.eye.get_view(), this.eye.get_projection(), this.eye.get_eye_pos());
                int num2 = 0;
                while (num2 < this.gameObjectCount)
                {
                    // Batches hold at most MaxInstances, and only the first count entries of each
                    // array are rewritten per batch.
                    int count = Math.Min(this.gameObjectCount - num2, part.MaxInstances);
                    for (int i = 0; i < count; i++)
                    {
                        // Params0 holds position and scale, Params1 the rotation axis and angle,
                        // and Params2 the RGBA colour.
                        this.instanceParam0[i].X = this.gameObjects[num2].Position.X;
                        this.instanceParam0[i].Y = this.gameObjects[num2].Position.Y;
                        this.instanceParam0[i].Z = this.gameObjects[num2].Position.Z;
                        this.instanceParam0[i].W = this.gameObjects[num2].Scale * scl;

                        this.instanceParam1[i].X = this.gameObjects[num2].RotateAxis.X;
                        this.instanceParam1[i].Y = this.gameObjects[num2].RotateAxis.Y;
                        this.instanceParam1[i].Z = this.gameObjects[num2].RotateAxis.Z;
                        this.instanceParam1[i].W = this.gameObjects[num2].Rotation;

                        this.instanceParam2[i].X = this.gameObjects[num2].color.X;
                        this.instanceParam2[i].Y = this.gameObjects[num2].color.Y;
                        this.instanceParam2[i].Z = this.gameObjects[num2].color.Z;
                        this.instanceParam2[i].W = this.gameObjects[num2].color.W;
                        num2++;
                    }
                    effect.Parameters["ShaderInstanceParams0"].SetValue(this.instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(this.instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(this.instanceParam2);
                    effect.CommitChanges();
                    part.Draw(count);
                }
                part.End();
            }
        }
    }
}
