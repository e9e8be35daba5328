/*
 * Builds the stage-five map as a drawable component that owns two child map components, a MAPBASE
 * and a Stage05map2, and drives them together. The constructor registers both children with the
 * game and pre-runs the MAPBASE simulation so that it starts with rows of objects already placed.
 * Camera targets set here are forwarded to both children, and Update eases this component's own
 * camera toward its targets every frame. Draw renders Stage05map2 and this component's own
 * instances through all_e.render, then layers a background sprite, the MAPBASE extras and the
 * rendered result. This component's own objects are drawn twice from one list, once with the base
 * model and once with the tree model.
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
    /// The constructor sets DrawOrder to 20, which places it relative to other components by that
    /// value.
    /// </summary>
    class Stage05map : Microsoft.Xna.Framework.DrawableGameComponent
    {
        /// <summary>
        /// Starting value of targetObjectCount, the cap that set_obj and UpdateGameObjects keep
        /// gameObjectCount under.
        /// </summary>
        public const int InitialGameObjectCount = 100;

        /// <summary>
        /// Length of the gameObjects array created in LoadContent; it must stay at least
        /// targetObjectCount, or set_obj would index past the end.
        /// </summary>
        protected const int MAX = 110;

        EYE_STATE eye;
        private Microsoft.Xna.Framework.Game this_game;
        All_effect all_e;
        Stage01mapobj[] gameObjects;
        /// <summary>
        /// Number of live entries at the front of gameObjects; slots from this index onward are
        /// reused by set_obj.
        /// </summary>
        int gameObjectCount;
        System.Random rnd;
        Microsoft.Xna.Framework.Graphics.Model mod;
        InstancedModel instancedModel;
        InstancedModel instancedModel_tree;
        /// <summary>
        /// Advances by 0.5 per Update and wraps to 0 after passing 360, so it acts as an angle in
        /// degrees.
        /// </summary>
        float emissive_timer;
        float emissive_alfa;
        protected Vector3 eye_pos;
        protected Vector3 eye_point;
        protected Vector3 eye_roll;
        protected Vector3 eye_top;
        /// <summary>
        /// Easing targets: each Update keeps the fraction K of the remaining distance to the
        /// target, so a K of 1 holds the value still and a K of 0 snaps to it.
        /// </summary>
        protected Vector3 target_eye_pos;
        protected float target_eye_pos_K;
        protected Vector3 target_eye_point;
        protected float target_eye_point_K;
        Texture2D tex;
        Texture2D white_tex;
        protected Matrix projection = Matrix.Identity;
        protected Matrix view = Matrix.Identity;
        SpriteBatch sprite;
        private int targetObjectCount = InitialGameObjectCount;
        /// <summary>
        /// Per-batch shader constants, starting at 50 entries and grown in the draw pass when a
        /// model part allows more instances.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];
        MAPBASE map_base;
        public Stage05map2 map_2;


        public Stage05map(Microsoft.Xna.Framework.Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new Random(Random_Seed);
            map_base = new MAPBASE(game, E, AL, Random_Seed);
            game.Components.Add(map_base);
            map_2 = new Stage05map2(game, E, AL, Random_Seed);
            game.Components.Add(map_2);
            // Pre-roll: the MAPBASE simulation is stepped 600 times with dt 0.6, about 360 units
            // in all, and a new row of objects is placed each time 42 units have built up, which
            // gives roughly eight rows.
            float time = 0.0f;
            float dt = 0.6f;
            time += dt;
            map_base.UpdateGameObjects(-dt);

            float range = 42;

            for (int tt = 0; tt < 600; tt++)
            {
                time += dt;
                map_base.UpdateGameObjects(-dt);
                if (time >= range)
                {
                    float spacex = range;
                    float spacey = range;
                    // With range 42, 30 / 4.2 is about 7.14, so x and y both become 7.
                    int x = (int)(30 / (range / 10));
                    int y = (int)(30 / (range / 10));

                    float set_rot_z = 0.0f;


                    for (int j = 0; j < y; j++)
                    {
                        // A row of 7 objects at X = -126 + 42*j, so from -126 to 126, with scale
                        // 4.2. The Y term 126 + (42 - time) lowers the row by however far time
                        // overshot 42; at time 42.6, Y is 125.4, so rows keep their 42 spacing.
                        map_base.set_obj(
                        new Vector3(-(spacex * (x / 2)) + spacex * j, (spacey * (y / 2)) + (range - time), 0),
                        range / 10,
                        new Vector4(0, 0, set_rot_z, 0),
                        new Microsoft.Xna.Framework.Vector3(0, 0, 0));
                    }

                    // The overshoot is kept rather than reset to zero, so the next row is spaced
                    // from this row's actual time.
                    time -= range;
                 }
            }
            DrawOrder = 20;
        }
        protected override void Dispose(bool disposing)
        {
            map_base.Dispose();
            map_2.Dispose();
            base.Dispose(disposing);
        }
        protected override void LoadContent()
        {
            mod = Game.Content.Load<Microsoft.Xna.Framework.Graphics.Model>("MODEL/MAP/st5/stage_05_map_base");
            instancedModel = Game.Content.Load<InstancedModel>("MODEL/MAP/st5/stage_05_map_base_in");
            instancedModel_tree = Game.Content.Load<InstancedModel>("MODEL/MAP/st5/stage_05_map_tree_in");

            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);
            instancedModel_tree.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            tex = Game.Content.Load<Texture2D>("TEX/BG_TEX_1");
            white_tex = Game.Content.Load<Texture2D>("TEX/white");

            sprite = new SpriteBatch(GraphicsDevice);

            
            // gameObjects stays null until this runs, so set_obj and UpdateGameObjects need
            // LoadContent to have run first.
            InitializeGameObjects();

            // The camera starts at the origin with a look offset of 100 units along -Z and +Y as
            // up; a K of 1 means no easing until a target is set.
            eye_pos = new Vector3(0.0f, 0f, 0);
            eye_point = new Vector3(0.0f, 0f, -100);
            target_eye_pos = eye_pos;
            target_eye_pos_K = 1.0f;
            target_eye_point = Vector3.Zero;
            target_eye_point_K = 1.0f;
            eye_roll = new Vector3(0.0f, 0f, 0);
            eye_top = new Vector3(0.0f, 1f, 0);
            set_view_projection_def();
        }
        private void InitializeGameObjects()
        {
            gameObjects = new Stage01mapobj[MAX];
        }
        public void set_view_projection_def()
        {
            set_view();
            // 45 degree field of view, aspect ratio from the current viewport, and clipping
            // between 0.1 and 600.
            projection = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45),
                GraphicsDevice.Viewport.Width /
                (float)GraphicsDevice.Viewport.Height,
                .1f, 600f);
        }
        public void set_view()
        {
            // eye_roll holds angles in degrees; the up vector and the look offset get the same X,
            // then Z, then Y rotations so they stay consistent with each other.
            Vector3 uppey = eye_top;
            uppey = Vector3.Transform(uppey, Matrix.CreateRotationX(MathHelper.ToRadians(eye_roll.X)));
            uppey = Vector3.Transform(uppey, Matrix.CreateRotationZ(MathHelper.ToRadians(eye_roll.Z)));
            uppey = Vector3.Transform(uppey, Matrix.CreateRotationY(MathHelper.ToRadians(eye_roll.Y)));

            Vector3 eye_p = eye_point;
            eye_p = Vector3.Transform(eye_p, Matrix.CreateRotationX(MathHelper.ToRadians(eye_roll.X)));
            eye_p = Vector3.Transform(eye_p, Matrix.CreateRotationZ(MathHelper.ToRadians(eye_roll.Z)));
            eye_p = Vector3.Transform(eye_p, Matrix.CreateRotationY(MathHelper.ToRadians(eye_roll.Y)));

            // The target takes the shake's X and Y as well, so shaking moves the camera and its
            // target together instead of tilting the view; Z comes only from the rotated look
            // offset.
            Vector3 camera_target = new Vector3(eye.get_eye_pos_def_shake().X + eye_p.X, eye.get_eye_pos_def_shake().Y + eye_p.Y, eye_p.Z);
            view = Matrix.CreateLookAt(
               eye_pos + eye.get_eye_pos_def_shake(),
              eye_pos + camera_target,
               uppey);
        }
        /// <summary>
        /// Forwarding to both children keeps all three map layers easing toward the same camera
        /// position.
        /// </summary>
        public void set_target_eye_pos(Vector3 EP, float K)
        {
            target_eye_pos = EP;
            target_eye_pos_K = K;


            map_base.set_target_eye_pos(EP, K);
            map_2.set_target_eye_pos(EP, K);
        }
        /// <summary>
        /// In this class the point target drives eye_roll in Update, so EP acts as roll angles in
        /// degrees; both children receive it too.
        /// </summary>
        public void set_target_eye_point(Vector3 EP, float K)
        {
            target_eye_point = EP;
            target_eye_point_K = K;

            map_base.set_target_eye_point(EP, K);
            map_2.set_target_eye_point(EP, K);

        }
        public override void Update(GameTime gameTime)
        {
            {
                // One full pulse takes 720 Updates at 0.5 degrees each.
                emissive_timer += 0.5f;

                if (emissive_timer > 360.0f) emissive_timer = 0.0f;


                // The sine, from -1 to 1, is mapped to 0..1 and then halved: at 90 degrees it
                // gives 1 and then 0.5, and at 270 it gives 0.
                emissive_alfa = (float)Math.Sin(MathHelper.ToRadians(emissive_timer));
                emissive_alfa = emissive_alfa * 0.5f + 0.5f;
                emissive_alfa *= 0.5f;
            }
            // Exponential ease: the offset from the target is scaled by K every frame. With
            // eye_pos 0, a target of 10 and K 0.9, eye_pos becomes 1, then 1.9, then 2.71.
            eye_pos -= target_eye_pos; eye_pos *= target_eye_pos_K; eye_pos += target_eye_pos;
            eye_roll -= target_eye_point; eye_roll *= target_eye_point_K; eye_roll += target_eye_point;
            // The view is rebuilt after easing so that Draw uses this frame's camera.
            set_view();
        }

        /// <summary>
        /// Removes expired objects in place: an entry whose Update returns false is swapped with
        /// the last live entry and the count shrinks. i is not advanced, so the entry swapped in is
        /// checked as well. Order is not kept.
        /// </summary>
        public void UpdateGameObjects(float dt)
        {
            for (int i = 0; i < gameObjectCount; )
            {
                if (gameObjects[i].Update(dt))
                    i++;
                else
                    Swap(ref gameObjects[i], ref gameObjects[--gameObjectCount]);
            }
            // Trims the live count when targetObjectCount has been lowered below it.
            if (targetObjectCount < gameObjectCount)
                gameObjectCount = targetObjectCount;
        }
        /// <summary>
        /// Adds one object only while the live count is under targetObjectCount; any further
        /// request is dropped without notice. New objects get a grey color with full alpha.
        /// </summary>
        public void set_obj(float LT, Vector3 P, float S, Vector4 R, Vector3 RS)
        {

            Vector4 cc = new Vector4(0.6f, 0.6f, 0.6f, 1.0f);


            // The body runs exactly once, because i goes from 0 to 1.
            for (float i = 0; i < 1; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 velocity = Vector3.Zero;
                    gameObjects[gameObjectCount++].set_obj(P, LT, S, 0, velocity, R, RS, cc);
                }
            }

        }

        void Swap(ref Stage01mapobj i, ref Stage01mapobj j)
        {
            Stage01mapobj temp = i;
            i = j;
            j = temp;
        }

        public override void Draw(GameTime gameTime)
        {
            // When this component has no live objects, the whole Draw is skipped, including map_2
            // and the MAPBASE extras.
            if (gameObjectCount < 1) return;
            // Without the all_e.render path, only this component's instances are drawn, straight
            // to the current target.
            if (all_e.get_render_flg() == false)
            {
                DrawGameObjects();
                return;
            }

            Vector4 clear_color = new Vector4(0.25f, 0.25f, 0.25f, 0);

            // Stage05map2 and then this component's instances are drawn inside the all_e.render
            // pass, over a dark grey clear with alpha 0, using standard alpha blending and depth
            // testing.
            all_e.render.being();
            all_e.render.clear(clear_color);
            GraphicsDevice.RenderState.AlphaBlendEnable = true;
            GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            GraphicsDevice.RenderState.DepthBufferEnable = true;
            map_2.DrawGameObjects();
            DrawGameObjects();
            all_e.render.end();
            // After the pass ends, the background texture is drawn at 0.8 brightness, then the
            // MAPBASE extras, and last of all draw_sprite lays the rendered layer on top with a
            // white tint.
            all_e.render.clear(clear_color);
            sprite.Begin();
            sprite.Draw(tex, Vector2.Zero, new Color(new Vector4(0.8f, 0.8f, 0.8f, 1f)));
            sprite.End();
            map_base.draw_EX();
            all_e.render.draw_sprite(0, new Vector4(1, 1, 1, 1));

        }
        private void DrawGameObjects()
        {
            // Technique 0 with unit scale and alpha, so every model part is drawn.
            DrawGameObjectsWithShaderInstancing(0, 1f, 1f);
        }
        /// <summary>
        /// Draws every live object once per part of both models; scl scales each instance's size
        /// and alf its alpha. Parts with a zero EmissiveColor are skipped only when tec_num is 1.
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(int tec_num, float scl, float alf)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                Effect effect = part.Effect;
                Vector3 vv = effect.Parameters["EmissiveColor"].GetValueVector3();
                if (vv.Length() != 0  || tec_num != 1 )
                {
                    // The shared arrays grow to the part's MaxInstances so that one batch always
                    // fits.
                    if (instanceParam0.Length < part.MaxInstances)
                    {
                        instanceParam0 = new Vector4[part.MaxInstances];
                        instanceParam1 = new Vector4[part.MaxInstances];
                        instanceParam2 = new Vector4[part.MaxInstances];
                    }


                    part.Begin_tec(view, projection, eye_pos, tec_num);
                    // Objects go out in batches of up to MaxInstances; for example, 100 objects
                    // with MaxInstances 50 draw as two batches of 50. The whole arrays are
                    // uploaded, but Draw(count) uses only the first count entries.
                    for (int i = 0; i < gameObjectCount; )
                    {
                        int count = Math.Min(gameObjectCount - i, part.MaxInstances);

                        for (int j = 0; j < count; j++, i++)
                        {
                            // Packing per instance: Params0 holds the position and scaled size,
                            // Params1 the rotation axis and angle, and Params2 the color with
                            // alpha multiplied by alf.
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
                            instanceParam2[j].W = gameObjects[i].color.W *alf;
                        }

                        effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                        effect.CommitChanges();
                        part.Draw(count);
                    }
                    part.End_tec(tec_num);
                }
            }

            // The tree pass reads the same object list, so every object also gets a tree at its
            // own transform.
            foreach (InstancedModelPart part in instancedModel_tree.ModelParts)
            {
                Effect effect = part.Effect;
                Vector3 vv = effect.Parameters["EmissiveColor"].GetValueVector3();
                if (vv.Length() != 0 || tec_num != 1)
                {

                    if (instanceParam0.Length < part.MaxInstances)
                    {
                        instanceParam0 = new Vector4[part.MaxInstances];
                        instanceParam1 = new Vector4[part.MaxInstances];
                        instanceParam2 = new Vector4[part.MaxInstances];
                    }


                    part.Begin_tec(view, projection, eye_pos, tec_num);
                    for (int i = 0; i < gameObjectCount; )
                    {
                        int count = Math.Min(gameObjectCount - i, part.MaxInstances);

                        for (int j = 0; j < count; j++, i++)
                        {
                            instanceParam0[j].X = gameObjects[i].Position.X;
                            instanceParam0[j].Y = gameObjects[i].Position.Y;
                            instanceParam0[j].Z = gameObjects[i].Position.Z;
                            instanceParam0[j].W = gameObjects[i].Scale * scl;
                            instanceParam1[j].X = gameObjects[i].RotateAxis.X;
                            instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
                            // Objects with action_timer above -0.5 get their axis Z replaced by
                            // action_timer converted from degrees to radians (90 gives about
                            // 1.571) and keep their alpha. All others keep their axis Z and get
                            // alpha 0.
                            if (gameObjects[i].action_timer > -0.5f)
                            {
                                instanceParam1[j].Z = MathHelper.ToRadians(gameObjects[i].action_timer);
                                instanceParam2[j].W = gameObjects[i].color.W *alf;
                            }
                            else
                            {
                                instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
                                instanceParam2[j].W = 0;
                            }

                            instanceParam1[j].W = gameObjects[i].Rotation;


                            instanceParam2[j].X = gameObjects[i].color.X;
                            instanceParam2[j].Y = gameObjects[i].color.Y;
                            instanceParam2[j].Z = gameObjects[i].color.Z;
                        }

                        effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                        effect.CommitChanges();
                        part.Draw(count);
                    }
                    part.End_tec(tec_num);
                }
            }



        }
    }
}
