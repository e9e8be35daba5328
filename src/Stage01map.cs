/*
 * Keeps a pool of map pieces, drives a camera that eases toward target positions, and draws the
 * pieces with shader instancing. Callers add pieces through set_obj, which fills slots from the
 * front of gameObjects. UpdateGameObjects ages the pieces and compacts the active range. Draw
 * packs each piece's position, scale, rotation and color into shader arrays and submits them in
 * batches. Camera state is shared by Update, set_view and the draw path, which passes view,
 * projection and eye_pos to each model part. The pool array and projection are created in
 * LoadContent, so set_obj and drawing depend on it having run.
 */
#region Using Directives

using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using InstancePipeline;

#endregion

namespace jalvaNex
{
    class Stage01map : DrawableGameComponent
    {
        #region Constants

        /// <summary>
        /// Upper bound on active pieces. targetObjectCount starts at this value, and the instance
        /// arrays start at a quarter of it (50 entries) before growing to the model's batch limit.
        /// </summary>
        public const int InitialGameObjectCount = 200;

        /// <summary>
        /// Array capacity of 210, ten slots above the 200-piece cap that set_obj checks.
        /// </summary>
        protected const int MAX = InitialGameObjectCount + 10;

        /// <summary>
        /// Supplies the shake offset that set_view adds to both the camera position and the look-at
        /// point.
        /// </summary>
        EYE_STATE eye;
        Game this_game;
        /// <summary>
        /// Shared effect object that provides the key log read in Update, and the render flag and
        /// render helper used in Draw.
        /// </summary>
        All_effect all_e;

        #endregion

        #region Fields

        private Stage01mapobj[] gameObjects;
        /// <summary>
        /// Number of active pieces; the live ones occupy indices 0 through gameObjectCount-1.
        /// </summary>
        int gameObjectCount;

        System.Random rnd;           //疑似乱数

        private Model mod;
        private InstancedModel instancedModel;

        /// <summary>
        /// Cap checked by set_obj and enforced at the end of UpdateGameObjects.
        /// </summary>
        private int targetObjectCount = InitialGameObjectCount;
        /// <summary>
        /// emissive_timer counts degrees from 0 to 360, and emissive_alfa holds the pulse value
        /// Update derives from it.
        /// </summary>
        float emissive_timer;
        float emissive_alfa;

        // Fields for instancing
        private Vector4[] instanceParam0 = new Vector4[InitialGameObjectCount/4];
        /// <summary>
        /// Per-instance shader data: param0 carries position and scale, param1 the rotation axis
        /// and angle, and param2 the color. DrawGameObjectsWithShaderInstancing replaces all three
        /// with arrays of part.MaxInstances entries when they are shorter.
        /// </summary>
        private Vector4[] instanceParam1 = new Vector4[InitialGameObjectCount/4];
        private Vector4[] instanceParam2 = new Vector4[InitialGameObjectCount/4];
        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];


        #endregion

        #region Camera

        /// <summary>
        /// The projection matrix defining perspective in our scene.
        /// </summary>
        protected Matrix projection = Matrix.Identity;

        /// <summary>
        /// The view matrix defining where our camera is and what it's looking at.
        /// </summary>
        protected Matrix view = Matrix.Identity;

        /// <summary>
        /// Current camera position and look-at point; Update eases them toward target_eye_pos and
        /// target_eye_point.
        /// </summary>
        protected Vector3 eye_pos;
        protected Vector3 eye_point;

        /// <summary>
        /// Driven by key bits in Update. The roll Y component ranges about -10 to 10 in 0.2 steps,
        /// and the X component ranges -25 to 25 in 0.02 steps.
        /// </summary>
        protected Vector3 eye_move;
        protected Vector3 eye_move_roll;

        /// <summary>
        /// Targets and easing factors set through set_target_eye_pos and set_target_eye_point. A
        /// factor of 1 keeps the camera where it is, and 0 snaps it straight to the target.
        /// </summary>
        protected Vector3 target_eye_pos;
        protected float target_eye_pos_K;
        protected Vector3 target_eye_point;
        protected float target_eye_point_K;


        #endregion

        #region Texture

        private Texture2D tex;
        private Texture2D white_tex;


        private SpriteBatch sprite;


        #endregion




        #region Initialization
        /// <summary>
        /// Constructs the map component.
        /// </summary>
        public Stage01map(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            // Seeded generator, so a given Random_Seed reproduces the same sequence.
            this.rnd = new System.Random(Random_Seed);

            // Lower DrawOrder values draw earlier, so this map draws before components with values
            // above 20.
            this.DrawOrder = 20;
        }

        /// <summary>
        /// Called when graphics resources need to be unloaded. Override this method to unload any
        /// game-specific graphics resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {

            // Both models are loaded, but drawing goes through the instanced one, which is
            // switched to shader instancing here.
            this.mod = this_game.Content.Load<Model>("MODEL/MAP/stage_01_map");
            this.instancedModel = this_game.Content.Load<InstancedModel>("MODEL/MAP/stage_01_map_in");
            this.instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

           ///////load///////

            tex           = this_game.Content.Load<Texture2D>("TEX/BG_TEX_1");
            white_tex     = this_game.Content.Load<Texture2D>("TEX/white");

            this.sprite = new SpriteBatch(GraphicsDevice);

            /////////////////

            InitializeGameObjects();

            // The camera starts at the origin with both easing factors at 1, so it stays put until
            // a caller sets a target with a smaller factor.
            eye_pos = new Vector3(0, 0, 0);
            eye_move = new Vector3(0, 0, 0);
            eye_move_roll = new Vector3(0, 0, 0);

            target_eye_pos = eye_pos;
            target_eye_pos_K = 1.0f;
            target_eye_point = Vector3.Zero;
            target_eye_point_K = 1.0f;


            // Runs last because the projection needs the viewport and set_view reads the eye
            // fields set above.
            set_view_projection_def();
        }


        private void InitializeGameObjects()
        {
            // Allocates MAX slots; pieces become active only as set_obj fills them.
            gameObjects = new Stage01mapobj[MAX];


        }

        #endregion

        #region Camera

        public void set_view_projection_def()
        {
            set_view();

            // Uses a 45-degree vertical field of view, an aspect ratio taken from the viewport,
            // and a depth range of 0.1 to 600 units.
            projection = Matrix.CreatePerspectiveFieldOfView(
                        MathHelper.ToRadians(45.0f),
                        GraphicsDevice.Viewport.Width /
                        (float)GraphicsDevice.Viewport.Height,
                        0.1f, 600.0f);
        }

        public void set_view()
        {
            Vector3 cam_up = new Vector3(0.0f, 1f, 0.0f);
            // The look-at point takes only the X and Y of the shake offset, while the camera
            // position takes all three components, so shake slides the camera and its target
            // together sideways and vertically.
            Vector3 eye_point_calc = new Vector3(eye.get_eye_pos_shake().X + eye_point.X, eye.get_eye_pos_shake().Y + eye_point.Y, eye_point.Z);

            view = Matrix.CreateLookAt(eye_pos + eye.get_eye_pos_shake(), eye_point_calc, cam_up);

        }

        /// <summary>
        /// K multiplies the remaining distance once per Update, so values between 0 and 1 give an
        /// exponential approach.
        /// </summary>
        public void set_target_eye_pos(Vector3 EP, float K)
        {
            target_eye_pos = EP;
            target_eye_pos_K = K;
        }
        public void set_target_eye_point(Vector3 EP, float K)
        {
            target_eye_point = EP;
            target_eye_point_K = K;
        }


        #endregion

        #region Update and Draw

        /// <summary>
        /// Updates the emissive pulse and the camera.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // The timer advances half a degree per update and wraps after passing 360, so a cycle
            // takes about 720 updates. The sine is remapped from -1..1 to 0..1 and then halved,
            // leaving emissive_alfa between 0 and 0.5. At 90 degrees it is 0.5, and at 270 degrees
            // it is 0.
            emissive_timer += 0.5f;
            if (emissive_timer > 360f) emissive_timer = 0f;
            emissive_alfa = (float)Math.Sin(MathHelper.ToRadians(emissive_timer));
            emissive_alfa = (emissive_alfa * 0.5f) + 0.5f;
            emissive_alfa *= 0.5f;

            // Easing: new = target + (old - target) * K. With eye_pos.X at 10, a target of 0 and K
            // of 0.9, X goes 10, 9, 8.1 on successive updates.
            eye_pos       -= target_eye_pos;
            eye_pos       *= target_eye_pos_K;
            eye_pos       += target_eye_pos;

            eye_point       -= target_eye_point;
            eye_point       *= target_eye_point_K;
            eye_point       += target_eye_point;


            // Bits 8 and 4 of key log 1 push eye_move_roll.Y and eye_move.X in opposite
            // directions; with both bits set in one frame, the changes roughly cancel. eye_move.X
            // can pass 25 by one step and is set back to 25 on the next update while the key is
            // held.
            if ((all_e.key.get_key_log(1) & 8) == 8)
            {
                if (eye_move_roll.Y < 10f) eye_move_roll.Y += 0.2f;
                
                if (eye_move.X < 25f) eye_move.X += 0.02f;
                else eye_move.X = 25f;
            }
            if ((all_e.key.get_key_log(1) & 4) == 4)
            {
                if (eye_move_roll.Y > -10f) eye_move_roll.Y -= 0.2f;

                if (eye_move.X > -25f) eye_move.X -= 0.02f;
                else eye_move.X = -25f;
            }



            // Rebuilds the view every update, so the eased camera and the current shake appear in
            // the next Draw.
            set_view();


        }

        /// <summary>
        /// When an object's Update returns false, its slot is swapped with the last active one and
        /// the count drops without advancing i, so the moved-in object is checked in the same pass.
        /// With three active and slot 0 expiring, slot 2 moves to 0 and the count becomes 2. Object
        /// order is not preserved.
        /// </summary>
        public void UpdateGameObjects(float dt)
        {
            // Update the particles.
            for (int i = 0; i < gameObjectCount; )
            {
                if (gameObjects[i].Update(dt))
                {
                    // Move on to the next particle.
                    i++;
                }
                else
                {
                    // Final particle in the list is no longer active,
                    // so overwrite it with the particle currently
                    // at the end of the active list.
                    Stage01mapobj temp = gameObjects[i];
                    gameObjects[i] = gameObjects[--gameObjectCount];
                    gameObjects[gameObjectCount] = temp;
                }
            }

            // Trims the active range if the cap is below the count; trimmed objects stay in the
            // array beyond it.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        /// <summary>
        /// Adds one piece at P with scale S, rotation R and rotation step RS, using a fixed 1000f,
        /// zero velocity and an opaque grey color. The loop body runs at most once, and nothing is
        /// added once the cap is reached.
        /// </summary>
        public void set_obj(Vector3 P,float S, Vector4 R,Vector3 RS)
        {
            Vector4 color = new Vector4(0.3f, 0.3f, 0.3f, 1.0f);
            for (float i = 0.0f; i < 1.0f; i += 1.0f)
            {
                if (gameObjectCount >= targetObjectCount) break;
                Vector3 v = Vector3.Zero;
                gameObjects[gameObjectCount++].set_obj(P, 1000f, S, 0f, v, R, RS, color);
            }
        }

        /// <summary>
        /// Draws the map.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // With no pieces, both the render-helper path and its background clears are skipped.
            if (gameObjectCount < 1) return;



            if (all_e.get_render_flg() == true)
            {
                // When the render flag is set, pieces are drawn between the helper's being and end
                // calls over a grey clear with zero alpha. The helper then clears again and draws
                // sprite 0 with a white, full-alpha tint. Otherwise pieces go straight to the
                // current target.
                Vector4 back_color = new Vector4(0.25f, 0.25f, 0.25f, 0f);

                 all_e.render.being(); //レンダリング開始
                 all_e.render.clear(back_color);  //背景クリア
                 DrawGameObjects();  //更新
                 all_e.render.end();  //レンダリング終了

                 all_e.render.clear(back_color);  //背景クリア



                 all_e.render.draw_sprite(0, Vector4.One*1.0f);

            }
            else
            {
                DrawGameObjects();
            }
           


         }


        private void DrawGameObjects()
        {

            // Standard alpha blending with depth testing. Depth testing is switched off again
            // afterwards, so later drawing starts with it disabled.
            GraphicsDevice.RenderState.AlphaBlendEnable = true;
            GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            GraphicsDevice.RenderState.DepthBufferEnable = true;


            // Technique 0 with no scale or alpha change; under technique 0, every model part is
            // drawn whatever its emissive color.
            DrawGameObjectsWithShaderInstancing(0, 1.0f, 1.0f);

            GraphicsDevice.RenderState.DepthBufferEnable = false;

        }

        private void DrawGameObjectsWithShaderInstancing(int tec_num, float scl, float alf)
        {
                
            foreach (InstancedModelPart part in this.instancedModel.ModelParts)
            {
                Effect effect = part.Effect;

                // A part with a zero EmissiveColor is skipped only when the technique is 1.
                Vector3 col = effect.Parameters["EmissiveColor"].GetValueVector3();
                if ((col.Length() != 0f) || (tec_num != 1))
                {

                    // Resize the instance parameter arrays if necessary.
                    if (this.instanceParam0.Length < part.MaxInstances)
                    {
                        // The arrays grow to the part's batch limit, are never shrunk, and are
                        // shared by all parts.
                        this.instanceParam0 = new Vector4[part.MaxInstances];
                        this.instanceParam1 = new Vector4[part.MaxInstances];
                        this.instanceParam2 = new Vector4[part.MaxInstances];
                    }


                    /////////シェーダーパープマネージメント追加
                    part.Begin_tec(view, projection, eye_pos, tec_num);




                    // Draw particles in batches no larger than the hardware limit.
                    for (int i = 0; i < gameObjectCount; i += part.MaxInstances)
                    {
                        // Collect batched positions and colors.
                        int iBatchSize = Math.Min(gameObjectCount - i, part.MaxInstances);

                        // Objects go out in batches of at most MaxInstances: with 130 active and a
                        // limit of 50, batches hold indices 0-49, 50-99 and 100-129. Entries past
                        // iBatchSize keep earlier values, but only iBatchSize instances are
                        // requested from part.Draw.
                        for (int j = 0; j < iBatchSize; j++)
                        {
                            // Set per-instance parameter values.
                            this.instanceParam0[j].X = this.gameObjects[i + j].Position.X;
                            this.instanceParam0[j].Y = this.gameObjects[i + j].Position.Y;
                            this.instanceParam0[j].Z = this.gameObjects[i + j].Position.Z;
                            // W carries scale times scl. param1 packs the rotation axis with the
                            // angle in W, and param2 packs the color with its alpha multiplied by
                            // alf.
                            this.instanceParam0[j].W = this.gameObjects[i + j].Scale * scl;

                            this.instanceParam1[j].X = this.gameObjects[i + j].RotateAxis.X;
                            this.instanceParam1[j].Y = this.gameObjects[i + j].RotateAxis.Y;
                            this.instanceParam1[j].Z = this.gameObjects[i + j].RotateAxis.Z;
                            this.instanceParam1[j].W = this.gameObjects[i + j].Rotation;

                            this.instanceParam2[j].X = this.gameObjects[i + j].color.X;
                            this.instanceParam2[j].Y = this.gameObjects[i + j].color.Y;
                            this.instanceParam2[j].Z = this.gameObjects[i + j].color.Z;
                            this.instanceParam2[j].W = this.gameObjects[i + j].color.W * alf;
                        }
                            // The whole arrays are uploaded for every batch. CommitChanges then
                            // pushes them to the device, because the technique has already begun.
                            effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                            effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                            effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);

                            effect.CommitChanges();  //////ステートの変更をデバイスにコミット



                            // Draw particles.
                            part.Draw(iBatchSize);
                        
                    }
                    /////////シェーダーパープマネージメントのおしまい
                    part.End_tec(tec_num);
                }

            }
        }

        #endregion
    }
}
