/*
 * Keeps a fixed-size pool of effect objects, steps each one once per frame and draws every live
 * one with hardware instancing. LoadContent loads the instanced model and only then creates the
 * pool, so set_obj, which writes straight into the array, can only be used after content has
 * loaded. set_obj fills the next free slot while fewer than targetObjectCount entries are live.
 * UpdateGameObjects swap-removes finished entries, so the live ones always occupy indices 0 to
 * gameObjectCount - 1. Draw copies those entries into three Vector4 arrays per batch and hands
 * them to each model part's effect under additive destination blending.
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
    /// Drawn at DrawOrder 80, after components with a lower DrawOrder; camera matrices come from
    /// the shared EYE_STATE and the slow check from the shared All_effect.
    /// </summary>
    class jiki_gun_13_effect_02 : Microsoft.Xna.Framework.DrawableGameComponent
    {

        //インスタンス数

        public const int InitialGameObjectCount = 50;

        /// <summary>
        /// Array length 60; set_obj stops at targetObjectCount (50), so slots 50 to 59 are never
        /// filled.
        /// </summary>
        protected const int MAX = InitialGameObjectCount + 10;

        //目線

        EYE_STATE eye;
        Game this_game;

        //オブジェクト目標数
        int targetObjectCount = InitialGameObjectCount;
        //オブジェクト
        Light_effect_01_obj[] gameObjects;
        //オブジェクト数
        int gameObjectCount;
        //乱数
        System.Random rnd;
        //モデル
        Model mod;

        // Instancing Test
        InstancedModel instancedModel;
        /// <summary>
        /// Per-instance shader data for one batch: position with scale in W, rotation axis with
        /// angle in W, and colour; the draw loop grows all three together when a model part allows
        /// more instances than they hold.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[InitialGameObjectCount];
        Vector4[] instanceParam1 = new Vector4[InitialGameObjectCount];
        Vector4[] instanceParam2 = new Vector4[InitialGameObjectCount];
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];



        //エフェクト用
        All_effect all_e;


        /// <summary>
        /// Counts update calls from 0 to 100 and wraps to 0 on the next call.
        /// </summary>
        int ef_timer;

        //コンストラクタ
        public jiki_gun_13_effect_02(Game game, EYE_STATE E, All_effect AL, int Random_Seed) : base(game)
        {

            //ゲーム参照
            this_game = game;
            //目線参照
            this.eye = E;
            //全エフェクト参照
            all_e = AL;

            //乱数
            this.rnd = new System.Random(Random_Seed);



            //描画の順番
            this.DrawOrder = 80;


        }

        //破棄
        protected override void Dispose(bool disposing)
        {


            base.Dispose(disposing);
        }

        //コンテンツ読み込み
        protected override void LoadContent()
        {
            //通常モデル
            this.mod = this_game.Content.Load<Model>("MODEL/jiki/raser/ring/raser_ring");
            //インスタンスモデル
            this.instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/raser/ring/raser_ring_in");
            this.instancedModel.SetInstancingTechnique(InstancingTechnique.HardwareInstancing, null);

            // The pool is created only after the instanced model is loaded; until then gameObjects
            // is null.
            InitializeGameObjects();
        }
        //ゲームオブジェクト初期化
        private void InitializeGameObjects()
        {
            gameObjects = new Light_effect_01_obj[MAX];
            this.gameObjectCount = 0;
        }





        //オブジェクト生成
        public void set_obj(Vector3 P, float LT, Vector3 V, Vector3 r, Vector3 RS, float slc, float slcv, Vector4 COL)
        {

            //オブジェ生成
            if (this.gameObjectCount < this.targetObjectCount)
            {

                //向き
                Vector4 a_R = new Vector4(r.X, r.Y + rnd.Next(-180, 180), r.Z, 0.0f);



                // Runs once, for val1_num = 0. a_R above adds rnd.Next(-180, 180), an integer from
                // -180 to 179, to the Y angle, so each spawn gets a random Y angle.
                for (float val1_num = 0; val1_num < 1; val1_num = val1_num + 1)
                {


                    //オブジェ生成
                    if (this.gameObjectCount < this.targetObjectCount)
                    {
                        //オブジェ配置
                        this.gameObjects[this.gameObjectCount++].set_obj(P, LT, slc, slcv, V, a_R, RS, COL);
                    }

                }



            }
        }



        //更新
        public override void Update(GameTime gameTime)
        {
            // While all_e.get_slow(1) returns true, the whole update is skipped: entries are not
            // stepped and ef_timer holds.
            if (all_e.get_slow(1)) { return; }



            UpdateGameObjects(0.0f);


        }
        //オブジェ更新
        void UpdateGameObjects(float dt)
        {

            ef_timer++;
            if (ef_timer > 100) { ef_timer = 0; }




            //　オブジェ
            //---------------
            int i = 0;


            // i advances only past surviving entries; void_obj moves the last live entry into slot
            // i, so that entry is still updated in this pass. Example: with 3 live, slot 0 ends,
            // the old slot 2 moves to 0, count becomes 2 and slot 0 is checked again.
            while (i < this.gameObjectCount)
            {

                // A false result removes the entry; every entry is stepped with the fixed 1.5,
                // whatever time has elapsed.
                if (gameObjects[i].Update(1.5f, this.eye))
                {


                    ++i;
                }
                else
                {


                    void_obj(i);
                }


            }


            // Keeps the live count within targetObjectCount.
            if (this.targetObjectCount < this.gameObjectCount)
            {
                this.gameObjectCount = this.targetObjectCount;
            }



        }


        //破壊
        void void_obj(int i)
        {
            Light_effect_01_obj a = gameObjects[i];

            // Constant-time removal that does not keep order: the last live entry fills slot i,
            // and the removed one is parked at the new count, the slot the next set_obj reuses.
            gameObjects[i] = gameObjects[--(gameObjectCount)];

            gameObjects[gameObjectCount] = a;
        }

        //N数
        public int get_max()
        {
            return this.gameObjectCount;
        }







        //描画

        public override void Draw(GameTime gameTime)
        {

            if (this.gameObjectCount < 1)
            {
                return;
            }

            //半透明処理
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;



            //オブジェクト描画
            DrawGameObjects();


            // Destination blend was set to One above for an additive pass; putting
            // InverseSourceAlpha back keeps later draws from inheriting it.
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;




        }

        void DrawGameObjects()
        {
            DrawGameObjectsWithShaderInstancing(1.0f);
        }





        /// <summary>
        /// For each model part, copies live entries in batches of at most part.MaxInstances, then
        /// commits the three arrays and draws that many instances. Example: 50 live and
        /// MaxInstances 20 give batches of 20, 20 and 10.
        /// </summary>
        void DrawGameObjectsWithShaderInstancing(float scl)
        {




            // Draw all of the parts.
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // The arrays only grow, and all three keep one length so a batch index is valid in
                // each.
                if (this.instanceParam0.Length < part.MaxInstances)
                {
                    this.instanceParam0 = new Vector4[part.MaxInstances];
                    this.instanceParam1 = new Vector4[part.MaxInstances];
                    this.instanceParam2 = new Vector4[part.MaxInstances];
                }



                Effect effect = part.Effect;


                // Currently we will always use our InstancingRenderEffect (or subclasses) for effect, so this is safe
                // This allows us to swap technique functions, and toggle instancing on and off
                part.Begin(this.eye.get_view(), this.eye.get_projection(), this.eye.get_eye_pos()); // So we make sure we are up to date, even if we use multiple models/effects


                // Do we have objects to draw?
                for (int i = 0; i < this.gameObjectCount; )
                {
                    // How many objects in this batch?
                    int renderObjectCount = Math.Min(this.gameObjectCount - i, part.MaxInstances);

                    // Fills slots 0 to renderObjectCount - 1 while i walks the pool; slots past
                    // that keep values from an earlier batch.
                    for (int for_batch = 0; for_batch < renderObjectCount; ++for_batch)
                    {


                        instanceParam0[for_batch].X = this.gameObjects[i].Position.X;
                        instanceParam0[for_batch].Y = this.gameObjects[i].Position.Y;
                        instanceParam0[for_batch].Z = this.gameObjects[i].Position.Z;
                        instanceParam0[for_batch].W = this.gameObjects[i].Scale * scl;


                        instanceParam1[for_batch].X = this.gameObjects[i].RotateAxis.X;
                        instanceParam1[for_batch].Y = this.gameObjects[i].RotateAxis.Y;
                        instanceParam1[for_batch].Z = this.gameObjects[i].RotateAxis.Z;
                        instanceParam1[for_batch].W = this.gameObjects[i].Rotation;


                        instanceParam2[for_batch].X = this.gameObjects[i].color.X;
                        instanceParam2[for_batch].Y = this.gameObjects[i].color.Y;
                        instanceParam2[for_batch].Z = this.gameObjects[i].color.Z;
                        instanceParam2[for_batch].W = this.gameObjects[i].color.W;


                        // i advances here rather than in the outer for, so the next batch starts
                        // after the last entry copied.
                        ++i;
                    }
                    // Send objectInstances to shader and draw!
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);


                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);


                    // Apply all our parameter changes to the effect
                    effect.CommitChanges();

                    // Do the actual drawing
                    part.Draw(renderObjectCount);
                }

                // Tell the part we're read to quit rendering, so it can reset some things
                part.End();
            }
        }



    }
}
