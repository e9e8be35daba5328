/*
 * Manages a pooled set of up to 1200 boss shots that are spawned one per call, updated and removed
 * each frame, tested against a blade-like hit segment, and drawn in two shader-instanced passes.
 * set_obj fills the next free slot at the end of the live range, and UpdateGameObjects keeps the
 * live shots packed at the front of the array by swapping dead ones to the back. A shot that dies
 * with negative HP while limit_timer is not negative triggers an explosion, an item drop, score
 * and a sound. hit_check_damage_sord reads the sord_vector that UpdateGameObjects stores, so shots
 * are only hittable after at least one update.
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
    /// <summary>
    /// Pool of boss shots; the first gameObjectCount entries of gameObjects are the live shots, and
    /// everything past that index is free or recycled.
    /// </summary>
    class boss_05_shot_05_shot : Shot_base_enemy
    {

        /// <summary>
        /// Spawn cap used through targetObjectCount; the array itself is ten slots larger (MAX =
        /// 1210).
        /// </summary>
        public const int InitialGameObjectCount = 1200;
        protected const int MAX = InitialGameObjectCount + 10;


        private EYE_STATE eye;
        private Game this_game;

        /// <summary>
        /// Created in InitializeGameObjects during LoadContent, so set_obj must not be called
        /// before content has loaded.
        /// </summary>
        private enemy_02_shot_01_obj[] gameObjects;
        private int gameObjectCount;
        private int targetObjectCount = InitialGameObjectCount;

        System.Random rnd;

        Model mod;

        InstancedModel instancedModel;
        /// <summary>
        /// Per-batch shader parameters; they start at 50 entries and are replaced with larger
        /// arrays when a model part allows more instances per draw call.
        /// </summary>
        private Vector4[] instanceParam0 = new Vector4[50];
        private Vector4[] instanceParam1 = new Vector4[50];
        private Vector4[] instanceParam2 = new Vector4[50];

        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        /// <summary>
        /// Counts from 1 to 100 and wraps to 0 on each update; nothing else in this class reads it.
        /// </summary>
        int ef_timer;

        enemy_02_shot_01_effect effect;

        /// <summary>
        /// Compared only in UpdateGameObjects, where a negative value suppresses the explosion,
        /// item drop, score and sound for shots that die with negative HP.
        /// </summary>
        float limit_timer;//消滅までの時間

        public boss_05_shot_05_shot(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;

            eye = E;
            all_e = AL;
            rnd = new System.Random(Random_Seed);

            // Companion effect component that is registered with the game's component list here
            // and disposed together with this object.
            effect = new enemy_02_shot_01_effect(game, E, AL, Random_Seed);
            game.Components.Add(effect);

            // Draw order 70 places these shots relative to other drawable components such as the
            // stage map, which uses 20.
            this.DrawOrder = 70;
        }

        protected override void Dispose(bool disposing)
        {
            effect.Dispose();
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST6/BOSS/s5/shot05");

            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST6/BOSS/s5/shot05_in");
            // Selects shader instancing so that DrawGameObjectsWithShaderInstancing can send
            // per-instance data through the ShaderInstanceParams arrays.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);


            // Allocates the pool and resets the live count to zero, so reloading content discards
            // every active shot.
            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            // 配列を作成
            gameObjects = new enemy_02_shot_01_obj[MAX];
            gameObjectCount = 0;
        }

        /// <summary>
        /// 弾の発射
        /// </summary>
        /// <param name="P">発射場所</param>
        /// <param name="r">発射の向き</param>
        /// <param name="d">弾の強さ（１で基本の通常弾の強さ）</param>
        /// <param name="s">飛ばす範囲</param>
        public void set_obj(Vector3 P, Vector3 r, float d, float s)
        {
            // Flattens the spawn point onto the Z = 0 play plane, which the 2D rotation and hit
            // tests in this class assume.
            P.Z = 0;

            // Both this loop and the inner one run exactly once (i = 1 then 0, num = 0 then 1), so
            // each call spawns at most one shot and spawns none once the cap is reached.
            for (float i = 1.0f; i > 0.0f; i -= 1.0f)
            {
                // 最大数を超えるときは抜ける
                if (gameObjectCount >= targetObjectCount) break;

                // ve is a zero vector, so the velocity passed as ve * s is always zero whatever s
                // is.
                Vector3 ve = new Vector3(0, 0, 0);
                Vector4 ro = new Vector4(r.X, r.Y, r.Z, 0);

                // Random Z spin is in the range [-0.5, 0.5) scaled by 10, so [-5, 5).
                Vector3 ro2 = new Vector3(0,0,(float)rnd.NextDouble() - 0.5f);
                ro2 *= 10;

                for (float num = 0; num < 1; num++)
                {
                    // 最大数を超えるときは抜ける
                    if (gameObjectCount >= targetObjectCount) break;

                    gameObjects[gameObjectCount++].set_obj(
                        P,
                        2.0f,
                        d,
                        0.0f,
                        ve * s, ro, ro2, new Vector4(1.5f, 0.6f, 0.2f, 1f));

                    // Hit points grow with shot strength and difficulty; for example d = 1 and
                    // get_dif() = 2 give 30 + 30 = 60.
                    float h = 30.0f * d + all_e.get_dif() * 15;

                    gameObjects[gameObjectCount - 1].set_HP(h);


                    // Damage dealt by the shot also grows with difficulty; get_dif() = 0 gives 0.5
                    // and get_dif() = 2 gives 1.5.
                    float a = 0.5f + all_e.get_dif() * 0.5f;
                    gameObjects[gameObjectCount - 1].set_damage(a);

                    float s1 = gameObjects[gameObjectCount - 1].Scale;
                    s1 *= 1;

                    // Hit size stores the scale, half the scale, the spawn direction's Z component
                    // and a fixed fourth value; UpdateGameObjects later overwrites Z with the
                    // shot's current angle.
                    gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(s1, s1 * 0.5f, ro.Z, 50390.99f));
                }
            }
        }

        protected override void UpdateGameObjects(float dt)
        {
            // Wraps the counter from 101 back to 0.
            ef_timer++;
            if (ef_timer > 100)
            {
                ef_timer = 0;
            }

            int i = 0;
            while (i < gameObjectCount)
            {
                // Update_mini returns true while the shot stays alive, so only then is the index
                // advanced; a removed shot is replaced by the last live one, and that shot is
                // checked at the same index.
                if (gameObjects[i].Update_mini(1.1f, eye))
                {
                    // The normalized Z roll becomes both the drawn rotation axis Z and the hit
                    // angle, so what is drawn and what is hittable stay in step.
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(gameObjects[i].move_roll.Z);
                    gameObjects[i].hit_size.Z = gameObjects[i].RotateAxis.Z;

                    // 消滅していないときのみ
                    Vector3 v = new Vector3(0, gameObjects[i].Scale, 0);
                    // Rotates (0, Scale, 0) about Z by the shot's angle; with Scale 10 and an
                    // angle of pi/2 radians this gives roughly (-10, 0, 0), the segment from
                    // Position that hit_check_damage_sord tests.
                    v = Vector3.Transform(v, Matrix.CreateRotationZ(gameObjects[i].hit_size.Z));
                    gameObjects[i].sord_vector = v;

                    ++i;
                }
                else
                {
                    // Rewards are given only for shots that ran out of HP while limit_timer is
                    // zero or above; shots that expire any other way are removed silently.
                    if (limit_timer >= 0 && gameObjects[i].HP < 0)
                    {
                        set_bom(i, 0, Vector3.Zero);
                        all_e.item.set_obj(gameObjects[i].Position, 2, gameObjects[i].color, 2.0f, 0.6f, 120);
                        all_e.add_score(150);

                        all_e.se.play_se_bom(4);
                    }
                    // 消滅しているときは一番最後尾の弾と入れ替え
                    void_obj(i);
                }
            }
            // Trims the live count if the target cap was lowered below it.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        /// <summary>
        /// Swap-remove: the dead shot moves to the last live slot and the count drops by one, which
        /// keeps the live range packed but does not keep spawn order.
        /// </summary>
        private void void_obj(int i)
        {
            enemy_02_shot_01_obj tmp = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = tmp;
        }

        /// <summary>
        /// Spawns the explosion effect for shot i; ht picks the style, and only ht 0 is used within
        /// this class, while 999 places a burst halfway between the shot and TP.
        /// </summary>
        private void set_bom(int i, int ht, Vector3 TP)
        {
            Vector4 c = gameObjects[i].color;

            c.W = 0.5f;

            // The explosion uses the shot's color with alpha forced to 0.5.
            if (ht == 0) all_e.bom_ef.set_obj(gameObjects[i].Position, 2, 1, c);
            if (ht == 1)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 2, 2, c);
                all_e.bom_ef_3.set_obj(gameObjects[i].Position, 15.0f, 3.0f, -0.12f, gameObjects[i].color * 1.5f);
            }

            if (ht == 999)
            {
                Vector3 v = TP - gameObjects[i].Position;
                v = v * 0.5f + gameObjects[i].Position;

                all_e.bom_ef_2.set_obj_2(
                        v,
                        1,
                        15,
                        new Vector2(1, 1),
                        0.1f, 0.05f, 0.8f, -0.02f, c);
            }
        }

        /// <summary>
        /// Sums the damage of every shot whose blade segment passes near point P, using H.X as the
        /// hit radius and H.W as a value forwarded to get_hit_type, and spawns a spark for each
        /// hit.
        /// </summary>
        public float hit_check_damage_sord(Vector3 P, Vector4 H, float D)
        {
            float d = 0;

            for (int i = 0; i < gameObjectCount; i++)
            {
                if (gameObjects[i].LifeTime >= 0)
                {
                    Vector3 v = gameObjects[i].sord_vector;

                    Vector3 a = P - gameObjects[i].Position;


                    // t is where P projects onto the segment Position to Position + v; for example
                    // v = (0, 10, 0) and a = (1, 5, 0) give t = 50 / 100 = 0.5.
                    float t = (v.X * a.X + v.Y * a.Y + v.Z * a.Z) / (v.X * v.X + v.Y * v.Y + v.Z * v.Z);

                    // Only projections strictly inside the segment count, so points beyond either
                    // end miss; a zero-length sord_vector makes t NaN or infinite, and then this
                    // test fails.
                    if (t > 0 && t < 1)
                    {
                        Vector3 dr;

                        dr.X = t * v.X;
                        dr.Y = t * v.Y;
                        dr.Z = t * v.Z;



                        // Perpendicular distance test: in the example above, a - dr = (1, 0, 0)
                        // has a squared length of 1, which is below H.X * H.X + 1 for any nonzero
                        // H.X.
                        if ((a - dr).LengthSquared() < H.X * H.X + 1)
                        {

                            d += gameObjects[i].damage;

                            float bom_dr = H.W;

                            all_e.get_hit_type(0, bom_dr);


                            // Half the offset from the nearest point on the segment toward P, so
                            // the spark appears midway between the blade and P.
                            Vector3 tmp = P - (gameObjects[i].Position + v * t);
                            tmp *= 0.5f;

                            // Random spread of plus or minus 22.5 degrees, added to the shot's
                            // roll converted to degrees, for the spark's rotation.
                            float da = ((float)rnd.NextDouble() - 0.5f) * 45;

                            // This loop runs once, so each hit spawns one spark whose size is
                            // between 2 and 4 and shrinks by 8% of that size per step.
                            for (float n = 0; n < 1; n++)
                            {


                                float ss = (2.0f + (float)rnd.NextDouble() * 2) * 1.0f;

                                all_e.light_01.set_obj(gameObjects[i].Position + v * t + tmp, 1,
                                    new Vector3(0, 0.35f, 0),
                                    new Vector3(0, 0, da + MathHelper.ToDegrees(gameObjects[i].move_roll.Z)),
                                    Vector3.Zero,
                                    ss,
                                    -ss * 0.08f, new Vector4(1, 0.4f, 0.15f, 0.2f));
                            }
                        }
                    }
                }
            }

            // A total of zero or less is reported as 0.
            if (d > 0)
            {
                return d;
            }

            return 0;
        }

        /// <summary>
        /// Sets every live shot's HP to -1; if Update_mini then ends those shots, the HP &lt; 0
        /// branch in UpdateGameObjects applies to them.
        /// </summary>
        public void void_shot()
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                gameObjects[i].HP = -1;
            }
        }


        /// <summary>
        /// A negative value turns off the death rewards in UpdateGameObjects.
        /// </summary>
        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
        }



        /// <summary>
        /// Returns the current live count, which callers use as the loop bound for the indexed
        /// accessors below.
        /// </summary>
        public int get_max() { return gameObjectCount; }

        /// <summary>
        /// An index larger than the live count returns Vector3.Zero instead of reading the array.
        /// </summary>
        public Vector3 get_pos(int i)
        {
            if (i <= gameObjectCount)
            {
                return gameObjects[i].Position;
            }
            return Vector3.Zero;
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
            return 0.0f;
        }

        /// <summary>
        /// Applies damage by lowering HP through add_HP with the negated amount.
        /// </summary>
        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                gameObjects[i].add_HP(-D);
            }
        }

        // 描画
        public override void Draw(GameTime gameTime)
        {
            // Nothing is drawn and no render state is touched when the pool is empty.
            if (gameObjectCount < 1) return;

            DrawGameObjects();
        }

        // オブジェクトを描画
        private void DrawGameObjects()
        {
            // First pass at 90% scale with the current blend state, then a second pass at full
            // scale with additive destination blending, which is reset to InverseSourceAlpha
            // afterwards.
            DrawGameObjectsWithShaderInstancing(0.9f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1.0f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        // インスタンスを使用して、描画を行います。
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            // シェーダの「インスタンシング」テクニックと
            // シェーダ内の静的インスタンス パラメータを使用して
            // インスタンス化されているモデルを描画します。
            // モデルのすべての部分に対して下記の処理を行う必要があります。
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // インスタンス化されたメッシュ部分上のシェーダの「インスタンシング」テクニックと
                // シェーダグローバールからパラメータ（NumObjects, ObjectInstanceShaderParams）を設定する処理を開始します。
                if (instanceParam0.Length < part.MaxInstances)
                {
                    // All three arrays are replaced together so each one can hold a full batch for
                    // this part.
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }

                Effect effect = part.Effect;

                // Begins the part with the shared camera from eye; End must follow after all
                // batches are drawn.
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                // 配置しているすべての宇宙塵を、
                // 1 つのドローコールで描画できる数に分け、
                // 描画を開始します。
                int j = 0;
                // Live shots are sent in batches of at most MaxInstances; 120 shots with
                // MaxInstances 50 take three draws of 50, 50 and 20, and j carries on across
                // batches.
                while (j < gameObjectCount)
                {
                    // 今回の描画で配置する宇宙塵の数。
                    int instanceCount = Math.Min(gameObjectCount - j, part.MaxInstances);

                    // 配置する宇宙塵のデータを設定します。
                    for (int i = 0; i < instanceCount; i++)
                    {
                        this.instanceParam0[i].X = gameObjects[j].Position.X;
                        this.instanceParam0[i].Y = gameObjects[j].Position.Y;
                        this.instanceParam0[i].Z = gameObjects[j].Position.Z;
                        // Size fades with remaining life; Scale 2, scl 0.9 and LifeTime 50 of a
                        // default 100 give 2 * 0.9 * 0.5 = 0.9.
                        this.instanceParam0[i].W = gameObjects[j].Scale * scl * gameObjects[j].LifeTime / gameObjects[j].LifeTime_def;


                        this.instanceParam1[i].X = gameObjects[j].RotateAxis.X;
                        this.instanceParam1[i].Y = gameObjects[j].RotateAxis.Y;
                        this.instanceParam1[i].Z = gameObjects[j].RotateAxis.Z;
                        this.instanceParam1[i].W = gameObjects[j].Rotation;

                        this.instanceParam2[i].X = gameObjects[j].color.X;
                        this.instanceParam2[i].Y = gameObjects[j].color.Y;
                        this.instanceParam2[i].Z = gameObjects[j].color.Z;
                        this.instanceParam2[i].W = gameObjects[j].color.W;

                        ++j;

                    }

                    // インスタンシング描画のためのデータをパスへと送ります。
                    effect.Parameters["ShaderInstanceParams0"].SetValue(
                        this.instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(
                        this.instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(
                        this.instanceParam2);
                    // Commits the new parameter arrays before the draw; entries past instanceCount
                    // hold old data but are not drawn because only instanceCount instances are
                    // requested.
                    effect.CommitChanges();

                    // 宇宙塵を描画します。
                    part.Draw(instanceCount);
                }
                part.End();
            }
        }



        /// <summary>
        /// This point-based hit test always reports no damage here; collision goes through
        /// hit_check_damage_sord.
        /// </summary>
        virtual public float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }

    }
}
