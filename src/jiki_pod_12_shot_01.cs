/*
 * Runs a pool of pod projectiles that set_obj launches toward targets from all_e.target, steps
 * them through timed phases in UpdateGameObjects, and draws them with shader instancing. In those
 * phases a pod drifts out, homes on a point near its target, hovers and fires through the
 * companion shot component, then may be pulled back to jiki_pos. Live pods stay packed in the
 * first gameObjectCount slots of a fixed array, and removal swaps the last live pod into the freed
 * slot. LoadContent must run before set_obj, because it allocates the array; the constructor adds
 * the effect and shot components to the game.
 */
namespace jalvaNex
{
    using global::System;
    using global::Microsoft.Xna.Framework;
    using global::Microsoft.Xna.Framework.Content;
    using global::Microsoft.Xna.Framework.GamerServices;
    using global::Microsoft.Xna.Framework.Graphics;
    using global::Microsoft.Xna.Framework.Input;
    using global::System.Runtime.InteropServices;
    using global::System.Text;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::System.Xml.Serialization;
    using global::System.IO;
    using global::System.IO.Compression;
    using global::Microsoft.Xna.Framework.Audio;
    using global::System.Linq;

    class jiki_pod_12_shot_01 : DrawableGameComponent
    {
        /// <summary>
        /// Limit set_obj checks before it adds a pod; MAX (110) is the array size.
        /// </summary>
        public const int InitialGameObjectCount = 100;
        protected const int MAX = 110;

        // 視界情報
        EYE_STATE eye;
        Game this_game;

        // 敵オブジェクト
        private A02_shot_02_obj[] gameObjects;								// オブジェクトの配置情報
        private int gameObjectCount = 0;									// オブジェクトの数
        private int targetObjectCount = InitialGameObjectCount;             // オブジェクトの最大値

        // インスタンシング
        private Random rnd;
        private Model mod;
        private InstancePipeline.InstancedModel instancedModel;				// インスタンシング用モデル
        /// <summary>
        /// Per-instance shader arrays that DrawGameObjectsWithShaderInstancing fills one batch at a
        /// time; they are replaced by larger ones if a model part allows more than 50 instances.
        /// </summary>
        private Vector4[] instanceParam0 = new Vector4[50];
        private Vector4[] instanceParam1 = new Vector4[50];
        private Vector4[] instanceParam2 = new Vector4[50];
        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        private All_effect all_e;
        /// <summary>
        /// Trail particle component, registered with the game in the constructor and fed from
        /// UpdateGameObjects.
        /// </summary>
        jiki_shot_01_effect effect;

        // 自機の位置
        private Vector3 target_pos = Vector3.Zero;
        private Vector3 jiki_pos = Vector3.Zero;
        private float limit_timer = 0f;

        // ショット
        private jiki_pod_12_shot_01_shot shot;

        // コンストラクタ
        public jiki_pod_12_shot_01(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new Random(Random_Seed);

            // The child components are added to game.Components so the game updates and draws them
            // on its own, while Dispose below releases them together with this component.
            effect = new jiki_shot_01_effect(game, E, AL, Random_Seed);
            game.Components.Add(effect);

            shot = new jiki_pod_12_shot_01_shot(game, E, AL, Random_Seed);
            game.Components.Add(shot);

            // ゲームコンポーネント・プロパティ
            DrawOrder = 65;
        }

        // 登録したDrawableGameComponent・GameComponentのDisposeメソッドの呼び出しが行われる
        protected override void Dispose(bool disposing)
        {
            effect.Dispose();
            shot.Dispose();

            base.Dispose(disposing);
        }

        //========================================================
        // LoadContentメソッドは、ゲームコンポーネントのコンテンツのロード
        protected override void LoadContent()
        {
            mod = Game.Content.Load<Model>("MODEL/jiki/ARENA2_shot02");
            instancedModel = Game.Content.Load<InstancePipeline.InstancedModel>("MODEL/jiki/ARENA2_shot02_in");
            instancedModel.SetInstancingTechnique(InstancePipeline.InstancingTechnique.ShaderInstancing, null);
            // Allocates the array here, so set_obj called before content loads has no array to
            // write to.
            InitializeGameObjects();
        }

        //========================================================
        // オブジェクトの作成
        private void InitializeGameObjects()
        {
            gameObjects = new A02_shot_02_obj[MAX];
            gameObjectCount = 0;
        }

        // オブジェクト作成
        public void set_obj(Vector3 P, Vector3 R)
        {
            // Flattens the spawn point to Z = 0, so pods move in the XY plane like the Z-axis
            // rotations used later.
            P.Z = 0f;
            // Full pools drop new launches without notice.
            if (gameObjectCount < targetObjectCount)
            {
                // rnd.Next(-3, 4) yields -3 to 3, so the sideways speed is one of -1.5, -1, …,
                // 1.5.
                Vector3 move = new Vector3(rnd.Next(-3, 4) * 0.5f, 0f, 0f);
                Vector4 s_roll = new Vector4(R.X, R.Y, R.Z, 0f);

                Vector3 roll_spd = Vector3.Zero;
                // The spin about Y is in [-7.5, 7.5).
                roll_spd.Y = ((float)rnd.NextDouble() - 0.5f) * 15f;

                Vector4 col = new Vector4(0.2f, 1.5f, 1.5f, 1f);
                col.W = 1f;
                // The post-increment fills the first free slot, so gameObjectCount - 1 refers to
                // the new pod in the following lines.
                gameObjects[gameObjectCount++].set_obj(P, 1200f, 4.5f, 0f, move, s_roll, roll_spd, col, rnd.Next(-10, 10));
                // HP 1 lets the pod go through the phase cycle a second time before it is pulled
                // back (see the a_limit3 branch).
                gameObjects[gameObjectCount - 1].set_HP(1f);
                gameObjects[gameObjectCount - 1].set_damage(1f);
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(0.2f, 0f, 0f, 10550.5f));

                int id = all_e.target.get_ID();
                // Each pod stores a target ID and its position from all_e.target when it is
                // launched.
                gameObjects[gameObjectCount - 1].set_target(id, all_e.target.get_pos(id));
            }
        }

        // 目標（敵）位置セット
        public void set_target_pos(Vector3 P)
        {
            target_pos = P;
        }

        // 自分位置セット
        public void set_jiki_pos(Vector3 P)
        {
            jiki_pos = P;
        }

        //=========================================
        // オブジェクトの移動
        //=========================================
        public override void Update(GameTime gameTime)
        {
            UpdateGameObjects();
        }

        private void UpdateGameObjects()
        {
            // i goes up only on the live branch; after a removal the slot gets the swapped-in pod,
            // which must be handled on the same pass.
            for (int i = 0; i < gameObjectCount; )
            {
                // オブジェクトの移動
                if (gameObjects[i].Update(2.5f, eye))
                {
                    // The phase borders work out to 30, 70 and 180. The tests are strict, so a
                    // timer exactly on a border runs none of the four phase blocks in that frame.
                    float a_limit1 = 30f;
                    float a_limit2 = a_limit1 + 40f;
                    float a_limit3 = a_limit2 + 110f;

                    // 移動タイミングであれば
                    if (gameObjects[i].action_timer > 0 && gameObjects[i].action_timer < a_limit1)
                    {
                        Vector3 mv = new Vector3(0f, 0.45f, 0f);
                        mv = Vector3.Transform(mv, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));
                        gameObjects[i].Position += mv;

                        Vector3 target_pos = all_e.target.get_pos(gameObjects[i].target_id);
                        // A Y of 999 from get_pos marks a lost target, and the pod switches to
                        // whatever get_ID returns now.
                        if (target_pos.Y == 999f)					// 現在のターゲット消失
                        {
                            int id = all_e.target.get_ID();
                            gameObjects[i].set_target(id, all_e.target.get_pos(id));
                        }

                        // rnd.Next(0, 3) adds 0 to 2, so the aim point lies 7 to 9 units from the
                        // target, in a random direction of -180 to 179 degrees.
                        Vector3 rnd_pos = new Vector3(0, 7f, 0f);
                        rnd_pos.Y += rnd.Next(0, 3);
                        rnd_pos = Vector3.Transform(rnd_pos, Matrix.CreateRotationZ(MathHelper.ToRadians(rnd.Next(-180, 180))));
                        gameObjects[i].set_target_pos(all_e.target.get_pos(gameObjects[i].target_id) + rnd_pos);
                    }
                    // Homing phase: five all_e.homing calls per frame turn move_roll toward the
                    // stored aim point before the pod moves.
                    if (gameObjects[i].action_timer > a_limit1 && gameObjects[i].action_timer < a_limit2)
                    {
                        for (int j = 0; j < 5; j++)
                        {
                            gameObjects[i].move_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].move_roll, gameObjects[i].target_pos, 2f);
                        }
                        Vector3 mv = gameObjects[i].Velocity;
                        mv = Vector3.Transform(mv, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));

                        // n_mv points from the target to the pod, so subtracting 0.4 of it pulls
                        // the pod straight in by 0.4 on top of its turned velocity.
                        Vector3 n_mv = gameObjects[i].Position - gameObjects[i].target_pos;
                        n_mv.Normalize();
                        gameObjects[i].Position += mv - n_mv * (0.4f);
                        // Velocity shrinks by 1% per frame, so the turned part of the motion fades
                        // over the phase.
                        gameObjects[i].Velocity *= 0.99f;

                        Vector3 mv_v = gameObjects[i].Position - gameObjects[i].target_pos;
                        if (mv_v.Length() < 1f)
                        {
                            // Within 1 unit of the aim point the timer jumps to 70, which ends
                            // homing early.
                            gameObjects[i].action_timer = a_limit2;
                        }
                    }
                    // Hover phase: the pod tracks the target's current position, not the random
                    // offset, and backs off slowly at 0.1 per frame.
                    if (gameObjects[i].action_timer > a_limit2 && gameObjects[i].action_timer < a_limit3)
                    {
                        Vector3 target_pos = all_e.target.get_pos(gameObjects[i].target_id);
                        if (target_pos.Y == 999f)					// 現在のターゲット消失
                        {
                            int id = all_e.target.get_ID();
                            gameObjects[i].set_target(id, all_e.target.get_pos(id));
                        }

                        gameObjects[i].set_target_pos(all_e.target.get_pos(gameObjects[i].target_id));

                        for (int j = 0; j < 4; j++)
                        {
                            gameObjects[i].move_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].move_roll, gameObjects[i].target_pos, 2f);
                        }
                        // Firing starts only after timer 100 and fires on exact multiples of 20,
                        // so a timer that steps by whole numbers fires at 120, 140 and 160.
                        if (gameObjects[i].action_timer > a_limit2 + 30f)
                        {
                            if (gameObjects[i].action_timer % 20f == 0)
                            {
                                shot.set_obj(gameObjects[i].Position, new Vector3(0f, 0f, gameObjects[i].move_roll.Z), 2f, 3f);
                            }
                        }
                        Vector3 mv = new Vector3(0f, -0.1f, 0f);
                        mv = Vector3.Transform(mv, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));
                        gameObjects[i].Position += mv;
                    }

                    if (gameObjects[i].action_timer > a_limit3)
                    {
                        // At 181, a pod with HP left spends one point, gets a new random sideways
                        // speed and is set to 30. Above 30, the next phase it reaches is homing,
                        // not the drift phase.
                        if (gameObjects[i].action_timer == a_limit3 + 1f)
                        {
                            if (gameObjects[i].HP > 0f)
                            {
                                gameObjects[i].HP--;
                                gameObjects[i].Velocity = new Vector3(rnd.Next(-3, 4) * 0.25f, 0f, 0f);
                                gameObjects[i].action_timer = a_limit1;
                            }
                        }
                        else
                        {
                            // Return pull: j is the number of ticks past 180, capped at 100, so
                            // the step toward jiki_pos grows to 2 per frame. At timer 230, for
                            // example, j = 50 and the step is 1.
                            float j = gameObjects[i].action_timer - a_limit3;
                            if (j > 100f) { j = 100f; }
                            Vector3 mv_v = gameObjects[i].Position - jiki_pos;
                            mv_v.Normalize();
                            gameObjects[i].Position -= (mv_v * (j / 100f) * 2f);
                            if ((gameObjects[i].Position - jiki_pos).Length() < 2.1f)
                            {
                                // Reaching jiki_pos sets HP to -999, which later picks the quiet
                                // burst in set_bom, and calls item_cost(-20).
                                gameObjects[i].HP = -999f;
                                all_e.item_cost(-20);
                            }
                        }
                    }

                    // A trail particle goes one unit behind the pod's facing from timer 5 onward.
                    if (gameObjects[i].action_timer >= 5f)
                    {
                        Vector3 mv = new Vector3(0f, -1f, 0f);
                        mv = Vector3.Transform(mv, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));

                        effect.set_obj(15f, gameObjects[i].Position + mv, 1.2f, 0.05f, new Vector4(1.2f, 0.5f, 0.2f, 1f));
                    }

                    i++;
                    continue;
                }

                // ＨＰ０以下、もしくはライフタイムが切れていたら
                if (gameObjects[i].HP < 0 || gameObjects[i].LifeTime <= 0f)
                {
                    // -999 marks a pod that reached jiki_pos; any other negative HP or an ended
                    // lifetime gets the large burst and a sound.
                    if (gameObjects[i].HP == -999f)
                    {
                        set_bom(i, 0);
                    }
                    else
                    {
                        set_bom(i, 1);
                        all_e.se.play_se_bom(3);
                    }
                }
                void_obj(i);
            }

            // Cuts the live count if targetObjectCount was set below it.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        //========================================================
        // 消滅
        private void void_obj(int i)
        {
            A02_shot_02_obj void_tama = gameObjects[i];

            // Swapping rather than overwriting moves the dead pod's element to just past the live
            // range, where set_obj will reuse it.
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = void_tama;
        }

        public void void_shot()
        {
            // Marks every live pod with HP -1. UpdateGameObjects then removes a pod once its
            // Update returns false, with the large burst.
            for (int i = 0; i < gameObjectCount; i++)
            {
                gameObjects[i].HP = -1;
            }
        }

        //====================================================
        // 最大距離の座標取得
        public Vector3 get_F_pos(Vector3 P)
        {
            // Returns Vector3.Zero when no pods are live. Because mx starts at 0, a pod exactly at
            // P is never chosen.
            Vector3 pos = Vector3.Zero;
            float mx = 0f;

            for (int i = 0; i < gameObjectCount; i++)
            {
                Vector3 diff = P - gameObjects[i].Position;
                if (diff.Length() > mx)
                {
                    mx = (P - gameObjects[i].Position).Length();
                    pos = gameObjects[i].Position;
                }
            }

            return pos;
        }

        // ロックオンタイマーのセット
        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
        }

        // 爆発エフェクト
        private void set_bom(int i, int type)
        {
            // Type 1 is the large burst: one bom_ef_2 effect plus four light streaks spaced 90
            // degrees apart from a random start angle sk, each with its own size m of 3.6 to 5.4.
            if (type == 1)
            {
                Vector4 eff_cr = gameObjects[i].color;
                eff_cr.W = 1f;
                all_e.bom_ef_2.set_obj_3(gameObjects[i].Position, 8, 1.1f, 3f, 1.8f, eff_cr);

                float d = 4f;
                float sk = (float)rnd.NextDouble() * 180f;
                for (float k = 0; k < d; k++)
                {
                    float m = (3f + (float)rnd.NextDouble() * 1.5f) * 1.2f;
                    all_e.light_01.set_obj(gameObjects[i].Position, 15, new Vector3(0f, 0.35f, 0f), new Vector3(0, 0, ((360 / d) * k) + sk), Vector3.Zero, m, -m * 0.05f, eff_cr);
                }
            }
            else
            {
                // Type 0 is a single half-alpha bom_ef effect in the pod's colour.
                Vector4 eff_cr = gameObjects[i].color;
                eff_cr.W = 0.5f;

                all_e.bom_ef.set_obj(gameObjects[i].Position, 2, 0, eff_cr);
            }
        }

        // ソードとのヒットチェック
        // P…位置
        // H…HitBox
        // D…damgae
        // 戻り値…消費コスト
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            float damage = 0f;
            // ショットを調べる
            damage += shot.hit_check_damage_sord(P, H, D);

            return damage;
        }

        // オブジェクトの数を返す
        public int get_max()
        {
            // This is the live count, not the capacity; indexes from 0 to this value minus 1 are
            // live pods.
            return gameObjectCount;
        }

        // オブジェクトの位置を返す
        public Vector3 get_pos(int i)
        {
            Vector3 pos = Vector3.Zero;

            if (i <= gameObjectCount)
            {
                pos = gameObjects[i].Position;
            }

            return pos;
        }

        // HitBox
        public Vector4 get_hit_size(int i)
        {
            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_hit_size();
            }

            return Vector4.Zero;
        }

        // Damage
        public float get_damage(int i)
        {
            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_damage();
            }

            return 0;
        }

        // set damage
        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                // Damage is subtracted from HP; the removal branch in UpdateGameObjects looks for
                // HP below zero.
                gameObjects[i].add_HP(-D);
            }
        }

        //=============================================================
        // オブジェクトの描画
        // DrawableGameComponentのVisibleプロパティがfalseにされているか
        // ゲームオブジェクトの数が０の場合、Drawメソッドの以降の処理は行われない。
        public override void Draw(GameTime gameTime)
        {
            // Skips all model part setup when no pods are live.
            if (gameObjectCount < 1)
            {
                return;
            }
            DrawGameObjects();
        }

        // Draw実行
        private void DrawGameObjects()
        {
            DrawGameObjectsWithShaderInstancing(1f);
        }

        // ゲームオブジェクトの描画
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancePipeline.InstancedModelPart pc_source in instancedModel.ModelParts)
            {
                // Grows the parameter arrays to the part's MaxInstances so one batch can fill
                // them.
                if (instanceParam0.Length < pc_source.MaxInstances)
                {
                    instanceParam0 = new Vector4[pc_source.MaxInstances];
                    instanceParam1 = new Vector4[pc_source.MaxInstances];
                    instanceParam2 = new Vector4[pc_source.MaxInstances];
                }
                Effect effect = pc_source.Effect;
                pc_source.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                // Sends the pods in batches of up to MaxInstances. With 110 pods and a limit of
                // 50, for example, three draws of 50, 50 and 10 are made; slots past the batch
                // count keep old values but are not drawn.
                for (int i = 0; i < gameObjectCount; )
                {
                    int ShaderInstanceCount = Math.Min(gameObjectCount - i, pc_source.MaxInstances);
                    for (int j = 0; j < ShaderInstanceCount; j++)
                    {
                        instanceParam0[j].X = gameObjects[i].Position.X;
                        instanceParam0[j].Y = gameObjects[i].Position.Y;
                        instanceParam0[j].Z = gameObjects[i].Position.Z;
                        // W of the first parameter carries scale and W of the second carries the
                        // rotation angle about RotateAxis; the third parameter is a constant
                        // all-ones value.
                        instanceParam0[j].W = gameObjects[i].Scale * scl;
                        instanceParam1[j].X = gameObjects[i].RotateAxis.X;
                        instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
                        instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
                        instanceParam1[j].W = gameObjects[i].Rotation;
                        instanceParam2[j].X = 1f;
                        instanceParam2[j].Y = 1f;
                        instanceParam2[j].Z = 1f;
                        instanceParam2[j].W = 1;
                        i++;
                    }
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    // Parameters must be committed before each batch's draw call or the part would
                    // render with the previous batch's data.
                    effect.CommitChanges();
                    pc_source.Draw(ShaderInstanceCount);
                }

                pc_source.End();
            }
        }

        /// <summary>
        /// Always reports no hit here; hit tests against this component go through
        /// hit_check_damage, and subclasses can override this.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0f;
        }
    }
}
