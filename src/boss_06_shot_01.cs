/*
 * Manages a pool of up to 300 shots. set_obj spawns spreads of 3 or 5, and UpdateGameObjects
 * speeds each shot up along Y and removes those whose Update reports them gone. hit_check_damage
 * lets a caller test one projectile against every shot and collect the damage. Removal swaps the
 * shot with the last live one, so order is not kept and loops hold or step back their index after
 * a removal. Shots that leave with negative HP get explosions, chip particles, a sound and, while
 * limit_timer is positive, an item and score. Drawing renders all shots three times with different
 * destination blends and growing scales.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;


using InstancePipeline;

namespace jalvaNex
{
    /// <summary>
    /// Live shots occupy gameObjects slots 0 to gameObjectCount-1; later slots keep shots that have
    /// been removed.
    /// </summary>
    class boss_06_shot_01 : Shot_base_enemy
    {
        /// <summary>
        /// MAX leaves 10 slots above the 300-shot limit.
        /// </summary>
        public const int InitialGameObjectCount = 300;
        protected const int MAX = InitialGameObjectCount+10 ;

        /// <summary>
        /// Passed to each shot's Update, used for screen shake, and used for view, projection and
        /// eye position when drawing.
        /// </summary>
        EYE_STATE eye;          //依存(カメラ)変換

        Game this_game;         //依存（ゲーム）
        //ゲームオブジェクトであるトレイルセクション
        enemy_01_shot_01_obj[] gameObjects;
        //gameObjects配列の使用量
        int gameObjectCount;
        //ランダム
        Random rnd;

        int targetObjectCount = InitialGameObjectCount;

        // Model object that we'll be instancing.
        Model mod;

        // Our instanced model.
        InstancedModel instancedModel;

        // Here we store our model instance parameters.
        Vector4[] instanceParam0 = new Vector4[50]; // 座標、スケール
        /// <summary>
        /// The three parameter arrays are regrown to part.MaxInstances at draw time whenever they
        /// are smaller.
        /// </summary>
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];     // 色

        // Array of object instances.
        // Unfortunately XNA doesn't currently allow us to use VertexBuffer.SetData<T> with a generic type argument of T.
        // This means that we need to create a separate array of structs in order to call SetData on our instance buffer.
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];


        /// <summary>
        /// Counts up to 100 and then wraps to 0 in UpdateGameObjects.
        /// </summary>
        int ef_timer;           //時限命令タイマー

        /// <summary>
        /// Created in the constructor and added to Game.Components, so it updates and draws by
        /// itself; it is disposed together with this object.
        /// </summary>
        Chip_effect_01 chip;    //ショット鱗片
        /// <summary>
        /// Set by set_limit_timer; item drops and score happen only while it is above 0.
        /// </summary>
        float limit_timer;          //制限時間余り表示用(ボーナス算出用も使用)
        Vector4 def_color = new Vector4(1.0f, 0.5f, 0.0f, 1.0f);
        public boss_06_shot_01(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;

            all_e = AL;

            rnd = new Random(Random_Seed);

            chip = new Chip_effect_01(game, E, Random_Seed);    //脱皮鱗片
            this.Game.Components.Add(chip);

            this.DrawOrder = 70;
        }
        protected override void Dispose(bool disposing)
        {
            chip.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Must run before set_obj, because InitializeGameObjects creates the gameObjects array
        /// here.
        /// </summary>
        protected override void LoadContent()
        {
            //モデル読み込み
            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST2/e01/s2/enemy_01_shot_02");

            // Create the instanced model.
            instancedModel = this_game.Content.Load<InstancedModel>(@"MODEL/ENEMY/ST2/e01/s2/enemy_01_shot_02_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.HardwareInstancing, null);
            


            //ゲームオブジェクトの初期化
            InitializeGameObjects();
        }
        /// <summary>
        /// Allocates MAX slots and empties the pool.
        /// </summary>
        private void InitializeGameObjects()
        {

            //障害物の配列生成
            gameObjects = new enemy_01_shot_01_obj[MAX];
            gameObjectCount = 0;     //ゲームオブジェクトの個数を０に

        }

        /// <summary>
        /// Spawns a horizontal spread at P with Z forced to 0. i runs from -ci to ci, giving 3
        /// shots for most types and 5 for type 2, each step offset 0.225 in X and 0.4*s in Y. The
        /// spread is cut short if the pool fills part way through.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 r, float d, float s,int type ,Vector4 COL)
        {
            P.Z = 0.0f; //常にZ０

            float ci = 1.0f; //中間ショットなら
            if (type == 2){ci = 2.0f;}

            for (float i = -ci; i < ci + 1; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 add_pos = new Vector3(i * 0.225f, 0.4f*s, 0.0f);               //拡散位置
                    Vector4 ty = new Vector4(r.X, r.Y, r.Z, 0.0f);
                    // After scaling, each component is random in the range [-5, 5).
                    Vector3 m_pow = new Vector3((float)rnd.NextDouble() - 0.5f, (float)rnd.NextDouble() - 0.5f, (float)rnd.NextDouble() - 0.5f);
                    m_pow *= 10;
                    // Size is 1.5*d, and COL becomes the shot's color.
                    gameObjects[gameObjectCount++].set_obj(P, 600.0f, 1.5f*d, 0.0f, add_pos, ty, m_pow, COL);
                    // Normal shots get HP 500 and hit size W 80250. Type 2 gets HP 2500 when
                    // get_hard() is exactly 1 and 2000 otherwise, with W 50250.
                    float hp = 500.0f;
                    float damage;
                    damage = 30000.0f;
                    
                    if (type == 2)
                    {
                        if (all_e.get_hard() == 1.0f){
                            hp = hp * 5.0f;
                        }
                        else
                        {
                            hp = hp * 4.0f;
                        }
                        
                        damage = 0.0f;
                    }

                    gameObjects[gameObjectCount - 1].set_HP(hp);
                    float atk = 4.0f;
                    // Every shot's damage is 4, and hit_check_damage sums it for each shot hit.
                    gameObjects[gameObjectCount - 1].set_damage(atk);

                    // The hit radius is 2*d.
                    gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(2.0f * d, 0, 0, 50250.0f+damage));
                }
            }
        }
        protected override void UpdateGameObjects(float dt)
        {
            ef_timer++;
            if (ef_timer > 100)
            {
                ef_timer = 0;
            }
            //ゲームオブジェクトの更新
            for (int i = 0; i < gameObjectCount; )
            {
                //個々の更新                        消えたか？
                if (gameObjects[i].Update(1.1f, eye) == true)
                {
                    // Y velocity rises by 0.05 per update up to at most 1, so from 0 it reaches 1
                    // after 20 updates; X velocity loses 10% each update.
                    float spd = 1.0f;
                    if (gameObjects[i].Velocity.Y < spd)
                    {
                        gameObjects[i].Velocity.Y += 0.05f;
                    }
                    if (gameObjects[i].Velocity.Y > spd)
                    {
                        gameObjects[i].Velocity.Y = spd;
                    }
                    gameObjects[i].Velocity.X *= 0.9f;

                    i++;
                }
                else
                {

                    // Only shots that left with negative HP count as destroyed; all others are
                    // removed without effects.
                    if (gameObjects[i].HP < 0.0f)
                    {
                        set_bom(i,0, Vector3.Zero);

                        if (limit_timer > 0)
                        {
                            all_e.item.set_obj(gameObjects[i].Position, 2, gameObjects[i].color * 1.5f, 1.0f * gameObjects[i].Scale,0.6f,120.0f);
                            all_e.add_score(20.0f);
                        }

                        all_e.se.play_se_bom(4);
                        for (int k = 0; k < 2; k++)
                        {

                            // Two chips per destroyed shot, each rotated randomly between 90 and
                            // 270 degrees.
                            float rot = 180 + (((float)rnd.NextDouble()-0.5f) * 180);
                            chip.set_obj(gameObjects[i].Position, 1, 10 + rnd.Next(0,10), 2.0f+(float)rnd.NextDouble(), -0.05f, new Vector3(0.0f, 0.25f + (float)rnd.NextDouble() * 0.4f, 0.0f), new Vector4(0.0f, 0.0f, rot, 0.0f), new Vector4(1.0f, 0.4f, 0.0f, 1.0f));
                        }
                    }
                    // The index is not advanced, because the last shot was swapped into slot i and
                    // is processed next.
                    void_obj(i);
                }
            }
            // If targetObjectCount has been lowered, the shots past it are dropped without
            // effects.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }


        /// <summary>
        /// Swaps slot i with the last live slot and shrinks the count; this reorders the shots, and
        /// the removed one stays in the array past the count.
        /// </summary>
        private void void_obj(int i)
        {
            //ゲームオブジェクトを消す処理
            //最後の要素を消す要素に代入
            enemy_01_shot_01_obj temp = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            //空いた最後の要素に、消す要素を入れる
            gameObjects[gameObjectCount] = temp;

        }
        /// <summary>
        /// ht 0 and ht 1 pick a bom_ef variant at the shot. ht 999 places a bom_ef_2 burst halfway
        /// between the shot and TP, so a shot at (0,0,0) with TP (4,2,0) gives (2,1,0). Any other
        /// ht does nothing, and the effect alpha is always 0.5.
        /// </summary>
        private void set_bom(int i, int ht ,Vector3 TP)
        {
            Vector4 bom_color = gameObjects[i].color;
            bom_color.W = 0.5f;
            if (ht == 0)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position,3,1,bom_color);     //爆発エフェクト
            }
            if (ht == 1)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 3, 2, bom_color);     //爆発エフェクト
            }

            if (ht == 999)
            {
                Vector3 p;
                
                p = TP - gameObjects[i].Position;
                p *= 0.5f;
                p += gameObjects[i].Position;
                all_e.bom_ef_2.set_obj_2(p, 1, 15, new Vector2(1, 1), 0.1f, 0.05f, 0.8f, -0.02f, bom_color);     //爆発エフェクト
            }
        }
        /// <summary>
        /// 弾と敵との当たり判定
        /// </summary>
        /// <param name="P">弾の座標</param>
        /// <param name="H">敵のヒットサイズ</param>
        /// <returns></returns>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)        //999Hはタイマーショットビーム専用
        {
            // Tests the projectile at P against every live shot in the XY plane only: a hit is a
            // squared 2D distance below get_hit_range() plus H.X squared. Returns the summed
            // get_damage of the shots hit, or 0 when there is nothing to return.
            if (gameObjectCount == 0) { return 0; }
            float damage = 0;
            for (int i = 0; i < gameObjectCount; i++)
            {
                Vector3 kyori = gameObjects[i].Position - P;
                Vector2 ky = new Vector2(kyori.X, kyori.Y);
                if (ky.LengthSquared() < (gameObjects[i].get_hit_range() + H.X * H.X))          //弾とキャラクタとの距離が、弾とキャラクタのヒットサイズより近い
                {
                    // H.W of 999 is the beam case: it draws an effect at the midpoint, takes no HP
                    // and leaves the shot. H.W below 100 takes D, explodes, shakes the camera and
                    // removes the shot, and i-- re-checks whatever was swapped in. Any other H.W
                    // takes D and leaves the shot in place.
                    if (H.W != 999)
                    {
                        if (H.W < 100.0f)
                        {
                            set_bom(i, 1, P);
                            gameObjects[i].HP -= D;
                            damage += gameObjects[i].get_damage();          //なくなるショットの攻撃力を返す
                            eye.set_shake(0.5f, 0.8f); void_obj(i); i--;
                            continue;
                        }

                        gameObjects[i].HP -= D;
                    }
                    else
                    {
                        set_bom(i,999,P); //ビーム時の例外
                    }
                    damage += gameObjects[i].get_damage();          //なくなるショットの攻撃力を返す
                }
            }
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
            // A sum of 0 or less is returned as 0.
            if (damage > 0.0f)
            {
                return damage;
            }
            else
            {
                return 0.0f;
            }
        }

        /// <summary>
        /// 敵管理クラスのカウンタ取得
        /// </summary>
        /// <returns>現在のカウンタ量</returns>
        public int get_max()
        {
            // Number of live shots; the getters below are meant for indices below this count.
            return gameObjectCount;
        }

        /// <summary>
        /// 敵管理クラスのポジション取得
        /// </summary>
        /// <param name="i">カウンタ</param>
        /// <returns>ポジションその一</returns>
        public Vector3 get_pos(int i)
        {
            // An out-of-range i returns Vector3.Zero.
            Vector3 pos =Vector3.Zero;
            if (i <= gameObjectCount)
            {
                pos = gameObjects[i].Position ;
            }
            return pos;
        }

        /// <summary>
        /// 敵管理クラスのヒットサイズ取得
        /// </summary>
        /// <param name="i">カウンタ</param>
        /// <returns>ヒットサイズその一</returns>
        public Vector4 get_hit_size(int i)
        {
            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_hit_size();
            }
            else
                return Vector4.Zero;
        }

        /// <summary>
        /// 敵管理クラスのショットダメージ取得
        /// </summary>
        /// <param name="i">カウンタ</param>
        /// <returns>ショットダメージ</returns>
        public float get_damage(int i)
        {
            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_damage();
            }
            else
                return 0;
        }

        /// <summary>
        /// 指定したショットにダメージを与える
        /// </summary>
        /// <param name="i">番号カウント</param>
        /// <param name="d">ダメージ値</param>
        public void set_damage(int i,float D)
        {
            if (i <= gameObjectCount)
            {
               gameObjects[i].add_HP(-D);
            }
        }

        /// <summary>
        /// 全てのショットを消す
        /// </summary>
        public void void_shot()
        {
            // Marks every live shot with HP -1, so any shot that a later update drops is handled
            // as destroyed.
            for (int i = 0; i < gameObjectCount; i++)
            {
                gameObjects[i].HP = -1;
            }
        }
        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
        }
        public override void Draw(GameTime gameTime)
        {
            // There is nothing to draw when the pool is empty.
            if (gameObjectCount < 1) { return; }
            DrawGameObjects();
        }

        private void DrawGameObjects()
        {
            // Three passes: destination blend SourceColor at scale 1.5, then One at 1.7 and again
            // at 2.0.
            GraphicsDevice.RenderState.DestinationBlend = Blend.SourceColor;
            DrawGameObjectsWithShaderInstancing(1.5f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.One;    //１＋１
            DrawGameObjectsWithShaderInstancing(1.7f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(2.0f);

            // Leaves the blend at InverseSourceAlpha for whatever draws next.
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

        }
        /// <summary>
        /// Draws all live shots with the scale multiplier scl, per part and in batches of at most
        /// part.MaxInstances. params0 carries position and scaled size, params1 the rotation axis
        /// and angle, and params2 the color.
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // Prevent the instanceParams[] array from overflowing.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }
                Effect effect = part.Effect;

                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());        //ここにシェーダーのエフェクトをカメラ変換と一緒に送っている
                
                //ここから敵毎に回転や座標の描写を格納する変数を代入する動きを行う

                for (int offset = 0; offset < gameObjectCount; )         //offset = gameObjectCount
                {
                    int instanceCount = Math.Min(gameObjectCount - offset, part.MaxInstances);  //バッファ全容量を設定する
                    // 実体変数が全容量に達すると描写を実行する
                    for (int i = 0; i < instanceCount; )
                    {
                        // Set this object's shader parameters, which for our example is position and rotation.
                        instanceParam0[i].X = gameObjects[offset].Position.X;
                        instanceParam0[i].Y = gameObjects[offset].Position.Y;
                        instanceParam0[i].Z = gameObjects[offset].Position.Z;
                        instanceParam0[i].W = gameObjects[offset].Scale * scl;

                        instanceParam1[i].X = gameObjects[offset].RotateAxis.X;
                        instanceParam1[i].Y = gameObjects[offset].RotateAxis.Y;
                        instanceParam1[i].Z = gameObjects[offset].RotateAxis.Z;
                        instanceParam1[i].W = gameObjects[offset].Rotation;

                        instanceParam2[i].X = gameObjects[offset].color.X;
                        instanceParam2[i].Y = gameObjects[offset].color.Y;
                        instanceParam2[i].Z = gameObjects[offset].color.Z;
                        instanceParam2[i].W = gameObjects[offset].color.W;
                        // カウンタと配列の実体を作った分オフセットする
                        ++offset; ++i;
                    }

                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    // Needed because the parameters change after part.Begin has started the
                    // effect.
                    effect.CommitChanges();         //エフェクトで読み込んだモデルの配列変数、パラメータ名に値の転送を効率化するためにバッファに格納したものをビデオカードに転送する。

                    part.Draw(instanceCount);       //モデルの描写
                    
                }
                part.End();         //現段階エフェクトの描写仮定終了
            }
        }



        /// <summary>
        /// Returns 0 here.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0.0f;
        }
    }
}
