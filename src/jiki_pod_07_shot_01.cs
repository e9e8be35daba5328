/*
 * Manages a pool of up to 100 live jiki_shot_03_obj shots held in an array of 110, and draws them
 * in batches with shader instancing. set_obj adds a shot on the Z = 0 plane and locks it onto the
 * current target from all_e.target. Each Update advances every live shot, emits trail and blast
 * effects on set frames, and removes finished shots by swapping them to the end of the live range.
 * hit_check_damage tests a probe against every live shot, damages those it touches and returns
 * their summed damage. LoadContent must run before set_obj, hit checks or drawing, because it
 * loads the instanced model and allocates the pool.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using InstancePipeline;

namespace jalvaNex
{
    class jiki_pod_07_shot_01 : Microsoft.Xna.Framework.DrawableGameComponent
    {


        // *** 変数
        public const int InitialGameObjectCount = 100;
        /// <summary>
        /// Array size of 110, ten slots above the live cap of 100.
        /// </summary>
        protected const int MAX = InitialGameObjectCount + 10;//1フレーム動く最大数


        /// <summary>
        /// そのほか
        /// </summary>
        int targetObjectCount = InitialGameObjectCount;
        EYE_STATE eye;
        Game this_game;
        jiki_shot_03_obj[] gameObjects;
        /// <summary>
        /// gameObjects[0] to gameObjects[gameObjectCount - 1] are live; slots past that hold
        /// removed shots parked there by void_obj.
        /// </summary>
        int gameObjectCount;
        Random rnd;

        Model mod;
        InstancedModel instancedModel;
        /// <summary>
        /// Per-batch shader parameter buffers, sized 50 at first and regrown in the instancing draw
        /// method to a part's MaxInstances when that is larger.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        Vector3 target_pos=Vector3.Zero;


        /// <summary>
        /// 各エフェクトパーツ
        /// </summary>
        All_effect all_e;
        jiki_shot_01_effect effect;
        float limit_timer;


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public jiki_pod_07_shot_01(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {

            this_game = game;

            eye = E;

            all_e = AL;
            
            // Its own Random, seeded with the seed passed in, drives the shot jitter.
            rnd = new Random(Random_Seed);

            effect = new jiki_shot_01_effect(game, E, AL, Random_Seed);
            // The centre effect is registered as a separate component; Dispose releases it before
            // the base class.
            game.Components.Add(effect);

            // DrawOrder 65 draws shots after components with lower DrawOrder, such as the pod at
            // 50.
            DrawOrder = 65;

        }


        /// <summary>
        /// 終了
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            effect.Dispose();
            base.Dispose(disposing);
        }



        /// <summary>
        /// 内容物読み込み
        /// </summary>
        protected override void LoadContent()
        {
            //モデル
            mod = this_game.Content.Load<Model>("MODEL/jiki/jiki_shot_03");

            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/jiki_shot_03_in");
            // With shader instancing, per-instance data goes into effect parameter arrays, filled
            // in DrawGameObjectsWithShaderInstancing.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            // The pool is created here, after the models have loaded.
            InitializeGameObjects();

        }



        /// <summary>
        /// Initialize Objects
        /// </summary>
        private void InitializeGameObjects()
        {

            gameObjects = new jiki_shot_03_obj[MAX];
            gameObjectCount = 0;

        }



        /// <summary>
        /// オブジェクトセット
        /// </summary>
        public void set_obj(Vector3 P, Vector3 R)
        {

            // Every shot is flattened onto the Z = 0 plane.
            P.Z = 0f;

            // Once 100 shots are live, further requests are dropped without notice.
            if (gameObjectCount < targetObjectCount)
            {



                Vector3 V = new Vector3(0f, 1f, 0f);
                Vector4 C = new Vector4(R.X, R.Y, R.Z, 0f);


                Vector3 RM = Vector3.Zero;
                // RM.Y gets a random value in [-7.5, 7.5).
                RM.Y = ((float)rnd.NextDouble() - 0.5f) * 15f;



                //玉セット
                if (gameObjectCount < targetObjectCount)
                {

                    Vector4 color = new Vector4(1.4f, 0.25f, 0.05f, 1f);
                    color.W = 1f;

                    // gameObjectCount++ claims the next free slot; the lines below reach that slot
                    // as gameObjectCount - 1.
                    gameObjects[gameObjectCount++].set_obj(
                        P, 40f, 1f, 0f,
                        V, C, RM,
                        color, rnd.Next(-10, 10));

                    // HP 1000 against the 100 taken per hit in hit_check_damage: ten hits bring it
                    // to 0 and the eleventh takes it below zero.
                    gameObjects[gameObjectCount - 1].set_HP(1000f);
                    gameObjects[gameObjectCount - 1].set_damage(10f);
                    gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(1f, 0f, 0f, 10f));

                    // The shot is locked onto the current target ID and that target's position at
                    // the moment of firing.
                    int j = all_e.target.get_ID();
                    gameObjects[gameObjectCount - 1].set_target(j, all_e.target.get_pos(j));

                }

            }

        }


        /// <summary>
        /// ターゲット位置
        /// </summary>
        public void set_target_pos(Vector3 P)
        {

            target_pos = P;

        }




        /// <summary>
        /// Update
        /// </summary>
        public override void Update(GameTime gameTime)
        {


            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            UpdateGameObjects(dt);


        }


        /// <summary>
        /// pbject update
        /// </summary>
        private void UpdateGameObjects(float dt)
        {

            // There is no increment in the loop header: i advances only for shots that are kept,
            // because void_obj moves the last live shot into slot i and that shot must be checked
            // too.
            for (int i = 0; i < gameObjectCount; )
            {

                // A true return from the shot's own Update means it stays in the pool this frame.
                if (gameObjects[i].Update(1.4f, eye) == true)
                {

                    // Speed falls with remaining life: full life gives 1.0, half gives 0.55, none
                    // gives 0.1.
                    gameObjects[i].Velocity.Y = 0.1f + 0.9f * gameObjects[i].LifeTime / gameObjects[i].LifeTime_def;

                    float scl_rate = gameObjects[i].LifeTime / gameObjects[i].LifeTime_def;
                    // Effect scale runs from 7 at full life down to 4 at the end.
                    float scl=4f + 3f * scl_rate;
                    // On action_timer values 6, 9, 12 and so on, a centre effect and a blast are
                    // emitted, their strength shrinking with remaining life.
                    if (gameObjects[i].action_timer > 3f && gameObjects[i].action_timer % 3f == 0f)
                    {

                        //中央
                        effect.set_obj(20f * scl_rate, gameObjects[i].Position,
                            scl * 0.8f, -0.05f * scl_rate,
                            new Vector4(1.4f, 0.2f, 0.05f, 1f));


                        //爆発
                        all_e.atk_bom.set_obj(gameObjects[i].Position,
                        20f * scl_rate, scl, -0.05f * scl_rate, 50f * scl_rate,
                        gameObjects[i].color, 0);

                    }


                    // Trail puffs appear on action_timer values 5, 10, 15 and so on.
                    if (gameObjects[i].action_timer > 1 && gameObjects[i].action_timer % 5f == 0f)
                    {

                        //軌跡
                        all_e.bom_ef_3.set_obj(gameObjects[i].Position,
                        8f, scl * 0.7f, 0.1f * scl_rate, gameObjects[i].color);
                    
                    }


                    i++;

                }
                else
                {

                    // The blast and sound play only when the shot has HP below zero or no life
                    // left; any other removal is silent.
                    if (gameObjects[i].HP < 0f || gameObjects[i].LifeTime <= 0f)
                    {

                        //爆発
                        all_e.atk_bom.set_obj(gameObjects[i].Position, 10f, 5f, -0.25f, 40f, Vector4.One, 0);
                        all_e.se.play_se_bom(3);

                    }

                    void_obj(i);

                }

            }

            // Keeps gameObjectCount no larger than targetObjectCount.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

        }





        /// <summary>
        /// オブジェクト停止
        /// </summary>
        private void void_obj(int i)
        {
            // Swap-remove: the last live shot moves into slot i and the removed one is parked just
            // past the live range, so removal is O(1) and shot order is not kept.
            jiki_shot_03_obj obj = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = obj;
        }


        /// <summary>
        /// 消す
        /// </summary>
        public void void_shot()
        {
            // Sets HP to -1 on every live shot; when a shot is removed, the removal branch in
            // UpdateGameObjects sees HP below zero and plays the blast.
            for (int i = 0; i < gameObjectCount; i++)
            {
                gameObjects[i].HP = -1f;
            }
        }


        /// <summary>
        /// 寿命変更
        /// </summary>
        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
        }


        // 爆発セット
        private void set_bom(int i, int type)
        {

            // Type 1 uses bom_ef_2 at full alpha; any other type uses bom_ef at alpha 0.5. This
            // class calls it only with 0.
            if (type == 1)
            {
                Vector4 color = gameObjects[i].color;
                color.W = 1f;

                all_e.bom_ef_2.set_obj_3(gameObjects[i].Position, 3,
                        0.7f, 1f, 0.1f,
                        color);
            }
            else
            {

                Vector4 color = gameObjects[i].color;
                color.W = 0.5f;

                all_e.bom_ef.set_obj(gameObjects[i].Position,
                        1, 0, color);
            }

        }



        /// <summary>
        /// 判定
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {

            // An empty pool returns 0 at once.
            if (gameObjectCount <= 0) { return 0f; }

            float R = 0f;


            //判定
            for (int i = 0; i < gameObjectCount; i++)
            {

                //奥行き
                float deep = P.Z - gameObjects[i].Position.Z;
                // Depth test first: the squared Z gap is compared with get_hit_range() plus H.X
                // squared, and only then is the XY distance checked against the same bound.
                if (deep * deep <= gameObjects[i].get_hit_range() + H.X * H.X)
                {

                    //距離
                    Vector3 pos = gameObjects[i].Position - P;
                    Vector2 len = new Vector2(pos.X, pos.Y);
                    // Example: a get_hit_range() of 1 and an H.X of 0.5 give a bound of 1.25, so
                    // an XY gap of 1.1 (1.21 squared) hits and one of 1.2 (1.44 squared) does not.
                    if (len.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                    {

                        //爆発
                        set_bom(i, 0);

                        //ダメージ
                        gameObjects[i].add_HP(-100f);
                        // Each touched shot loses 100 HP and adds its damage, 10 as set in
                        // set_obj, to the total; several shots can hit in one call.
                        R += gameObjects[i].get_damage();

                    }

                }

            }

            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

            // A total of zero or less is reported as 0.
            if (R > 0) { return R; }
            return 0f;

        }



        /// <summary>
        /// 渡す
        /// </summary>
        public int get_max()
        {

            // The live shot count, which bounds the indices used by the accessors below.
            return gameObjectCount;

        }


        public Vector3 get_pos(int i)
        {

            Vector3 R = Vector3.Zero;
            // For i above gameObjectCount, the zero vector is returned.
            if (i <= gameObjectCount)
            {
                R = gameObjects[i].Position;
            }

            return R;

        }


        public Vector4 get_hit_size(int i)
        {

            // For i above gameObjectCount, Vector4.Zero is returned.
            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_hit_size();
            }
            return Vector4.Zero;

        }


        public float get_damage(int i)
        {

            // For i above gameObjectCount, 0 is returned.
            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_damage();
            }
            return 0f;

        }


        public void set_damage(int i, float D)
        {

            // Damage lowers the shot's HP; for i above gameObjectCount, nothing happens.
            if (i <= gameObjectCount)
            {
                gameObjects[i].add_HP(-D);
            }

        }




        /// <summary>
        /// 描き
        /// </summary>
        public override void Draw(GameTime gameTime)
        {


            // Nothing is drawn when the pool is empty.
            if (gameObjectCount < 1) { return; }


            DrawGameObjects();


        }



        /// <summary>
        /// draw all objects
        /// </summary>
        private void DrawGameObjects()
        {
            DrawGameObjectsWithShaderInstancing(1f);
        }



        /// <summary>
        /// Draw with shader instancing
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {



            foreach (InstancedModelPart modelPart in instancedModel.ModelParts)
            {

                // Buffers grow to the part's MaxInstances so that one batch always fits.
                if (instanceParam0.Length < modelPart.MaxInstances)
                {
                    instanceParam0 = new Vector4[modelPart.MaxInstances];
                    instanceParam1 = new Vector4[modelPart.MaxInstances];
                    instanceParam2 = new Vector4[modelPart.MaxInstances];
                }

                Effect effect = modelPart.Effect;
                // Begin takes view, projection and eye position from the shared EYE_STATE.
                modelPart.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());
                for (int i = 0; i < gameObjectCount; )
                {

                    // Batches hold at most MaxInstances shots: 70 live shots with a MaxInstances
                    // of 50 draw as 50 and then 20.
                    int instancesThisPass = Math.Min(gameObjectCount - i, modelPart.MaxInstances);
                    // i advances here together with j, so the outer loop moves on by one batch
                    // each time.
                    for (int j = 0; j < instancesThisPass; ++j, ++i)
                    {

                        // Param0 packs position in XYZ and scale times scl in W; param1 packs the
                        // rotate axis in XYZ and the angle in W; param2 is fixed at ones.
                        instanceParam0[j].X = gameObjects[i].Position.X;
                        instanceParam0[j].Y = gameObjects[i].Position.Y;
                        instanceParam0[j].Z = gameObjects[i].Position.Z;
                        instanceParam0[j].W = gameObjects[i].Scale * scl;

                        instanceParam1[j].X = gameObjects[i].RotateAxis.X;
                        instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
                        instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
                        instanceParam1[j].W = gameObjects[i].Rotation;

                        instanceParam2[j].X = 1.0f;
                        instanceParam2[j].Y = 1.0f;
                        instanceParam2[j].Z = 1.0f;
                        instanceParam2[j].W = 1.0f;
                    }

                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    // Commits the arrays before this batch of instancesThisPass shots is drawn.
                    effect.CommitChanges();
                    modelPart.Draw(instancesThisPass);
                }
                modelPart.End();
            }


        }



        /// <summary>
        /// 当たり判定
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            // Always returns 0; POD_07 uses hit_check_damage instead.
            return 0f;
        }


    }

}
