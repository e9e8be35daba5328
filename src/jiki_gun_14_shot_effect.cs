/*
 * Runs a pool of up to 200 effect entries that grow and fade, drawn with hardware instancing and
 * additive destination blending. set_obj and set_obj_2 each add one entry on the z = 0 plane with
 * a random spin and a fixed colour, and differ only in two spawn arguments. LoadContent must have
 * run first, since it creates the pool array. UpdateGameObjects steps each entry, enlarges it and
 * ties its alpha to its remaining lifetime, swap-removing finished entries so the live ones fill
 * indices 0 to gameObjectCount - 1. Draw batches those entries into three Vector4 arrays per model
 * part.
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
    /// Drawn at DrawOrder 65, with camera matrices taken from the shared EYE_STATE.
    /// </summary>
    class jiki_gun_14_shot_effect : Microsoft.Xna.Framework.DrawableGameComponent
    {



        //インスタンス数

	    public const int InitialGameObjectCount = 200;

	    /// <summary>
	    /// Array length 220; both spawn methods stop at targetObjectCount (200), so slots 200 to
	    /// 219 are never filled.
	    /// </summary>
	    protected const int MAX = InitialGameObjectCount + 20;

        //目線

        EYE_STATE eye;
        Game this_game;

        //オブジェクト目標数
	    int targetObjectCount = InitialGameObjectCount;
	    //オブジェクト
	    jiki_shot_01_obj[] gameObjects;
	    //オブジェクト数
	    int gameObjectCount;
        //乱数
	    System.Random rnd;
        //モデル
        Model mod;

	    // Instancing Test
	    InstancedModel instancedModel;
	    /// <summary>
	    /// These start at 50 entries and grow to a part's MaxInstances when that is larger; with
	    /// 200 live entries and a limit of 50, a part is drawn in four batches.
	    /// </summary>
	    Vector4[] instanceParam0 = new Vector4[50];
	    Vector4[] instanceParam1 = new Vector4[50];
	    Vector4[] instanceParam2 = new Vector4[50];
	    ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];


        Vector3 jiki_pos = new Vector3(0, 0, 0);


        /// <summary>
        /// Reassigned to (1, 0.1, 1, 2) on every spawn; UpdateGameObjects rewrites each entry's
        /// color.W from its lifetime on every surviving update.
        /// </summary>
        Vector4 def_color;

        //全エフェクト
        All_effect all_e;



        //コンストラクタ
        public jiki_gun_14_shot_effect(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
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
            this.DrawOrder = 65;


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
            this.mod = this_game.Content.Load<Model>("MODEL/jiki/jiki_shot_02");
            //インスタンスモデル
            this.instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/jiki_shot_02_in");
            this.instancedModel.SetInstancingTechnique(InstancingTechnique.HardwareInstancing, null);

            // Creates the pool only after the instanced model has loaded; until then gameObjects
            // is null.
            InitializeGameObjects();
        }
        //ゲームオブジェクト初期化
        private void InitializeGameObjects()
        {
            gameObjects = new jiki_shot_01_obj[MAX];
            this.gameObjectCount = 0;
        }

        //オブジェクト生成1
        public void set_obj(Vector3 P, Vector3 r)
        {



            //-----2D制限-----

            P.Z = 0.0f;

            //-----END-----

            //----キャラ別ステータス初期化----



            float v1 = 1.0f;
            // Runs once (v2 = 0), so the third argument below is 1.0 + 0.5 * 0 = 1.0.
            for (float v2 = 0; v2 < v1; v2 = v2 + 1.0f)
            {
                if (this.gameObjectCount < this.targetObjectCount)
                {

                    Vector3 a_S = Vector3.Zero;




                    Vector4 a_R = Vector4.Zero;
                    
                    // Only r.Z is used; the other angles of a_R stay 0, in line with the flat
                    // plane forced by P.Z = 0.
                    a_R.Z = a_R.Z + r.Z;

                    // Random spin from NextDouble in [0, 1) shifted by -0.5: X in [-12.5, 12.5), Y
                    // in [-40, 40), Z 0.
                    Vector3 a_RS = new Vector3(((float)this.rnd.NextDouble() - 0.5f) * 25.0f, ((float)this.rnd.NextDouble() - 0.5f) * 80.0f, 0.0f);

                    //色
                     def_color = new Vector4(1.0f, 0.1f, 1.0f, 2.0f);



                    // The second argument is 30 + rnd.Next(-10, 11), an integer from 20 to 40;
                    // after the post-increment, the new entry sits at gameObjectCount - 1 for the
                    // set_HP call.
                    gameObjects[this.gameObjectCount++].set_obj(P, 30 + rnd.Next(-10, 10+1), 1.0f + 0.5f * v2, 0.0f, a_S, a_R, a_RS, def_color);

                    //ダメージはHPにかかる
                    this.gameObjects[this.gameObjectCount - 1].set_HP(2000.0f);






                }
            }
        }

        //オブジェクト生成2
        public void set_obj_2(Vector3 P, Vector3 r)
        {



            //-----2D制限-----

            P.Z = 0.0f;

            //-----END-----

            //----キャラ別ステータス初期化----



            float v1 = 1.0f;
            for (float v2 = 0; v2 < v1; v2 = v2 + 1.0f)
            {
                if (this.gameObjectCount < this.targetObjectCount)
                {

                    Vector3 a_S = Vector3.Zero;




                    Vector4 a_R = Vector4.Zero;

                    a_R.Z = a_R.Z + r.Z;

                    Vector3 a_RS = new Vector3(((float)this.rnd.NextDouble() - 0.5f) * 25.0f, ((float)this.rnd.NextDouble() - 0.5f) * 80.0f, 0.0f);

                    //色
                    def_color = new Vector4(1.0f, 0.1f, 1.0f, 2.0f);



                    // Same as set_obj, except that the second argument is fixed at 10 and the
                    // third at 5.5 instead of 20 to 40 and 1.0.
                    gameObjects[this.gameObjectCount++].set_obj(P, 10.0f, 5.5f + 1.0f * v2, 0.0f, a_S, a_R, a_RS, def_color);



                    //ダメージはHPにかかる
                    this.gameObjects[this.gameObjectCount - 1].set_HP(2000.0f);






                }
            }
        }
        //自機の座標を取る
	    public void set_jiki_pos(Vector3 P)
        {
            jiki_pos = P;
        }

        //更新
        public override void Update(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;


            //メインオブジェクト
            //---------
            UpdateGameObjects(dt);
            //---------

        }
        //オブジェ更新
        void UpdateGameObjects(float dt)
        {
            //　オブジェ
            //---------------
            int i = 0;
            // i advances only past survivors; a removed entry's slot receives the last live entry,
            // which this loop checks in the same pass.
            while (i < gameObjectCount)
            {
                // Each entry advances by the fixed step 1.0 per call, so motion follows the frame
                // count.
                if (gameObjects[i].Update(1.0f, eye))
                {


                    // Grows by 0.08 per surviving update: 20 updates add 1.6 to the scale.
                    gameObjects[i].Scale = gameObjects[i].Scale + 0.08f;



                    // Alpha is half the remaining fraction of lifetime: LifeTime 15 of
                    // LifeTime_def 30 gives 0.5 * 15 / 30 = 0.25, reaching 0 as LifeTime reaches
                    // 0.
                    gameObjects[i].color.W = 0.5f * gameObjects[i].LifeTime / gameObjects[i].LifeTime_def;

                    ++i;
                }
                else
                {
                    //自然消滅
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
            jiki_shot_01_obj a = gameObjects[i];

            // Swap-remove: the last live entry fills slot i and the removed one is parked at the
            // new count, where the next spawn reuses it; order is not kept.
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

            // With no live entries, the blend state is left untouched.
            if (this.gameObjectCount < 1)
            {
                return;
            }

            //半透明処理
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;



            //オブジェクト描画
            DrawGameObjects();


            // Restores InverseSourceAlpha after the additive pass set above, so later draws do not
            // inherit Blend.One.
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;






        }

        void DrawGameObjects()
        {
            DrawGameObjectsWithShaderInstancing(1.0f);
        }





        /// <summary>
        /// For each model part, copies live entries in batches of at most part.MaxInstances; for
        /// example, 120 live with a limit of 50 gives 50, 50 and 20. The colour sent includes the
        /// alpha faded in UpdateGameObjects.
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

                        //色
                        instanceParam2[for_batch].X = this.gameObjects[i].color.X;
                        instanceParam2[for_batch].Y = this.gameObjects[i].color.Y;
                        instanceParam2[for_batch].Z = this.gameObjects[i].color.Z;
                        instanceParam2[for_batch].W = this.gameObjects[i].color.W;


                        // i advances per copied entry, so the next batch starts where this one
                        // ended.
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

        //衝突判定
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            // Returns 0 for any position and hit size.
            return 0;
        }



    }
}
