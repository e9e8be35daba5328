/*
 * Draws up to 10 instances of one instanced model, each as four stacked copies with shrinking
 * scale and reduced alpha, and owns a camera eased and shaken the same way as the other map
 * component. DrawGameObjects makes two blend passes, and each pass draws every part in two layers
 * that receive their own pair of running timers in place of a rotation axis. Update advances those
 * timers, eases the camera and rebuilds the view. Callers add objects with set_obj, advance them
 * with UpdateGameObjects and draw them with draw_EX, since Draw is empty.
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
    //背景 全体v
    //**********************************************
    class STAGE__MAP_BASE2 : Microsoft.Xna.Framework.DrawableGameComponent
    {
        #region Game Objects
        public const int InitialGameObjectCount = 10;
        /// <summary>
        /// Live-object cap checked by set_obj and enforced again by UpdateGameObjects.
        /// </summary>
        int targetObjectCount = InitialGameObjectCount;

        /// <summary>
        /// 50-entry upload buffers, replaced with larger ones when a part reports a bigger
        /// MaxInstances.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[InitialGameObjectCount*5];
        Vector4[] instanceParam1 = new Vector4[InitialGameObjectCount*5];
        Vector4[] instanceParam2 = new Vector4[InitialGameObjectCount*5];
        #endregion

        EYE_STATE eye;
        /// <summary>
        /// Array length of 20, twice the cap of 10, so set_obj never indexes past the end.
        /// </summary>
        protected const int MAX = 20;  //物体配列限界

        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];
        Game this_game;
        All_effect all_e;

        #region Graphics Objects

        protected Matrix projection = Matrix.Identity;
        protected Matrix view = Matrix.Identity;
        Stage01mapobj[] gameObjects;
        int gameObjectCount;
        Random rnd;

        Microsoft.Xna.Framework.Graphics.Model mod;
        InstancePipeline.InstancedModel instancedModel;
        #endregion

        float emissive_timer;
        float emissive_alfa;

        protected Vector3 eye_pos;   //カメラ
        protected Vector3 eye_point;
        protected Vector3 eye_roll;
        protected Vector3 eye_top;
        protected Vector3 target_eye_pos;
        protected float target_eye_pos_K;
        protected Vector3 target_eye_point;
        protected float target_eye_point_K;
  
        /// <summary>
        /// One entry per draw layer d; uv_timer feeds the Z component and uv_timer2 the X component
        /// of ShaderInstanceParams1.
        /// </summary>
        float[] uv_timer = new float[2];
        float[] uv_timer2 = new float[2];
        public STAGE__MAP_BASE2(Game game,EYE_STATE E,All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new Random(Random_Seed);
            DrawOrder = 20;

            for (int i = 0; i < 2; i++)
            {
                uv_timer[i] = 0;
                uv_timer2[i] = 0;
            }

        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        //モデル読み込み
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Microsoft.Xna.Framework.Graphics.Model>(@"MODEL/MAP/hdbase2/crowd_ef2");
            instancedModel = this_game.Content.Load<InstancePipeline.InstancedModel>(@"MODEL/MAP/hdbase2/crowd_ef2_in");
            instancedModel.SetInstancingTechnique(InstancePipeline.InstancingTechnique.ShaderInstancing, null);
            InitializeGameObjects();

            eye_pos = new Vector3(0, 0, 0);  //カメラ初期化
            // The look direction starts 100 units down -Z from eye_pos; K values of 1 keep the
            // camera still until a target setter is called.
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
        
        public void set_view_projection_def()
        {
            set_view();
            // Builds the projection from the live viewport, so this needs GraphicsDevice and must
            // run in LoadContent or later.
            projection = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45.0f),
                GraphicsDevice.Viewport.Width /
                    (float)GraphicsDevice.Viewport.Height,
                0.1f, 600.0f);
        }
        public void set_view()
        {
            Vector3 Def_shake = eye.get_eye_pos_def_shake();  //揺れを取得
            Vector3 my_eye_top = eye_top;

            // Both the up vector and the look direction are rotated X, then Z, then Y by eye_roll
            // in degrees; changing that order changes the result.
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
            //中間地点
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
        //**********************************
        public override void Update(GameTime gameTime)
        {

            emissive_timer += 0.25f;
            if (emissive_timer > 360) emissive_timer = 0;
            emissive_alfa = (float)Math.Sin(MathHelper.ToRadians(emissive_timer));
            emissive_alfa = emissive_alfa * 0.5f + 0.5f;
            emissive_alfa *= 0.5f;
            
            // Moves eye_pos to target + (eye_pos - target) * K; K of 0.5 halves the gap each
            // update, e.g. 8, 4, 2.
            eye_pos -= target_eye_pos;
            eye_pos *= target_eye_pos_K;
            eye_pos += target_eye_pos;

            // The roll angles, not eye_point, ease toward target_eye_point.
            eye_roll -= target_eye_point;
            eye_roll *= target_eye_point_K;
            eye_roll += target_eye_point;

            for (int i = 0; i < 2; i++)
            {
                // Layer 0 falls by 1 and layer 1 by 1.35 per update; below -1000 they jump up by
                // 2000, e.g. -1000.35 becomes 999.65, so values stay within about -1000 to 1000.
                uv_timer[i] -= 1 + 0.35f * i;
                if (uv_timer[i] < -1000) uv_timer[i] += 2000;
                // Layer 0 rises by 1 and layer 1 falls by 1; a step past either bound subtracts or
                // adds 1000, so 1001 wraps to 1 and -1001 to -1.
                uv_timer2[i] += 1.0f-2.0f*i;
                if (uv_timer2[i] < -1000) uv_timer2[i] += 1000;
                if (uv_timer2[i] > 1000) uv_timer2[i] -= 1000;
            }

            set_view();//カメラロール更新
        }
        public void UpdateGameObjects(float dt)
        {
            // A swapped-in object is examined at the same index before i moves on.
            for (int i = 0; i < gameObjectCount; )
            {
                if (gameObjects[i].Update(dt))
                    i++;
                else
                {
						// Swap dead game objects to end.
                    Stage01mapobj tmp = gameObjects[i];
                    gameObjects[i] = gameObjects[--gameObjectCount];
                    // The dead object stays just past the live count so its slot is reused by
                    // set_obj.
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
            Vector4 col = Vector4.One;

            // Runs exactly once per call, adding at most one object; a call made at the cap adds
            // nothing.
            for (float i_a = 0; i_a < 1; i_a += 1)//一気に生成
            {
                if (gameObjectCount < targetObjectCount)
                {

                    Vector3 Pos=Vector3.Zero;
                    // Refills the next slot in place with white full-alpha color and a zero vector
                    // in the fifth argument.
                    gameObjects[gameObjectCount++].set_obj(
                         P, 1000, S, 0,Pos,R,RS,col);
                }

            }
        }




        //ｴﾌｪｸﾄ関連描画
        public void draw_EX()
        {
            // Skips both blend passes and every render-state change when no objects are live.
            if (gameObjectCount < 1) return;
            DrawGameObjects();
        }
        
        public override void Draw(GameTime gameTime)
        {
        }


        //--------------------------------
        //オブジェクト描画
        //--------------------------------
        private void DrawGameObjects()
        {
            // First pass at full scale and half alpha uses whatever blend state is current.
            DrawGameObjectsWithShaderInstancing(0,1.0f,0.5f);
            // Destination blend One adds the second, 95%-scale, quarter-alpha pass onto what is
            // already drawn.
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(0,0.95f, 0.25f);
            
            GraphicsDevice.RenderState.DepthBufferEnable = false;
            // Depth stays off and blending returns to standard source-alpha over
            // inverse-source-alpha for later draws.
            GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

        }


        private void DrawGameObjectsWithShaderInstancing(
            int tec_num,float scl,float alf)
        {

            foreach (InstancePipeline.InstancedModelPart part in instancedModel.ModelParts)
            {
                Effect effect = part.Effect;
                Vector3 ec = effect.Parameters["EmissiveColor"].GetValueVector3();
                // Parts with zero emissive color are skipped only under technique 1; both calls
                // here pass 0.
                if (ec.Length() == 0 && tec_num == 1) continue;

                // Grows the buffers so a full batch of part.MaxInstances fits.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }
                
                part.Begin_tec(view, projection, eye_pos,  tec_num);

                // Each part is drawn twice per pass, once per timer layer, so the four copies in
                // total have scale factors 1.0, 0.975, 0.95 and 0.925; e.g. an object of Scale 2
                // draws at 2, 1.95, 1.9 and 1.85.
                for (int d = 0; d < 2;d++ )
                {
                    for (int batchStartIndex = 0; batchStartIndex < gameObjectCount;)
                    {
                        // batchEndIndex is a count, the number of instances in this batch, not an
                        // end position; batchStartIndex is advanced by the inner loop.
                        int batchEndIndex = Math.Min(gameObjectCount - batchStartIndex, part.MaxInstances);

                        for (int i = 0; i < batchEndIndex; i++)
                        {
                            instanceParam0[i].X = gameObjects[batchStartIndex].Position.X;
                            instanceParam0[i].Y = gameObjects[batchStartIndex].Position.Y;
                            instanceParam0[i].Z = gameObjects[batchStartIndex].Position.Z;
                            instanceParam0[i].W = gameObjects[batchStartIndex].Scale*(scl-d*0.025f);
                            // The X and Z slots carry this layer's timers instead of a rotation
                            // axis, and Y is always 0.
                            instanceParam1[i].X = uv_timer2[d];
                            instanceParam1[i].Y = 0;
                            instanceParam1[i].Z = uv_timer[d];
                            instanceParam1[i].W = gameObjects[batchStartIndex].Rotation;
                            instanceParam2[i].X = gameObjects[batchStartIndex].color.X;
                            instanceParam2[i].Y = gameObjects[batchStartIndex].color.Y;
                            instanceParam2[i].Z = gameObjects[batchStartIndex].color.Z;
                            instanceParam2[i].W = gameObjects[batchStartIndex].color.W*alf;
                            

                            batchStartIndex++;
                        }

                        // The whole buffers are uploaded even when the batch is smaller than their
                        // length.
                        effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);

                        effect.CommitChanges();
                        // Draws only batchEndIndex instances, so entries left from an earlier,
                        // larger batch are not rendered.
                        part.Draw(batchEndIndex);

                    }
                }
                part.End_tec(tec_num);


            }
        }


    }
     //**********************************************  
}
