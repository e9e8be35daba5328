/*
 * Manages a pool of up to 100 enemy beam shots that move along their move_roll angle, grow, and
 * count their LifeTime down, with expired or killed beams removed by swapping in the last live
 * one. While any beam exists, the beam at index 0 drives sub_shot_timer: it sends out light and
 * explosion effects at an offset that shortens over time and, from frame 30, fires sub-shots into
 * the owned boss_05_shot_04_shot2. hit_check_damage_sord tests a point against each young beam as
 * a line segment, adds the sub-shot hits, and returns the summed damage. Drawing renders the pool
 * twice, once faint and once additive at double scale, fading alpha with remaining life.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Net;

using InstancePipeline;



namespace jalvaNex
{
    /*================================================================================
    //
    //
    //
    //================================================================================*/
    internal class boss_05_shot_04 : Shot_base_enemy
    {
        /// <summary>
        /// Sets targetObjectCount, the live-beam cap, and the wrap point of ef_timer.
        /// </summary>
        public const int InitialGameObjectCount = 100;
        //===========================初期化===================================


        protected const int MAX = 110;              //StartPositions配列の（最小）要素数、シーンに表示できるパーティクルの最大数

        EYE_STATE eye;
        Game this_game;
        int targetObjectCount = InitialGameObjectCount;
        enemy_02_shot_01_obj[] gameObjects;
        int gameObjectCount;
        System.Random rnd;
        private Model mod;
        private InstancedModel instancedModel;
        /// <summary>
        /// Sized for 50 instances at first; the draw pass grows them to the model part's
        /// MaxInstances.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        //===========================初期化===================================

        //===========================飛ぶ==========================
        int ef_timer;
        enemy_02_shot_01_effect effect;

        /// <summary>
        /// Set through set_limit_timer and forwarded to the sub-shots; a killed beam scores only
        /// while this is above 0.
        /// </summary>
        float limit_timer;
        public boss_05_shot_04_shot2 shot;

        /// <summary>
        /// Counts frames while any beam exists; set_sub_shot_timer resets it, which restarts the
        /// shrinking offset and the 30-frame delay before sub-shots.
        /// </summary>
        float sub_shot_timer;
        //===========================飛ぶ==========================

        public boss_05_shot_04(Game game, EYE_STATE E, All_effect AL, int Random_Seed) : base(game)
        {
            this_game = game;

            eye = E;        //カメラ行列

            all_e = AL;         //エフェクト関係

            
            rnd = new Random(Random_Seed);

            // The sub-shot and effect objects are added to Game.Components, so they update and
            // draw as components; Dispose also disposes them.
            shot = new boss_05_shot_04_shot2(game, E, AL, Random_Seed);
            this.Game.Components.Add(shot);

            effect = new enemy_02_shot_01_effect(game, E, AL, Random_Seed);
            this.Game.Components.Add(effect);




            DrawOrder = 65;       //描画順

        }

        protected override void Dispose(bool disposing)
        {
            shot.Dispose();
            effect.Dispose();
            base.Dispose(disposing);
        }



        //---------------------------------------------------------------------
        /// <summary>
        /// グラフィックリソースの読み込みと復元
        /// </summary>
        //---------------------------------------------------------------------
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/jiki/raser/raser_shot");     //ボム

            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/raser/raser_shot_in");
            // Selects shader instancing, matching the per-instance parameter arrays filled when
            // drawing.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);


            InitializeGameObjects();

            
        }
        //---------------------------------------------------------------------
        /// <summary>
        /// オブジェクトの初期化
        /// </summary>
        //---------------------------------------------------------------------
        private void InitializeGameObjects()
        {
            // The pool holds 110 slots, but targetObjectCount caps live beams at 100.
            gameObjects = new enemy_02_shot_01_obj[MAX];
            gameObjectCount = 0;
        }
        //---------------------------------------------------------------------
        public void set_obj(Vector3 P, Vector3 r, float d, float s)
        {
            // Both loops run exactly once, so each call adds at most one beam.
            for (float cnt = 1, i = 0; i < cnt; i++)     //もし最大数以下なら
            {
                if (gameObjectCount < targetObjectCount)        //もし最大数以下なら
                {
                    Vector3 vel = new Vector3(0, 0.02f, 0);      //向き
                    // rnd.Next excludes its upper bound, so the Y angle offset is -180..179 and
                    // the Y spin rate below is -10..10.
                    Vector4 rotate = new Vector4(r.X, r.Y + rnd.Next(-180, 180), r.Z, 0);     //回転向き
                    Vector3 v2 = new Vector3(0, rnd.Next(-10, 11), 0);      //回転方向

                    for (float i2 = 0; i2 < 1; i2++)     //もし最大数以下なら
                    {
                        if (gameObjectCount < targetObjectCount)        //もし最大数以下なら
                        {
                            gameObjects[gameObjectCount++].set_obj(P,
                                                                12,
                                                                s * 3,
                                                                0,
                                                                vel * s,
                                                                rotate,
                                                                v2,
                                                                new Vector4(0.2f, 1.0f, 1.8f, 1.0f)
                                                                );
                            gameObjects[gameObjectCount - 1].set_HP(300);
                            // The beam deals 40% of d; d = 50 gives 20.
                            float w = d * 0.4f;

                            gameObjects[gameObjectCount - 1].set_damage(w);
                            float s2 = gameObjects[gameObjectCount - 1].Scale;
                            s2 *= 2.5f;
                            // The hit width is 2.5 times the scale and the depth half that; a
                            // Scale of 6 gives 15 and 7.5.
                            gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(s2, s2*0.5f, rotate.Z, 50150.5f));

                            
                        }
                    }
                    
                }
            }
            
        }

        //---------------------------------------------------------------------
        protected override void UpdateGameObjects(float dt)
        {
            //---------効果発動-------
            ef_timer++;
            // Cycles 0..100 and wraps past InitialGameObjectCount.
            if (ef_timer > InitialGameObjectCount) ef_timer = 0;
            //---------効果発動-------

            //エフェクトの更新
            for (int i = 0; i < gameObjectCount; )        //バッファオーバーしたオブジェクトへのアクセス防止
            {
                if (gameObjects[i].Update(5.0f, eye))     
                {
                    //---------------------
                    //変更        進行方向     
                    Vector3 v = gameObjects[i].Velocity;       //エフェクトの方向
                    // Velocity itself is left as is; only this frame's step is turned by
                    // move_roll.Z, in radians.
                    v = Vector3.Transform(v, Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));
                    gameObjects[i].Position += v;            //案成分を足して進める

                    //移動
                    gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                    gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);

                    // The Z angle follows move_roll instead of taking the RollV spin, so the beam
                    // always points where it moves.
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(gameObjects[i].move_roll.Z);

                    gameObjects[i].hit_size.Z = gameObjects[i].RotateAxis.Z;

                    Vector3 vec = new Vector3(0, 150, 0);       //エフェクトの方向
                    // sord_vector is a 150-long segment along local Y turned by the Z angle: angle
                    // 0 gives (0,150,0) and a quarter turn gives (-150,0,0).
                    vec = Vector3.Transform(vec, Matrix.CreateRotationZ(gameObjects[i].hit_size.Z));
                    gameObjects[i].sord_vector = vec;            //案成分を足して進める

                    // Grows 2.5 per frame until it reaches 15 or more; starting at 6 it goes 8.5,
                    // 11, 13.5, 16 and then stops.
                    if (gameObjects[i].Scale < 15)
                    {
                        gameObjects[i].Scale += 2.5f;
                    }
                    --(gameObjects[i].LifeTime);
                    ++i;
                    //---------------------
                }
                else
                {
                    // A pickup and 5000 points are given only for beams removed with negative HP,
                    // other than the -999 value, while limit_timer is positive.
                    if (gameObjects[i].HP < 0.0f && limit_timer > 0 && gameObjects[i].HP != -999)
                    {
                        all_e.item.set_obj(gameObjects[i].Position, 20, gameObjects[i].color, 1, 0.6f, 120);
                        all_e.add_score(5000);
                    }
                    // i is not advanced, so the beam swapped into slot i is updated next.
                    void_obj(i);         //消す
                }
            }



            if (targetObjectCount < gameObjectCount)        //作りすぎは消す
            {
                gameObjectCount = targetObjectCount;        //作れる最大数
            }






            // Only the beam at index 0 sends out the effects and sub-shots.
            if (gameObjectCount > 0)
            {
                //弾を出す
                int i = 0;
                sub_shot_timer++;


                // The offset shortens by 0.4 per frame and is held at 15 from frame 113 on; at
                // frame 50 it is 40.
                Vector3 LP = new Vector3(0, 60 - sub_shot_timer * 0.4f, 0);
                if (LP.Y < 15) LP.Y = 15;       //最小値

                //---------------------
                //変更        進行方向位置ずらし
                LP = Vector3.Transform(LP, Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));
                //---------
                //光を出す
                float CNT = 1;
                // Degrees: the beam angle plus 90, with a random jitter of up to 1.25 each way.
                Vector3 GPrt_roll = new Vector3(0, 0, MathHelper.ToDegrees(gameObjects[i].move_roll.Z) + 90 + ((float)rnd.NextDouble() - 0.5f) * 2.5f);
                for (float i2 = 0; i2 < CNT; i2++)
                {
                    // Spark scale is 12..16. The value passed after it is -8% of the scale.
                    float light_scale = (3 + (float)rnd.NextDouble() ) * 4;
                    all_e.light_01.set_obj(gameObjects[i].Position + LP,
                                                5,
                                                new Vector3(0, 0, 0),
                                                GPrt_roll,
                                                Vector3.Zero,
                                                light_scale,
                                                -light_scale * 0.080f,
                                                new Vector4(1.5f, 0.3f, 0.1f, 0.4f));
                }

                all_e.bom_ef_2_enemy.set_obj_4(gameObjects[i].Position + LP,
                                                1,
                                                3, 
                                                6,
                                                -0.5f,
                                                Vector3.Zero,
                                                new Vector4(1.2f, 0.1f, 0, 0.8f));


                // Sub-shots start at frame 30 and fire every 5 frames (30, 35, 40…), or every 3
                // frames (30, 33, 36…) when get_hard returns 1.
                if (sub_shot_timer >= 30)
                {
                    int SS = 5;

                    if (all_e.get_hard() == 1)
                    {
                        SS = 3;
                    }

                    if (sub_shot_timer % SS == 0)
                    {
                        // The beam angle is passed to the sub-shot in degrees.
                        Vector3 rot = new Vector3(0, 0, MathHelper.ToDegrees(gameObjects[i].move_roll.Z));

                        shot.set_obj(gameObjects[i].Position + LP,
                                    rot,
                                    5, 1);

                    }

                    // The sound plays every 5 frames whatever the difficulty.
                    if (sub_shot_timer % 5 == 0)
                    {
                        all_e.se.play_se_bom(4);
                    }
                }


            }
              
        }
        //---------------------------------------------------------------------
        private void void_obj(int i)
        {
            enemy_02_shot_01_obj tmparray = gameObjects[i];
            // Removal swaps the last live beam into slot i, so order in the pool is not kept; the
            // removed object stays in the array for reuse.
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = tmparray;
        }
        //---------------------------------------------------------------------
        public void void_shot()
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                // Only marks HP; the beams are handled by the next UpdateGameObjects, and the
                // sub-shots are passed on to shot.void_shot.
                gameObjects[i].HP = -1;     //死ぬ
            }

            shot.void_shot();
        }
        //---------------------------------------------------------------------
        public void set_sub_shot_timer(int x)
        {
            sub_shot_timer = x;
        }
        //---------------------------------------------------------------------
        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
            shot.set_limit_timer(lt);
        }
        //---------------------------------------------------------------------
        private void set_bom(int i, int ht, Vector3 TP)
        {
            ;
        }
        //---------------------------------------------------------------------
        public float hit_check_damage_sord(Vector3 P, Vector4 H, float D)
        {
            // Starts with the sub-shot damage and then adds each beam that the point touches.
            float ret = 0;

            ret += shot.hit_check_damage(P, H, D);      //サブ弾チェック

            for (int i = 0; i < gameObjectCount; i++)
            {
                // LifeTime counts down from LifeTime_def, so only beams in the first 20% of their
                // life are tested; with a LifeTime_def of 100, only LifeTime above 80 counts.
                if (gameObjects[i].LifeTime > gameObjects[i].LifeTime_def * 0.8f)       //最初の方は当たらない
                {
                    //範囲チェック
                    Vector3 La = gameObjects[i].sord_vector;
                    Vector3 L = P - gameObjects[i].Position;
                    
                    //敵からの位置
                        //内積
                    float A2 = La.X * L.X + La.Y * L.Y + La.Z * L.Z;
                    float BB = La.X * La.X + La.Y * La.Y + La.Z * La.Z;
                    // length is the projection t = (L·La)/|La|², and 0 < t < 1 means the nearest
                    // point lies inside the segment.
                    float length = (A2 / BB);

                    if (length > 0 && length < 1)
                    {
                        Vector3 J;
                        J.X =  length * La.X;
                        J.Y = length * La.Y;
                        J.Z = length * La.Z;

                        // For example, La = (0,150,0) and L = (10,75,0) give t = 0.5 and J =
                        // (0,75,0), so the squared distance is 100; with H.X 5 and Scale 15 the
                        // limit is 25 + 11.25 = 36.25, so this is a miss.
                        if ((L - J).LengthSquared() < (H.X * H.X) + (gameObjects[i].Scale * gameObjects[i].Scale) * 0.05f)
                        {
                            //---------数値------
                            ret += gameObjects[i].damage;

                            //攻撃強さ変換
                            float atkp = H.W;
                            // Reports the hit strength carried in H.W.
                            all_e.get_hit_type(0,atkp);


                            //このタイミングで光を出す
                            
                            
                            Vector3 VECC = P - (gameObjects[i].Position + (La * length));
                            // Places the spark halfway between the tested point and its nearest
                            // point on the beam.
                            VECC *= 0.5f;
                            //白い光
                            float CNT2 = 1;
                            float G_roll2 = ((float)rnd.NextDouble() - 0.5f) * 45;
                            for (float i3 = 0; i3 < CNT2; i3++)
                            {
                                float light_scale = (2 + (float)rnd.NextDouble() * 2) * 2;
                                all_e.light_01.set_obj(gameObjects[i].Position + ( La * length) + VECC,
                                                        1,
                                                        new Vector3(0,0.35f,0),
                                                        new Vector3(0, 0, G_roll2 + MathHelper.ToDegrees(gameObjects[i].move_roll.Z)),
                                                        Vector3.Zero,
                                                        light_scale,
                                                        -light_scale * 0.080f,
                                                        new Vector4(1.0f, 0.4f, 0.15f, 0.2f));
                            }

                        }   


                        
                    }
                }
            }


            //-------------------処理

            if (ret > 0)
            {
                // Returns the summed beam and sub-shot damage, or 0 when nothing hit.
                return ret;
            }


            return 0;

        }
        //---------------------------------------------------------------------
        public int get_max()
        {
            // Number of live beams, which are packed at the front of the pool.
            return gameObjectCount;
        }
        //---------------------------------------------------------------------
        public Vector3 get_pos(int i)
        {
            Vector3 ret = Vector3.Zero;
            if(i <= gameObjectCount)
                ret = gameObjects[i].Position;

            return ret;
        }
        //---------------------------------------------------------------------
        public Vector4 get_hit_size(int i)
        {
            if (i <= gameObjectCount)
                return gameObjects[i].get_hit_size();

            return Vector4.Zero;
        }
        //---------------------------------------------------------------------
        public float get_damage(int i)
        {
            if(i <= gameObjectCount)
                return gameObjects[i].get_damage();

            return 0;
        }
        //---------------------------------------------------------------------
        public void set_damage(int i,float D)       //受けるダメージ
        {
            if (i <= gameObjectCount)
                gameObjects[i].add_HP(-D);
        }

        //---------------------------------------------------------------------
        public override void Draw(GameTime gameTime)
        {
            // Skips both passes when the pool is empty.
            if (gameObjectCount < 1) return;

            DrawGameObjects();  //実体

        }

        //---------------------------------------------------------------------
        private void DrawGameObjects()
        {
            //後ろ
            DrawGameObjectsWithShaderInstancing(1.0f,0, 0.4f);

            //前面
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;      //加算
            // The second pass draws at double scale with additive blending (DestinationBlend One)
            // and full alpha; the next line restores normal alpha blending.
            DrawGameObjectsWithShaderInstancing(2.0f,1,1.0f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;      //通常
        }
        //---------------------------------------------------------------------
        private void DrawGameObjectsWithShaderInstancing(float scl,int tec,float alf)
        {
          
            
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // Resize the instancing array if needed.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }

                // Set shader parameters.
                Effect effect = part.Effect;

                // tec picks the shader technique: 0 for the faint back pass, 1 for the additive
                // front pass.
                part.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(),tec);

                for (int i = 0; i < gameObjectCount; )
                {
                    int batchSize = Math.Min(gameObjectCount - i, part.MaxInstances);

                    // Fill in the instancing array.
                    for (int j = 0; j < batchSize; j++)
                    {
                        //pos
                        instanceParam0[j].X = gameObjects[i].Position.X;
                        instanceParam0[j].Y = gameObjects[i].Position.Y;
                        instanceParam0[j].Z = gameObjects[i].Position.Z;
                        instanceParam0[j].W = gameObjects[i].Scale*scl;

                        //rotate
                        instanceParam1[j].X = gameObjects[i].RotateAxis.X;
                        instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
                        instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
                        instanceParam1[j].W = gameObjects[i].Rotation;

                        //color
                        instanceParam2[j].X = gameObjects[i].color.X;
                        instanceParam2[j].Y = gameObjects[i].color.Y;
                        instanceParam2[j].Z = gameObjects[i].color.Z;
                        // Alpha fades linearly with the life left: color.W 1 at half life with alf
                        // 0.4 gives 0.2.
                        instanceParam2[j].W = gameObjects[i].color.W * gameObjects[i].LifeTime / gameObjects[i].LifeTime_def * alf;

                        ++i;
                    }

                    

                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    effect.CommitChanges();

                    // Draw the batch.
                    part.Draw(batchSize);
                }
                part.End_tec(tec);
            }
        }

        //---------------------------------------------------------------------
        public virtual float hit_check(Vector3 P, Vector4 H) { return 0; }


        
    }
}
