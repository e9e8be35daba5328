/*
 * Manages a pool of up to 200 player shots. Three spawn patterns add fans of 3, 5 or 7 shots. Each
 * frame advances the shots and removes finished ones. hit_check_damage lets callers test a target
 * against every shot and collect damage. A shot that registers a hit, or that ends with negative
 * HP, emits two chip particles through this class's own Chip_effect_01 component. Live shots fill
 * the first gameObjectCount slots, and removal swaps with the last live slot, so getter indexes
 * refer only to the current order. Shots are drawn twice, at two sizes and blend modes, via shader
 * instancing.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics.PackedVector;        //Advanced
using InstancePipeline;        // ShaderInstance

namespace jalvaNex
{
    class jiki_gun_17_shot : DrawableGameComponent
    {
        //------------------------------------------
        // variable
        //------------------------------------------
        // ModelInstance
        public const int InitialGameObjectCount = 200;
        /// <summary>
        /// The array holds MAX slots, but spawning is capped at targetObjectCount (200), so the fan
        /// loops never index past the array.
        /// </summary>
        protected const int MAX = 210;                                  // 更新　OBJ　の最大数
        private int targetObjectCount = InitialGameObjectCount;         // 更新前　OBJ　の数

        // private       
        private EYE_STATE eye;
        private Game this_game;

        private jiki_shot_01_obj[] gameObjects;
        /// <summary>
        /// These start at 50 and are grown at draw time to a part's MaxInstances when that is
        /// larger.
        /// </summary>
        private Vector4[] instanceParam0 = new Vector4[50];      //nstance 用
        private Vector4[] instanceParam1 = new Vector4[50];
        private Vector4[] instanceParam2 = new Vector4[50];
        private int gameObjectCount;
        private System.Random rnd;


        private Vector3 jiki_pos = new Vector3(0, 0, 0);

        private Model mod;
        private InstancedModel instancedModel;          // shaderInstancing

        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[InitialGameObjectCount + 10];
        /// <summary>
        /// Applied only to set_obj's shots, giving a speed of 1.5 * 0.7 = 1.05.
        /// </summary>
        private float speed_K = 0.7f;

        /// <summary>
        /// Base damage. set_obj uses it as is, while set_obj_2 and set_obj_3 multiply it by (1 +
        /// s).
        /// </summary>
        private float def_damage = 20;

        private All_effect all_e;
        private Chip_effect_01 chip;


        public jiki_gun_17_shot(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            // variable
            this_game = game;
            eye = E;
            all_e = AL;

            rnd = new Random(Random_Seed);

            // Registered with the game to update and draw on its own, and disposed in Dispose.
            chip = new Chip_effect_01(game, E, Random_Seed);
            game.Components.Add(chip);


            // shaderInstancing
            DrawOrder = 65;
        }

        protected override void Dispose(bool disposing)
        {
            chip.Dispose();

            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            // normal
            mod = this_game.Content.Load<Model>(@"MODEL/jiki/jiki_shot_01");

            // instancing
            instancedModel = this_game.Content.Load<InstancePipeline.InstancedModel>(@"MODEL/jiki/jiki_shot_01_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);


            // The pool array is created here, so spawning before LoadContent has no array to fill.
            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            // ゲーム中のオブジェクト配列を初期化
            gameObjects = new jiki_shot_01_obj[MAX];

            // ゲーム中オブジェクトの数はゼロ（インスタンシング・ポジティブサンプル）
            gameObjectCount = 0;

        }

        /// <summary>
        /// Fan of three shots at r.Z - 5, r.Z and r.Z + 5 degrees from P, with Z forced to 0.
        /// Spawning stops once the pool holds targetObjectCount shots, so a fan can be cut short.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 r)
        {
            P.Z = 0;
            P.Y += 0;

            for (float zz = -1; zz < 2; zz++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    // Velocity stays along local Y, and each shot's fan angle is carried in R.Z
                    // instead.
                    Vector3 V = new Vector3(0, 1.5f * speed_K, 0);
                    Vector4 R = new Vector4(0, 0, 0, 0);
                    R.Z += r.Z + zz * 5;

                    Vector3 RS = new Vector3(0, 0, 0);
                    
                    if (gameObjectCount < targetObjectCount)
                    {
                        gameObjects[gameObjectCount++].set_obj(P, 600, 1.5f, 0, V, R, RS, new Vector4(1.2f, 0.3f, 0.0f, 1.0f));                    
                        // HP starts at 0, so only damage applied later can make it negative, which
                        // is the condition for the burst in UpdateGameObjects.
                        gameObjects[gameObjectCount - 1].set_HP(0);
                        gameObjects[gameObjectCount - 1].set_damage(def_damage);
                        gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(1, 0, 0, 10));
                    }
                }
            }

        }

        /// <summary>
        /// Wider fan of five shots 30 degrees apart (r.Z - 60 to r.Z + 60) at speed 1.5. Damage is
        /// 20 * (1 + s), for example 40 at s = 1.
        /// </summary>
        public void set_obj_2(Vector3 P, Vector3 r, float s)
        {
            P.Z = 0;
            P.Y += 0;

            for (float zz = -2; zz < 3; zz++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 V = new Vector3(0, 1.5f, 0);
                    Vector4 R = new Vector4(0, 0, 0, 0);
                    R.Z += r.Z + zz * 30;


                    Vector3 RS = new Vector3(0, 0, 0);

                    if (gameObjectCount < targetObjectCount)
                    {
                        gameObjects[gameObjectCount++].set_obj(P, 600, 2 + s, 2, V, R, RS, new Vector4(1.5f, 0.2f, 0.0f, 1.0f));

                        gameObjects[gameObjectCount - 1].set_HP(0);
                        gameObjects[gameObjectCount - 1].set_damage(def_damage * (1+s*1));
                        gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(1, 0, 0, 10));
                    }
                }
            }
        }

        /// <summary>
        /// Tight fan of seven shots 5 degrees apart (r.Z - 15 to r.Z + 15) at speed 2. Damage and
        /// hit size X grow with s: s = 1 gives damage 40 and hit size X 2.5.
        /// </summary>
        public void set_obj_3(Vector3 P, Vector3 r, float s)
        {
            P.Z = 0;
            P.Y += 0;

            for (float zz = -3; zz < 4; zz++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 V = new Vector3(0, 2, 0);
                    Vector4 R = new Vector4(0, 0, 0, 0);
                    R.Z += r.Z + zz * 5;


                    Vector3 RS = new Vector3(0, 0, 0);

                    if (gameObjectCount < targetObjectCount)
                    {
                        gameObjects[gameObjectCount++].set_obj(P, 600, 2 + s, 2, V, R, RS, new Vector4(1.5f, 0.2f, 0.0f, 1.0f));

                        gameObjects[gameObjectCount - 1].set_HP(0);
                        gameObjects[gameObjectCount - 1].set_damage(def_damage * (1 + s * 1));
                        gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(1.5f + s, 0, 0, 10));

                        // l is 1, so the loop adds one light per shot at a random angle k from 0
                        // to under 180 degrees. s2 falls between 0.2 and under 2.6, and -s2 * 0.1
                        // is passed alongside it.
                        float l = 1;

                        float k = (float)rnd.NextDouble() * 180;

                        for (float j = 0; j < l; j++)
                        {
                            float s2 = (0.5f + (float)rnd.NextDouble() * 6) * 0.4f;
                            all_e.light_01.set_obj(gameObjects[gameObjectCount - 1].Position, 3, new Vector3(0, 0, 0), new Vector3(0, 0, 360 / l * j + k), Vector3.Zero, s2, -s2 * 0.1f, new Vector4(0.4f, 0.4f, 0.6f, 0.4f));
                        }



                        // Every shot spawned here also starts a bom_ef_2 effect at its position,
                        // so a full fan starts seven lights and seven of these.
                        all_e.bom_ef_2.set_obj_3(gameObjects[gameObjectCount - 1].Position, 1, 0.3f, 1.5f, -0.1f, new Vector4(0.6f, 0.8f, 1.0f, 0.5f));
                    }

                    
                }
            }
        }

        public void set_jiki_pos(Vector3 P)
        {
            jiki_pos = P;
        }

        public override void Update(GameTime gameTime)
        {
            // set elapsed seconds
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            UpdateGameObjects(dt);
        }

        private void UpdateGameObjects(float dt)
        {
            // j advances only for surviving shots. A removed slot is refilled from the end and
            // rechecked in the same pass.
            for (int j = 0; j < gameObjectCount; )
            {
                if (gameObjects[j].Update(1.2f, eye))
                {


                    j++;
                }
                else
                {
                    // Shots ending with HP below zero burst via set_bom before removal, while
                    // those ending undamaged vanish silently.
                    if (gameObjects[j].HP < 0)
                    {
                        set_bom(j);
                    
                    }


                    void_obj(j);
                }
                

            }

            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        /// <summary>
        /// Swap-removal: with 6 live shots and i = 2, slot 2 takes slot 5's shot and the count
        /// drops to 5. The finished shot is parked in slot 5 for reuse by the next spawn.
        /// </summary>
        private void void_obj(int i)
        {
            // 最後尾のﾃﾞｰﾀと入れ替える
            jiki_shot_01_obj temp = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = temp;
        }

        private void set_bom(int i)
        {


            // The color is a struct copy, so setting alpha to 0.8 here leaves the shot itself
            // unchanged.
            Vector4 C = gameObjects[i].color;

            C.W = 0.8f;


            for (int j = 0; j < 2; j++)
            {
                // Two chips per burst. H ranges from 120 to under 240 and goes in the Z of the
                // last vector argument. The third argument spans 15 to 29, the fourth 1.5 to under
                // 2.5, and upward velocity 0.35 to under 0.65.
                float H = 180 + ((float)rnd.NextDouble() - 0.5f) * 120;
         
                chip.set_obj(gameObjects[i].Position, 1, (15 + rnd.Next(0, 15)), 1.5f + (float)rnd.NextDouble(), -0.01f, new Vector3(0, 0.35f + (float)rnd.NextDouble() * 0.3f, 0), new Vector4(0, 0, H, 0), C);
            }
        }

        /// <summary>
        /// Returns the summed damage of all live shots overlapping a target at P with size H, or 0
        /// when the pool is empty or nothing hits.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            if (gameObjectCount == 0)
            {
                return 0;
            }


            float ret = 0;

            for (int i = 0; i < gameObjectCount; i++)
            {
                // Cheap rejection on Z first: a shot is skipped when the squared Z distance
                // exceeds get_hit_range() plus H.X squared.
                float q_z = P.Z - gameObjects[i].Position.Z;


                if (q_z * q_z > gameObjects[i].get_hit_range() + H.X * H.X)
                {
                    continue;
                }

                Vector3 vec = (gameObjects[i].Position - P);

                Vector2 V = new Vector2(vec.X, vec.Y);

                // Squared distance in the XY plane is compared with the same threshold, so no
                // square root is taken. For example, with get_hit_range() 1 and H.X 2 the
                // threshold is 5, and an offset of (1,2) gives exactly 5, which misses.
                if (V.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                {
                    // A hit bursts, adds the shot's damage and subtracts D from its HP. The shot
                    // stays live until its own Update reports it done.
                    set_bom(i);
                    ret += gameObjects[i].get_damage();
                    gameObjects[i].add_HP(-D);
                }

            }

            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

            if (ret > 0)
            {
                return ret;
            }

            return 0;
        }

        public int get_max()
        {
            return gameObjectCount;
        }

        /// <summary>
        /// Indexes follow the current swap-removal order, so they only hold until the next update
        /// or removal. An i above gameObjectCount yields Vector3.Zero.
        /// </summary>
        public Vector3 get_pos(int i)
        {
            Vector3 pos = Vector3.Zero;
            if (i <= gameObjectCount)
            {
                pos = gameObjects[i].Position;
            }
            return pos;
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
            return 0;
        }

        /// <summary>
        /// Lowers HP by D without a burst or a damage total, unlike hit_check_damage.
        /// </summary>
        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                gameObjects[i].add_HP(-D);
               
            }
        }


        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1) return;

            // DrawGameObjects
            DrawGameObjects();
        }

        private void DrawGameObjects()
        {
            // The first pass draws at 0.6 scale with DestinationBlend SourceColor, and the second
            // at full scale with One (additive). InverseSourceAlpha is set afterwards.
            GraphicsDevice.RenderState.DestinationBlend = Blend.SourceColor;

            DrawGameObjectsWithShaderInstancing(0.6f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.One;

            DrawGameObjectsWithShaderInstancing(1.0f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }




        private void DrawGameObjectsWithShaderInstancing(float scl)
        {

            // パーツごとに描画
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // 配列が小さければ大きい配列を用意
                if (instanceParam0.Length < part.MaxInstances)
                {
                    // All three arrays are resized together based on instanceParam0's length, so
                    // they always share one size.
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }


                // インスタンシング用のエフェクトを取得
                Effect effect = part.Effect;

                // 描画準備
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());




                // 全インスタンスをバッファサイズごとに
                for (int baseIndex = 0; baseIndex < gameObjectCount; )
                {

                    // このループで描画するインスタンス数
                    int numInstances = Math.Min(gameObjectCount - baseIndex, part.MaxInstances);

                    // シェーダ用のパラメータ配列を作成
                    for (int i = 0; i < numInstances; ++i)
                    {
                        // baseIndex advances per packed instance, so each batch continues from the
                        // last one. For example, 200 shots at MaxInstances 60 draw as 60, 60, 60
                        // and 20.
                        instanceParam0[i].X = gameObjects[baseIndex].Position.X;
                        instanceParam0[i].Y = gameObjects[baseIndex].Position.Y;
                        instanceParam0[i].Z = gameObjects[baseIndex].Position.Z;
                        // W holds Scale times scl, which is how the two passes in DrawGameObjects
                        // draw the same shots at different sizes.
                        instanceParam0[i].W = gameObjects[baseIndex].Scale * scl;


                        instanceParam1[i].X = gameObjects[baseIndex].RotateAxis.X;
                        instanceParam1[i].Y = gameObjects[baseIndex].RotateAxis.Y;
                        instanceParam1[i].Z = gameObjects[baseIndex].RotateAxis.Z;
                        instanceParam1[i].W = gameObjects[baseIndex].Rotation;

                        instanceParam2[i].X = gameObjects[baseIndex].color.X;
                        instanceParam2[i].Y = gameObjects[baseIndex].color.Y;
                        instanceParam2[i].Z = gameObjects[baseIndex].color.Z;
                        instanceParam2[i].W = gameObjects[baseIndex].color.W;

                        ++baseIndex;
                    }

                    // シェーダにインスタンシング用のパラメータを送る
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    // シェーダにインスタンシング用のパラメータを送る
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    // シェーダにインスタンシング用のパラメータを送る
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    // 変更を確定
                    effect.CommitChanges();

                    // 描画
                    part.Draw(numInstances);
                }


                // 描画終了処理・ステート変更確定
                part.End();
            }
        }

        /// <summary>
        /// Virtual default that returns 0. Damage from this pool comes through hit_check_damage.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }


    }
}
