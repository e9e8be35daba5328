/*
 * Runs a pool of up to 100 live shots. set_obj spawns one shot with its flash and burst effects.
 * Update advances every shot and removes those whose own Update reports them dead. Draw renders
 * the shots with shader instancing in two blended passes. hit_check_damage lets an outside body
 * collide with the shots, taking HP from each one it overlaps and returning their summed damage.
 * Live shots occupy gameObjects[0..gameObjectCount), and each removal swaps the last live shot
 * into the freed slot, so order changes over time.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using InstancePipeline;

namespace jalvaNex
{
    class jiki_arm_04_shot_01 : DrawableGameComponent
    {
        /// <summary>
        /// Spawn cap; the array holds MAX = 110, so 100 live shots always fit.
        /// </summary>
        public const int InitialGameObjectCount = 100;

        protected const int MAX = 110;

        private EYE_STATE eye;
        private Game this_game;

        private jiki_shot_01_obj[] gameObjects;
        // メモリ管理用
        private int gameObjectCount;

        /// <summary>
        /// Seeded from the constructor, so spin, flash and debris values repeat for the same seed.
        /// </summary>
        System.Random rnd;

        Model mod;

        private int targetObjectCount = InitialGameObjectCount;
        /// <summary>
        /// Per-instance shader data, enlarged by the draw code when a model part allows more than
        /// 50 instances.
        /// </summary>
        private Vector4[] instanceParam0 = new Vector4[50];
        private Vector4[] instanceParam1 = new Vector4[50];
        private Vector4[] instanceParam2 = new Vector4[50];
        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        /// <summary>
        /// Written by set_jiki_pos; starts at the origin.
        /// </summary>
        private Vector3 jiki_pos = new Vector3(0, 0, 0);

        // 使用するインスタンス化されたモデル
        InstancedModel instancedModel;


        All_effect all_e;

        Chip_effect_01 chip;

        /// <summary>
        /// Registers its own chip debris component with the game and sets DrawOrder 65, so it draws
        /// before boss_01_shot_01 at 70.
        /// </summary>
        public jiki_arm_04_shot_01(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;

            all_e = AL;

            rnd = new System.Random(Random_Seed);

            chip = new Chip_effect_01(game, E, Random_Seed);
            game.Components.Add(chip);

            DrawOrder = 65;
        }

        protected override void Dispose(bool disposing)
        {
            chip.Dispose();

            base.Dispose(disposing);
        }   // eo Dispose()

        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/jiki/jiki_arm_04_shot");

            // バレットに使われるモデルをロードする
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/jiki_arm_04_shot_in");

            // The draw path fills the effect's ShaderInstanceParams arrays, which requires this
            // technique.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            // gameObjects exists only after this runs, so set_obj must not be called earlier.
            InitializeGameObjects();

        }   // eo LoadContent()

        private void InitializeGameObjects()
        {
            gameObjects = new jiki_shot_01_obj[MAX];

            gameObjectCount = 0;

        }   // eo InitializeGameObjects()

        /// <summary>
        /// Spawns one shot at P, flattened to Z = 0 and turned by r.Z, with a random 0 to 30 in the
        /// Y of its spin vector. Each shot gets HP 5, damage 180 and hit radius 2.5, plus a flash
        /// and a burst at its position. Nothing happens when the pool is full.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 r, Vector4 COL)
        {
            P.Z = 0;

            float loop = 1;

            for (float i = 0; i < loop; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 s = new Vector3(0, 1.7f, 0);

                    Vector4 add_ang = Vector4.Zero;
                    // Only the Z rotation of r is used; X and Y are ignored.
                    add_ang.Z += r.Z;

                      Vector3 spin = new Vector3(0, (float)rnd.NextDouble() * 30, 0);


                    if (gameObjectCount < targetObjectCount)
                    {
                        gameObjects[gameObjectCount++].set_obj(P, 600, 4, 0, s, add_ang, spin, COL);

                        gameObjects[gameObjectCount - 1].set_HP(5.0f);
                        gameObjects[gameObjectCount - 1].set_damage(180.0f);
                        gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(2.5f, 0, 0, 10));

                        float s_loop = 1;
                        // Base angle for the flash, random from 0 to 180 degrees. With s_loop = 1,
                        // the loop adds 360 / 1 * 0, so the angle is just s_a.
                        float s_a = (float)rnd.NextDouble() * 180;

                        for (float loop_2 = 0; loop_2 < s_loop; loop_2++)
                        {
                            // Flash scale ranges from 1.2 to 4.2; a random draw of 0.5 gives (1 +
                            // 1.25) * 1.2 = 2.7. The argument after scl passes a tenth of it,
                            // negated.
                            float scl = 1 + (float)rnd.NextDouble() * 2.5f;
                            scl *= 1.2f;
                            all_e.light_01.set_obj(gameObjects[gameObjectCount - 1].Position, 3, new Vector3(0, 0, 0), new Vector3(0, 0, 360 / s_loop * loop_2 + s_a), Vector3.Zero, scl, -scl * 0.1f, new Vector4(1.4f, 0.3f, 0.1f, 0.4f));
                        }

                        all_e.bom_ef_2.set_obj_3(gameObjects[gameObjectCount - 1].Position, 4, 0.4f, 1.5f, -0.3f, new Vector4(1.5f, 0.2f, 0.1f, 0.8f));
                    }
                }
            }
        }   // eo set_obj()

        public void set_jiki_pos(Vector3 P)
        {
            jiki_pos = P;
        }

        /// <summary>
        /// Elapsed game time is converted to seconds before the pool update.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // 経過時間を秒単位での引き渡し
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            UpdateGameObjects(dt);

        }   // eo Update()
        /// <summary>
        /// Same swap-remove walk as the boss pool: a live shot advances i, and a dead one is
        /// replaced by the last live shot, which is checked next in the same pass.
        /// </summary>
        private void UpdateGameObjects(float dt)
        {
            for (int i = 0; i < gameObjectCount; )
            {
                // object update, and alive check
                if (gameObjects[i].Update(1, eye) == true)
                {
                    // object alive, on next object
                    i++;
                }
                else
                {
                    // object die
                    if (gameObjects[i].HP < 0)
                    {
                        // Only shots that die with HP below 0 burst into debris; others vanish
                        // without effects.
                        set_bom(i);
                    }

                    void_obj(i);
                }
            }   // eo (i)


            // 設定オブジェクト数を越えないように調整
            if (targetObjectCount < gameObjectCount)
            {
                // Trims any live shots above the target from the tail, with no effects.
                gameObjectCount = targetObjectCount;
            }


        }   // eo UpdateGameObjects()

        /// <summary>
        /// Constant-time removal: the last live shot fills slot i, and the removed one parks just
        /// past the live range, where set_obj writes next.
        /// </summary>
        private void void_obj(int i)
        {
            jiki_shot_01_obj o = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = o;

        }   // eo void_obj()

        /// <summary>
        /// Scatters two chip fragments at random angles from 120 to 240 degrees, in the shot's
        /// colour with alpha 0.8.
        /// </summary>
        private void set_bom(int i)
        {
            Vector4 col = gameObjects[i].color;
            col.W = 0.8f;

            for (int j = 0; j < 2; j++)
            {
                float a = 180 + ((float)rnd.NextDouble() - 0.5f) * 120;
                chip.set_obj(gameObjects[i].Position, 1, 15 + rnd.Next(0, 15), 1.5f + (float)rnd.NextDouble(), -0.01f, new Vector3(0, 0.35f + (float)rnd.NextDouble() * 0.3f, 0), new Vector4(0, 0, a, 0), col);
            }
        }   // eo set_bom()

        /// <summary>
        /// Every shot overlapping radius H.X at P bursts, adds its damage to the total and loses D
        /// HP. H.W is not read here and no shot is removed here, so a shot stays in the pool and
        /// can be hit again on later calls.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            if (gameObjectCount == 0)
            {
                return 0;
            }
            float re = 0;

            for (int i = 0; i < gameObjectCount; i++)
            {
                Vector3 vec = gameObjects[i].Position - P;
                Vector2 vec2 = new Vector2(vec.X, vec.Y);

                // Squared XY distance against the shot's get_hit_range() plus H.X squared; Z is
                // ignored.
                if (vec2.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                {
                    set_bom(i);

                    re += gameObjects[i].get_damage();

                    // If the shot's Update later reports it dead with HP below 0,
                    // UpdateGameObjects bursts it a second time.
                    gameObjects[i].add_HP(-D);

                }



            }   // eo (i)


            // 設定オブジェクト数を越えないように調整
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

            // Totals that are not positive collapse to 0.
            if (re > 0.0f)
            {
                return re;
            }



            return 0;


        }   // eo

        /// <summary>
        /// Live count, which callers use as the exclusive upper bound for the index getters.
        /// </summary>
        public int get_max()
        {
            return gameObjectCount;
        }

        public Vector3 get_pos(int i)
        {
            Vector3 re = Vector3.Zero;

            // Indices above the live count return zero.
            if (i <= gameObjectCount)
            {
                re = gameObjects[i].Position;
            }

            return re;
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

        /// <summary>
        /// Takes D from shot i's HP; removal waits for UpdateGameObjects.
        /// </summary>
        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                gameObjects[i].add_HP(-D);
            }
        }

        /// <summary>
        /// With an empty pool, nothing is drawn and no render state is changed.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {

            if (gameObjectCount < 1)
            {
                return;
            }

            // オブジェクトの描画
            DrawGameObjects();

        }   // eo Draw()
        /// <summary>
        /// Draws every shot twice: a 0.6-scale pass with DestinationBlend SourceColor, then a
        /// full-scale pass with DestinationBlend One. The blend is then reset to InverseSourceAlpha
        /// for the next draw.
        /// </summary>
        private void DrawGameObjects()
        {
            // ステート設定（覚えておいて良い設定）
            GraphicsDevice.RenderState.DestinationBlend = Blend.SourceColor;
            DrawGameObjectsWithShaderInstancing(0.6f);


            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            {
                DrawGameObjectsWithShaderInstancing(1.0f);
            }
            // ステート設定（覚えておいて良い設定）
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

        }   // eo DrawGameObjects
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {

            // モデルパーツごとにエフェクトを取得して描画を行います。
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {

                //Vector4の配列が足りない場合
                if (instanceParam0.Length < part.MaxInstances)
                {
                    // Grows the arrays to the part's instance limit so each SetValue gets a
                    // full-length array; they are never shrunk.
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }



                Effect effect = part.Effect;

                // カメラやライトのセットを行います
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());


                // Draws in batches of at most MaxInstances; with 100 shots and a limit of 60, one
                // call draws 60 and the next 40.
                for (int e = 0; e < gameObjectCount; )
                {
                    //一回で描画する限界の数は
                    //残りのオブジェクト数と、最大数のどちらか小さい方だよね。
                    int currentBatchSize = Math.Min(gameObjectCount - e, part.MaxInstances);

                    //シェーダーに渡す配列に、ひとつずつ値をセットしていく。
                    for (int i = 0; i < currentBatchSize; )
                    {
                        instanceParam0[i].X = gameObjects[e].Position.X;
                        instanceParam0[i].Y = gameObjects[e].Position.Y;
                        instanceParam0[i].Z = gameObjects[e].Position.Z;
                        // W carries the shot's scale times the factor for this pass.
                        instanceParam0[i].W = gameObjects[e].Scale * scl;

                        instanceParam1[i].X = gameObjects[e].RotateAxis.X;
                        instanceParam1[i].Y = gameObjects[e].RotateAxis.Y;
                        instanceParam1[i].Z = gameObjects[e].RotateAxis.Z;
                        instanceParam1[i].W = gameObjects[e].Rotation;

                        instanceParam2[i].X = gameObjects[e].color.X;
                        instanceParam2[i].Y = gameObjects[e].color.Y;
                        instanceParam2[i].Z = gameObjects[e].color.Z;
                        instanceParam2[i].W = gameObjects[e].color.W;

                        i++;
                        e++;
                    }

                    // シェーダーに値を渡すためにSetValue(Vector4[])
                    // インスタンシングに使うデータ配列をセットします。
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);

                    // Pushes the new arrays to the effect before this batch's draw call.
                    effect.CommitChanges();

                    part.Draw(currentBatchSize);
                }


                part.End();
            }


        }   // eo DrawGameObjectsWithShaderInstancing()

        /// <summary>
        /// Stub that always reports 0; hit_check_damage performs the actual contact test.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }

    }   // eo class jiki_arm_04_shot_01
}
