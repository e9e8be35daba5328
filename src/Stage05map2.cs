/*
 * Holds up to 200 pieces of an instanced city map model, along with its own camera. Update
 * advances an emissive pulse, eases eye_pos and eye_roll toward targets given by
 * set_target_eye_pos and set_target_eye_point, and then rebuilds the view, which is offset from
 * the shared eye's shaken default position. Pieces are added with set_obj and aged by
 * UpdateGameObjects, which Update does not call. Draw is empty, so pieces only appear when
 * DrawGameObjects is called, using this class's own view and projection.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using InstancePipeline;

namespace jalvaNex
{
    class Stage05map2 : DrawableGameComponent
    {



        /// <summary>
        /// set_obj accepts at most 200 live pieces; MAX sizes the array to 210.
        /// </summary>
        public const int InitialGameObjectCount = 200;
        protected const int MAX = 210;


        EYE_STATE eye;
        Game this_game;
        All_effect all_e;

        Stage01mapobj[] gameObjects;
        int gameObjectCount;

        int targetObjectCount = InitialGameObjectCount;
        System.Random rnd;

        // the model we will draw to create our abostract
        Model mod;
        InstancedModel instancedModel;

        //parameters for each instances
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        /// <summary>
        /// Pulse state recalculated in Update; emissive_alfa stays between 0 and 0.5.
        /// </summary>
        float emissive_timer;
        float emissive_alfa;


        /// <summary>
        /// The camera matrices here are separate from the shared eye; only its shaken default
        /// position feeds into them.
        /// </summary>
        protected Matrix projection = Matrix.Identity;
        protected Matrix view = Matrix.Identity;
        protected Vector3 eye_pos, eye_point, eye_roll, eye_top;
        protected Vector3 target_eye_pos;
        /// <summary>
        /// Each Update multiplies the remaining gap to the target by K. With K = 1 the value never
        /// moves, with K = 0 it snaps, and with K = 0.9 it closes 10% per frame: from 0 toward 10
        /// the value becomes (0 - 10) × 0.9 + 10 = 1. target_eye_point and its K drive eye_roll,
        /// not eye_point.
        /// </summary>
        protected float target_eye_pos_K;
        protected Vector3 target_eye_point;
        protected float target_eye_point_K;

        public Stage05map2(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {

            this_game = game;
            eye = E;
            all_e = AL;
            // 乱数生成器を初期化（先で定義。初期化方法は任意。
            rnd = new System.Random(Random_Seed);

            // Lower DrawOrder places this component earlier among the game's drawables.
            DrawOrder = 20;
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        // abstractェ、´、首モデルをロードし、初期化する。
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/MAP/st5/stage_05_map_city");

            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/MAP/st5/stage_05_map_city_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.HardwareInstancing, null);
            InitializeGameObjects();
            // Starts with the camera offset at zero, looking 100 units down -Z with +Y up. Both K
            // values are 1, so nothing eases until the setters are called.
            eye_pos = new Vector3(0, 0, 0);
            eye_point = new Vector3(0, 0, -100);
            target_eye_pos = eye_pos;
            target_eye_pos_K = 1;
            target_eye_point = Vector3.Zero;
            target_eye_point_K = 1;
            eye_roll = new Vector3(0, 0, 0);
            eye_top = new Vector3(0, 1, 0);
            // Needs GraphicsDevice for the viewport aspect, so it runs here in LoadContent rather
            // than in the constructor.
            set_view_projection_def();

        }

        private void InitializeGameObjects()
        {

            gameObjects = new Stage01mapobj[MAX];
        }
        public void set_view_projection_def()
        {

            set_view();
            // The projection uses a 45 degree field of view, the viewport aspect ratio, and a
            // depth range of 0.1 to 600.
            projection = Matrix.CreatePerspectiveFieldOfView(
   MathHelper.ToRadians(45),
   GraphicsDevice.Viewport.Width / (float)GraphicsDevice.Viewport.Height,
   0.1f, 600.0f);
        }

        /// <summary>
        /// Rotates the up vector and the look offset by eye_roll in degrees, in X, then Z, then Y
        /// order. The target takes X and Y from the shaken eye position plus the offset, but Z from
        /// the offset alone. The camera and the target are then both shifted by eye_pos.
        /// </summary>
        public void set_view()
        {
            Vector3 t = eye_top;
            t = Vector3.Transform(t, Matrix.CreateRotationX(MathHelper.ToRadians(eye_roll.X)));
            t = Vector3.Transform(t, Matrix.CreateRotationZ(MathHelper.ToRadians(eye_roll.Z)));
            t = Vector3.Transform(t, Matrix.CreateRotationY(MathHelper.ToRadians(eye_roll.Y)));

            Vector3 e = eye_point;
            e = Vector3.Transform(e, Matrix.CreateRotationX(MathHelper.ToRadians(eye_roll.X)));
            e = Vector3.Transform(e, Matrix.CreateRotationZ(MathHelper.ToRadians(eye_roll.Z)));
            e = Vector3.Transform(e, Matrix.CreateRotationY(MathHelper.ToRadians(eye_roll.Y)));
            Vector3 tg = new Vector3(eye.get_eye_pos_def_shake().X + e.X, eye.get_eye_pos_def_shake().Y + e.Y, e.Z);

            view = Matrix.CreateLookAt(
                eye_pos + eye.get_eye_pos_def_shake(), //カメラの視点座巪E
                eye_pos + tg, //カメラのtarget 座巪E
                t); //カメラの向き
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
        /// Adding 0.5 degrees per frame and wrapping past 360 gives a 720-frame cycle. At 90
        /// degrees, sin is 1, so emissive_alfa is (1 × 0.5 + 0.5) × 0.5 = 0.5; at 270 it is 0.
        /// </summary>
        public override void Update(GameTime gameTime)
        {

            emissive_timer += 0.5f;
            if (emissive_timer > 360.0f)
                emissive_timer = 0;

            emissive_alfa = (float)Math.Sin(MathHelper.ToRadians(emissive_timer));
            emissive_alfa = emissive_alfa * 0.5f + 0.5f;


            emissive_alfa *= 0.5f;

            // Relaxes eye_pos toward target_eye_pos with the factor K described above.
            eye_pos = eye_pos - target_eye_pos;
            eye_pos *= target_eye_pos_K;
            eye_pos += target_eye_pos;

            // Relaxes eye_roll toward target_eye_point the same way.
            eye_roll = eye_roll - target_eye_point;

            eye_roll *= target_eye_point_K;
            eye_roll += target_eye_point;

            set_view();

        }

        /// <summary>
        /// dt is passed to each piece's Update, and finished pieces are swap-removed. The index
        /// only advances on survivors, so the piece swapped into slot i is checked in the same
        /// pass.
        /// </summary>
        public void UpdateGameObjects(float dt)
        {
            // updating the position and rotation of each game object has very
            // basic logic

            // go over all of the game objects, and removing the ones that are 
            // no longer alive (like 2112, when their LifeTime is up.
            for (int i = 0; i < gameObjectCount; )
            {

                if (gameObjects[i].Update(dt))
                {

                    i++;
                }
                else
                {
                    Stage01mapobj x = gameObjects[i];

                    gameObjects[i] = gameObjects[--gameObjectCount];
                    gameObjects[gameObjectCount] = x;
                }
            }
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }



        /// <summary>
        /// Adds one grey, motionless piece with lifetime LT, scale S and rotation R/RS; the loop
        /// runs exactly once. Pieces beyond 200 are dropped silently.
        /// </summary>
        public void set_obj(float LT, Vector3 P, float S, Vector4 R, Vector3 RS)
        {
            Vector4 cF = new Vector4(0.6f, 0.6f, 0.6f, 1.0f);


            for (float i = 0; i < 1; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    gameObjects[gameObjectCount++].set_obj(P, LT, S, 0.0f, Vector3.Zero, R, RS, cF);


                }
            }
        }



        /// <summary>
        /// Left empty, so this component draws nothing on its own; a caller must invoke
        /// DrawGameObjects.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {

        }
        public void DrawGameObjects()
        {
            // Technique 0, with scale and alpha factors of 1.
            DrawGameObjectsWithShaderInstancing(0, 1, 1);
        }

        /// <summary>
        /// Draws the game objects with hardware shader instancing/
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(int tec_num, float scl, float alf)
        {
            // A part is skipped only when technique 1 is requested and the part's EmissiveColor is
            // zero; technique 0 draws every part. Shots are batched by MaxInstances, and each
            // instance also carries its colour, with alpha scaled by alf.
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                Effect effect = part.Effect;
                Vector3 emissive = effect.Parameters["EmissiveColor"].GetValueVector3();
                if (emissive.Length() != 0 || tec_num != 1)
                {
                    if (instanceParam0.Length < part.MaxInstances)
                    {
                        instanceParam0 = new Vector4[part.MaxInstances];
                        instanceParam1 = new Vector4[part.MaxInstances];
                        instanceParam2 = new Vector4[part.MaxInstances];
                    }

                    part.Begin_tec(view, projection, eye_pos, tec_num);

                    int remainingInstances = gameObjectCount;
                    int currentInstance = 0;
                    while (remainingInstances > 0)
                    {
                        int instancesThisPass = Math.Min(remainingInstances, part.MaxInstances);

                        for (int i = 0; i < instancesThisPass; i++, currentInstance++)
                        {
                            instanceParam0[i].X = gameObjects[currentInstance].Position.X;
                            instanceParam0[i].Y = gameObjects[currentInstance].Position.Y;
                            instanceParam0[i].Z = gameObjects[currentInstance].Position.Z;
                            instanceParam0[i].W = gameObjects[currentInstance].Scale * scl;

                            instanceParam1[i].X = gameObjects[currentInstance].RotateAxis.X;
                            instanceParam1[i].Y = gameObjects[currentInstance].RotateAxis.Y;
                            instanceParam1[i].Z = gameObjects[currentInstance].RotateAxis.Z;
                            instanceParam1[i].W = gameObjects[currentInstance].Rotation;

                            instanceParam2[i].X = gameObjects[currentInstance].color.X;
                            instanceParam2[i].Y = gameObjects[currentInstance].color.Y;
                            instanceParam2[i].Z = gameObjects[currentInstance].color.Z;

                            instanceParam2[i].W = gameObjects[currentInstance].color.W * alf;

                        }
                        effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                        effect.CommitChanges();
                        part.Draw(instancesThisPass);

                        remainingInstances -= instancesThisPass;
                    }


                    part.End_tec(tec_num);
                }
            }
        }

    }
}
