/*
 * Runs a pool of up to 50 shots on the z = 0 plane that travel, then brake while turning, then
 * chase a target from All_effect's shared list, steering their heading move_roll through
 * all_e.homing. set_obj spawns a shot aimed at the current target. Each update steps every shot
 * through phases keyed to its action_timer, re-picks a target whose position reports Y 999, and
 * from the chase phase on adds one entry per update to an owned effect component. Shots out of HP
 * or lifetime fire set_bom's effects and a sound before removal. hit_check_damage tests a position
 * against all shots and returns the damage to apply.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using InstancePipeline;



namespace jalvaNex
{
    /// <summary>
    /// Drawn at DrawOrder 65; it leaves the blend state as it finds it and sends colour 1 for every
    /// instance.
    /// </summary>
    class jiki_pod_08_shot_01 : Microsoft.Xna.Framework.DrawableGameComponent
    {



        //インスタンス数

	    public const int InitialGameObjectCount = 50;

	    protected const int MAX = InitialGameObjectCount + 10;

        //目線

        EYE_STATE eye;
        Game this_game;

        //オブジェクト目標数
	    int targetObjectCount = InitialGameObjectCount;
	    //オブジェクト
	    A02_shot_02_obj[] gameObjects;
	    //オブジェクト数
	    int gameObjectCount;
        //乱数
	    System.Random rnd;
        //モデル
        Model mod;

	    // Instancing Test
	    InstancedModel instancedModel;
	    Vector4[] instanceParam0 = new Vector4[InitialGameObjectCount];
	    Vector4[] instanceParam1 = new Vector4[InitialGameObjectCount];
	    Vector4[] instanceParam2 = new Vector4[InitialGameObjectCount];
	    ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        //全エフェクト
	    All_effect all_e;
        //エフェクト単体
        jiki_shot_01_effect effect;


        float limit_timer;


        /// <summary>
        /// Component-wide target position set through set_target_pos. Shots start with it and home
        /// on it during the braking phase, while the final phase homes on each shot's own
        /// target_pos.
        /// </summary>
        Vector3 target_pos = Vector3.Zero;
        Vector3 jiki_pos = Vector3.Zero;



        //コンストラクタ
        public jiki_pod_08_shot_01(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {

            //ゲーム参照
            this_game = game;
            //目線参照
            this.eye = E;
            //全エフェクト参照
            all_e = AL;

            //乱数
            this.rnd = new System.Random(Random_Seed);


            //エフェクト初期化
            effect = new jiki_shot_01_effect(game, E, AL, Random_Seed);
            // Registered with the game so it updates and draws on its own; Dispose below disposes
            // it together with this component.
            game.Components.Add(effect);



            //描画の順番
            this.DrawOrder = 65;


        }

        //破棄
        protected override void Dispose(bool disposing)
        {
            effect.Dispose();
            base.Dispose(disposing);
        }
        //コンテンツ読み込み
        protected override void LoadContent()
        {
            //通常モデル
            this.mod = this_game.Content.Load<Model>("MODEL/jiki/jiki_pod_08_shot");
            //インスタンスモデル
            this.instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/jiki_pod_08_shot_in");
            this.instancedModel.SetInstancingTechnique(InstancingTechnique.HardwareInstancing, null);

            // Pool creation waits for the instanced model; set_obj and the query methods need the
            // array it creates.
            InitializeGameObjects();
        }
        //ゲームオブジェクト初期化
        private void InitializeGameObjects()
        {
            gameObjects = new A02_shot_02_obj[MAX];
            this.gameObjectCount = 0;
        }
        //オブジェクト生成
        public void set_obj(Vector3 P, Vector3 R)
        {

            //-----2D制限-----

            P.Z = 0.0f;

            //-----END-----

            //----キャラ別ステータス初期化----

            if (this.gameObjectCount < this.targetObjectCount)
            {

                //速度
                Vector3 a_S = new Vector3(this.rnd.Next(-3, 3 + 1) * 0.1f, -0.2f, 0.0f);
                //向き
                Vector4 a_R = new Vector4(R.X + 90.0f, R.Y, R.Z, 0.0f);
                //回転
                Vector3 a_RS = Vector3.Zero;
                // Spin about Y is in [-7.5, 7.5). The velocity above, in the shot's local frame,
                // has X = rnd.Next(-3, 4) * 0.1 (one of -0.3 to 0.3 in steps of 0.1) and Y -0.2.
                a_RS.Y = ((float)this.rnd.NextDouble() - 0.5f) * 15.0f;
                //色
                Vector4 a_COL = new Vector4(1.5f, 0.5f, 0.1f, 1.0f);
                a_COL.W = 1.0f;

                //オブジェ配置
                this.gameObjects[this.gameObjectCount++].set_obj(P, 1200.0f, 3.5f, 0.0f, a_S, a_R, a_RS, a_COL, rnd.Next(-10, 10));

                //ダメージはHPにかかる
                this.gameObjects[this.gameObjectCount - 1].set_HP(100.0f);
                // Damage 1000 is what hit_check_damage reports for a full hit; other hits report
                // 1% of it, 10.
                this.gameObjects[this.gameObjectCount - 1].set_damage(1000.0f);
                this.gameObjects[this.gameObjectCount - 1].set_hit_size(new Vector4(2.5f, 0.0f, 0.0f, 10.0f));



                // The target ID comes from the shared target list at spawn; during the first phase
                // the shot replaces its target_pos with the live position of that ID.
                int A_id = all_e.target.get_ID();
                this.gameObjects[this.gameObjectCount - 1].set_target(A_id, target_pos);



            }
        }
        //目標座標
        public void set_target_pos(Vector3 P)
        {
            target_pos = P;
        }
        //自機の座標を取得
        public void set_jiki_pos(Vector3 P)
        {
            jiki_pos = P;
        }
        //更新
        public override void Update(GameTime gameTime)
        {


            //メインオブジェクト
            //---------
            UpdateGameObjects();
            //---------



        }
        //オブジェ更新
        void UpdateGameObjects()
        {

            //　オブジェ
            //---------------
            int i;

            for (i = 0; i < this.gameObjectCount; )
            {


                // A true result keeps the shot, which is then moved by phase below; each call uses
                // the fixed step 2.5.
                if (this.gameObjects[i].Update(2.5f, this.eye))
                {
                    //ショット挙動
                    float s = 30.0f;
                    // Phases by action_timer: travel for 0 < t < 30, brake and turn for 30 < t <
                    // 90, chase for t > 90, and trail from t >= 90. A timer of exactly 0, 30 or 90
                    // falls in none of the first three.
                    float e = s + 60.0f;

                    float y, u;

                    //通常移動
                    if (gameObjects[i].action_timer > 0 && gameObjects[i].action_timer < s)
                    {

                        Vector3 a_v = this.gameObjects[i].Velocity;
                        // Velocity is held in the shot's local frame and turned by move_roll.Z
                        // degrees about Z; velocity (0, -0.2, 0) with move_roll.Z = 90 moves the
                        // shot by about (0.2, 0, 0).
                        a_v = Vector3.Transform(a_v, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));


                        this.gameObjects[i].Position = this.gameObjects[i].Position + a_v;


                        //ターゲット変化&座標更新
                        Vector3 s_pos = all_e.target.get_pos(gameObjects[i].target_id);
                        // A Y of 999 from get_pos is taken as the current target gone: a fresh ID
                        // is drawn and stored with its position before target_pos is refreshed
                        // below.
                        if (s_pos.Y == 999.0f)
                        {

                            int val_id = all_e.target.get_ID();
                            gameObjects[i].set_target(val_id, all_e.target.get_pos(val_id));
                        }

                        // Refreshes the shot's own target_pos on every update of this phase, so it
                        // tracks a moving target.
                        this.gameObjects[i].set_target_pos(all_e.target.get_pos(gameObjects[i].target_id));



                    }

                    //開始ラグ
                    if (this.gameObjects[i].action_timer > s && this.gameObjects[i].action_timer < e)
                    {
                        //慣性かけまくる2連射
                        this.gameObjects[i].RotateAxis.X = this.gameObjects[i].RotateAxis.X * 0.9f;



                        // Three successive homing steps per update toward the component-wide
                        // target_pos, each starting from the previous result, against one step in
                        // the chase phase.
                        for (y = 0; y < 3; y = y + 1)
                        {
                            this.gameObjects[i].move_roll = all_e.homing(this.gameObjects[i].Position, this.gameObjects[i].move_roll, target_pos, 1.25f);
                        }


                        Vector3 a_v = this.gameObjects[i].Velocity;
                        a_v = Vector3.Transform(a_v, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));

                        //慣性
                        this.gameObjects[i].Velocity.X = this.gameObjects[i].Velocity.X * 0.995f;
                        // With the next lines, Y relaxes toward 0.05: (Y - 0.05) * 0.98 + 0.05
                        // closes 2% of the gap per update, so -0.2 becomes -0.195, while X loses
                        // 0.5%. Position does not move in this phase.
                        this.gameObjects[i].Velocity.Y = this.gameObjects[i].Velocity.Y - 0.05f;

                        this.gameObjects[i].Velocity.Y = this.gameObjects[i].Velocity.Y * 0.98f;
                        this.gameObjects[i].Velocity.Y = this.gameObjects[i].Velocity.Y + 0.05f;



                    }
                    //反撃を上から喰らう
                    if (this.gameObjects[i].action_timer > e)
                    {

                        // Same target check as in the travel phase, so a shot whose target
                        // vanished during braking re-targets before chasing.
                        Vector3 s_pos = all_e.target.get_pos(gameObjects[i].target_id);
                        if (s_pos.Y == 999.0f)
                        {

                            int val_id = all_e.target.get_ID();
                            gameObjects[i].set_target(val_id, all_e.target.get_pos(val_id));
                        }

                        this.gameObjects[i].set_target_pos(all_e.target.get_pos(gameObjects[i].target_id));


                        for (u = 0; u < 1; u = u + 1)
                        {
                            // One homing step per update toward the shot's own target_pos,
                            // refreshed just above.
                            this.gameObjects[i].move_roll = all_e.homing(this.gameObjects[i].Position, this.gameObjects[i].move_roll, this.gameObjects[i].target_pos, 1.25f);
                        }


                        Vector3 a_v = this.gameObjects[i].Velocity;
                        a_v = Vector3.Transform(a_v, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));

                        //速度
                        this.gameObjects[i].Position = this.gameObjects[i].Position + a_v;


                        //慣性
                        this.gameObjects[i].Velocity.X = this.gameObjects[i].Velocity.X * 0.98f;
                        // With the next lines, Y relaxes toward 1.5: (Y - 1.5) * 0.97 + 1.5 turns
                        // 0.05 into about 0.0935, so the shot speeds up along its local Y while X
                        // loses 2% per update.
                        this.gameObjects[i].Velocity.Y = this.gameObjects[i].Velocity.Y - 1.5f;

                        this.gameObjects[i].Velocity.Y = this.gameObjects[i].Velocity.Y * 0.97f;
                        this.gameObjects[i].Velocity.Y = this.gameObjects[i].Velocity.Y + 1.5f;



                    }


                    //追い描画
                    if (this.gameObjects[i].action_timer >= e)
                    {


                        // Trail point one unit along the shot's rotated -Y; with move_roll.Z = 0
                        // it sits at Position + (0, -1, 0).
                        Vector3 a_v = new Vector3(0, -1.0f, 0);
                        a_v = Vector3.Transform(a_v, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));

                        // One entry per update goes to the owned effect component from t = 90 on.
                        this.effect.set_obj(25, this.gameObjects[i].Position + a_v, 1.2f, 0.05f, new Vector4(1.5f, 0.5f, 0.25f, 1.0f));



                    }


                    ++i;
                }
                else
                {

                    //消滅判定
                    if (this.gameObjects[i].HP < 0.0f || this.gameObjects[i].LifeTime <= 0.0f)
                    {

                        // Only shots with HP below 0 or LifeTime at or below 0 fire set_bom and
                        // sound 3; a shot removed with both still positive disappears without
                        // either.
                        set_bom(i, 1);


                        all_e.se.play_se_bom(3);

                    }

                    //無かったら存在抹消
                    void_obj(i);
                }


            }




            // Keeps the live count within targetObjectCount.
            if (this.targetObjectCount < this.gameObjectCount)
            {
                this.gameObjectCount = this.targetObjectCount;
            }



        }


        //破壊
        void void_obj(int i)
        {
            A02_shot_02_obj a = gameObjects[i];

            // Swap-remove: the last live shot fills slot i and the removed one is parked at the
            // new count for reuse, so an index a caller holds can then name a different shot.
            gameObjects[i] = gameObjects[--(gameObjectCount)];

            gameObjects[gameObjectCount] = a;
        }
        /// <summary>
        /// Sets HP to -1 on every live shot without removing any; removal stays in
        /// UpdateGameObjects, where a shot still below 0 HP fires its effects once Update reports
        /// it gone.
        /// </summary>
        public void void_shot()
        {

            int i;
            for (i = 0; i < gameObjectCount; i++)
            {
                gameObjects[i].HP = -1.0f;
            }

        }

        //終了タイマー
        public void set_limit_timer(float lt)
        {

            limit_timer = lt;

        }

        //ボム設置
        void set_bom(int i, int type)
        {

            // Both calls in this class pass type 1, which ends in return; the half-alpha bom_ef
            // burst below is for any other type.
            if (type == 1)
            {

                // The burst colour is the shot's colour with W forced to 1.
                Vector4 a_COL = this.gameObjects[i].color;
                a_COL.W = 1.0f;


                //ねこだまし
                all_e.bom_ef_2.set_obj_3(this.gameObjects[i].Position, 8, 1.2f, 3.0f, 1.8f, a_COL);


                //目くらまし
                all_e.bom_ef_3.set_obj(this.gameObjects[i].Position, 30, 10, 0.1f, new Vector4(1.5f, 0.4f, 0.2f, 1.0f));



                all_e.atk_bom.set_obj(this.gameObjects[i].Position, 30, 10, 0.1f, 200, this.gameObjects[i].color, 0);



                // Two rays (v = 2) at Z angles v_r and v_r + 180, with v_r random in [0, 180); v_r
                // = 40 gives 40 and 220.
                float v = 2, v_r = (float)rnd.NextDouble() * 180;
                float v_sc;
                for (float v_sp = 0; v_sp < v; v_sp = v_sp + 1)
                {

                    // v_sc is (3 + [0, 1.5)) * 5, so it lies in [15, 22.5); the call below also
                    // gets -5% of it.
                    v_sc = (3.0f + (float)rnd.NextDouble() * 1.5f) * 5.0f;
                    all_e.light_01.set_obj(this.gameObjects[i].Position, 15, new Vector3(0, 0.35f, 0), new Vector3(0, 0, (360.0f / v) * v_sp + v_r), Vector3.Zero, v_sc, -v_sc * 0.05f, a_COL);
                }
                return;
            }

            Vector4 a_COL_2 = this.gameObjects[i].color;
            a_COL_2.W = 0.5f;
            all_e.bom_ef.set_obj(this.gameObjects[i].Position, 2, 0, a_COL_2);

        }

        /// <summary>
        /// Tests position P with hit size H against every live shot and returns the summed damage.
        /// H.X widens the range and H.W selects the hit type, with 999 matching nothing. A type-1
        /// hit fires set_bom, shakes the view and removes the shot for its full damage; any other
        /// hit lowers the shot's HP by D for 1% of its damage.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            if (gameObjectCount == 0)
            {
                return 0;
            }


            float hit_dam = 0;

            //オブジェ数回す
            for (int i = 0; i < gameObjectCount; i++)
            {




                Vector3 a = (gameObjects[i].Position - P);
                // Only X and Y are compared, so Z is ignored on both sides; the test below
                // compares the squared 2D distance with get_hit_range() plus H.X squared.
                Vector2 a_2d = new Vector2(a.X, a.Y);

                //球判定
                if (a_2d.LengthSquared() < (gameObjects[i].get_hit_range() + H.X * H.X) && H.W != 999)
                {

                    //エコー対応
                    {

                        //エコータイプ
                        float ht = H.W;
                        // The type is looked up through All_effect from H.W; 1.0 means a full hit.
                        float hit_type = all_e.get_hit_type(0, ht);

                        if (hit_type == 1.0f)
                        {
                            //エコー範囲を表示
                            this.set_bom(i, 1);
                            this.eye.set_shake(0.8f, 0.8f);//振動

                            hit_dam = hit_dam + gameObjects[i].get_damage();

                            void_obj(i);
                            // i-- rechecks slot i, which now holds the former last shot; without
                            // it that shot would be skipped in this call.
                            i--;


                        }
                        else
                        {

                            //メインダメージ
                            gameObjects[i].HP = gameObjects[i].HP - D;

                            // For a shot with damage 1000 this adds 10; the shot fires set_bom
                            // later only if UpdateGameObjects removes it with HP below 0.
                            hit_dam = hit_dam + gameObjects[i].get_damage()*0.01f;
                        }
                    }

                }

            }



            if (this.targetObjectCount < this.gameObjectCount)
            {
                this.gameObjectCount = this.targetObjectCount;
            }


            if (hit_dam > 0)
            {
                return hit_dam;
            }


            return (0);
        }

        //N数
        public int get_max()
        {
            return this.gameObjectCount;
        }
        //オブジェ座標を渡します
        public Vector3 get_pos(int i)
        {
            Vector3 ar = Vector3.Zero;
            // Indices above gameObjectCount return Vector3.Zero; since removal reorders the pool,
            // an index read here may name another shot after the next update.
            if (i <= this.gameObjectCount)
            {

                ar = gameObjects[i].Position;

            }

            return ar;
        }
        //オブジェ判定を渡します
        public Vector4 get_hit_size(int i)
        {
            if (i <= this.gameObjectCount)
            {
                return gameObjects[i].get_hit_size();
            }
            return Vector4.Zero;
        }
        //オブジェ攻撃力を渡します
        public float get_damage(int i)
        {
            if (i <= this.gameObjectCount)
            {
                return gameObjects[i].get_damage();
            }
            return 0;
        }


        //オブジェにダメージを与える
        public void set_damage(int i, float D)
        {
            if (i <= this.gameObjectCount)
            {
                // Lowers HP through add_HP; the shot fires set_bom only when UpdateGameObjects
                // later removes it with HP below 0.
                gameObjects[i].add_HP(-D);
            }
        }




        //描画

        public override void Draw(GameTime gameTime)
        {
            if (this.gameObjectCount < 1)
            {
                return;
            }

            //オブジェクト描画
            DrawGameObjects();


        }

        void DrawGameObjects()
        {
            DrawGameObjectsWithShaderInstancing(1.0f);
        }

        /// <summary>
        /// For each model part, copies live shots in batches of at most part.MaxInstances (for
        /// example, 50 shots with a limit of 20 give 20, 20 and 10) and draws each batch.
        /// </summary>
        void DrawGameObjectsWithShaderInstancing(float scl)
        {


            // Draw all of the parts.
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // The arrays only grow, and all three keep one length so a batch index is valid in
                // each.
                if (this.instanceParam0.Length < part.MaxInstances)
                {
                    this.instanceParam0 = new Vector4[part.MaxInstances];
                    this.instanceParam1 = new Vector4[part.MaxInstances];
                    this.instanceParam2 = new Vector4[part.MaxInstances];
                }



                Effect effect = part.Effect;


                // Currently we will always use our InstancingRenderEffect (or subclasses) for effect, so this is safe
                // This allows us to swap technique functions, and toggle instancing on and off
                part.Begin(this.eye.get_view(), this.eye.get_projection(), this.eye.get_eye_pos()); // So we make sure we are up to date, even if we use multiple models/effects


                // Do we have objects to draw?
                for (int i = 0; i < this.gameObjectCount; )
                {
                    // How many objects in this batch?
                    int renderObjectCount = Math.Min(this.gameObjectCount - i, part.MaxInstances);

                    for (int for_batch = 0; for_batch < renderObjectCount; ++for_batch)
                    {


                        instanceParam0[for_batch].X = this.gameObjects[i].Position.X;
                        instanceParam0[for_batch].Y = this.gameObjects[i].Position.Y;
                        instanceParam0[for_batch].Z = this.gameObjects[i].Position.Z;
                        instanceParam0[for_batch].W = this.gameObjects[i].Scale * scl;


                        instanceParam1[for_batch].X = this.gameObjects[i].RotateAxis.X;
                        instanceParam1[for_batch].Y = this.gameObjects[i].RotateAxis.Y;
                        instanceParam1[for_batch].Z = this.gameObjects[i].RotateAxis.Z;
                        instanceParam1[for_batch].W = this.gameObjects[i].Rotation;




                        //env_test用
                        instanceParam2[for_batch].X = 1.0f;
                        // Colour is 1 in all four channels for every shot; in this class the
                        // shot's own color is used only by set_bom.
                        instanceParam2[for_batch].Y = 1.0f;
                        instanceParam2[for_batch].Z = 1.0f;
                        instanceParam2[for_batch].W = 1.0f;


                        // i advances per copied shot, so the next batch continues where this one
                        // ended.
                        ++i;
                    }
                    // Send objectInstances to shader and draw!
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);


                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);


                    // Apply all our parameter changes to the effect
                    effect.CommitChanges();

                    // Do the actual drawing
                    part.Draw(renderObjectCount);
                }

                // Tell the part we're read to quit rendering, so it can reset some things
                part.End();
            }
        }



        //衝突判定
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            // Returns 0 for any position and hit size; hit testing with damage goes through
            // hit_check_damage.
            return 0;
        }



    }
}
