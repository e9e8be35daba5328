/*
 * Runs a pool of up to 200 particles that only animate and fade. set_obj spawns each one with a
 * random downward heading, spin, velocity and warm color. UpdateGameObjects steps them every frame
 * and fades alpha with the remaining life, and Draw renders them additively through shader
 * instancing. Live particles sit in slots 0 to gameObjectCount - 1, and a finished one is swapped
 * with the last live slot, so order is not kept. Nothing here deals damage or spawns further
 * effects, and LoadContent must run before set_obj because it allocates the pool.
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
    /// <summary>

    /// This is a game component that implements IUpdateable.

    /// 

    /// 最終更新

    /// 旋風

    /// </summary>

    class stage2_konoha : Microsoft.Xna.Framework.DrawableGameComponent
    {

        /// <summary>

        /// The initial number of global game objects to create

        /// </summary>

        public const int InitialGameObjectCount = 200;

         /// <summary>
         /// Pool array size; set_obj stops at targetObjectCount (200), so the last ten slots are
         /// never filled.
         /// </summary>
         protected const int MAX = 210;

        private EYE_STATE eye;



        private Game this_game;



        /// <summary>
        /// Live-object cap checked by set_obj; after each update the count is also clamped down to
        /// it.
        /// </summary>
        protected int targetObjectCount = InitialGameObjectCount;

        private jiki_shot_01_obj[] gameObjects;

        private int gameObjectCount;

        private Random rnd;

        protected Model mod;

        protected InstancedModel instancedModel;



        protected All_effect all_e;



        //InstanceParam*は、描画時にエフェクトのパラメータにセットされる定数配列



        //InstanceParam0.XYZにワールド座標、InstanceParam0.Wにスケール

        Vector4[] instanceParam0 = new Vector4[50];



        //InstanceParam1はオブジェクトの回転

        Vector4[] instanceParam1 = new Vector4[50];



        Vector4[] instanceParam2 = new Vector4[50];





        //毎フレームセットされる頂点バッファInstanceData用

        protected ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];



        protected Vector3 jiki_pos = new Vector3(0,0,0);







        // エフェクトインスタンシング

        // 使用開始

        public stage2_konoha(Game game, EYE_STATE E, All_effect AL, int Random_Seed)

            : base(game)
        {

            this_game = game;

            eye = E;

            all_e = AL;


            // Every spawn property comes from this generator, so a given seed and call order give
            // the same particles.
            rnd = new Random(Random_Seed);



            // DrawOrder 65 draws this before components with a higher DrawOrder, such as the shots
            // at 70.
            DrawOrder = 65;
        }



        protected override void Dispose(bool disposing)
        {

            base.Dispose(disposing);

        }

        
        protected override void LoadContent()
        {

            //モデルのロード

            mod = this_game.Content.Load<Model>("MODEL/Light_ef/ST2/konoha_effect");
            
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/Light_ef/ST2/konoha_effect_in");

            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);



            // The pool is only allocated here, so set_obj and updates need LoadContent to have run
            // first.
            InitializeGameObjects();

        }





        void InitializeGameObjects()
        {

            gameObjects = new jiki_shot_01_obj[MAX];

            gameObjectCount = 0;

        }





        /// <summary>
        /// Adds one particle at P if fewer than 200 are live; otherwise the call does nothing.
        /// </summary>
        public void set_obj(Vector3 P,Vector3 r)
        {

            if (gameObjectCount < targetObjectCount)
            {

               
                // Heading points down with horizontal spread: NextDouble 0.9 gives (0.4, -1, 0),
                // about (0.371, -0.928, 0) after Normalize.
                Vector3 D = new Vector3((float)rnd.NextDouble()-0.5f, -1, 0);
                D.Normalize();

                // Each component is a random value in [-90, 90).
                Vector4 r2 = new Vector4((((float)rnd.NextDouble() * 1)-0.5f)*180, (((float)rnd.NextDouble() * 1)-0.5f)*180,
                        (((float)rnd.NextDouble() * 1)-0.5f)  *180, 0);





                // Each component is random in [-1.5, 1.5).
                Vector3 v = new Vector3(((float)rnd.NextDouble() - 0.5f) * 3, ((float)rnd.NextDouble() - 0.5f) *3,
                     ((float)rnd.NextDouble() - 0.5f) * 3);

                
                


               // The RGB draws are weighted 150, 60 and 20, so red tends to dominate. Because W is
               // 0, Normalize scales RGB to unit length: draws of 0.5 give (75, 30, 10), about
               // (0.92, 0.37, 0.12). W is then set to 1.
               Vector4 coller =new Vector4((float)rnd.NextDouble()*150,(float)rnd.NextDouble()*60,(float)rnd.NextDouble()*20,0);
               coller.Normalize();
               coller.W = 1;

               if (gameObjectCount < targetObjectCount)
                {

                    // The second argument is a random integer from 60 to 119 and the third a
                    // random float in [2, 4).
                    gameObjects[gameObjectCount++].set_obj(P, 60 + rnd.Next(0, 60), (float)rnd.NextDouble() * 2 + 2, 0, D, r2,v,coller);
                    // HP is fixed at 1; nothing in this class lowers it.
                    gameObjects[gameObjectCount - 1].set_HP(1);
                    // Rotation is overwritten after set_obj with a value in [1, 3.5).
                    gameObjects[gameObjectCount-1].Rotation = (float)rnd.NextDouble() * 2.5f + 1;

                }

            }

        }



        public void set_jiki_pos(Vector3 P)
        {

            jiki_pos = P;

        }



        /// <summary>

        /// Allows the game component to update itself.

        /// </summary>

        /// <param name="gameTime">Provides a snapshot of timing values.</param>

        public override void Update(GameTime gameTime)
        {


            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            UpdateGameObjects(dt);


        }
        

        void UpdateGameObjects(float dt)
        {

            int i = 0;

            while (i < gameObjectCount)
            {

                // Update with the factor 1.25f returns false once the particle is finished.
                if (gameObjects[i].Update(1.25f, eye))
                {

                    // Alpha falls linearly with the remaining life: alfa_def 1 with LifeTime 30
                    // out of 120 gives 0.25.
                    float alf = gameObjects[i].LifeTime / gameObjects[i].LifeTime_def;

                    gameObjects[i].color.W = gameObjects[i].alfa_def * alf;
                    
                    i++;

                }

                else
                {



                    // No increment here: void_obj moves the last live particle into slot i, and
                    // the loop processes it next.
                    void_obj(i);



                }

            }

            // Keeps gameObjectCount at or below targetObjectCount; particles beyond the cap are
            // dropped.
            if (targetObjectCount < gameObjectCount)
            {

                gameObjectCount = targetObjectCount;

            }

        }




        /// <summary>
        /// Swap-removal in constant time: the last live particle fills slot i, the removed one is
        /// parked just past the live range, and the count drops by one.
        /// </summary>
        void void_obj(int i)
        {

            jiki_shot_01_obj ob = gameObjects[i];

            // 消失の処理

            gameObjects[i] = gameObjects[--gameObjectCount];

            gameObjects[gameObjectCount] = ob;

        }



        public int get_max()
        {

            return gameObjectCount;

        }



        /// <summary>

        /// Draws all the GameObjects that have been added to this fairy

        /// GameObjectManager.

        /// </summary>

        public override void Draw(GameTime gameTime)
        {


              // With no live particles, nothing is drawn and the blend state is left alone.
              if (gameObjectCount < 1)
            {

                return;

            }

               // アドティブカラー
                 GraphicsDevice.RenderState.DestinationBlend = Blend.One;



            // DestinationBlend One makes particle colors add onto the scene; afterwards the state
            // is set to InverseSourceAlpha for later components.
            DrawGameObjects();



            // ブレンドカラー
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;


        }



        // 描画
        void DrawGameObjects()
        {


            // 通とう

            DrawGameObjectsWithShaderInstancing(1);


        }

        /// <summary>
        /// Each part draws at most MaxInstances particles per call, with scl scaling every size.
        /// Alpha comes straight from color.W, which is already faded in UpdateGameObjects.
        /// </summary>
        void DrawGameObjectsWithShaderInstancing(float scl)
        {

            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {




                // InstanceParamが十分な配列長かどうかチェック
                if (instanceParam0.Length < part.MaxInstances)
                {
                    // The three arrays grow together to the part's limit so a full batch fits.
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];

                }


                Effect effect = part.Effect;
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                // j runs across batches and is advanced in the fill loop, which ends the outer
                // loop once every particle is copied.
                for (int j = 0; j < gameObjectCount; )
                {

                    int instncs = Math.Min(gameObjectCount - j, part.MaxInstances);
                    for (int i = 0; i < instncs; i++)
                    {

                        {

                            // エフェクトに渡すパラメータに位置、回転値等をセット
                            instanceParam0[i].X = gameObjects[j].Position.X;
                            instanceParam0[i].Y = gameObjects[j].Position.Y;
                            instanceParam0[i].Z = gameObjects[j].Position.Z;
                            instanceParam0[i].W = gameObjects[j].Scale * scl;

                            // 回転
                            instanceParam1[i].X = gameObjects[j].RotateAxis.X;
                            instanceParam1[i].Y = gameObjects[j].RotateAxis.Y;
                            instanceParam1[i].Z = gameObjects[j].RotateAxis.Z;
                            instanceParam1[i].W = gameObjects[j].Rotation;

                            instanceParam2[i].X = gameObjects[j].color.X;
                            instanceParam2[i].Y = gameObjects[j].color.Y;
                            instanceParam2[i].Z = gameObjects[j].color.Z;
                            instanceParam2[i].W = gameObjects[j].color.W;




                            j++;
                        }

                    }

                    // Whole arrays are uploaded; slots past instncs keep values from an earlier
                    // batch, and Draw is passed instncs as the count.
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);

                    effect.CommitChanges();
                    part.Draw(instncs);

                }

                part.End();

            }

        }



          // 通常の当たり判定 -> ボムは bullets_s_manager で管理
        public virtual float hit_check(Vector3 P, Vector4 H)
        {

            // Returns 0 for every input, so these particles never register a hit.
            return 0;

        }

    }

}
