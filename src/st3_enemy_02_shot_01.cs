/*
 * Keeps a pool of enemy bullets grouped into 30 numbered formations, each with an anchor position,
 * roll and timer that the caller sets. set_obj spawns bullets that carry a per-ID sequence number.
 * UpdateGameObjects pulls each bullet into a ring slot around its formation's anchor until shot_ID
 * switches it to straight flight along the formation's roll. hit_check_damage and the index
 * accessors let other code test and damage bullets, and dead bullets leave explosions, an item,
 * score and chips through the shared effect hub. LoadContent must run before any spawning, because
 * it creates the pool, and each frame draws every live bullet twice with shader instancing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using InstancePipeline;
using System;
using System.Linq;

namespace jalvaNex
{
    class st3_enemy_02_shot_01 : Shot_base_enemy
    {
        /// <summary>
        /// Default for targetObjectCount, the cap on live bullets. It is ten below MAX, so set_obj
        /// never fills the last ten slots of the array.
        /// </summary>
        public const int InitialGameObjectCount = 600;
        protected const int MAX = 610;
        /// <summary>
        /// Number of formation IDs; every id passed to the public methods indexes the per-ID arrays
        /// below, so it must lie in 0..29.
        /// </summary>
        protected const int ID_MAX = 30;

        private EYE_STATE eye;
        private Game this_game;
        /// <summary>
        /// Live bullets occupy indices 0..gameObjectCount-1. Removal swaps the last live entry into
        /// the freed index, so the order of bullets is not preserved.
        /// </summary>
        private enemy_03_shot_01_obj[] gameObjects;
        private int gameObjectCount;
        private Random rnd;

        private Model mod;
        private InstancedModel instancedModel;
        private int targetObjectCount = InitialGameObjectCount;
        /// <summary>
        /// Upload buffers for the instancing shader; DrawGameObjectsWithShaderInstancing grows them
        /// to a model part's MaxInstances when that is larger than 50.
        /// </summary>
        private Vector4[] instanceParam0 = new Vector4[50];
        private Vector4[] instanceParam1 = new Vector4[50];
        private Vector4[] instanceParam2 = new Vector4[50];
        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        protected Vector3[] pos_ID = new Vector3[ID_MAX];//登録ポジション
        protected Vector3[] roll_ID = new Vector3[ID_MAX];//登録ロール
        protected int[] shot_ID_count = new int[ID_MAX];//登録してあるパーツの数
        protected float[] ID_timer = new float[ID_MAX];//IDごとのタイマ

        private int ef_timer;

        //Other
        private Chip_effect_01 chip;

        /// <summary>
        /// The Random is seeded from Random_Seed, so the same seed gives the same death-chip
        /// spread. The chip effect is registered as a separate game component, and this component's
        /// Dispose disposes it.
        /// </summary>
        public st3_enemy_02_shot_01(Game game, EYE_STATE E, All_effect AL, int Random_Seed) : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new Random(Random_Seed);

            for (int i = 0; i < ID_MAX; i++)
            {
                pos_ID[i] = Vector3.Zero;
                roll_ID[i] = Vector3.Zero;
                shot_ID_count[i] = 0;
                ID_timer[i] = 0;
            }

            chip = new Chip_effect_01(game, E, Random_Seed);
            game.Components.Add(chip);

            // Draw order 70 places these bullets relative to the other DrawableGameComponents.
            DrawOrder = 70;
        }

        override protected void Dispose(bool disposing)
        {
            chip.Dispose();
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST1/e03s/enemy_03_shot");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST1/e03s/enemy_03_shot_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            // The pool is created here and not in the constructor, so reloading content also
            // empties every live bullet.
            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            gameObjects = new enemy_03_shot_01_obj[MAX];
            gameObjectCount = 0;
        }

        /// <summary>
        /// Spawns one bullet for formation id, whose slot number is that id's current
        /// shot_ID_count; d scales the speed term (2 + d), HP (600 * d) and hit radius (2 + d *
        /// 0.25). Example: d = 1 gives HP 600 and radius 2.25. Nothing spawns once 600 bullets are
        /// live.
        /// </summary>
        public void set_obj(int id, Vector3 P, Vector3 r, float d)//ID指定パターン 難易度指定
        {
            // Bullets always start in the Z = 0 plane; hit_check_damage also compares only X and
            // Y.
            P.Z = 0;
            float count_max = 1;
            for (float j = 0; j < count_max; j++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 ACC = new Vector3(0, -0.4f, 0);
                    Vector4 rot = new Vector4(r.X, r.Y, r.Z, 0);
                    Vector3 spin = new Vector3(0, 0, ((float)rnd.NextDouble() - 0.5f));
                    // The spin is multiplied by zero, so new bullets never spin, although one
                    // random draw is still used up.
                    spin *= 0;
                    for (float i = 0; i < 1; i++)
                    {
                        if (gameObjectCount < targetObjectCount)
                        {
                            gameObjects[gameObjectCount++].set_obj(id, shot_ID_count[id], P, 100, 2 + d  , 0, ACC, rot, spin, new Vector4(0.8f, 0.4f, 0.2f, 1));
                            float hp = 600 * d;
                            gameObjects[gameObjectCount - 1].set_HP(hp);
                            // Contact damage grows with the difficulty value: 2.5 at difficulty 0,
                            // 4.5 at difficulty 1.
                            float da = 2.5f + all_e.get_dif() * 2;
                            gameObjects[gameObjectCount - 1].set_damage(da);
                            gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(2 + d * 0.25f, 0, 0, 51095.99f));
                            // The next bullet of this id takes the next slot, so ring placement
                            // depends on the order in which bullets are spawned.
                            shot_ID_count[id]++;
                        }
                    }
                }
            }
        }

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
        public void add_ID_timer(int id, float add)
        {
            ID_timer[id] += add;
        }
        public void set_ID_timer(int id, float t)//任意のタイマに数字を入れる
        {
            ID_timer[id] = t;
        }
        /// <summary>
        /// dt is not read. Each bullet's own Update gets a fixed step of 1.5 and returns false when
        /// the bullet should leave the pool. i only advances for kept bullets, because removal
        /// moves an unvisited bullet into index i.
        /// </summary>
        protected override void UpdateGameObjects(float dt)
        {
            for (int i = 0; i < gameObjectCount;)
            {
                if (gameObjects[i].Update(1.5f, eye) == true)
                {
                    //IDで動きの差別化
                    float t = gameObjects[i].action_timer;
                    int id = gameObjects[i].ID;
                    int count = gameObjects[i].ID_count;
                    // Below action_timer 20 this method leaves the bullet to its own Update. From
                    // 20 to 4999 it is drawn into formation, and from 5000 (set by shot_ID) it
                    // flies out.
                    if (t >= 20)
                    {
                        if (t < 5000)
                        {

                            int ring_num = 0;
                            // Slot 0 is the centre, slots 1–20 form ring 1, 21–40 ring 2, and 41
                            // and above ring 3.
                            if (count == 0)
                            {
                                ring_num = 0;
                            }
                            else if (count < 21)
                            {
                                ring_num = 1;
                            }
                            else if (count < 21 + 20)
                            {
                                ring_num = 2;
                            }
                            else
                            {
                                ring_num = 3;
                            }

                            Vector3 pos = pos_ID[id];
                            // With the extra 2 from reverse, the ring centre sits 12 − 2 ×
                            // ring_num above the anchor: 12 for ring 0 and 6 for ring 3. The
                            // offset is then turned by the roll's Z, taken directly as radians.
                            Vector3 pos_add = new Vector3(0, 10 - 2 * ring_num, 0);

                            Vector3 reverse = new Vector3(0, 2, 0);
                            pos_add += reverse;

                            //ロールも追加
                            pos_add = Vector3.Transform(pos_add, Matrix.CreateRotationZ(roll_ID[id].Z));

                            // Each slot is 36° from the previous one, but 20 slots span 720°, so
                            // slots k and k+10 of the same ring share an angle. For example, slots
                            // 1 and 11 both sit at 36°.
                            float count_to_t = (count % 20) * 36;

                            float ring_gap = 0.25f * 2;
                            if (all_e.get_hard() == 1)
                            {
                                ring_gap *= 2.5f;
                            }

                            // Ring radius is ring_num times 0.5, or 1.25 on hard. Ring 3 sits 1.5 or
                            // 3.75 from the ring centre.
                            Vector3 pos_add2 = new Vector3(0, ring_num * ring_gap, 0);
                            // The whole ring spins 2° per update through ID_timer, which wraps
                            // after 360, so the angle runs from 0 to 720° and restarts at 0.
                            pos_add2 = Vector3.Transform(pos_add2, Matrix.CreateRotationZ(MathHelper.ToRadians(ID_timer[id] * 2 + count_to_t)));



                            //位置をジワジワと合わせて回転も合わせて前進
                            float change_roll = (t - 20) / 1200;
                            if (change_roll > 0.8f)
                            {
                                change_roll = 0.8f;
                            }
                            // Shifting to slot-relative coordinates, scaling, and shifting back
                            // moves the bullet a fixed fraction of the way to its slot each
                            // update.
                            gameObjects[i].Position -= pos + pos_add + pos_add2;
                            gameObjects[i].Position *= 0.98f - change_roll;
                            gameObjects[i].Position += pos + pos_add + pos_add2;

                            // The formation roll is stored so that the flight branch can later
                            // steer by move_roll.
                            gameObjects[i].move_roll = roll_ID[id];
                            gameObjects[i].RotateAxis.Z = roll_ID[id].Z;
                        }
                        else
                        {
                            // The same shift, scale and shift-back eases the stored velocity 1.5%
                            // per update toward (0, 1.4, 0). Only the position step is rotated by
                            // move_roll.Z, so the stored velocity stays in the formation's own
                            // frame.
                            gameObjects[i].Velocity -= new Vector3(0, 1.4f, 0);
                            gameObjects[i].Velocity *= 0.985f;
                            gameObjects[i].Velocity += new Vector3(0, 1.4f, 0);
                            Vector3 velocity = gameObjects[i].Velocity;
                            velocity = Vector3.Transform(velocity, Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));
                            gameObjects[i].Position += velocity;
                        }
                    }

                    i++;
                }
                else
                {
                    //死亡時の処理
                    if (gameObjects[i].HP < 0)
                    {
                        set_bom(i, 0, Vector3.Zero);

                        for (int j = 0; j < 1; j++)
                        {
                            all_e.item.set_obj(gameObjects[i].Position, 2, gameObjects[i].color*2, 0.6f * gameObjects[i].Scale, 0.6f, 120);
                        }
                        all_e.add_score(20);
                        all_e.se.play_se_bom(4);

                        for (int AC = 0; AC < 1; AC++)
                        {
                            // The chip heading is 180° ± 90°, picked at random.
                            float dh = 180 + ((float)rnd.NextDouble() - 0.5f) * 180;
                            chip.set_obj(gameObjects[i].Position, 1, 20 + rnd.Next(0, 20), 2.5f + (float)rnd.NextDouble(), -0.05f, new Vector3(0, 0.25f + (float)rnd.NextDouble() * 0.25f, 0), new Vector4(0, 0, dh, 0), gameObjects[i].color*2);
                        }
                    }

                    // No i++ here: void_obj moves the last live bullet into index i, and the loop
                    // must still update it.
                    void_obj(i);

                }
            }
            // Lowering targetObjectCount drops the bullets beyond the new cap without any death
            // effects.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }


            //各IDのタイマの管理
            for (int i = 0; i < ID_MAX; i++)
            {
                // The per-ID timers tick once per update even for formations with no bullets, and
                // they run 0..360 before wrapping.
                ID_timer[i] += 1;
                if (ID_timer[i] > 360)
                {
                    ID_timer[i] = 0;
                }
            }

            //エフェクト用
            ef_timer++;
            if (ef_timer > 100)
            {
                ef_timer = 0;
            }
        }

        /// <summary>
        /// Swap-with-last removal: it costs O(1) and keeps the live range contiguous, and the
        /// removed object is parked just past gameObjectCount.
        /// </summary>
        private void void_obj(int i)//i番目の弾を消去
        {
            enemy_03_shot_01_obj tempGameObject;
            tempGameObject = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = tempGameObject;

        }

        /// <summary>
        /// Only sets HP to -1. Removal still happens in UpdateGameObjects, whose death effects run
        /// for any removed bullet with negative HP.
        /// </summary>
        public void void_ID(int id)//ID指定一括消去
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                if (gameObjects[i].ID == id)
                {
                    gameObjects[i].HP = -1;
                }
            }
        }
        /// <summary>
        /// Setting action_timer to 5000 moves every bullet of this formation into the flight branch
        /// of UpdateGameObjects on the next update.
        /// </summary>
        public void shot_ID(int id)//ID指定で射撃開始
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                if (gameObjects[i].ID == id)
                {
                    gameObjects[i].action_timer = 5000;
                }
            }
        }
        /// <summary>
        /// Counts the id's bullets into shot_ID_count, then closes only the first missing slot
        /// number. Example: slots {0, 2, 3} have slot 1 missing, so they become {0, 1, 2}. It
        /// returns the count whether or not a gap was found.
        /// </summary>
        public int sort_one(int id)
        {
            //指定ID指定の弾を一カウントしてゼロから連番を割り振らせる
            //弾を消したと同時に
            int num = 0;
            for (int j = 0; j < gameObjectCount; j++)
            {
                if (gameObjects[j].ID == id)
                {
                    num++;
                }
            }
            shot_ID_count[id] = num;

            for (int i = 0; i < num; i++)
            {
                if (loop(i, id) == false)
                {
                    for (int j = 0; j < gameObjectCount; j++)
                    {
                        if (gameObjects[j].ID == id)
                        {
                            if (gameObjects[j].ID_count > i)//消した番号より大きい数字を1つ小さくする
                            {
                                gameObjects[j].ID_count--;
                            }
                        }
                    }
                    return num;
                }
            }
            return num;
        }

        /// <summary>
        /// Closes every gap in the id's slot numbers. After a shift the same i is tested again,
        /// because the renumbered bullets may still leave it empty. Example: {0, 3, 5} becomes {0,
        /// 2, 4}, then {0, 1, 3}, then {0, 1, 2}.
        /// </summary>
        public void sort(int id)
        {
            //指定ID指定の弾を一カウントしてゼロから連番を割り振らせる
            //弾を消したと同時に
            int num = 0;
            for (int j = 0; j < gameObjectCount; j++)
            {
                if (gameObjects[j].ID == id)
                {
                    num++;
                }
            }


            for (int i = 0; i < num;)
            {
                if (loop(i, id) == true)
                {
                    i++;
                }
                else
                {
                    for (int j = 0; j < gameObjectCount; j++)
                    {
                        if (gameObjects[j].ID == id)
                        {
                            if (gameObjects[j].ID_count > i)//消した番号より大きい数字を1つ小さくする
                            {
                                gameObjects[j].ID_count--;
                            }
                        }
                    }
                }
            }
            shot_ID_count[id] = num;
        }

        /// <summary>
        /// Returns true when some live bullet of formation id holds slot number n; this is a linear
        /// scan of the pool.
        /// </summary>
        private bool loop(int n, int id)//特定のIDの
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
            }
            return false;
        }

        /// <summary>
        /// ht selects the burst: 0 is the small burst used on death, 1 the larger burst for
        /// exploding hits, and 999 a burst placed halfway between the bullet and the hitting point
        /// TP. Every burst uses the bullet colour at alpha 0.5.
        /// </summary>
        private void set_bom(int i, int ht, Vector3 TP)
        {
            Vector4 bom_col = gameObjects[i].color;
            bom_col.W = 0.5f;
            if (ht == 0)
            {
                //球のエネルギー爆発
                all_e.bom_ef.set_obj(gameObjects[i].Position, 4, 3, bom_col);
            }
            if (ht == 1)
            {
                //デップリ爆発
                all_e.bom_ef.set_obj(gameObjects[i].Position, 8, 4, bom_col);
            }
            if (ht == 999)
            {
                //HPがなくなった時
                Vector3 pos = TP - gameObjects[i].Position;
                pos = pos * 0.5f + gameObjects[i].Position;
                all_e.bom_ef_2.set_obj_2(pos, 1, 15, new Vector2(1, 1), 0.1f, 0.05f, 0.8f, -0.02f, bom_col);
            }
        }

        /// <summary>
        /// P is the hitter's position, H.X its radius, H.W its hit type and D the HP it removes.
        /// The test uses squared XY distance against the bullet's get_hit_range() plus H.X squared.
        /// Type 999 only spawns a burst and adds damage, without reducing HP.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            if (gameObjectCount == 0)
            {
                return 0;
            }
            float damage = 0;
            for (int i = 0; i < gameObjectCount; i++)
            {
                Vector3 vec3 = gameObjects[i].Position - P;
                Vector2 vec = new Vector2(vec3.X, vec3.Y);
                if (vec.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                {
                    if (H.W != 999)
                    {
                        if (H.W < 100)
                        {
                            // Hit types below 100 also shake the camera.
                            eye.set_shake(0.5f, 0.8f);
                        }

                        float hit_bom = all_e.get_hit_type(0, H.W);

                        //爆発しない場合
                        if (hit_bom == 9)
                        {
                            gameObjects[i].HP -= D;
                        }
                        else//爆発する場合
                        {
                            set_bom(i, 1, P);
                            gameObjects[i].HP -= D;
                            damage += gameObjects[i].get_damage();
                            // An exploding hit removes the bullet at once. The i-- makes the loop
                            // visit the bullet swapped into index i, and continue skips the second
                            // damage addition below.
                            void_obj(i);
                            i--;
                            continue;
                        }
                    }
                    else
                    {
                        set_bom(i, 999, P);
                    }

                    //弾丸のダメージを足す
                    damage += gameObjects[i].get_damage();
                }
            }
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
            // damage holds the summed damage of every bullet touched in this call, and it is 0
            // when none were touched.
            if (damage > 0)
            {
                return damage;
            }
            return 0;
        }
        /// <summary>
        /// Returns the live count; valid indices for the accessors below are 0..get_max()-1.
        /// </summary>
        public int get_max()
        {
            return gameObjectCount;
        }
        public Vector3 get_pos(int i)//弾の座標
        {
            Vector3 ep = Vector3.Zero;
            // The check allows i equal to gameObjectCount, which reads the first slot past the
            // live range. Only larger indices return zero.
            if (i <= gameObjectCount)
                ep = gameObjects[i].Position;
            return ep;
        }
        public Vector4 get_hit_size(int i)//弾の当たりの大きさ
        {
            if (i <= gameObjectCount)
                return gameObjects[i].get_hit_size();
            return Vector4.Zero;
        }
        public float get_damage(int i)//弾丸のダメージ
        {
            if (i <= gameObjectCount)
                return gameObjects[i].get_damage();
            return 0;
        }
        /// <summary>
        /// The damage is taken from the bullet's HP. Removal and the death effects follow through
        /// UpdateGameObjects.
        /// </summary>
        public void set_damage(int i, float D)//弾丸のダメージを差し引く
        {
            if (i <= gameObjectCount)
                gameObjects[i].add_HP(-D);
        }
        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1)
                return;
            DrawGameObjects();
        }


        /// <summary>
        /// Each bullet is drawn twice: once at 0.6 scale with SourceColor destination blending,
        /// then at full scale additively. Afterward the blend is set back to InverseSourceAlpha for
        /// later draws.
        /// </summary>
        private void DrawGameObjects()
        {
            GraphicsDevice.RenderState.DestinationBlend = Blend.SourceColor;
            DrawGameObjectsWithShaderInstancing(0.6f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1.0f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }
        private void DrawGameObjectsWithShaderInstancing(float scl)//shaderによるインスタンシング カスタムモデル
        {
            foreach (InstancedModelPart mI in instancedModel.ModelParts)
            {
                // The buffers only ever grow, so one allocation serves all later frames.
                if (instanceParam0.Length < mI.MaxInstances)
                {
                    instanceParam0 = new Vector4[mI.MaxInstances];
                    instanceParam1 = new Vector4[mI.MaxInstances];
                    instanceParam2 = new Vector4[mI.MaxInstances];
                }
                Effect ef = mI.Effect;


                mI.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                for (int ic = 0; ic < gameObjectCount;)
                {
                    // Bullets go out in batches of at most MaxInstances. Example: 130 bullets with
                    // MaxInstances 50 draw as 50, 50 and 30. Stale entries past c are uploaded but
                    // not drawn.
                    int c = Math.Min(gameObjectCount - ic, mI.MaxInstances);
                    for (int i = 0; i < c; i++)
                    {
                        instanceParam0[i].X = gameObjects[ic].Position.X;
                        instanceParam0[i].Y = gameObjects[ic].Position.Y;
                        instanceParam0[i].Z = gameObjects[ic].Position.Z;
                        // The fourth component of each parameter vector carries a value the
                        // position, axis and colour don't need: scale times the pass factor in the
                        // first, the rotation angle in the second.
                        instanceParam0[i].W = gameObjects[ic].Scale * scl;

                        instanceParam1[i].X = gameObjects[ic].RotateAxis.X;
                        instanceParam1[i].Y = gameObjects[ic].RotateAxis.Y;
                        instanceParam1[i].Z = gameObjects[ic].RotateAxis.Z;
                        instanceParam1[i].W = gameObjects[ic].Rotation;

                        instanceParam2[i].X = gameObjects[ic].color.X;
                        instanceParam2[i].Y = gameObjects[ic].color.Y;
                        instanceParam2[i].Z = gameObjects[ic].color.Z;
                        instanceParam2[i].W = gameObjects[ic].color.W;

                        ic++;
                    }

                    ef.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    ef.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    ef.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    // CommitChanges pushes the new parameter values to the device inside the
                    // active effect pass before the batch is drawn.
                    ef.CommitChanges();

                    mI.Draw(c);
                }

                mI.End();
            }
        }
        /// <summary>
        /// Always reports 0. Contact with these bullets is handled through hit_check_damage.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }

    }
}
