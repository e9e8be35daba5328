/*
 * Keeps a pool of up to 810 struct objects, at most 800 of them live, and adds them through
 * set_obj. Each frame it pulls every live object toward the point from all_e.get_jiki_pos(), spins
 * it, grows or shrinks it and fades it, then draws all live objects in additive, shader-instanced
 * batches. Live objects sit at indices 0 to gameObjectCount-1, and any whose own Update returns
 * false are swapped to the end. Update is skipped entirely while all_e.get_slow(0) is true.
 * LoadContent allocates the pool, so set_obj works only after content has loaded.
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
    class boss_02_effect_02 : Microsoft.Xna.Framework.DrawableGameComponent
    {
        // Change this value to create more or less gameobjects.
        public const int InitialGameObjectCount = 800;
        //もし、ここ（前半イニシャルオブジェクトカウント）以上に配置したければ
        //bom_ef_2のいくつかのパラメータ   maxオブジェクトカウントをUPすること
        //先に最終オブジェクト数を宣言すること
        //以下最終オブジェクト数
        protected const int MAX = 810;

        Microsoft.Xna.Framework.Game this_game;
        /// <summary>
        /// Only the first gameObjectCount entries are meaningful; later slots hold removed objects
        /// kept for reuse.
        /// </summary>
        boss_01_shot_03_obj[] gameObjects;

        /// <summary>
        /// Number of live objects, capped by targetObjectCount in set_obj and again after each
        /// update pass.
        /// </summary>
        private int gameObjectCount;

        // Used for randomly generating shot's position, velocity and rotval.
        private Random rnd;

        //3Dモデル
        Model mod;

        //モデルインスタンシング
        private InstancedModel instancedModel;

        //眼
        EYE_STATE eye;

        //アルファ外すタイマー
        int ef_timer;

        //ゲーム内部処理
        All_effect all_e;

        //停滞演出
        Chip_effect_01 chip; 


        //一人弾幕用モード変数
        float limit_timer;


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
        public boss_02_effect_02(Game game, EYE_STATE E, All_effect AL, int Random_Seed) : base(game)
        {
            this_game = game;
            eye = E;
            all_e= AL;
            rnd = new System.Random(Random_Seed);

            //停滞演出初期
            chip = new Chip_effect_01(game, E, Random_Seed);
            // Registering chip with game.Components lets the game update and draw it on its own;
            // this class keeps the reference so Dispose can release it.
            game.Components.Add(chip);

            // XNA draws higher DrawOrder values later, so these objects go over components with a
            // lower order.
            this.DrawOrder = 70;
        }

        protected override void Dispose(bool disposing)
        {
            // chip was created by this component, so it is disposed here before the base
            // component.
            chip.Dispose();
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Microsoft.Xna.Framework.Graphics.Model>("MODEL/ENEMY/ST2/BOSS/ef1/saku_ef");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST2/BOSS/ef1/saku_ef_in");
            // The ShaderInstanceParams arrays filled in DrawGameObjectsWithShaderInstancing belong
            // to the shader instancing technique chosen here.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);
            // The pool exists only after this call; set_obj before LoadContent would index a null
            // array.
            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            // All MAX slots are allocated once, and the pool is never resized afterwards.
            gameObjects = new boss_01_shot_03_obj[MAX];
            gameObjectCount = 0;
        }

        //=============================
        //ボス１弾道設定
        //=============================
        //座標
        //移動量
        //寿命
        //スケール
        //ターン設定
        //存在色
        //位置初期
        //初期演出用角度
        public void set_obj(Vector3 P, Vector3 r ,float LT, float scal,float scal_v, Vector4 COL,Vector3 RS, float rollS)
        {
            // Once targetObjectCount objects are live, the request is dropped without notice.
            if (gameObjectCount < targetObjectCount)
            {
                // Objects start motionless; their movement comes only from the pull toward the
                // get_jiki_pos point in UpdateGameObjects.
                Vector3 vel = new Vector3(0f, 0f, 0f);


                Vector4 rotval = new Vector4(r.X,r.Y,r.Z,0f);
                // Only the Z angle is given in degrees. get_roll converts it back, so callers work
                // in degrees for Z.
                RS.Z = MathHelper.ToRadians(RS.Z);

                // gameObjectCount++ claims the next slot, so the two setters below reach the same
                // object through gameObjectCount - 1.
                gameObjects[gameObjectCount++].set_obj(P, LT, scal,scal_v, vel, rotval, RS, COL);
                //Hitサイズを無限に設定
                float hp = 1000f;
                gameObjects[gameObjectCount - 1].set_HP(hp);
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(1f, 0f, 0f, 50350.1f));
            }
        }

        //アップデート
        public override void Update(GameTime gameTime)
        {
            // While the slow flag for index 0 is set, the whole update, timer included, is skipped
            // and the objects freeze in place.
            if (all_e.get_slow(0) == true) { return; }

            // dt is passed as 0 and UpdateGameObjects never reads it; each object's Update gets a
            // fixed step of 2.
            UpdateGameObjects(0f);
            ef_timer++;
            // ef_timer counts only non-slowed updates and wraps to 0 after passing 100.
            if (ef_timer > 100) { ef_timer = 0; }
        }


        //======================
        //GameObject更新
        //======================
        //float dt
        private void UpdateGameObjects(float dt)
        {
            //デカール位置調整用
            Vector3 Add_P = all_e.get_jiki_pos();
            // Each surviving object is pulled toward Add_P by scaling its offset from that point
            // by 0.6. With Add_P at (10,0,0) and the object at (20,0,0), the offset 10 becomes 6
            // and the object lands at (16,0,0), so 40% of the gap closes every frame. i advances
            // only for survivors, and the object swapped into slot i after a removal is handled in
            // the same pass.
            for (int i = 0; i < gameObjectCount; )
            {
                //漂う演出
                if (gameObjects[i].Update(2f,eye))
                {
                    //原点を自機部分にする
                    //グローバルからローカル
                    gameObjects[i].Position -= Add_P;
                    //加算誤差に影響するので修正部分を忘れない
                    //加速誤差修正部分
                    gameObjects[i].Position = gameObjects[i].Position * 0.6f;
                    //現在のローカル位置を合わせる
                    gameObjects[i].Position += Add_P;
                    /////
                    //原点を自機部分にする
                    gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                    // Each RotateAxis component advances by the matching RollV component and is
                    // then passed through FastMath.NormalizeRotation.
                    gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Z + gameObjects[i].RollV.Z);
                    /////
                    //原点を自機部分にする
                    //デカール位置部分忘れたので修正をかけた
                    if (gameObjects[i].Scale < 7f) {
                        // Below 7 the scale grows by 5% before scall_vect is added. For example, 2
                        // becomes 2.1 and, with scall_vect -0.5, ends at 1.6. At 7 or above, only
                        // scall_vect changes it.
                        gameObjects[i].Scale = gameObjects[i].Scale * 1.05f;
                    }
                    gameObjects[i].Scale = gameObjects[i].Scale+ gameObjects[i].scall_vect;
                    // When the scale reaches zero or below, HP is set to -1, the same marker
                    // void_shot puts on every object.
                    if (gameObjects[i].Scale <= 0f)
                    {
                        //Hide演出
                        gameObjects[i].HP = -1f;
                    }

                    //消滅演出
                    if (gameObjects[i].LifeTime > 30f)
                    {
                        gameObjects[i].color.W = 1f;
                    }
                    else
                    {
                        // Alpha stays 1 while LifeTime is above 30 and then falls linearly:
                        // LifeTime 15 gives 0.5 and LifeTime 0 gives 0.
                        gameObjects[i].color.W = gameObjects[i].LifeTime / 30f;
                    }
                    i++;
                }
                else
                {
                    // void_obj moves the last live object into slot i, which is why i is not
                    // advanced here.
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
            // Swap-with-last removal. With 5 live objects and i = 1, slot 1 takes slot 4's object,
            // the removed one is parked at slot 4 and the count drops to 4. The order of objects
            // is not kept.
            gameObjects[i] = gameObjects[--gameObjectCount];

            // Now copy our object down to the end of the list. We want to reuse this one for the next spawn.
            gameObjects[gameObjectCount] = tempobj;
        }

        public void void_shot()
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                // Only HP changes here. The objects stay in the pool until UpdateGameObjects
                // removes them when their Update returns false.
                gameObjects[i].HP = -1f;
            }
        }

        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
        }

        //****************
        //地面の数を取得
        //****************
        //所在（固有 = i）
        public int get_max()
        {
            // Valid indices for the getters below run from 0 to one less than this count.
            return gameObjectCount;
        }
        public bool get_shot_flg(int i, float x)
        {
            bool a = false;

            // True once LifeTime has fallen more than x below its starting LifeTime_def. With
            // LifeTime_def 100 and x 20, it turns true when LifeTime drops under 80.
            if (i <= gameObjectCount) { if (gameObjects[i].LifeTime < gameObjects[i].LifeTime_def - x) { a = true; }  } else { }

            return a;
        }

        public float get_life_timer(int i)
        {
            float a = 0f;

            if (i <= gameObjectCount) { a = gameObjects[i].LifeTime; } else { }

            return a;
        }


        public Vector3 get_pos(int i)
        {
            Vector3 a = Vector3.Zero;
            if (i <= gameObjectCount) { a = gameObjects[i].Position; } else { }

            return a;
        }
        public Vector3 get_roll(int i)
        {
            Vector3 a = Vector3.Zero;
            // Z comes back in degrees, undoing the radians conversion in set_obj; X and Y are
            // returned as stored.
            if (i <= gameObjectCount) { a = gameObjects[i].RotateAxis; a.Z = MathHelper.ToDegrees(a.Z); } else { }

            return a;
        }

        public Vector3 get_shot_pos(int i)
        {
            Vector3 a = Vector3.Zero;
            if (i <= gameObjectCount)
            {
                // Builds a point 2*Scale along local Y and rotates it about Z by the object's
                // angle. With Scale 3 and RotateAxis.Z = π/2, this gives (-6,0,0). The result is
                // an offset and is not added to Position.
                a = new Vector3(0f, 2f * gameObjects[i].Scale, 0f);

                a = Vector3.Transform(a, Matrix.CreateRotationZ(gameObjects[i].RotateAxis.Z));
            }
            else { }

            return a;
        }


        //==========================
        //gameobject描画
        //==========================
        //こっちでカメラを渡してここで描く
        public override void Draw(GameTime gameTime)
        {
            // With an empty pool nothing is drawn, and the blend state is left untouched.
            if (gameObjectCount < 1) { return; }
            DrawGameObjects();
        }

        private void DrawGameObjects()
        {

            // DestinationBlend One adds the objects onto what is already drawn; the line after the
            // draw restores InverseSourceAlpha for later components.
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        //モデル描画インスタンシング
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // The parameter arrays grow to the part's MaxInstances so one batch always fits;
                // they never shrink.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }
                Effect effect = part.Effect;

                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                // Objects go in batches of at most MaxInstances. For example, 120 objects with
                // MaxInstances 50 draw as 50, 50 and 20.
                for (int instanceOffset = 0; instanceOffset < gameObjectCount; instanceOffset += part.MaxInstances)
                {
                    int instanceCount = Math.Min(gameObjectCount - instanceOffset, part.MaxInstances);

                    
                    for (int i = 0; i < instanceCount; i++)
                    {
                        // Each instance sends position with scale in W, the rotation axis with
                        // Rotation in W, and the RGBA color whose alpha is the fade set in
                        // UpdateGameObjects.
                        instanceParam0[i].X = gameObjects[i + instanceOffset].Position.X;
                        instanceParam0[i].Y = gameObjects[i + instanceOffset].Position.Y;
                        instanceParam0[i].Z = gameObjects[i + instanceOffset].Position.Z;
                        instanceParam0[i].W = gameObjects[i + instanceOffset].Scale * scl;

                        instanceParam1[i].X = gameObjects[i + instanceOffset].RotateAxis.X;
                        instanceParam1[i].Y = gameObjects[i + instanceOffset].RotateAxis.Y;
                        instanceParam1[i].Z = gameObjects[i + instanceOffset].RotateAxis.Z;
                        instanceParam1[i].W = gameObjects[i + instanceOffset].Rotation;
                        instanceParam2[i].X = gameObjects[i + instanceOffset].color.X;
                        instanceParam2[i].Y = gameObjects[i + instanceOffset].color.Y;
                        instanceParam2[i].Z = gameObjects[i + instanceOffset].color.Z;
                        instanceParam2[i].W = gameObjects[i + instanceOffset].color.W;
                    }

                    // The whole arrays are sent even for a short last batch; instanceCount tells
                    // part.Draw how many entries the batch uses.
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);

                    // CommitChanges pushes the new parameter values inside the pass opened by
                    // part.Begin, before part.Draw uses them.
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
