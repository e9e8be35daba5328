/*
 * Manages the player's homing shots: set_obj launches a pair aimed at a target, UpdateGameObjects
 * steers them and spawns trail and explosion effects, hit_check_damage sums contact damage, and
 * Draw renders them with shader instancing. Active shots are kept packed at the front of
 * gameObjects, up to gameObjectCount; dead ones are swapped to the tail. LoadContent must run
 * before set_obj, because it creates the array. Targets come from all_e.target by ID, and a shot
 * picks a new target when its current one reports a Y of 999.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using InstancePipeline;

namespace jalvaNex
{
    class jiki_shot_03 : DrawableGameComponent
    {
        /// <summary>
        /// Cap of 100 active shots, with ten spare array slots in MAX.
        /// </summary>
        public const int InitialGameObjectCount = 100;
        protected const int MAX = InitialGameObjectCount + 10;

        Vector4[] instanceParam0 = new Vector4[50];//インスタンス情報
        Vector4[] instanceParam1 = new Vector4[50];//インスタンス情報
        Vector4[] instanceParam2 = new Vector4[50];//インスタンス情報
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];//object以外の可変情報

        private int targetObjectCount = InitialGameObjectCount;   // 目標出現数

        private EYE_STATE eye;
        private Game this_game;
        private jiki_shot_03_obj[] gameObjects;
        private int gameObjectCount;
        private Random rnd;
        private Model mod;
        private InstancedModel instancedModel;
        private All_effect all_e;
        private jiki_shot_01_effect effect;
        private Vector3 jiki_pos = new Vector3(0f, 0f, 0f);

        // コンストラクタ
        public jiki_shot_03(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;

            rnd = new Random(Random_Seed);
            // The trail effect is a separate game component that the game updates and draws;
            // Dispose disposes it as well.
            effect = new jiki_shot_01_effect(game, E, AL, Random_Seed);
            game.Components.Add(effect);

            // Sets this component's draw order relative to the other components.
            DrawOrder = 65;
        }
        protected override void Dispose(bool disposing)
        {
            effect.Dispose();
            base.Dispose(disposing);
        }
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/jiki/jiki_shot_03");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/jiki_shot_03_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            InitializeGameObjects();
        }

        // ゲームオブジェクトの初期化
        private void InitializeGameObjects()
        {
            // 新しい敵の配列を作る
            gameObjects = new jiki_shot_03_obj[MAX];
            gameObjectCount = 0;
        }


        /// <summary>
        /// 発射物の出現
        /// </summary>
        /// <param name="P">相手のポジション</param>
        public void set_obj(Vector3 P)
        {
            // All shots start on the Z = 0 plane.
            P.Z = 0;
            float sh = 2; // 発射回数
            // sh is the number of shots per call; it is kept as a float so the fan angle below
            // divides without integer truncation.
            for (float i = 0; i < sh; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 P2 = new Vector3(0f, 0.7f, 0f);
                    Vector4 rr = new Vector4(0f, 0f, 180f, 0f);
                    // Spreads the shots evenly across 120 degrees around 180. With sh = 2, i = 0
                    // gives 120 and i = 1 gives 240. A value of sh = 1 would divide by zero.
                    rr.Z += (-60 + i * 120 / (sh - 1));
                    Vector3 S = Vector3.Zero;
                    // Random value in the range -7.5 to 7.5, passed to the shot as S.Y.
                    S.Y = ((float)rnd.NextDouble() - 0.5f) * 15f;

                    if (gameObjectCount < targetObjectCount)
                    {
                        Vector4 color2 = new Vector4((float)rnd.NextDouble(), (float)rnd.NextDouble(), (float)rnd.NextDouble(), 0f);
                        // W is 0 while normalizing, so only the RGB part becomes a unit vector;
                        // the alpha is then set to 1.
                        color2.Normalize();
                        color2.W = 1f;
                        // rnd.Next(-10, 10) yields an integer from -10 to 9.
                        gameObjects[gameObjectCount++].set_obj(P, 360f, 2.2f, 0f, P2, rr, S, color2, rnd.Next(-10, 10));

                        gameObjects[gameObjectCount - 1].set_HP(20f);
                        gameObjects[gameObjectCount - 1].set_damage(20f);
                        gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(0.5f, 0f, 0f, 10f));
                        // Each shot is given a target ID and that target's current position when
                        // it is launched.
                        int tid = all_e.target.get_ID();
                        gameObjects[gameObjectCount - 1].set_target(tid, all_e.target.get_pos(tid));
                    }
                }
            }
        }
        public void set_jiki_pos(Vector3 P)
        {
            jiki_pos = P;
        }



        // 更新
        public override void Update(GameTime gameTime)
        {
            // dt is the elapsed time in seconds for this frame.
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            UpdateGameObjects(dt);
        }
        private void UpdateGameObjects(float dt)
        {
            for (int i = 0; i < gameObjectCount; )
            {
                // Live shots are steered and leave a trail; the index advances only for live
                // shots, because a removal puts a different shot into slot i.
                if (gameObjects[i].Update(1.8f,eye))
                {
                    // 追尾
                    if (gameObjects[i].action_timer > 5f && gameObjects[i].action_timer < 70f)
                    {
                        // Only while action_timer is between 5 and 70 does the shot re-read its
                        // target and turn. A target whose Y reads exactly 999 is replaced with a
                        // new ID from all_e.target.
                        if (all_e.target.get_pos(gameObjects[i].target_id).Y == 999f)
                        {
                            int new_tid = all_e.target.get_ID();
                            gameObjects[i].set_target(new_tid, all_e.target.get_pos(new_tid));
                        }
                        gameObjects[i].set_target_pos(all_e.target.get_pos(gameObjects[i].target_id));

                        // all_e.homing is applied three times per tick, which turns the shot three
                        // steps toward target_pos each frame.
                        for (int j = 0; j < 3; j++)
                        {
                            gameObjects[i].move_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].move_roll, gameObjects[i].target_pos, 1.2f);
                        }
                    }

                    // effect
                    if (gameObjects[i].action_timer > 5f && (gameObjects[i].action_timer % 2f) == 0f)
                    {
                        // After tick 5, a trail particle spawns on every tick where action_timer
                        // is even.
                        effect.set_obj(15f, gameObjects[i].Position, 1.2f, 0.05f, new Vector4(1f, 0.4f, 0f, 1f));
                    }
                    i++;
                }
                else
                {
                    // Shots that leave with HP below zero or with their lifetime used up explode;
                    // any other removal is silent.
                    if (gameObjects[i].HP < 0f || gameObjects[i].LifeTime <= 0f)
                    {
                        // bomb
                        all_e.atk_bom.set_obj(gameObjects[i].Position, 20f, 5f, -0.2f, 20f, Vector4.One, 0);
                        set_bom(i,1);
                        all_e.se.play_se_bom(3);
                    }
                    // void_obj swaps this slot with the last active one and shrinks the count, so
                    // the loop re-checks slot i.
                    void_obj(i);
                }
            }

            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }


        // 削除
        private void void_obj(int i)
        {
            // Swap-remove: O(1), but it changes the order of the shots; the dead object is kept in
            // the tail slot for reuse.
            jiki_shot_03_obj V = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = V;
        }

        private void set_bom(int i, int type)
        {
            Vector4 col = Vector4.Zero;
            // 本体
            if (type == 1)
            {
                // Type 1 is the full explosion, drawn in the shot's colour at full alpha.
                col = gameObjects[i].color;
                col.W = 1.0f;
                all_e.bom_ef_2.set_obj_3(gameObjects[i].Position, 8, 1.1f, 3f, 1.8f, col);

                float num = 4f;
                // The four rays are 90 degrees apart and rotated together by a random 0 to 180
                // degrees; with rot = 30, ray 2 points at 210 degrees.
                float rot = (float)rnd.NextDouble() * 180f;
                for (float j = 0; j < num; j++)
                {
                    // Ray speed ranges from 3.6 to 5.4; the next argument, -V × 0.05, scales with
                    // the speed.
                    float V = (3f + (float)rnd.NextDouble() * 1.5f) * 1.2f;
                    all_e.light_01.set_obj(gameObjects[i].Position, 15f, new Vector3(0f, 0.35f, 0f), new Vector3(0f, 0f, 360f / num * j + rot), Vector3.Zero, V, -V * 0.05f, col);
                }
                return;
            }

            // 小爆発
            col = gameObjects[i].color;
            // Any other type gives the small burst, drawn in the shot's colour at half alpha.
            col.W = 0.5f;
            all_e.bom_ef.set_obj(gameObjects[i].Position, 2, 0, col);
        }

        /// <summary>
        /// 当たり判定(ダメージを返す)
        /// </summary>
        /// <param name="P">ヒット判定枠のポジション</param>
        /// <param name="H">ヒット判定枠のサイズ</param>
        /// <returns></returns>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            if (gameObjectCount == 0)
            {
                return 0f;
            }
            float damage = 0f;

            for (int i = 0; i < gameObjectCount; i++)
            {
                // A quick depth check runs before the planar test; it uses the same threshold, the
                // hit range plus the square of H.X.
                float zsa = P.Z - gameObjects[i].Position.Z;
                if (zsa * zsa <= gameObjects[i].get_hit_range() + H.X * H.X)
                {
                    // 自分との距離
                    Vector3 V = gameObjects[i].Position - P;
                    // Only X and Y count in the second test.
                    Vector2 V2 = new Vector2(V.X, V.Y);

                    // 自分との当たり判定
                    if (V2.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                    {
                        // bomb
                        set_bom(i, 0);

                        // Every overlapping shot adds its full damage, so the caller gets the sum.
                        float fg = gameObjects[i].get_damage();
                        damage += fg;

                        // The shot is not removed here; once its HP drops, the removal path in
                        // UpdateGameObjects handles it.
                        gameObjects[i].add_HP(-D);
                    }
                }
            }

            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

            if (damage > 0f)
            {
                return damage;
            }
            return 0f;
        }

        // 最大要素数　取得
        public int get_max()
        {
            // Returns the number of active shots, not the array capacity.
            return gameObjectCount;
        }
        // position　取得
        public Vector3 get_pos(int i)
        {
            Vector3 gg = Vector3.Zero;
            // Indices above gameObjectCount return the zero vector.
            if(i <= gameObjectCount)
            {
                gg = gameObjects[i].Position;
            }
            return gg;
        }
        // hit size　取得
        public Vector4 get_hit_size(int i)
        {
            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_hit_size();
            }
            return Vector4.Zero;
        }
        /// <summary>
        /// ダメージを返す
        /// </summary>
        /// <param name="i">要素</param>
        /// <returns></returns>
        public float get_damage(int i)
        {
            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_damage();
            }
            return 0f;
        }
        /// <summary>
        /// Destoryen HP
        /// </summary>
        /// <param name="i">要素</param>
        /// <returns></returns>
        public void set_damage(int i, float D)
        {
            // Unlike hit_check_damage, this applies D without checking its sign.
            if (i <= gameObjectCount)
            {
                gameObjects[i].add_HP(-D);
            }
        }

        // 描画
        public override void Draw(GameTime gameTime)
        {
            // Nothing is drawn when no shots are active.
            if (gameObjectCount < 1)
            {
                return;
            }
            DrawGameObjects();
        }



        // 描画
        private void DrawGameObjects()
        {
            // A single pass at full scale with the current blend state.
            DrawGameObjectsWithShaderInstancing(1f);
        }
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // The arrays grow only when a part allows more instances than they hold.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }
                Effect effect = part.Effect;
                {
                    part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());
                    {
                        for (int i = 0; i < gameObjectCount; )
                        {
                            // Batches hold up to MaxInstances shots each; the last batch draws
                            // only the remainder.
                            int renderCount = Math.Min(gameObjectCount - i, part.MaxInstances);
                            for (int j = 0; j < renderCount; j++)
                            {
                                instanceParam0[j].X = gameObjects[i].Position.X;
                                instanceParam0[j].Y = gameObjects[i].Position.Y;
                                instanceParam0[j].Z = gameObjects[i].Position.Z;
                                instanceParam0[j].W = gameObjects[i].Scale * scl;

                                instanceParam1[j].X = gameObjects[i].RotateAxis.X;
                                instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
                                instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
                                instanceParam1[j].W = gameObjects[i].Rotation;

                                // The instance colour is always white, so the random shot colour
                                // shows only in explosions.
                                instanceParam2[j].X = 1f;
                                instanceParam2[j].Y = 1f;
                                instanceParam2[j].Z = 1f;
                                instanceParam2[j].W = 1f;

                                i++;
                            }
                            effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                            effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                            effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                            effect.CommitChanges();
                            part.Draw(renderCount);
                        }
                    }
                    part.End();
                }
            }
        }

        /// <summary>
        /// Always returns 0; hit_check_damage does the real contact test.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0f;
        }
    }
}
