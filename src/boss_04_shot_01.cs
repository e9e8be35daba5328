/*
 * Manages a pool of boss bullets: it spawns them in single, three-way and nine-way patterns, moves
 * them each frame, resolves hits against them and draws them with shader instancing. Active
 * bullets occupy the first gameObjectCount slots of a fixed array. Spawning writes into the next
 * slot, and removal swaps the removed bullet with the last active one, so bullet order is not
 * kept. UpdateGameObjects adjusts velocity and optional homing; when a bullet with negative HP is
 * removed, it spawns explosion, sound and particle effects. hit_check_damage lets other code
 * damage bullets and collect their damage values. LoadContent must run before spawning, because it
 * creates the array.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using InstancePipeline;

namespace jalvaNex
{
    // タマは３Ｄ
    class boss_04_shot_01 : Shot_base_enemy
    {
        // 開始時の描画数
        public const int InitialGameObjectCount = 1000;

        // インスタンスをいくつ扱うか
        protected const int MAX = 100 + 910;

        private EYE_STATE eye; // 目
        private Game this_game; // ゲーム情報

        /// <summary>
        /// Bullet pool. Only indices below gameObjectCount are active; the remaining slots are
        /// spares that the spawn methods reuse.
        /// </summary>
        private enemy_01_shot_01_obj[] gameObjects; // 敵オブジェクト情報
        private int gameObjectCount; // 描画するオブジェクトの数
        /// <summary>
        /// Spawn cap. Spawns stop once the active count reaches it, although the array holds MAX
        /// (1010) slots.
        /// </summary>
        private int targetObjectCount = InitialGameObjectCount; // 現実目標まで増やすオブジェクトの数

        private Random rnd;

        // モデル
        private Model mod;

        // インスタンスモデル
        private InstancedModel instancedModel;
        /// <summary>
        /// Per-batch instance buffers hold position plus scale, rotation axis plus angle, and
        /// color. They start at 50 entries and grow to a model part's MaxInstances when smaller.
        /// </summary>
        private Vector4[] instanceParam0 = new Vector4[50];
        private Vector4[] instanceParam1 = new Vector4[50];
        private Vector4[] instanceParam2 = new Vector4[50];

        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        /// <summary>
        /// Counts frames and wraps back to 0 after it exceeds 100.
        /// </summary>
        int ef_timer = 0;

        // パーティクル
        private Chip_effect_01 chip;

        /// <summary>
        /// While positive, destroyed bullets drop an item and add score; set through
        /// set_limit_timer.
        /// </summary>
        float limit_timer = 0;

        public boss_04_shot_01(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;

            rnd = new Random(Random_Seed);

            // The particle component is created and registered here so it updates and draws
            // alongside this one.
            chip = new Chip_effect_01(game, eye, Random_Seed);

            game.Components.Add(chip);

            DrawOrder = 70;
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the particle component created in the constructor before the base cleanup.
            chip.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// リソース読み込み
        /// </summary>
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST4/e02s/enemy_02_shot");

            instancedModel = this_game.Content.Load<InstancedModel>
                ("MODEL/ENEMY/ST4/e02s/enemy_02_shot_in");
            // Instanced drawing below depends on shader instancing being selected here.
            instancedModel.SetInstancingTechnique(
                InstancingTechnique.ShaderInstancing, null);

            // The spawn methods write into the array created here, so they need LoadContent to
            // have run first.
            InitializeGameObjects();
        }

        /// <summary>
        /// 描画するオブジェクトを初期化
        /// </summary>
        private void InitializeGameObjects()
        {
            gameObjects = new enemy_01_shot_01_obj[MAX];
            gameObjectCount = 0;
        }

        // セットオブジェクト
        public void set_obj(Vector3 P, Vector3 r, float d, float s)
        {
            // Zを0とする
            P.Z = 0;

            // ベクトルを２Dに設定
            for (int i = 0; i < 1; i++)
            {
                // 打てる数に空きがあれば
                if (gameObjectCount < targetObjectCount)
                {
                    // ベクトルを設定
                    Vector3 V = new Vector3(0, s, 0);

                    // ベクトルを２Dに設定
                    Vector4 roll = new Vector4(r.X, r.Y, r.Z, 0);

                    // Random vector with each component in [-5, 5) after scaling by 10, so each
                    // bullet gets its own value for that argument.
                    Vector3 V_2 = new Vector3((float)rnd.NextDouble() - 0.5f,
                        (float)rnd.NextDouble() - 0.5f,
                        (float)rnd.NextDouble() - 0.5f);
                    V_2 *= 10;

                    for (int j = 0; j < 1; j++)
                    {
                        // 打てる数に空きがあれば
                        if (gameObjectCount < targetObjectCount)
                        {
                            // Claims the next free slot, so the new bullet sits at gameObjectCount
                            // - 1, where the setters below address it. The arguments are position,
                            // 600, 1 + 0.8 d² (1.8 for d = 1), sprite index 1, velocity (0, s, 0),
                            // roll, the random vector and an orange color.
                            gameObjects[gameObjectCount++].set_obj
                                (P,
                                600f,
                                1f + d * d * 0.8f,
                                1, // 画像

                                V,
                                roll,
                                V_2,
                                new Vector4(1.2f, 0.25f, 0.1f, 1f));

                            // For d = 2: HP 1000, damage 5 plus difficulty, extra 0.4, so W =
                            // 50250.4 and hit X = 2.5.
                            float h = 250 * d * d;
                            gameObjects[gameObjectCount - 1].set_HP(h);

                            float dmg = 1 + 2f * d + all_e.get_dif() * 1f;
                            gameObjects[gameObjectCount - 1].set_damage(dmg);

                            // Clamped at 0.9, which is reached at d = 3 and held beyond, so W
                            // stays below 50251.
                            float extra = d * d * 0.1f;
                            if (extra > 0.9f)
                            {
                                extra = 0.9f;
                            }
                            gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(0.5f + d * d * 0.5f, 0, 0,
                                50000f + 250 + extra));
                        }
                    }
                }
            }
        }

        // セットオブジェクト
        public void set_obj_2(Vector3 P, Vector3 r, float d, float s)
        {
            // Zを0とする
            P.Z = 0;

            // ベクトルを２Dに設定
            for (float i = -1; i < 2; i++)
            {
                // 打てる数に空きがあれば
                if (gameObjectCount < targetObjectCount)
                {
                    // d_i is |i|. The velocity below gives i = -1, 0, 1 sideways speeds of -0.04,
                    // 0 and 0.04 and lowers the outer bullets' vertical speed by 0.01, forming a
                    // fan. Capacity is checked per bullet, so near the cap only part of the fan
                    // spawns.
                    float d_i = i;
                    if (d_i < 0)
                    {
                        d_i = -d_i;
                    }

                    // ベクトルを設定
                    Vector3 V = new Vector3(i * 0.04f, s - d_i * d_i * 0.01f, 0);

                    // ベクトルを２Dに設定
                    Vector4 roll = new Vector4(r.X, r.Y, r.Z, 0);

                    Vector3 V_2 = new Vector3((float)rnd.NextDouble() - 0.5f,
                        (float)rnd.NextDouble() - 0.5f,
                        (float)rnd.NextDouble() - 0.5f);
                    V_2 *= 10;

                    // 打てる数に空きがあれば
                    gameObjects[gameObjectCount++].set_obj
                        (P,
                        600f,
                        1f + d * d * 0.8f,
                        1, // 画像

                        V,
                        roll,
                        V_2,
                        new Vector4(1.2f, 0.25f, 0.1f, 1f));

                    // At d = 1 these get HP 7000 and a fixed damage of 20 that ignores difficulty,
                    // unlike set_obj.
                    float h = 7000 * d;
                    gameObjects[gameObjectCount - 1].set_HP(h);

                    float dmg = 20f;
                    gameObjects[gameObjectCount - 1].set_damage(dmg);

                    // Uses a fixed W of 50250.5 instead of the d-dependent value in set_obj.
                    gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(0.5f + d * d * 0.5f, 0, 0,
                            50250.5f));
                }
            }
        }

        // セットオブジェクト
        public void set_obj_3(Vector3 P, Vector3 r, float d, float s)
        {
            // Zを0とする
            P.Z = 0;

            // ベクトルを２Dに設定
            for (float i = -4; i < 5; i++)
            {
                // 打てる数に空きがあれば
                if (gameObjectCount < targetObjectCount)
                {
                    // Nine bullets, i from -4 to 4, get sideways speed i * 0.06 and vertical speed
                    // s - 0.01 i². The edge bullets at i = ±4 move ±0.24 sideways and s - 0.16
                    // vertically.
                    float d_i = i;
                    if (d_i < 0)
                    {
                        d_i = -d_i;
                    }

                    // ベクトルを設定
                    Vector3 V = new Vector3(i * 0.06f, s - d_i * d_i * 0.01f, 0);

                    // ベクトルを２Dに設定
                    Vector4 roll = new Vector4(r.X, r.Y, r.Z, 0);

                    Vector3 V_2 = new Vector3((float)rnd.NextDouble() - 0.5f,
                        (float)rnd.NextDouble() - 0.5f,
                        (float)rnd.NextDouble() - 0.5f);
                    V_2 *= 10;

                    // 打てる数に空きがあれば
                    gameObjects[gameObjectCount++].set_obj
                        (P,
                        600f,
                        1f + d * d * 0.8f,
                        0, // 画像

                        V,
                        roll,
                        V_2,
                        new Vector4(1.2f, 0.25f, 0.1f, 1f));

                    // Uses sprite index 0, low HP (200 at d = 1) and a fixed damage of 8.
                    float h = 200 * d;
                    gameObjects[gameObjectCount - 1].set_HP(h);

                    float dmg = 8f;
                    gameObjects[gameObjectCount - 1].set_damage(dmg);

                    gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(0.5f + d * d * 0.5f, 0, 0,
                            50250.5f));
                }
            }
        }

        /// <summary>
        /// 敵の更新ロジック
        /// </summary>
        protected override void UpdateGameObjects(float dt)
        {
            ef_timer++;
            if (ef_timer > 100)
            {
                ef_timer = 0;
            }

            // i advances only when a bullet survives. void_obj moves the last active bullet into
            // slot i, and that bullet must still be processed in this pass.
            int i = 0;
            while (i < gameObjectCount)
            {
                if (gameObjects[i].Update(1.2f, eye))
                {
                    // Vertical velocity gains 0.1 per frame while it is below 0.35, so it settles
                    // between 0.35 and 0.45 (0.3 becomes 0.4, then stops). Sideways velocity loses
                    // 5% per frame.
                    if (gameObjects[i].Velocity.Y < 0.35f)
                    {
                        gameObjects[i].Velocity.Y += 0.1f;
                    }

                    gameObjects[i].Velocity.X *= 0.95f;

                    if (gameObjects[i].scall_vect > 0)
                    {
                        // Homing applies only to bullets with positive scall_vect and LifeTime
                        // above 540. The heading is converted to degrees for all_e.homing, turned
                        // twice at rate 0.08 toward the player position, then stored back in
                        // radians.
                        if (gameObjects[i].LifeTime > 540)
                        {
                            // ホーミング用その１
                            Vector3 MR = Vector3.Zero;
                            // その１＿＿メモリに現在の方角を与える
                            MR.Z = MathHelper.ToDegrees(gameObjects[i].move_roll.Z);
                            for (int j = 0; j < 2; j++)
                            {
                                // ホーミング開始
                                MR = all_e.homing(gameObjects[i].Position, MR,
                                    all_e.get_jiki_pos(), 0.08f);
                            }
                            gameObjects[i].move_roll.Z = MathHelper.ToRadians(MR.Z);
                        }
                    }

                    i++;
                }
                else
                {
                    // Only removed bullets with negative HP count as destroyed. They get an
                    // explosion, a sound and two particle chips, plus an item and 20 points while
                    // limit_timer is positive. Every removed bullet, destroyed or not, is swapped
                    // out by void_obj.
                    if (gameObjects[i].HP < 0)
                    {
                        set_bom(i, 0, Vector3.Zero);

                        if (limit_timer > 0)
                        {
                            all_e.item.set_obj(gameObjects[i].Position, (int)(1 * gameObjects[i].Scale) + 1,
                                gameObjects[i].color * 3, 0.5f * gameObjects[i].Scale, 0.6f, 120);

                            all_e.add_score(20);
                        }

                        all_e.se.play_se_bom(4);

                        for (int j = 0; j < 2; j++)
                        {
                            // The particle angle falls between 90 and 270 degrees, 180 plus or
                            // minus 90.
                            float vt = 180f + ((float)rnd.NextDouble() - 0.5f) * 180;
                            chip.set_obj(gameObjects[i].Position, 1, 10 + rnd.Next(0, 10), 2f + (float)rnd.NextDouble(), -0.05f,
                                new Vector3(0, 0.25f + (float)rnd.NextDouble() * 0.4f, 0), new Vector4(0, 0, vt, 0f),
                                new Vector4(1f, 0.4f, 0f, 1f));
                        }
                    }

                    void_obj(i);
                }
            }

            // Trims the active count if it exceeds the spawn cap.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        // マガジンから消す
        private void void_obj(int i)
        {
            // Swap-remove: the last active bullet takes slot i, and the removed one moves to the
            // first spare slot, where the next spawn reuses it.
            enemy_01_shot_01_obj tmp = gameObjects[i];

            gameObjects[i] = gameObjects[--gameObjectCount];

            gameObjects[gameObjectCount] = tmp;
        }

        // 自斬る判定から設定までセットで行う
        void set_bom(int i, int ht, Vector3 TP)
        {
            // The effect color is the bullet's color at half alpha. ht selects the effect: 0 for
            // destruction, 1 for a hit, 999 for an effect placed halfway between the bullet and
            // TP. Any other value draws nothing.
            Vector4 cl = gameObjects[i].color;
            cl.W = 0.5f;
            if (ht == 0)
            {
                    all_e.bom_ef.set_obj(gameObjects[i].Position, 3, 1, cl);
            }

            if (ht == 1)
            {
                    all_e.bom_ef.set_obj(gameObjects[i].Position, 3, 2, cl);
            }

            if (ht == 999)
            {
                // A bullet at (0, 0, 0) with TP at (10, 4, 0) gives C = (5, 2, 0).
                Vector3 C = TP - gameObjects[i].Position;
                C = C * 0.5f + gameObjects[i].Position;

                all_e.bom_ef_2.set_obj_2(C, 1, 15, new Vector2(1f, 1f), 0.1f, 0.05f, 0.8f, -0.02f, cl);
            }
        }

        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            // With no active bullets nothing is tested and 0 is returned.
            if (gameObjectCount == 0)
            {
                return 0;
            }

            // dmg sums get_damage() over every bullet touched in this call. The test below is a
            // circle check in the X-Y plane: the squared distance must be below the bullet's
            // get_hit_range() plus H.X squared, and Z is ignored.
            float dmg = 0;
            // ヒットチェック
            for (int n = 0; n < gameObjectCount; n++)
            {
                // 判定に使う大きさ
                Vector3 v = (gameObjects[n].Position - P);

                // Ｚを除いた判定に使う
                Vector2 V2 = new Vector2(v.X, v.Y);

                // Ｚ成分が判定に入っていない
                if (V2.LengthSquared() < (gameObjects[n].get_hit_range()) + (H.X * H.X))
                {
                    // H.W selects the outcome. 999 only spawns the between-point effect and leaves
                    // HP alone. Below 100, the bullet takes D damage and is removed at once. Any
                    // other value subtracts D and leaves the bullet in place. In every case the
                    // bullet's damage is added to dmg.
                    if (H.W != 999)
                    {
                        if (H.W < 100)
                        {
                            set_bom(n, 1, P);
                            eye.set_shake(0.5f, 0.8f);

                            gameObjects[n].HP -= D;
                            dmg += gameObjects[n].get_damage();

                            void_obj(n);
                            // n-- re-tests this slot, which void_obj has just filled with the last
                            // active bullet.
                            n--;
                            continue;
                        }

                        // HPから引いていく
                        gameObjects[n].HP -= D;
                    }
                    else
                    {
                        set_bom(n, 999, P);
                    }

                    dmg += gameObjects[n].get_damage();
                }
            }

            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

            // Returns the summed damage, or 0 when nothing was hit.
            if (dmg > 0)
                return dmg;

            return 0;
        }

        /// <summary>
        /// オブジェクトの最大値
        /// </summary>
        public int get_max()
        {
            // Returns the active bullet count, not the array capacity.
            return gameObjectCount;
        }

        /// <summary>
        /// 返ってきたｎ番目のポジション
        /// </summary>
        public Vector3 get_pos(int i)
        {
            Vector3 P = Vector3.Zero;
            // 範囲内なら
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
                // Lowers HP through add_HP without removing the bullet itself.
                gameObjects[i].add_HP(-D);
            }
        }

        // 玉を全破壊
        public void void_shot()
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                // Setting HP to -1 marks each active bullet as destroyed, so when the update loop
                // removes it, the HP < 0 branch plays its destruction effects.
                gameObjects[i].HP = -1;
            }
        }

        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
        }

        /// <summary>
        /// 3Dオブジェクトの描画
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // 描画するものが無かったら抜ける
            if (gameObjectCount < 1)
            {
                return;
            }

            DrawGameObjects();
        }

        /// <summary>
        /// インスタンスを利用した描画
        /// </summary>
        private void DrawGameObjects()
        {
            // Draws the same instances twice: first with DestinationBlend SourceColor at full
            // scale, then with One at 0.8 scale over the first. Afterwards the blend is left at
            // InverseSourceAlpha.
            GraphicsDevice.RenderState.DestinationBlend = Blend.SourceColor;

            DrawGameObjectsWithShaderInstancing(1f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.One;

            DrawGameObjectsWithShaderInstancing(0.8f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        /// <summary>
        /// シェーダーを利用したインスタンシングによる描画
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            // Each model part is drawn separately, in batches no larger than its MaxInstances.
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // 描画に使うインスタンス分のパラメータ保存用配列を準備
                // 描画数が増えたときにはパラメータを保存する配列を増やす
                if (instanceParam0.Length < part.MaxInstances)
                {
                    // The buffers only grow and never shrink.
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }

                // 描画に使うエフェクトを取得
                Effect effect = part.Effect;

                //InstancePipelineが使用するエフェクトに設定するパラメータを設定
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                // 各インスタンスのパラメータをに描画する数だけインスタンスのパラメータを設定
                int sIndex = 0;
                // sIndex walks through the active bullets across batches. With 250 bullets and
                // MaxInstances 60, the batches hold 60, 60, 60, 60 and 10.
                while (sIndex < gameObjectCount)
                {
                    // 一度に描画するインスタンス数を計算
                    int count = Math.Min(gameObjectCount - sIndex, part.MaxInstances);

                    // 各オブジェクトの情報の取得
                    for (int i = 0; i < count; i++)
                    {
                        // Packs one bullet per entry: position with scale times the pass factor,
                        // rotation axis with angle, then RGBA color. Entries past count keep older
                        // values but are not drawn.
                        instanceParam0[i].X = gameObjects[sIndex].Position.X;
                        instanceParam0[i].Y = gameObjects[sIndex].Position.Y;
                        instanceParam0[i].Z = gameObjects[sIndex].Position.Z;
                        instanceParam0[i].W = gameObjects[sIndex].Scale * scl;

                        instanceParam1[i].X = gameObjects[sIndex].RotateAxis.X;
                        instanceParam1[i].Y = gameObjects[sIndex].RotateAxis.Y;
                        instanceParam1[i].Z = gameObjects[sIndex].RotateAxis.Z;
                        instanceParam1[i].W = gameObjects[sIndex].Rotation;

                        instanceParam2[i].X = gameObjects[sIndex].color.X;
                        instanceParam2[i].Y = gameObjects[sIndex].color.Y;
                        instanceParam2[i].Z = gameObjects[sIndex].color.Z;
                        instanceParam2[i].W = gameObjects[sIndex].color.W;

                        sIndex++;
                    }

                    //各インスタンスのパラメータをエフェクトに設定
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);

                    // Changes are committed before Draw so the shader uses this batch's
                    // parameters.
                    effect.CommitChanges();
                    part.Draw(count);
                }

                // InstancePipelineが使用するエフェクトのパラメータの設定終了処理
                part.End();
            }
        }

        /// <summary>
        /// Always returns 0 here; the damage-based test is hit_check_damage.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }
    }
}
