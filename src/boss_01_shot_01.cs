/*
 * Runs a pool of boss shots that belong to groups 0 to 29 and, once they have flown for a while,
 * are drawn into rotating rings around a centre set for each group. A caller spawns shots with
 * set_obj and keeps each group's centre and timer current with set_pos_ID and the ID timer
 * setters. After shots are lost, the caller can renumber a group with sort or sort_one.
 * UpdateGameObjects advances each shot, pulls older ones onto their ring slot, and turns destroyed
 * shots into explosions, items, score and chip debris. hit_check_damage resolves contact with an
 * outside body. Live shots sit in gameObjects[0..gameObjectCount), and each removal swaps the last
 * live shot into the freed slot, so slot order changes over time.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using InstancePipeline;

namespace jalvaNex
{
    class boss_01_shot_01 : Shot_base_enemy
    {
        /// <summary>
        /// Spawn cap copied into targetObjectCount; at 40 it is below MAX of 50, so the pool array
        /// has room for every shot set_obj may create.
        /// </summary>
        public const int InitialGameObjectCount = 40;

        protected const int MAX = 50;
        /// <summary>
        /// Number of shot groups; every per-ID array has this length, so any id passed in must be 0
        /// to 29 or the array access throws.
        /// </summary>
        protected const int ID_MAX = 30;

        private EYE_STATE eye;
        private Game this_game;

        private enemy_03_shot_01_obj[] gameObjects;
        // メモリ管理用
        private int gameObjectCount;

        /// <summary>
        /// Seeded from the constructor argument, so the same seed reproduces the same spin and
        /// debris values.
        /// </summary>
        System.Random rnd;

        Model mod;

        private int targetObjectCount = InitialGameObjectCount;
        /// <summary>
        /// Per-instance shader data: position plus scale, rotation axis plus angle, and colour. The
        /// draw code replaces these arrays with larger ones when a model part allows more than 50
        /// instances.
        /// </summary>
        private Vector4[] instanceParam0 = new Vector4[50];
        private Vector4[] instanceParam1 = new Vector4[50];
        private Vector4[] instanceParam2 = new Vector4[50];
        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        // 使用するインスタンス化されたモデル
        InstancedModel instancedModel;

        /// <summary>
        /// Frame counter that UpdateGameObjects cycles from 0 to 100.
        /// </summary>
        private int ef_timer;

        Chip_effect_01 chip;

        /// <summary>
        /// Destroyed shots drop items and add score only while this is positive.
        /// </summary>
        private float limit_timer;


        /// <summary>
        /// Ring centre for each group, written by set_pos_ID and read every update for shots that
        /// have settled into a ring.
        /// </summary>
        protected Vector3[] pos_ID = new Vector3[ID_MAX];
        protected Vector3[] roll_ID = new Vector3[ID_MAX];

        /// <summary>
        /// Next ordinal for each group. set_obj hands it to a new shot as its ID_count and then
        /// increments it, and the sort methods reset it to the group's live count.
        /// </summary>
        protected int[] shot_ID_count = new int[ID_MAX];
        /// <summary>
        /// Ring rotation for each group, in degrees. It advances by 2 every update and is wrapped
        /// back below 360.
        /// </summary>
        protected float[] ID_timer = new float[ID_MAX];


        /// <summary>
        /// Creates a chip debris component and registers it with the game so it updates and draws
        /// on its own; Dispose releases it along with this component.
        /// </summary>
        public boss_01_shot_01(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;

            all_e = AL;

            rnd = new System.Random(Random_Seed);


            for (int i = 0; i < ID_MAX; i++)
            {
                pos_ID[i] = Vector3.Zero;
                roll_ID[i] = Vector3.Zero;

                shot_ID_count[i] = 0;
                ID_timer[i] = 0;
            }   // eo (i)


            chip = new Chip_effect_01(game, E, Random_Seed);
            game.Components.Add(chip);

            // Draws after components with a lower DrawOrder, such as jiki_arm_04_shot_01 at 65.
            DrawOrder = 70;
        }

        protected override void Dispose(bool disposing)
        {
            chip.Dispose();

            base.Dispose(disposing);
        }   // eo Dispose()

        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST1/BOSS/shot/boss_01_shot_01");

            // バレットに使われるモデルをロードする
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST1/BOSS/shot/boss_01_shot_01_in");

            // The draw path depends on shader instancing, because it packs per-shot data into the
            // effect's ShaderInstanceParams arrays.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            // The pool array is created only here, so set_obj must not be called before content
            // loads.
            InitializeGameObjects();

        }   // eo LoadContent()

        private void InitializeGameObjects()
        {
            gameObjects = new enemy_03_shot_01_obj[MAX];

            gameObjectCount = 0;

        }   // eo InitializeGameObjects()

        public void set_obj(int id, Vector3 P, Vector3 r, float d)
        {
            // Shots stay in the XY plane, which matches the Z-free collision test.
            P.Z = 0;

            float loop = 1;

            // Both loops run exactly once, and the count check is repeated inside them; with the
            // pool at the target, the call does nothing.
            for (float i = 0; i < loop; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 s = new Vector3(0, 0.7f, 0);

                    // The starting angle includes the group's current ring rotation, so a new shot
                    // lines up with the ring that is already turning.
                    Vector4 add_ang = new Vector4(r.X, r.Y, r.Z + ID_timer[id], 0);

                    // This random draw still advances rnd even though the spin is zeroed next, so
                    // it shifts every later random value, such as debris angles, for a given seed.
                    Vector3 spin = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);

                    spin *= 0;

                    for (float s_loop = 0; s_loop < 1; s_loop++)
                    {
                        if (gameObjectCount < targetObjectCount)
                        {
                            // Each shot records its group and ordinal, and UpdateGameObjects later
                            // uses the ordinal to choose its ring and slot.
                            gameObjects[gameObjectCount++].set_obj(id, shot_ID_count[id], P, 100, 1.5f + d, 0, s, add_ang, spin, new Vector4(1.0f, 0.6f, 0.2f, 1));

                            // HP scales linearly with d, so d = 2 gives 100.
                            float HP = 50;
                            HP *= d;
                            gameObjects[gameObjectCount - 1].set_HP(HP);

                            // Damage grows with the square of d plus difficulty: d = 2 and
                            // get_dif() = 1 give 5 + 10 + 2.5 = 17.5.
                            float power = 5 + 2.5f * d * d + all_e.get_dif() * 2.5f;

                            gameObjects[gameObjectCount - 1].set_damage(power);
                            // Hit radius is 1.5 + 0.5d, so d = 2 gives 2.5.
                            gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(1.5f + d * 0.5f, 0, 0, 50350.8f));

                            // Consecutive spawns in a group get ordinals 0, 1, 2 and so on until a
                            // sort renumbers them.
                            shot_ID_count[id]++;
                        }
                    }
                }

            }

        }   // eo set_obj()

        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
        }

        /// <summary>
        /// The ring follows the new centre on the next update, so the caller must refresh it
        /// whenever the group's anchor moves.
        /// </summary>
        public void set_pos_ID(int id, Vector3 P, Vector3 R)
        {
            pos_ID[id] = P;
            roll_ID[id] = R;
        }

        public void void_shot_ID_count(int id)
        {
            shot_ID_count[id] = 0;
        }
        public void set_shot_ID_count(int id, int x)
        {
            shot_ID_count[id] = x;
        }
        /// <summary>
        /// The added amount stacks on the automatic 2 degrees per update, and the wrap in
        /// UpdateGameObjects subtracts 360 only once per update.
        /// </summary>
        public void add_ID_timer(int id, float add)
        {
            ID_timer[id] += add;
        }

        public void set_ID_timer(int id, float t)
        {
            ID_timer[id] = t;
        }



        /// <summary>
        /// Walks the live shots with a manual index. A live shot advances i; a dead one is swapped
        /// out, and the shot moved into slot i is handled next without advancing.
        /// </summary>
        protected override void UpdateGameObjects(float dt)
        {
            for (int i = 0; i < gameObjectCount; )
            {
                // object update, and alive check
                if (gameObjects[i].Update(1.5f, eye) == true)
                {
                    float a_t = gameObjects[i].action_timer;
                    int ID = gameObjects[i].ID;
                    int ID_count = gameObjects[i].ID_count;

                    // A shot whose action_timer has reached 20 stops flying freely and is pulled
                    // onto a ring slot.
                    if (a_t >= 20)
                    {
                        int type = 0;

                        // Ordinals 0 to 19 form the inner ring at radius 6 + 1.2 = 7.2; later
                        // ordinals form the outer ring at 6 + 2.4 = 8.4.
                        if (ID_count < 20)
                        {
                            type = 1;
                        }
                        else
                        {
                            type = 2;
                        }

                        Vector3 p_P = pos_ID[ID];

                        // Twenty slots spaced 18 degrees apart fill the circle. Ordinal 25, for
                        // example, lands in slot 5 of the outer ring at the ring angle plus 90
                        // degrees.
                        float ss = ((ID_count % 20) * 18);
                        Vector3 p_PP = new Vector3(0, 6 + type * 1.2f, 0);
                        p_PP = Vector3.Transform(p_PP, Matrix.CreateRotationZ(MathHelper.ToRadians(ID_timer[ID] + ss)));

                        // Pull strength ramps up with age. At a_t = 110, t_2 is 0.1 and the factor
                        // is 0.88; from a_t = 470 on, t_2 is capped at 0.5 and the factor at 0.48.
                        float t_2 = (a_t - 20) / 900;

                        if (t_2 > 0.5f)
                        {
                            t_2 = 0.5f;
                        }

                        // Scaling the offset from the slot point moves the shot a fixed fraction
                        // of the remaining gap each update; a factor of 0.88 closes 12 percent of
                        // it.
                        gameObjects[i].Position -= p_P + p_PP;
                        gameObjects[i].Position *= (0.98f - t_2);
                        gameObjects[i].Position += p_P + p_PP;


                        // The shot faces its slot angle, converted to radians, in both move_roll
                        // and RotateAxis.Z.
                        gameObjects[i].move_roll.Z = MathHelper.ToRadians(ID_timer[ID] + ss);
                        gameObjects[i].RotateAxis.Z = gameObjects[i].move_roll.Z;
                    }

                    // Every live shot, ringed or not, loses 1 percent of its velocity per update.
                    gameObjects[i].Velocity *= 0.99f;

                    // object alive, on next object
                    i++;
                }
                else
                {
                    // object die
                    if (gameObjects[i].HP < 0)
                    {
                        // Only shots that die with HP below 0 reach this code. Those ending with
                        // HP of 0 or more are removed without effects, item, score or sound.
                        set_bom(i, 0, Vector3.Zero);

                        if (limit_timer > 0)
                        {
                            // Shots of scale 3 or more drop item type 3 and smaller ones type 2;
                            // the score is 10 per unit of scale.
                            if (gameObjects[i].Scale >= 3)
                            {
                                all_e.item.set_obj(gameObjects[i].Position, 3, gameObjects[i].color * 1.25f, 0.5f * gameObjects[i].Scale, 0.6f, 120);
                            }
                            else
                            {
                                all_e.item.set_obj(gameObjects[i].Position, 2, gameObjects[i].color * 1.25f, 0.5f * gameObjects[i].Scale, 0.6f, 120);
                            }

                            all_e.add_score(10 * gameObjects[i].Scale);
                        }

                        all_e.se.play_se_bom(4);

                        // Debris count is 3 chips, or 5 for shots of scale 3 or more.
                        int loop = 3;

                        if (gameObjects[i].Scale >= 3)
                        {
                            loop = 5;
                        }

                        for (int j = 0; j < loop; j++)
                        {
                            // The random angle falls between 90 and 270 degrees.
                            float a = 180 + ((float)rnd.NextDouble() - 0.5f) * 180;
                            chip.set_obj(gameObjects[i].Position, 1, 20 + rnd.Next(0, 20), 2 + (float)rnd.NextDouble(), -0.05f, new Vector3(0, 0.2f + (float)rnd.NextDouble() * 0.2f, 0), new Vector4(0, 0, a, 0), gameObjects[i].color * 1.2f);
                        }
                    }

                    // Swap-remove; i is not advanced, so the shot moved into slot i is still
                    // updated in this same pass.
                    void_obj(i);
                }

            }   // eo (i)


            // 設定オブジェクト数を越えないように調整
            if (targetObjectCount < gameObjectCount)
            {
                // Trims any live shots above the target from the tail, with no effects.
                gameObjectCount = targetObjectCount;
            }


            for (int i = 0; i < ID_MAX; i++)
            {
                // Every group's rotation advances, even for groups with no shots, so all ring
                // angles stay in step with elapsed updates.
                ID_timer[i] += 2;

                if (ID_timer[i] > 360)
                {
                    ID_timer[i] -= 360;
                }
            }


            ef_timer++;

            if (ef_timer > 100)
            {
                ef_timer = 0;
            }


        }   // eo UpdateGameObjects()

        /// <summary>
        /// Constant-time removal: the last live shot moves into slot i, and the removed one parks
        /// just past the live range, where the next set_obj writes.
        /// </summary>
        private void void_obj(int i)
        {
            enemy_03_shot_01_obj o = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = o;

        }   // eo void_obj()

        /// <summary>
        /// Only sets HP to -1. Removal and the HP &lt; 0 effects happen in UpdateGameObjects once
        /// each shot's Update reports it dead.
        /// </summary>
        public void void_ID(int id)
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                if (gameObjects[i].ID == id)
                {
                    gameObjects[i].HP = -1;
                }
            }   // eo (i)
        }   // eo void_ID()


        /// <summary>
        /// Closes at most one gap in a group's ordinals. It counts the group's m live shots, sets
        /// the next ordinal to m, finds the lowest ordinal j below m that no shot holds, and shifts
        /// every higher ordinal down by one. Ordinals 0, 2, 4 become 0, 1, 3, and a second call
        /// gives 0, 1, 2.
        /// </summary>
        public void sort_one(int id)
        {
            int m = 0;

            for (int i = 0; i < gameObjectCount; i++)
            {
                if (gameObjects[i].ID == id)
                {
                    m++;
                }
            }


            shot_ID_count[id] = m;

            int j = 0;

            while (j < m)
            {
                if (loop(j, id) == true)
                {
                    j++;
                }
                else
                {
                    for (int i = 0; i < gameObjectCount; i++)
                    {
                        if (gameObjects[i].ID == id)
                        {
                            if (gameObjects[i].ID_count > j)
                            {
                                gameObjects[i].ID_count--;
                            }
                        }
                    }   // eo (i)

                    break;
                }



            }   // eo (j)

        }   // eo sort_one()


        /// <summary>
        /// Repeats the gap closing until ordinals 0 to m-1 are all present, rechecking the same j
        /// after each shift. Ordinals 0, 2, 4 become 0, 1, 3 and then 0, 1, 2 in one call. Unlike
        /// sort_one, it writes shot_ID_count only at the end.
        /// </summary>
        public void sort(int id)
        {
            int m = 0;

            for (int i = 0; i < gameObjectCount; i++)
            {
                if (gameObjects[i].ID == id)
                {
                    m++;
                }
            }


            int j = 0;

            while (j < m)
            {
                if (loop(j, id) == true)
                {
                    j++;
                }
                else
                {
                    for (int i = 0; i < gameObjectCount; i++)
                    {
                        if (gameObjects[i].ID == id)
                        {
                            if (gameObjects[i].ID_count > j)
                            {
                                gameObjects[i].ID_count--;
                            }
                        }
                    }   // eo (i)

                }



            }   // eo (j)

            shot_ID_count[id] = m;
        }   // eo sort()

        /// <summary>
        /// Linear scan for any live shot of group id holding ordinal n; the sorts call it once per
        /// ordinal checked.
        /// </summary>
        private bool loop(int n, int id)
        {

            for (int i = 0; i < gameObjectCount; i++)
            {
                if (gameObjects[i].ID == id)
                {
                    if (gameObjects[i].ID_count == n)
                    {
                        return true;
                    }
                }
            }   // eo (i)


            return false;
        }   // eo loop()


        /// <summary>
        /// Chooses the explosion by ht: 0 after a shot is destroyed, 1 when a shot is spent on
        /// contact, and 999 for an H.W 999 contact, drawn halfway between the shot and TP. Any
        /// other value draws nothing. Alpha is fixed at 0.5.
        /// </summary>
        private void set_bom(int i, int ht, Vector3 TP)
        {
            Vector4 col = gameObjects[i].color;
            col.W = 0.5f;

            if (ht == 0)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 4, 3, col);
            }

            if (ht == 1)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 8, 4, col);
            }

            if (ht == 999)
            {
                Vector3 mid_pos = TP - gameObjects[i].Position;
                mid_pos = mid_pos * 0.5f + gameObjects[i].Position;

                all_e.bom_ef_2.set_obj_2(mid_pos, 1, 15, new Vector2(1, 1), 0.1f, 0.05f, 0.8f, -0.02f, col);
            }
        }

        /// <summary>
        /// Sums get_damage over every shot overlapping a circle of radius H.X at P and returns the
        /// total, or 0 when nothing hits. H.W decides how each shot reacts, and D is the HP each
        /// affected shot loses.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            if (gameObjectCount == 0)
            {
                return 0;
            }
            float re = 0;

            for (int i = 0; i < gameObjectCount; i++)
            {
                Vector3 vec = gameObjects[i].Position - P;
                Vector2 vec2 = new Vector2(vec.X, vec.Y);

                // Compares the squared XY distance with the shot's get_hit_range() plus H.X
                // squared; Z plays no part.
                if (vec2.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                {
                    re += gameObjects[i].get_damage();

                    // When H.W is 999, the contact only spawns the midpoint effect; the shot keeps
                    // its HP and stays.
                    if (H.W != 999)
                    {
                        // Values of H.W below 100 also shake the camera.
                        if (H.W < 100)
                        {
                            eye.set_shake(0.5f, 0.8f);
                        }

                        float a = all_e.get_hit_type(0, H.W);

                        // Hit type 9 only takes HP and leaves the shot in place; any other type
                        // spends the shot.
                        if (a == 9)
                        {
                            gameObjects[i].HP -= D;
                        }
                        else
                        {
                            set_bom(i, 1, P);
                            gameObjects[i].HP -= D;
                            // Removed directly, so the shot gets none of the item, score and
                            // debris from UpdateGameObjects; i-- makes the loop test the shot
                            // swapped into slot i.
                            void_obj(i);
                            i--;
                        }

                    }
                    else
                    {
                        set_bom(i, 999, P);
                    }


                }



            }   // eo (i)


            // 設定オブジェクト数を越えないように調整
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

            // Totals that are not positive collapse to 0.
            if (re > 0.0f)
            {
                return re;
            }



            return 0;


        }   // eo

        /// <summary>
        /// Live count, which callers use as the exclusive upper bound for the index getters below.
        /// </summary>
        public int get_max()
        {
            return gameObjectCount;
        }

        public Vector3 get_pos(int i)
        {
            Vector3 re = Vector3.Zero;

            // Indices above the live count return zero.
            if (i <= gameObjectCount)
            {
                re = gameObjects[i].Position;
            }

            return re;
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
        /// Takes D from shot i's HP through add_HP; removal happens later in UpdateGameObjects.
        /// </summary>
        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                gameObjects[i].add_HP(-D);
            }
        }

        /// <summary>
        /// With an empty pool, nothing is drawn and no render state is changed.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {

            if (gameObjectCount < 1)
            {
                return;
            }

            // オブジェクトの描画
            DrawGameObjects();

        }   // eo Draw()
        /// <summary>
        /// Draws every shot twice: first at 0.8 scale with DestinationBlend SourceColor, then at
        /// full scale with DestinationBlend One, which adds onto what is behind. The blend is then
        /// reset to InverseSourceAlpha, so the next draw starts from that setting.
        /// </summary>
        private void DrawGameObjects()
        {
            // ステート設定（覚えておいて良い設定）
            GraphicsDevice.RenderState.DestinationBlend = Blend.SourceColor;
            DrawGameObjectsWithShaderInstancing(0.8f);


            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            {
                DrawGameObjectsWithShaderInstancing(1.0f);
            }
            // ステート設定（覚えておいて良い設定）
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

        }   // eo DrawGameObjects
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {

            // モデルパーツごとにエフェクトを取得して描画を行います。
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {

                //Vector4の配列が足りない場合
                if (instanceParam0.Length < part.MaxInstances)
                {
                    // Grows the arrays to the part's instance limit so SetValue passes a
                    // full-length array; they are never shrunk.
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }



                Effect effect = part.Effect;

                // カメラやライトのセットを行います
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());


                // Draws in batches of at most MaxInstances; with 40 shots and a limit of 30, one
                // call draws 30 and the next 10. Entries past the batch keep data from an earlier
                // batch, and part.Draw receives currentBatchSize as the count.
                for (int e = 0; e < gameObjectCount; )
                {
                    //一回で描画する限界の数は
                    //残りのオブジェクト数と、最大数のどちらか小さい方だよね。
                    int currentBatchSize = Math.Min(gameObjectCount - e, part.MaxInstances);

                    //シェーダーに渡す配列に、ひとつずつ値をセットしていく。
                    for (int i = 0; i < currentBatchSize; )
                    {
                        instanceParam0[i].X = gameObjects[e].Position.X;
                        instanceParam0[i].Y = gameObjects[e].Position.Y;
                        instanceParam0[i].Z = gameObjects[e].Position.Z;
                        // W carries the shot's scale times the factor for this pass.
                        instanceParam0[i].W = gameObjects[e].Scale * scl;

                        instanceParam1[i].X = gameObjects[e].RotateAxis.X;
                        instanceParam1[i].Y = gameObjects[e].RotateAxis.Y;
                        instanceParam1[i].Z = gameObjects[e].RotateAxis.Z;
                        instanceParam1[i].W = gameObjects[e].Rotation;

                        instanceParam2[i].X = gameObjects[e].color.X;
                        instanceParam2[i].Y = gameObjects[e].color.Y;
                        instanceParam2[i].Z = gameObjects[e].color.Z;
                        instanceParam2[i].W = gameObjects[e].color.W;

                        i++;
                        e++;
                    }

                    // シェーダーに値を渡すためにSetValue(Vector4[])
                    // インスタンシングに使うデータ配列をセットします。
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);

                    // Pushes the new arrays to the effect before this batch's draw call.
                    effect.CommitChanges();

                    part.Draw(currentBatchSize);
                }


                part.End();
            }


        }   // eo DrawGameObjectsWithShaderInstancing()

        /// <summary>
        /// Stub that always reports 0; hit_check_damage performs the actual contact test.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }

    }   // eo class boss_01_shot_01
}
