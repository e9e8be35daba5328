/*
 * Keeps a pool of up to 200 shots in a fixed array: set_obj spawns them, Update advances and
 * retires them, and Draw renders them with shader instancing in batches. Live shots occupy indices
 * 0 to gameObjectCount - 1. Removal swaps the dead entry with the last live one, so order is not
 * kept. Spawning also emits a spark and an explosion through the shared All_effect, and a shot
 * that is hit or dies with negative HP bursts into chips through the component's own
 * Chip_effect_01. LoadContent must run before set_obj, since the array is allocated there.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using InstancePipeline;

namespace jalvaNex
{
    /// <summary>
    /// コンポーネント.
    /// </summary>
    class jiki_gun_07_shot_01:DrawableGameComponent
    {
        /// <summary>
        /// Cap on live shots. set_obj checks it, and it is re-applied after updates and hit checks;
        /// the array itself has MAX = 210 slots.
        /// </summary>
        int targetObjectCount  =200;

        public const int InitialGameObjectCount = 200;

        Game       this_game;

        jiki_shot_01_obj[] gameObjects;
        protected const int MAX = 210;
        protected int gameObjectCount = 0;

        private Model                               mod;　
        private InstancedModel                      instancedModel;

        /// <summary>
        /// Staging arrays for per-instance shader data. They start at 50 entries and grow to a
        /// part's MaxInstances when that is larger.
        /// </summary>
        private Vector4[] instanceParam0 = new Vector4[50];
        private Vector4[] instanceParam1 = new Vector4[50];
        private Vector4[] instanceParam2 = new Vector4[50];

        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];
      
        EYE_STATE eye;

        Random    rnd;

        All_effect   all_e;//エフェクト管理
        /// <summary>
        /// Chip effect owned by this component: it is created and registered in the constructor and
        /// disposed in Dispose.
        /// </summary>
        Chip_effect_01 chip;

        Vector3 jiki_pos = new Vector3(0, 0, 0);

        public jiki_gun_07_shot_01(Game game, EYE_STATE E, All_effect AL, int  Random_Seed):base(game)
        {
            this_game = game;
            eye=E;
            all_e = AL;


            // Seeded from Random_Seed, so the spark, rise and chip randomness repeats for the same
            // seed.
            rnd = new Random(Random_Seed);

            //チップエフェクト管理
            chip = new Chip_effect_01(game, E, Random_Seed);
            game.Components.Add(chip);

            this.DrawOrder = 65;

        }
        /// <summary>
        /// チップエフェクト破棄
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            chip.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// モデル読み込み
        /// </summary>
        protected override void LoadContent()
        {
            mod = Game.Content.Load<Model>("MODEL/jiki/jiki_gun_03_shot_01");


            this.instancedModel = Game.Content.Load<InstancedModel>("MODEL/jiki/jiki_gun_03_shot_01_in");
            // Chooses shader instancing, which DrawGameObjectsWithShaderInstancing relies on
            // through the ShaderInstanceParams0 to 2 parameters.
            this.instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            // The pool is allocated only here, after the models load.
            InitializeGameObjects();

        }

        /// <summary>
        /// ゲームオブジェクト初期化
        /// </summary>
        private void InitializeGameObjects()
        {
            // All 210 slots exist, but none counts as live until set_obj fills it.
            gameObjects = new jiki_shot_01_obj[MAX];


            gameObjectCount = 0;

        }

        /// <summary>
        /// Spawns one shot at P with heading r if fewer than targetObjectCount are live. d_col runs
        /// from 0 to 1 and scales the shot's colour, HP and damage.
        /// </summary>
        public void set_obj(Vector3 P,Vector3 r, float d_col)
        {
            
            // Shots are placed on the Z = 0 plane whatever depth P carries.
            P.Z = 0;
            P.Y += 0;

            // count is 1, so the body runs exactly once.
            for (float count = 1, n = 0; n < count; n++)
            {
                if (gameObjectCount < targetObjectCount)
                {

                    //色
                    Vector4 C = new Vector4(1f *(1f-d_col), 2f * d_col, 0.1f, 1.0f);

                    Vector3 s = new Vector3(0, 2, 0);

                    Vector4 rot = Vector4.Zero;
                    // Only the Z rotation of r is used.
                    rot.Z += r.Z;

                    //上昇率
                    Vector3 up = new Vector3(0, 0, 0);

                    // Random rise between 0 and 30 on Y.
                    up.Y = (float)rnd.NextDouble() * 30.0f;

                    if (gameObjectCount < targetObjectCount)
                    {
                        // The post-increment fills the first free slot and makes it live, so
                        // gameObjectCount - 1 below refers to the new shot.
                        gameObjects[gameObjectCount++].set_obj
                        (
                            P, 600, 2, 0f,

                           s, rot, up, 
                             
                            C
                        );
                        gameObjects[gameObjectCount - 1].set_HP(0f + 10f * d_col);
                        // HP is 10 × d_col and damage is 20 + 80 × d_col. d_col 0 gives HP 0 and
                        // damage 20, 0.5 gives 5 and 60, and 1 gives 10 and 100.
                        gameObjects[gameObjectCount - 1].set_damage(20f + 80f * d_col);
                        gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(1.8f, 0, 0, 10));

                        //火花？
                        int max1 = 1;
                        // With max1 = 1 the 360 / max1 * i term is 0, so the spark angle is just
                        // start_angle, in [0, 180) degrees.
                        float start_angle = (float)rnd.NextDouble()* 180;
                        for (float i = 0; i < max1; i++)
                        {
                            // Speed ends up in [0.2, 2.6) after the 0.4 factor, and the next
                            // argument is its negative tenth.
                            float speed = 0.5f + (float)rnd.NextDouble() * 6.0f;
                            speed *= 0.4f;
                            all_e.light_01.set_obj
                               (
                                   gameObjects[gameObjectCount - 1].Position, 3f,

                                   new Vector3(0f, 0f, 0f),
                                   new Vector3(0, 0, 360 / max1 * i + start_angle),//角度
                                   Vector3.Zero,

                                   speed, -0.1f * speed,

                                   new Vector4(0.4f, 0.4f, 0.6f, 0.4f)
                               );

                        }

                        //爆発
                        all_e.bom_ef_2.set_obj_3
                              (
                                  gameObjects[gameObjectCount - 1].Position, 1, 0.3f, 1.5f, -0.1f,

                                  new Vector4(0.6f, 0.8f, 1.0f, 0.5f)
                              );

                    }

                }
            }
        }

        public void set_jiki_pos(Vector3 P)
        {
            jiki_pos = P;

        }


        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Every shot is advanced by a fixed step of 1 per call in UpdateGameObjects.
            UpdateGameObjects(dt);
        }
        /// <summary>
        /// ゲームオブジェクト更新
        /// </summary>
        /// <param name="elapsed"></param>
        private void UpdateGameObjects(float dt)
        {
            int i = 0;
            // i advances only when the shot survives. void_obj moves the last live shot into slot
            // i, and that shot must still be updated in this pass.
            while (i < gameObjectCount)
            {
                if (gameObjects[i].Update(1, eye) == false)
                {

                    // Only shots ending with negative HP burst into chips; the others disappear
                    // without an effect.
                    if (gameObjects[i].HP < 0)
                    {
                        set_bom(i);
                    }

                    this.void_obj(i);

                }
                else
                {
                    i++;
                }
            }
            // Keeps the live count within targetObjectCount.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

        }

        /// <summary>
        /// オブジェクトを消滅する
        /// </summary>
        /// <param name="i"></param>
        private void void_obj(int i)
        {

            // Swap-with-last removal: with 5 live shots, removing index 1 moves shot 4 into slot 1
            // and the dead one to slot 4, leaving 4 live. The dead entry stays in the array and is
            // refilled by set_obj.
            jiki_shot_01_obj temp = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = temp;

        }

        /// <summary>
        ///  効果発動（固定砲台用）
        /// </summary>
        /// <param name="r"></param>
        private void set_bom(int i)
        {

            // The chips take the shot's colour with alpha forced to 0.8; two are emitted.
            Vector4 c = gameObjects[i].color;
            c.W = 0.8f;
            float count = 2.0f;
            for (int n = 0; n < count; n++)
            {

                // Angle in degrees is 180 ± 60, i.e. within [120, 240).
                float r = 180 + ((float)rnd.NextDouble() - 0.5f) * 120;
                chip.set_obj
                (
                    gameObjects[i].Position, 1, 15 + rnd.Next(0, 15), 1.5f + (float)rnd.NextDouble(), -0.01f,
                    new Vector3(0, 0.35f + (float)rnd.NextDouble() * 0.3f, 0),
                    new Vector4(0, 0, r, 0), c
                );

            }
        }


        /// <summary>
        /// ダメージを与える、球優先
        /// </summary>
        /// <param name="pos"></param>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            // With no live shots there is nothing to test.
            if (gameObjectCount == 0) return 0;
            float damage = 0;



            for (int i = 0; i < gameObjectCount; i++)
            {
                //深度
                float depz = P.Z - gameObjects[i].Position.Z;
                // Depth gate: the squared Z gap is compared with get_hit_range() plus the square
                // of H.X. Shots sit at Z = 0, so targets far from that plane are skipped.
                if (depz * depz > gameObjects[i].get_hit_range() + H.X * H.X) continue;

                //平面距離
                Vector3 k = gameObjects[i].Position - P;

                Vector2 v = new Vector2(k.X, k.Y);
                // Same threshold on the squared XY distance. For example, if get_hit_range() were
                // 4 and H.X 1, a shot 2 units away gives 4 < 5 and hits.
                if (v.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                {

                    // Every overlapping shot counts, so damage adds up across shots. Each hit shot
                    // also bursts and loses D HP; it is removed later only if its Update returns
                    // false.
                    set_bom(i);
                    damage += gameObjects[i].get_damage();
                    gameObjects[i].add_HP(-D);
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
            return 0;
        }

        /// <summary>
        /// Live count, and the upper bound for the index getters below.
        /// </summary>
        public int get_max()
        {
            return gameObjectCount;
        }
        public Vector3 get_pos(int i)
        {
            Vector3 re = Vector3.Zero;
            // Like the getters below, this returns a zero value when i is above gameObjectCount.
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
            return 0;
        }
        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                // Applies D as HP loss on that shot.
                gameObjects[i].add_HP(-D);
            }

        }

        public override void Draw(GameTime gameTime)
        {
            // Skips all render-state changes when no shot is live.
            if (gameObjectCount < 1) return;
            DrawGameObjects();
        }


        private void DrawGameObjects()
        {
            //半透明

            this.GraphicsDevice.RenderState.DestinationBlend = Blend.SourceColor;
            // First pass uses destination blend SourceColor with instances at 0.6 of their scale.
            DrawGameObjectsWithShaderInstancing(0.6f);

            // Second pass adds onto the target (DestinationBlend One) at full scale over the
            // smaller first layer. Afterwards the blend is set to InverseSourceAlpha whatever it
            // was before.
            this.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1f);//透明に近いほど大きい筒



            //(変更前に戻す)
            this.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }


        private void DrawGameObjectsWithShaderInstancing(float scl)
        {




            foreach (InstancedModelPart part in this.instancedModel.ModelParts)
            {
                // Grows all three staging arrays together so they can hold one full batch for this
                // part.
                if (this.instanceParam0.Length < part.MaxInstances)
                {
                    this.instanceParam0 = new Vector4[part.MaxInstances];
                    this.instanceParam1 = new Vector4[part.MaxInstances];
                    this.instanceParam2 = new Vector4[part.MaxInstances];

                }

                //シェーダを利用してレンダリング


                Effect effect = part.Effect;
                //あらかじめ行うレンダリング条件を作成


                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());


                //各インスタンスの情報を設定し
                //part.Drawメソッドを呼び出す（描画を行う）
                for (int index = 0; index < this.gameObjectCount;)
                {
                    // Batches hold at most MaxInstances shots: with 120 shots and MaxInstances 50,
                    // this draws 50, 50 and then 20.
                    int meshesDrawn = Math.Min(this.gameObjectCount - index, part.MaxInstances);
                    for (int i = 0; i < meshesDrawn; ++i)
                    {

                        // Per-instance layout: Params0 holds position and scaled size, Params1
                        // holds rotation axis and angle, Params2 holds colour.
                        instanceParam0[i].X = gameObjects[i + index].Position.X;
                        instanceParam0[i].Y = gameObjects[i + index].Position.Y;
                        instanceParam0[i].Z = gameObjects[i + index].Position.Z;
                        // scl sets the size for the current blend pass.
                        instanceParam0[i].W = gameObjects[i + index].Scale * scl;

                        instanceParam1[i].X = gameObjects[i + index].RotateAxis.X;
                        instanceParam1[i].Y = gameObjects[i + index].RotateAxis.Y;
                        instanceParam1[i].Z = gameObjects[i + index].RotateAxis.Z;
                        instanceParam1[i].W = gameObjects[i + index].Rotation;


                        instanceParam2[i].X = gameObjects[i + index].color.X;
                        instanceParam2[i].Y = gameObjects[i + index].color.Y;
                        instanceParam2[i].Z = gameObjects[i + index].color.Z;
                        instanceParam2[i].W = gameObjects[i + index].color.W;

                    }

                    //いずれかのエフェクトパラメータを利用する場合は最新値を設定してください

                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    // The arrays change between draw calls inside the part's Begin and End, so
                    // CommitChanges must follow each update of them.
                    effect.CommitChanges();

                    // Only meshesDrawn instances are requested; staging entries beyond that may
                    // hold older data.
                    part.Draw(meshesDrawn);
                    index += meshesDrawn;

                }

                part.End();
            }
        }
        /// <summary>
        /// Returns 0 for any input; collision against this component goes through hit_check_damage.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }

    }
}
