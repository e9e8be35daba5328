/*
 * Manages a pool of up to 50 light-effect objects and draws them with additive blending through
 * hardware instancing. Callers add objects with set_obj, and each object's own set_obj initialises
 * it. Each Update advances every live object by the fixed step 1.5 and swap-removes any whose
 * Update returns false. Draw copies every live object's position, scale, rotation and colour into
 * three Vector4 arrays and sends them to each model part's shader in batches no larger than that
 * part's MaxInstances.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using InstancePipeline;


namespace jalvaNex
{
    class jiki_gun_13_effect_01 :  Microsoft.Xna.Framework.DrawableGameComponent
    {
        /// <summary>
        /// The pool accepts at most this many live objects, although the array created in
        /// InitializeGameObjects has MAX (60) slots.
        /// </summary>
        public const int InitialGameObjectCount = 50;
        protected const int MAX = 60;

        EYE_STATE eye;

        /// <summary>
        /// Counts Update calls and wraps back to 0 after passing 100, so after each Update it holds
        /// a value from 0 to 100.
        /// </summary>
        int ef_timer;

        Game this_game;

        int targetObjectCount = InitialGameObjectCount;

        Light_effect_01_obj[] gameObjects;
        /// <summary>
        /// Live objects always occupy slots 0 to gameObjectCount-1. Slots beyond that hold removed
        /// objects that set_obj will reuse.
        /// </summary>
        int gameObjectCount;

        Random rnd;

        Model mod;
        InstancedModel instancedModel;
        /// <summary>
        /// These three arrays are handed to the shader as ShaderInstanceParams0-2. They start at 50
        /// entries and grow in the draw method when a model part allows more instances than that.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];
        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];


        public jiki_gun_13_effect_01(Game game, EYE_STATE E, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;


            rnd = new Random(Random_Seed);

            // Draw order 80 sets when this component draws relative to other drawable components.
            DrawOrder = 80;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Microsoft.Xna.Framework.Graphics.Model>("MODEL/jiki/raser/wave/raser_wave");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/raser/wave/raser_wave_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.HardwareInstancing, null);
            // The pool array is only created here, so set_obj must not be called before
            // LoadContent has run.
            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            gameObjects = new Light_effect_01_obj[MAX];
            gameObjectCount = 0;
        }

        //弾の設定
        public void set_obj(Vector3 P, float LT, Vector3 V, Vector3 r,Vector3 RS, float slc ,float slcv, Vector4 COL)
        {
            if (gameObjectCount < targetObjectCount)
            {
                // Adds a random yaw to r.Y. Random.Next(-180, 180) excludes its upper bound, so
                // the offset ranges from -180 to 179 degrees.
                Vector4 ro = new Vector4(r.X, (r.Y +rnd.Next(-180,180)), r.Z, 0);

                // With n = 1 this loop body runs exactly once per call.
                for (float i = 0, n = 1; i < n; i++)
                {
                    if (gameObjectCount < targetObjectCount)
                    {
                        gameObjects[gameObjectCount++].
                        set_obj(P, LT, slc, slcv, V, ro, RS, COL);
                    }
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Object updates use the constant step 1.5 passed below, not the elapsed time dt.
            UpdateGameObjects(dt);
            ef_timer++;
            if (ef_timer > 100)
            {
                ef_timer = 0;
            }
        }

        private void UpdateGameObjects(float dt)
        {
            // i is advanced only when the object survives. On removal, void_obj moves the last
            // live object into slot i, so that object is updated on this same pass.
            for (int i = 0; i < gameObjectCount; )
            {
                if (gameObjects[i].Update(1.5f, eye))
                {
                    i++;
                }
                else
                {
                    void_obj(i);
                }
            }
            // Keeps the live count from exceeding targetObjectCount.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

        }

        //オブジェクトを一つ消す。gameObjectCountを一つ減らす
        private void void_obj(int i)
        {
            Light_effect_01_obj temp = gameObjects[i];
            // Swap-remove without keeping order. With 3 live objects and i = 0, slot 0 receives
            // the old slot 2, the removed object moves to slot 2, and the count drops to 2.
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = temp;
        }

        public int get_max()
        {
            return (gameObjectCount);
        }

        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1) return;

            DrawGameObjects();
        }

        private void DrawGameObjects()
        {
            // DestinationBlend.One makes the effect additive: colours add onto what is already
            // drawn.
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;

            DrawGameObjectsWithShaderInstancing(1.0f);

            // Puts back the usual alpha blending so that components drawn later are not additive.
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // 一度に処理できるインスタンス数を超えていたら、配列を新たに作る
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }

                Effect effect = part.Effect;
                // Each part receives the eye's view, projection and position once, and then draws
                // every batch before End.
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());
                for (int i = 0; i < gameObjectCount; )
                {
                    // Batch size is whatever remains, capped at the part's limit. For example, 50
                    // objects with MaxInstances 20 draw as batches of 20, 20 and 10.
                    int instanceCount = Math.Min(gameObjectCount - i, part.MaxInstances);

                    for (int j = 0; j < instanceCount; )
                    {
                        // シェーダに情報を渡す
                        instanceParam0[j].X = gameObjects[i].Position.X;
                        instanceParam0[j].Y = gameObjects[i].Position.Y;
                        instanceParam0[j].Z = gameObjects[i].Position.Z;
                        // The W components carry extra data: scale times scl here, the rotation
                        // angle in params1 and alpha in params2.
                        instanceParam0[j].W = gameObjects[i].Scale * scl;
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
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    effect.CommitChanges();
                    // Only the first instanceCount entries are drawn, so entries left over from a
                    // larger earlier batch have no effect.
                    part.Draw(instanceCount);
                }
                part.End();
            }
        }


    }

}
