/*
 * Defines a particle-like chip record and a drawable arena-map component that renders instanced
 * map objects. CHIP_obj is filled once by set_obj, and each frame its Update fades alpha by the
 * share of life left, changes scale, advances rotation angles, and reports false once the chip
 * shrinks away, leaves the eye's sandbox or runs out of life. STAGE_ARENA_MAP owns a
 * STAGE_ARENA_MAP_BASE child and forwards camera targets to it. Each Update eases its own camera
 * toward those targets and rebuilds the view. Draw packs every active object into three
 * shader-parameter arrays and submits them in batches per model part, either straight to the
 * screen or through all_e.render with a background and the child layer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using InstancePipeline;

namespace jalvaNex {
    public struct CHIP_obj
    {
          public Vector3 Position;
          public float Scale;

          public Vector3 RotateAxis;
          public float Rotation;
          public Vector4 color;

          public Vector3 Velocity;//move
          public Vector3 move_roll;

          private Vector3 RollV;//roll
          private float LifeTime;
          private float LifeTime_def;
          private float scall_vect;
          private float alfa_def;

          /// <summary>
          /// Vertex layout with a Vector2 position at offset 0, a packed color at offset 8 and a
          /// Vector3 texture coordinate at offset 12, all in stream 0.
          /// </summary>
          public static VertexElement[] VertexElements =
            {
                new VertexElement(0, 0, VertexElementFormat.Vector2,
                                  VertexElementMethod.Default,
                                  VertexElementUsage.Position, 0),
                new VertexElement(0, sizeof(float) * 2, VertexElementFormat.Color,
                                  VertexElementMethod.Default, VertexElementUsage.Color, 0),
                new VertexElement(0, sizeof(float)*3, VertexElementFormat.Vector3,
                                  VertexElementMethod.Default,
                                  VertexElementUsage.TextureCoordinate, 0),

            };

        

        /// <summary>
        /// Set all Chip object parameters.
        /// </summary>
        /// <param name="P">Chip position</param>
        /// <param name="LT">Life time</param>
        /// <param name="SC">Scale</param>
        /// <param name="SCV">Scall vector</param> 
        /// <param name="V">Move vector</param>
        /// <param name="R">Rotate angle</param>
        /// <param name="RS">Rotate Vector</param>
        /// <param name="C">Color</param>
        public void set_obj(Vector3 P ,float LT ,float SC ,float SCV,Vector3 V ,Vector4 R ,Vector3 RS ,Vector4 C)
        {
            Position = P;
            Velocity = V;
            // R.X, R.Y and R.Z are degrees turned into radians for the starting angles, R.W is
            // copied as is, and move_roll keeps the unconverted degrees.
            RotateAxis = new Vector3(MathHelper.ToRadians(R.X), MathHelper.ToRadians(R.Y), MathHelper.ToRadians(R.Z));
            Rotation = R.W;
            move_roll = new Vector3(R.X, R.Y, R.Z);
            // RollV is the per-frame angle step in radians that Update adds to RotateAxis.
            RollV = new Vector3(MathHelper.ToRadians(RS.X), MathHelper.ToRadians(RS.Y), MathHelper.ToRadians(RS.Z));
            Scale = SC;
            scall_vect = SCV;
            LifeTime = LT;
            // The starting life is kept so Update can compute the fraction remaining; LT must be
            // nonzero for that ratio to be finite.
            LifeTime_def = LifeTime;
            color = C;
            alfa_def = C.W;

        }
        /// <summary>
        /// Frame update process
        /// </summary>
        /// <param name="k">Coefficient of velocity</param>
        /// <returns>Whether it is capable of displaying</returns>
        public bool Update(float k,EYE_STATE eye)
        {
            // Alpha is set before LifeTime is decremented, so the first frame shows full alpha;
            // with LT 1000 and 250 frames gone, life_T is 0.75 and alpha is alfa_def times 0.75.
            float life_T = (LifeTime / LifeTime_def);
            color.W = alfa_def * life_T;
            // A negative SCV shrinks the chip each frame, and once Scale reaches zero it is
            // dropped before its rotation or life is touched.
            Scale += scall_vect;
            if (Scale <= 0)
            {
                return false;
            }

            RotateAxis.X = FastMath.NormalizeRotation(RotateAxis.X + RollV.X);
            RotateAxis.Y = FastMath.NormalizeRotation(RotateAxis.Y + RollV.Y);
            RotateAxis.Z = FastMath.NormalizeRotation(RotateAxis.Z + RollV.Z);
            LifeTime--;

            // Sandbox indices 0 to 3 act as the right, left, top and bottom limits for the factor
            // k; only X and Y are tested, never Z.
            if (Position.X > eye.get_sand_box(0, k))
            {
                return false;
            }
            if (Position.X < eye.get_sand_box(1, k))
            {
                return false;
            }
            if (Position.Y > eye.get_sand_box(2, k))
            {
                return false;
            }
            if (Position.Y < eye.get_sand_box(3, k))
            {
                return false;
            }
            // With LT 1000, the 1000th call brings LifeTime to 0 and returns false.
            return (LifeTime > 0);
        }

        public static int SizeInBytes
        {
            // Marshal.SizeOf measures the whole struct, private fields included.
            get { return System.Runtime.InteropServices.Marshal.SizeOf(typeof(CHIP_obj)); }
        }
    }

    //------------------------------------
    //GAME MAP
    //------------------------------------
    class STAGE_ARENA_MAP : Microsoft.Xna.Framework.DrawableGameComponent
    {
        public const int InitialGameObjectCount = 200;

        /// <summary>
        /// The array gets 10 slots beyond the 200 that targetObjectCount allows to be active.
        /// </summary>
        protected const int MAX = InitialGameObjectCount + 10;

        EYE_STATE eye;
        Game this_game;

        All_effect all_e;

        Stage01mapobj[] gameObjects;
        /// <summary>
        /// Active objects always occupy indices 0 to gameObjectCount-1.
        /// </summary>
        int gameObjectCount;//DrawしたいObject数
        int targetObjectCount = InitialGameObjectCount;
        Random rnd;

        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];
        

        /// <summary>
        /// Per-instance shader arrays start at 50 entries and are enlarged in
        /// DrawGameObjectsWithShaderInstancing when a part allows more instances.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];

        Model mod;
        protected Matrix projection = Matrix.Identity;
        protected Matrix view = Matrix.Identity;

        InstancedModel instancedModel;

        float emissive_timer = 0;
        float emissive_alfa = 0;

        protected Vector3 eye_pos;
        protected  Vector3 eye_point;
        
        protected Vector3 eye_roll;
        protected Vector3 eye_top;

        /// <summary>
        /// Each target has a factor K that Update uses to ease the current value toward it.
        /// </summary>
        protected Vector3 target_eye_pos;
        protected float target_eye_pos_K;

        protected Vector3 target_eye_point;
        protected float target_eye_point_K;

        Texture2D tex;
        Texture2D white_tex;
        SpriteBatch sprite;

        STAGE_ARENA_MAP_BASE map_base;

        /// <summary>
        /// The child map layer is built from the same seed and added to Components so the game
        /// drives it; one object is then placed at the origin with scale 5 and RS (0, 17, 0).
        /// </summary>
        public STAGE_ARENA_MAP(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new Random(Random_Seed);

            map_base = new STAGE_ARENA_MAP_BASE(game, E, AL, Random_Seed);
            this_game.Components.Add(map_base);
            
            for (int KK = 0; KK < 1; KK++)
            {
                map_base.set_obj(new Vector3(0, 0, 0), 5, new Vector4(0, 0, 0, 0), new Vector3(0, 17, 0));
            }
            
            // DrawOrder 20 sets when this component draws relative to the other components.
            DrawOrder = 20;
        }

        protected override void Dispose(bool disposing)
        {
            // map_base is created by this component, so it is disposed along with it.
            map_base.Dispose();
            base.Dispose(disposing);
        }
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Microsoft.Xna.Framework.Graphics.Model>(@"MODEL/ARENA/MAP/arena_map");
            instancedModel = this_game.Content.Load<InstancedModel>(@"MODEL/ARENA/MAP/arena_map_in");
            // Hardware instancing is chosen before any part is drawn with Begin_tec and Draw.
            instancedModel.SetInstancingTechnique(InstancingTechnique.HardwareInstancing, null);
            tex = this_game.Content.Load<Texture2D>(@"TEX/BG_TEX_1");
            white_tex = this_game.Content.Load<Texture2D>(@"TEX/white");
            sprite = new SpriteBatch(GraphicsDevice);
            




            // Initialize all game objects.
            InitializeGameObjects();

            eye_pos = new Vector3(0, 0, 0);
            // The look offset starts 100 units down negative Z from the eye.
            eye_point = new Vector3(0, 0, -100);

            // Targets equal the current values and K is 1, so Update keeps the camera still until
            // a setter changes them.
            target_eye_pos = eye_pos;
            target_eye_pos_K = 1;

            target_eye_point = Vector3.Zero;
            target_eye_point_K = 1;

            eye_roll = new Vector3(0, 0, 0);
            eye_top = new Vector3(0, 1, 0);
            
            // This runs here because the projection needs GraphicsDevice.Viewport.
            set_view_projection_def();
        }



        private void InitializeGameObjects()
        {
            // Slots are allocated while gameObjectCount stays 0, so nothing is active until
            // set_obj is called.
            gameObjects = new Stage01mapobj[MAX];
            
        }

        public void set_view_projection_def()
        {
            set_view();
            // 45 degree field of view, aspect from the viewport, near plane 0.1 and far plane 600.
            projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f),
                                                        GraphicsDevice.Viewport.Width /
                                                        (float)GraphicsDevice.Viewport.Height,
                                                        0.1f, 600f);
        }
        public void set_view()
        {
            // EYE is the shared base eye position with shake applied.
            Vector3 EYE = eye.get_eye_pos_def_shake();

            Vector3 topEYE = eye_top;
            // The up vector and look offset are turned by eye_roll degrees about X, then Z, then
            // Y; rotations don't commute, so changing this order changes the view.
            topEYE = Vector3.Transform(topEYE, Matrix.CreateRotationX(MathHelper.ToRadians(eye_roll.X)));
            topEYE = Vector3.Transform(topEYE, Matrix.CreateRotationZ(MathHelper.ToRadians(eye_roll.Z)));
            topEYE = Vector3.Transform(topEYE, Matrix.CreateRotationY(MathHelper.ToRadians(eye_roll.Y)));

            Vector3 pointEYE = eye_point;
            pointEYE = Vector3.Transform(pointEYE, Matrix.CreateRotationX(MathHelper.ToRadians(eye_roll.X)));
            pointEYE = Vector3.Transform(pointEYE, Matrix.CreateRotationZ(MathHelper.ToRadians(eye_roll.Z)));
            pointEYE = Vector3.Transform(pointEYE, Matrix.CreateRotationY(MathHelper.ToRadians(eye_roll.Y)));

            // The target's Z comes from the rotated offset alone, without EYE.Z; with no roll and
            // EYE (0,0,50) the target is (0,0,-100).
            Vector3 targetEYE = new Vector3(EYE.X + pointEYE.X, EYE.Y + pointEYE.Y, pointEYE.Z);
            // eye_pos shifts eye and target together, so it moves the camera without turning it.
            view = Matrix.CreateLookAt(eye_pos + EYE, eye_pos + targetEYE, topEYE);
        }

        public void set_target_eye_pos(Vector3 EP,float K)
        {
            target_eye_pos = EP;
            target_eye_pos_K = K;
            // Forwarding keeps the child layer's camera moving with this one.
            map_base.set_target_eye_pos(EP, K);
        }

        public void set_target_eye_point(Vector3 EP, float K)
        {
            target_eye_point = EP;
            target_eye_point_K = K;
            map_base.set_target_eye_point(EP, K);
        }
        

        public override void Update(GameTime gameTime)
        {
            // Half a degree per frame, wrapping after 360, gives a 720-frame cycle.
            emissive_timer += 0.5f;
            if (emissive_timer > 360)
            {
                emissive_timer = 0;
            }


            // The sine is mapped from -1..1 to 0..1 and then halved to 0..0.5; at 90 degrees it
            // gives 0.5 and at 270 degrees it gives 0.
            emissive_alfa = (float)Math.Sin(MathHelper.ToRadians(emissive_timer));
            emissive_alfa = emissive_alfa * 0.5f + 0.5f;
            emissive_alfa = emissive_alfa * 0.5f;


            // This computes target + (eye_pos - target) * K: with eye_pos.X 10, target 0 and K 0.9
            // it becomes 9. K 1 freezes the value and K 0 snaps it to the target.
            eye_pos -= target_eye_pos;
            eye_pos *= target_eye_pos_K;
            eye_pos += target_eye_pos;

            // The eye-point target eases the roll angles that set_view applies, not eye_point
            // itself.
            eye_roll -= target_eye_point;
            eye_roll *= target_eye_point_K;
            eye_roll += target_eye_point;

            set_view();
        }

        /// <summary>
        /// Objects are removed by swapping: a finished object trades places with the last active
        /// one and the count drops, and the index isn't advanced so the swapped-in object is
        /// updated in the same pass. Order isn't kept.
        /// </summary>
        public void UpdateGameObjects(float dt)
        {
            int activeCount = 0;
            while (activeCount < gameObjectCount)
            {


                bool keep = gameObjects[activeCount].Update(dt);

                if (keep)
                {
                    ++activeCount;
                }
                else
                {
                    // Move this object out of the active region...
                    Stage01mapobj tmp = gameObjects[activeCount];
                    gameObjects[activeCount] = gameObjects[--gameObjectCount];
                    gameObjects[gameObjectCount] = tmp;
                }
            }




            // If the cap was lowered, the surplus objects simply become inactive.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }



        }

        /// <summary>
        /// Objects get fixed defaults: life 1000, grey opaque color, no velocity and no scale
        /// change; calls made once targetObjectCount objects are active are ignored.
        /// </summary>
        public void set_obj(Vector3 P, float S, Vector4 R, Vector3 RS)
        {
            Vector3 V = Vector3.Zero;
            float LT = 1000;
            Vector4 C = new Vector4(0.6f, 0.6f, 0.6f, 1f);


            for (float KK = 0; KK < 1; KK++)
            {

                if (gameObjectCount < targetObjectCount)
                {

                    gameObjects[gameObjectCount++].set_obj(P, LT, S, 0, V, R, RS, C);

                }
            }

        }

        
        public override void Draw(GameTime gameTime)
        {
            // With no active objects, neither the render target nor the background is drawn.
            if (gameObjectCount < 1) return;

            if (all_e.get_render_flg())
            {
                // The models are drawn into all_e.render, which is cleared again, then the tinted
                // background and the child layer are drawn, and the render result is drawn last
                // with full color.
                Vector4 COL = new Vector4(0.25f, 0.25f, 0.25f, 0.0f);

                all_e.render.being();
                all_e.render.clear(COL);
                DrawGameObjects();
                all_e.render.end();

                all_e.render.clear(COL);

                
                sprite.Begin();
                sprite.Draw(tex, new Vector2(0, 0), new Color(new Vector4(0.8f, 0.8f, 0.8f, 1.0f)));
                sprite.End();

                map_base.draw_EX();
                
                all_e.render.draw_sprite(0, Vector4.One);
            }
            else
            {
                DrawGameObjects();
            }

            
            
        }

        private void DrawGameObjects()
        {




            // Standard alpha blending with depth testing is set before the instanced draw.
            GraphicsDevice.RenderState.AlphaBlendEnable = true;
            GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            GraphicsDevice.RenderState.DepthBufferEnable = true;



            // Technique 0 with instance scale multiplied by 1.5 and alpha left unchanged.
            DrawGameObjectsWithShaderInstancing(0, 1.5f,1.0f);
            

            

        }

        /// <summary>
        /// Draws all current game objects using shader instancing.
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(int tec_num, float scl,float alf)
        {

            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                Effect effect = part.Effect;

                Vector3 Emi = effect.Parameters["EmissiveColor"].GetValueVector3();
                // Parts with zero emissive color are skipped only for technique 1; with technique
                // 0 every part is drawn.
                if (((Emi.Length() == 0) && (tec_num == 1)))
                {
                }

                else
                {

                    // The arrays only grow, so one batch always fits into them.
                    if (instanceParam0.Length < part.MaxInstances)
                    {
                        instanceParam0 = new Vector4[part.MaxInstances];
                        instanceParam1 = new Vector4[part.MaxInstances];
                        instanceParam2 = new Vector4[part.MaxInstances];
                    }

                    part.Begin_tec(view, projection, eye_pos, tec_num);

                    // i is advanced inside the inner loop; 120 objects with MaxInstances 50 give
                    // batches of 50, 50 and 20. Entries past instanceCount keep older data but are
                    // not drawn.
                    for (int i = 0; i < gameObjectCount; )
                    {
                        int instanceCount =
                            Math.Min(gameObjectCount - i, part.MaxInstances);

                        for (int j = 0; j < instanceCount; ++j)
                        {
                            // Slot 0 holds the position and scaled size, slot 1 holds the three
                            // angles and Rotation, and slot 2 holds the color with alpha scaled by
                            // alf.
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
                            instanceParam2[j].W = gameObjects[i].color.W * alf;

                            ++i;
                        }

                        effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);

                        // CommitChanges pushes the new parameter values to the effect that is
                        // already active before the batch is drawn.
                        effect.CommitChanges();

                        part.Draw(instanceCount);
                    }
                    // End_tec closes the Begin_tec call made for this part with the same technique
                    // number.
                    part.End_tec(tec_num);

                }

            }

        }

    }

  
    }
