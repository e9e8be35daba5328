/*
 * Particle pool of up to 700 effect objects. Four spawn methods fill the live prefix of
 * gameObjects with different random motion, UpdateGameObjects steps each live particle and swaps
 * expired ones past the live range, and Draw renders them in two instanced passes whenever any are
 * live. Each spawn loop checks gameObjectCount against targetObjectCount, so requests beyond the
 * cap are dropped silently. LoadContent must run before spawning, since it allocates the array and
 * loads the instanced model.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using InstancePipeline;

//親クラス　bom_base

namespace jalvaNex
{
    class Bom_effect_01 : bom_base
    {

        //親クラス　bom_base

        protected const int InitialGameObjectCount = 700;
        protected int drop_count = 1;

        protected const int MAX = InitialGameObjectCount + 10;
        EYE_STATE eye;

        Game this_game;


        GameObject[] gameObjects;
        int gameObjectCount;
        int targetObjectCount = InitialGameObjectCount;
        Random rnd;

        //モデル関連
        Model mod;
        InstancedModel instancedModel;

        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];

        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        public Bom_effect_01(Game game, EYE_STATE E, ALL_Slow S, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            slow = S;

            rnd = new Random(Random_Seed);
            this.DrawOrder = 40;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/BOM/bom_01_ef");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/BOM/bom_01_ef_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.HardwareInstancing);

            InitializeGameObjects();
        }

        void InitializeGameObjects()
        {
            gameObjects = new GameObject[MAX];
        }

        /// <summary>
        /// On expiry the last live particle is swapped into slot i and i is not advanced, so the
        /// swapped-in particle is still updated in this pass. The dead one sits just past the live
        /// range for reuse.
        /// </summary>
        protected override void UpdateGameObjects(float dt)
        {
            for (int i = 0; i < gameObjectCount; )
            {
                if (gameObjects[i].Update(1.0f, eye))
                    i++;
                else
                {

                    GameObject t = gameObjects[i];

                    gameObjects[i] = gameObjects[--gameObjectCount];
                    gameObjects[gameObjectCount] = t;
                }
            }
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        /// <summary>
        /// Spawns two groups at P. The first max1 particles fly outward in a random XY direction at
        /// a speed of 0.04 to 0.12, with second to fourth set_obj arguments of 30 to 60, 1 and
        /// 0.025. The next max2 particles stay in place with a random Z angle in [-45, 45) and a
        /// spin in [-2.5, 2.5); their values grow with n, so n = 0 gives 10, 1.5 and 0.08, and n =
        /// 2 gives 20, 4.5 and 0.24.
        /// </summary>
        public void set_obj(Vector3 P, int max1, int max2, Vector4 COL)
        {

            

            for (float n = 0; n < max1; n++ )
            {

                if( gameObjectCount < targetObjectCount )
                {
                    // NextDouble - 0.5 puts each axis in [-0.5, 0.5). Normalizing keeps only the
                    // direction, and the next line sets the length.
                    Vector3 sp = (new Vector3((float)rnd.NextDouble() - 0.5f, (float)rnd.NextDouble() - 0.5f, 0)); 
                    sp.Normalize();
                    sp *= (0.04f + 0.08f * (float)rnd.NextDouble());

                    Vector4 Angle = Vector4.Zero;

                    Vector3 Spin = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    Spin *= 10;    

                    gameObjects[gameObjectCount++].set_obj(P, 30 + ((float)rnd.NextDouble()) * 30, 1f, 0.025f ,sp, Angle, Spin, COL);


                }
            }

            for( float n = 0; n < max2; n++ )
            {
                if( gameObjectCount < targetObjectCount )
                {
                    Vector3 sp        = Vector3.Zero;

                    Vector4 Angle = new Vector4(0, 0, (float)rnd.NextDouble() - 0.5f, 0);
                    Angle *= 90;

                    Vector3 Spin = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    Spin *= 5;

                    gameObjects[gameObjectCount++].set_obj(P, 5 + 5 * (n + 1), 1.5f * (n + 1), 0.08f * (n + 1), sp, Angle, Spin, COL);
                } 

            }

            



        }

        /// <summary>
        /// A configurable form of the first group in set_obj. rm scales each axis before
        /// normalizing, which biases the direction; for example, rm (1, 0) sends every particle
        /// along ±X. Speed is sv plus up to svr, and lt, scl and scls go straight to each particle.
        /// </summary>
        public void set_obj_2(Vector3 P, int max, float lt, Vector2 rm, float sv, float svr, float scl, float scls, Vector4 col)
        {

            for (float n = 0; n < max; n++)
            {

                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 sp = (new Vector3(((float)rnd.NextDouble() - 0.5f)* rm.X, ((float)rnd.NextDouble() - 0.5f)* rm.Y, 0));
                    sp.Normalize();
                    sp *= (sv + svr * (float)rnd.NextDouble());

                    Vector4 Angle = Vector4.Zero;

                    Vector3 Spin = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    Spin *= 10;

                    gameObjects[gameObjectCount++].set_obj(P, lt, scl, scls, sp, Angle, Spin, col);


                }
            }


        }

        /// <summary>
        /// The first group of set_obj with multipliers: v scales the speed, lt scales the 30 to 60
        /// value, and sc scales both scale values. For example, lt 2 gives 60 to 120.
        /// </summary>
        public void set_obj_3(Vector3 P, int max1, float lt,float sc, float v, Vector4 COL)
        {



            for (float n = 0; n < max1; n++)
            {

                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 sp = (new Vector3((float)rnd.NextDouble() - 0.5f, (float)rnd.NextDouble() - 0.5f, 0));
                    sp.Normalize();
                    sp *= (0.04f + 0.08f * (float)rnd.NextDouble());
                    sp *= v;

                    Vector4 Angle = Vector4.Zero;

                    Vector3 Spin = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    Spin *= 10;

                    gameObjects[gameObjectCount++].set_obj(P, (30 + ((float)rnd.NextDouble()) * 30)*lt, 1f * sc, 0.025f * sc, sp, Angle, Spin, COL);


                }
            }



        }

        /// <summary>
        /// Every particle gets the same position P and velocity V and differs only in a random Z
        /// spin in [-180, 180).
        /// </summary>
        public void set_obj_4(Vector3 P, int max1, float lt, float sc, float scv, Vector3 V, Vector4 COL)
        {



            for (float n = 0; n < max1; n++)
            {

                if (gameObjectCount < targetObjectCount)
                {

                    Vector4 Angle = Vector4.Zero;

                    Vector3 Spin = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    Spin *= 360;

                    gameObjects[gameObjectCount++].set_obj(P, lt, sc, scv, V, Angle, Spin, COL);


                }
            }



        }

        public override void Draw(GameTime gameTime)
        {
            // Returning early when nothing is live avoids beginning the model parts' effects for
            // zero instances.
            if (gameObjectCount < 1)
            {
                return;
            }
            DrawGameObjects();
        }

        /// <summary>
        /// Two passes, first with Reversing -1, scale 0.8 and alpha 0.25, then at full scale and
        /// alpha. Each DestinationBlend change follows its pass, so One is current when the second
        /// pass starts and InverseSourceAlpha is left set afterwards.
        /// </summary>
        void DrawGameObjects()
        {

            {
                DrawGameObjectsWithShaderInstancing(-1, 0.8f, 0.25f);
                GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            }

            {
                DrawGameObjectsWithShaderInstancing(1, 1, 1);
                GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            }


        }

        /// <summary>
        /// Batches of at most part.MaxInstances; for example, 120 particles with a limit of 50 draw
        /// as 50, 50 and 20. i advances inside the inner loop, so each batch continues where the
        /// previous one stopped.
        /// </summary>
        void DrawGameObjectsWithShaderInstancing(float rev, float sc, float al)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {

                if (instanceParam0.Length < part.MaxInstances)
                {

                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];

                }

                Effect shader = part.Effect;

                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                shader.Parameters["Reversing"].SetValue(rev);

                for (int i = 0; i < gameObjectCount; )
                {
                    int instancesThisBatch = Math.Min(gameObjectCount - i, part.MaxInstances);

                    for (int q = 0; q < instancesThisBatch; q++)
                    {
                        // params0 carries the X and Y position, the Z-axis rotation and the scale
                        // times sc; params1 carries RGB and the alpha times al.
                        instanceParam0[q].X = gameObjects[i].Position.X;
                        instanceParam0[q].Y = gameObjects[i].Position.Y;

                        instanceParam0[q].Z = gameObjects[i].RotateAxis.Z;
                        instanceParam0[q].W = gameObjects[i].Scale * sc;

                        instanceParam1[q].X = gameObjects[i].color.X;
                        instanceParam1[q].Y = gameObjects[i].color.Y;

                        instanceParam1[q].Z = gameObjects[i].color.Z;
                        instanceParam1[q].W = gameObjects[i].color.W * al;

                        ++i;

                    }

                    shader.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    shader.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);

                    // CommitChanges applies the parameter values set inside part.Begin/End before
                    // this batch is drawn.
                    shader.CommitChanges();

                    part.Draw(instancesThisBatch);
                }

                part.End();
            }

        }


        public int get_gameObjectCount()
        {
            return gameObjectCount;
        }


    }
}
