/*
 * Runs a pool of up to 100 enemy bullets that fly straight, spin, leave a trail, and can be cut by
 * a sword. set_obj fills the next free slot in gameObjects. The update override moves each live
 * bullet along its rotated velocity and removes finished ones by swapping them past
 * gameObjectCount, with an explosion, sound and optional reward when HP is below zero.
 * hit_check_damage_sord tests a sword point against each bullet's line segment, and the get_/set_
 * accessors expose bullets by index. Draw renders them with hardware instancing in two blended
 * passes. LoadContent must run before any spawn, because gameObjects stays null until then.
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
using InstancePipeline;

namespace jalvaNex
{
    //弾
    class st2_enemy_02_shot_02 : Shot_base_enemy
    {

        ////instancing用のコード

        public const int InitialGameObjectCount = MAX;
        /// <summary>
        /// Capacity of the pool: InitialGameObjectCount, the array size and targetObjectCount all
        /// come from it, so at most 100 bullets are alive at once.
        /// </summary>
        protected const int MAX = 100;
        



        ////////////////////////////////////////



        private EYE_STATE eye;
        private Game this_game;

        /// <summary>
        /// Bullet pool in which entries 0 to gameObjectCount-1 are alive; void_obj swaps finished
        /// bullets past that boundary, so the live part stays packed without reallocation.
        /// </summary>
        private enemy_02_shot_01_obj[] gameObjects = null;//弾発射用
        private int gameObjectCount;
        private Random rnd;

        private Model mod;

        private InstancedModel instancedModel = null;


        /// <summary>
        /// Cycles through 0 to 100, wrapping to 0 once it passes 100 in UpdateGameObjects.
        /// </summary>
        private int ef_timer = 0;

        /// <summary>
        /// Spawn cap checked by set_obj and by the clamp at the end of UpdateGameObjects.
        /// </summary>
        int targetObjectCount = InitialGameObjectCount;



        /// <summary>
        /// Per-batch shader buffers for position plus scale, rotation, and colour;
        /// DrawGameObjectsWithShaderInstancing swaps them for larger arrays when a model part
        /// allows more than 50 instances.
        /// </summary>
        private Vector4[] instanceParam0 = new Vector4[50];//共通用
        private Vector4[] instanceParam1 = new Vector4[50];
        private Vector4[] instanceParam2 = new Vector4[50];
        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        enemy_02_shot_01_effect effect = null;



        /// <summary>
        /// Item drops and score for destroyed bullets are granted only while this is above zero;
        /// set_limit_timer assigns it.
        /// </summary>
        private float limit_timer = 0;//制限時間



        /// <summary>
        /// Seeds rnd from Random_Seed, so spin rates repeat for the same seed, and creates the
        /// trail effect and adds it to game.Components so the game updates and draws it alongside
        /// these bullets.
        /// </summary>
        public st2_enemy_02_shot_02(Game game, EYE_STATE E,All_effect AL, int Random_Seed)
            : base(game)
        {


            this_game = game;
            eye = E;
            all_e = AL;

            rnd = new Random(Random_Seed);

            effect = new enemy_02_shot_01_effect(game, E, AL, Random_Seed);

            game.Components.Add(effect);

            this.DrawOrder = 70;

        }

        /// <summary>
        /// Disposes the trail effect this object created, then lets the base class dispose itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {

            effect.Dispose();

            base.Dispose(disposing);

        }

        /// <summary>
        /// Loads the plain and instanced bullet models, selects hardware instancing for the
        /// instanced one, and then allocates the pool.
        /// </summary>
        protected override void LoadContent()
        {
            
            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST1/e02s/enemy_02_shot");

            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST1/e02s/enemy_02_shot_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.HardwareInstancing, null);

            InitializeGameObjects();

        }


        //各オブジェクトの初期化
        private void InitializeGameObjects()
        {
            gameObjects = new enemy_02_shot_01_obj[InitialGameObjectCount];


            gameObjectCount = 0;
        }




        //弾発射関数---------------------
        public void set_obj(Vector3 P,Vector3 r, float d, float s)
        {
            // Flattens every bullet onto the Z = 0 plane.
            P.Z = 0;

            // Both of these loops run exactly once; when the pool is full, the count checks drop
            // the shot without notice.
            for (float g = 0; g < 1;g++)
            if (gameObjectCount < targetObjectCount)
            {

            ////生成地点
            Vector3 move = new Vector3(0, 0.45f + d*0.05f + (all_e.get_dif() * 0.05f), 0);
            Vector4 roll = new Vector4(r.X,r.Y,r.Z,0);
            // Random spin about Z, in [-5, 5) after the scale by 10.
            Vector3 roll_v = new Vector3(0, 0, (float)rnd.NextDouble()-0.5f);
            roll_v *= 10.0f;


            for (float i = 0; i < 1; i++)
            if (gameObjectCount < targetObjectCount)
            {

                // Fills the next free slot and advances the count. The launch speed is move times
                // s: with d = 1, difficulty 2 and s = 2, Y speed is (0.45 + 0.05 + 0.1) × 2 = 1.2,
                // which the update then rotates by move_roll.Z.
                gameObjects[gameObjectCount++].set_obj(P, 240.0f, 1.0f + d, 0, move * s, roll, roll_v, new Vector4(1.0f, 0.6f, 0.3f, 1.0f));

                //難易度調整
                float hp = 30.0f * d + (all_e.get_dif() * 15.0f);
                // HP is 30·d + 15·difficulty, so d = 1 and difficulty 2 give 60; index
                // gameObjectCount-1 is the slot just filled.
                gameObjects[gameObjectCount - 1].set_HP(hp);

                float dmg = 1 + (all_e.get_dif() * 1.5f);
                // Damage is (1 + 1.5·difficulty) × 0.2, so difficulty 2 gives 0.8.
                gameObjects[gameObjectCount - 1].set_damage(dmg * 0.2f);

                // Hit length is 2.5 times the bullet's Scale after set_obj, and the second
                // component is half of that; Z holds the initial roll and is overwritten with the
                // heading on each update.
                float scl = gameObjects[gameObjectCount - 1].Scale;//当たり判定の大きさの設定
                scl *= 2.5f;
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(scl, scl * 0.5f, roll.Z, 50150.5f));

            }
            }


        }



        //更新関数----------------
        protected override void UpdateGameObjects(float dt)
        {

            ef_timer++;
            if (ef_timer > 100) ef_timer = 0;

            // i advances only for survivors: a removed bullet is replaced by the last live one,
            // which must then be processed at the same index.
            for (int i = 0; i < gameObjectCount; )
            {

                // Update returning true keeps the bullet; false sends it to the removal branch.
                if (gameObjects[i].Update(1.0f, eye))
                {



                    // Velocity is stored in local space and rotated by move_roll.Z each update, so
                    // velocity (0, 1.2, 0) with move_roll.Z = π/2 moves the bullet by (-1.2, 0,
                    // 0).
                    Vector3 v = gameObjects[i].Velocity;
                    v = Vector3.Transform(v, Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));

                    gameObjects[i].Position += v;

                    // Tumble angles accumulate RollV and are kept in range by NormalizeRotation.
                    gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                    gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                    //当たり判定の方向
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(gameObjects[i].move_roll.Z);
                    // Copies the heading into hit_size.Z, so hit_check_damage_sord aims the hit
                    // segment along the direction of travel.
                    gameObjects[i].hit_size.Z = gameObjects[i].RotateAxis.Z;


                    // Emits a trail particle in the bullet's own colour on every even action_timer
                    // value.
                    if (gameObjects[i].action_timer % 2 == 0)
                    {
                        effect.set_obj_3(gameObjects[i].Position, 1, 0.65f, 1.1f, 0.2f, gameObjects[i].color * 1.0f);
                    }
                    

                    i++;

                }
                else
                {

                    // Only bullets whose HP fell below zero explode and play a sound; the rest are
                    // removed without effects.
                    if (gameObjects[i].HP < 0)
                    {
                        set_bom(i, 0, Vector3.Zero);

                        // Reward of an item of kind 1, sized by Scale, plus 200 points, given only
                        // while limit_timer is above zero.
                        if (limit_timer > 0)
                        {
                            all_e.item.set_obj(gameObjects[i].Position, 1, gameObjects[i].color, 1.0f * gameObjects[i].Scale, 0.6f, 120.0f);
                            all_e.add_score(200);
                        }

                        all_e.se.play_se_bom(4);

                    }

                    void_obj(i);
                }
            }


            if (targetObjectCount < gameObjectCount)gameObjectCount = targetObjectCount;

        }



        /// <summary>
        /// Swap-remove: moves the last live bullet into slot i and parks the removed one just past
        /// the new count, which takes constant time but changes the order.
        /// </summary>
        private void void_obj(int i)
        {
            enemy_02_shot_01_obj tmp = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = tmp;
        }



        //爆発処理
        private void set_bom(int i, int ht,Vector3 TP)
        {
            // Explosion tint is the bullet colour at half alpha.
            Vector4 bomclr = gameObjects[i].color;
            bomclr.W = 0.5f;

            // ht picks the effect: 0 for destruction during update, 1 for a sword hit, and 999 for
            // a spark between the sword point TP and the bullet; other values draw nothing.
            if (ht == 0)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 1, 0, bomclr);//弾丸の爆発
            }

            if (ht == 1)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 0, 2, bomclr);//弾丸の爆発
            }

            if (ht == 999)
            {
                // Spark goes at the midpoint, so TP = (4, 0, 0) with the bullet at the origin
                // gives (2, 0, 0).
                Vector3 np = TP - gameObjects[i].Position;
                np = np * 0.5f + gameObjects[i].Position;
                all_e.bom_ef_2.set_obj_2(np, 1, 15.0f, new Vector2(1.0f, 1.0f), 0.1f, 0.05f, 0.8f, -0.02f, bomclr);
            }

        }


        //斬る処理----(当たり判定あり)
        public float hit_check_damage_sord(Vector3 P, Vector4 H, float D)
        {
            // Treats each bullet as a segment from its Position along its rotated hit length,
            // projects the sword point P onto it, and counts a hit when the perpendicular distance
            // is below H.X; returns the summed damage of hit bullets.
            float zandmg = 0;//ダメージの総量


            for (int i = 0; i < gameObjectCount; i++)
            {

                // Segment shrinks with remaining life, so hit_size.X of 5 at half LifeTime gives a
                // length of 2.5.
                float hit = gameObjects[i].hit_size.X * gameObjects[i].LifeTime / gameObjects[i].LifeTime_def;
                Vector3 b = new Vector3(0, hit, 0);
                b = Vector3.Transform(b, Matrix.CreateRotationZ(gameObjects[i].hit_size.Z));

                Vector3 end_hit = b;
                Vector3 k = P - gameObjects[i].Position;


                // t is where k projects along the segment; a zero-length segment gives NaN or
                // infinity, which fails the range test below.
                float t = ((end_hit.X * k.X + end_hit.Y * k.Y + end_hit.Z * k.Z) / (end_hit.X * end_hit.X + end_hit.Y * end_hit.Y + end_hit.Z * end_hit.Z));

                // Points past either end are skipped. For example, end_hit (0, 2.5, 0) and k (1,
                // 1, 0) give t = 2.5 / 6.25 = 0.4 and d = (0, 1, 0), with a squared distance of 1,
                // so it is a hit when H.X > 1.
                if (t > 0.0f && t < 1.0f)
                {
                    Vector3 d;

                    d.X = t * end_hit.X;
                    d.Y = t * end_hit.Y;
                    d.Z = t * end_hit.Z;


                    if ((k - d).LengthSquared() < (H.X * H.X))
                    {

                        // H.W of 999 only spawns a spark and leaves the bullet untouched. Any
                        // other value explodes it and cuts LifeTime by 10 + D and HP by D; values
                        // below 100 also trigger hit stop and camera shake.
                        if (H.W != 999)
                        {
                            set_bom(i, 1, P);

                            if (H.W < 100)
                            {
                                all_e.set_hit_stop(new Vector4(0.5f, 0.5f, 2.0f, 0.0f));
                                eye.set_shake(1.2f, 0.8f);
                            }

                            gameObjects[i].LifeTime -= 10;
                            gameObjects[i].LifeTime -= D;
                            gameObjects[i].HP -= D;
                        }
                        else 
                        {
                            set_bom(i, 999, P);
                        }


                        // Every touched bullet adds its damage, including in the 999 case.
                        zandmg += gameObjects[i].get_damage();

                    }
                }
            }

            // A total that is not positive, including NaN, returns 0.
            if (zandmg > 0)return zandmg;
            return 0;

         }

        //制限時間のセット
        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
        }




        //弾の個数
        public int get_max()
        {
            // Number of live bullets, which bounds the index-based accessors below.
            return gameObjectCount;
        }
        //i番目の弾の座標
        public Vector3 get_pos(int i)
        {

            Vector3 ret = Vector3.Zero;//何でもない弾の位置は0

            // Indices above gameObjectCount yield the zero vector.
            if (i <= gameObjectCount)ret = gameObjects[i].Position;

            return ret;
        }
        //i番目の弾の当たり判定の大きさ
        public Vector4 get_hit_size(int i)
        {

            if (i <= gameObjectCount) return gameObjects[i].get_hit_size();

            return Vector4.Zero;

        }
        //i番目の弾のダメージ
        public float get_damage(int i)
        {
            if (i <= gameObjectCount) return gameObjects[i].get_damage();

            return 0.0f;
        }

        //i番目の弾のダメージを減らす
        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                // Lowers HP by D; a bullet whose HP is below zero gets the explosion path when
                // UpdateGameObjects removes it.
                gameObjects[i].add_HP(-D);
            }
        }


        //描画関数---------
        public override void Draw(GameTime gameTime)
        {

            // Nothing is drawn when no bullet is alive.
            if (gameObjectCount < 1) return;


            DrawGameObjects();

        }
        /// <summary>
        /// Draws every bullet twice: first with the current blend state, then with DestinationBlend
        /// set to One for an additive layer, and finally restores InverseSourceAlpha for later
        /// draws.
        /// </summary>
        private void DrawGameObjects()
        {
            ////////////弾はアルファブラインドをして欲しいので、アルファブラインドができるようにしておく。



            //アルファブレンド

            this.DrawGameObjectsWithShaderInstancing(1.0f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;

            this.DrawGameObjectsWithShaderInstancing(1.0f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;


        }

        /// <summary>
        /// Sends bullets to the GPU per model part, in batches of at most part.MaxInstances,
        /// packing per-instance data into three Vector4 arrays.
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {

            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // Grows the buffers so that one full batch always fits.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }


                Effect effect = part.Effect;

                // Begin receives the camera's view, projection and eye position, and End must
                // follow the last batch.
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                int gameObjectCounter = 0;
                while (gameObjectCounter < gameObjectCount)
                {
                    // For example, 120 bullets with MaxInstances 50 give batches of 50, 50 and 20.
                    int shaderObjectCount = Math.Min(gameObjectCount - gameObjectCounter, part.MaxInstances);
                    for (int shaderInstances = 0; shaderInstances < shaderObjectCount; shaderInstances++)
                    {

                        instanceParam0[shaderInstances].X = gameObjects[gameObjectCounter].Position.X;
                        instanceParam0[shaderInstances].Y = gameObjects[gameObjectCounter].Position.Y;
                        instanceParam0[shaderInstances].Z = gameObjects[gameObjectCounter].Position.Z;
                        // W is the scale eased by remaining life: Scale 2, scl 1 and LifeTime 120
                        // of 240 give 1.0.
                        instanceParam0[shaderInstances].W = (gameObjects[gameObjectCounter].Scale * scl)
                            * gameObjects[gameObjectCounter].LifeTime / gameObjects[gameObjectCounter].LifeTime_def;//イージング

                        instanceParam1[shaderInstances].X = gameObjects[gameObjectCounter].RotateAxis.X;
                        instanceParam1[shaderInstances].Y = gameObjects[gameObjectCounter].RotateAxis.Y;
                        instanceParam1[shaderInstances].Z = gameObjects[gameObjectCounter].RotateAxis.Z;
                        instanceParam1[shaderInstances].W = gameObjects[gameObjectCounter].Rotation;

                        instanceParam2[shaderInstances].X = gameObjects[gameObjectCounter].color.X;
                        instanceParam2[shaderInstances].Y = gameObjects[gameObjectCounter].color.Y;
                        instanceParam2[shaderInstances].Z = gameObjects[gameObjectCounter].color.Z;
                        instanceParam2[shaderInstances].W = gameObjects[gameObjectCounter].color.W;

                        gameObjectCounter++;
                    }

                    // The whole arrays are uploaded, but part.Draw receives shaderObjectCount, so
                    // only that many instances are requested.
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    // Commits the new parameter values to the effect before this batch is drawn.
                    effect.CommitChanges();

                    part.Draw(shaderObjectCount);

                }

                part.End();

            }

        }


        //当たり判定のチェック
        public virtual float hit_check(Vector3 P, Vector4 H)
        {

            // Returns 0 for any input; sword contact goes through hit_check_damage_sord instead.
            return 0.0f;//ダメージ判定をreturnする。
        }


        ////////////////////////////////////////////

    }
}
