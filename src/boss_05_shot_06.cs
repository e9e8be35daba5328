/*
 * Runs a pool of up to 100 enemy projectiles that spawn one another in hexagonal rings, ease
 * toward anchor points, link to nearby siblings with shots, and explode when removed. set_obj
 * places a root. In UpdateGameObjects, each object older than 60 frames spawns children through
 * set_obj_2 every 5 frames while its action_mode is positive, and every pair whose anchors lie
 * between 10 and 27 units apart fires a shot through the child shot component. Removed objects may
 * drop items, add score and spawn explosions, and are then swapped to the end of the array. Bomb
 * contact goes through hit_check_damage, and Draw sends all live objects to the shader in batches
 * for each model part.
 */
using System;
using InstancePipeline;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace jalvaNex
{
    class boss_05_shot_06 : Shot_base_enemy
    {
        /// <summary>
        /// Cap on live objects. The array holds MAX = 110 slots, but targetObjectCount keeps the
        /// count at 100.
        /// </summary>
        public const int InitialGameObjectCount = 100;

        //当たり判定元のオブジェクト
        EYE_STATE eye;
        Game this_game;

        //全体処理用のデータ
        protected const int MAX = InitialGameObjectCount + 10;//描画の最大＋最大当たり判定数


        jiki_shot_03_obj[] gameObjects;

        int targetObjectCount = InitialGameObjectCount;
        int gameObjectCount;

        /// <summary>
        /// Seeded from the constructor argument, so the spawn drift and explosion angles repeat for
        /// the same seed.
        /// </summary>
        System.Random rnd;

        //インスタンシング用のデータ
        Model mod;
        InstancedModel instancedModel;
        /// <summary>
        /// Shader parameter buffers start at 50 entries and are regrown in the draw step to each
        /// model part's MaxInstances.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[InitialGameObjectCount / 2];
        Vector4[] instanceParam1 = new Vector4[InitialGameObjectCount / 2];
        Vector4[] instanceParam2 = new Vector4[InitialGameObjectCount / 2];

        //インスタンシングではなく、インスタンシング用の四角ポリゴンのデータを使う。
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        /// <summary>
        /// Child component that receives the trail effect spawned on every other frame of each
        /// object.
        /// </summary>
        jiki_shot_01_effect_enemy effect;

        /// <summary>
        /// Set through set_limit_timer. Item drops and score are granted only while it is 0 or
        /// more.
        /// </summary>
        float limit_timer = 0;

        /// <summary>
        /// Child shot component that carries the linking shots. Its hits count in hit_check_damage,
        /// and void_shot clears it.
        /// </summary>
        boss_05_shot_05_shot shot;

        Vector3 target_pos = Vector3.Zero;

        const int TR_MAX = 6;
        /// <summary>
        /// Six offsets 25 units from the origin: (0, −25, 0) rotated about Z by 0, 60, … 300
        /// degrees. Adjacent points are 25 apart and opposite points 50 apart, which matters for
        /// the 10 to 27 linking range in UpdateGameObjects.
        /// </summary>
        Vector3[] target_rist = new Vector3[TR_MAX];


        public boss_05_shot_06(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            //色々コピー
            this_game = game;
            eye = E;
            all_e = AL;//全体処理を持つクラスのポインタ

            rnd = new System.Random(Random_Seed);


            effect = new jiki_shot_01_effect_enemy(game, E, AL, Random_Seed);
            game.Components.Add(effect);


            shot = new boss_05_shot_05_shot(game, E, AL, Random_Seed);
            game.Components.Add(shot);

            this.DrawOrder = 65;


            Matrix roll = Matrix.Identity;

            Vector3 v = new Vector3(0.0f, -25.0f, 0.0f);

            roll = Matrix.Identity;
            roll = roll * Matrix.CreateRotationZ(MathHelper.ToRadians(0.0f));
            target_rist[0] = Vector3.Transform(v, roll);

            roll = Matrix.Identity;
            roll = roll * Matrix.CreateRotationZ(MathHelper.ToRadians(60.0f));
            target_rist[1] = Vector3.Transform(v, roll);

            roll = Matrix.Identity;
            roll = roll * Matrix.CreateRotationZ(MathHelper.ToRadians(60.0f*2.0f));
            target_rist[2] = Vector3.Transform(v, roll);

            roll = Matrix.Identity;
            roll = roll * Matrix.CreateRotationZ(MathHelper.ToRadians(60.0f*3.0f));
            target_rist[3] = Vector3.Transform(v, roll);

            roll = Matrix.Identity;
            roll = roll * Matrix.CreateRotationZ(MathHelper.ToRadians(60.0f * 4.0f));
            target_rist[4] = Vector3.Transform(v, roll);

            roll = Matrix.Identity;
            roll = roll * Matrix.CreateRotationZ(MathHelper.ToRadians(60.0f * 5.0f));
            target_rist[5] = Vector3.Transform(v, roll);

        }

        protected override void Dispose(bool disposing)
        {
            // The two child components created in the constructor are disposed together with this
            // one.
            effect.Dispose();
            shot.Dispose();

            base.Dispose(disposing);
        }

        //CustomModelProcessor.UseInstancingで有効にしといてね
        protected override void LoadContent()
        {
            // Load the model that we are going to display as multiple instances.
            mod = this_game.Content.Load<Model>(@"MODEL/ENEMY/ST6/BOSS/s5/s/shot05_shot");

            instancedModel = this_game.Content.Load<InstancedModel>(@"MODEL/ENEMY/ST6/BOSS/s5/s/shot05_shot_in");
            // DrawGameObjectsWithShaderInstancing relies on this technique, feeding per-instance
            // data through effect parameters.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            // The object array is created here, so set_obj and set_obj_2 must not be called before
            // content has loaded.
            InitializeGameObjects();
        }


        //デフォの作成(new回したころ一回だけ)
        private void InitializeGameObjects()
        {
            // Slots at gameObjectCount and above are spare; each set call fills slot
            // gameObjectCount and then increments it.
            gameObjects = new jiki_shot_03_obj[MAX];
            gameObjectCount = 0;
        }


        //オブジェクトのセット　障害物
        public void set_obj(Vector3 P, Vector3 TP, Vector3 R, float SCL, float act)
        {
            // Objects live on the Z = 0 plane.
            P.Z = 0;

            // When the pool is full, the call does nothing.
            if (gameObjectCount < targetObjectCount)
            {

                //色
                Vector3 plus = new Vector3(0.0f, 0.0f, 0.0f);

                Vector4 a_h = new Vector4(R.X, R.Y, R.Z, 0);


                Vector3 v_move = Vector3.Zero;

                // Random drift: Y in [−1, 1) and Z in [−0.5, 0.5).
                v_move.Y = ((float)rnd.NextDouble() - 0.5f) * 2.0f;
                v_move.Z = ((float)rnd.NextDouble() - 0.5f) * 1.0f;
                

                Vector4 color = new Vector4(1.2f, 0.35f, 0.1f, 1);
                color.W = 1;
                // Roots get −1 in the slot where set_obj_2 passes its index, and UpdateGameObjects
                // tells these cases apart by scall_vect.
                gameObjects[gameObjectCount++].set_obj(P, 450.0f, SCL, -1/*本体は-1*/, Vector3.Zero, a_h, v_move, color, 0);

                // Roots have 25000 HP, against 4000 for spawned children.
                gameObjects[gameObjectCount - 1].set_HP(500 * 50);
                gameObjects[gameObjectCount - 1].set_damage(0.5f);

                //敵の当たり判定
                //デカさからどんくらい少ないかはわかるようにする
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(2.5f, 0.0f, 0.0f, 10500.0f + 50.5f));//X,Y,Angle,WはHPにダメージを与える

                // target_pos is the anchor the object eases toward during its first 90 frames.
                gameObjects[gameObjectCount - 1].target_pos = TP;

                // action_mode is the number of spawn passes left; each pass in UpdateGameObjects
                // lowers it by 1.
                gameObjects[gameObjectCount - 1].action_mode = act;


            }

        }

        
        /// <summary>
        /// Spawns one child aimed at a hexagon point around P and returns 1, or returns 0 without
        /// spawning when the pool is full. now chooses the point: now % 10 indexes target_rist, and
        /// a now of 20 or more halves the radius. Example: now = 23 gives l = 0.5 and index 3, the
        /// point rotated 180°, so the anchor is P + (0, 12.5, 0).
        /// </summary>
        public int set_obj_2(int now, Vector3 P, Vector3 R, float SCL, float act)
        {
            P.Z = 0;

            if (gameObjectCount < targetObjectCount)
            {

                //色
                Vector3 plus = new Vector3(0.0f, 0.0f, 0.0f);

                Vector4 a_h = new Vector4(R.X, R.Y, R.Z, 0);


                Vector3 v_move = Vector3.Zero;

                v_move.Y = ((float)rnd.NextDouble() - 0.5f) * 2.0f;
                v_move.Z = ((float)rnd.NextDouble() - 0.5f) * 1.0f;

                int n=now;
                float l = 1.0f;
                if (n >= 20)
                {
                    l = 0.5f;
                    
                }
                // Callers pass 0–5, 10–15 or 20–25, so the index always stays within TR_MAX.
                n %= 10;

                Vector3 TP = target_rist[n]*l;

                Vector4 color = new Vector4(1.2f, 0.35f, 0.1f, 1);
                color.W = 1;
                gameObjects[gameObjectCount++].set_obj(P, 450.0f, SCL, now, Vector3.Zero, a_h, v_move, color, 0);

                gameObjects[gameObjectCount - 1].set_HP(80 * 50);
                gameObjects[gameObjectCount - 1].set_damage(0.5f);

                //敵の当たり判定
                //デカさからどんくらい少ないかはわかるようにする
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(2.5f, 0.0f, 0.0f, 10500.0f + 50.5f));//X,Y,Angle,WはHPにダメージを与える

                // The anchor is relative to the spawn position, so each new ring is centred on the
                // object that spawned it.
                gameObjects[gameObjectCount - 1].target_pos = P + TP;

                gameObjects[gameObjectCount - 1].action_mode = act;


                return 1;
            }

            return 0;

        }


        public void set_target_pos(Vector3 P)
        {
            target_pos = P;
        }

        /// <summary>
        /// i advances only for live objects. A removed object is replaced by the last one, which is
        /// then checked at the same index. The loop bound is read again on each pass, so children
        /// appended by set_obj_2 are also updated in the same frame.
        /// </summary>
        protected override void UpdateGameObjects(float dt)
        {
            for (int i = 0; i < gameObjectCount; )
            {
                if (gameObjects[i].Update(1.4f,eye))
                {
                    // The trail effect is spawned only on even action_timer values.
                    if (gameObjects[i].action_timer % 2 == 0)
                        effect.set_obj(4.0f, gameObjects[i].Position, 1.2f, 0.05f, new Vector4(1.5f, 0.5f, 0.1f, 1));

                    //攻撃中か
                    if (gameObjects[i].action_timer < 90)
                    {
                        // Eases toward the anchor: the gap shrinks to 95% each frame. An object 25
                        // units away is 23.75 away after one frame and about 2.5 away after 45
                        // frames.
                        gameObjects[i].Position -= gameObjects[i].target_pos;
                        gameObjects[i].Position *= 0.95f;
                        gameObjects[i].Position += gameObjects[i].target_pos;
                    }
                    
                    // From frame 61, every fifth frame an object with action_mode above 0 spawns.
                    // A root spawns a ring of six (indices 0–5, action_mode 1). Below 10, an
                    // object spawns one child at index scall_vect + 10 (action_mode 1). Any other
                    // object spawns six at half radius (indices 20–25, action_mode 0), and those
                    // spawn nothing. action_mode drops by 1 even when the pool was full and
                    // nothing spawned.
                    if (gameObjects[i].action_timer > 60)
                    {
                        if (gameObjects[i].action_timer % 5 == 0)
                        {
                            if (gameObjects[i].action_mode > 0)
                            {
                                
                                
                                if (gameObjects[i].scall_vect==-1)
                                {
                                    for (int c=0; c < TR_MAX; c++)
                                    {
                                        set_obj_2(
                                            c, gameObjects[i].Position, gameObjects[i].move_roll, 2.5f, 1.0f
                                        );
                                    }
                                    gameObjects[i].action_mode -= 1;
                                }
                                else
                                {
                                    if (gameObjects[i].scall_vect < 10)
                                    {
                                        set_obj_2(
                                            (int)gameObjects[i].scall_vect+10, gameObjects[i].Position, gameObjects[i].move_roll, 2.5f, 1.0f
                                        );
                                    }
                                    else {
                                        for (int c = 0; c < TR_MAX; c++)
                                        {
                                            set_obj_2(
                                                c + 20, gameObjects[i].Position, gameObjects[i].move_roll, 2.5f, 0.0f
                                            );
                                        }
                                    }

                                    gameObjects[i].action_mode -= 1;
                                }
                            }
                        }
                    }
                    
                    //射撃
                    if (gameObjects[i].action_timer > 2)
                    {
                        for (int c = 0; c < gameObjectCount; c++)
                        {
                            if (c != i)
                            {
                                if (gameObjects[c].action_timer >= 2)
                                {
                                    if (gameObjects[c].HP >= 5 || gameObjects[c].LifeTime >= 5)
                                    {
                                        float n = 30;

                                        float l = gameObjects[i].action_timer;
                                        float l2 = gameObjects[c].action_timer;
                                        if (l2 < l) { l = l2; }

                                        if (l > n) { l = n; }

                                        Vector3 temp = gameObjects[c].target_pos - gameObjects[i].target_pos;
                                        Vector3 temp_2 = gameObjects[c].Position - gameObjects[i].Position;

                                        if (temp.Length() < 27.0f)
                                        {
                                            if (temp.Length() > 10.0f)
                                            {
                                                gameObjects[i].move_roll = all_e.homing_EX(
                                                    gameObjects[i].Position, gameObjects[i].move_roll,
                                                    gameObjects[c].Position, 0
                                                );

                                                shot.set_obj(gameObjects[i].Position,
                                                    gameObjects[i].move_roll,
                                                    temp_2.Length(), 1.0f
                                                );
                                            }
                                        }
                                    }
                                }
                            }

                        }
                    }

                    i++;
                }
                else
                {
                    // Update returned false. Only objects with HP below 0 or LifeTime at most 0
                    // explode and play a sound. An object shot down (HP below 0) while limit_timer
                    // is 0 or more also drops an item and adds 20 score.
                    if (gameObjects[i].HP < 0 || gameObjects[i].LifeTime <= 0)
                    {
                     
                        //爆発など
                        if (limit_timer >= 0)
                        {
                            if (gameObjects[i].HP < 0)
                            {
                                all_e.item.set_obj(
                                    gameObjects[i].Position,
                                    10,
                                    new Vector4(1, 1, 1, 1) * 1.5f,
                                    1.1f * gameObjects[i].Scale,
                                    0.6f, 120
                                );

                                all_e.add_score(20.0f);
                            }
                        }

                        set_bom(i, 1);
                        all_e.se.play_se_bom(3);
                    }


                    // Marks the slot as spent before it is swapped to the tail.
                    gameObjects[i].HP = -999;
                    gameObjects[i].LifeTime = -999;
                    void_obj(i);

                }
            }

            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        /// <summary>
        /// Swaps slot i with the last live slot and shrinks the count, so removal takes constant
        /// time but live objects do not keep their order.
        /// </summary>
        void void_obj(int i)
        {
            jiki_shot_03_obj o = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = o;
        }
        /// <summary>
        /// Sets every live object's HP to −1 and clears the child shots. The removal branch in
        /// UpdateGameObjects treats HP below 0 as shot down.
        /// </summary>
        public void void_shot()
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                gameObjects[i].HP = -1;
            }

            shot.void_shot();
        }

        public void set_limit_timer(float lt)
        {
            // Also forwarded to the child shots, so both use the same limit.
            limit_timer = lt;
            shot.set_limit_timer(lt);
        }

        /// <summary>
        /// Spawns an explosion at object i. Type 1 (removal) is a large blast plus a light of size
        /// (3 to 4.5) × 2.5, that is 7.5 to 11.25. Type 2 (bomb contact) is a small blast plus a
        /// light of size 3 to 4.5. Any other type is a half-transparent bom_ef burst. Each light
        /// gets a rate of −5% of its size and a random angle from 0 to 180 degrees; with num = 1
        /// the loop runs once.
        /// </summary>
        private void set_bom(int i, int type)
        {
            if (type == 1)
            {

                Vector4 c = gameObjects[i].color;
                c.W = 1.0f;
                all_e.bom_ef_2.set_obj_3(gameObjects[i].Position, 8, 1.1f, 3.0f, 1.8f, c);

                
                float num = 1.0f;
                float start_angle = (float)rnd.NextDouble() * 180.0f;

                for (int p = 0; p < num; p++)
                {
                    float size = ((float)(3.0f + rnd.NextDouble() * 1.5f)) * 2.5f;
                    all_e.light_01.set_obj(
                        gameObjects[i].Position, 15.0f,
                        new Vector3(0.0f, 0.35f, 0.0f),
                        new Vector3(0.0f, 0.0f, ((360.0f / num) * p) + start_angle),
                        Vector3.Zero,
                        size,
                        -size * 0.05f,
                        c
                    );
                }
                return;
            }

            else if (type == 2)
            {
                
                Vector4 c = gameObjects[i].color;
                c.W = 1.0f;
                all_e.bom_ef_2.set_obj_3(gameObjects[i].Position, 2, 0.7f, 1f*2, 1.0f, c);

                

                float num = 1;
                float start_angle = (float)rnd.NextDouble() * 180.0f;

                for (int p = 0; p < num; p++)
                {
                    float size = ((float)(3.0f + rnd.NextDouble() * 1.5f))*1;
                    all_e.light_01.set_obj(
                        gameObjects[i].Position, 4.0f,
                        new Vector3(0.0f, 0.35f, 0.0f),
                        new Vector3(0.0f, 0.0f, ((360.0f / num) * p) + start_angle),
                        Vector3.Zero,
                        size,
                        -size*0.05f,
                        c
                    );
                }
                return;
            }
            else
            {
                Vector4 c = gameObjects[i].color;
                c.W = 0.5f;
                all_e.bom_ef.set_obj(gameObjects[i].Position, 2, 0, c);
            }
        }

        //爆弾との当たり判定
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            // Returns the summed contact damage of the child shots and of every object for which
            // the squared X–Y distance to P is below get_hit_range() plus H.X squared. H.W selects
            // the side effect: 999 only measures, 90550.5 takes D × 10 HP from the object, and any
            // other value spawns a small explosion. A sum of 0 or less returns 0.
            float damage = 0f;

            damage += shot.hit_check_damage_sord(P, H, D);

            for (int i = 0; i < gameObjectCount; i++)
            {
                Vector3 temp = gameObjects[i].Position - P;
                Vector2 a = new Vector2(temp.X, temp.Y);

                //爆弾の当たり判定
                if (a.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                {
                    if (H.W != 999)
                    {
                        if (H.W != 90550.5f)
                        {
                            set_bom(i, 2);
                        }
                        else
                        {
                            gameObjects[i].add_HP(-D * 10);
                        }
                    }
                    damage += gameObjects[i].get_damage();
                }
            }
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

            if (damage > 0)
            {
                return damage;
            }
            return 0.0f;
        }

        //現在、稼働中の障害物の数
        public int get_max()
        {
            // Live objects occupy the indices below this count.
            return gameObjectCount;
        }

        //指定した配列番号の1つの場所を返す
        public Vector3 get_pos(int i)
        {
            // Indices above gameObjectCount return zero values instead of throwing; the accessors
            // below use the same guard.
            Vector3 ret = Vector3.Zero;
            if (i <= gameObjectCount)
            {
                ret = gameObjects[i].Position;
            }
            return ret;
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
        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                // Applies D as HP loss on object i.
                gameObjects[i].add_HP(-D);
            }
        }



        //ここから描画の処理



        //------------


        //表示用インスタンシング描画
        public override void Draw(GameTime gameTime)
        {
            // Nothing is drawn for an empty pool.
            if (gameObjectCount < 1) return;
            DrawGameObjects();
        }

        //gameObjectCountがいる
        //gameObjectが描画するもの
        private void DrawGameObjects()
        {

            //Setup the InstancedModelParts for instancing BEFORE doing this or define the
            //MaxInstances member as a constant.


            DrawGameObjectsWithShaderInstancing(1.0f);

        }
        //初期化に値を入れておく必要あり
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            
            // num counts model parts, so that parts 2 and 3 can be drawn differently from the
            // rest.
            int num = 0;

            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                //Set up the buffer that the objects will use for shader instancing, if it hasn't
                //already been done.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    // The buffers only grow, so they fit the largest MaxInstances of any part.
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }

                //Gets the effect that this model part uses.
                Effect effect = part.Effect;

                //Begin preparing for instancing.
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                int total, objectsToDraw;
                // total is both the object index and the progress counter, so each batch continues
                // where the previous one stopped.
                for (total = 0; total < gameObjectCount; )
                {
                    //Figure out how many objects left to draw and cap it at the MaxInstance
                    //member.
                    objectsToDraw = Math.Min(gameObjectCount - total, part.MaxInstances);

                    for (int current = 0; current < objectsToDraw; current++)
                    {
                        instanceParam0[current].X = gameObjects[total].Position.X;
                        instanceParam0[current].Y = gameObjects[total].Position.Y;
                        instanceParam0[current].Z = gameObjects[total].Position.Z;
                        
                        // Parts 2 and 3 are shown (W is the scale) only on objects with Scale
                        // above 3.5 or scall_vect from 10 to 19; on the rest, W = 0 hides them.
                        // Other parts always draw at Scale × scl × 2, for example 5 for a child of
                        // scale 2.5 at scl 1.
                        if (
                            num == 2 || num == 3)
                        {
                            if (gameObjects[total].Scale > 3.5f
                                ||
                                (
                                (gameObjects[total].scall_vect >= 10) &&
                                (gameObjects[total].scall_vect < 20))
                            )
                            {
                                instanceParam0[current].W = gameObjects[total].Scale * scl * 2.0f;
                            }
                            else {
                                instanceParam0[current].W = 0;
                            }
                        }
                        else {//拡大
                            instanceParam0[current].W = gameObjects[total].Scale * scl * 2.0f;
                        }

                        instanceParam1[current].X = 0;
                        instanceParam1[current].Y = 0;

                        // Spin angle in radians from action_timer taken as degrees, so 90 frames
                        // gives π/2. On objects that pass the Scale/scall_vect test, parts 2 and 3
                        // turn in opposite directions and the other parts do not turn. On all
                        // other objects, every part turns with action_timer.
                        if (gameObjects[total].Scale > 3.5f||
                                (
                                (gameObjects[total].scall_vect >= 10) &&
                                (gameObjects[total].scall_vect < 20))
                            )
                        {
                            if (num == 2)
                            { //回転による磨り潰し
                                instanceParam1[current].Z = MathHelper.ToRadians(gameObjects[total].action_timer);
                            }
                            else if (num == 3)
                            { //回転による磨り潰し
                                instanceParam1[current].Z = MathHelper.ToRadians(-gameObjects[total].action_timer);
                            }
                            else {
                                instanceParam1[current].Z = 0;
                            }
                        }
                        else {
                            instanceParam1[current].Z = MathHelper.ToRadians(gameObjects[total].action_timer);
                            
                        }
                        // W carries the object's own Rotation.
                        instanceParam1[current].W = gameObjects[total].Rotation;

                        //色
                        instanceParam2[current].X = 1.0f;
                        // The colour is fixed white for every instance.
                        instanceParam2[current].Y = 1.0f;
                        instanceParam2[current].Z = 1.0f;
                        instanceParam2[current].W = 1.0f;

                        total++;
                    }

                    //Pass values to the shader.
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    // CommitChanges pushes the parameter values to the effect before this batch's
                    // draw call.
                    effect.CommitChanges();

                    //Draw all of the instances for this pass.
                    part.Draw(objectsToDraw);
                }

                //Finish preparing for instancing.
                part.End();

                num++;
            }

        }



        /// <summary>
        /// This base contact check reports no damage for any input.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }

    }
}
