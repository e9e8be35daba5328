/*
 * Runs a pool of enemy projectiles that are spawned, moved through timed phases, hit-tested and
 * drawn in batches with shader instancing. LoadContent must run before set_obj, because it
 * allocates the object array and clears the live count. Each update moves an object through four
 * phases by its action_timer: launch, steering toward a point near target_pos, firing through the
 * owned ARENA_E2_SHOT02_SHOT, then diving at jiki_pos. Dead objects are swap-removed past
 * gameObjectCount, so only indices below it are live. Callers set target_pos and jiki_pos through
 * their setters, because the phases aim at whatever values were stored last.
 */
using System.Runtime.InteropServices;   // マネージコードとアンマネージコードの相互運用、COM相互運用
using InstancePipeline;                 // インスタンシング描画パイプライン
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics; // Models and Meshes (Using the Model Class)


namespace jalvaNex
{
    internal class ARENA_E2_SHOT02 : Shot_base_enemy
    {
        /// <summary>
        /// InitialGameObjectCount seeds targetObjectCount, the cap on live objects that set_obj and
        /// the post-update trims enforce, while MAX sizes the backing array.
        /// </summary>
        public const int InitialGameObjectCount = 100;
        private int targetObjectCount = InitialGameObjectCount;
        protected const int MAX = 110;

        EYE_STATE eye;
        private Game this_game;
        private A02_shot_02_obj[] gameObjects;
        private int gameObjectCount;

        /// <summary>
        /// These instance buffers start at 50 entries and are replaced with larger ones when a
        /// model part allows more instances per draw.
        /// </summary>
        private Vector4[] instanceParam0 = new Vector4[50];
        private Vector4[] instanceParam1 = new Vector4[50];
        private Vector4[] instanceParam2 = new Vector4[50];

        private System.Random rnd;
        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];
        private Model mod;
        private InstancedModel instancedModel;

        Vector3 target_pos = Vector3.Zero;
        Vector3 jiki_pos = Vector3.Zero;

        jiki_shot_01_effect_enemy effect = null;
        /// <summary>
        /// Items and score are only awarded for kills while this value is zero or above.
        /// </summary>
        float limit_timer = 0;

        ARENA_E2_SHOT02_SHOT shot = null;

        /// <summary>
        /// The effect and sub-shot are registered in game.Components, so the game updates and draws
        /// them on its own, and all three random sources share Random_Seed.
        /// </summary>
        public ARENA_E2_SHOT02(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new System.Random(Random_Seed);
            effect = new jiki_shot_01_effect_enemy(game, E, AL, Random_Seed);
            game.Components.Add(effect);

            shot = new ARENA_E2_SHOT02_SHOT(game, E, AL, Random_Seed);
            game.Components.Add(shot);
            DrawOrder = 65;
        }

        protected override void Dispose(bool disposing)
        {
            // Owned components are disposed before the base class so their resources go along with
            // this object.
            effect.Dispose();
            shot.Dispose();
            base.Dispose(disposing);
        }
        protected override void LoadContent()
        {
            //Content/MODELの下に作る
            mod = this_game.Content.Load<Model>("MODEL/jiki/ARENA2_shot02");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/ARENA2_shot02_in");

            // Drawing depends on this technique, because DrawGameObjectsWithShaderInstancing feeds
            // the ShaderInstanceParams arrays.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            InitializeGameObjects();
        }
        private void InitializeGameObjects()
        {
            // Initialize the game objects array
            gameObjects = new A02_shot_02_obj[MAX];
            // Reallocating here drops any objects that were live before a content reload.
            gameObjectCount = 0;
        }

        public void set_obj(Vector3 P, Vector3 R)
        {
            // Z is flattened so motion stays in the XY plane, matching the XY-only distance test
            // in hit_check_damage.
            P.Z = 0;

            // A spawn request is silently ignored once the live count reaches targetObjectCount.
            if (gameObjectCount < targetObjectCount)
            {
                // rnd.Next(-3, 4) yields -3..3, so X speed is one of -1.95..1.95 in 0.65 steps;
                // the homing phase rotates this vector by the heading.
                Vector3 V = new Vector3(rnd.Next(-3, 4) * 0.65f, 0, 0);

                Vector4 R2 = new Vector4(R.X, R.Y, R.Z, 0);             // 角度

                Vector3 RS3 = Vector3.Zero;                             // 回転スピード
                // Random spin around Y in [-7.5, 7.5).
                RS3.Y = ((float)rnd.NextDouble() - 0.5f) * 15f;
                Vector4 ST2 = new Vector4(0.2f, 1.5f, 1.5f, 1.0f);
                ST2.W = 1;

                // The post-increment fills the next free slot, so gameObjectCount - 1 below refers
                // to the new object. The start timer rnd.Next(-10, 10) is -10..9, and a negative
                // start delays the launch phase because that phase needs action_timer > 0.
                gameObjects[gameObjectCount++].set_obj(P, 600, 4.5f, 0, V, R2, RS3, ST2, rnd.Next(-10, 10));
                gameObjects[gameObjectCount - 1].set_HP(250);           // ヒットポイントの設定
                gameObjects[gameObjectCount - 1].set_damage(1.0f);      // ダメージの設定
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(1.5f, 0, 0, 10550.5f));

                //目標座標の設定
                Vector3 ahead = new Vector3(0, 4, 0);
                ahead.Y += rnd.Next(0, 8);
                ahead = Vector3.Transform(ahead, Matrix.CreateRotationZ(MathHelper.ToRadians(rnd.Next(-180, 180))));
                gameObjects[gameObjectCount - 1].set_target_pos((target_pos) + ahead);
            }
        }
        public void set_target_pos(Vector3 P)
        {
            target_pos = P;
        }
        public void set_jiki_pos(Vector3 P)
        {
            jiki_pos = P;
        }
        /// <summary>
        /// i only advances for surviving objects; a removed slot receives the last live object, so
        /// the same i is checked again.
        /// </summary>
        protected override void UpdateGameObjects(float dt)
        {
            for (int i = 0; i < gameObjectCount; )
            {
                //寿命があるかどうか
                if (gameObjects[i].Update(2.5f, eye))
                {
                    // Phases by action_timer: launch for 0–60, homing for 60–130, firing for
                    // 130–240, and diving after 240. The strict comparisons mean a tick landing
                    // exactly on a boundary runs neither neighbouring phase.
                    float lim1 = 60;
                    float lim2 = lim1 + 70;
                    float lim3 = lim2 + 110;
                    //最初の動き
                    if (gameObjects[i].action_timer > 0 && gameObjects[i].action_timer < lim1)
                    {
                        // Launch moves 0.45 units per update along the heading move_roll.Z, which
                        // is stored in degrees.
                        Vector3 v = new Vector3(0, 0.45f, 0);
                        v = Vector3.Transform(v, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));
                        gameObjects[i].Position += v;
                    }

                    //対象を目指す
                    if (gameObjects[i].action_timer > lim1 && gameObjects[i].action_timer < lim2)
                    {
                        // The heading turns toward the shared target_pos, while the position below
                        // is pulled toward this object's own ring point.
                        for (int k = 0; k < 5; k++)
                        {
                            gameObjects[i].move_roll = all_e.homing(
                                gameObjects[i].Position,
                                gameObjects[i].move_roll,
                                target_pos,
                                2);
                        }

                        Vector3 V = gameObjects[i].Velocity;

                        V = Vector3.Transform(V, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));
                        // pp points from the object's ring point to the object, so subtracting
                        // 0.7·pp drags the object 0.7 units per update toward that point, on top
                        // of its rotated velocity.
                        Vector3 pp = gameObjects[i].Position - gameObjects[i].target_pos;
                        pp.Normalize();

                        gameObjects[i].Position += (V - (pp * 0.7f));

                        // Velocity decays by 1% per update, so the rotated push fades while the
                        // fixed pull stays.
                        gameObjects[i].Velocity *= 0.99f;

                        Vector3 hen;
                        hen = gameObjects[i].Position - gameObjects[i].target_pos;
                        // Within 1 unit the timer jumps to lim2, and the next increment to 131
                        // starts the firing phase.
                        if (hen.Length() < 1)
                        {
                            //次の状態に移動
                            gameObjects[i].action_timer = lim2;
                        }
                    }
                    //撃つ
                    if (gameObjects[i].action_timer > lim2 && gameObjects[i].action_timer < lim3)
                    {
                        for (int k = 0; k < 4; k++)
                        {
                            gameObjects[i].move_roll = all_e.homing(
                                gameObjects[i].Position,
                                gameObjects[i].move_roll,
                                target_pos,
                                2);
                        }
                        // With whole-number timers this fires at 180 and 210 only, since it needs
                        // a value past 160 that is a multiple of 30 and below 240.
                        if (gameObjects[i].action_timer > lim2 + 30 && ((gameObjects[i].action_timer % 30) == 0))
                        {
                            shot.set_obj(gameObjects[i].Position, new Vector3(0, 0, gameObjects[i].move_roll.Z), 2, 4);
                        }
                        // While firing, the object keeps creeping forward 0.2 units per update.
                        Vector3 V = new Vector3(0, 0.2f, 0);
                        V = Vector3.Transform(V, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));
                        gameObjects[i].Position += V;
                    }
                    //自爆
                    if (gameObjects[i].action_timer > lim3)
                    {
                        // On the first tick past lim3 there is a 2-in-3 chance (Next(0,3) != 0) to
                        // restart the cycle with a fresh ring point; otherwise the dive starts on
                        // the next tick.
                        if (gameObjects[i].action_timer == lim3 + 1)
                        {
                            if (rnd.Next(0, 3) != 0)
                            {
                                gameObjects[i].action_timer = dt;
                                Vector3 ahead = new Vector3(0, 4, 0);
                                ahead.Y += rnd.Next(0, 8);
                                ahead = Vector3.Transform(ahead, Matrix.CreateRotationZ(MathHelper.ToRadians(rnd.Next(-180, 180))));
                                gameObjects[i].set_target_pos((target_pos) + ahead);
                            }
                        }
                        else
                        {
                            float lim4 = 100;
                            // z ramps from 0 up to lim4 = 100, so the step toward jiki_pos is
                            // 2·z/100 per update; for example 50 ticks in, it moves 1 unit, and
                            // the step is capped at 2.
                            float z = (gameObjects[i].action_timer - lim3);
                            if (z > lim4)
                            {
                                z = lim4;
                            }
                            Vector3 v = gameObjects[i].Position - jiki_pos;
                            v.Normalize();
                            gameObjects[i].Position -= (((v * z) / lim4) * 2);
                            // Coming within 2.1 units marks HP as -999, so the next Update fails
                            // on HP < 0 and the removal branch plays the small type-0 burst with
                            // no reward.
                            if ((gameObjects[i].Position - jiki_pos).Length() < 2.1f)
                            {
                                gameObjects[i].HP = -999;
                            }
                        }
                    }


                    //エフェクトは5フレーム経ってから出す
                    if (gameObjects[i].action_timer >= 5)
                    {
                        // The trail spawns 1 unit behind the heading, because (0,-1,0) is rotated
                        // by move_roll.Z.
                        Vector3 vp = new Vector3(0, -1, 0);
                        vp = Vector3.Transform(vp, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));
                        effect.set_obj(15, gameObjects[i].Position + vp, 1.2f, 0.05f, new Vector4(1.2f, 0.5f, 0.2f, 1));
                    }
                    //座標が倍率の' '2.5'を超えていない場合は次に移る
                    i++;
                    continue;
                }
                // Objects that leave the sandbox with HP and lifetime remaining skip both effects
                // here but are still removed.
                if ((gameObjects[i].HP < 0) || (gameObjects[i].LifeTime <= 0))
                {
                    if (gameObjects[i].HP == -999)
                    {
                        //プレイヤー突撃時の爆発
                        set_bom(i, 0);
                    }
                    else
                    {
                        // Lifetime expiry only explodes; an item and 20 points require HP < 0
                        // while limit_timer is at least 0.
                        if (limit_timer >= 0)
                        {
                            if (gameObjects[i].HP < 0)
                            {
                                //KILL時にのみにアイテムを吐き出し
                                all_e.item.set_obj(gameObjects[i].Position, 15, gameObjects[i].color, 2, 0.6f, 120);
                                all_e.add_score(20);
                            }
                        }
                        //会敵時の爆発処理
                        set_bom(i, 1);
                        all_e.se.play_se_bom(3);
                    }
                }
                // void_obj shrinks the live count, so i is deliberately not incremented.
                void_obj(i);
            }
            // Trims the live range if targetObjectCount was lowered below the current count.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        /// <summary>
        /// Swap-remove runs in O(1) but does not keep order, and it parks the removed object just
        /// past the live range, where set_obj reuses the slot.
        /// </summary>
        private void void_obj(int i)
        {
            A02_shot_02_obj G = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = G;
        }

        /// <summary>
        /// Setting HP to -1 makes the next update treat every object as killed, which pays out
        /// items and score when limit_timer is at least 0.
        /// </summary>
        public void void_shot()
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                gameObjects[i].HP = -1;
            }
        }
        /// <summary>
        /// Returns the live object farthest from P, keeping the first one on ties, or Vector3.Zero
        /// when none are live.
        /// </summary>
        public Vector3 get_F_pos(Vector3 P)
        {
            Vector3 Re = Vector3.Zero;
            float kyori_max = 0;
            for (int i = 0; i < gameObjectCount; i++)
            {
                Vector3 ha = P - gameObjects[i].Position;
                if (ha.Length() > kyori_max)
                {
                    kyori_max = (P - gameObjects[i].Position).Length();
                    Re = (gameObjects[i].Position);
                }
            }
            return Re;
        }

        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
        }

        /// <summary>
        /// エフェクトの描画  //0:命中エフェクト
        /// </summary>
        /// <param name="i">番号</param>
        private void set_bom(int i, int type)
        {
            //［戦艦の色を読み取る］
            Vector4 COL = (gameObjects[i].color);
            COL.W = 1;

            // Type 1 adds a large burst plus four light streaks spaced 90° apart from a random
            // base angle in [0, 180); any other type draws only a small half-alpha burst.
            if (type == 1)
            {
                all_e.bom_ef_2.set_obj_3(
                    gameObjects[i].Position,            //爆発座標
                    8,                                  //大きさ
                    1.1f,
                    3f,
                    1.8f,
                    COL);

                float x = 4;
                float z = (float)rnd.NextDouble() * 180;
                //      放射状に飛ぶ
                for (float a = 0; a < x; a++)
                {
                    // Streak speed is (3 + [0,1.5)) × 1.2, which falls in [3.6, 5.4), and each
                    // streak decelerates by 5% of its speed.
                    float p = ((3 + (float)rnd.NextDouble() * 1.5f) * 1.2f);
                    all_e.light_01.set_obj(
                        gameObjects[i].Position,
                        15,
                        new Vector3(0, 0.35f, 0),   //射出座標の誤差
                        new Vector3(0, 0, ((360.0f / x) * a) + z),  //射出角度
                        Vector3.Zero,
                        p,
                        -p * 0.05f, //減速率
                        COL);
                }
            }
            else
            {
                Vector4 bom_col = (gameObjects[i].color);
                bom_col.W = 0.5f;
                all_e.bom_ef.set_obj(           //王冠の爆発エフェクト
                    gameObjects[i].Position,
                    2,//1:時間。
                    0,
                    bom_col
                    );
            }
        }
        /// <summary>
        /// 命中判定（自機の座標と大きさで判定し、ダメージの合計を返す）
        /// </summary>
        /// <param name="P">座標</param>
        /// <param name="H">大きさ</param>
        /// <returns>ダメージ</returns>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            float Re = 0;
            // The sub-shot result is added first, so it is returned even when this pool is empty.
            Re += shot.hit_check_damage_sord(P, H, D);
            if (gameObjectCount == 0)
            {
                //0の場合はそのまま返す
                return Re;
            }
            for (int i = 0; i < gameObjectCount; i++)
            {
                Vector3 hen = gameObjects[i].Position - P;
                Vector2 v2 = new Vector2(hen.X, hen.Y);
                // This is a squared XY distance compared with the object's hit range plus the
                // squared caller radius H.X.
                if (v2.LengthSquared() < gameObjects[i].get_hit_range() + (H.X * H.X))
                {
                    //道連れ系じゃなければ
                    if (H.W != 999)
                    {
                        set_bom(i, 0);//0:命中時の爆発
                        // With 250 HP, the 26th hit brings HP to -10; the 25th leaves exactly 0,
                        // which does not yet count as dead.
                        gameObjects[i].add_HP(-10);//オブジェクトのHP
                    }
                    //オブジェクトのダメージを取得
                    Re += gameObjects[i].get_damage();
                }
            }
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
            // Because the result is a sum, a total of zero or less is reported as 0.
            if (Re > 0)
            {
                return Re;//被弾
            }
            return 0;//無被弾
        }

        /// <summary>
        /// Objの数
        /// </summary>
        /// <returns>Objの要素数</returns>
        public int get_max()
        {
            // This is the live count, not the array capacity MAX.
            return gameObjectCount;
        }

        /// <summary>
        /// Objの座標
        /// </summary>
        /// <param name="i">Objの番号</param>
        /// <returns>座標</returns>
        public Vector3 get_pos(int i)
        {
            Vector3 Re = Vector3.Zero;
            if (i <= gameObjectCount)
            {
                Re = gameObjects[i].Position;
            }
            return Re;
        }
        /// <summary>
        /// Objの当たり判定（敵同士での判定に使う）
        /// </summary>
        /// <returns>当たり判定</returns>
        public Vector4 get_hit_size(int i)
        {
            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_hit_size();
            }
            return Vector4.Zero;
        }

        /// <summary>
        /// ダメージ
        /// </summary>
        /// <param name="i">Objの番号</param>
        /// <returns>ダメージ</returns>
        public float get_damage(int i)
        {
            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_damage();
            }
            return 0;
        }

        /// <summary>
        /// HPを削る
        /// </summary>
        /// <param name="i">オブジェクトのID</param>
        /// <param name="D">削る量</param>
        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                gameObjects[i].add_HP(-D);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Draw skips all instancing setup when nothing is live.
            if (gameObjectCount < 1)
            {
                return;
            }
            DrawGameObjects();
        }

        private void DrawGameObjects()
        {
            DrawGameObjectsWithShaderInstancing(1);
        }

        /// <summary>
        /// Massive performance by drawing in batches using shader instancing
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            // For each part, the code grows the buffers, starts the part with the eye's view,
            // projection and position, then submits the objects in batches.
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                //instanceParam.Length可変数対応
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }
                Effect effect = part.Effect;

                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                for (int i = 0; i < gameObjectCount; )
                {
                    // Batches are capped at part.MaxInstances; for example, 130 live objects with
                    // a cap of 50 draw as 50, 50, then 30, and only the first instancesToDraw
                    // entries count.
                    int instancesToDraw = System.Math.Min(gameObjectCount - i, part.MaxInstances);

                    for (int j = 0; j < instancesToDraw; j++)
                    {
                        instanceParam0[j].X = gameObjects[i].Position.X;
                        instanceParam0[j].Y = gameObjects[i].Position.Y;
                        instanceParam0[j].Z = gameObjects[i].Position.Z;
                        // The W component carries per-instance scale multiplied by the caller's
                        // scl.
                        instanceParam0[j].W = gameObjects[i].Scale * scl;

                        instanceParam1[j].X = gameObjects[i].RotateAxis.X;
                        instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
                        instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
                        instanceParam1[j].W = gameObjects[i].Rotation;

                        // The third parameter set is fixed at ones for every instance.
                        instanceParam2[j].X = 1;
                        instanceParam2[j].Y = 1;
                        instanceParam2[j].Z = 1;
                        instanceParam2[j].W = 1;
                        i++;
                    }
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    // Changes are committed before each batch's Draw so the shader sees this
                    // batch's arrays.
                    effect.CommitChanges();

                    part.Draw(instancesToDraw);
                }

                part.End();
            }
        }
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }
    }
}
