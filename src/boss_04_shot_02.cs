/*
 * Manages a pool of enemy shots: it spawns them, moves and spins them each frame, tests them
 * against a target as rotating line segments, and draws them with hardware instancing in two
 * blended passes. set_obj fills slots at the front of the gameObjects array, and UpdateGameObjects
 * advances them. When a shot finishes, UpdateGameObjects swaps it past gameObjectCount, so the
 * first gameObjectCount entries are always the live shots. Collision, explosion, item and score
 * effects go through the shared All_effect instance given to the constructor. LoadContent must run
 * before set_obj, because the pool array is only created there.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using InstancePipeline;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace jalvaNex
{
    class boss_04_shot_02 : Shot_base_enemy
    {
        /// <summary>
        /// Camera and view state, used for the projection matrices when drawing, for screen shake
        /// on hits, and passed to each shot's Update.
        /// </summary>
        EYE_STATE eye;

        Game this_game;
        /// <summary>
        /// Soft cap on live shots; spawning stops at this count and UpdateGameObjects trims
        /// gameObjectCount back to it.
        /// </summary>
        int targetObjectCount = InitialGameObjectCount;
        boss_01_shot_02_obj[] gameObjects;
        int gameObjectCount;
        /// <summary>
        /// Array capacity, 10 slots above the soft cap.
        /// </summary>
        protected const int MAX = InitialGameObjectCount + 10;
        /// <summary>
        /// Seeded from the constructor argument, so the spin jitter in set_obj repeats for a given
        /// seed.
        /// </summary>
        System.Random rnd;
        Model mod;
        InstancedModel instancedModel;

        public const int InitialGameObjectCount = 500;
        int ef_timer = 0;

        enemy_02_shot_01_effect effect;
        /// <summary>
        /// Only when this is above zero does a destroyed shot drop an item and award score.
        /// </summary>
        float limit_timer;

        /// <summary>
        /// Per-instance shader data uploaded in batches; DrawGameObjectsWithShaderInstancing grows
        /// these arrays to the model part's MaxInstances when they are smaller.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];

        public boss_04_shot_02(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;

            eye = E;
            all_e = AL;
            rnd = new System.Random(Random_Seed);

            //エフェクト
            effect = new enemy_02_shot_01_effect(game, E, AL, Random_Seed); ;
            // The effect is registered as its own game component, so it updates and draws by
            // itself; Dispose releases it together with this object.
            game.Components.Add(effect);

            base.DrawOrder = 70;
        }

        protected override void Dispose(bool disposing)
        {
            effect.Dispose();

            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            // Both models come through the content manager; only the instanced one is used for
            // drawing.
            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST1/e02s/enemy_02_shot");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST1/e02s/enemy_02_shot_in");
            // Hardware instancing is required by the batched Draw in
            // DrawGameObjectsWithShaderInstancing.
            instancedModel.SetInstancingTechnique(InstancingTechnique.HardwareInstancing, null);

            InitializeGameObjects();

        }
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];
        //主体の球弾

        void InitializeGameObjects()
        {
            // create and initialize game objects
            gameObjects = new boss_01_shot_02_obj[MAX];
            // Resetting the count empties the pool without touching the array contents.
            gameObjectCount = 0;
        }

        /// <param name="M">モーションタイプ</param>
        /// <param name="P">発射座標</param>
        /// <param name="r">姿勢</param>
        /// <param name="d">弾速度</param>
        public void set_obj(int M, Vector3 P, Vector3 r, float d, float s)
        {
            // Shots live on the Z = 0 gameplay plane, whatever depth the caller passes.
            P.Z = 0;
            // The loop body runs exactly once, since i goes from 0 to 1.
            for (float i = 0.0f; i < 1.0f; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {

                    P.Z = 0;
                    // The base speed rises with d and difficulty; for example d = 2 and get_dif()
                    // = 1 give 0.45 + 0.1 + 0.05 = 0.6 on Y, which is then scaled by s.
                    // UpdateGameObjects later rotates this vector by the shot's roll.
                    Vector3 vec = new Vector3(0, 0.45f + d * 0.05f + all_e.get_dif() * 0.05f, 0.0f);

                    Vector4 set_roll = new Vector4(r.X, r.Y, r.Z, 0);

                    //弾速度等のランダムなバラつき

                    Vector3 s_r = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    // This gives a random Z spin value in [-5, 5).
                    s_r *= 10;

                    // The loop runs once. The inner count check repeats the outer one, so it never
                    // blocks a spawn that the outer check allowed.
                    for (float j = 0.0f; j < 1.0f; j++)
                    {
                        //陰マテリアル
                        if (gameObjectCount < targetObjectCount)
                        {
                            gameObjects[gameObjectCount++].set_obj(M, P, 600, 1.0f + d, 0, vec * s, set_roll, s_r, new Vector4(2.0f, 0.1f, 0.2f, 1.0f));

                            float HP;
                            // For example, d = 2 and get_dif() = 1 give 60 + 15 = 75 HP.
                            HP = 30.0f * d + all_e.get_dif() * 15;
                            gameObjects[gameObjectCount - 1].set_HP(HP);

                            float DA;
                            // With d = 2 and get_dif() = 1 this is 1.25 + 2.5 + 1.5 = 5.25, stored
                            // as 0.525 after the 0.1 factor.
                            DA = 1.25f + 1.25f * d + all_e.get_dif() * 1.5f;
                            gameObjects[gameObjectCount - 1].set_damage(DA * 0.1f);

                            float sz = gameObjects[gameObjectCount - 1].Scale;
                            sz *= 2.5f;
                            // X is the segment length used by hit_check_damage_sord, at 2.5 times
                            // the shot's Scale. Z starts at the firing roll so the segment points
                            // the way the shot flies.
                            gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(sz, sz * 0.5f, set_roll.Z, 50150.1f));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ゲーム内コンテンツの更新を行います
        /// </summary>
        /// <param name="dt">経過時間</param>
        protected override void UpdateGameObjects(float dt)
        {
            // A frame counter that wraps back to 0 once it exceeds 100.
            ef_timer++;
            if (ef_timer > 100)
            {
                ef_timer = 0;
            }

            // ゲーム内オブジェクト更新
            for (int i = 0; i < gameObjectCount; )
            {
                // オブジェクト位置を更新
                if (gameObjects[i].Update(1, eye) == true)
                {
                    Vector3 bVelocity = gameObjects[i].Velocity;
                    //発射角度による計算
                    bVelocity = Vector3.Transform(bVelocity, Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));
                    gameObjects[i].Position += bVelocity;

                    gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                    gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                    // The model's Z rotation is tied to the travel roll, not spun by RollV.
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(gameObjects[i].move_roll.Z);

                    // This keeps the collision segment aligned with the drawn orientation.
                    gameObjects[i].hit_size.Z = gameObjects[i].RotateAxis.Z;
                    i++;
                }
                else
                {
                    // Only shots with negative HP, such as those shot down or cleared by
                    // void_shot, get an explosion and sound; shots that simply expire vanish
                    // silently.
                    if (gameObjects[i].HP < 0.0f)
                    {
                        set_bom(i, 0, Vector3.Zero);

                        if (limit_timer > 0.0f)
                        {
                            all_e.item.set_obj(gameObjects[i].Position, 1, gameObjects[i].color, 1.0f * gameObjects[i].Scale, 0.6f, 120);
                            all_e.add_score(200);
                        }
                        all_e.se.play_se_bom(4);
                    }
                    void_obj(i);
                }
            }

            // Trims the count when the cap was lowered below the number of live shots.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }


        /// <summary>
        /// Swap-remove: the last live shot moves into slot i and the removed object is parked just
        /// past the new count for reuse. The order of live shots is not preserved.
        /// </summary>
        void void_obj(int i)
        {
            boss_01_shot_02_obj bh = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = bh;
        }

        /// <summary>
        /// ht selects the effect: 0 is a destruction burst, 1 is a hit burst, and 999 is an effect
        /// placed between the shot and TP. Any other value shows nothing.
        /// </summary>
        void set_bom(int i, int ht, Vector3 TP)
        {
            Vector4 fc = gameObjects[i].color;
            fc.W = 0.5f;

            if (ht == 0)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 1, 0, fc);
            }

            if (ht == 1)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 0, 1, fc);
            }

            if (ht == 999)
            {
                Vector3 bom_con = TP - gameObjects[i].Position;
                // This is the midpoint: a shot at (0,0,0) and TP at (4,2,0) give (2,1,0).
                bom_con = bom_con * 0.5f + gameObjects[i].Position;

                all_e.bom_ef_2.set_obj_2(bom_con, 1, 15, new Vector2(1f, 1f), 0.1f, 0.05f, 0.8f, -0.02f, fc);
            }
        }

        /// <summary>
        /// 矩形範囲当たり判定
        /// ダメージあり
        /// </summary>
        /// <param name="P">対象座標</param>
        /// <param name="H">矩形サイズ</param>
        /// <param name="D">プレイヤーダメージ</param>
        /// <returns>ダメージ</returns>
        public float hit_check_damage_sord(Vector3 P, Vector4 H, float D)
        {
            float DA = 0;

            #region obj判定
            for (int i = 0; i < gameObjectCount; i++)
            {
                // The segment shrinks with remaining lifetime; for example, hit_size.X 5 with 300
                // of 600 lifetime left gives 2.5.
                float sz = gameObjects[i].hit_size.X * gameObjects[i].LifeTime / gameObjects[i].LifeTime_def;
                Vector3 pos_end = new Vector3(0, sz, 0f);
                // The segment runs from the shot's position along its roll, as a vector of length
                // sz.
                pos_end = Vector3.Transform(pos_end, Matrix.CreateRotationZ(gameObjects[i].hit_size.Z));

                //当たり判定
                Vector3 pa = P - gameObjects[i].Position;
                // k is the projection of the target onto the segment as a fraction of its length.
                // When sz is zero this is 0/0, NaN, and the range test below fails, so a spent
                // shot cannot hit.
                float k = (pos_end.X * pa.X + pos_end.Y * pa.Y + pos_end.Z * pa.Z) / (pos_end.X * pos_end.X + pos_end.Y * pos_end.Y + pos_end.Z * pos_end.Z);
                // Targets beyond either end are ignored, so the hit area is a capsule without
                // rounded caps.
                if (k > 0 && k < 1)
                {
                    Vector3 pc;
                    pc.X = k * pos_end.X;
                    pc.Y = k * pos_end.Y;
                    pc.Z = k * pos_end.Z;

                    // A hit is a perpendicular distance below H.X, the target's radius.
                    if ((pa - pc).LengthSquared() < H.X * H.X)
                    {
                        // H.W of 999 gives only a visual effect and leaves the shot unharmed.
                        // Below 100 it also adds hit stop, screen shake, a hit burst and 30 extra
                        // lifetime loss, for 40 in all.
                        if (H.W != 999)
                        {
                            if (H.W < 100)
                            {
                                all_e.set_hit_stop(new Vector4(0.5f, 0.5f, 2.0f, 0));
                                eye.set_shake(1.2f, 0.8f);
                                set_bom(i, 1, P);
                                gameObjects[i].LifeTime -= 30;
                            }

                            gameObjects[i].LifeTime -= 10;
                            gameObjects[i].HP -= D;
                        }
                        else
                        {
                            set_bom(i, 999, P);
                        }

                        // Damage from every overlapping shot is added up, so several shots can hit
                        // in one call.
                        DA += gameObjects[i].get_damage();
                    }
                }
            }

            #endregion

            //返し（䞋に移動対象）
            if (DA > 0)
            {
                // Returning DA when positive and 0 otherwise means a non-positive sum is reported
                // as 0.
                return DA;
            }

            return 0;
        }

        public void void_shot()
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                // Negative HP makes UpdateGameObjects play the destruction effects when it removes
                // these shots; the shots are not removed here.
                gameObjects[i].HP = -1.0f;
            }
        }

        /// <summary>
        /// 獲得アイテムタイプ
        /// </summary>
        /// <param name="lt"></param>
        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
        }

        /// <summary>
        /// obj数取得
        /// </summary>
        /// <returns></returns>
        public int get_max()
        {
            // The number of live shots, for use as the loop bound with the index getters below.
            return gameObjectCount;
        }

        /// <summary>
        /// obj座標取得
        /// </summary>
        /// <param name="i">対象</param>
        /// <returns></returns>
        public Vector3 get_pos(int i)
        {
            Vector3 V = Vector3.Zero;

            // Indices above gameObjectCount return zero; the bound includes gameObjectCount
            // itself.
            if (i <= gameObjectCount)
            {
                V = gameObjects[i].Position;
            }

            return V;
        }

        /// <summary>
        /// obj矩形サイズ取得
        /// </summary>
        /// <param name="i">対象</param>
        /// <returns></returns>
        public Vector4 get_hit_size(int i)
        {
            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_hit_size();
            }

            return Vector4.Zero;
        }

        /// <summary>
        /// 対象ダメージ取得
        /// </summary>
        /// <param name="i">対象</param>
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
                // Damage is applied as a negative HP change through the shot object.
                gameObjects[i].add_HP(-D);
            }
        }

        /// <summary>
        /// 描画処理
        /// </summary>
        /// <param name="gameTime">ゲーム描画時間</param>
        public override void Draw(GameTime gameTime)
        {
            // With no live shots, no model parts are begun or drawn.
            if (gameObjectCount < 1)
            {
                return;
            }

            DrawGameObjects();
        }

        /// <summary>
        /// ゲーム内オブジェクトを描画
        /// </summary>
        private void DrawGameObjects()
        {
            {
                // The first pass draws at normal size under whatever blend state is already set.
                DrawGameObjectsWithShaderInstancing(1f);
                // Adding the destination at full weight makes the second, 15% larger pass glow
                // over the first.
                this.GraphicsDevice.RenderState.DestinationBlend = Blend.One;


                DrawGameObjectsWithShaderInstancing(1.15f);
                // Sets the destination blend back to InverseSourceAlpha for whatever draws after
                // this.
                this.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            }
        }

        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            // draw game objects
            // draw each part of the model separately
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                //配列生成チェック
                if (instanceParam0.Length < part.MaxInstances)
                {
                    // All three arrays grow together so they stay the same length.
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }

                Effect effect = part.Effect;

                // Begin sets the part's camera matrices once for all the batches below.
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                // startInstance advances inside the inner loop, so each outer pass covers the next
                // block of at most MaxInstances shots.
                for (int startInstance = 0; startInstance < gameObjectCount; )
                {
                    // porcess the objects in blocks of part.MaxInstances
                    int numObjectsThisIteration = Math.Min(gameObjectCount - startInstance, part.MaxInstances);

                    for (int instance = 0; instance < numObjectsThisIteration; ++instance, startInstance++)
                    {
                        instanceParam0[instance].X = gameObjects[startInstance].Position.X;
                        instanceParam0[instance].Y = gameObjects[startInstance].Position.Y;
                        instanceParam0[instance].Z = gameObjects[startInstance].Position.Z;
                        // The drawn size shrinks as lifetime drains; Scale 2, scl 1.15 and half
                        // the lifetime left give 1.15.
                        instanceParam0[instance].W = gameObjects[startInstance].Scale * scl * gameObjects[startInstance].LifeTime / gameObjects[startInstance].LifeTime_def;

                        instanceParam1[instance].X = gameObjects[startInstance].RotateAxis.X;
                        instanceParam1[instance].Y = gameObjects[startInstance].RotateAxis.Y;
                        instanceParam1[instance].Z = gameObjects[startInstance].RotateAxis.Z;
                        instanceParam1[instance].W = gameObjects[startInstance].Rotation;

                        instanceParam2[instance].X = gameObjects[startInstance].color.X;
                        instanceParam2[instance].Y = gameObjects[startInstance].color.Y;
                        instanceParam2[instance].Z = gameObjects[startInstance].color.Z;
                        instanceParam2[instance].W = gameObjects[startInstance].color.W;
                    }

                    //効果設定
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    effect.CommitChanges();

                    part.Draw(numObjectsThisIteration);
                }

                part.End();
            }
        }

        /// <summary>
        /// 矩形範囲当たり判定
        /// </summary>
        /// <param name="P">対象座標</param>
        /// <param name="H">矩形サイズ</param>
        /// <returns>被弾の有無</returns>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            // Always reports no hit; damage checks go through hit_check_damage_sord.
            return 0;
        }
    }
}
