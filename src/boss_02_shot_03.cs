/*
 * Runs a pool of enemy shots for a boss: set_obj fires a fan of shots, UpdateGameObjects moves
 * them and removes dead ones, hit_check_damage tests them against a box, and Draw renders them
 * with shader instancing. The active shots are kept packed at the front of gameObjects, and
 * gameObjectCount marks the end; the removal code swaps each dead shot to the tail. LoadContent
 * must run before set_obj, because it creates the gameObjects array. limit_timer and the HP a shot
 * dies with decide whether its death drops an item and adds score.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InstancePipeline;

namespace jalvaNex
{
    class boss_02_shot_03 : Shot_base_enemy
    {
        /// <summary>
        /// MAX leaves ten spare slots above the 500 shots that targetObjectCount lets be active.
        /// </summary>
        public const int InitialGameObjectCount = 500;
        protected const int MAX = InitialGameObjectCount + 10;

        /// <summary>
        /// Cap on active shots; set_obj stops adding once gameObjectCount reaches it, and the
        /// update and hit check clamp the count back down to it.
        /// </summary>
        private int targetObjectCount = InitialGameObjectCount;   // 目標出現数

        /// <summary>
        /// Per-instance data sent to the shader for each draw batch; the three arrays are enlarged
        /// together when a model part can take more than 50 instances.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];//インスタンス情報
        Vector4[] instanceParam1 = new Vector4[50];//インスタンス情報
        Vector4[] instanceParam2 = new Vector4[50];//インスタンス情報
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];//object以外の可変情報

        private EYE_STATE eye;
        private Game this_game;
        private boss_01_shot_03_obj[] gameObjects;
        private int gameObjectCount;
        private Random rnd;
        private Model mod;
        private InstancedModel instancedModel;
        private int ef_timer;
        private Chip_effect_01 chip;
        /// <summary>
        /// While this is negative, shots killed through HP below zero still explode but drop no
        /// item and add no score.
        /// </summary>
        private float limit_timer;

        // コンストラクタ
        public boss_02_shot_03(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;

            rnd = new Random(Random_Seed);

            // The chip effect is registered as its own game component, so the game updates and
            // draws it; Dispose also disposes it.
            chip = new Chip_effect_01(game, E, Random_Seed);
            game.Components.Add(chip);

            // Sets this component's draw order relative to the other components.
            DrawOrder = 70;
        }
        protected override void Dispose(bool disposing)
        {
            chip.Dispose();
            base.Dispose(disposing);
        }
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST2/e01/s2/enemy_01_shot_02");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST2/e01/s2/enemy_01_shot_02_in");
            // The shader-instancing path in DrawGameObjectsWithShaderInstancing needs this
            // technique set on the instanced model.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            InitializeGameObjects();
        }

        // ゲームオブジェクトの初期化
        private void InitializeGameObjects()
        {
            // 新しい敵の配列を作る
            gameObjects = new boss_01_shot_03_obj[MAX];
            gameObjectCount = 0;
        }

        /// <summary>
        /// Adds one shot for each integer i from -mx to mx, so mx = 2 gives five shots. Each shot
        /// is placed in a chevron around P, and stronger d gives more HP, damage and hit size.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 r, float LT, float d, float s, Vector4 COL, float mx)
        {
            // Shots live on the Z = 0 plane, whatever depth the caller passes.
            P.Z = 0f;

            for (float i = -mx; i < mx + 1; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    float f = i;
                    if (f < 0f)
                    {
                        // f is the distance of i from the centre, so both wings of the fan fall
                        // back equally.
                        f = f * -1f;
                    }
                    // Offset for i = -2 with s = 1: (-0.1, 1 - 0.17, 0). The centre shot sits
                    // highest, and outer shots spread sideways and sit lower.
                    Vector3 P2 = new Vector3(i * 0.05f, s - f * 0.085f, 0f);
                    Vector4 r2 = new Vector4(r.X, r.Y, r.Z, 0f);
                    // Outer shots get a sideways velocity that points back toward the centre line;
                    // i = -2 gives +0.06 on X.
                    Vector3 V = new Vector3(-i * 0.03f, 0f, 0f);

                    if (gameObjectCount < targetObjectCount)
                    {
                        gameObjects[gameObjectCount++].set_obj(P, LT, 1f + d, 0f, P2, r2, V, new Vector4(1f, 0.25f, 0.1f, 1f));

                        // d = 2 gives HP 300, damage 2 + 3 + 5 × difficulty, and hit size 0.5 +
                        // 0.5 = 1.0.
                        float HP2 = 150f * d;
                        gameObjects[gameObjectCount - 1].set_HP(HP2);

                        float damage2 = 2f + 1.5f * d + all_e.get_dif() * 5f;
                        gameObjects[gameObjectCount - 1].set_damage(damage2);

                        gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(0.5f + d * 0.25f, 0f, 0f, 50350.1f));
                    }
                }
            }

        }

        // 更新
        protected override void UpdateGameObjects(float dt)
        {

            ef_timer++;
            if (ef_timer > 100)
            {
                ef_timer = 0;
            }
            // The loop advances i only for live shots; after a removal, slot i holds the shot
            // swapped in from the tail, and that shot is processed next.
            for (int i = 0; i < gameObjectCount; )
            {
                if (gameObjects[i].Update(1.5f, eye))
                {
                    // Time the shot has lived so far, as LifeTime counts down from LifeTime_def.
                    float timer = gameObjects[i].LifeTime_def - gameObjects[i].LifeTime;

                    // The upward push grows by 0.04 per tick and stops at 0.2 from timer 5 onward.
                    float Y_pls = 0.04f * timer;
                    if (Y_pls > 0.2f)
                    {
                        Y_pls = 0.2f;
                    }

                    // 移動
                    Vector3 v1 = gameObjects[i].Velocity + new Vector3(0f, Y_pls, 0f);

                    // The velocity plus the push is turned about Z by the shot's move_roll, so
                    // motion follows the shot's heading.
                    v1 = Vector3.Transform(v1, Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));
                    gameObjects[i].Position += v1;
                    gameObjects[i].Velocity.Y *= 0.975f;


                    // Each phase pulls Velocity geometrically toward a fixed point: here v becomes
                    // (v - R) × 0.85 + R, which settles on RollV. With v = 0 and R = (1,0,0), one
                    // step gives 0.15.
                    if (timer > 20f && timer < 110f)
                    {
                        gameObjects[i].Velocity -= gameObjects[i].RollV;
                        gameObjects[i].Velocity *= 0.85f;
                        gameObjects[i].Velocity += gameObjects[i].RollV;
                    }
                    // Here the same blend settles on -RollV, which reverses the drift of the
                    // previous phase.
                    if (timer > 110f && timer < 220f)
                    {
                        gameObjects[i].Velocity += gameObjects[i].RollV;
                        gameObjects[i].Velocity *= 0.85f;
                        gameObjects[i].Velocity -= gameObjects[i].RollV;
                    }
                    if (timer > 220f && timer < 330f)
                    {
                        gameObjects[i].Velocity -= gameObjects[i].RollV;
                        gameObjects[i].Velocity *= 0.85f;
                        gameObjects[i].Velocity += gameObjects[i].RollV;
                    }
                    // After tick 330 the velocity simply decays by 5% each tick. At exactly 110,
                    // 220 or 330 no phase applies.
                    if (timer > 330f)
                    {
                        gameObjects[i].Velocity *= 0.95f;
                    }
                    i++;
                }
                else
                {
                    // Only shots that leave with HP below zero explode and play a sound; others
                    // vanish silently.
                    if (gameObjects[i].HP < 0f)
                    {
                        set_bom(i, 0, Vector3.Zero);
                        // アイテム
                        if(gameObjects[i].HP != -999f && limit_timer >= 0f)
                        {
                            // A shot killed with HP of exactly -999 drops nothing, and neither
                            // does any kill while limit_timer is negative.
                            all_e.item.set_obj(gameObjects[i].Position, 1, gameObjects[i].color, 1f * gameObjects[i].Scale, 0.6f, 120f);
                            all_e.add_score(30f);
                        }
                        all_e.se.play_se_bom(4);
                    }
                    void_obj(i);
                }
            }

            // Keeps gameObjectCount within the cap even if it was pushed above it.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        // 削除
        private void void_obj(int i)
        {
            // Removal swaps the dead shot with the last active one and shrinks the count. This is
            // O(1), but it changes the order of the shots. The removed object is kept in the tail
            // slot, so set_obj can reuse it later.
            boss_01_shot_03_obj V = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = V;
        }
        public void void_shot()
        {
            // Marks every active shot with HP -1. When the update later removes them, they take
            // the below-zero path, and because -1 is not -999 they can still drop items and add
            // score.
            for (int i = 0; i < gameObjectCount; i++)
            {
                gameObjects[i].HP = -1f;
            }
        }
        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
        }

            // bomb
        private void set_bom(int i, int ht, Vector3 TP)
        {
            // The effect colour is the shot's colour at half alpha; for types 0 and 1 it is scaled
            // by 2.5, which makes the alpha 1.25.
            Vector4 col = gameObjects[i].color;
            col.W = 0.5f;
            if (ht == 0)
                all_e.bom_ef_3.set_obj(gameObjects[i].Position, 10f, 3f, -0.15f, col * 2.5f);
            if (ht == 1)
                all_e.bom_ef_3.set_obj(gameObjects[i].Position, 25f, 5f, -0.3f, col * 2.5f);

            // Type 999 puts a spark halfway between the shot and TP: a shot at (0,0) and TP at
            // (4,2) give (2,1). Any other type value spawns nothing.
            if (ht == 999)
            {
                Vector3 TP2 = TP - gameObjects[i].Position;
                TP2 = TP2 * 0.5f + gameObjects[i].Position;
                all_e.bom_ef_2.set_obj_2(TP2, 1, 15f, new Vector2(1f, 1f), 0.1f, 0.05f, 0.8f, -0.02f, col);
            }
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
                // 自分との距離
                Vector3 V = gameObjects[i].Position - P;
                // The test uses X and Y only, and it compares the squared distance with the shot's
                // hit range plus the square of H.X.
                Vector2 V2 = new Vector2(V.X, V.Y);

                // 自分との当たり判定
                if (V2.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                {
                    // H.W picks the outcome. A value below 100 (other than 999) destroys the shot
                    // on contact. A value of 999 adds a midpoint spark and leaves the shot alive.
                    // Other values only add the shot's damage.
                    if (H.W != 999f)
                    {
                        if (H.W < 100f)
                        {
                            // bomb
                            set_bom(i, 1, P);

                            eye.set_shake(0.7f, 0.8f);
                            gameObjects[i].HP -= D;
                            damage += gameObjects[i].get_damage();
                            // The shot is removed at once, so it skips the item, score and sound
                            // path in UpdateGameObjects. i-- makes the loop re-test the shot that
                            // was swapped into slot i.
                            void_obj(i);
                            i--;
                            continue;
                        }
                    }
                    else
                    {
                        set_bom(i, 999, P);
                    }

                    // This line is reached only by shots that survive the contact; destroyed shots
                    // added their damage above.
                    damage += gameObjects[i].get_damage();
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
            // Indices above gameObjectCount return the zero vector instead of reading the array.
            if (i <= gameObjectCount)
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
            // Zero or negative D is ignored, so this call can never raise a shot's HP.
            if (i <= gameObjectCount && D > 0f)
            {
                gameObjects[i].add_HP(-D);
            }
        }


        public override void Draw(GameTime gameTime)
        {
            // Nothing is drawn, and no render state is changed, when no shots are active.
            if (gameObjectCount < 1)
            {
                return;
            }
            DrawGameObjects();
        }


        // 描画
        private void DrawGameObjects()
        {
            // The shots are drawn twice. The first pass uses SourceColor destination blending at
            // 0.6 scale, and the second uses additive blending (Blend.One) at full scale.
            base.GraphicsDevice.RenderState.DestinationBlend = Blend.SourceColor;
            DrawGameObjectsWithShaderInstancing(0.6f);

            base.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1f);

            // Leaves destination blending at InverseSourceAlpha for whatever draws next.
            base.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // The arrays grow only when a part allows more instances than they hold; they
                // never shrink, so later parts can reuse them.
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
                            // The shots are drawn in batches of up to MaxInstances: 120 shots with
                            // MaxInstances 50 draw as 50, 50 and 20. Stale entries past
                            // renderCount are uploaded too, but part.Draw draws only renderCount
                            // instances.
                            int renderCount = Math.Min(gameObjectCount - i, part.MaxInstances);
                            for (int j = 0; j < renderCount; j++)
                            {
                                instanceParam0[j].X = gameObjects[i].Position.X;
                                instanceParam0[j].Y = gameObjects[i].Position.Y;
                                instanceParam0[j].Z = gameObjects[i].Position.Z;
                                // W carries the shot's Scale times the pass scale, so the 0.6 pass
                                // draws smaller copies.
                                instanceParam0[j].W = gameObjects[i].Scale * scl;

                                instanceParam1[j].X = gameObjects[i].RotateAxis.X;
                                instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
                                instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
                                instanceParam1[j].W = gameObjects[i].Rotation;

                                instanceParam2[j].X = gameObjects[i].color.X;
                                instanceParam2[j].Y = gameObjects[i].color.Y;
                                instanceParam2[j].Z = gameObjects[i].color.Z;
                                instanceParam2[j].W = gameObjects[i].color.W;
                                
                                i++;
                            }
                            // The parameter names must match the effect's shader constants;
                            // CommitChanges pushes the values before each batch is drawn.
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
        /// Always returns 0; damage from contact comes from hit_check_damage.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0f;
        }




    }
}
