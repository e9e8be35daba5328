/*
 * Manages a pool of enemy bullets. set_obj spawns them, UpdateGameObjects moves and removes them
 * each frame, hit_check_damage_sord tests a point and radius against each bullet's segment, and
 * DrawGameObjectsWithShaderInstancing draws them in instanced batches. Live bullets fill the first
 * gameObjectCount slots of gameObjects. Removal swaps the dead entry with the last live one, so
 * slot order is not kept. Live bullets feed trail particles to a companion effect component, and
 * destroyed ones trigger explosion, item, score and sound calls on the shared All_effect object.
 * LoadContent allocates the array, so it must run before set_obj.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using InstancePipeline;
//追加


namespace jalvaNex
{
    class boss_03_shot_02 : Shot_base_enemy
    {


        /// <summary>
        /// Upper bound on live bullets; targetObjectCount starts at this value and both set_obj and
        /// the per-frame clamp check against it.
        /// </summary>
        public const int InitialGameObjectCount = 500;
        /// <summary>
        /// Array capacity, ten slots above the live limit; set_obj stops at targetObjectCount, so
        /// it does not fill those extra slots.
        /// </summary>
        protected const int MAX = InitialGameObjectCount + 10;
        private EYE_STATE eye;
        Game this_game;//ゲームの情報
        /// <summary>
        /// Indices below gameObjectCount hold live bullets; slots past it keep old data until
        /// set_obj overwrites them.
        /// </summary>
        boss_01_shot_02_obj[] gameObjects;//数
        /// <summary>
        /// Count of live bullets, and also the index of the next free slot for set_obj.
        /// </summary>
        int gameObjectCount;//最大数そのもの
        /// <summary>
        /// Seeded from the constructor argument, so the same seed gives the same sequence of launch
        /// velocities.
        /// </summary>
        private System.Random rnd;//乱数

        Model mod;//モデルデータ
        InstancedModel instancedModel;

        /// <summary>
        /// Counts up each update and wraps to 0 once it passes 100, so it stays in 0..100 between
        /// frames.
        /// </summary>
        int ef_timer;//発射エフェクトタイマー

        /// <summary>
        /// Trail particle generator fed from UpdateGameObjects; this class creates it, registers it
        /// as a game component and disposes it.
        /// </summary>
        enemy_02_shot_01_effect effect;

        /// <summary>
        /// Live-count limit; if it is ever below gameObjectCount, UpdateGameObjects trims the count
        /// down to it.
        /// </summary>
        int targetObjectCount;

        /// <summary>
        /// Per-instance shader data: position with scale, rotation axis with angle, and color. All
        /// three are regrown together when a model part allows more instances than they hold.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];



        //--------------------------------
        //初期化
        //--------------------------------
        public boss_03_shot_02(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {



            this_game = game;//ゲームの情報を受け取る
            eye = E;//カメラ情報を受け取る
            all_e = AL;
            rnd = new System.Random(Random_Seed);

            targetObjectCount = InitialGameObjectCount;

            //ジェネレータの作成
            effect = new enemy_02_shot_01_effect(game, E, AL, Random_Seed);
            // The effect needs its own entry in Components so the game loop updates and draws it
            // separately from this class.
            game.Components.Add(effect);//ゲームコンポーネントに追加

            // Components with a lower DrawOrder are drawn before these bullets.
            this.DrawOrder = 70;


        }

        protected override void Dispose(bool disposing)
        {
            // This class created the effect, so it disposes it before the base cleanup.
            effect.Dispose();
            base.Dispose(disposing);

        }

        protected override void LoadContent()
        {

            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST1/e02s/enemy_02_shot");
            // Only the instanced model is used by the drawing code below.
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST1/e02s/enemy_02_shot_in");
            // With shader instancing, each draw call gets its per-instance data through effect
            // parameter arrays, which DrawGameObjectsWithShaderInstancing fills.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);


            // The pool exists only after content loads, so set_obj cannot be called before this.
            InitializeGameObjects();

        }

        //---------------------------
        //ゲーム オブジェクトの初期化
        //---------------------------
        private void InitializeGameObjects()
        {

            //ゲームオブジェクトの配列生成
            gameObjects = new boss_01_shot_02_obj[MAX];
            // Setting the count to zero empties the pool without clearing any slot.
            gameObjectCount = 0;

        }

        /// <summary>
        /// Adds one bullet at P with rotation r. M, d and s are passed into the bullet, and d also
        /// raises its size, HP and damage. Z is forced to 0 so bullets start in the play plane. If
        /// the pool is already full the call does nothing.
        /// </summary>
        public void set_obj(int M, Vector3 P, Vector3 r, float d, float s)
        {
            P.Z = 0;

            float max = 1;
            // Each of the two nested loops makes a single pass, so one call adds at most one
            // bullet. The pool check is repeated inside before the slot is used.
            for (float c = 0; c < max; c++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    P.Z = 0;

                    // Size grows with d and difficulty. For example d = 1 at difficulty 2 gives Y
                    // = 0.45 + 0.05 + 0.1 = 0.6, which is then scaled by s.
                    Vector3 S = new Vector3(0, 0.45f + d * 0.05f + all_e.get_dif() * 0.05f, 0);
                    Vector4 R = new Vector4(r.X, r.Y, r.Z, 0);

                    // Only the Z component is random. After the multiply it lies in [-5, 5).
                    Vector3 v = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    v *= 10;//速度適当

                    for (float n = 0; n < 1; n++)
                    {
                        if (gameObjectCount < targetObjectCount)
                        {
                            gameObjects[gameObjectCount++].set_obj(M, P, 240, 1 + d, 0, S * s, R, v,
                                new Vector4(0.25f, 1.5f, 2.5f, 1));


                            // HP grows with d and difficulty: d = 1 at difficulty 2 gives 30 + 30
                            // = 60.
                            float H = 30 * d + all_e.get_dif() * 15;
                            gameObjects[gameObjectCount - 1].set_HP(H);
                            // The stored contact damage is one fifth of D. With d = 1 at
                            // difficulty 2, D = 1.5 + 1.5 + 3 = 6, stored as 1.2.
                            float D = 1.5f + 1.5f * d + all_e.get_dif() * 1.5f;
                            gameObjects[gameObjectCount - 1].set_damage(D * 0.2f);

                            //判定サイズの設定
                            float sclX = gameObjects[gameObjectCount - 1].Scale;
                            // The hit length is 2.5 times the current Scale and the width is half
                            // of that. hit_size.Z starts at R.Z and is overwritten with the
                            // heading every frame.
                            sclX *= 2.5f;
                            gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(
                                sclX, sclX * 0.5f, R.Z, 50150.2f));
                        }
                    }

                }
            }

        }

        //---------------------
        //ゲームオブジェクトの更新
        //---------------------
        protected override void UpdateGameObjects(float dt)
        {
            ef_timer++;
            if (ef_timer > 100)
            {
                ef_timer = 0;
            }

            // The index moves on only for surviving bullets. A removed slot receives the last live
            // bullet, which must then be checked at the same index.
            for (int i = 0; i < gameObjectCount; )
            {

                // A true result keeps the bullet; false sends it to the removal branch this frame.
                if (gameObjects[i].Update(1, eye) == true)
                {

                    Vector3 v = gameObjects[i].Velocity;
                    // Velocity is stored unrotated and is turned by the move_roll.Z heading, read
                    // as radians, before being added to the position.
                    v = Vector3.Transform(v, Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));

                    gameObjects[i].Position += v;

                    gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(
                        gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                    gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(
                        gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                    // X and Y keep spinning by RollV, but Z is set straight from the heading.
                    // hit_size.Z copies it so the hit segment follows the drawn orientation.
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation((gameObjects[i].move_roll.Z));
                    gameObjects[i].hit_size.Z = gameObjects[i].RotateAxis.Z;

                    // Mode 0 emits a trail particle every second action_timer tick and mode 1
                    // every fifth tick, each with its own size arguments.
                    if (gameObjects[i].mode == 0)
                    {
                        if (gameObjects[i].action_timer % 2 == 0)
                        {
                            effect.set_obj_3(gameObjects[i].Position, 1,
                                0.35f, 0.85f, 0,
                                gameObjects[i].color * 1.2f);
                        }
                    }

                    if (gameObjects[i].mode == 1)
                    {
                        if (gameObjects[i].action_timer % 5 == 0)
                        {
                            effect.set_obj_3(gameObjects[i].Position, 1,
                                0.4f, 1, 2,
                                gameObjects[i].color * 1.2f);
                        }
                    }

                    i++;
                }
                else
                {
                    //爆発
                    if (gameObjects[i].HP < 0)
                    {
                        set_bom(i, 0, Vector3.Zero);

                        //アイテム
                        if (limit_timer > 0)
                        {
                            all_e.item.set_obj(gameObjects[i].Position, 1, gameObjects[i].color,
                                1.0f * gameObjects[i].Scale, 0.6f, 120);
                            all_e.add_score(200);
                        }

                        all_e.se.play_se_bom(4);
                    }

                    // Removal comes after the effects because void_obj moves a different bullet
                    // into slot i.
                    void_obj(i);

                }
            }

            // If targetObjectCount has been lowered, the bullets above it are dropped from the
            // live range.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

        }


        //------------------
        //オブジェクト削除
        //------------------
        private void void_obj(int i)
        {
            // Swaps slot i with the last live slot and shrinks the count. The removed bullet's
            // data stays in the array just past the live range.
            boss_01_shot_02_obj tmp = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = tmp;

        }



        //---------------
        //爆発する
        //---------------
        private void set_bom(int i, int ht, Vector3 TP)
        {
            // ht picks the explosion. 0 and 1 emit on bom_ef at the bullet with swapped arguments,
            // 999 emits on bom_ef_2, and any other value emits nothing. All cases use the bullet
            // color with alpha set to 0.5.
            Vector4 H = gameObjects[i].color;
            H.W = 0.5f;
            if (ht == 0)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 1, 0, H);
            }
            if (ht == 1)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 0, 1, H);
            }
            if (ht == 999)
            {
                Vector3 P = TP - gameObjects[i].Position;
                // Halfway point between the bullet and TP: a bullet at (0,0,0) with TP at (4,2,0)
                // puts the effect at (2,1,0).
                P = P * 0.5f + gameObjects[i].Position;
                all_e.bom_ef_2.set_obj_2(P, 1, 15, new Vector2(1, 1), 0.1f, 0.05f, 0.8f, -0.02f, H);
            }


        }


        //--------------
        //ダメージ情報の受け渡し
        //--------------
        public float hit_check_damage_sord(Vector3 P, Vector4 H, float D)
        {
            // Sums the stored damage of every live bullet whose segment passes within H.X of P. If
            // none does, it returns 0.
            float d = 0;



            //当たり判定
            for (int i = 0; i < gameObjectCount; i++)
            {
                // 線分Aの方向ベクトルをu、線分Bの方向ベクトルをvとおいて、線分Aの始点からBの始点に伸びたベクトルをw

                float sc = gameObjects[i].hit_size.X * gameObjects[i].LifeTime / gameObjects[i].LifeTime_def;
                // The segment starts at the bullet position and points along hit_size.Z. Its
                // length shrinks with remaining LifeTime, so hit_size.X = 3 at half life gives
                // 1.5.
                Vector3 u = new Vector3(0, sc, 0);
                u = Vector3.Transform(u, Matrix.CreateRotationZ(gameObjects[i].hit_size.Z));

                // v equals u, so the projection below is onto the bullet's own segment.
                Vector3 v = u;

                


                // t is P's projection onto the segment as a fraction of its length. If the segment
                // has zero length the division gives NaN, which fails both comparisons, so that
                // bullet is skipped.
                Vector3 w = P - gameObjects[i].Position;

                // 方向ベクトルuによる媒介変数表示での解はt
                float t = (v.X * w.X + v.Y * w.Y + v.Z * w.Z)
                        / (v.X * v.X + v.Y * v.Y + v.Z * v.Z);

                // 解が 0 < t < 1 であれば当たっている
                if (0 < t && t < 1)
                {
                    // m is the nearest point on the segment, measured from the bullet. The
                    // distance test compares squared lengths, so no square root is needed.
                    Vector3 m;
                    m.X = t * v.X;
                    m.Y = t * v.Y;
                    m.Z = t * v.Z;

                    // 点Cの一点と一つの直線に対しての3次元座標上の距離
                    if ((w - m).LengthSquared() < H.X * H.X)
                    {
                        // A 999 tag does no damage and only shows the 999 explosion. Any other tag
                        // damages the bullet, and tags below 100 also add hit stop, camera shake
                        // and the ht 1 explosion.
                        if (H.W != 999)//普通のダメージ
                        {
                            if (H.W < 100)
                            {
                                all_e.set_hit_stop(new Vector4(0.5f, 0.5f, 2.0f, 0));
                                eye.set_shake(1.2f, 0.8f);
                                set_bom(i, 1, P);

                            }

                            // Each damaging hit removes 10 plus D from LifeTime. This shortens
                            // both the hit segment and the drawn size, since both scale by
                            // LifeTime / LifeTime_def.
                            gameObjects[i].LifeTime -= 10;
                            gameObjects[i].LifeTime -= D;
                            gameObjects[i].HP -= D;
                        }
                        else//ダメージ無し
                        {
                            set_bom(i, 999, P);

                        }

                        


                        // The bullet's damage is added whether or not it was harmed, so a
                        // 999-tagged hit still returns damage.
                        d += gameObjects[i].get_damage();
                    }
                }

            }
            if (d > 0)
            {
                return d;

            }



            return 0;
        }



        public void void_shot()
        {
            // Sets every live bullet's HP to -1, so when UpdateGameObjects removes them they take
            // the exploding branch.
            for (int i = 0; i < gameObjectCount; i++)
            {
                gameObjects[i].HP = -1;
            }
        }



        //オブジェクトの数に限界時間を指定
        private float limit_timer;
        public void set_limit_timer(float lt)
        {
            // Zero or negative values turn off item drops and score in UpdateGameObjects.
            limit_timer = lt;
        }


        public int get_max()
        {
            // This is the live count, not the array capacity.
            return gameObjectCount;
        }

        public Vector3 get_pos(int i)
        {
            Vector3 P = Vector3.Zero;
            // Indices past gameObjectCount return Vector3.Zero instead of reading the array.
            if (i <= gameObjectCount)
            {
                P = gameObjects[i].Position;

            }
            return P;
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

        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                // Damage goes through add_HP as a negative amount, without the LifeTime loss that
                // hit_check_damage_sord applies.
                gameObjects[i].add_HP(-D);
            }
        }




        // オブジェクトを描画します
        public override void Draw(GameTime gameTime)
        {
            // When no bullet is live, drawing and effect parameter setup are skipped.
            if (gameObjectCount < 1)
            {
                return;
            }


            DrawGameObjects();
            
        }
        // ２Ｄオブジェクトを描画する
        private void DrawGameObjects()
        {
            // Draws the same bullets twice: once with the current blend, then with additive
            // destination blending. Afterwards it sets InverseSourceAlpha so later drawing uses
            // normal alpha blending.
            DrawGameObjectsWithShaderInstancing(1);

            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1);
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

        }

        //インスタンス対応の描画
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            // Render the instanced geometry.
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // Ensure instancing buffer is big enough for the number of instances we were asked to draw.
                // The usual MaxInstances=1024 should be enough for most possibilities.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    // All three arrays grow together so they always have the same length.
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }

                // Set the shader parameters
                Effect effect = part.Effect;



                //通常の光 発射光
                part.Begin(eye.get_view(),
                    eye.get_projection(), eye.get_eye_pos());



                // Bullets are sent in batches of at most MaxInstances, with start moving through
                // the live range. For example, 500 bullets with MaxInstances 200 are drawn as 200,
                // 200, then 100.
                int start = 0;
                while (start < gameObjectCount)
                {
                    int len = Math.Min(gameObjectCount - start, part.MaxInstances);

                    for (int i = 0; i < len; i++)
                    {
                        instanceParam0[i].X = gameObjects[start].Position.X;
                        instanceParam0[i].Y = gameObjects[start].Position.Y;
                        instanceParam0[i].Z = gameObjects[start].Position.Z;
                        // Drawn scale shrinks with remaining LifeTime, matching the hit segment
                        // length; scl is an extra factor from the caller.
                        instanceParam0[i].W = gameObjects[start].Scale * scl *
                            gameObjects[start].LifeTime / gameObjects[start].LifeTime_def;


                        instanceParam1[i].X = gameObjects[start].RotateAxis.X;
                        instanceParam1[i].Y = gameObjects[start].RotateAxis.Y;
                        instanceParam1[i].Z = gameObjects[start].RotateAxis.Z;
                        instanceParam1[i].W = gameObjects[start].Rotation;

                        instanceParam2[i].X = gameObjects[start].color.X;
                        instanceParam2[i].Y = gameObjects[start].color.Y;
                        instanceParam2[i].Z = gameObjects[start].color.Z;
                        instanceParam2[i].W = gameObjects[start].color.W;


                        start++;

                    }

                    // Set the instancing parameters on the effect.
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    // The arrays are pushed before Draw. Slots past len may still hold data from
                    // an earlier batch, but only len instances are drawn.
                    effect.CommitChanges();

                    part.Draw(len);

                }

                part.End();
                

            }
        }



        //-------------------
        //ダミー化して切り替え可能
        //-----------------
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            // Always returns 0; it is virtual so a subclass can replace it.
            return 0;
        }



    }
}
