/*
 * Runs a pool of up to 30 player shots. Each set_obj call adds a pair of shots plus muzzle
 * effects, and Update eases every shot's velocity back toward a shared cruise speed and retires
 * finished ones. hit_check_damage tests shots against a target and returns the damage they deal,
 * and Draw renders them with shader instancing in a single additive pass. def_speed and def_color
 * are fields written by set_obj and read by the update, hit and effect code. Live shots fill slots
 * 0 to gameObjectCount-1, retiring swaps with the last, and LoadContent must allocate the array
 * before set_obj runs.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;


using InstancePipeline;

namespace jalvaNex
{

    internal class jiki_shot_02 : DrawableGameComponent
    {
        /// <summary>
        /// The initial number of game objects created.
        /// </summary>
        public const int InitialGameObjectCount = 30;
        /// <summary>
        /// Array size is 40, with spare slots beyond the 30-shot cap.
        /// </summary>
        protected const int MAX = InitialGameObjectCount + 10;

        private EYE_STATE eye;

        private Game this_game;                                     //ゲーム本体のインスタンス

        jiki_shot_01_obj[] gameObjects;              //ゲームオブジェクトの最大
        int gameObjectCount;

        System.Random rnd;

        Model mod;
        InstancedModel instancedModel;
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];

        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];
        int targetObjectCount = InitialGameObjectCount;

        All_effect all_e;

        Chip_effect_01 chip;

        Vector3 jiki_pos = new Vector3(0, 0, 0);

        //-------------------------------------------------
        //初期化済みのゲームオブジェクト群用のパラメーター
        //-------------------------------------------------
        Vector3 def_speed;
        /// <summary>
        /// Both fields are rewritten on each set_obj call. def_speed is the cruise velocity shots
        /// relax toward, and it also sets the upward floor in hit_check_damage.
        /// </summary>
        Vector4 def_color;

        /// <summary>
        /// DrawOrder 65 is lower than the boss shots' 70, so XNA draws these first.
        /// </summary>
        public jiki_shot_02(Game game , EYE_STATE E , All_effect AL , int Random_Seed  )
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;

            rnd = new System.Random(Random_Seed);
            //製作
            chip = new Chip_effect_01(game, E, Random_Seed);
            game.Components.Add(chip);

            //描画順序
            DrawOrder = 65;
        }

        protected override void Dispose(bool disposing)
        {
            chip.Dispose();
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/jiki/jiki_shot_02");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/jiki_shot_02_in");

            // Per-shot data reaches the shader through the ShaderInstanceParams arrays filled
            // during drawing.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            InitializeGameObjects();
        }

        /// <summary>
        /// Initialize the GameObjects array.
        /// </summary>
        private void InitializeGameObjects()
        {
            gameObjects = new jiki_shot_01_obj[MAX];
            gameObjectCount = 0;
        }

        /// <summary>
        /// Shoots from a set launch point in set velocity.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 r)
        {
            //ゲームオブジェクト設定
            P.Z = 0.0f;

            // Every shot starts at, and is pulled back toward, 0.7 units upward per frame.
            def_speed = new Vector3(0, 0.7f, 0);

            P.Y = P.Y;

            float n_size = 2;
            // Makes two shots per call, with scales 3 and 3.3. Each one is checked against the
            // cap, so only the first fits when a single slot is left.
            for (float i = 0; i < n_size; i++)
            {

                if (gameObjectCount < targetObjectCount)
                {

                    Vector3 NR = def_speed;
                    Vector4 NR2 = Vector4.Zero;
                    NR2.Z += r.Z;
                    // Random vector with X and Y each in [-12.5, 12.5), passed on to the shot.
                    Vector3 NR3 = new Vector3(((float)rnd.NextDouble() - 0.5f) * 25, ((float)rnd.NextDouble() - 0.5f) * 25, 0);

                    def_color = new Vector4(1 , 0.3f , 1 , 1);

                    // Lifetime 600, then 500 HP, 30 damage and hit radius 4.5.
                    gameObjects[gameObjectCount++].set_obj(
                        P,
                        600,
                        3 + 0.3f * i,
                        0f,
                        NR,
                        NR2,
                        NR3,
                        def_color);

                    //ライフ
                    gameObjects[gameObjectCount - 1].set_HP(500);

                    //ダメージ
                    gameObjects[gameObjectCount - 1].set_damage(30);

                    //当たり判定
                    gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(4.5f , 0 , 0 , 10));

                }
            }


            //発射エフェクト
            float s_n = 3;
            // The effects below spawn even when no shot fit. def_color is only assigned inside the
            // loop, so they use whatever the field holds. The three streaks sit 120° apart from a
            // random start angle, so 30 gives 30, 150 and 270.
            float r_n = (float)rnd.NextDouble() * 180;
            for (float i = 0; i < s_n; i++)
            {

                // Streak length lies in [0.4, 5.2) and is passed with a rate of minus a tenth of
                // itself.
                float cp = (0.5f + (float)rnd.NextDouble() * 6.0f) * 0.8f;

                all_e.light_01.set_obj(P, 3, new Vector3(0, 0, 0), new Vector3(0, 0, (360 / s_n) * i + r_n), Vector3.Zero, cp, (-cp * 0.1f), def_color);
            }

            all_e.bom_ef_2.set_obj_3(P, 2, 0.3f, 2, -0.1f, def_color);
            all_e.bom_ef_3.set_obj(P, 30, 4, -0.5f, def_color);

        }

        public void set_jiki_pos(Vector3 P)
        {
            jiki_pos = P;
        }

        /// <summary>
        /// Updates this ShootingEnemyGameObject.
        /// </summary>
        /// <param name="gameTime">frame's gameTime</param>
        public override void Update(GameTime gameTime)
        {
            // Elapsed seconds are passed on to UpdateGameObjects.
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            UpdateGameObjects(dt);
        }

        /// <summary>
        /// Updates the GameObjects array and removes any void GameObjects.
        /// </summary>
        /// <param name="dt">frame delta time</param>
        private void UpdateGameObjects(float dt)
        {
            // i only advances for survivors. A retired slot receives the last live shot, which is
            // then checked in the same pass.
            int i = 0;

            //ゲームオブジェクトのアップデート処理 (更新されているか判定)
            while (i < gameObjectCount)
            {
                if (gameObjects[i].Update(1 , eye))
                {
                    // Velocity becomes def_speed + 0.9·(v - def_speed), so the gap shrinks by 10%
                    // per frame. A Y of 0.14 goes to 0.196, then 0.2464, moving toward 0.7.
                    gameObjects[i].Velocity -= def_speed;
                    gameObjects[i].Velocity *= 0.9f;
                    gameObjects[i].Velocity += def_speed;

                    i++;


                }
                else
                {
                    // Only shots with negative HP burst. Others retire silently.
                    if (gameObjects[i].HP < 0)
                    {
                        set_bom(i, 1 , Vector3.Zero);
                    }

                    //ゲームオブジェクトを即座に無効化する
                    void_obj(i);
                }
            }

            //発射可能弾丸を限界値に制限
            if (targetObjectCount < gameObjectCount)
            { gameObjectCount = targetObjectCount; }
        }


        /// <summary>
        /// ゲームオブジェクトを無効化する
        /// </summary>
        /// <param name="i">target gameObject</param>
        private void void_obj(int i)
        {

            //現在選択中のゲームオブジェクトを末尾置く ※ここではgameObject[i]と末尾のgameObjectを交換し区別する。

            jiki_shot_01_obj temp = gameObjects[i];
            // Swaps with the last live shot and shrinks the count. The retired object waits past
            // the end for reuse.
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = temp;
        }

        /// <summary>
        /// x 1 bursts at the shot's position. x 0 throws three chips from the midpoint between the
        /// shot and P. Any other value, such as the -1 passed from hit_check_damage, shows nothing.
        /// </summary>
        private void set_bom(int i , int x , Vector3 P)
        {
            Vector4 col = gameObjects[i].color;
            col.W = 0.8f;

            if (x == 1)
            {
                all_e.bom_ef_2.set_obj(gameObjects[i].Position, 0, 3, col);
                all_e.bom_ef_3.set_obj(gameObjects[i].Position, 30, 2, 0.1f, col);
            }

            if (x == 0)
            {
                float n = 3;
                for (int j = 0; j < n; j++)
                {
                    // Roll angle lies between 90 and 270 degrees.
                    float roll = 180 + ((float)rnd.NextDouble() - 0.5f) * 180;

                    // Chip lifetime is 15 to 29 (the upper bound of Next is exclusive), size is
                    // 1.5 to 2.5, and upward speed is 0.35 to 0.7.
                    chip.set_obj(
                        gameObjects[i].Position + (P - gameObjects[i].Position) * 0.5f,
                        1,
                        15 + rnd.Next(0, 15),
                        1.5f + (float)rnd.NextDouble(),
                        -0.01f,
                      new Vector3(0, 0.35f + (float)rnd.NextDouble() * 0.35f, 0),
                      new Vector4(0, 0, roll, 0),
                        col);
                }
            }
        }



        /// <summary>
        /// 敵ヒット判定
        /// 座標情報とdamage量を引数にとり and プレイヤーのダメージ値を返す
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H , float  D)
        {
            if (gameObjectCount == 0)
            { return 0f; }

            float damage = 0;

            for (int i = 0; i < gameObjectCount; i++)
            {
                // Checks the squared Z gap against the same threshold first, then runs the XY
                // test.
                float e_l = P.Z - gameObjects[i].Position.Z;
                if (e_l * e_l <= gameObjects[i].get_hit_range() + H.X * H.X)
                {
                    Vector3 e_v = gameObjects[i].Position - P;
                    Vector2 ef_vec = new Vector2(e_v.X, e_v.Y);

                    //距離判断
                    if (ef_vec.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                    {
                        // get_hit_type turns the target's H.W into a code. Only 1 and 5 to 8 have
                        // extra effects; other codes just count base damage.
                        float gr = all_e.get_hit_type(0, H.W);

                        // Every overlapping shot adds its base damage.
                        damage += gameObjects[i].get_damage();

                        if (gr == 1)
                        {
                            // Code 1 throws chips, costs the shot its own damage in HP (30 of 500)
                            // and cuts its speed to 20%.
                            set_bom(i, 0, P);

                            gameObjects[i].add_HP(-gameObjects[i].get_damage());

                            gameObjects[i].Velocity *= 0.2f;
                        }

                        if (gr >= 5 && gr < 9)
                        {
                            // Codes 5 to 8 cost 5% of damage in HP and slow the shot to 90%, but
                            // add four times more damage. A 30-damage shot returns 150 while
                            // losing 1.5 HP.
                            set_bom(i, -1, P);

                            gameObjects[i].add_HP(-gameObjects[i].get_damage() * 0.05f);

                            gameObjects[i].Velocity *= 0.9f;
                            damage += (gameObjects[i].get_damage()) * 4;

                        }

                        // Upward speed is kept at or above 0.105. A shot already slowed to 0.14
                        // and cut again to 0.028 is raised to 0.105, so it still moves up.
                        if (gameObjects[i].Velocity.Y < def_speed.Y * 0.15f)
                        { gameObjects[i].Velocity.Y = def_speed.Y * 0.15f; }


                    }
                }
            }


            //発射可能弾丸を限界値に制限
            if (targetObjectCount < gameObjectCount)
            { gameObjectCount = targetObjectCount; }

            // Returns zero when nothing overlapped.
            if (damage > 0)
            {
                return damage;
            }
            else
            {
                return 0f;
            }
        }

        public int get_max()
        {
            return gameObjectCount;
        }

        public Vector3 get_pos(int i)
        {
            Vector3 temp = Vector3.Zero;

            // Any index greater than the live count returns the zero vector.
            if (i <= gameObjectCount)
            { temp = gameObjects[i].Position; }

            return temp;
        }
        public Vector4 get_hit_size(int i)
        {
            if (i <= gameObjectCount)
            { return gameObjects[i].get_hit_size(); }
            else
            { return Vector4.Zero; }
        }

        public float get_damage(int i)
        {
            if (i <= gameObjectCount)
            { return gameObjects[i].get_damage(); }
            else
            { return 0; }
        }

        public void set_damage(int i, float D)
        {
            // Lowers HP only. The next update retires the shot once it is gone.
            if (i <= gameObjectCount)
            { gameObjects[i].add_HP(-D); }
        }

        /// <summary>
        /// Draws every enemy gameObject currently running.
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1)
            { return; }

            DrawGameObjects();
        }

        //オブジェクトの描画を行う
        void DrawGameObjects()
        {



            // A single additive pass at full size, after which DestinationBlend is reset to
            // InverseSourceAlpha for later components.
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1.00f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

        }


        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                //VertexBufferに設定するInstance情報用の配列がInstancedModelPartの最大数より小さい場合はサイズを拡張する
                if (instanceParam0.Length < part.MaxInstances)
                {
                    // The three arrays are grown together so each holds a full batch for this
                    // part.
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }

                //Effectを取得
                var effect = part.Effect;

                //Effect.Begin()
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());


                int gameObjectIndex = 0;
                // Batches of at most MaxInstances. With 30 shots and a limit of 50, all fit in one
                // draw.
                while (gameObjectIndex < gameObjectCount)
                {
                    int remaining = gameObjectCount - gameObjectIndex;
                    int instanceCount = Math.Min(remaining, part.MaxInstances);

                    for (int instanceIndex = 0; instanceIndex < instanceCount; ++instanceIndex)
                    {
                        var gameObject = gameObjects[gameObjectIndex];

                        instanceParam0[instanceIndex].X = gameObject.Position.X;
                        instanceParam0[instanceIndex].Y = gameObject.Position.Y;
                        instanceParam0[instanceIndex].Z = gameObject.Position.Z;
                        instanceParam0[instanceIndex].W = gameObject.Scale* scl;

                        instanceParam1[instanceIndex].X = gameObject.RotateAxis.X;
                        instanceParam1[instanceIndex].Y = gameObject.RotateAxis.Y;
                        instanceParam1[instanceIndex].Z = gameObject.RotateAxis.Z;
                        instanceParam1[instanceIndex].W = gameObject.Rotation;

                        instanceParam2[instanceIndex].X = gameObject.color.X;
                        instanceParam2[instanceIndex].Y = gameObject.color.Y;
                        instanceParam2[instanceIndex].Z = gameObject.color.Z;
                        instanceParam2[instanceIndex].W = gameObject.color.W;

                        gameObjectIndex++;
                    }

                    // The whole arrays are uploaded, but only instanceCount instances are drawn.
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    effect.CommitChanges();
                    part.Draw(instanceCount);
                }
                part.End();

            }

        }

        /// <summary>
        /// 仮想関数
        /// //指定のクラス型であることを必ずしもチェックしない
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            // Always returns 0. Collision goes through hit_check_damage.
            return 0;
        }

    }

}
