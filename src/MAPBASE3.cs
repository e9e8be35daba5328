/*
 * Draws a stage's instanced base-map model and runs its own camera. LoadContent loads the model,
 * switches it to shader instancing, allocates the object pool and builds the default view and
 * projection. Each Update advances the wave and emissive timers, eases the camera position and
 * roll toward the targets given to set_target_eye_pos and set_target_eye_point, and rebuilds the
 * view. Objects added with set_obj live in the first gameObjectCount pool slots. They appear on
 * screen only when draw_EX is called, because Draw is empty.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using InstancePipeline;

namespace jalvaNex
{
    class MAPBASE3 : Microsoft.Xna.Framework.DrawableGameComponent
    {
        public const int InitialGameObjectCount = 200;
        /// <summary>
        /// Pool size is ten slots above targetObjectCount; only the first gameObjectCount entries
        /// are live, and the rest are spare.
        /// </summary>
        protected const int MAX = InitialGameObjectCount + 10;

        EYE_STATE eye;
        Game this_game;
        All_effect all_e;
        
        Stage01mapobj[] gameObjects;
		int gameObjectCount = 0;
        int targetObjectCount = InitialGameObjectCount;
        Random rnd;

        Model mod;//map
        InstancedModel instancedModel;//map

        /// <summary>
        /// Per-instance shader constant arrays, reused for every batch; the draw pass grows them to
        /// a part's MaxInstances, so 50 is only the starting length.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];

        float emissive_timer;
        float emissive_alfa;

        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        // parameters
        protected Matrix projection = Matrix.Identity;
        protected Matrix view = Matrix.Identity;
        protected Vector3 eye_pos;
        protected Vector3 eye_point;
        protected Vector3 eye_roll;
        protected Vector3 eye_top;

        protected Vector3 target_eye_pos;
        protected float target_eye_pos_K;

        protected Vector3 target_eye_point;
        protected float target_eye_point_K;
        float wave_timer;
        float wave_timer2;



        /// <summary>
        /// DrawOrder only orders the empty Draw override; the map becomes visible through draw_EX
        /// instead.
        /// </summary>
        public MAPBASE3(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new Random(Random_Seed);
            DrawOrder = 20;
        }



        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>(@"MODEL/MAP/st3/base/map_base");
            instancedModel = this_game.Content.Load<InstancedModel>(@"MODEL/MAP/st3/base/map_base_in");

            // With shader instancing, per-object data reaches the GPU through the
            // ShaderInstanceParams arrays filled in DrawGameObjectsWithShaderInstancing.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);
            InitializeGameObjects();
            eye_pos = new Vector3(0, 0, 0);
            eye_point = new Vector3(0, 0, -100);
            target_eye_pos = eye_pos;
            // A factor of 1 makes the easing in Update keep eye_pos unchanged, so the camera stays
            // put until a caller supplies a smaller factor.
            target_eye_pos_K = 1;
            target_eye_point = Vector3.Zero;
            target_eye_point_K = 1;
            eye_roll = new Vector3(0, 0, 0);
            eye_top = new Vector3(0, 1, 0);

            set_view_projection_def();
        }
        #region game函数
        void InitializeGameObjects()
        {
            // Allocates the slot array only; gameObjectCount and targetObjectCount keep their
            // field values.
            gameObjects = new Stage01mapobj[MAX];
		}
        public void set_view_projection_def()
        {
            set_view();
            // 45 degree vertical field of view with the viewport's aspect ratio; geometry nearer
            // than 0.1 or beyond 600 units is clipped.
            projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f),
                                                            GraphicsDevice.Viewport.Width / (float)GraphicsDevice.Viewport.Height,
                                                            0.1f,
                                                            600.0f);
        }
        public void set_view()
        {
            // The up vector and the look offset go through the same rotations from eye_roll
            // (degrees, applied X, then Z, then Y), so the up vector turns with the view
            // direction.
            Vector3 roottop = eye_top;
            roottop = Vector3.Transform(roottop, Matrix.CreateRotationX(MathHelper.ToRadians(eye_roll.X)));
            roottop = Vector3.Transform(roottop, Matrix.CreateRotationZ(MathHelper.ToRadians(eye_roll.Z)));
            roottop = Vector3.Transform(roottop, Matrix.CreateRotationY(MathHelper.ToRadians(eye_roll.Y)));

            Vector3 roottarget = eye_point;
            roottarget = Vector3.Transform(roottarget, Matrix.CreateRotationX(MathHelper.ToRadians(eye_roll.X)));
            roottarget = Vector3.Transform(roottarget, Matrix.CreateRotationZ(MathHelper.ToRadians(eye_roll.Z)));
            roottarget = Vector3.Transform(roottarget, Matrix.CreateRotationY(MathHelper.ToRadians(eye_roll.Y)));

            // The shake offset moves the camera position on all three axes but the look target
            // only on X and Y, so a Z shake moves the eye without moving the target.
            Vector3 roottargetAD = new Vector3(eye.get_eye_pos_def_shake().X + roottarget.X, eye.get_eye_pos_def_shake().Y + roottarget.Y, roottarget.Z);

            view = Matrix.CreateLookAt(eye_pos + eye.get_eye_pos_def_shake(), eye_pos + roottargetAD, roottop);
        }
        /// <summary>
        /// K is the share of the remaining distance kept on each Update: 0 snaps straight to EP,
        /// and 1 never moves.
        /// </summary>
        public void set_target_eye_pos(Vector3 EP, float K)
        {
            target_eye_pos = EP;
            target_eye_pos_K = K;
        }
        /// <summary>
        /// This target eases eye_roll, the rotation set_view applies, not eye_point.
        /// </summary>
        public void set_target_eye_point(Vector3 EP, float K)
        {
            target_eye_point = EP;
            target_eye_point_K = K;
        }

        public override void Update(GameTime gameTime)
		{
            // Advances half a degree per frame; the sine phase restarts after passing 360.
            emissive_timer += 0.5f;
            if (emissive_timer > 360)
            {
                emissive_timer = 0;
            }
            // Wave phases in degrees, 4 and 0.5 per frame, both wrapped at 1440; the draw pass
            // converts them to radians for the shader.
            wave_timer += 4.0f;
            wave_timer %= 360 * 4;
            wave_timer2 += 0.5f;
            wave_timer2 %= 360 * 4;
            // Maps the sine into the 0 to 0.5 range: at 90 degrees, sin = 1, giving (1 * 0.5 +
            // 0.5) * 0.5 = 0.5; at 270 degrees it is 0.
            emissive_alfa = (float)Math.Sin(MathHelper.ToRadians(emissive_timer));
            emissive_alfa = emissive_alfa * 0.5f + 0.5f;
            emissive_alfa *= 0.5f;

            // Computes target + (current - target) * K. Example: eye_pos 0, target 10, K 0.9 gives
            // (0 - 10) * 0.9 + 10 = 1, so each frame closes 10% of the gap.
            eye_pos -= target_eye_pos;
            eye_pos *= target_eye_pos_K;
            eye_pos += target_eye_pos;

            eye_roll -= target_eye_point;
            eye_roll *= target_eye_point_K;
            eye_roll += target_eye_point;

            set_view();
        }
        public void UpdateGameObjects(float dt)
        {
			// Swap-remove: a finished object swaps with the last live one and the count drops, and
			// i stays put so the swapped-in object is checked next; pool order is not kept.
			for (int i = 0; i < gameObjectCount; )
			{
			    if (gameObjects[i].Update(dt))
			    {
			        i++;
			    }
			    else
			    {
				    Stage01mapobj tmp = gameObjects[i];
				    gameObjects[i] = gameObjects[--gameObjectCount];
				    gameObjects[gameObjectCount] = tmp;
				}
			}
			// Trims the live count if targetObjectCount was lowered below it.
			if (targetObjectCount < gameObjectCount)
			{
				gameObjectCount = targetObjectCount;
			}
		}
        /// <summary>
        /// Appends one object (the j loop runs once) with a fixed colour and zero movement; when
        /// the pool is at targetObjectCount the call adds nothing.
        /// </summary>
        public void set_obj(Vector3 P, float S, Vector4 R, Vector3 RS)
        {

            Vector4 colorX = new Vector4(0.5f, 1, 1, 0.25f);

            for (float j = 0; j < 1; j++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 move_vec;
                    move_vec = Vector3.Zero;
                    gameObjects[gameObjectCount++].set_obj(P, 1000, S, 0, move_vec, R, RS, colorX);
                }
            }
        }

        /// <summary>
        /// The only drawing path for this component; with no live objects nothing is drawn.
        /// </summary>
        public void draw_EX()
        {
            if (gameObjectCount < 1)
                return;

            DrawGameObjects();

        }
        public override void Draw(GameTime gameTime)
        {
        }

        private void DrawGameObjects()
        {
            // Two passes of the same objects: the second shifts the shader wave phase by 45
            // degrees and lifts each instance 0.45 on Z.
            DrawGameObjectsWithShaderInstancing(0, 1.0f, 1.0f, 0);
            DrawGameObjectsWithShaderInstancing(0, 1.0f, 1.0f, 45);
            // Depth testing stays disabled after this returns, so later drawing in the frame runs
            // without it unless something re-enables it.
            this.GraphicsDevice.RenderState.DepthBufferEnable = false;
        }
        private void DrawGameObjectsWithShaderInstancing(int tec_num, float scl, float alf, float lt)
        {
            foreach (InstancedModelPart instancedModelPart in instancedModel.ModelParts)
            {
                Effect effect = instancedModelPart.Effect;
                // A part is skipped only when its EmissiveColor is zero and tec_num is 1; the
                // calls in this class pass 0, so every part is drawn.
                Vector3 emissi = effect.Parameters["EmissiveColor"].GetValueVector3();
                effect.Parameters["timer"].SetValue(MathHelper.ToRadians(wave_timer + lt));
                effect.Parameters["timer2"].SetValue(MathHelper.ToRadians(wave_timer2 + lt));

                if (emissi.Length() == 0 && tec_num == 1)
                {

                }
                else
                {
                    // Grows all three arrays together so they can always hold one full batch.
                    if (instanceParam0.Length < instancedModelPart.MaxInstances)
                    {
                        instanceParam0 = new Vector4[instancedModelPart.MaxInstances];
                        instanceParam1 = new Vector4[instancedModelPart.MaxInstances];
                        instanceParam2 = new Vector4[instancedModelPart.MaxInstances];
                    }
                    instancedModelPart.Begin_tec(view, projection, eye_pos, tec_num);

                    // Batch instances when the MaxInstances is lower than the instances count.
                    for (int currentInstancesCount = 0; currentInstancesCount < gameObjectCount; )
                    {
                        // Batches of at most MaxInstances: 120 objects with MaxInstances 50 draw
                        // as 50, 50 and 20.
                        int instancesCount = Math.Min(gameObjectCount - currentInstancesCount, instancedModelPart.MaxInstances);
                        for (int i = 0; i < instancesCount; i++)
                        {
                            instanceParam0[i].X = gameObjects[currentInstancesCount].Position.X;
                            instanceParam0[i].Y = gameObjects[currentInstancesCount].Position.Y;
                            instanceParam0[i].Z = gameObjects[currentInstancesCount].Position.Z + lt * 0.01f;
                            instanceParam0[i].W = gameObjects[currentInstancesCount].Scale * scl;

                            instanceParam1[i].X = gameObjects[currentInstancesCount].RotateAxis.X;
                            // Y carries wave_timer2 in raw degrees instead of the object's
                            // RotateAxis.Y.
                            instanceParam1[i].Y = wave_timer2;
                            instanceParam1[i].Z = gameObjects[currentInstancesCount].RotateAxis.Z;
                            instanceParam1[i].W = gameObjects[currentInstancesCount].Rotation;

                            instanceParam2[i].X = gameObjects[currentInstancesCount].color.X;
                            instanceParam2[i].Y = gameObjects[currentInstancesCount].color.Y;
                            instanceParam2[i].Z = gameObjects[currentInstancesCount].color.Z;
                            instanceParam2[i].W = gameObjects[currentInstancesCount].color.W * alf;

                            currentInstancesCount++;
                        }

                        // The whole arrays are uploaded; entries past instancesCount hold the
                        // previous batch's data but are not drawn.
                        effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                        effect.CommitChanges();
                        instancedModelPart.Draw(instancesCount);
                    }
                    instancedModelPart.End_tec(tec_num);
                }
            }
        }
        #endregion
    }
}
