/*
 * A pooled bullet component: set_obj spawns one bullet with a random size that scales its set_obj
 * values, HP, damage and hit radius. Update ages and fades the bullets and removes expired ones,
 * hit_check_damage tests a target against each bullet and totals the damage, and Draw renders all
 * bullets with shader instancing. Active bullets occupy indices 0 to gameObjectCount-1 of
 * gameObjects; a removal swaps the removed bullet with the last active one, so order is not kept.
 * A Chip_effect_01 component created here receives two burst particles whenever a bullet is hit or
 * expires with HP below zero. LoadContent creates gameObjects, so it must run before set_obj.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

using InstancePipeline;

namespace jalvaNex
{
    class jiki_arm_05_shot_01 : Microsoft.Xna.Framework.DrawableGameComponent
    {
        #region (定数)
        /// <summary>
        /// Cap on active bullets: set_obj stops adding at this count, and Update and
        /// hit_check_damage clamp the count to it, below the array length of 210.
        /// </summary>
        public const int InitialGameObjectCount = 200;//最大	   
        /// <summary>
        /// Length of the gameObjects array, which gives 10 slots beyond the active cap.
        /// </summary>
        protected const int MAX = 210;//最大
        #endregion

        #region (変数)
        EYE_STATE eye;
        Game this_game;

        jiki_shot_01_obj[] gameObjects;
        int gameObjectCount;
        /// <summary>
        /// Starts at 200 and is never changed in this class, so it works as the live-bullet limit.
        /// </summary>
        int targetObjectCount = InitialGameObjectCount;
        Random rnd;
        Model mod;
        InstancedModel instancedModel;
        /// <summary>
        /// These three arrays start with 50 entries and are replaced by larger ones when an
        /// instanced part allows more instances per draw.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        All_effect all_e;
        Chip_effect_01 chip;
        Vector3 jiki_pos = new Vector3(0, 0, 0);
        #endregion


        #region (コンストラクタ)
        public jiki_arm_05_shot_01(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            //各種登録
            this_game = game;
            eye = E;
            all_e = AL;

            // The seeded generator makes bullet sizes, speeds and burst angles repeat for the same
            // Random_Seed.
            rnd = new Random(Random_Seed);

            chip = new Chip_effect_01(game, E, Random_Seed);
            // Added to the game so the chip effect updates and draws by itself; Dispose here
            // releases it.
            this.Game.Components.Add(chip);//ゲームループに制御権を渡す



            //基本設定事項


            this.DrawOrder = 65;//書き込み順
        }
        #endregion

        #region (破棄)
        protected override void Dispose(bool disposing)
        {
            // The chip effect is disposed before the base.
            chip.Dispose(); //effectを破棄
            base.Dispose(disposing);
        }
        #endregion

        #region (読み込み)
        protected override void LoadContent()
        {
            //影用モデル
            mod = this_game.Content.Load<Model>("MODEL/jiki/jiki_arm_04_shot");

            //instance用モデル
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/jiki_arm_04_shot_in");
            // Shader instancing is the mode fed through the ShaderInstanceParams arrays in
            // DrawGameObjectsWithShaderInstancing.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);//インスタンス方式の設定

            // インスタンスモデルクラスで使用するゲーム毎に異なる定数をセットする配列の初期化
            InitializeGameObjects();
        }
        #endregion

        #region (弾登録)
        /// <summary>
        /// The array is allocated once here, and its slots are reused by swapping rather than
        /// reallocated.
        /// </summary>
        private void InitializeGameObjects()
        {
            //ここで多めに弾を登録する
            gameObjects = new jiki_shot_01_obj[MAX];
            gameObjectCount = 0;
        }
        #endregion

        #region (弾を登録)
        public void set_obj(Vector3 P, Vector3 r, Vector4 COL)
        {
            // Z is forced to 0 to match hit_check_damage, which ignores targets whose Z squared
            // exceeds 0.05.
            P.Z = 0;
            // With i fixed at 1 and n starting at 0, the loop body runs exactly once per call.
            for (float i = 1, n = 0; n < i; n++)
            {
                // Once 200 bullets are active, the call does nothing.
                if (gameObjectCount < targetObjectCount)//最大数以下なら
                {
                    Vector4 roll = Vector4.Zero;
                    roll.Z += r.Z;
                    // The bullet's move vector gets a random Y between 0 and 30.
                    Vector3 move = new Vector3(0, (float)rnd.NextDouble() * 30.0f, 0);
                    
                    // rnd.Next(5, 31) returns 5..30, so i_size ranges from 0.5 to 3.0 in steps of
                    // 0.1.
                    float i_size = rnd.Next(5, 31) * 0.1f;
                    
                    // Y offset = 1.8 - 0.17 * i_size squared: 1.7575 at 0.5, 1.63 at 1.0 and 0.27
                    // at 3.0.
                    Vector3 add_p=new Vector3(0,1.8f-i_size*i_size*0.17f, 0);
                    if (gameObjectCount < targetObjectCount)
                    {
                        // The post-increment fills slot gameObjectCount, and the lines after it
                        // reach the same bullet through gameObjectCount - 1; the second argument,
                        // 60 - 6 * i_size squared, runs from 58.5 at 0.5 down to 6 at 3.0.
                        gameObjects[gameObjectCount++].set_obj(P, 60-i_size*i_size*6.0f, 1f*i_size, 0, add_p, roll, move, COL);//登録
                        // HP = 2 + i_size squared: 2.25 at 0.5, 3 at 1.0 and 11 at 3.0.
                        gameObjects[gameObjectCount - 1].set_HP(2+1*i_size*i_size);
                        // Damage = 0.5 + 10 * i_size squared: 3 at 0.5, 10.5 at 1.0 and 90.5 at
                        // 3.0.
                        gameObjects[gameObjectCount - 1].set_damage(0.5f + 10 * i_size * i_size);
                        //大きさを変える
                        gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(i_size,0,0,10));
                    }
                }
            }
        }
        #endregion




        //弾のpos情
        public void set_jiki_pos(Vector3 P)
        {
            jiki_pos = P;
        }


        #region (移動)
        public override void Update(GameTime gameTime)
        {
            //タイマー
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // dt is computed, but each bullet advances by a fixed step of 1 per Update call.
            UpdateGameObjects(dt);
        }
        #endregion
        #region (移動 弾のUpdate)
        private void UpdateGameObjects(float dt)
        {
            // i advances only when a bullet survives; after a removal the same index is checked
            // again, because it now holds the bullet that was last.
            for (int i = 0; i < gameObjectCount; )
            {
                // Update returns true while the bullet is still alive; otherwise the else branch
                // removes it.
                if (gameObjects[i].Update(1, eye) == true)//寿命内
                {
                    //色指定
                    if (gameObjects[i].LifeTime > gameObjects[i].LifeTime_def*0.5f)
                    {
                        gameObjects[i].color.W = 1;
                    }
                    else
                    {
                        // In the second half of its life the alpha falls linearly: with
                        // LifeTime_def 40 and LifeTime 10, the alpha is 10 / 20 = 0.5.
                        gameObjects[i].color.W = gameObjects[i].LifeTime / (gameObjects[i].LifeTime_def * 0.5f);
                    }

                    ++i;
                }
                else
                {
                    //消えるときにエフェクトを生む
                    if (gameObjects[i].HP < 0)
                    {
                        // Only bullets that leave with HP below zero produce a burst.
                        set_bom(i);
                    }

                    //寿命を超えたら、
                    void_obj(i);
                }
            }

            // Keeps the active count within the cap.
            if (targetObjectCount < gameObjectCount)
            {
                //四角範囲は描画しない				
                gameObjectCount = targetObjectCount;
            }
        }
        //寿命が終わっていたら、弾を消す
        private void void_obj(int i)
        {
            //削除
            jiki_shot_01_obj temp = gameObjects[i];
            // Swap-remove: the last active bullet moves into slot i, and the removed object is
            // parked just past the new count so its slot can be reused later.
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = temp;
        }

        //弾が消えるときにエフェクト発生
        private void set_bom(int i)
        {
            // The burst takes the bullet's color but uses a fixed alpha of 0.8.
            Vector4 col = gameObjects[i].color;
            col.W = 0.8f;
            for (int j = 0; j < 2; j++)
            {
                // The angle is 180 plus or minus 60, which gives 120 to 240.
                float r = 180 + ((float)rnd.NextDouble() - 0.5f) * 120;
                // Two chips per burst, each with a random integer of 15..29, a float of 1.5..2.5
                // and an upward vector with Y between 0.35 and 0.65.
                chip.set_obj(gameObjects[i].Position, 1, 15 + rnd.Next(15), 1.5f + (float)rnd.NextDouble(), -0.01f, new Vector3(0, 0.35f + (float)rnd.NextDouble() * 0.3f, 0), new Vector4(0, 0, r, 0), col);
            }
        }
        #endregion


        #region (ヒットチェック)
        //ダメージを計算
        public float hit_check_damage(Vector3 P, Vector4 H, float D)//判定位置、判定対象の円半径、ダメージ
        {
            //弾のゲームオブジェクトが0なら終了
            if (gameObjectCount == 0) return 0;//何も表示されていないなら終了

            //明らかにhit範囲外なら
            if (P.Z * P.Z > 0.05f) return 0;


            // Damage adds up over every bullet that overlaps the target in this call.
            float dmg = 0;


            //ヒットチェック
            for (int i = 0; i < gameObjectCount; ++i)
            {
                // Only the X and Y distance counts, because Z was already checked against the 0.05
                // band.
                Vector3 r = gameObjects[i].Position - P;
                Vector2 r_2 = new Vector2(r.X, r.Y);
                //ヒットしていたら
                if (r_2.LengthSquared() < (gameObjects[i].get_hit_range() + H.X * H.X))
                {
                    //エフェクト
                    set_bom(i);

                    //体力が減る
                    float s = 0.6f + 0.4f * (gameObjects[i].LifeTime / gameObjects[i].LifeTime_def);
                    // s weights damage by remaining life: a fresh bullet gives 1.0 and an expiring
                    // one 0.6, so a bullet with damage 10.5 at half life gives 10.5 * 0.8 = 8.4.
                    dmg += gameObjects[i].get_damage() * s;
                    // The bullet loses D HP but stays in the list; UpdateGameObjects removes it
                    // later when its Update reports it dead.
                    gameObjects[i].add_HP(-D);
                }
            }

            // Clamps the active count to the cap, as Update does.
            if (targetObjectCount < gameObjectCount)
            {
                //四角範囲は描画しない				
                gameObjectCount = targetObjectCount;
            }
            //return
            if (dmg > 0) return dmg;
            return 0;
        }



        //弾の数を返す
        public int get_max()
        {
            // Returns the number of active bullets, not the array length.
            return gameObjectCount;
        }
        //弾の座標を返す
        public Vector3 get_pos(int i)
        {
            Vector3 back = Vector3.Zero;
            // Returns the zero vector when i is greater than gameObjectCount; the getters below
            // use the same check.
            if (i <= gameObjectCount)
            {
                back = gameObjects[i].Position;
            }
            return back;
        }
        public Vector4 get_hit_size(int i)
        {
            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_hit_size();
            }
            return Vector4.Zero;
        }
        public float get_damage(int i)
        {
            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_damage();
            }
            return 0;
        }
        public void set_damage(int i,float D)
        {
            if (i <= gameObjectCount)
            {
                gameObjects[i].add_HP(-D);
            }
        }
        #endregion

        #region (描画)
        /// <summary>
        /// Nothing is drawn when no bullet is active.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            //弾の数が１より小さければ終了
            if (gameObjectCount < 1) { return; }

            DrawGameObjects();

        }



        //オブジェクト描画
        private void DrawGameObjects()
        {
            // Every bullet is drawn twice: first at 0.6 scale with SourceColor destination blend,
            // then at full scale with One.
            GraphicsDevice.RenderState.DestinationBlend = Blend.SourceColor;
            DrawGameObjectsWithShaderInstancing(0.6f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1);
            // Afterwards the destination blend is left as InverseSourceAlpha for whatever draws
            // next.
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }


        //シェーダインスタンス用エフェクトで描画する場合
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // The arrays are replaced only when a part allows more instances than they hold,
                // so they can grow but never shrink.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];

                }
                Effect pEffect = part.Effect;
                part.Begin(eye.get_view(), eye.get_projection(),eye.get_eye_pos());//描画開始
                for (int base_i = 0; base_i < gameObjectCount; )
                {

                    // Bullets are drawn in batches of at most MaxInstances: 120 bullets with a
                    // limit of 50 take batches of 50, 50 and 20.
                    int objectCount = Math.Min(gameObjectCount - base_i, part.MaxInstances);//使用しているメッシュ数と、弾の数で、小さい方を描画
                    for (int i = 0; i < objectCount; ++i)//登録する個数
                    {   // シェーダへ各弾の移動を登録		

                        //位置と大きさ
                        instanceParam0[i].X = gameObjects[base_i].Position.X;
                        instanceParam0[i].Y = gameObjects[base_i].Position.Y;
                        instanceParam0[i].Z = gameObjects[base_i].Position.Z;
                        // W holds the bullet's scale times scl, which separates the 0.6 pass from
                        // the full-size pass.
                        instanceParam0[i].W = gameObjects[base_i].Scale * scl;

                        instanceParam1[i].X = gameObjects[base_i].RotateAxis.X;
                        instanceParam1[i].Y = gameObjects[base_i].RotateAxis.Y;
                        instanceParam1[i].Z = gameObjects[base_i].RotateAxis.Z;
                        instanceParam1[i].W = gameObjects[base_i].Rotation;


                        //色
                        instanceParam2[i].X = gameObjects[base_i].color.X;
                        instanceParam2[i].Y = gameObjects[base_i].color.Y;
                        instanceParam2[i].Z = gameObjects[base_i].color.Z;
                        instanceParam2[i].W = gameObjects[base_i].color.W;

                        // base_i advances inside the inner loop, so the outer loop needs no
                        // increment of its own.
                        base_i++;
                    }
                    // The whole arrays are uploaded, but only the first objectCount entries are
                    // drawn in this batch.
                    pEffect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    pEffect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    pEffect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);



                    // These parameters change after part.Begin, so they must be committed before
                    // each batch is drawn.
                    pEffect.CommitChanges();
                    // Draws objectCount instances of this part from the uploaded parameters.
                    part.Draw(objectCount);
                }



                // Each part's Begin is matched by an End after all of its batches have been drawn.
                part.End();//描画終了
            }


        }
        #endregion








        //ヒットチェック
        public virtual float hit_check(Vector3 P, Vector4 H) { return 0; }

    }
}
