/*
 * Runs a pool of boss bullets that move on the z = 0 plane, bounce off matching-coloured rings and
 * are drawn with shader instancing. set_obj appends a shot to the live front of gameObjects,
 * UpdateGameObjects advances each one, applies damage feedback and ring reflection, and swaps dead
 * shots past gameObjectCount after spawning their explosion, item and score. hit_check_damage lets
 * other objects test against the shots and hurt them, and the getters read single shots by index.
 * The class creates and adds a jiki_shot_01_effect_enemy and the stage6_boss_shot05_ef ring
 * component to the game, disposes both itself, and reads ring positions, sizes, lifetimes and
 * colours each update.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InstancePipeline;

namespace jalvaNex
{
    class boss_06_shot_05 : Shot_base_enemy
    {
        /// <summary>
        /// Live shot cap; set_obj ignores requests once gameObjectCount reaches targetObjectCount,
        /// which starts at this value, below the array size MAX.
        /// </summary>
        public const int InitialGameObjectCount = 200;

        private int targetObjectCount = InitialGameObjectCount;

        protected const int MAX = 210;

        private EYE_STATE eye;

        private Game this_game;

        private stage6_boss_shot05_obj[] gameObjects;
        /// <summary>
        /// Per-instance shader parameter buffers; they start at 50 entries and are replaced with
        /// larger arrays when a model part allows more instances per draw.
        /// </summary>
        private Vector4[] instanceParam0 = new Vector4[50];
        private Vector4[] instanceParam1 = new Vector4[50];
        private Vector4[] instanceParam2 = new Vector4[50];

        private int gameObjectCount;
        private System.Random rnd;

        
        //(仮)モデル
        private Model mod;
        private InstancedModel instancedModel;
        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];



        //エフェクト
        private jiki_shot_01_effect_enemy effect;

        /// <summary>
        /// Non-negative values let shots destroyed by damage drop an item and add score;
        /// set_limit_timer changes it.
        /// </summary>
        private float limit_timer = 0;

        //波
        private float wave_timer = 0;

        //仮中心
        private Vector3 target_pos = Vector3.Zero;

        //ボス用リングエフェクト
        private float ring_size = 0;
        private float ring_flg = 0;
        private Vector3 ring_pos = Vector3.Zero;

        public stage6_boss_shot05_ef ring;


        public boss_06_shot_05(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;

            rnd = new Random(Random_Seed);

            //エフェクト
            effect = new jiki_shot_01_effect_enemy(game, E, AL, Random_Seed);
            // Both helper components are added to Game.Components so the game updates and draws
            // them on their own; Dispose releases them together with this component.
            game.Components.Add(effect);

            //リングエフェクト
            ring = new stage6_boss_shot05_ef(game, E, AL.slow, Random_Seed);
            game.Components.Add(ring);

            DrawOrder = 65;
        }

        protected override void Dispose(bool disposing)
        {
            effect.Dispose();
            ring.Dispose();

            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            //モデル
            mod =
                this_game.Content.Load<Model>(@"MODEL/ENEMY/ST6/BOSS/s5sub/shot05");

            instancedModel = 
                this_game.Content.Load<InstancedModel>(@"MODEL/ENEMY/ST6/BOSS/s5sub/shot05_in");

            // Shader instancing takes each shot's data from the ShaderInstanceParams arrays filled
            // in DrawGameObjectsWithShaderInstancing.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            //初期化
            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            // Allocates the pool and empties it; set_obj and every loop over gameObjects depend on
            // this having run in LoadContent.
            gameObjects = new stage6_boss_shot05_obj[MAX];
            gameObjectCount = 0;
        }


        //P=位置 V=移動量 R=回転 SCL=大きさ act=本体の汎用タイマー col=色
        public void set_obj(
            Vector3 P, 
            Vector3 V, 
            Vector3 R, 
            float SCL, 
            float act, 
            Vector4 C)
        {
            // Shots are flattened onto the z = 0 plane.
            P.Z = 0;

            //インスタンシング限界まで
            if (gameObjectCount < targetObjectCount)
            {
                //色
                Vector4 col1 = new Vector4(R.X, R.Y, R.Z, 0);

                //回転ベクトル
                Vector3 roll1 = Vector3.Zero;
                // R supplies the shot's colour vector with W 0; the random spin has Y in [-1, 1)
                // and Z in [-0.5, 0.5).
                roll1.Y = (((float)rnd.NextDouble()) - 0.5f) * 2;
                roll1.Z = (((float)rnd.NextDouble()) - 0.5f) * 1;

                //HPなど
                Vector4 life1 = new Vector4(2000 * SCL,0,0,0);

                // 本体
                gameObjects[gameObjectCount].set_obj(
                    P,
                    900f,
                    SCL,
                    0f,
                    V,
                    col1,
                    roll1,
                    life1,
                    0f
                );

                //当たり判定設定
                gameObjects[gameObjectCount].set_HP(life1.X);
                gameObjects[gameObjectCount].set_damage(0.7f);
                // Hit radius scales with size: SCL 2 gives X = 3 and HP 2000*SCL = 4000; bound
                // later rewrites this vector with the grown scale.
                gameObjects[gameObjectCount].set_hit_size(new Vector4(1.5f * SCL, 0, 0, 50550.5f));


                //リングエフェクト対応色
                gameObjects[gameObjectCount].ring_col = C;


                // Appending at gameObjectCount keeps live shots packed in indices 0 to
                // gameObjectCount - 1.
                gameObjectCount++;
            }
        }
        public void set_target_pos(Vector3 P)
        {
            target_pos = P;
        }

        //リングエフェクト
        public void set_ring(Vector3 P, float scl, float flg)
        {
            ring_flg = flg;

            ring_pos = P;

            ring_size = scl;
        }


        //弾き返し
        private void bound(int i, int ff)
        {
            //表面位置
            Vector3 noml = gameObjects[i].Position - ring.get_pos(ff);


            //対象めがけて反転（特殊なホーミングを使用　容量の都合上数回のみ）
            float normal_angle = all_e.homing_get_roll(
                gameObjects[i].Position,
                gameObjects[i].move_roll,
                gameObjects[i].Position + noml,
                0
            );


            gameObjects[i].move_roll.Z += normal_angle * 2 + 180;

            float angle = all_e.homing_get_roll(
                gameObjects[i].Position,
                gameObjects[i].move_roll,
                ring.get_pos(ff),
                0
            );

            //誘導
            if (angle > 45 || angle < -45)
            {
                // If the reflected heading is more than 45 degrees off the direction to the ring
                // centre, homing_EX replaces move_roll to steer it toward the centre.
                gameObjects[i].move_roll = all_e.homing_EX(
                    gameObjects[i].Position,
                    gameObjects[i].move_roll,
                    ring.get_pos(ff),
                    0
                );
            }



            // Keeps the heading within -360 to 360 degrees after the additions above.
            if (gameObjects[i].move_roll.Z > 360)
                gameObjects[i].move_roll.Z -= 360;
            if (gameObjects[i].move_roll.Z < -360)
                gameObjects[i].move_roll.Z += 360;

            //速度アップ　デカイ
            if (all_e.get_hard() == 1)
            {
                // On difficulty 1 each bounce speeds the shot by 15% up to 1 and grows it by 25%
                // while under 8: scale 2 becomes 2.5, then 3.125 and so on.
                gameObjects[i].scall_vect = gameObjects[i].Scale * 0.5f;
                gameObjects[i].Velocity.Y *= 1.15f;
                if (gameObjects[i].Velocity.Y > 1)
                    gameObjects[i].Velocity.Y = 1;

                if (gameObjects[i].Scale < 8)
                {
                    gameObjects[i].Scale *= 1.25f;
                    // The hit radius follows the new scale, and its W changes from the value set
                    // in set_obj.
                    gameObjects[i].set_hit_size(new Vector4(1.5f * gameObjects[i].Scale, 0, 0, 10550.5f));
                }
            }
            else//ちっこい
            {
                // Otherwise the speed boost is 10% with growth of 20% while scale is under 4, and
                // the squash value starts at 0.4 of scale instead of 0.5.
                gameObjects[i].scall_vect = gameObjects[i].Scale * 0.4f;
                gameObjects[i].Velocity.Y *= 1.1f;
                if (gameObjects[i].Velocity.Y > 1)
                    gameObjects[i].Velocity.Y = 1;

                if (gameObjects[i].Scale < 4)
                {
                    gameObjects[i].Scale *= 1.2f;
                    gameObjects[i].set_hit_size(new Vector4(1.5f * gameObjects[i].Scale, 0, 0, 10550.5f));
                }
            }


            // Sets the damage counter that UpdateGameObjects decrements each frame; while it is
            // above 0, later rings in the same pass cannot bounce this shot again.
            gameObjects[i].color.W = 1;
        }


        //リング色判定
        private bool ring_color_check(int i, int ff)
        {
            // A near-white ring, every channel above 0.9, reflects shots of any colour.
            if (ring.get_color(ff).X > 0.9f && ring.get_color(ff).Y > 0.9f && ring.get_color(ff).Z > 0.9f)
            {
                return true;
            }

            float sa_x = gameObjects[i].ring_col.X - ring.get_color(ff).X;
            float sa_y = gameObjects[i].ring_col.Y - ring.get_color(ff).Y;
            float sa_z = gameObjects[i].ring_col.Z - ring.get_color(ff).Z;

            // Otherwise each channel must differ by under 0.1: shot (1, 0.2, 0.2) against ring
            // (0.95, 0.25, 0.2) gives squared differences of at most 0.0025, so it matches.
            if (sa_x * sa_x < 0.01f && sa_y * sa_y < 0.01f && sa_z * sa_z < 0.01f)
            {
                return true;
            }

            return false;
        }



        protected override void UpdateGameObjects(float dt)
        {
            //波更新
            wave_timer += 27;
            // 27 degrees per update repeats every 40 updates, since 40 * 27 = 1080 = 3 * 360.
            wave_timer %= 360;

            //リングフラグ
            if (ring_flg > 0)
                ring_flg--;


            //更新
            for (int i = 0; i < gameObjectCount; )
            {
                // Update returns true while the shot lives; i advances only in that branch,
                // because removal swaps the last live shot into slot i and that shot must be
                // processed next.
                if (gameObjects[i].Update(1.0f * 1.5f, eye) == true)
                {
                    //HP設定
                    {
                        // color.X holds the HP seen last frame, so a positive difference is the
                        // damage taken since then.
                        float ss = gameObjects[i].color.X - gameObjects[i].HP;
                        if (ss > 0)
                        {
                            // Damage widens the squash by 0.003 per HP lost, capped at 0.65 of
                            // scale: 100 damage adds 0.3.
                            gameObjects[i].scall_vect += (ss * 0.003f);
                            if (gameObjects[i].scall_vect > gameObjects[i].Scale * 0.65f)
                            {
                                gameObjects[i].scall_vect = gameObjects[i].Scale * 0.65f;
                            }

                            // color.Y is a hit flash that halves on each damaged frame before
                            // adding the new damage.
                            gameObjects[i].color.Y *= 0.5f;
                            gameObjects[i].color.Y += ss;

                            gameObjects[i].color.X = gameObjects[i].HP;
                        }
                        // The squash then decays by 30% every frame, damaged or not.
                        gameObjects[i].scall_vect *= 0.7f;
                    }
                    //回転
                    {
                        gameObjects[i].Rotation = FastMath.NormalizeRotation(gameObjects[i].Rotation + MathHelper.ToRadians(1));
                        gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                    }
                    {
                        //色用三角関数
                        float tt = (float)Math.Sin(MathHelper.ToRadians(gameObjects[i].action_timer * 1));
                        tt = tt * 0.5f + 0.5f;
                        // Shade oscillates between 0.5 and 1 with action_timer taken in degrees.
                        gameObjects[i].color.Z = (0.5f) + (0.5f * tt);
                    }

                    //ダメージエフェクト
                    if (gameObjects[i].color.W > 0)
                        gameObjects[i].color.W--;

                    //反射
                    if (ring.get_gameObjectCount() > 0)
                    {
                        //リング毎に
                        for (int j = 0; j < ring.get_gameObjectCount(); j++)
                        {
                            // At most the first 10 rings are checked per shot.
                            if (j >= 10)
                                break;

                            //リングライフ
                            if (ring.get_life(j) < 5)
                            {
                                // Rings in their last 5 life steps or their first 15 are skipped
                                // and clear the shot's inside flag, so they neither catch nor
                                // bounce it.
                                gameObjects[i].ring_flg[j] = 0;
                                continue;
                            }

                            //リング誕生から時間がたってない
                            if (ring.get_life_def(j) - ring.get_life(j) < 15)
                            {
                                gameObjects[i].ring_flg[j] = 0;
                                continue;
                            }


                            Vector3 nn;

                            //リングに当たっていたら
                            nn = gameObjects[i].Position - ring.get_pos(j);

                            // Fully inside means the centre distance is less than ring radius
                            // minus shot scale: with ring scale 20 and shot scale 2, any distance
                            // under 18.
                            if (nn.Length() < ring.get_scale(j) - gameObjects[i].Scale)
                            {
                                gameObjects[i].ring_flg[j] = 1;
                            }
                            else if (nn.Length() >= ring.get_scale(j) - gameObjects[i].Scale)
                            {
                                //フラグ1なら
                                if (gameObjects[i].ring_flg[j] >= 1 && gameObjects[i].color.W <= 0)
                                {
                                    //フラグ立ててリングチェック
                                    gameObjects[i].ring_flg[j]++;
                                    // A shot that was inside and now reaches the edge is tested
                                    // once; with no damage counter running, a matching colour
                                    // bounces it, and the flag is cleared either way so the shot
                                    // must re-enter to be tested again.
                                    if (ring_color_check(i, j))
                                    {
                                        bound(i, j);
                                    }

                                    //フラグ戻す
                                    gameObjects[i].ring_flg[j] = 0;

                                }

                                //無敵崩壊
                                gameObjects[i].ring_flg[j] = 0;
                            }
                        }
                    }



                    //次へ
                    i++;
                }
                else
                {
                    //消滅時
                    if (gameObjects[i].HP < 0 || gameObjects[i].LifeTime <= 0)
                    {
                        //焼却対象
                        if (limit_timer >= 0 && gameObjects[i].HP < 0)
                        {
                            //イベント用回収
                            all_e.item.set_obj(gameObjects[i].Position, 10, gameObjects[i].ring_col * 1.5f, 1.1f * gameObjects[i].Scale, 0.6f, 120);
                            // Item and score come only from shots destroyed by damage while
                            // limit_timer is non-negative; shots that run out of LifeTime still
                            // explode.
                            all_e.add_score(20);
                        }

                        //爆発エフェクト
                        set_bom(i, 1);
                        all_e.se.play_se_bom(3);
                    }

                    //炎切れ
                    gameObjects[i].HP = -999;
                    // Marks the shot as spent before it is moved past gameObjectCount.
                    gameObjects[i].LifeTime = -999;

                    void_obj(i);
                }
            }

            //制限
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }



        //スワップゥ
        private void void_obj(int i)
        {
            // Swap-remove: the last live shot fills slot i and the removed one is parked at the
            // old last index, so order is not kept and removal takes constant time.
            stage6_boss_shot05_obj bb = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = bb;
        }



        //全破棄
        public void void_shot()
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                // Sets HP to -1 on every live shot, the negative value the removal branch of
                // UpdateGameObjects reads as destroyed by damage.
                gameObjects[i].HP = -1;
            }
        }



        //期限を設定
        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
        }



        //爆発
        private void set_bom(int i, int type)
        {
            if (type == 1)
            {
                //爆発リング
                Vector4 col = gameObjects[i].ring_col;
                col.W = 1.0f;

                all_e.bom_ef_2.set_obj_3(
                    gameObjects[i].Position,
                    6,
                    0.7f,
                    3f,
                    1.8f,
                    col
                );


                //爆発光
                int ccnt = 1;

                //だいたいの昔からの向き
                float start_angle = (((float)rnd.NextDouble()) * 180);

                // ccnt is 1, so one light is spawned at a random angle from 0 to 180 degrees with
                // s between 9 and 13.5.
                for (float j = 0; j < ccnt; j++)
                {
                    float s = 3f + (((float)rnd.NextDouble()) * 1.5f);
                    s *= 3;

                    all_e.light_01.set_obj(
                        gameObjects[i].Position, 
                        5.0f,
                        new Vector3(0,0.35f,0),
                        new Vector3(0, 0, (360 / ccnt * j) + start_angle),
                        Vector3.Zero,
                        s,
                        -s * 0.05f,
                        col
                   );
                }
            }
            else
            {
                //1
                Vector4 col = gameObjects[i].ring_col;
                // Other types spawn a plain burst at half alpha in the shot's ring colour.
                col.W = 0.5f;

                all_e.bom_ef.set_obj(
                    gameObjects[i].Position,
                    1,
                    0,
                    col
                );
            }
        }



        //ダメージ
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            float total_dmg = 0;

            //範囲内なら
            for (int i = 0; i < gameObjectCount; i++)
            {
                Vector3 P1 = gameObjects[i].Position - P;
                Vector2 P2 = new Vector2(P1.X, P1.Y);

                // Distance is tested in X and Y only: the squared 2D distance is compared with the
                // shot's hit range plus the square of H.X.
                if (P2.LengthSquared() < gameObjects[i].get_hit_range() + (H.X * H.X))
                {
                    //死亡判定でないなら
                    if (H.W != 999)
                    {
                        //デメリットなら
                        if (H.W != 90550.5f)
                        {
                            //エフェクト
                            Vector4 col = new Vector4(1f, 0.8f, 0.4f, 1.0f);
                            col.W = 1.0f;

                            // Unless H.W is 999 or 90550.5, a hit spawns a spark and a light at
                            // the midpoint between the shot and P and leaves the shot's HP
                            // unchanged.
                            all_e.bom_ef_2.set_obj_3(
                                gameObjects[i].Position - (P1 * 0.5f),
                                2,
                                0.5f,
                                2f,
                                1f,
                                col
                            );


                            //爆発光
                            int ccnt = 1;

                            //だいたいの昔からの向き
                            float start_angle = (((float)rnd.NextDouble()) * 180);

                            for (float j = 0; j < ccnt; j++)
                            {
                                float s = 3f + (((float)rnd.NextDouble()) * 1.5f);
                                s *= 1;

                                all_e.light_01.set_obj(
                                    gameObjects[i].Position - (P1 * 0.5f),
                                    4.0f,
                                    new Vector3(0, 0.35f, 0),
                                    new Vector3(0, 0, (360 / ccnt * j) + start_angle),
                                    Vector3.Zero,
                                    s,
                                    -s * 0.05f,
                                    col
                                );
                            }
                        }
                        else
                        {
                            // Only when H.W is 90550.5 does the shot lose HP, ten times D.
                            gameObjects[i].add_HP(-D * 10);
                        }
                    }

                    // Every overlapping shot adds its contact damage, whatever H.W is.
                    total_dmg += gameObjects[i].get_damage();
                }
            }

            //制限
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

            if (total_dmg > 0)
            {
                return total_dmg;
            }
            else
            {
                return 0;
            }
        }



        //量取得
        public int get_max()
        {
            return gameObjectCount;
        }

        //位置取得
        public Vector3 get_pos(int i)
        {
            Vector3 pos = Vector3.Zero;

            // Indices above gameObjectCount return zero; indices from 0 to gameObjectCount read
            // the array directly.
            if (i <= gameObjectCount)
            {
                pos = gameObjects[i].Position;
            }

            return pos;
        }

        //当たり判定取得
        public Vector4 get_hit_size(int i)
        {
            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_hit_size();
            }

            return Vector4.Zero;
        }

        //ダメージ取得
        public float get_damage(int i)
        {
            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_damage();
            }

            return 0f;
        }
        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                // Subtracts D from HP; UpdateGameObjects turns the HP drop into squash and flash
                // feedback on its next pass.
                gameObjects[i].add_HP(-D);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1) { return; }

            DrawGameObjects();
        }

        //描画
        private void DrawGameObjects()
        {
            // Two passes over the same shots: a 0.7-scale pass with the current blend, then a
            // full-size additive pass with DestinationBlend One, after which the inverse source
            // alpha blend is restored.
            DrawGameObjectsWithShaderInstancing(0.7f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1.0f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // Parameter arrays must hold a full batch; they grow to the part's MaxInstances
                // and are never shrunk.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }


                Effect effect = part.Effect;

                //波設定
                effect.Parameters["timer"].SetValue(MathHelper.ToRadians(wave_timer));

                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());
                // Shots go in batches of MaxInstances: 130 shots with a limit of 50 draw as 50, 50
                // and 30.
                for (int rem = 0; rem < gameObjectCount; rem += part.MaxInstances)
                {

                    int instCount = Math.Min(gameObjectCount - rem, part.MaxInstances);

                    for (int i = 0; i < instCount; i++)
                    {
                        //現状の位置
                        instanceParam0[i].X = gameObjects[rem + i].Position.X;
                        instanceParam0[i].Y = gameObjects[rem + i].Position.Y;

                        //立体感の無い場合される影
                        instanceParam0[i].Z = gameObjects[rem + i].color.Z;

                        //大きさ
                        instanceParam0[i].W = gameObjects[rem + i].Scale * scl * 2;

                        //楕円
                        instanceParam1[i].X = gameObjects[rem + i].scall_vect;

                        //楕円2
                        instanceParam1[i].Y = gameObjects[rem + i].RotateAxis.Y;

                        //波
                        instanceParam1[i].Z = MathHelper.ToRadians(gameObjects[rem + i].action_timer);

                        //回転
                        instanceParam1[i].W = gameObjects[rem + i].Rotation;

                        //色
                        instanceParam2[i].X = gameObjects[rem + i].ring_col.X;
                        // Colour comes from ring_col, the same colour ring matching compares.
                        instanceParam2[i].Y = gameObjects[rem + i].ring_col.Y;
                        instanceParam2[i].Z = gameObjects[rem + i].ring_col.Z;
                        instanceParam2[i].W = 1;
                    }

                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);

                    // CommitChanges sends the parameter changes made since part.Begin before each
                    // batch is drawn.
                    effect.CommitChanges();
                    part.Draw(instCount);
                }
                part.End();
            }
        }


        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            // Always reports no hit; collision for these shots goes through hit_check_damage.
            return 0;
        }
    }
}
