/*
 * Renders up to 100 instances of one instanced model and owns the camera they are drawn with.
 * LoadContent loads the models, allocates the object array and seeds the camera fields before
 * building the matrices, because set_view reads those fields. Callers add objects with set_obj,
 * advance them with UpdateGameObjects and draw them with draw_EX, since the component's own Draw
 * is empty. Update eases the camera position and roll toward the targets given to
 * set_target_eye_pos and set_target_eye_point, then rebuilds the view with the shake offset from
 * the shared EYE_STATE.
 */
#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#endregion

namespace jalvaNex
{
    //**********************************************
    //背景
    //**********************************************
    class MAPBASE : Microsoft.Xna.Framework.DrawableGameComponent
    {

        #region Game Objects
        public const int InitialGameObjectCount = 100;
        /// <summary>
        /// Cap on live objects: set_obj refuses to add past it and UpdateGameObjects trims
        /// gameObjectCount down to it.
        /// </summary>
        int targetObjectCount=100;

        /// <summary>
        /// Per-batch upload buffers for the shader; they start at 50 entries and are regrown to a
        /// part's MaxInstances when that is larger.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];
        #endregion

        EYE_STATE eye;
        /// <summary>
        /// Length of gameObjects; at 110 it exceeds targetObjectCount, so every slot set_obj can
        /// reach is in range.
        /// </summary>
        protected const int MAX = InitialGameObjectCount + 10;

        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];
        Game this_game;
        All_effect all_e;

        #region Graphics Objects

        protected Matrix projection = Matrix.Identity;
        protected Matrix view = Matrix.Identity;
        /// <summary>
        /// Slots 0 to gameObjectCount-1 are live; slots past the count hold dead objects whose
        /// slots set_obj reuses in place.
        /// </summary>
        Stage01mapobj[] gameObjects;
        int gameObjectCount;
        Random rnd;

        Microsoft.Xna.Framework.Graphics.Model mod;
        InstancePipeline.InstancedModel instancedModel;
        #endregion

        float emissive_timer;
        float emissive_alfa;

        protected Vector3 eye_pos;
        protected Vector3 eye_point;
        protected Vector3 eye_roll;
        protected Vector3 eye_top;
        /// <summary>
        /// Targets for Update's easing; each K is the share of the remaining distance kept per
        /// update, so 1 freezes the value and 0 snaps it to the target.
        /// </summary>
        protected Vector3 target_eye_pos;
        protected float target_eye_pos_K;
        protected Vector3 target_eye_point;
        protected float target_eye_point_K;
  

        public MAPBASE(Game game,EYE_STATE E,All_effect AL, int Random_Seed)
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
        //モデル読み込み
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Microsoft.Xna.Framework.Graphics.Model>(@"MODEL/MAP/base/map_base");
            instancedModel = this_game.Content.Load<InstancePipeline.InstancedModel>(@"MODEL/MAP/base/map_base_in");
            // Selects shader instancing, the technique that the instance parameter uploads in
            // DrawGameObjectsWithShaderInstancing feed.
            instancedModel.SetInstancingTechnique(InstancePipeline.InstancingTechnique.ShaderInstancing, null);
            InitializeGameObjects();
            
            eye_pos = new Vector3(0, 0, 0);
            // eye_point is the look direction relative to eye_pos, 100 units down -Z; the targets
            // start equal to the current values with K at 1, so the camera holds still until a
            // setter is called.
            eye_point = new Vector3(0, 0, -100);

            target_eye_pos = eye_pos;
            target_eye_pos_K = 1;
            target_eye_point = Vector3.Zero;
            target_eye_point_K = 1;
            eye_roll = new Vector3(0, 0, 0);
            eye_top = new Vector3(0, 1, 0);

            set_view_projection_def();

        }
        
        private void InitializeGameObjects()
        {
            gameObjects = new Stage01mapobj[MAX];
        }
        // カメラ設定
        public void set_view_projection_def()
        {
            set_view();
            // 45-degree vertical field of view, aspect ratio from the current viewport and clip
            // planes from 0.1 to 600; this needs GraphicsDevice, so it runs only once the device
            // exists.
            projection = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45.0f),
                GraphicsDevice.Viewport.Width /
                    (float)GraphicsDevice.Viewport.Height,
                0.1f, 600.0f);
        }
        public void set_view()
        {
            Vector3 Def_shake = eye.get_eye_pos_def_shake();

            Vector3 my_eye_top = eye_top;

            // The up vector and the look direction are rotated by the same roll angles in degrees,
            // X then Z then Y; the order matters because rotations do not commute.
            my_eye_top = Vector3.Transform(my_eye_top,
                Matrix.CreateRotationX(MathHelper.ToRadians(eye_roll.X)));
            my_eye_top = Vector3.Transform(my_eye_top,
                Matrix.CreateRotationZ(MathHelper.ToRadians(eye_roll.Z)));
            my_eye_top = Vector3.Transform(my_eye_top,
                Matrix.CreateRotationY(MathHelper.ToRadians(eye_roll.Y)));

            Vector3 z_point = eye_point;
            z_point = Vector3.Transform(z_point,
                Matrix.CreateRotationX(MathHelper.ToRadians(eye_roll.X)));
            z_point = Vector3.Transform(z_point,
                Matrix.CreateRotationZ(MathHelper.ToRadians(eye_roll.Z)));
            z_point = Vector3.Transform(z_point,
                Matrix.CreateRotationY(MathHelper.ToRadians(eye_roll.Y)));

            // Only the X and Y of the shake go into the target, while the position gets all three,
            // so an XY shake moves eye and target together; e.g. no roll, eye_point (0,0,-100) and
            // shake (2,1,0) look from eye_pos+(2,1,0) toward eye_pos+(2,1,-100).
            Vector3 Z_CP = new Vector3(Def_shake.X + z_point.X, Def_shake.Y + z_point.Y, z_point.Z);

            view = Matrix.CreateLookAt(
                eye_pos + Def_shake, eye_pos + Z_CP, my_eye_top);



        }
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

        public override void Update(GameTime gameTime)
        {

            emissive_timer +=0.5f;
            if (emissive_timer > 360) emissive_timer = 0;
            emissive_alfa = (float)Math.Sin(MathHelper.ToRadians(emissive_timer));
            emissive_alfa = emissive_alfa * 0.5f + 0.5f;
            emissive_alfa *= 0.5f;
            
            // Computes target + (eye_pos - target) * K; e.g. easing X from 10 toward 0 with K 0.9
            // gives 9, then 8.1, then 7.29.
            eye_pos -= target_eye_pos;
            eye_pos *= target_eye_pos_K;
            eye_pos += target_eye_pos;

            // eye_roll, not eye_point, is eased toward target_eye_point, so that target holds roll
            // angles in degrees.
            eye_roll -= target_eye_point;
            eye_roll *= target_eye_point_K;
            eye_roll += target_eye_point;

            // The view is rebuilt on every update so that shake and the eased values take effect
            // each frame.
            set_view();
        }

        public void UpdateGameObjects(float dt)
        {
            // i is not advanced after a swap, so the object moved into slot i is updated in the
            // same pass.
            for (int i = 0; i < gameObjectCount; )
            {
                if (gameObjects[i].Update(dt))
                    i++;
                else
                {
						// Swap dead game objects to end.
                    Stage01mapobj tmp = gameObjects[i];
                    gameObjects[i] = gameObjects[--gameObjectCount];
                    // The dead object is parked just past the live range, where the next set_obj
                    // call reuses that slot.
                    gameObjects[gameObjectCount] = tmp;
                }
            }
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }
        public void set_obj(Vector3 P,float S,Vector4 R,Vector3 RS)
        {
            Vector4 col = new Vector4(0.3f, 0.2f, 0.2f,1);
            // The body runs once, adding one object per call; when the count has reached
            // targetObjectCount the request is dropped without notice.
            for (float i_a = 0; i_a < 1; i_a += 1)
            {
                if (gameObjectCount < targetObjectCount)
                {

                    Vector3 move_vec=Vector3.Zero;
                    // Reuses the next slot in place, passing the fixed color (0.3,0.2,0.2,1) and a
                    // zero vector as the move argument.
                    gameObjects[gameObjectCount++].set_obj(
                         P, 1000, S, 0,move_vec,R,RS,col);
                }

            }
        }




        //ｴﾌｪｸﾄ関連描画
        public void draw_EX()
        {
            // With no live objects nothing is drawn and the depth state is left unchanged.
            if (gameObjectCount < 1) return;
            DrawGameObjects();
        }
        public override void Draw(GameTime gameTime)
        {
        }
        //オブジェクト描画
        private void DrawGameObjects()
        {
            DrawGameObjectsWithShaderInstancing(0, 1.0f, 1.0f);

            // Depth testing stays off for whatever draws after these objects.
            GraphicsDevice.RenderState.DepthBufferEnable = false;

            

        }


        private void DrawGameObjectsWithShaderInstancing(
            int tec_num,float scl,float alf)
        {
            foreach (InstancePipeline.InstancedModelPart part in instancedModel.ModelParts)
            {
                Effect effect = part.Effect;
                Vector3 ec = effect.Parameters["EmissiveColor"].GetValueVector3();
                // Under technique 1 a part with zero emissive color is skipped; technique 0, the
                // only one passed here, draws every part.
                if (ec.Length() == 0 && tec_num == 1) continue;

                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }
                
                part.Begin_tec(view, projection, eye_pos,  tec_num);

                // Objects go out in batches of at most MaxInstances; e.g. 100 live objects with
                // MaxInstances 60 give batches of 60 and 40. batchStartIndex advances in the inner
                // loop, not in this header.
                for (int batchStartIndex = 0; batchStartIndex < gameObjectCount; )
                {
                    int batchSize = Math.Min(gameObjectCount - batchStartIndex, part.MaxInstances);
                    
                    for (int i = 0; i < batchSize; i++)
                    {
                        // Each instance packs position and scaled size into params0, rotation axis
                        // and angle into params1, and color with alpha multiplied by alf into
                        // params2.
                        instanceParam0[i].X = gameObjects[batchStartIndex].Position.X;
                        instanceParam0[i].Y = gameObjects[batchStartIndex].Position.Y;
                        instanceParam0[i].Z = gameObjects[batchStartIndex].Position.Z;
                        instanceParam0[i].W = gameObjects[batchStartIndex].Scale*scl;
                        instanceParam1[i].X = gameObjects[batchStartIndex].RotateAxis.X;
                        instanceParam1[i].Y = gameObjects[batchStartIndex].RotateAxis.Y;
                        instanceParam1[i].Z = gameObjects[batchStartIndex].RotateAxis.Z;
                        instanceParam1[i].W = gameObjects[batchStartIndex].Rotation;
                        instanceParam2[i].X = gameObjects[batchStartIndex].color.X;
                        instanceParam2[i].Y = gameObjects[batchStartIndex].color.Y;
                        instanceParam2[i].Z = gameObjects[batchStartIndex].color.Z;
                        instanceParam2[i].W = gameObjects[batchStartIndex].color.W*alf;
                        
                        batchStartIndex++;
                    }

                    // The whole arrays are uploaded. Stale entries past batchSize are not
                    // drawn.
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    
                    // Pushes the new parameter values to the device inside the technique already
                    // begun, before the batch is drawn.
                    effect.CommitChanges();
                    part.Draw(batchSize);
                }
                part.End_tec(tec_num);


            }
        }


    }
    //**********************************************     

}
