/*
 * Builds and draws the stage 4 background: it owns two child map components, fills the first with
 * rows of tiles by stepping it through 601 updates at construction, and places one object in the
 * second. Every frame Update runs an emissive pulse timer, eases its own camera position and
 * rotation toward targets that set_target_eye_pos and set_target_eye_point also pass to both
 * children, and rebuilds the view matrix. Draw renders its own instanced objects either directly
 * or, when the shared render flag is set, between all_e.render begin and end calls, followed by a
 * background sprite, map_base_2's extra pass and all_e.render.draw_sprite.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

using InstancePipeline;


namespace jalvaNex
{
    /// <summary>
    /// The first gameObjectCount entries of gameObjects are the live map objects; spawning appends
    /// to the end of that range and removal swaps with its last entry.
    /// </summary>
    class Stage04map : DrawableGameComponent
    {
        /// <summary>
        /// Cap of 200 live objects, held in targetObjectCount; the array has ten more slots (MAX =
        /// 210).
        /// </summary>
        public const int InitialGameObjectCount = 200;
        protected const int MAX = InitialGameObjectCount + 10;


        private EYE_STATE eye;
        private Game this_game;
        private All_effect all_e;

        private Stage01mapobj[] gameObjects;
        private int gameObjectCount;
        private int targetObjectCount = InitialGameObjectCount;

        System.Random rnd;

        Model mod;

        InstancedModel instancedModel;
        private Vector4[] instanceParam0 = new Vector4[50];
        private Vector4[] instanceParam1 = new Vector4[50];
        private Vector4[] instanceParam2 = new Vector4[50];

        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        /// <summary>
        /// Drives a sine pulse in Update; the resulting emissive_alfa stays between 0 and 0.5.
        /// </summary>
        float emissive_timer;
        float emissive_alfa;


        protected Matrix projection = Matrix.Identity;
        protected Matrix view = Matrix.Identity;

        protected Vector3 eye_pos;
        protected Vector3 eye_point;
        protected Vector3 eye_roll;

        protected Vector3 eye_top;


        /// <summary>
        /// Easing targets for the camera; each K is the fraction of the remaining gap kept per
        /// update, so 1 freezes the value and 0 snaps it to the target.
        /// </summary>
        protected Vector3 target_eye_pos;
        protected float target_eye_pos_K;
        protected Vector3 target_eye_point;
        protected float target_eye_point_K;

        Texture2D tex;
        Texture2D white_tex;
        SpriteBatch sprite;


        /// <summary>
        /// Child map components that this class creates, registers with the game and disposes.
        /// </summary>
        MAPBASE3 map_base;
        STAGE_4_MAP_BASE map_base_2;


        float wave_timer;

        public Stage04map(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new System.Random(Random_Seed);


            map_base = new MAPBASE3(game, E, AL, Random_Seed);
            this_game.Components.Add(map_base);

            map_base_2 = new STAGE_4_MAP_BASE(game, E, AL, Random_Seed);
            this_game.Components.Add(map_base_2);


            // Steps map_base through 601 updates of -0.6 each and adds a row of tiles each time ti
            // builds up to 42, about every 70 steps, giving roughly 8 rows before the first frame.
            float ti = 0;
            float Rm = 0.6f;

            ti += Rm;
            map_base.UpdateGameObjects(-Rm);

            float TI_MAX = 42;
            int kaisuu = 0;

            for (int i = 0; i < 600; i++)
            {
                ti += Rm;
                map_base.UpdateGameObjects(-Rm);

                if (ti >= TI_MAX)
                {
                    float rm = TI_MAX;
                    float ss = TI_MAX;

                    // z and x are tile counts: 50 / 4.2 = 11.9 becomes 11 and 30 / 4.2 = 7.14
                    // becomes 7.
                    int z = (int)(50 / (TI_MAX / 10));
                    int x = (int)(30 / (TI_MAX / 10));

                    float col = 0;

                    for (int x1 = 0; x1 < x; x1++)
                    {
                        // With rm = 42 and x = 7, integer x / 2 is 3, so X runs from -126 to 126
                        // in steps of 42; Y is 42 * 5 = 210 minus how far ti overshot 42, so each
                        // row keeps the exact spacing from earlier rows.
                        map_base.set_obj(new Vector3(-rm * (x / 2) + (rm * x1), ss * (z / 2) + (TI_MAX - ti), 0), TI_MAX / 10,
                            new Vector4(0, 0, col, 0),
                            new Vector3(0, 0, 0));
                    }

                    // Keeps the remainder instead of resetting to zero, so overshoot is not lost
                    // between rows.
                    ti -= TI_MAX;
                    kaisuu++;
                }
            }



            // Runs once, placing a single object at the origin in the second map component with
            // scale 5 and a Y spin of 17.
            for (int i = 0; i < 1; i++)
            {
                map_base_2.set_obj(new Vector3(0, 0, 0), 5.0f, new Vector4( 0, 0, 0, 0), new Vector3(0,17,0));
            }


            // Draw order 20 puts the map before components with higher order values, such as the
            // boss shots at 70.
            DrawOrder = 20;
        }


        /// <summary>
        /// Disposes both child maps explicitly, as well as this component.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            map_base.Dispose();
            map_base_2.Dispose();

            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/MAP/st4/stage_04_map");

            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/MAP/st4/stage_04_map_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);


            tex = this_game.Content.Load<Texture2D>("TEX/BG_TEX_1");
            white_tex = this_game.Content.Load<Texture2D>("TEX/white");
            sprite = new SpriteBatch(GraphicsDevice);


            InitializeGameObjects();

            // The camera starts at the origin looking 100 units down -Z, and eye_point is treated
            // as a direction offset in set_view.
            eye_pos = new Vector3(0, 0, 0);
            eye_point = new Vector3(0, 0, -100);

            // K = 1 leaves the camera where it is until a caller sets new targets with a smaller
            // K.
            target_eye_pos = eye_pos;
            target_eye_pos_K = 1.0f;
            target_eye_point = Vector3.Zero;
            target_eye_point_K = 1.0f;


            eye_roll = new Vector3(0f, 0, 0f);
            eye_top = new Vector3(0, 1, 0);


            set_view_projection_def();
        }

        private void InitializeGameObjects()
        {
            // 配列を作成
            gameObjects = new Stage01mapobj[MAX];
        }


        /// <summary>
        /// Needs the GraphicsDevice viewport for the aspect ratio, so it is first called from
        /// LoadContent; the near and far planes are 0.1 and 600.
        /// </summary>
        public void set_view_projection_def()
        {

            set_view();

            projection = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45.0f),
                GraphicsDevice.Viewport.Width / (float)GraphicsDevice.Viewport.Height, 0.1f, 600.0f);
        }

        /// <summary>
        /// Builds the view from eye_pos, the eye_point direction and the eye_top up vector, with
        /// both vectors rotated by eye_roll in degrees.
        /// </summary>
        public void set_view()
        {
            Vector3 ue = eye_top;
            // Rotations are applied in X, Z, Y order, the same as for the direction below;
            // changing the order for only one of them would put the up vector out of line with the
            // view direction.
            ue = Vector3.Transform(ue, Matrix.CreateRotationX(MathHelper.ToRadians(eye_roll.X)));//上の回転
            ue = Vector3.Transform(ue, Matrix.CreateRotationZ(MathHelper.ToRadians(eye_roll.Z)));//上の回転
            ue = Vector3.Transform(ue, Matrix.CreateRotationY(MathHelper.ToRadians(eye_roll.Y)));//上の回転



            Vector3 di = eye_point;

            di = Vector3.Transform(di, Matrix.CreateRotationX(MathHelper.ToRadians(eye_roll.X)));
            di = Vector3.Transform(di, Matrix.CreateRotationZ(MathHelper.ToRadians(eye_roll.Z)));
            di = Vector3.Transform(di, Matrix.CreateRotationY(MathHelper.ToRadians(eye_roll.Y)));


            Vector3 ei_po = eye_pos;


            // The shake offset from eye is added to the camera position and to the X and Y of the
            // look-at point, so X and Y shake moves the view sideways without turning it.
            Vector3 ro = new Vector3(eye.get_eye_pos_def_shake().X + di.X, eye.get_eye_pos_def_shake().Y + di.Y, di.Z);
            view = Matrix.CreateLookAt(
                ei_po + eye.get_eye_pos_def_shake(),
                ei_po + ro,
                ue);
        }


        /// <summary>
        /// Stores the position target and passes the same target and rate to both child maps so all
        /// three cameras move together.
        /// </summary>
        public void set_target_eye_pos(Vector3 EP, float K)
        {
            target_eye_pos = EP;
            target_eye_pos_K = K;

            map_base.set_target_eye_pos(EP, K);
            map_base_2.set_target_eye_pos(EP, K);
        }

        public void set_target_eye_point(Vector3 EP, float K)
        {
            target_eye_point = EP;
            target_eye_point_K = K;

            map_base.set_target_eye_point(EP, K);
            map_base_2.set_target_eye_point(EP, K);
        }


        // ゲームオブジェクトを更新
        public override void Update(GameTime gameTime)
        {
            // Advances 0.5 degrees per update and wraps after 360, so one pulse takes 720 updates.
            emissive_timer += 0.5f;
            if (emissive_timer > 360)
            {
                emissive_timer = 0;
            }

            // Maps sin onto 0 to 0.5: 90 degrees gives (1 * 0.5 + 0.5) * 0.5 = 0.5 and 270 degrees
            // gives 0.
            emissive_alfa = (float)Math.Sin(MathHelper.ToRadians(emissive_timer));
            emissive_alfa = emissive_alfa * 0.5f + 0.5f;
            emissive_alfa *= 0.5f;

            // Exponential easing: eye_pos = target + (eye_pos - target) * K; with K = 0.9 and a
            // gap of 10, the gap becomes 9, then 8.1.
            eye_pos -= target_eye_pos;
            eye_pos *= target_eye_pos_K;
            eye_pos += target_eye_pos;


            // eye_roll eases toward target_eye_point with the same formula, so that target is a
            // set of rotation angles in degrees and not a point.
            eye_roll -= target_eye_point;
            eye_roll *= target_eye_point_K;
            eye_roll += target_eye_point;


            set_view();
        }

        /// <summary>
        /// Public so it can be stepped from outside; Update does not call it.
        /// </summary>
        public void UpdateGameObjects(float dt)
        {
            int i = 0;
            while (i < gameObjectCount)
            {
                if (gameObjects[i].Update(dt))
                {
                    // 消滅していないときのみ
                    ++i;
                }
                else
                {
                    // 消滅しているときは一番最後尾のStar-cubeと入れ替え
                    Stage01mapobj tmp = gameObjects[i];
                    // Swap-remove: the dead object goes to the last live slot and the live count
                    // drops, and the index is not advanced, so the object swapped in is checked
                    // next.
                    gameObjects[i] = gameObjects[--gameObjectCount];
                    gameObjects[gameObjectCount] = tmp;
                }
            }

            // Trims the live count if the cap was lowered below it.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }



        /// <summary>
        /// Adds at most one object per call with a fixed grey color and does nothing once the cap
        /// is reached.
        /// </summary>
        public void set_obj(Vector3 P, float S, Vector4 R, Vector3 RS)
        {
            Vector4 color = new Vector4(0.6f, 0.6f, 0.6f, 1);
            for (float num = 0.0f; num < 1; num += 1.0f)
            {
                // 最大数を超えるときは抜ける
                if (gameObjectCount >= targetObjectCount) break;
                Vector3 HP = Vector3.Zero;
                // Passes 1000 as the second argument and a zero vector in the slot named HP,
                // together with the caller's scale, rotation and spin.
                gameObjects[gameObjectCount++].set_obj(
                    P,1000,
                    S,  
                    0,
                    HP,
                    R,
                    RS,
                    color);
            }
        }




        // 描画
        public override void Draw(GameTime gameTime)
        {
            // With no live objects the whole method returns early, which also skips the background
            // sprite, map_base_2.draw_EX and all_e.render.draw_sprite.
            if (gameObjectCount < 1) return;

            // When the shared render flag is set, the objects are drawn between all_e.render begin
            // and end calls, and the background and extra passes follow.
            if (all_e.get_render_flg())
            {
                Vector4 c = new Vector4(0.25f, 0.25f, 0.25f, 0);
                // The clear color is dark grey with zero alpha.
                all_e.render.being();
                all_e.render.clear(c);

                DrawGameObjects();

                all_e.render.end();
                all_e.render.clear(c);
                // Draws the background texture at the top-left corner, tinted to 80% brightness.
                sprite.Begin();
                sprite.Draw(tex, Vector2.Zero, new Color(new Vector4(0.8f, 0.8f, 0.8f, 1)));
                sprite.End();
                
               
                
                // Extra draw pass of the second map component, run after the background sprite and
                // before draw_sprite.
                map_base_2.draw_EX();


            
              
                // Calls draw_sprite on all_e.render with index 0 and a white tint, as the last
                // step of this path.
                all_e.render.draw_sprite(0, Vector4.One);
               
                
            }
            else
            {
                // Without the render flag, the objects are drawn straight to the current target.
                DrawGameObjects();
            }
        }

        // オブジェクトを描画
        private void DrawGameObjects()
        {

            // Sets standard alpha blending with depth testing before drawing; these states stay
            // set after this method returns.
            GraphicsDevice.RenderState.AlphaBlendEnable = true;
            GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            GraphicsDevice.RenderState.DepthBufferEnable = true;

            DrawGameObjectsWithShaderInstancing(0, 1.0f, 1.0f);
        }

        // インスタンスを使用して、描画を行います。
        private void DrawGameObjectsWithShaderInstancing(int tec_num, float scl, float alf)
        {
            // シェーダの「インスタンシング」テクニックと
            // シェーダ内の静的インスタンス パラメータを使用して
            // インスタンス化されているモデルを描画します。
            // モデルのすべての部分に対して下記の処理を行う必要があります。

            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                Effect effect = part.Effect;
                // The part's EmissiveColor decides below whether technique 1 skips this part.
                Vector3 ue_c = effect.Parameters["EmissiveColor"].GetValueVector3();

                effect.Parameters["timer"].SetValue(
                       MathHelper.ToRadians(wave_timer));

                // A part is skipped only when tec_num is 1 and its EmissiveColor is zero; with
                // tec_num 0, as called here, every part is drawn.
                if (ue_c.Length() != 0 || tec_num != 1)
                {
                    // インスタンス化されたメッシュ部分上のシェーダの「インスタンシング」テクニックと
                    // シェーダグローバールからパラメータ（NumObjects, ObjectInstanceShaderParams）を設定する処理を開始します。
                    if (instanceParam0.Length < part.MaxInstances)
                    {
                        instanceParam0 = new Vector4[part.MaxInstances];
                        instanceParam1 = new Vector4[part.MaxInstances];
                        instanceParam2 = new Vector4[part.MaxInstances];
                    }


                    // Begins the chosen technique with this class's own view, projection and eye
                    // position, not those of eye.
                    part.Begin_tec(view, projection, eye_pos, tec_num);

                    // 配置しているすべての宇宙塵を、
                    // 1 つのドローコールで描画できる数に分け、
                    // 描画を開始します。
                    int j = 0;
                    // Batches of at most MaxInstances; 120 objects with MaxInstances 50 take draws
                    // of 50, 50 and 20, and j continues across batches.
                    while (j < gameObjectCount)
                    {
                        // 今回の描画で配置する宇宙塵の数。
                        int instanceCount = Math.Min(gameObjectCount - j, part.MaxInstances);

                        // 配置する宇宙塵のデータを設定します。
                        for (int i = 0; i < instanceCount; i++)
                        {
                            this.instanceParam0[i].X = gameObjects[j].Position.X;
                            this.instanceParam0[i].Y = gameObjects[j].Position.Y;
                            this.instanceParam0[i].Z = gameObjects[j].Position.Z;
                            // Instance scale is the object's scale multiplied by scl, which is 1
                            // when called from DrawGameObjects.
                            this.instanceParam0[i].W = gameObjects[j].Scale * scl;


                            this.instanceParam1[i].X = gameObjects[j].RotateAxis.X;
                            this.instanceParam1[i].Y = gameObjects[j].RotateAxis.Y;
                            this.instanceParam1[i].Z = gameObjects[j].RotateAxis.Z;
                            this.instanceParam1[i].W = gameObjects[j].Rotation;

                            this.instanceParam2[i].X = gameObjects[j].color.X;
                            this.instanceParam2[i].Y = gameObjects[j].color.Y;
                            this.instanceParam2[i].Z = gameObjects[j].color.Z;
                            // Alpha is multiplied by alf, so a value of 0.5 would halve each
                            // object's opacity.
                            this.instanceParam2[i].W = gameObjects[j].color.W * alf;

                            ++j;
                        }

                        // インスタンシング描画のためのデータをパスへと送ります。
                        effect.Parameters["ShaderInstanceParams0"].SetValue(
                            this.instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(
                            this.instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(
                            this.instanceParam2);
                        effect.CommitChanges();

                        // 星cubeを描画します。
                        part.Draw(instanceCount);
                    }
                    // Ends the same technique that was begun, once all batches of this part are
                    // drawn.
                    part.End_tec(tec_num);
                }
            }
        }
    }
}
