/*
 * Draws a set of instanced background crowd effects with its own camera, which is separate from
 * the shared EYE_STATE view apart from the shaken eye position it reads. Update eases the camera
 * position and roll toward their targets, advances an emissive angle and two UV scroll timers, and
 * rebuilds the view, but it does not advance the objects; UpdateGameObjects does that when called.
 * Draw is empty, so the objects render only through draw_EX, which draws them in two passes with
 * different scale, alpha and blend, each pass made of two counter-rotating layers.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using InstancePipeline;


namespace jalvaNex
{
    class STAGE_ARENA_MAP_BASE : Microsoft.Xna.Framework.DrawableGameComponent
    {
        /// <summary>
        /// Spawn cap; MAX adds 10 spare array slots.
        /// </summary>
        public const int InitialGameObjectCount = 200;
        protected const int MAX = InitialGameObjectCount + 10;

        private EYE_STATE eye = null;

        private Game this_game;
        private All_effect all_e;

        /// <summary>
        /// Live objects fill indices 0 to gameObjectCount-1.
        /// </summary>
        private Stage01mapobj[] gameObjects;
        private int gameObjectCount = 0;
        private int targetObjectCount = InitialGameObjectCount;

        private System.Random rnd;

        private Microsoft.Xna.Framework.Graphics.Model mod;
        private InstancedModel instancedModel;

        /// <summary>
        /// emissive_timer is an angle in degrees that drives layer rotation in the draw;
        /// emissive_alfa is derived from it on each Update.
        /// </summary>
        private float emissive_timer = 0.0f;
        private float emissive_alfa = 0.0f;

        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];

        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        protected Vector3 eye_pos;
        protected Vector3 eye_point;
        protected Vector3 eye_roll;
        protected Vector3 eye_top;

        /// <summary>
        /// Easing targets: each Update moves eye_pos toward target_eye_pos and eye_roll toward
        /// target_eye_point, keeping a fraction K of the remaining gap.
        /// </summary>
        protected Vector3 target_eye_pos;
        protected float target_eye_pos_K;
        protected Vector3 target_eye_point;
        protected float target_eye_point_K;

        protected Matrix projection = Matrix.Identity;
        protected Matrix view = Matrix.Identity;

        /// <summary>
        /// Scroll offsets for the two draw layers.
        /// </summary>
        private float[] uv_timer = new float[2];

        public STAGE_ARENA_MAP_BASE(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;

            all_e = AL;

            rnd = new System.Random(Random_Seed);

            this.DrawOrder = 20;

            for (int i = 0; i < 2; i++)
            {
                uv_timer[i] = 0;
            }
        }

        protected override void Dispose(Boolean disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Loads the models, enables hardware instancing, allocates the pool and resets the camera
        /// to look down -Z with no roll; easing factors of 1 keep the camera still until new
        /// targets are set.
        /// </summary>
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Microsoft.Xna.Framework.Graphics.Model>("MODEL/MAP/hdbase/crowd_ef");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/MAP/hdbase/crowd_ef_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.HardwareInstancing, null);

            InitializeGameObjects();

            eye_pos = new Vector3(0, 0, 0);
            eye_point = new Vector3(0, 0, -100);

            target_eye_pos = eye_pos;
            target_eye_pos_K = 1.0f;
            target_eye_point = Vector3.Zero;
            target_eye_point_K = 1.0f;

            eye_roll = new Vector3(0, 0, 0);
            eye_top = new Vector3(0, 1, 0);

            set_view_projection_def();
        }

        private void InitializeGameObjects()
        {
            gameObjects = new Stage01mapobj[MAX];
        }

        /// <summary>
        /// Perspective projection with a 45 degree field of view, the viewport aspect ratio, near
        /// plane 0.1 and far plane 600.
        /// </summary>
        public void set_view_projection_def()
        {
            set_view();
            projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f),
            GraphicsDevice.Viewport.Width / (float)GraphicsDevice.Viewport.Height, 0.1f, 600.0f);
        }

        /// <summary>
        /// Builds the view from the shaken eye position a plus eye_pos. The up vector and the look
        /// offset are rotated by eye_roll around X, then Z, then Y, in degrees. The look point
        /// keeps a's X and Y but not its Z, so with no roll and a = (1,2,5) the camera at
        /// eye_pos+(1,2,5) looks at eye_pos+(1,2,-100).
        /// </summary>
        public void set_view()
        {
            Vector3 a = eye.get_eye_pos_def_shake();

            Vector3 eye_top_ = eye_top;
            eye_top_ = Vector3.Transform(eye_top_, Matrix.CreateRotationX(MathHelper.ToRadians(eye_roll.X)));
            eye_top_ = Vector3.Transform(eye_top_, Matrix.CreateRotationZ(MathHelper.ToRadians(eye_roll.Z)));
            eye_top_ = Vector3.Transform(eye_top_, Matrix.CreateRotationY(MathHelper.ToRadians(eye_roll.Y)));

            Vector3 eye_point_ = eye_point;
            eye_point_ = Vector3.Transform(eye_point_, Matrix.CreateRotationX(MathHelper.ToRadians(eye_roll.X)));
            eye_point_ = Vector3.Transform(eye_point_, Matrix.CreateRotationZ(MathHelper.ToRadians(eye_roll.Z)));
            eye_point_ = Vector3.Transform(eye_point_, Matrix.CreateRotationY(MathHelper.ToRadians(eye_roll.Y)));

            Vector3 b = new Vector3(a.X + eye_point_.X, a.Y + eye_point_.Y, eye_point_.Z);

            view = Matrix.CreateLookAt(eye_pos + a, eye_pos + b, eye_top_);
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

        /// <summary>
        /// Each call adds 0.25 degrees to the emissive angle and wraps it past 360, giving a full
        /// cycle every 1440 calls; emissive_alfa then maps the sine into the range 0 to 0.5.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            emissive_timer += 0.25f;

            if (emissive_timer > 360)
            {
                emissive_timer = 0;
            }

            emissive_alfa = (float)Math.Sin(MathHelper.ToRadians(emissive_timer));

            emissive_alfa = (emissive_alfa * 0.5f) + 0.5f;

            emissive_alfa *= 0.5f;

            // Easing example: with K 0.9 and eye_pos 10 units from its target, 9 units remain
            // after one call; K 1 holds still and K 0 snaps.
            eye_pos -= target_eye_pos;
            eye_pos *= target_eye_pos_K;
            eye_pos += target_eye_pos;

            eye_roll -= target_eye_point;
            eye_roll *= target_eye_point_K;
            eye_roll += target_eye_point;

            // Layer 0 scrolls 1 unit per call and layer 1 scrolls 1.35; adding 2000 below -1000
            // keeps both roughly within -1000 to 1000.
            for (int i = 0; i < 2; i++)
            {
                uv_timer[i] -= (1.0f + 0.35f * i);

                if (uv_timer[i] < -1000) uv_timer[i] += 2000;
            }

            set_view();
        }

        /// <summary>
        /// Swap-removal update: a dead object trades places with the last live one, and i stays put
        /// so the moved object is also updated.
        /// </summary>
        public void UpdateGameObjects(float dt)
        {
            int i = 0;
            while (i < gameObjectCount)
            {
                if (gameObjects[i].Update(dt))
                {
                    i++;
                }
                else
                {
                    Stage01mapobj temp = gameObjects[i];
                    gameObjects[i] = gameObjects[--gameObjectCount];
                    gameObjects[gameObjectCount] = temp;
                }
            }

            if (targetObjectCount < gameObjectCount) gameObjectCount = targetObjectCount;
        }

        /// <summary>
        /// Adds one object, with no motion and white color, if fewer than 200 are live (the loop
        /// runs once); otherwise the request is dropped.
        /// </summary>
        public void set_obj(Vector3 P, float S, Vector4 R, Vector3 RS)
        {
            Vector4 col = Vector4.One;

            for (float i = 0; i < 1; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 move_vec = Vector3.Zero;

                    gameObjects[gameObjectCount++].set_obj(P, 1000, S, 0, move_vec, R, RS, col);
                }
            }
        }

        /// <summary>
        /// The only drawing path, since Draw below does nothing.
        /// </summary>
        public void draw_EX()
        {
            if (gameObjectCount < 1) return;

            DrawGameObjects();
        }

        public override void Draw(GameTime gameTime)
        {
        }
        /// <summary>
        /// Two passes: scale 1 at alpha 0.5 under the caller's blend, then additive at scale 0.95
        /// and alpha 0.25. Afterwards depth testing is left off and blending is set to
        /// SourceAlpha/InverseSourceAlpha for later draws.
        /// </summary>
        private void DrawGameObjects()
        {
            DrawGameObjectsWithShaderInstancing(0, 1, 0.5f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(0, 0.95f, 0.25f);

            GraphicsDevice.RenderState.DepthBufferEnable = false;
            GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        /// <summary>
        /// A part is skipped only when tec_num is 1 and its EmissiveColor is zero; with tec_num 0,
        /// as passed here, every part draws. Each part is drawn in two layers: layer 1 spins at -3
        /// times layer 0's angle, is 0.025 smaller and scrolls with the second UV timer. For
        /// example, emissive_timer 60 gives angles pi/3 and -pi, and scl 1 gives scales of 1 and
        /// 0.975 times Scale.
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(int tec_num, float scl, float alf)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                Effect effect = part.Effect;

                Vector3 E = effect.Parameters["EmissiveColor"].GetValueVector3();

                if (E.Length() != 0 || tec_num != 1)
                {
                    if (instanceParam0.Length < part.MaxInstances) { instanceParam0 = new Vector4[part.MaxInstances]; }
                    if (instanceParam1.Length < part.MaxInstances) { instanceParam1 = new Vector4[part.MaxInstances]; }
                    if (instanceParam2.Length < part.MaxInstances) { instanceParam2 = new Vector4[part.MaxInstances]; }

                    part.Begin_tec(view, projection, eye_pos, tec_num);

                    float r = 0;
                    for (int alf_tec = 0; alf_tec < 2; alf_tec++)
                    {
                        int i = 0;

                        while (i < gameObjectCount)
                        {
                            r = MathHelper.ToRadians(emissive_timer);

                            if (alf_tec % 2 == 1)
                            {
                                r *= -3;
                            }

                            // Batches hold at most MaxInstances instances, and each batch refills
                            // the slots from 0.
                            int count = Math.Min(gameObjectCount - i, part.MaxInstances);


                            for (int k = 0; k < count; ++k)
                            {
                                instanceParam0[k].X = gameObjects[i].Position.X;
                                instanceParam0[k].Y = gameObjects[i].Position.Y;
                                instanceParam0[k].Z = gameObjects[i].Position.Z;
                                instanceParam0[k].W = gameObjects[i].Scale * (scl - alf_tec * 0.025f);

                                instanceParam1[k].X = gameObjects[i].RotateAxis.X;
                                instanceParam1[k].Y = r;
                                instanceParam1[k].Z = uv_timer[alf_tec];

                                instanceParam1[k].W = gameObjects[i].Rotation;

                                instanceParam2[k].X = gameObjects[i].color.X;
                                instanceParam2[k].Y = gameObjects[i].color.Y;
                                instanceParam2[k].Z = gameObjects[i].color.Z;
                                // Instance alpha is the object's alpha scaled by the pass factor.
                                instanceParam2[k].W = gameObjects[i].color.W * alf;

                                ++i;
                            }


                            effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                            effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                            effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);

                            effect.CommitChanges();

                            part.Draw(count);
                        }
                    }

                    part.End_tec(tec_num);
                }
            }
        }
    }
}
