/*
 * Keeps a pool of up to 50 bomb-effect objects and draws them with one shader-instanced model.
 * Callers start objects through set_obj. Each Update advances every live object and swap-removes
 * any whose Update returns false, so live objects always fill slots 0 to gameObjectCount-1. Draw
 * copies those slots into three per-instance Vector4 arrays and renders them in batches, twice per
 * frame under different blend settings. set_obj needs LoadContent to have run first, since
 * LoadContent allocates the gameObjects array.
 */
using System;
using System.Linq;

using DX = Microsoft.DirectX;
using DI= Microsoft.DirectX.DirectInput;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using InstancePipeline;

using ST = Microsoft.Xna.Framework.Graphics.StencilOperation;
using CF = Microsoft.Xna.Framework.Graphics.CompareFunction;

namespace jalvaNex
{
    class jiki_arm_03_bom_effect : DrawableGameComponent
    {
        protected const int InitialGameObjectCount = 50;    // 初期化
        protected const int MAX = 60;  // 表示の最大数
        EYE_STATE eye;
        Game this_game;

        protected GameObject[] gameObjects = null;
        int gameObjectCount = 0;
        Random rnd = null;

        Model mod;
        InstancedModel instancedModel;

        protected int drop_count = 1;
        /// <summary>
        /// Ceiling on live objects. set_obj refuses new ones once it is reached, and
        /// UpdateGameObjects trims the count back to it. At 50 it sits below MAX (60), so slots 50
        /// to 59 stay unused.
        /// </summary>
        private int targetObjectCount = InitialGameObjectCount;

        /// <summary>
        /// Per-instance scratch buffers with one entry per instance in a batch.
        /// DrawGameObjectsWithShaderInstancing swaps in larger arrays when a model part allows more
        /// instances than they hold.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[InitialGameObjectCount];
        Vector4[] instanceParam1 = new Vector4[InitialGameObjectCount];
        Vector4[] instanceParam2 = new Vector4[InitialGameObjectCount];
        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];


        public jiki_arm_03_bom_effect(Game game, EYE_STATE E, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;

            rnd = new Random(Random_Seed);
            DrawOrder = 80;
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/BOM/3D_2/3d_bom");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/BOM/3D_2/3d_bom_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            InitializeGameObjects();

        }
        

        private void InitializeGameObjects()
        {

            gameObjects = new GameObject[MAX];
        }

     
        public override void Update(GameTime gameTime)
        {

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;   // 経過時間
            UpdateGameObjects(dt);
        }

        private void UpdateGameObjects(float dt)
        {


            // 実行中のオブジェクト全てを更新する
            for (int i = 0; i < gameObjectCount; )
            {
                // The step passed is a fixed 1f rather than dt, so objects advance per frame, not
                // per second.
                if (gameObjects[i].Update(1f,eye))
                {
                    // まだ表示中
                    i++;
                }
                else
                {
                    //オブジェクト削除
                    GameObject temp = gameObjects[i];
                    // Swap-remove: the last live object moves into slot i, and the finished one is
                    // parked just past the live range so a later set_obj reuses it. i is not
                    // advanced, so the moved object is still updated this frame. Live order is not
                    // kept.
                    gameObjects[i] = gameObjects[--gameObjectCount];
                    gameObjects[gameObjectCount] = temp;
                }
            }
            // If the ceiling has been lowered, objects above it are dropped without their Update
            // being checked.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
                
            }
        }

        /// <summary>
        /// Starts an object in the next free slot, or does nothing when targetObjectCount objects
        /// are already live. RR fills X, Y and Z of a Vector4 whose W stays 0, and the G vector
        /// passed on is zero.
        /// </summary>
        public void set_obj(Vector3 P,Vector3 RR,float LT,float SCL, float SCLV, Vector4 COL)
        {
            if (gameObjectCount < targetObjectCount)
            {
                Vector3 G = Vector3.Zero;
                
                Vector4 R = Vector4.Zero;
                R.X = RR.X; R.Y = RR.Y; R.Z = RR.Z;
                // The random draw still advances rnd, which keeps the seeded sequence in step, but
                // multiplying by zero leaves RV as the zero vector.
                Vector3 RV = new Vector3(0, 0, ((float)rnd.NextDouble() - 0.5f)); RV *= 0;
                gameObjects[gameObjectCount++].set_obj(P, LT, SCL, SCLV, G, R, RV, COL);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1)
            {
                return;
            }

            DrawGameObjects();

        }

        private void DrawGameObjects()
        {
            {
                // First pass: Reversing -1, 80% scale and a quarter of each object's alpha, under
                // whatever DestinationBlend is already set.
                this.DrawGameObjectsWithShaderInstancing(-1f, 0.8f, 0.25f);


                {
                    // The second pass draws additively (destination factor One) at full scale and
                    // alpha over the first.
                    GraphicsDevice.RenderState.DestinationBlend = Blend.One;

                    this.DrawGameObjectsWithShaderInstancing(1f, 1f, 1f);


                    // Restores alpha blending for components that draw later.
                    GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
                }

            }
        }

        private void DrawGameObjectsWithShaderInstancing(float rev, float sc, float al)
        {


            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // The buffers only grow, so batchSize, which is capped by MaxInstances, always
                // fits in them.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }


                Effect effect = part.Effect;
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());
                effect.Parameters["Reversing"].SetValue(rev);
                for (int i = 0; i < gameObjectCount; )
                {
                    // Example: 30 live objects with a limit of 20 are drawn as a batch of 20, then
                    // a batch of 10. Entries past batchSize keep stale values from the previous
                    // batch, and only batchSize is passed to part.Draw.
                    int batchSize = Math.Min(gameObjectCount - i, part.MaxInstances);

                    for (int j = 0; j < batchSize; j++)
                    {
                        instanceParam0[j].X = gameObjects[i].Position.X;
                        instanceParam0[j].Y = gameObjects[i].Position.Y;
                        instanceParam0[j].Z = gameObjects[i].Position.Z;
                        instanceParam0[j].W = gameObjects[i].Scale * sc;

                        instanceParam1[j].X = gameObjects[i].RotateAxis.X;
                        instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
                        instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
                        // Every instance gets a constant 0.25 in this W slot. The shot component
                        // sends each object's Rotation here instead.
                        instanceParam1[j].W = 0.25f;

                        instanceParam2[j].X = gameObjects[i].color.X;
                        instanceParam2[j].Y = gameObjects[i].color.Y;
                        instanceParam2[j].Z = gameObjects[i].color.Z;
                        instanceParam2[j].W = gameObjects[i].color.W * al;
                        i++;

                    }

                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    effect.CommitChanges();


                    part.Draw(batchSize);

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
