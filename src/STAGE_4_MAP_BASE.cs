/*
 * Draws a pool of up to ten instanced copies of the crowd_ef2 model through a camera of its own.
 * LoadContent loads the models, creates the object array and builds the view and projection. Each
 * Update eases eye_pos and eye_roll toward the targets given by set_target_eye_pos and
 * set_target_eye_point, advances the UV scroll timers and rebuilds the view. set_obj adds objects
 * and UpdateGameObjects removes finished ones, keeping the live ones packed at the front of
 * gameObjects. Draw is empty, so the pool appears only when draw_EX is called, which draws it in
 * two layers with different blending.
 */
using System;
using System.Linq;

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
    class STAGE_4_MAP_BASE : Microsoft.Xna.Framework.DrawableGameComponent
    {


        // The number of instance obj in the scene.
        public const int InitialGameObjectCount = 10;

        // Maximum number of game objects / mon
        protected const int MAX = 20;

        // Game component objects.
        EYE_STATE eye = null;
        Game this_game;
        All_effect all_e;

        /// <summary>
        /// Entries 0 to gameObjectCount-1 are live; removed objects are swapped just past that
        /// range.
        /// </summary>
        Stage01mapobj[] gameObjects;
        int gameObjectCount;
        /// <summary>
        /// Upper bound on gameObjectCount, applied in set_obj and again at the end of
        /// UpdateGameObjects.
        /// </summary>
        int targetObjectCount = InitialGameObjectCount;
        Random rnd;

        // Shader instancing data.
        Model mod;
        InstancedModel instancedModel;
        /// <summary>
        /// Upload buffers for one instancing batch; they start with 50 entries and are replaced by
        /// larger arrays whenever a model part reports a larger MaxInstances, and they never
        /// shrink.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        /// <summary>
        /// Phase in degrees, advanced by 0.25 per update and reset to 0 after passing 360, so one
        /// full cycle takes about 1440 updates.
        /// </summary>
        float emissive_timer;
        float emissive_alfa;

        /// <summary>
        /// view is rebuilt by set_view on every Update, while projection is set only by
        /// set_view_projection_def.
        /// </summary>
        protected Matrix projection = Matrix.Identity;
        protected Matrix view = Matrix.Identity;

        /// <summary>
        /// Camera base position; set_view adds the shake offset from eye on top of it.
        /// </summary>
        protected Vector3 eye_pos;
        /// <summary>
        /// Look direction relative to the eye, rotated by eye_roll before use.
        /// </summary>
        protected Vector3 eye_point;
        /// <summary>
        /// Angles in degrees, applied about X, then Z, then Y, to both eye_top and eye_point.
        /// </summary>
        protected Vector3 eye_roll;
        protected Vector3 eye_top;

        /// <summary>
        /// Easing targets: each update keeps only the fraction K of the remaining gap between the
        /// current value and its target.
        /// </summary>
        protected Vector3 target_eye_pos;
        protected float target_eye_pos_K;
        protected Vector3 target_eye_point;
        protected float target_eye_point_K;


      


        /// <summary>
        /// One scroll offset per pass index; the shader receives uv_timer as instanceParam1.Z and
        /// uv_timer2 as instanceParam1.X.
        /// </summary>
        float[] uv_timer = new float[2];
        float[] uv_timer2 = new float[2];




        /// <summary>
        /// Keeps references to the shared camera state and effects. eye must be non-null before
        /// LoadContent runs, because set_view reads it there.
        /// </summary>
        public STAGE_4_MAP_BASE(Game game,EYE_STATE E,All_effect AL,int Random_Seed)
			: base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;

            rnd = new System.Random(Random_Seed);

            DrawOrder = 20;

            for (int i = 0; i < 2; i++)
            {
                uv_timer[i] = 0;
                uv_timer2[i] = 0;
            }

        }

        /// <summary>
        /// Release resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Base class performs actual resource release.
            base.Dispose(disposing);
        }



        /// <summary>
        /// Load your graphics content.
        /// </summary>
        protected override void LoadContent()
        {
            mod = Game.Content.Load<Model>("MODEL/MAP/st4/base2/crowd_ef2");
            instancedModel = Game.Content.Load<InstancedModel>("MODEL/MAP/st4/base2/crowd_ef2_in");


            // Shader instancing is the path DrawGameObjectsWithShaderInstancing relies on when it
            // fills the ShaderInstanceParams arrays.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            // Initialize all objects and perform one time animations setup.
            InitializeGameObjects();

            // The eye starts at the origin looking down -Z, with Y up and no roll. A K of 1 keeps
            // the whole gap in the easing step, so the camera stays still until a setter supplies
            // a smaller K.
            eye_pos = new Vector3(0, 0, 0);
            eye_point = new Vector3(0, 0, -100);
            target_eye_pos = eye_pos;
            target_eye_pos_K = 1.0f;
            target_eye_point = Vector3.Zero;
            target_eye_point_K = 1.0f;
            eye_roll = new Vector3(0, 0, 0);
            eye_top = new Vector3(0, 1, 0);

            // Needs eye, which the constructor sets, and the graphics device viewport.
            set_view_projection_def();

        }




        /// <summary>
        /// Initializes the game objects.
        /// </summary>
        void InitializeGameObjects()
        {
            // Only the array is created here; gameObjectCount keeps its default of 0.
            gameObjects = new Stage01mapobj[MAX];

        }

        public void set_view_projection_def()
        {
        
            set_view();



            // Computed only here, so the aspect ratio stays the one the viewport had at this call.
            // Near plane 0.1, far plane 600.
            projection = Matrix.CreatePerspectiveFieldOfView(
             MathHelper.ToRadians(45.0f),
             GraphicsDevice.Viewport.Width /
             (float)GraphicsDevice.Viewport.Height,
             0.1f, 600.0f);

        }





        public void set_view()
        {
            // Shake offset from the shared eye state. It moves the eye position fully, but it
            // moves the look target only in X and Y.
            Vector3 ev = eye.get_eye_pos_def_shake();
            Vector3 EP = eye_top;
            // The up vector goes through the same X, Z, Y rotation sequence as the look direction,
            // so the two stay as perpendicular as they started.
            EP = Vector3.Transform(EP, Matrix.CreateRotationX(MathHelper.ToRadians(eye_roll.X)));
            EP = Vector3.Transform(EP, Matrix.CreateRotationZ(MathHelper.ToRadians(eye_roll.Z)));
            EP = Vector3.Transform(EP, Matrix.CreateRotationY(MathHelper.ToRadians(eye_roll.Y)));

            Vector3 eye_point2 = eye_point;
            eye_point2 = Vector3.Transform(eye_point2, Matrix.CreateRotationX(MathHelper.ToRadians(eye_roll.X)));
            eye_point2 = Vector3.Transform(eye_point2, Matrix.CreateRotationZ(MathHelper.ToRadians(eye_roll.Z)));
            eye_point2 = Vector3.Transform(eye_point2, Matrix.CreateRotationY(MathHelper.ToRadians(eye_roll.Y)));

            // Example: ev (1,2,3) and an unrotated eye_point2 (0,0,-100) give (1,2,-100). The
            // target follows the shake in X and Y, but its Z ignores ev.Z.
            Vector3 eye_point3 = new Vector3(ev.X + eye_point2.X, ev.Y + eye_point2.Y, eye_point2.Z);

            view = Matrix.CreateLookAt(eye_pos + ev, eye_pos + eye_point3, EP);

        }
       
        /// <summary>
        /// K is the fraction of the gap kept on each update: 1 freezes eye_pos, 0 snaps it to EP in
        /// one step, and values in between approach EP geometrically.
        /// </summary>
        public void set_target_eye_pos(Vector3 EP,float K)
        {
            target_eye_pos = EP;
            target_eye_pos_K = K;
        }

        /// <summary>
        /// The target set here is applied to eye_roll in Update, so EP holds rotation angles in
        /// degrees and not a look point.
        /// </summary>
        public void set_target_eye_point(Vector3 EP, float K)
        {
            target_eye_point = EP;
            target_eye_point_K = K;
        }




        /// <summary>
        /// Allows the game component to update itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Update(GameTime gameTime)
        {



            emissive_timer += 0.25f;
            if (emissive_timer > 360)
            {

                emissive_timer = 0;
            }

            // Maps the sine from [-1,1] to [0,1] and then halves it, so emissive_alfa swings
            // between 0 and 0.5; a timer of 90 gives 0.5.
            emissive_alfa =(float) Math.Sin(MathHelper.ToRadians(emissive_timer));
            emissive_alfa = emissive_alfa * 0.5f + 0.5f;
            emissive_alfa *= 0.5f;

            // Example: eye_pos 10, target 0 and K 0.9 give (10-0)*0.9+0 = 9, then 8.1 on the next
            // update, approaching the target without reaching it.
            eye_pos -= target_eye_pos;
            eye_pos *= target_eye_pos_K;
            eye_pos += target_eye_pos;

            // The same easing applied to the roll angles.
            eye_roll -= target_eye_point;
            eye_roll *= target_eye_point_K;
            eye_roll += target_eye_point;


            for (int i = 0; i < 2; i++)
            {
                // Pass 0 moves by -1 and pass 1 by -1.35 per update. Once the value drops below
                // -1000 it jumps up by 2000, so it stays roughly between -1000 and 1000.
                uv_timer[i] -= (1.0f + 0.35f * i);
                if (uv_timer[i] < (-1000))
                {
                    uv_timer[i] += 2000;
                }
                // Pass 0 counts up by 1 and pass 1 counts down by 1. Crossing ±1000 wraps the
                // value back by 1000 to near 0.
                uv_timer2[i] += (1.0f - 2.0f * i);
                if (uv_timer2[i] < -1000)
                {
                    uv_timer2[i] += 1000;
                }
                if (uv_timer2[i] > 1000)
                {
                    uv_timer2[i] -= 1000;
                }
            }
            // Rebuilt after the easing so that the view reflects this update's eye_pos and
            // eye_roll.
            set_view();
        }




        /// <summary>
        /// Update game objects.
        /// </summary>
        /// <param name="dt">The amount of time to advance.</param>
        public void UpdateGameObjects(float dt)
        {
            // Swap-remove: a finished object trades places with the last live one and the count
            // shrinks. i is not advanced, so the swapped-in object still gets its own Update in
            // this loop. Example: with count 3 and object 0 finished, object 2 moves to slot 0 and
            // is updated, while the old object 0 sits at slot 2, outside the live range.
            for (int i = 0; i < gameObjectCount; )
            {
                // If out, swap with last object and update all others.
                if (gameObjects[i].Update(dt))
                {
                    i++;
                }
                else
                {
                    Stage01mapobj g = gameObjects[i];
                    gameObjects[i] = gameObjects[--gameObjectCount];
                    gameObjects[gameObjectCount] = g;
                }
            }

            // Trims the live range if targetObjectCount has fallen below the current count.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }


        /// <summary>
        /// Adds one object at P with scale S and rotation values R and RS, the fixed arguments 1000
        /// and 0, a zero vector and white color. The call does nothing once targetObjectCount
        /// objects are live.
        /// </summary>
        public void set_obj(Vector3 P, float S, Vector4 R, Vector3 RS)
        {
            Vector4 color = Vector4.One;
            // Runs exactly once.
            for (float i = 0; i < 1; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 ud_v = new Vector3(0, 0, 0);

                    gameObjects[gameObjectCount++].set_obj(P,1000, S, 0, ud_v, R, RS, color);
                }
            }
        }





        /// <summary>
        /// The only drawing entry point, since Draw is empty; the caller decides when the pool
        /// appears relative to other draws.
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

        /// <summary>
        /// Draws the game objects.
        /// </summary>
        void DrawGameObjects()
        {

            // The first layer is drawn at full scale and alpha 0.5 with whatever blend state is
            // current. The second layer is drawn at 0.95 scale and alpha 0.25 with additive
            // destination blending.
            DrawGameObjectsWithShaderInstancing(0,1,0.5f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.One;

            DrawGameObjectsWithShaderInstancing(0, 0.95f, 0.25f);

            // Returns with depth testing off and the blend state set to standard alpha blending
            // for whatever draws next.
            GraphicsDevice.RenderState.DepthBufferEnable = false;

            GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        /// <summary>
        /// Uses shader instancing to draw the game objects.
        /// </summary>
        void DrawGameObjectsWithShaderInstancing(int tec_num, float scl, float alf)
        {
            // Every live object is drawn twice for each model part (passes 0 and 1), and each pass
            // goes in batches of at most part.MaxInstances.
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {

                Vector3 EP = part.Effect.Parameters["EmissiveColor"].GetValueVector3();

                // Only technique 1 skips parts whose EmissiveColor is zero. DrawGameObjects passes
                // 0, so it draws every part.
                if ((EP.Length()==0) && (tec_num==1))
                    continue;

                // Make sure the instance params array is big enough.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }




                // Setup all instanced parameters for this model part effect.
                part.Begin_tec(view, projection, eye_pos, tec_num);




                // Pass 1 draws a copy 0.025 smaller in scale factor and uses the second pair of UV
                // timers. Example: Scale 2 and scl 1 give 2 on pass 0 and 1.95 on pass 1.
                for (int pass = 0; pass < 2; pass++)
                {
                    // Iterate through all the game objects, but in pieces.
                    for (int i = 0; i < gameObjectCount;)
                    {
                        // See how many instances should be drawn in this loop. The instanced model part
                        // can only handle a certain amount at once.
                        int instanceCount = Math.Min(gameObjectCount - i, part.MaxInstances);

                        // Store the instance parameters.
                        for (int j = 0; j < instanceCount; j++)
                        {
                            // The outer loop's i advances here, once per stored instance, so each
                            // batch continues where the previous one ended. Example: 120 objects
                            // with MaxInstances 50 give batches of 50, 50 and 20.
                            instanceParam0[j].X = gameObjects[i].Position.X;
                            instanceParam0[j].Y = gameObjects[i].Position.Y;
                            instanceParam0[j].Z = gameObjects[i].Position.Z;
                            instanceParam0[j].W = gameObjects[i].Scale * (scl - pass * 0.025f);

                            // All instances in a pass share the same scroll offsets, and Y is
                            // fixed at 0.
                            instanceParam1[j].X = uv_timer2[pass];
                            instanceParam1[j].Y = 0;
                            instanceParam1[j].Z = uv_timer[pass];
                            instanceParam1[j].W = gameObjects[i].Rotation;

                            instanceParam2[j].X = gameObjects[i].color.X;
                            instanceParam2[j].Y = gameObjects[i].color.Y;
                            instanceParam2[j].Z = gameObjects[i].color.Z;
                            // alf scales only the alpha and leaves the object's RGB unchanged.
                            instanceParam2[j].W = gameObjects[i].color.W  * alf;

                            i++;
                        }

                        // Pass them to the effect.
                        part.Effect.Parameters["ShaderInstanceParams0"].SetValue(
                            instanceParam0);
                        part.Effect.Parameters["ShaderInstanceParams1"].SetValue(
                            instanceParam1);
                        part.Effect.Parameters["ShaderInstanceParams2"].SetValue(
                            instanceParam2);
                        // Committed before Draw so that the new arrays reach the shader inside the
                        // active technique.
                        part.Effect.CommitChanges();

                        // Draw the instanced model part.
                        part.Draw(instanceCount);
                    }
                }

                // Cleanup our part.
                part.End_tec(tec_num);
            }
        }

    }
}
