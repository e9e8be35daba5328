/*
 * Pools short-lived effect particles (sparks, shockwave rings and tuned bursts) and draws them
 * with shader instancing. The set_obj methods fill free slots at the end of a fixed array, and
 * each spawn is silently dropped once the live count reaches the 700 cap. UpdateGameObjects, an
 * override of the base class hook, swap-removes objects whose Update returns false. LoadContent
 * must run before any spawn, since it creates the array. Draw renders every live object twice,
 * packing per-object data into shader arrays in batches sized by each model part's instance limit.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;


using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

using InstancePipeline;

namespace jalvaNex
{
    class Bom_effect_02 : bom_base
    {


        /// <summary>
        /// This is the cap on live objects; MAX sizes the array ten slots larger, and every spawn
        /// checks against targetObjectCount (this value), not MAX.
        /// </summary>
        protected const int InitialGameObjectCount = 700;
        protected const int MAX = InitialGameObjectCount + 10;

        private EYE_STATE eye;
        private Game this_game;
        protected int drop_count = 1;

        private GameObject[] gameObjects;
        private int targetObjectCount = InitialGameObjectCount;
        /// <summary>
        /// Slots 0 to gameObjectCount - 1 are live; slots past them hold removed objects that are
        /// free for reuse.
        /// </summary>
        private int gameObjectCount;
        private Random rnd;
        private Model mod;
        private InstancedModel instancedModel;
        /// <summary>
        /// Per-instance shader data, grown in DrawGameObjectsWithShaderInstancing when a model part
        /// allows more than 50 instances per draw.
        /// </summary>
        private Vector4[] instanceParam0 = new Vector4[50];
        private Vector4[] instanceParam1 = new Vector4[50];
        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        /// <summary>
        /// The seed fixes the random sequence, so the same spawn calls give the same particles.
        /// DrawOrder 80 draws this after components with a lower DrawOrder, such as the 65 used by
        /// GUN_11_SHOT01.
        /// </summary>
        public Bom_effect_02(Game game, EYE_STATE E, ALL_Slow S, int Random_Seed)
            : base(game)
        {

            this_game = game;
            eye = E;
            slow = S;

            rnd = new Random(Random_Seed);

            DrawOrder = 80;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            mod = Game.Content.Load<Model>("MODEL/BOM/bom_02_ef");

            instancedModel = Game.Content.Load<InstancedModel>("MODEL/BOM/bom_02_ef_in");
            // Shader instancing matches the draw path, which passes per-instance data through the
            // ShaderInstanceParams effect arrays.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);
            // The pool is allocated only here, so spawning before content loads would index a null
            // array.
            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            gameObjects = new GameObject[MAX];
        }

        protected override void UpdateGameObjects(float dt)
        {
            // The index advances only when the object survives, because a removed object's slot
            // receives the last live object, which must be tested next. Example: with 3 live and
            // slot 0 expiring, slot 2 moves to 0, the count drops to 2, and slot 0 is tested
            // again.
            for (int i = 0; i < gameObjectCount; )
            {
                // Every call advances objects by a fixed step of 1 regardless of dt, so motion is
                // tied to the frame count.
                if (!gameObjects[i].Update(1f, eye))
                {
                    GameObject gameObject = gameObjects[i];
                    // Swapping rather than overwriting keeps the expired object in the array just
                    // past the live range, so a later set_obj on that slot reuses it.
                    gameObjects[i] = gameObjects[--gameObjectCount];
                    gameObjects[gameObjectCount] = gameObject;
                }
                else i++;
            }

            if (targetObjectCount < gameObjectCount) gameObjectCount = targetObjectCount;
        }
        /// <summary>
        /// Spawns max1 sparks and then max2 shockwave objects at P with colour COL; each is added
        /// only while the cap has room, so the rest of a large request is dropped.
        /// </summary>
        public void set_obj(Vector3 P,int  max1, int max2, Vector4 COL)
        {
//火花
            for (float i = 0; i < max1; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    // The direction is random in the XY plane; after normalising, the speed is
                    // 0.04 to 0.12, and the second set_obj argument is 30 to 60.
                    Vector3 movV = new Vector3((float)rnd.NextDouble() - 0.5f, (float)rnd.NextDouble() - 0.5f, 0);
                    movV.Normalize();
                    movV *= 0.04f + 0.08f * (float)rnd.NextDouble();
                    Vector4 R = Vector4.Zero;
                    // Spin about Z falls between -5 and 5.
                    Vector3 mR = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    mR *= 10;
                    gameObjects[gameObjectCount++].set_obj(P, 30f+(float)rnd.NextDouble()*30f,1f,0.025f,movV,R,mR,COL);
                }
            }
//衝撃派
            for (float i = 0; i < max2; i++)
            {
                
                // Each ring grows with its index: i = 0 passes 10, 1.5 and 0.08, and i = 1 passes
                // 15, 3 and 0.16.
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 movV = Vector3.Zero;
                    // The ring does not move; it gets a fixed starting rotation about Z between
                    // -45 and 45 and a spin between -2.5 and 2.5.
                    Vector4 R = new Vector4(0,0,(float)rnd.NextDouble() - 0.5f,0);
                    R *= 90;
                    Vector3 mR = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    mR *= 5;
                    gameObjects[gameObjectCount++].set_obj(P, 5f + 5f * (i+1), 1.5f*(i+1), 0.08f*(i+1),
                        movV, R, mR,  COL);
                }
            }
        }

        /// <summary>
        /// Like the spark loop, but rm stretches the random direction per axis before normalising,
        /// so rm = (1, 0) keeps every particle on the X axis. The speed runs from sv to sv + svr,
        /// and lt, scl and scls pass through unchanged.
        /// </summary>
        public void set_obj_2(Vector3 P, int max,float lt, Vector2 rm,float sv,float svr,float scl,float scls, Vector4 col)
        {
            for (float i = 0; i < max; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 movV = new Vector3(((float)rnd.NextDouble() - 0.5f)*rm.X, ((float)rnd.NextDouble() - 0.5f)*rm.Y, 0);
                    movV.Normalize();
                    movV *= (sv + svr * (float)rnd.NextDouble());
                    Vector4 R = Vector4.Zero;
                    Vector3 mR = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    mR *= 10;
                    gameObjects[gameObjectCount++].set_obj(P, lt, scl, scls, movV, R, mR, col);
                }
            }
        }
        //燃焼長め
        public void set_obj_3(Vector3 P, int max1,float lt,float sc,float v, Vector4 COL)
        {
            // This is the spark recipe with the 30 to 60 value scaled by lt, both scale arguments
            // by sc and the speed by v. A negative v sends each particle opposite its random
            // direction.
            for (float i = 0; i < max1; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 movV = new Vector3((float)rnd.NextDouble() - 0.5f, (float)rnd.NextDouble() - 0.5f, 0);
                    movV.Normalize();
                    movV *= 0.04f + 0.08f * (float)rnd.NextDouble();
                    movV *= v;
                    Vector4 R = Vector4.Zero;
                    Vector3 mR = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    mR *= 10;
                    gameObjects[gameObjectCount++].set_obj(P, (30f + (float)rnd.NextDouble() * 30f)*lt, 1f*sc, 0.025f*sc, movV, R, mR, COL);
                }
            }
        }
        /// <summary>
        /// Spawns max1 copies with the same velocity V and settings; they differ only in spin,
        /// which is random between -180 and 180.
        /// </summary>
        public void set_obj_4(Vector3 P, int max1, float lt, float sc, float scv, Vector3 V, Vector4 COL)
        {
            for (float i = 0; i < max1; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector4 R = Vector4.Zero;
                    Vector3 mR = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    mR *= 360;
                    gameObjects[gameObjectCount++].set_obj(P, lt, sc, scv, V, R, mR, COL);
                }
            }
        }
        //--------------------------
        public override void Draw(GameTime gameTime)
        {
            // When the pool is empty, nothing is drawn and render state is left untouched.
            if (gameObjectCount < 1) return;
            DrawGameObjects();
        }

        /// <summary>
        /// The first pass draws at 0.8 scale and quarter alpha with Reversing -1, under whatever
        /// destination blend is already set.
        /// </summary>
        private void DrawGameObjects()
        {

//発光
            DrawGameObjectsWithShaderInstancing(-1, 0.8f, 0.25f);
            // Switches to additive blending for the second pass, which uses full size, full alpha
            // and Reversing 1.
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
//反発光
            DrawGameObjectsWithShaderInstancing(1, 1, 1);
            // Restores the InverseSourceAlpha destination blend so components drawn later do not
            // inherit additive blending.
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

        }

        /// <summary>
        /// rev goes to the effect's Reversing parameter, sc scales each object's Scale and al
        /// scales its alpha. Only X and Y of Position are sent; the Z slot carries the Z rotation
        /// instead.
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(float rev,float sc,float al)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // The arrays only grow, so they always hold a full batch for any part seen so far.
                if (instanceParam0.Length < part.MaxInstances) {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                }


                Effect effect = part.Effect;
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());
                
                effect.Parameters["Reversing"].SetValue(rev);

                // Objects are sent in batches of at most MaxInstances. Example: 120 live objects
                // with a limit of 50 draw as 50, 50 and 20; in the last batch, entries from 20 on
                // still hold old data, but only numInstances are drawn.
                for (int i = 0; i < gameObjectCount; )
                {
                    int numInstances = Math.Min(gameObjectCount - i, part.MaxInstances);//配列とオブジェクト数の低い方

                    for (int j = 0; j < numInstances; j++, i++)
                    {
                        instanceParam0[j].X = gameObjects[i].Position.X;
                        instanceParam0[j].Y = gameObjects[i].Position.Y;
                        instanceParam0[j].Z = gameObjects[i].RotateAxis.Z;
                        instanceParam0[j].W = gameObjects[i].Scale * sc;

                        instanceParam1[j].X = gameObjects[i].color.X;
                        instanceParam1[j].Y = gameObjects[i].color.Y;
                        instanceParam1[j].Z = gameObjects[i].color.Z;
                        instanceParam1[j].W = gameObjects[i].color.W*al;
                    }

                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    // CommitChanges is needed because the parameters change after part.Begin,
                    // while the effect is already active.
                    effect.CommitChanges();
                    part.Draw(numInstances);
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
