/*
 * Manages a pool of up to 300 enemy shots packed at the front of gameObjects, indices 0 to
 * gameObjectCount - 1. LoadContent loads the models and creates the pool, so it must run before
 * set_obj adds shots. Each update moves and spins every live shot, emits a trail through the
 * companion effect component, and removes expired or destroyed shots by swapping them out of the
 * live range. hit_check_damage_sord tests a sphere against each shot as a line segment, and Draw
 * renders the live shots through shader instancing in batches.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InstancePipeline;
using Microsoft.Xna.Framework.Input;

namespace jalvaNex
{
    class ARENA_E2_SHOT02_SHOT : Shot_base_enemy
    {
        //定数
        public const int InitialGameObjectCount = 300;
        /// <summary>
        /// Array capacity is ten above the spawn limit; set_obj stops at targetObjectCount, not at
        /// MAX.
        /// </summary>
        protected const int MAX = InitialGameObjectCount + 10;


        EYE_STATE eye;
        Game this_game;

        enemy_02_shot_01_obj[] gameObjects;
        int gameObjectCount;

        System.Random rnd;

        Model mod;
        InstancedModel instancedModel;
        int ef_timer = 0;

        private int targetObjectCount = InitialGameObjectCount;
        /// <summary>
        /// These start at 50 entries and are replaced with larger arrays when a model part reports
        /// a higher MaxInstances.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];

        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        enemy_02_shot_01_effect effect;

        public ARENA_E2_SHOT02_SHOT(Game game,EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new System.Random(Random_Seed);

            // The trail effect is a separate component registered with the game so it updates and
            // draws on its own; Dispose disposes it together with this pool.
            effect = new enemy_02_shot_01_effect(game, E, AL, Random_Seed);
            game.Components.Add(this.effect);
            DrawOrder = 70;
        }

        protected override void Dispose(bool disposing)
        {
            this.effect.Dispose();
            base.Dispose(disposing);
        }



        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST1/e02s/enemy_02_shot");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST1/e02s/enemy_02_shot_in");

            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);
            // インスタンスを初期化する
            this.InitializeGameObjects();
        }

        /// <summary>
        /// インスタンスを初期化
        /// </summary>
        private void InitializeGameObjects()
        {
            // インスタンスを初期化する
            gameObjects = new enemy_02_shot_01_obj[MAX];
            // インスタンスの個数を設定する
            gameObjectCount = 0;
            
        }


        //キャラクターのセット
        public void set_obj(Vector3 P, Vector3 r, float d, float s)
        {
            // Runs exactly once, as does the inner loop below; both recheck the limit, so a full
            // pool drops the new shot without notice.
            for (float i = 0; i < 1; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    // Upward speed grows with d and difficulty: for d = 1 and get_dif() returning
                    // 2, Y is 0.45 + 0.05 + 0.1 = 0.6 before scaling by s.
                    Vector3 ac = new Vector3(0, 0.45f + d * 0.05f + all_e.get_dif() * 0.05f, 0);
                    Vector4 I = new Vector4(r.X, r.Y, r.Z, 0);
                    // A random Z value in [-5, 5) after the multiplication by 10.
                    Vector3 mp = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    mp *= 10;

                    for (float j = 0; j < 1; j++)
                    {
                        if (gameObjectCount < targetObjectCount)
                        {
                            gameObjects[gameObjectCount++].set_obj(P, 120, 1 + d, 0,
                                ac * s,
                                I, mp,
                                 new Vector4(0.2f, 1f, 1f, 1f));

                            // With d = 1 and get_dif() returning 2, HP is 30 + 30 = 60 and damage
                            // is (1 + 1.5 + 4) * 0.4 = 2.6.
                            float hp = 30 * d + all_e.get_dif() * 15f;
                            gameObjects[gameObjectCount - 1].set_HP(hp);
                            float dm = 1 + 1.5f * d + all_e.get_dif() * 2f;
                            gameObjects[gameObjectCount - 1].set_damage(dm * 0.4f);

                            //判定用
                            float size = gameObjects[gameObjectCount - 1].Scale;
                            size *= 2.5f;
                            // The hit segment is 2.5 times the shot scale long; Z starts as the
                            // spawn rotation and is replaced each frame by RotateAxis.Z in
                            // UpdateGameObjects.
                            gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(size, size * 0.5f, I.Z, 50150.5f));
                        }
                    }

                }
            }
        }


        /// <summary>
        /// ゲームオブジェクトを更新
        /// </summary>
        /// <param name="dt"></param>
        protected override void UpdateGameObjects(float dt)
        {
            ef_timer++;
            if (ef_timer > 100) ef_timer = 0;

            int i = 0;
            // i advances only for a surviving shot; after void_obj the former last live shot sits
            // at i and is checked in the same pass.
            while (i < this.gameObjectCount)
            {
                if (this.gameObjects[i].Update(2.5f, eye))
                {
                    Vector3 mp = gameObjects[i].Velocity;
                    // Velocity is rotated by move_roll.Z about the Z axis before it moves the
                    // position.
                    mp = Vector3.Transform(mp,
                        Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));

                    gameObjects[i].Position += mp;

                    gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                    gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                    // Z is set from move_roll.Z rather than accumulated, so it matches the angle
                    // used to rotate the velocity, while X and Y keep adding RollV.
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(gameObjects[i].move_roll.Z);
                    //判定に利用
                    gameObjects[i].hit_size.Z = gameObjects[i].RotateAxis.Z;
                    
                    if (gameObjects[i].action_timer % 2 == 0) effect.set_obj_3(gameObjects[i].Position,1,
                        0.15f, 1, 0.2f, new Vector4(0.2f, 1f, 0.2f,0.5f));
                    ++i;
                }
                else
                {
                    // Negative HP means the shot was destroyed rather than timed out: it gets an
                    // explosion, an item drop, 250 points and a sound; both cases are then
                    // removed.
                    if (gameObjects[i].HP < 0)
                    {
                        set_bom(i, 0, Vector3.Zero);
                        all_e.item.set_obj(gameObjects[i].Position, 2, gameObjects[i].color, 2, 0.6f, 120);
                        all_e.add_score(250f);
                        all_e.se.play_se_bom(4);
                    }
                    // 生存時間が切れたので消去する
                    void_obj(i);
                }
            }


            // If targetObjectCount is lowered, shots beyond it are dropped from the live range.
            if (targetObjectCount < this.gameObjectCount)
            {
                this.gameObjectCount = targetObjectCount;
            }
        }


        //オブジェクトの消し込みメソッド
        private void void_obj(int i)
        {
            // Swap-removal in constant time: with 5 live shots, removing index 1 moves shot 4 into
            // slot 1 and the count becomes 4, so order is not kept and the removed object stays in
            // slot 4 for reuse.
            enemy_02_shot_01_obj tmp = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = tmp;
        }


        /// <summary>
        /// ht 0 marks a destroyed shot, ht 1 a damaging hit, and ht 999 an effect halfway between
        /// the shot and TP; other values spawn nothing.
        /// </summary>
        private void set_bom(int i, int ht, Vector3 TP)
        {
            
            Vector4 tm = gameObjects[i].color;
            tm.W = 0.5f;
            if (ht == 0) all_e.bom_ef.set_obj(gameObjects[i].Position, 2, 0, tm);
            if (ht == 1) all_e.bom_ef.set_obj(gameObjects[i].Position, 3, 1, tm);
            if (ht == 999)
            {
                Vector3 pl = TP - gameObjects[i].Position;
                pl = pl * 0.5f + gameObjects[i].Position;
                all_e.bom_ef_2.set_obj_2(pl, 1, 15, new Vector2(1f, 1f), 0.1f, 0.05f, 0.8f, -0.02f, tm);
            }
        }

        //キャラクターの当たり判定
        public float hit_check_damage_sord(Vector3 P, Vector4 H,float D)
        {
            float sm = 0;
            for (int i = 0; i < gameObjectCount; i++)
            {
                // The segment shrinks with remaining life: hit_size.X of 5 with LifeTime 60 of 120
                // gives length 2.5, in step with the draw scale.
                float w = (gameObjects[i].hit_size.X * gameObjects[i].LifeTime / gameObjects[i].LifeTime_def);
                Vector3 pl = new Vector3(0, w, 0);
                pl = Vector3.Transform(pl, Matrix.CreateRotationZ(gameObjects[i].hit_size.Z));
                
                Vector3 sm_pl = P - gameObjects[i].Position;

                // t is P's projection onto the segment as a fraction of its length; only points
                // projecting strictly inside the segment are tested further.
                float t = (pl.X * sm_pl.X + pl.Y * sm_pl.Y + pl.Z * sm_pl.Z) / (pl.X * pl.X + pl.Y * pl.Y + pl.Z * pl.Z);
                if (t > 0.0f && t < 1.0f)
                {
                    // 最短になる点
                    Vector3 dst;
                    dst.X = t * pl.X;
                    dst.Y = t * pl.Y;
                    dst.Z = t * pl.Z;

                    // The hit radius is H.X, widened by 0.5 in squared distance.
                    if ((sm_pl - dst).LengthSquared() < (H.X * H.X + 0.5f))
                    {
                        // H.W == 999 only spawns the midpoint effect without reducing life or HP;
                        // any other hit cuts LifeTime by 10 and HP by D, and H.W below 100 also
                        // shakes the camera.
                        if (H.W != 999)
                        {
                            set_bom(i, 1, P);
                            if (H.W < 100) eye.set_shake(0.5f, 0.8f);
                            gameObjects[i].LifeTime -= 10;
                            gameObjects[i].HP -= D;
                        }
                        else
                        {
                            set_bom(i, 999, P);  
                        }
                        // The shot's damage is added for both kinds of contact, so the result sums
                        // every overlapping shot.
                        sm += gameObjects[i].get_damage();
                        
                    }
                }
            }
            if (sm > 0) return sm;
            return 0;
        }




        //このモデルが何体いるか
        public int get_max()
        {
            return gameObjectCount;
        }

        //指定の番号の場所へ飛ばす
        public Vector3 get_pos(int i)
        {

            Vector3 rt = new Vector3(0, 0, 0);
            if (i <= gameObjectCount)
            {
                rt = gameObjects[i].Position;
            }
            return rt;
        }

        //指定の番号の当たり判定の大きさを飛ばす
        public Vector4 get_hit_size(int i)
        {
            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_hit_size();
            }
            return new Vector4(0, 0, 0, 0);
        }

        //指定の番号のダメージを飛ばす
        public float get_damage(int i)
        {
            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_damage();
            }
            return 0;
        }

        //指定の番号の体力をへらす
        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                gameObjects[i].add_HP(-D);
            }
        }


        /// <summary>
        /// モデルを描画する
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1)
            {
                return;
            }

            DrawGameObjects();
        }

        /// <summary>
        /// ゲームオブジェクトを描画
        /// </summary>
        private void DrawGameObjects()
        {
            // Draws the shots twice, the second pass with additive destination blending, then sets
            // DestinationBlend to InverseSourceAlpha for later drawing.
            DrawGameObjectsWithShaderInstancing(1f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        /// <summary>
        /// シェーダを使用してゲームオブジェクトを描画
        /// </summary>
        /// <param name="scl">倍率</param>
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            Effect shader;

            foreach (InstancedModelPart part in this.instancedModel.ModelParts)
            {
                // サイズが小さすぎたら作り直す
                if (this.instanceParam0.Length < part.MaxInstances)
                {
                    this.instanceParam0 = new Vector4[part.MaxInstances];
                    this.instanceParam1 = new Vector4[part.MaxInstances];
                    this.instanceParam2 = new Vector4[part.MaxInstances];
                }

                shader = part.Effect;

                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                int j = 0;
                while (j < this.gameObjectCount)
                {
                    // Shots go to the shader in batches of at most MaxInstances: 120 shots with
                    // MaxInstances 50 are drawn as 50, 50 and 20; j carries across batches while i
                    // restarts at 0.
                    int w = Math.Min(this.gameObjectCount - j, part.MaxInstances);

                    for (int i = 0; i < w; i++)
                    {
                        this.instanceParam0[i].X = this.gameObjects[j].Position.X;
                        this.instanceParam0[i].Y = this.gameObjects[j].Position.Y;
                        this.instanceParam0[i].Z = this.gameObjects[j].Position.Z;
                        // Scale shrinks with LifeTime / LifeTime_def, matching the hit segment
                        // length.
                        this.instanceParam0[i].W = this.gameObjects[j].Scale * scl * gameObjects[j].LifeTime / gameObjects[j].LifeTime_def;

                        this.instanceParam1[i].X = this.gameObjects[j].RotateAxis.X;
                        this.instanceParam1[i].Y = this.gameObjects[j].RotateAxis.Y;
                        this.instanceParam1[i].Z = this.gameObjects[j].RotateAxis.Z;
                        this.instanceParam1[i].W =  this.gameObjects[j].Rotation;

                        this.instanceParam2[i].X = this.gameObjects[j].color.X;
                        this.instanceParam2[i].Y = this.gameObjects[j].color.Y;
                        this.instanceParam2[i].Z = this.gameObjects[j].color.Z;
                        this.instanceParam2[i].W = this.gameObjects[j].color.W;

                        j++;
                    }

                    shader.Parameters["ShaderInstanceParams0"].SetValue(this.instanceParam0);
                    shader.Parameters["ShaderInstanceParams1"].SetValue(this.instanceParam1);
                    shader.Parameters["ShaderInstanceParams2"].SetValue(this.instanceParam2);

                    // Pushes the new instance arrays to the effect before part.Draw uses them.
                    shader.CommitChanges();
                    part.Draw(w);
                }

                part.End();
            }
        }


        /// <summary>
        /// Returns 0 for any input; contact damage is computed by hit_check_damage_sord.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }

    }
}
