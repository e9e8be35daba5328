/*
 * Runs a capped pool of enemy shots: `set_obj` spawns one, `UpdateGameObjects` moves them and
 * retires dead ones, `hit_check_damage_sord` tests them against weapons, and `Draw` renders them
 * with shader instancing in two blended passes. Active shots occupy indices `[0, gameObjectCount)`
 * of `gameObjects`. Removal swaps the last active shot into the freed slot, so order is not kept,
 * and loops that remove shots re-examine the same index. Trail sparks go to a child effect
 * component that this class creates and disposes, while explosions, items, score and sound go
 * through the shared `all_e` object.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

using InstancePipeline;


namespace jalvaNex
{
    class st2_enemy_03_shot_01 : Shot_base_enemy
    {

        /// <summary>
        /// `InitialGameObjectCount` caps how many shots can be active (it is the starting value of
        /// `targetObjectCount`). `MAX` sizes the backing array with 10 spare entries.
        /// </summary>
        public const int InitialGameObjectCount = 100;
        protected const int MAX = InitialGameObjectCount + 10;//エフェクトMAX

        EYE_STATE eye;

        Microsoft.Xna.Framework.Game this_game;
        enemy_02_shot_01_obj[] gameObjects;
        int gameObjectCount;
        int targetObjectCount = InitialGameObjectCount;
        System.Random rnd;

        /// <summary>
        /// The per-instance shader parameter buffers start at 50 entries.
        /// `DrawGameObjectsWithShaderInstancing` replaces them with larger ones when a model part
        /// allows more instances per batch.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[InitialGameObjectCount / 2];
        Vector4[] instanceParam1 = new Vector4[InitialGameObjectCount / 2];
        Vector4[] instanceParam2 = new Vector4[InitialGameObjectCount / 2];
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        Model mod;
        InstancedModel instancedModel;

        //エフェクト
        int ef_timer = 0;
        enemy_02_shot_01_effect effect;

        /// <summary>
        /// The trail-effect component is added to the game's component list here and disposed in
        /// `Dispose`. `DrawOrder` 70 places this component's drawing relative to other components.
        /// </summary>
        public st2_enemy_03_shot_01(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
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
        protected override void Dispose(bool disposing)
        {
            effect.Dispose();
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            // Load our model and its instanced counterpart.
            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST2/e03/s1/enemy_03_shot_01");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST2/e03/s1/enemy_03_shot_01_in");
            // Shader instancing is selected before any drawing, because
            // `DrawGameObjectsWithShaderInstancing` fills the shader's instance parameter arrays
            // directly.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);
            InitializeGameObjects();
        }
        private void InitializeGameObjects()
        {
            // Allocating a fresh array and zeroing the count discards any shots that were active
            // before.
            gameObjects = new enemy_02_shot_01_obj[MAX];
            gameObjectCount = 0;
        }
        //インスタンス追加
        public void set_obj(Vector3 P, Vector3 r, float d, float s)
        {
            float num;

            // Shots are flattened onto the Z = 0 plane whatever depth the caller passes.
            P.Z = 0;
            num = 1f;
            // With `num` at 1 and `n1` running from 0 to below 1, each loop body runs exactly
            // once, so a call spawns at most one shot. A call made when `targetObjectCount` shots
            // are already active spawns none.
            for (float n2 = 0f; (n2 < num); n2++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 p2 = new Vector3(0f, 0.8f, 0f);
                    Vector4 p3 = new Vector4(r.X, r.Y, r.Z, 0f);
                    // The spin about Z is a random value in [-0.5, 0.5) scaled by 10, giving a
                    // range of [-5, 5).
                    Vector3 p4 = new Vector3(0f, 0f, ((float)rnd.NextDouble() - 0.5f));
                    p4 *= 10f;
                    for (float n1 = 0f; n1 < 1f; n1++)
                    {
                        if (gameObjectCount < targetObjectCount)
                        {
                            gameObjects[gameObjectCount++].set_obj(P, 120, 1 + d, 0, (p2 * s),
                        p3, p4, new Vector4(1.5f, 0.6f, 0.2f, 1.0f));
                            // HP and damage grow with `d` and with the shared difficulty. For
                            // example, d = 1 and difficulty 2 give HP 30 + 30 = 60 and damage 4 +
                            // 8 = 12.
                            float HP = 30 * d + all_e.get_dif() * 15;
                            gameObjects[gameObjectCount - 1].set_HP(HP);
                            float damage = 4f + all_e.get_dif() * 4;
                            gameObjects[gameObjectCount - 1].set_damage(damage);

                            //当たり判定XY 弾サイズに影響 
                            float hs = gameObjects[gameObjectCount - 1].Scale;
                            // The hit box is 1.5 times the shot's scale long and half that wide,
                            // and its Z holds the heading from `r.Z`. For example, a scale of 2
                            // gives hit X = 3 and hit Y = 1.5.
                            hs *= 1.5f;
                            gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(hs, (hs * 0.5f), p3.Z, 50150.5f));
                        }
                    }
                }
            }
        }
        protected override void UpdateGameObjects(float dt)
        {

            ef_timer++;
            // `ef_timer` counts from 0 up to 100 and then wraps back to 0.
            if (ef_timer > InitialGameObjectCount)
            {
                ef_timer = 0;
            }
            int i = 0;
            while (i < gameObjectCount)
            {
                // A shot whose `Update` returns true stays in play and is moved this frame. A
                // false return sends it to the removal branch.
                if (gameObjects[i].Update(1.0f, eye))
                {
                    Vector3 V = gameObjects[i].Velocity;
                    // Velocity is rotated about Z by the shot's heading before being added, so a
                    // shot travels along its own `move_roll.Z` direction.
                    V = Vector3.Transform(V, Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));
                    gameObjects[i].Position += V;
                    gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                    gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                    // The Z rotation is set directly from the heading rather than accumulated.
                    // `hit_size.Z` copies it so the collision segment in `hit_check_damage_sord`
                    // points the same way as the drawn model.
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(gameObjects[i].move_roll.Z);
                    gameObjects[i].hit_size.Z = gameObjects[i].RotateAxis.Z;



                    //エフェクト
                    if (gameObjects[i].action_timer % 1 == 0)
                    {
                        // A trail spark is spawned one step ahead at `Position + V` whenever
                        // `action_timer` is a whole number.
                        effect.set_obj_3(gameObjects[i].Position + V, 1, 0.2f, 0.6f, 0.1f, new Vector4(1.2f, 0.6f, 0.25f, 1.0f));
                    }

                    i++;
                }
                else
                {
                    // Only a shot whose HP is below zero explodes, drops an item, adds 150 score
                    // and plays a sound. A shot removed for any other reason disappears silently.
                    if (gameObjects[i].HP < 0)
                    {
                        set_bom(i, 0, Vector3.Zero);
                        all_e.item.set_obj(gameObjects[i].Position, 2, gameObjects[i].color, 1.0f * gameObjects[i].Scale, 0.6f, 120f);
                        all_e.add_score(150f);
                        all_e.se.play_se_bom(4);
                    }
                    // `i` is not advanced after removal, because `void_obj` has just moved the
                    // last active shot into index `i` and that shot still needs its update.
                    void_obj(i);

                }
            }
            // If `targetObjectCount` has been lowered below the active count, the surplus shots at
            // the end are dropped.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }


        /// <summary>
        /// Swaps slot `i` with the last active slot and shrinks the count by one, so the removed
        /// shot sits just past the active range.
        /// </summary>
        private void void_obj(int i)
        {
            enemy_02_shot_01_obj tob = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = tob;
        }
        //爆破
        private void set_bom(int i, int ht, Vector3 TP)//0で煙1で火
        {
            // Smoke (`ht` 0) and fire (`ht` 1) use the shot's colour at half alpha. The ht 1 light
            // burst uses the full colour times 1.5. `ht` 999 makes a spark halfway between the
            // shot and `TP`; for example, a shot at (0,0,0) and `TP` (4,2,0) give a spark at
            // (2,1,0).
            Vector4 bom_col = gameObjects[i].color;
            bom_col.W = 0.5f;
            if (ht == 0) all_e.bom_ef.set_obj(gameObjects[i].Position, 2, 1, bom_col);//白の煙
            if (ht == 1)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 2, 2, bom_col);//小爆発//火の玉だけ
                all_e.bom_ef_3.set_obj(gameObjects[i].Position, 15f, 3f, -0.12f, gameObjects[i].color * 1.5f); //拡散する光エフェクト
            }
            if (ht == 999)
            {
                Vector3 ds = TP - gameObjects[i].Position;
                ds = ds * 0.5f + gameObjects[i].Position;
                all_e.bom_ef_2.set_obj_2(ds, 1, 15f, new Vector2(1f, 1f), 0.1f, 0.05f, 0.8f, -0.02f, bom_col);
            }
        }


        //あたり判定（返り値ダメージ）  //ダメージは減らす
        public float hit_check_damage_sord(Vector3 P, Vector4 H, float D)
        {
            float ret = 0;
            for (int i = 0; i < gameObjectCount; i++)
            {
                // Each shot is treated as a segment that starts at its position and shrinks in
                // proportion to its remaining lifetime, so a shot with half its lifetime left has
                // half its hit length.
                float seme_size = gameObjects[i].hit_size.X * gameObjects[i].LifeTime / gameObjects[i].LifeTime_def;



                //  Vector3(0, 4, 0) をG_MatrixWで変換し運動ベクトルPをベクトルH=Cn-Wnで正射影し
                //その投射長さLが0～1の場合半径hit_sizeとする
                //当たり判定を求める。LはPからHの投射長さのLに該当（0～1がH上>0、１<がH下>0）
                Vector3 PP = new Vector3(0, seme_size, 0);
                PP = Vector3.Transform(PP, Matrix.CreateRotationZ(gameObjects[i].hit_size.Z));
                Vector3 W = PP;
                Vector3 V = P - gameObjects[i].Position;

                // `t` is the projection of the offset `V` onto the segment `W`, divided by the
                // squared segment length. For example, W = (0,3,0) and V = (1,1.5,0) give t =
                // 4.5/9 = 0.5. A zero-length segment gives 0/0 = NaN, which fails both
                // comparisons, so nothing is hit.
                float t = (W.X * V.X + W.Y * V.Y + W.Z * V.Z) / (W.X * W.X + W.Y * W.Y + W.Z * W.Z);

                if (t > 0.0f && t < 1.0f)//はしっこは当たらない
                {
                    Vector3 Q;
                    Q.X = t * W.X;
                    Q.Y = t * W.Y;
                    Q.Z = t * W.Z;
                    // The test compares the squared distance from the hitting point to its
                    // projection on the segment. Continuing the example, Q = (0,1.5,0) and the
                    // distance squared is 1, so a hit radius `H.X` of 1 passes because 1 < 1 +
                    // 0.5.
                    if ((V - Q).LengthSquared() < (H.X * H.X + 0.5f))
                    {
                        // An `H.W` other than 999 is treated as a blade strike: it makes a fire
                        // burst, shakes the camera when `H.W` < 100, and reduces the shot's
                        // lifetime and HP. A value of 999 only makes a spark.
                        if (H.W != 999)
                        {
                            set_bom(i, 1, P);//火星（剣用）
                            if (H.W < 100) eye.set_shake(0.5f, 0.8f);
                            gameObjects[i].LifeTime -= 10f;
                            gameObjects[i].HP -= D;
                        }
                        else
                        {
                            set_bom(i, 999, P);//火花（玉用）
                        }
                        // The shot's damage is counted for every overlap, including 999 hits where
                        // the shot survives. The method returns the total over all shots hit in
                        // one call.
                        ret += gameObjects[i].get_damage();
                        if (H.W != 999)
                        {
                            // A blade hit removes the shot at once. `i--` makes the loop re-test
                            // the shot that `void_obj` swapped into this index.
                            void_obj(i);
                            i--;
                        }
                    }

                }
            }
            if (ret > 0) return ret;
            else return 0;
        }

        //指定値の物体の情報をリターン
        //
        public int get_max()
        {
            return gameObjectCount;
        }
        /// <summary>
        /// For any `i` not above `gameObjectCount` this reads that array slot. A larger `i` returns
        /// zero.
        /// </summary>
        public Vector3 get_pos(int i)
        {
            Vector3 ret = Vector3.Zero;
            if (i <= gameObjectCount) ret = gameObjects[i].Position;
            return ret;
        }
        public Vector4 get_hit_size(int i)
        {
            if (i <= gameObjectCount) return gameObjects[i].get_hit_size();
            return Vector4.Zero;
        }
        public float get_damage(int i)
        {
            if (i <= gameObjectCount) return gameObjects[i].get_damage();
            return 0;
        }
        /// <summary>
        /// Damage is applied by lowering HP through `add_HP`. The shot's fate is left to its next
        /// update.
        /// </summary>
        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount) gameObjects[i].add_HP(-D);
        }


        public override void Draw(GameTime gameTime)
        {
            // No drawing work is done while no shots are active.
            if (gameObjectCount < 1)
            {
                return;
            }
            DrawGameObjects();
        }
        private void DrawGameObjects()
        {
            // The first pass draws each shot at 0.8 of its size with the current blend state. The
            // second pass draws it at full size with additive destination blending, and then the
            // blend is set back to `InverseSourceAlpha`.
            DrawGameObjectsWithShaderInstancing(0.8f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;//AlphaBlendでブレンドするためこれよりも前面ではなく背面になるので注意
        }
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // The parameter arrays grow to the part's batch limit so that every filled index
                // fits. They never shrink.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }
                Effect effect = part.Effect;

                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());
                // `offset` advances inside the inner loop, so each batch covers the next
                // `batchSize` shots. For example, 100 active shots with `MaxInstances` 60 draw as
                // batches of 60 and 40.
                for (int offset = 0; offset < gameObjectCount; )
                {
                    int batchSize = Math.Min(gameObjectCount - offset, part.MaxInstances);

                    for (int i = 0; i < batchSize; ++i)
                    {
                        instanceParam0[i].X = gameObjects[offset].Position.X;
                        instanceParam0[i].Y = gameObjects[offset].Position.Y;
                        instanceParam0[i].Z = gameObjects[offset].Position.Z;
                        // The scale packed into W shrinks with the remaining lifetime, matching
                        // the shrinking hit segment in `hit_check_damage_sord`.
                        instanceParam0[i].W = gameObjects[offset].Scale * scl * gameObjects[offset].LifeTime / gameObjects[offset].LifeTime_def;
                        instanceParam1[i].X = gameObjects[offset].RotateAxis.X;
                        instanceParam1[i].Y = gameObjects[offset].RotateAxis.Y;
                        instanceParam1[i].Z = gameObjects[offset].RotateAxis.Z;
                        instanceParam1[i].W = gameObjects[offset].Rotation;
                        instanceParam2[i].X = gameObjects[offset].color.X;
                        instanceParam2[i].Y = gameObjects[offset].color.Y;
                        instanceParam2[i].Z = gameObjects[offset].color.Z;
                        instanceParam2[i].W = gameObjects[offset].color.W;
                        ++offset;
                    }

                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    effect.CommitChanges();
                    // Only `batchSize` instances are drawn, so entries left over from a larger
                    // earlier batch are not drawn.
                    part.Draw(batchSize);
                }
                part.End();
            }
        }


        /// <summary>
        /// This overload always returns 0. Collision for these shots goes through
        /// `hit_check_damage_sord`.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H) { return 0; }

    }
}
