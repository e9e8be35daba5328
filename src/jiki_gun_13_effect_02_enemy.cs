/*
 * Keeps a pool of ring effects that other code spawns through set_obj, ages them each frame, and
 * draws every live one in batched shader-instancing calls with additive blending. Live objects
 * occupy the first gameObjectCount slots. Finished ones are swapped past that count, and their
 * objects are reused by later spawns. Aging stops entirely while all_e.get_slow(0) is true, and
 * nothing is drawn when the pool is empty. LoadContent must run before set_obj because it creates
 * the pool array.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics.PackedVector;        //Advanced
using InstancePipeline;        // ShaderInstance

namespace jalvaNex
{
    class jiki_gun_13_effect_02_enemy : DrawableGameComponent
    {

        //------------------------------------------
        // variable
        //------------------------------------------
        // ModelInstance
        public const int InitialGameObjectCount = 50;
        /// <summary>
        /// The array holds MAX slots, but spawning stops at targetObjectCount (50).
        /// </summary>
        protected const int MAX = 60;                                  // 更新　OBJ　の最大数
        private int targetObjectCount = InitialGameObjectCount;         // 更新前　OBJ　の数

        // private       
        private EYE_STATE eye;
        private Game this_game;
        private All_effect all_e;

        private Light_effect_01_obj[] gameObjects;
        /// <summary>
        /// Per-instance shader parameters. They are grown at draw time when a model part accepts
        /// more instances per batch than their length.
        /// </summary>
        private Vector4[] instanceParam0 = new Vector4[InitialGameObjectCount];      //nstance 用
        private Vector4[] instanceParam1 = new Vector4[InitialGameObjectCount];
        private Vector4[] instanceParam2 = new Vector4[InitialGameObjectCount];
        private int gameObjectCount;
        /// <summary>
        /// Seeded from the constructor argument, so the random spin offsets repeat for the same
        /// seed.
        /// </summary>
        private System.Random rnd;

        private int ef_timer;

        private Model mod;
        private InstancedModel instancedModel;          // shaderInstancing

        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[InitialGameObjectCount + 10];



        public jiki_gun_13_effect_02_enemy(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            // variable
            this_game = game;
            eye = E;
            all_e = AL;

            rnd = new Random(Random_Seed);

            // shaderInstancing
            DrawOrder = 80;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>(@"MODEL/jiki/raser/ring/raser_ring");

            // instancing
            instancedModel = this_game.Content.Load<InstancePipeline.InstancedModel>(@"MODEL/jiki/raser/ring/raser_ring_in");
            // Selects shader instancing. Per-instance data is then sent as the
            // ShaderInstanceParams arrays in DrawGameObjectsWithShaderInstancing.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);


            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            // ゲーム中のオブジェクト配列を初期化
            gameObjects = new Light_effect_01_obj[MAX];


            // ゲーム中オブジェクトの数はゼロ（インスタンシング・フルスクリーンサンプル）
            gameObjectCount = 0;


        }



        public void set_obj(Vector3 P, float LT, Vector3 V, Vector3 r,Vector3 RS, float slc, float slcv, Vector4 COL)
        {

            // Requests beyond targetObjectCount live effects are dropped silently.
            if (gameObjectCount < targetObjectCount)
            {
                // Adds a random Y rotation of -180 to 179 degrees (Next excludes its upper bound),
                // so rings spawned together face different ways.
                Vector4 R = new Vector4(r.X, r.Y + rnd.Next(-180, 180), r.Z, 0);


                // This loop runs exactly once, and the inner capacity check repeats the outer one.
                for (float i = 0; i < 1; i++)
                {
                    if (gameObjectCount < targetObjectCount)
                    {
                        // Reuses the object already sitting in the next free slot, reinitialising
                        // it with this spawn's values.
                        gameObjects[gameObjectCount++].set_obj(P, LT, slc, slcv, V, R, RS, COL);
                    }
                }

            }
        }

   

        public override void Update(GameTime gameTime)
        {

            // While slow is on, effects neither age nor expire, but Draw still renders them.
            if (all_e.get_slow(0))
            {
                return;
            } 

            float dt = 0;



            UpdateGameObjects(dt);
      
        }

        private void UpdateGameObjects(float dt)
        {

            ef_timer++;

            if (ef_timer > 100)
            {
                ef_timer = 0;
            }

            // j advances only for objects that stay alive. When one ends, void_obj moves the last
            // live object into slot j, which is then checked in the same pass.
            for (int j = 0; j < gameObjectCount; )
            {

                if (gameObjects[j].Update(1.5f, eye))
                {

                    j++;
                }
                else
                {

                    void_obj(j);
                }

            }


            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        /// <summary>
        /// Swap-removal: the live count drops by one and the finished object is parked just past
        /// it, so nothing is allocated or lost, but live order is not kept. For example, with 5
        /// live and i = 1, slot 1 takes slot 4's object and the count becomes 4.
        /// </summary>
        private void void_obj(int i)
        {
            // 最後尾のﾃﾞｰﾀと入れ替える
            Light_effect_01_obj temp = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = temp;
        }


        public int get_max()
        {
            return gameObjectCount;
        }

        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1) return;

            // DrawGameObjects
            DrawGameObjects();
        }

        private void DrawGameObjects()
        {
            // DestinationBlend One adds each ring's color onto what is already drawn. Afterwards
            // the state is set to InverseSourceAlpha.
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;

            DrawGameObjectsWithShaderInstancing(1f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }




        private void DrawGameObjectsWithShaderInstancing(float scl)
        {

            // パーツごとに描画
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // 配列が小さければ大きい配列を用意
                if (instanceParam0.Length < part.MaxInstances)
                {
                    // All three arrays are resized together based on instanceParam0's length, so
                    // they always share one size.
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }


                // インスタンシング用のエフェクトを取得
                Effect effect = part.Effect;

                // 描画準備
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());




                // 全インスタンスをバッファサイズごとに
                for (int baseIndex = 0; baseIndex < gameObjectCount; )
                {

                    // このループで描画するインスタンス数
                    int numInstances = Math.Min(gameObjectCount - baseIndex, part.MaxInstances);

                    // シェーダ用のパラメータ配列を作成
                    for (int i = 0; i < numInstances; ++i)
                    {
                        // baseIndex advances inside this loop, so each outer pass resumes where
                        // the last batch stopped. For example, 50 live objects with MaxInstances
                        // 20 draw as batches of 20, 20 and 10.
                        instanceParam0[i].X = gameObjects[baseIndex].Position.X;
                        instanceParam0[i].Y = gameObjects[baseIndex].Position.Y;
                        instanceParam0[i].Z = gameObjects[baseIndex].Position.Z;
                        // W carries Scale times scl, and this component always passes 1.
                        instanceParam0[i].W = gameObjects[baseIndex].Scale * scl;


                        instanceParam1[i].X = gameObjects[baseIndex].RotateAxis.X;
                        instanceParam1[i].Y = gameObjects[baseIndex].RotateAxis.Y;
                        instanceParam1[i].Z = gameObjects[baseIndex].RotateAxis.Z;
                        // The rotation angle is packed into W beside its axis.
                        instanceParam1[i].W = gameObjects[baseIndex].Rotation;

                        instanceParam2[i].X = gameObjects[baseIndex].color.X;
                        instanceParam2[i].Y = gameObjects[baseIndex].color.Y;
                        instanceParam2[i].Z = gameObjects[baseIndex].color.Z;
                        instanceParam2[i].W = gameObjects[baseIndex].color.W;

                        ++baseIndex;
                    }

                    // シェーダにインスタンシング用のパラメータを送る
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    // シェーダにインスタンシング用のパラメータを送る
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    // シェーダにインスタンシング用のパラメータを送る
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    // 変更を確定
                    effect.CommitChanges();

                    // 描画
                    part.Draw(numInstances);
                }


                // 描画終了処理・ステート変更確定
                part.End();
            }
        }
    }
}
