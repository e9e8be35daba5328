/*
 * Runs a pool of up to 400 enemy shots that travel along a rotated heading, grow according to
 * their mode, take hits from a segment test and are drawn in additive instanced batches. set_obj
 * fills the next free slot, UpdateGameObjects moves and grows the live slots and swap-removes dead
 * ones, and DrawGameObjectsWithShaderInstancing uploads the first gameObjectCount slots to the
 * instanced model. The live/free split is kept by gameObjectCount alone: slots below it are live,
 * so every removal goes through void_obj. LoadContent allocates the pool and must run before
 * set_obj or drawing. A companion enemy_02_shot_01_effect is created and registered with the game
 * in the constructor and disposed along with this component.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using InstancePipeline;

namespace jalvaNex
{
    class boss_06_shot_07 : Shot_base_enemy
    {
        #region 初期化

        // ゲームオブジェクトの最初の総数
        public const int InitialGameObjectCount = 400;
        /// <summary>
        /// The array has 410 slots, but set_obj only writes while the count is under
        /// targetObjectCount (400), so it never fills indices 400 to 409.
        /// </summary>
        protected const int MAX = InitialGameObjectCount + 10;   // 最大

        /// <summary>
        /// Camera state: it supplies view, projection and eye position for drawing, the screen
        /// bounds given to each shot's Update, and the shake set off by sword hits.
        /// </summary>
        private EYE_STATE eye;
        private Game this_game;

        /// <summary>
        /// The first gameObjectCount entries are live. Entries are reused in place, and void_obj
        /// parks dead ones just past the count.
        /// </summary>
        private boss_01_shot_02_obj[] gameObjects;   // ゲームオブジェクト
        private int gameObjectCount;    // ゲームオブジェクトの数
        /// <summary>
        /// Seeded from the constructor argument, so the spin given to new shots repeats for the
        /// same seed.
        /// </summary>
        private Random rnd;

        private Model mod;
        private InstancedModel instancedModel;
        private int ef_timer;
        private enemy_02_shot_01_effect effect;
        /// <summary>
        /// Upper bound checked by set_obj and applied after each update; nothing in this class
        /// changes it from 400.
        /// </summary>
        private int targetObjectCount = InitialGameObjectCount;

        /// <summary>
        /// Per-instance shader buffers shared by every model part and batch. They grow to the
        /// part's MaxInstances when that exceeds 50.
        /// </summary>
        private Vector4[] instanceParam0 = new Vector4[50];
        private Vector4[] instanceParam1 = new Vector4[50];
        private Vector4[] instanceParam2 = new Vector4[50];

        /// <summary>
        /// When positive, a shot destroyed by damage also drops an item and adds 200 score. It is
        /// set through set_limit_timer.
        /// </summary>
        private float limit_timer;

        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        /// <summary>
        /// all_e is stored for the effect, hit-stop, sound, item and score calls below. DrawOrder
        /// 70 draws this before components with a higher DrawOrder.
        /// </summary>
        public boss_06_shot_07(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new Random(Random_Seed);
            // The companion effect gets the same seed and is added to Components, so the game
            // updates and draws it on its own. Dispose releases it.
            effect = new enemy_02_shot_01_effect(game, E, AL, Random_Seed);
            game.Components.Add(effect);
            DrawOrder = 70;
        }

        #endregion
        #region エフェクト設定各種

        /// <summary>
        /// 後始末
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the companion effect first, then lets the base class finish.
            effect.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// コンテンツロード
        /// </summary>
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST6/BOSS/s7/shot07");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST6/BOSS/s7/shot07_in");
            // Selects shader instancing, the path that the ShaderInstanceParams arrays in
            // DrawGameObjectsWithShaderInstancing feed.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);
            InitializeGameObjects();
        }

        /// <summary>
        /// ゲームデータの初期化
        /// </summary>
        private void InitializeGameObjects()
        {
            // Allocates the whole pool, so spawning and drawing depend on LoadContent having run.
            // Resetting the count to 0 discards any live shots.
            gameObjects = new boss_01_shot_02_obj[MAX];
            gameObjectCount = 0;
        }
        #endregion
        #region 動きエリア

        /// <summary>
        /// ゲームオブジェクトのセット
        /// </summary>
        /// <param name="P">セット場所</param>
        public void set_obj(int M, Vector3 P, Vector3 r, float d, float s, Vector4 COL)
        {
            // Shots are kept on the Z = 0 plane. The position is flattened before the capacity
            // check, and when the pool is full the request is dropped silently.
            P.Z = 0;
            if (gameObjectCount < targetObjectCount)
            {
                P.Z = 0;

                // Every shot starts with velocity along +Y, scaled by s. R keeps only the Y and Z
                // angles of r; r.X and the W slot are dropped.
                Vector3 V = new Vector3(0, 1, 0);
                Vector4 R = new Vector4(0, r.Y, r.Z, 0);

                // Random spin about Y in the range [-5, 5).
                Vector3 RS = new Vector3(0, (float)rnd.NextDouble() - 0.5f, 0);
                RS *= 10f;

                // The body runs exactly once, for i = 0.
                for (float i = 0; i < 1; i++)
                {
                    if (gameObjectCount < targetObjectCount)
                    {
                        // Fills the next free slot and advances the count, so the following lines
                        // address that slot as gameObjectCount - 1.
                        gameObjects[gameObjectCount++].set_obj(M, P, 240, 1f * d, 0, V * s, R, RS, COL);
                        float f_HP;
                        // HP scales with d and difficulty: d = 1 at difficulty 2 gives 30 + 30 =
                        // 60.
                        f_HP = 30f * d + (all_e.get_dif() * 15);
                        gameObjects[gameObjectCount - 1].set_HP(f_HP);
                        float f_damege;
                        // Contact damage is 1 plus the difficulty, for example 3 at difficulty 2.
                        f_damege = 1 + all_e.get_dif() * 1;
                        gameObjects[gameObjectCount - 1].set_damage(f_damege * 1f);
                        float f_hit_size;
                        // The collision length starts at 2.5 times the scale, with half of that as
                        // the second size. UpdateGameObjects recomputes it at 2.4 times while the
                        // shot grows.
                        f_hit_size = gameObjects[gameObjectCount - 1].Scale;
                        f_hit_size *= 2.5f;
                        gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(f_hit_size, f_hit_size * 0.5f, R.Z, 50350.1f));
                    }

                }
            }
        }

        /// <summary>
        /// ゲームオブジェクトの更新
        /// </summary>
        protected override void UpdateGameObjects(float dt)
        {

            // At the end of each frame ef_timer is in 0..100; the frame on which it reaches 101
            // resets it to 0.
            ef_timer++;
            if (ef_timer > 100)
            {
                ef_timer = 0;
            }

            int i = 0;
            // i advances only when the current shot survives. A removed shot is replaced by the
            // last live one, which must be checked in the same pass.
            while (i < gameObjectCount)
            {
                // The shot's own Update decides survival, using the camera and a 1.1 margin.
                if (gameObjects[i].Update(1.1f, eye) == true)
                {
                    // Moves by Velocity rotated by the heading angle: with a heading of π/2, a
                    // velocity of (0, 1, 0) becomes (-1, 0, 0).
                    Vector3 M = gameObjects[i].Velocity;
                    M = Vector3.Transform(M, Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));
                    gameObjects[i].Position += M;
                    // The drawn Z rotation follows the heading, normalized by FastMath.
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(gameObjects[i].move_roll.Z);
                    // Mode 0: speed grows by 0.04 per frame up to 1.5. Scale grows 5% per frame
                    // while under 3, so it can end just above 3 (2.9 becomes 3.045).
                    if (gameObjects[i].mode == 0)
                    {
                        gameObjects[i].Velocity.Y += 0.04f;
                        if (gameObjects[i].Velocity.Y > 1.5f) { gameObjects[i].Velocity.Y = 1.5f; }
                        if (gameObjects[i].Scale < 3f)
                        {
                            gameObjects[i].Scale *= 1.05f;
                            float f_hit_size;
                            f_hit_size = gameObjects[i].Scale;
                            f_hit_size *= 2.4f;
                            gameObjects[i].set_hit_size(new Vector4(f_hit_size, f_hit_size * 0.5f, MathHelper.ToDegrees(gameObjects[i].move_roll.Z), 50350.1f));
                        }
                    }
                    // Mode 1: speed grows 1.5% per frame up to 6, which takes about 121 frames
                    // starting from 1; a zero Velocity.Y stays zero. Scale grows by 0.4 while
                    // under 40.
                    if (gameObjects[i].mode == 1)
                    {
                        gameObjects[i].Velocity.Y *= 1.015f;
                        if (gameObjects[i].Velocity.Y > 6f) { gameObjects[i].Velocity.Y = 6f; }
                        if (gameObjects[i].Scale < 40f)
                        {
                            gameObjects[i].Scale += 0.4f;
                            float f_hit_size;
                            f_hit_size = gameObjects[i].Scale;
                            // Hit size tracks the scale: a scale of 10 gives 24, with 12 as the
                            // second size.
                            f_hit_size *= 2.4f;
                            gameObjects[i].set_hit_size(new Vector4(f_hit_size, f_hit_size * 0.5f, MathHelper.ToDegrees(gameObjects[i].move_roll.Z), 50350.1f));
                        }
                    }
                    // Mode 2: speed grows 2% per frame up to 2, about 36 frames starting from 1.
                    // Scale grows by 0.25 while under 15.
                    if (gameObjects[i].mode == 2)
                    {
                        gameObjects[i].Velocity.Y *= 1.02f;
                        if (gameObjects[i].Velocity.Y > 2f) { gameObjects[i].Velocity.Y = 2f; }
                        if (gameObjects[i].Scale < 15f)
                        {
                            gameObjects[i].Scale += 0.25f;
                            float f_hit_size;
                            f_hit_size = gameObjects[i].Scale;
                            f_hit_size *= 2.4f;
                            gameObjects[i].set_hit_size(new Vector4(f_hit_size, f_hit_size * 0.5f, MathHelper.ToDegrees(gameObjects[i].move_roll.Z), 50350.1f));
                        }
                    }
                    // Replaces the angle that set_hit_size just stored with the normalized
                    // rotation in radians, which is the value hit_check_damage_sord passes to
                    // CreateRotationZ.
                    gameObjects[i].hit_size.Z = gameObjects[i].RotateAxis.Z;

                    i++;
                }
                else
                {
                    // Only shots whose HP fell below zero explode and play a sound. Shots removed
                    // with HP at zero or above vanish quietly.
                    if (gameObjects[i].HP < 0)
                    {
                        set_bom(i, 0, Vector3.Zero);
                        // The item drop and the 200 score happen only while limit_timer is
                        // positive.
                        if (limit_timer > 0)
                        {
                            all_e.item.set_obj(gameObjects[i].Position, 4, gameObjects[i].color, 2, 0.6f, 120f);
                            all_e.add_score(200f);
                        }
                        all_e.se.play_se_bom(4);
                    }
                    // i is not advanced, because void_obj moves the last live shot into slot i.
                    void_obj(i);
                }
            }
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        /// <summary>
        /// Swap-removes slot i: the last live shot moves into i and the dead one is parked just
        /// past the new count. Order is not kept, and the parked slot is the next one set_obj
        /// reuses.
        /// </summary>
        private void void_obj(int i)
        {
            boss_01_shot_02_obj exchangeObj = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = exchangeObj;
        }

        /// <summary>
        /// ボム生成
        /// </summary>
        /// <param name="i"></param>
        /// <param name="ht">0...。 1... 999...ボスヒット</param>
        private void set_bom(int i, int ht, Vector3 TP)
        {
            // Works on a copy of the shot's colour with alpha forced to 0.5. ht 0 and ht 1 pass
            // different argument pairs to bom_ef, 999 spawns one bom_ef_2 burst, and any other
            // value spawns nothing.
            Vector4 BOM_COL = gameObjects[i].color;
            BOM_COL.W = 0.5f;
            if (ht == 0)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 1, 0, BOM_COL);
            }
            if (ht == 1)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 0, 1, BOM_COL);
            }
            if (ht == 999)
            {
                Vector3 C;
                // The 999 burst sits halfway between the shot and TP: a shot at (0, 0) and TP at
                // (10, 4) give (5, 2).
                C = (TP - gameObjects[i].Position);
                C = C * 0.5f + gameObjects[i].Position;
                all_e.bom_ef_2.set_obj_2(C, 1, 15, new Vector2(1f, 1f), 0.1f, 0.05f, 0.8f, -0.02f, BOM_COL);
            }

        }
        /// <summary>
        /// ヒットチェック　ダメージ値を返す
        /// </summary>
        /// <param name="P"></param>
        /// <param name="H"></param>
        /// <param name="D"></param>
        /// <returns></returns>
        public float hit_check_damage_sord(Vector3 P, Vector4 H, float D)
        {
            // Sums the contact damage of every shot whose segment touches the circle at P with
            // radius H.X. H.W selects the reaction. The sum is returned, or 0 when it is not
            // positive.
            float d = 0;
            for (int i = 0; i < gameObjectCount; i++)
            {

                // Segment length is hit_size.X scaled by the share of lifetime left: 24 with
                // LifeTime at half its start gives 12, so the hit area shrinks as a shot expires.
                float pp = gameObjects[i].hit_size.X * gameObjects[i].LifeTime / gameObjects[i].LifeTime_def;
                Vector3 Z = new Vector3(0, pp, 0);
                // The segment runs from the shot's position along +Y, rotated by hit_size.Z in
                // radians.
                Z = Vector3.Transform(Z, Matrix.CreateRotationZ(gameObjects[i].hit_size.Z));

                Vector3 ax_b = Z;

                Vector3 anker_x = P - gameObjects[i].Position;
                // Projection parameter of P onto the segment, dot(a, b) / |b|². An offset of (1,
                // 5) on a segment of (0, 10) gives 50 / 100 = 0.5. A zero-length segment gives 0/0
                // = NaN, which fails the test below, so it can't be hit.
                float saikin = (ax_b.X * anker_x.X + ax_b.Y * anker_x.Y + ax_b.Z * anker_x.Z) / (ax_b.X * ax_b.X + ax_b.Y * ax_b.Y + ax_b.Z * ax_b.Z);

                // The bounds are strict: points beside the segment's interior count, while points
                // beyond either end never do, however close.
                if (saikin > 0 && saikin < 1f)
                {
                    Vector3 C;
                    C.X = saikin * ax_b.X;
                    C.Y = saikin * ax_b.Y;
                    C.Z = saikin * ax_b.Z;
                    // Compares the perpendicular distance squared with H.X². In the example above,
                    // C is (0, 5) and the distance squared is 1, so any H.X above 1 hits.
                    if ((anker_x - C).LengthSquared() < H.X * H.X)
                    {
                        // H.W of 999 only spawns the burst and leaves the shot untouched. Below
                        // 100 is a full hit: hit stop, shake, sparks, LifeTime reduced by 5 + D
                        // and HP by D. Any other value takes just 1 LifeTime.
                        if (H.W != 999f)
                        {
                            if (H.W < 100f)
                            {
                                all_e.set_hit_stop(new Vector4(0.1f, 0.5f, 2f, 0));
                                eye.set_shake(1.2f, 0.8f);
                                set_bom(i, 1, P);
                                gameObjects[i].LifeTime -= 5f;
                                gameObjects[i].LifeTime -= D;
                                gameObjects[i].HP -= D;
                            }
                            else
                            {
                                gameObjects[i].LifeTime -= 1;
                            }
                        }
                        else
                        {
                            set_bom(i, 999, P);
                        }
                        // Every touching shot adds its damage whichever branch ran, so one call
                        // can total several shots.
                        d = d + gameObjects[i].get_damage();

                    }
                }

            }
            if (d > 0)
            {
                return d;
            }

            return 0;
        }

        /// <summary>
        /// ゲームオブジェクトを消す
        /// </summary>
        public void void_shot()
        {
            // Sets HP to -1 on every live shot. In the next UpdateGameObjects, each one whose
            // Update then reports it gone takes the destruction path: explosion, sound, and item
            // plus score while limit_timer is positive.
            for (int i = 0; i < gameObjectCount; i++)
            {
                gameObjects[i].HP = -1f;
            }
        }

        #endregion
        #region ゲットセット

        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
        }

        public int get_max()
        {
            // Returns the live count, which is the bound the index getters below test against.
            return gameObjectCount;
        }

        public Vector3 get_pos(int i)
        {
            Vector3 P = Vector3.Zero;
            // Falls back to Vector3.Zero only when i is greater than gameObjectCount; the other
            // getters use the same bound.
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
                // Damage goes through add_HP with a negated amount. A shot pushed below zero is
                // handled by the HP < 0 branch of UpdateGameObjects once its Update reports it
                // gone.
                gameObjects[i].add_HP(-D);
            }
        }
        #endregion
        #region 表示

        /// <summary>
        /// 描画
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            // Returns before touching any render state when the pool is empty.
            if (gameObjectCount < 1)
            {
                return;
            }
            DrawGameObjects();
        }

        /// <summary>
        /// ゲームオブジェクトの描画
        /// </summary>
        private void DrawGameObjects()
        {
            // Both passes blend additively, so the 1.1 pass adds a 10% larger copy to the
            // full-size one. The blend is reset to InverseSourceAlpha afterwards so later
            // components draw with alpha blending.
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1.1f);
            DrawGameObjectsWithShaderInstancing(1f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        /// <summary>
        /// シェーダーインスタンシングによる描画
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            // Draw using shder instancing
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // Resize hardware instancing parameter list
                if (instanceParam0.Length < part.MaxInstances)
                {
                    // The arrays are only ever grown, so one set serves every part.
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }
                Effect effect = part.Effect;
                // Each part is begun with the camera matrices and ended after all of its batches.
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                int instanceBase = 0;
                // Draws in batches of at most MaxInstances: 120 shots with MaxInstances 50 go out
                // as 50, 50 and 20. instanceBase indexes the pool and is advanced in the inner
                // loop; entries past instanceCount hold stale values but are not drawn.
                while (instanceBase < gameObjectCount)
                {
                    int instanceCount = Math.Min(gameObjectCount - instanceBase, part.MaxInstances);
                    // Set sahder parameter per instance
                    for (int i = 0; i < instanceCount; i++)
                    {
                        instanceParam0[i].X = gameObjects[instanceBase].Position.X; //座標X
                        instanceParam0[i].Y = gameObjects[instanceBase].Position.Y; //座標Y
                        instanceParam0[i].Z = gameObjects[instanceBase].Position.Z; //座標Z
                        // Drawn size shrinks with the share of lifetime left: Scale 10, scl 1.1
                        // and a quarter of LifeTime remaining give 2.75.
                        instanceParam0[i].W = gameObjects[instanceBase].Scale * scl * gameObjects[instanceBase].LifeTime / gameObjects[instanceBase].LifeTime_def;  //スケール

                        instanceParam1[i].X = gameObjects[instanceBase].RotateAxis.X; //回転X
                        instanceParam1[i].Y = gameObjects[instanceBase].RotateAxis.Y; //回転Y
                        instanceParam1[i].Z = gameObjects[instanceBase].RotateAxis.Z; //回転Z
                        instanceParam1[i].W = gameObjects[instanceBase].Rotation;     //回転軸

                        instanceParam2[i].X = gameObjects[instanceBase].color.X; //色R
                        instanceParam2[i].Y = gameObjects[instanceBase].color.Y; //色G
                        instanceParam2[i].Z = gameObjects[instanceBase].color.Z; //色B
                        instanceParam2[i].W = gameObjects[instanceBase].color.W;  //色a

                        ++instanceBase;
                    }
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    // Commits the uploaded arrays before the draw call so this batch uses them.
                    effect.CommitChanges();
                    part.Draw(instanceCount);
                }
                part.End();
            }
        }
        /// <summary>
        /// Always returns 0 in this class; damage from these shots is computed by
        /// hit_check_damage_sord.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }
        #endregion
    }
}
