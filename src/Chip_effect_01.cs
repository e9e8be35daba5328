namespace jalvaNex {
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using InstancePipeline;
    using System;

    //エネルギーを受けた時に飛び出す部品
    internal class Chip_effect_01 : DrawableGameComponent {
        // This is the number of objects that will be loadedinto the initial scene.
        protected const int InitialGameObjectCount = 500;
        // This is the maximum number of objects in a scene.
        protected const int MAX = InitialGameObjectCount + 10;
        // The objects to be drawn.
        private EYE_STATE eye;
        /// <summary>
        /// Creating Chip_effect_01 does not load the model or the slot array. LoadContent does
        /// that, so set_obj and Draw only work once the component has been initialized.
        /// </summary>
        private Game this_game;
        private CHIP_obj[] gameObjects;
        protected int drop_count = 1;
        // The actual number of objects to be drawn based on the targetObjectCount.
        private int gameObjectCount;
        private int targetObjectCount = InitialGameObjectCount;
        //random
        private Random rnd;
        // The model that's being drawn to represent a GameObject object.
        private Model mod;
        // A friendly version of the GameObject object instancedModel that's been loaded by the content pipeline.
        private InstancedModel instancedModel;
        //エフェクトのパラメーター
        private Vector4[] instanceParam0 = new Vector4[50];
        private Vector4[] instanceParam1 = new Vector4[50];

        // An instance data struct to be sent to the cube instancedModel.
        // This is used when shader instancing is used.
        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];
        /// <summary>
        /// The Random is seeded, so for one seed the spread of every burst is the same on each run.
        /// </summary>
        public Chip_effect_01(Game game, EYE_STATE E, int Random_Seed)
            : base(game) {
            this_game = game;
            eye = E;
            rnd = new Random(Random_Seed);
            DrawOrder = 80;
        }

        //ゲーム終了時。
        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
        }

        // This method is used to load content.  In this case, we load up all of the
        // object classes.
        protected override void LoadContent() {
            // Use the content  pipeline to load up the cube instancedModel.
            mod = this_game.Content.Load<Model>(@"MODEL/CHIP/chip_effect");
            // Use the content pipeline to load up the ShaderInstancedModel instancedModel. We set it  to ApplyInstancing here.
            instancedModel = this_game.Content.Load<InstancedModel>(@"MODEL/CHIP/chip_effect_in");
            // Only shader instancing is used. Drawing packs per-instance values into effect arrays
            // in batches of MaxInstances.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);
            InitializeGameObjects();
        }

        // This method is used to initially load and create the GameObjects object.  This is done for
        // performance optimization.
        private void InitializeGameObjects() {
            // Create the GameObject array with the max allowable.
            gameObjects = new CHIP_obj[MAX];
        }

        /// <summary>
        /// dt is computed but the objects step by a fixed 1 per frame, so their speed follows the
        /// frame rate.
        /// </summary>
        public override void Update(GameTime gameTime) {
            // Get the time that has passed.
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Update all the GameObject objects.
            UpdateGameObjects(dt);
        }

        // This method loops through the active objects and updates them.  When doing so, any objects
        // that are no longer active will be porgramattically removed after the update call.
        // Incactive objects are moved to the end of the list.  The active object counter
        // is also updated.  The update method is simply hooked up to call update on a GameObject object.
        private void UpdateGameObjects(float dt) {
            // gameObjectCount will change in size if the scene changes. Grab the current count.
            for (int i = 0; i < gameObjectCount; ) {
                // Do an updae for an active GameObject object.
                if (gameObjects[i].Update(1f, eye)) {
                    //物理挙動をシェーダーに合わせる。
                    //移動回転を合わせる。
                    Vector3 V = gameObjects[i].Velocity;
                    // move_roll.Z is in degrees here and turns the stored velocity before it is
                    // added to the position.
                    V = Vector3.Transform(V, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));
                    gameObjects[i].Position += V;
                    // These three lines pull move_roll.Z 4% of the way toward 180 each frame. For
                    // example, 0 becomes (0 - 180) * 0.96 + 180 = 7.2.
                    gameObjects[i].move_roll -= new Vector3(0, 0, 180);
                    gameObjects[i].move_roll *= 0.96f;
                    gameObjects[i].move_roll += new Vector3(0, 0, 180);
                    // i only advances for live objects, so an object swapped into slot i is still
                    // updated in the same frame.
                    i++;
                } else {
                    // GameObject is no longer active so remove from the list.
                    // What we are really doing here is moving the inactive object to the end of
                    // the list and switching the gameObjectCount to track the new end of active objects.
                    CHIP_obj temp = gameObjects[i];
                    // This is a swap-remove. The finished slot moves past gameObjectCount and is
                    // reused by the next set_obj, so no allocation is needed. It also changes the
                    // order of the live objects.
                    gameObjects[i] = gameObjects[--gameObjectCount];
                    gameObjects[gameObjectCount] = temp;
                }
            }

            // This determines how many objects are to be drawn.  Sometimes, we want
            // to draw a variable amount of objects based on compare selected physical
            // characteristics such as velocity.  This would then be the target object count
            // and the extra objects would be handled by another object list until
            // they were ready for activation.
            if (targetObjectCount < gameObjectCount) {
                // set_obj never grows past targetObjectCount, so this clamp only matters if the
                // target is lowered.
                gameObjectCount = targetObjectCount;
            }
        }

        //WINのオブジェクトセット
        public void set_obj(Vector3 P, int max1, float lt, float sc, float scv, Vector3 V, Vector4 R, Vector4 COL) {
            // Adds up to max1 parts. Once 500 are live, the extra requests are dropped silently.
            for (float k = 0; k < max1; k++) {
                if (gameObjectCount < targetObjectCount) {
                    // The random Z spread is 360 * [-0.5, 0.5), which is about [-180, 180).
                    Vector3 V2 = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    V2 *= 360;
                    gameObjects[gameObjectCount++].set_obj(P,  lt, sc, scv, V, R, V2, COL);
                }
            }
        }

        // This method runs whenever the game is drawn.  It gathers the information from
        // the managed GameObject array and draws the objects on the screen.
        public override void Draw(GameTime gameTime) {

            // Don't do anything if there aren't any objects to draw!
            if (gameObjectCount < 1) {
                // Skipping the draw also leaves the blend state untouched.
                return;
            }
            DrawGameObjects();
        }


        // This method handles drawing the GameObject objects.
        private void DrawGameObjects() {
            // The first pass is reversed, at 0.8 scale and 0.25 alpha, drawn with whatever blend
            // is current. The second pass is additive at full size. The blend state is then put
            // back to InverseSourceAlpha for components drawn later.
            DrawGameObjectsWithShaderInstancing(-1.0f, 0.8f, 0.25f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1.0f, 1.0f, 1.0f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        // This method handles drawing the GameObject using shader instancing. This takes the
        // instanced objects and sends them down to the shader in a single call. This is the
        // best method to use on hardware where it is supported.
        private void DrawGameObjectsWithShaderInstancing(float rev, float sc,float al) {
            // Start shader instancing.
            foreach (InstancedModelPart part in instancedModel.ModelParts) {
                // The parameter arrays start at 50 and grow to fit the largest part. They never
                // shrink.
                if (instanceParam0.Length < part.MaxInstances) {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                }
                Effect effect = part.Effect;
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());
                effect.Parameters["Reversing"].SetValue(rev);
                // Send down the shader instancing data.
                for (int i = 0; i < gameObjectCount; i += part.MaxInstances) {
                    // The objects are split into batches. For example, 120 objects with
                    // MaxInstances 50 draw as 50, 50 and 20. In a short batch the slots after
                    // `instances` hold values from earlier and are not drawn.
                    int instances = Math.Min(gameObjectCount - i, part.MaxInstances);
                    // Use the cube array as the instance data. We could use a different
                    // array that has completely different instance data from the model.
                    for (int j = 0; j < instances; j++) {
                        instanceParam0[j].X = gameObjects[i + j].Position.X;
                        instanceParam0[j].Y = gameObjects[i + j].Position.Y;
                        // Position Z is not sent for parts. The Z slot carries the rotation angle
                        // from RotateAxis.Z.
                        instanceParam0[j].Z = gameObjects[i + j].RotateAxis.Z;
                        instanceParam0[j].W = gameObjects[i + j].Scale * sc;
                        instanceParam1[j].X = gameObjects[i + j].color.X;
                        instanceParam1[j].Y = gameObjects[i + j].color.Y;
                        instanceParam1[j].Z = gameObjects[i + j].color.Z;
                        // al scales only alpha, so the pass factor multiplies each part's own
                        // alpha.
                        instanceParam1[j].W = gameObjects[i + j].color.W * al;
                    }
                    // Set the values to the parameters and submit the draw call.
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);

                    effect.CommitChanges();
                    part.Draw(instances);
                }
                // Stop the instancing.
                part.End();
            }
        }
        public int get_gameObjectCount() {
            return gameObjectCount;
        }
    }
}
