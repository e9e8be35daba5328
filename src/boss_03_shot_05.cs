/*
 * Manages a pool of up to 200 homing shots. set_obj spawns each shot in the Z = 0 plane with fixed
 * color, HP and damage, a target offset and a turn direction. UpdateGameObjects moves shots in two
 * phases keyed on action_timer: before 240 a shot slows while being pulled toward a point circling
 * the get_jiki_pos position, and afterwards it homes on that position and speeds up. Ended shots
 * are swapped out of the live range; some explode first and, when killed, drop an item and add
 * score. hit_check_damage tests another body against the shots in XY, and Draw renders them in
 * instanced batches.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using InstancePipeline;

namespace jalvaNex
{
    class boss_03_shot_05 : Shot_base_enemy
    {
        // Change this value to create more or less gameobjects.
        public const int InitialGameObjectCount = 200;
        //もし、ここ（前半イニシャルオブジェクトカウント）以上に配置したければ
        //bom_ef_2のいくつかのパラメータ   maxオブジェクトカウントをUPすること
        //先に最終オブジェクト数を宣言すること
        //以下最終オブジェクト数
        protected const int MAX = 210;

        Microsoft.Xna.Framework.Game this_game;
        /// <summary>
        /// Only the first gameObjectCount entries are live; later slots hold removed shots kept for
        /// reuse.
        /// </summary>
        jiki_shot_03_obj[] gameObjects;

        private int gameObjectCount;

        // Used for randomly generating shot's position, velocity and rotval.
        private Random rnd;

        //自機位置座標
        Vector3 target_pos = Vector3.Zero;
        //3Dモデル
        Model mod;

        //モデルインスタンシング
        private InstancedModel instancedModel;

        //眼
        EYE_STATE eye;

        //瞬間演出用
        jiki_shot_01_effect_enemy effect;

        //一人弾幕用モード変数
        float limit_timer;

        //スケール初期値
        float scale_def = 1.0f;


        // Multiples of 50 to create more size
        private int targetObjectCount = InitialGameObjectCount;

        // Used for storing our instanced data to pass to the shader
        private Vector4[] instanceParam0 = new Vector4[50];
        private Vector4[] instanceParam1 = new Vector4[50];
        private Vector4[] instanceParam2 = new Vector4[50];
        // COUNT = 実験的に少なくともこのスペースは必要な数
        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        //ここまで


        //========================
        //交差物体=Game 目線
        //スクリーンの大きさ取得
        //float ratio
        //乱数
        public boss_03_shot_05(Game game, EYE_STATE E, All_effect AL, int Random_Seed) : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new System.Random(Random_Seed);

            //瞬間演出初期
            effect = new jiki_shot_01_effect_enemy(game, E, AL, Random_Seed);
            // The trail effect runs as its own game component. This class feeds it through
            // effect.set_obj during UpdateGameObjects and disposes it in Dispose.
            game.Components.Add(effect);

            // XNA draws lower DrawOrder values first, so components with a higher order are drawn
            // over these shots.
            this.DrawOrder = 65;
        }

        protected override void Dispose(bool disposing)
        {
            effect.Dispose();
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Microsoft.Xna.Framework.Graphics.Model>("MODEL/jiki/boss03_shot_05");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/boss03_shot_05_in");
            // The shader instancing technique matches the ShaderInstanceParams arrays filled in
            // DrawGameObjectsWithShaderInstancing.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);
            // The pool exists only after this call, so set_obj must not run before content loads.
            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            gameObjects = new jiki_shot_03_obj[MAX];
            gameObjectCount = 0;
        }

        //=============================
        //自機ショットの設定
        //=============================
        //座標
        //(目標座標 GW_robot_eye_aim = Vector3.Zero)
        //目標回転
        //回転
        //スケール
        //行動モード  1=正回転 -1=逆回転
        public void set_obj(Vector3 P, Vector3 TP, float TR, Vector3 R, float SCL, float act)
        {
            // scale_def is added to the requested scale, so SCL 0.5 becomes 1.5. Z is forced to 0
            // so every shot starts in the plane the XY hit test uses.
            SCL = SCL + scale_def;
            P.Z = 0f;
            // Requests beyond targetObjectCount live shots are dropped.
            if (gameObjectCount < targetObjectCount)
            {
                // Each shot starts with a speed of 0.5 on Y, which the approach phase in
                // UpdateGameObjects damps away.
                Vector3 velocity = new Vector3(0f, 0.5f, 0f);

                Vector4 rotval = new Vector4(R.X, R.Y, R.Z, 0f);
                Vector3 axis = Vector3.Zero;
                // axis.Y is random in [-1, 1), drawn from the seeded rnd, so the same seed and
                // call order repeat the same values.
                axis.Y = ((float)rnd.NextDouble() - 0.5f) * 2f;

                if (gameObjectCount < targetObjectCount)
                {
                    // This color feeds the item and explosion colors on removal; drawing uses
                    // fixed white instead.
                    Vector4 setColor = new Vector4(1.2f, 0.35f, 0.1f, 1f);
                    setColor.W = 1f;
                    // gameObjectCount++ claims the slot, so the setters below reach the same shot
                    // through gameObjectCount - 1.
                    gameObjects[gameObjectCount++].set_obj(P, 1200f, SCL, TR, velocity, rotval, axis, setColor, 0f);
                    gameObjects[gameObjectCount - 1].set_HP(1100f);
                    gameObjects[gameObjectCount - 1].set_damage(10);
                    gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(1.5f, 0f, 0f, 50350.1f));
                    // TP is kept per shot as an offset that UpdateGameObjects rotates and adds to
                    // the get_jiki_pos position each frame. act gives the sign of that rotation.
                    gameObjects[gameObjectCount - 1].target_pos = TP;
                    gameObjects[gameObjectCount - 1].action_mode = act;
                }
            }
        }

        //目標座標設定=誤差の解消
        public void set_target_pos(Vector3 P)
        {
            target_pos = P;
        }

        protected override void UpdateGameObjects(float dt)
        {
            // i advances only for surviving shots; after void_obj, the shot swapped into slot i is
            // handled in the same pass.
            for (int i = 0; i < gameObjectCount; )
            {
                if (gameObjects[i].Update(2.5f, eye))
                {
                    //反応開始ターン
                    float time_over = 20f * 12f;//240
                    //反応力
                    float act = (gameObjects[i].action_timer - 20f) / (time_over - 20f);
                    if (act < 0f) { act = 0f; }
                    if (act > 1f) { act = 1f; }

                    //自機位置から絶対距離での自機未来位置座標
                    Vector3 jiki_posi = gameObjects[i].target_pos;
                    // The stored offset is rotated about Z by scall_vect degrees and placed at the
                    // current get_jiki_pos position. For example, offset (10,0,0) at 90 degrees
                    // ends up at (0,10,0) from that position.
                    jiki_posi = Vector3.Transform(jiki_posi, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].scall_vect)));
                    jiki_posi += all_e.get_jiki_pos();

                    // scall_vect moves by action_mode on every update, so the target point circles
                    // one degree per update in the direction of action_mode's sign.
                    gameObjects[i].scall_vect += 1f * gameObjects[i].action_mode;

                    // Approach phase, action_timer below 240. Velocity is multiplied by 1 - act
                    // each update, so it halves at act 0.5 and fades toward zero by 240. Once act
                    // is above 0, the offset from the target point is scaled by 1 - 0.2 * act, for
                    // example 0.9 at act 0.5, so the pull grows as act rises.
                    if (gameObjects[i].action_timer < time_over)
                    {
                        //ふわふわせん演出
                        //ふわふわせん
                        if (gameObjects[i].action_timer % 2f == 0f)
                        {
                            // A trail puff is spawned only on updates where action_timer is an
                            // even whole number.
                            effect.set_obj(15f, gameObjects[i].Position, 1.2f, 0.05f, new Vector4(1.5f, 0.5f, 0.1f, 1f));
                        }

                        //進行方向を止める
                        gameObjects[i].Velocity = gameObjects[i].Velocity * (1f - act);

                        //自機座標の移動補正
                        Vector3 v_pos   = jiki_posi;


                        ////////////////////////////////////////////////
                        //近くれば近いほど自機への補正を小さくする
                        if (act > 0f)
                        {
                            //現在地から自機の影響を外す
                            gameObjects[i].Position -= jiki_posi;

                            //自機の影響を残す値を制限する
                            gameObjects[i].Position = gameObjects[i].Position * (1f - act * 0.2f);

                            //制限値にした数値に戻す
                            gameObjects[i].Position += jiki_posi;
                        }



                        ////////////////////////////////////////////////
                        for (int j = 0; j < 5; j++)
                        {
                            // homing runs five times in a row, each call taking the previous
                            // move_roll, with strength 1.2 toward the circling target point.
                            gameObjects[i].move_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].move_roll, v_pos, 1.2f);
                        }
                    }
                    else
                    {
                        //増速用
                        if (gameObjects[i].action_timer > time_over + 8f)
                        {
                            // Launch phase after action_timer 248. The Y speed rises by 0.025 per
                            // update while below 1.2 until 420, then by 0.04 while below 3,
                            // starting from whatever the damping left.
                            if (gameObjects[i].action_timer < time_over + 180f)
                            {
                                if (gameObjects[i].Velocity.Y < 1.2f)
                                {
                                    gameObjects[i].Velocity.Y += 0.025f;
                                }
                            }
                            else
                            {
                                if (gameObjects[i].Velocity.Y < 3f)
                                {
                                    gameObjects[i].Velocity.Y += 0.04f;
                                }
                            }

                            //ふわふわせん
                            if (gameObjects[i].action_timer % 2f == 0f)
                            {
                                // Launch-phase puffs pass 20 and 1.5 where the approach phase
                                // passes 15 and 1.2.
                                effect.set_obj(20f, gameObjects[i].Position, 1.5f, 0.05f, new Vector4(1.5f, 0.5f, 0.1f, 1f));
                            }
                        }
                        //自機現在座標
                        if (gameObjects[i].action_timer < time_over + 20f)
                        {
                            //自機現在座標
                            Vector3 v_pos = all_e.get_jiki_pos();
                            for (int j = 0; j < 5; j++)
                            {
                                // Below 260 the shot steers toward the current get_jiki_pos
                                // position with five homing calls at 0.8. The next block adds two
                                // calls at 0.5 until 300, so seven calls run below 260.
                                gameObjects[i].move_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].move_roll, v_pos, 0.8f);
                            }
                        }

                        //自機現在座標
                        if (gameObjects[i].action_timer < time_over + 60f)
                        {
                            //自機現在座標
                            Vector3 v_pos = all_e.get_jiki_pos();
                            for (int j = 0; j < 2; j++)
                            {
                                // From 260 to 300 only these two weaker calls remain; after 300
                                // move_roll is no longer steered here.
                                gameObjects[i].move_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].move_roll, v_pos, 0.5f);
                            }
                        }

                    }
                    i++;
                }
                else
                {
                    // 消滅時にアイテム出現
                    // 寿命でアイテムが消えるのも防ぐ
                    if (gameObjects[i].HP < 0.0f || gameObjects[i].LifeTime <= 0.0f)
                    {
                        //制限にかからなければ
                        if (limit_timer >= 0f && gameObjects[i].HP < 0.0f)
                        {
                            // Only a shot ended with negative HP, and only while limit_timer is
                            // not negative, leaves an item in its color brightened by 1.2 and adds
                            // 20 to the score. A shot whose LifeTime ran out explodes but gives
                            // nothing.
                            all_e.item.set_obj(gameObjects[i].Position, 10, gameObjects[i].color * 1.2f, 1.5f * gameObjects[i].Scale, 0.6f, 120f);
                            all_e.add_score(20f);
                        }
                        //消滅時演出設定
                        set_bom(i, 1);
                        // The explosion and sound play for both endings; shots leaving with
                        // neither negative HP nor spent LifeTime are removed silently.
                        all_e.se.play_se_bom(3);
                    }
                    // Swap-with-last removal, so i is not advanced.
                    void_obj(i);
                }
            }

            // Keeps the live count within targetObjectCount after the pass.
            if (targetObjectCount < gameObjectCount) { gameObjectCount = targetObjectCount; }

        }
        //======================
        //弾消し
        //======================
        //配列番号
        private void void_obj(int i)
        {
            // We use struct types for the gameobject. This is faster, but we need to copy the struct around.
            // Copy the last object to the current index and decrease our gameobject count.
            var tempobj = gameObjects[i];

            // The last live shot fills slot i and the removed one is parked at the old last index.
            // With 4 live shots and i = 0, slot 0 takes slot 3's shot and the count becomes 3.
            gameObjects[i] = gameObjects[--gameObjectCount];

            // Now copy our object down to the end of the list. We want to reuse this one for the next spawn.
            gameObjects[gameObjectCount] = tempobj;
        }

        public void void_shot()
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                // Only HP changes here. When a shot later leaves the live range in
                // UpdateGameObjects, its negative HP makes it count as killed for the item and
                // score check.
                gameObjects[i].HP = -1f;
            }
        }

        public void set_limit_timer(float lt)
        {
            // A negative limit_timer turns off the item and score rewards for destroyed shots.
            limit_timer = lt;
        }

        //=============================
        //全長、種類
        //=============================
        //global***
        private void set_bom(int i, int type)
        {
            //爆発演出
            //通常ショットの爆発
            //1.2,0.052f,0.6f,0f,0.1,1f
            if (type == 1)
            {
                // Type 1 is the removal explosion used by UpdateGameObjects. Any other type,
                // passed as 0 by hit_check_damage, plays bom_ef at half alpha instead.
                Vector4 col = gameObjects[i].color;
                col.W = 1f;
                all_e.bom_ef_2.set_obj_3(gameObjects[i].Position, 8, 1.1f, 3f, 1.8f, col);
                float set_t = 1f;
                // set_t is 1, so the loop runs once and the light's Z angle is just the random
                // add_t in [0, 180). scal falls in [7.5, 11.25) and is passed together with -scal
                // * 0.05.
                float add_t = (float)rnd.NextDouble() * 180f;
                for (float j = 0f; j < set_t; j++)
                {
                    float scal = ((float)3f + (float)rnd.NextDouble() * 1.5f) * 2.5f;
                    all_e.light_01.set_obj(gameObjects[i].Position, 15f, new Vector3(0f, 0.35f, 0f ), new Vector3(0f, 0f, ((360f / set_t) * j) + add_t), Vector3.Zero, scal, -scal*0.05f, col);
                }
            }
            else
            {
                //自機弾の爆発消滅演出
                Vector4 col = gameObjects[i].color;
                col.W = 0.5f;

                all_e.bom_ef.set_obj(gameObjects[i].Position, 2, 0, col);
            }
        }

        ////////////////////
        //hit_check_damage//
        ////////////////////
        //座標(P=自機座標)
        //Hit判定測定用(H)
        //Hit成功時のDamage減r
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            // With no live shots there is nothing to hit.
            if (gameObjectCount == 0) { return 0f; }

            // Sums get_damage over every overlapping shot, so two overlapping shots of damage 10
            // return 20.
            float damage = 0f;

            //////////////////
            //gameObject 設定分ループ
            //////////////////
            for (int i = 0; i < gameObjectCount; i++)
            {
                //自機部分の座標
                Vector3 v = gameObjects[i].Position - P;
                // Only X and Y count and Z is ignored, which matches shots spawned at Z = 0.
                Vector2 v2 = new Vector2(v.X, v.Y);

                // The shot's get_hit_range() plus the square of the caller's H.X is compared with
                // the squared XY distance.
                if (v2.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                {
                    // H.W chooses what happens to a hit shot. A value of 999 leaves its HP alone,
                    // 90550.5 subtracts ten times D, and any other value plays the hit explosion
                    // and subtracts 90000 HP.
                    if (H.W != 999f)
                    {
                        if (H.W != 90550.5f)
                        {
                            //爆発演出
                            set_bom(i, 0);
                            //HPを0にする
                            gameObjects[i].add_HP(-90000f);
                        }
                        else
                        {
                            gameObjects[i].add_HP(-D * 10f);
                        }
                    }
                    //Hit時にDamageを蓄積する
                    damage = damage + gameObjects[i].get_damage(); //本番＝Damage減を取得
                }
            }

            if (targetObjectCount < gameObjectCount) { gameObjectCount = targetObjectCount; }
            //取得してたら戻す・・・なかったら0

            if (damage > 0f) { return damage; }
            return 0f;
        }

        //****************
        //障害物を取得
        //****************
        //所在（固有 = i）
        public int get_max()
        {
            return gameObjectCount;
        }

        //**************
        //座標を取得
        //**************
        //所在（固有 = i）
        public Vector3 get_pos(int i)
        {
            Vector3 a = Vector3.Zero;
            if (i <= gameObjectCount) { a = gameObjects[i].Position; } else { }

            return a;
        }


        //*********************
        //Hitsize 取得
        //*********************
        //取得した障害物カウントを
        //送り返す
        //見つからなかったら
        //返り値 = Vector4.Zero
        public Vector4 get_hit_size(int i)
        {
            if (i <= gameObjectCount) { return gameObjects[i].get_hit_size(); } else { }
            return Vector4.Zero;
        }


        //*********************
        //Damage 取得
        //*********************
        //取得した障害物カウントを
        //送り返す
        //見つからなかったら
        //返り値 = 0f
        public float get_damage(int i)
        {
            if (i <= gameObjectCount) { return gameObjects[i].get_damage(); } else { }
            return 0f;
        }


        //*********************
        //Damage 設定
        //*********************
        //設定した障害物カウントを
        //送り返す
        //見つからなかったら
        //返り値 = 0f
        public void set_damage(int i, float D)
        {
            // D is subtracted from the shot's HP; nothing is assigned.
            if (i <= gameObjectCount) { gameObjects[i].add_HP(-D); } else { }
        }


        //==========================
        //gameobject描画
        //==========================
        //こっちでカメラを渡してここで描く
        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1) { return; }
            DrawGameObjects();
        }

        private void DrawGameObjects()
        {
            DrawGameObjectsWithShaderInstancing(1f);
        }

        //モデル描画インスタンシング
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // The parameter arrays grow to fit the largest part's MaxInstances and are kept
                // afterwards.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }
                Effect effect = part.Effect;

                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                // Shots go in batches of at most MaxInstances. For example, 120 shots with
                // MaxInstances 50 draw as 50, 50 and 20.
                for (int instanceOffset = 0; instanceOffset < gameObjectCount; instanceOffset += part.MaxInstances)
                {
                    int instanceCount = Math.Min(gameObjectCount - instanceOffset, part.MaxInstances);

                    for (int i = 0; i < instanceCount; i++)
                    {
                        // Each instance sends position with scale in W and the rotation axis with
                        // Rotation in W.
                        instanceParam0[i].X = gameObjects[i + instanceOffset].Position.X;
                        instanceParam0[i].Y = gameObjects[i + instanceOffset].Position.Y;
                        instanceParam0[i].Z = gameObjects[i + instanceOffset].Position.Z;
                        instanceParam0[i].W = gameObjects[i + instanceOffset].Scale * scl;

                        instanceParam1[i].X = gameObjects[i + instanceOffset].RotateAxis.X;
                        instanceParam1[i].Y = gameObjects[i + instanceOffset].RotateAxis.Y;
                        instanceParam1[i].Z = gameObjects[i + instanceOffset].RotateAxis.Z;
                        instanceParam1[i].W = gameObjects[i + instanceOffset].Rotation;
                        // The color parameters are fixed at white, so the shot's stored color does
                        // not tint its model.
                        instanceParam2[i].X = 1f;
                        instanceParam2[i].Y = 1f;
                        instanceParam2[i].Z = 1f;
                        instanceParam2[i].W = 1f;
                    }

                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);

                    effect.CommitChanges();

                    part.Draw(instanceCount);
                }
                part.End();
            }

        }

        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0f;
        }



    }
}
