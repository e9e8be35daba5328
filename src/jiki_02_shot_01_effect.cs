/*
 * Keeps a pool of up to 1000 short-lived GameObject particles. The set_obj variants spawn them in
 * bursts, they are updated every frame unless all_e.get_slow(1) is true, and they are drawn with
 * shader instancing. Each spawner fills the next free slots until the pool is full and drops the
 * rest of the burst. UpdateGameObjects swap-removes particles whose Update returns false. Drawing
 * makes two passes over the live slots: a faint, shrunk pass with Reversing -1, then an additive
 * full-size pass. LoadContent allocates the pool, so it must run before any spawner.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using InstancePipeline;

namespace jalvaNex
{
    class jiki_02_shot_01_effect : DrawableGameComponent
    {
        /// <summary>
        /// The first gameObjectCount entries are live; removed ones are parked past the count and
        /// overwritten by later spawns.
        /// </summary>
        private GameObject[] gameObjects;   // ゲームオブジェクト
        private int gameObjectCount;    // ゲームオブジェクトの数
        protected const int InitialGameObjectCount = 1000;
        /// <summary>
        /// 1010 slots, of which targetObjectCount lets the spawners fill 1000.
        /// </summary>
        protected const int MAX = InitialGameObjectCount + 10;   // 最大
        private EYE_STATE eye;
        private Game this_game;
        /// <summary>
        /// Seeded from the constructor argument, so bursts repeat for the same seed.
        /// </summary>
        private Random rnd;
        private Model mod;
        private InstancedModel instancedModel;
        protected int drop_count = 1;       // ドロップの数

        private int targetObjectCount = InitialGameObjectCount;
        private All_effect all_e;

        /// <summary>
        /// Per-instance shader buffers shared across parts and batches, grown to MaxInstances when
        /// that exceeds 50.
        /// </summary>
        private Vector4[] instanceParam0 = new Vector4[50];
        private Vector4[] instanceParam1 = new Vector4[50];
        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        public jiki_02_shot_01_effect(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this.all_e = AL;
            this_game = game;
            eye = E;
            rnd = new Random(Random_Seed);
            DrawOrder = 80;
        }
        #region エフェクト設定各種

        /// <summary>
        /// 後始末
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// コンテンツロード
        /// </summary>
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST1/e02s/EF/bom_02_ef");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST1/e02s/EF/bom_02_ef_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);
            InitializeGameObjects();
        }

        /// <summary>
        /// ゲームデータの初期化
        /// </summary>
        private void InitializeGameObjects()
        {
            gameObjects = new GameObject[MAX];
        }
        #endregion
        #region 動きエリア

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="gameTime">前回からの経過時間</param>
        public override void Update(GameTime gameTime)
        {
            // While the slow state returns true the pool is frozen: no particle's Update is
            // called. Drawing still happens.
            if (all_e.get_slow(1) == true)
            {
                return;
            }
            UpdateGameObjects(0f);
        }

        /// <summary>
        /// ゲームオブジェクトの更新
        /// </summary>
        /// <param name="dt"></param>
        private void UpdateGameObjects(float dt)
        {
            int i = 0;
            while (i < gameObjectCount)
            {
                // i advances only when a particle survives. A removed particle is replaced by the
                // last live one, which is checked in the same pass.
                if (gameObjects[i].Update(1f, eye) == true)
                {
                    i++;
                }
                else
                {
                    // Swap-remove: order is not kept, and the dead particle's slot becomes the
                    // first free one.
                    GameObject exchangeObj = gameObjects[i];
                    gameObjects[i] = gameObjects[--gameObjectCount];
                    gameObjects[gameObjectCount] = exchangeObj;
                }
            }
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        /// <summary>
        /// ゲームオブジェクトのセット
        /// </summary>
        /// <param name="P">セット場所</param>
        public void set_obj(Vector3 P, int max1, int max2, Vector4 COL)
        {
            // First loop: max1 particles scattered in a random XY direction at speed 0.04 to 0.12,
            // with a second argument of 30 to 60 and a random spin about Z in [-5, 5). Each loop
            // runs its full count even after the pool fills; the extra iterations do nothing.
            for (float i = 0; i < max1; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 V = new Vector3((float)(rnd.NextDouble() - 0.5f), (float)(rnd.NextDouble() - 0.5f), 0f);
                    V.Normalize();
                    V *= 0.04f + 0.08f * (float)rnd.NextDouble();
                    Vector4 R = Vector4.Zero;
                    Vector3 RS = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    RS *= 10f;

                    gameObjects[gameObjectCount++].set_obj(P, 30f + (float)rnd.NextDouble() * 30f, 1f, 0.025f, V, R, RS, COL);
                }
            }
            // Second loop: max2 stationary particles with a random Z angle in [-45, 45) and spin
            // in [-2.5, 2.5). The other arguments grow with i, so i = 0 and i = 1 give 10 and 15,
            // 1.5 and 3, and 0.08 and 0.16.
            for (float i = 0; i < max2; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 V = Vector3.Zero;
                    Vector4 R = new Vector4(0, 0, (float)rnd.NextDouble() - 0.5f, 0f);

                    R *= 90;
                    Vector3 RS = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    RS *= 5f;

                    gameObjects[gameObjectCount++].set_obj(P, 5f + 5f * (i + 1), 1.5f * (i + 1), 0.08f * (i + 1), V, R, RS, COL);
                }
            }
        }

        /// <summary>
        /// rm scales each axis before normalizing, so it shapes the range of directions rather than
        /// the speed: rm (1, 0) sends every particle along ±X. Speed is sv plus up to svr, for
        /// example 0.1 to 0.15 with sv 0.1 and svr 0.05. lt, scl, scls and col pass through
        /// unchanged.
        /// </summary>
        public void set_obj_2(Vector3 P, int max, float lt, Vector2 rm, float sv, float svr, float scl, float scls, Vector4 col)
        {
            for (float i = 0; i < max; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 V = new Vector3(((float)(rnd.NextDouble()) - 0.5f) * rm.X, ((float)(rnd.NextDouble()) - 0.5f) * rm.Y, 0f);
                    V.Normalize();
                    V *= sv + svr * (float)rnd.NextDouble();
                    Vector4 R = Vector4.Zero;

                    Vector3 RS = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    RS *= 10f;

                    gameObjects[gameObjectCount++].set_obj(P, lt, scl, scls, V, R, RS, col);
                }
            }

        }
        /// <summary>
        /// The same scatter as the first set_obj loop, with the speed multiplied by v, the 30-to-60
        /// value by lt, the 1 and 0.025 values by sc, and a random starting Z angle in [-180, 180).
        /// </summary>
        public void set_obj_3(Vector3 P, int max1, float lt, float sc, float v, Vector4 COL)
        {
            for (float i = 0; i < max1; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 V = new Vector3((float)(rnd.NextDouble() - 0.5f), (float)(rnd.NextDouble() - 0.5f), 0f);
                    V.Normalize();
                    V *= 0.04f + 0.08f * (float)rnd.NextDouble();
                    V *= v;
                    Vector4 R = Vector4.Zero;
                    R.Z = ((float)rnd.NextDouble() - 0.5f) * 360;
                    Vector3 RS = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    RS *= 10f;

                    gameObjects[gameObjectCount++].set_obj(P, (30f + (float)rnd.NextDouble() * 30f) * lt, 1f * sc, 0.025f * sc, V, R, RS, COL);
                }
            }
        }

        /// <summary>
        /// Every particle shares the given velocity and arguments; only the spin about Z varies, in
        /// [-180, 180).
        /// </summary>
        public void set_obj_4(Vector3 P, int max1, float lt, float sc, float scv, Vector3 V, Vector4 COL)
        {
            for (float i = 0; i < max1; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector4 R = Vector4.Zero;
                    Vector3 RS = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    RS *= 360f;

                    gameObjects[gameObjectCount++].set_obj(P, lt, sc, scv, V, R, RS, COL);
                }
            }
        }
        #endregion
        #region 表示

        /// <summary>
        /// 描画
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            // Returns before touching any render state when nothing is live.
            if (gameObjectCount < 1)
            {
                return;
            }
            DrawGameObjects();
        }

        /// <summary>
        /// ゲームオブジェクトの描画
        /// </summary>
        private void DrawGameObjects()
        {
            //投射シャドウ
            DrawGameObjectsWithShaderInstancing(-1f, 0.8f, 0.25f);
            // The first pass runs under whatever blend state is current, at 0.8 scale and quarter
            // alpha. The second pass adds the full particles with DestinationBlend One, and the
            // blend is then reset to InverseSourceAlpha.
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1f, 1f, 1f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;


        }

        private void DrawGameObjectsWithShaderInstancing(float rev, float sc, float al)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // Resize hardware instancing parameter list
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                }
                Effect effect = part.Effect;
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());
                // Reversing is set once per part, before any batch, from the caller's rev.
                effect.Parameters["Reversing"].SetValue(rev);

                int instanceBase = 0;
                // Draws in batches of at most MaxInstances. instanceBase walks the pool and is
                // advanced in the inner loop; entries past instanceCount are stale but not drawn.
                while (instanceBase < gameObjectCount)
                {
                    int instanceCount = Math.Min(gameObjectCount - instanceBase, part.MaxInstances);
                    // Set sahder parameter per instance
                    for (int i = 0; i < instanceCount; i++)
                    {
                        instanceParam0[i].X = gameObjects[instanceBase].Position.X; //座標X
                        instanceParam0[i].Y = gameObjects[instanceBase].Position.Y; //座標Y
                        // Only X and Y of the position are sent; the Z slot carries the rotation
                        // about Z.
                        instanceParam0[i].Z = gameObjects[instanceBase].RotateAxis.Z; //回転Z
                        instanceParam0[i].W = gameObjects[instanceBase].Scale * sc;  //スケール

                        instanceParam1[i].X = gameObjects[instanceBase].color.X; //色R
                        instanceParam1[i].Y = gameObjects[instanceBase].color.Y; //色G
                        instanceParam1[i].Z = gameObjects[instanceBase].color.Z; //色B
                        // al scales only the alpha: a colour alpha of 0.8 with al 0.25 gives 0.2.
                        instanceParam1[i].W = gameObjects[instanceBase].color.W * al;  //色aファ

                        ++instanceBase;
                    }
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.CommitChanges();
                    part.Draw(instanceCount);
                }
                part.End();
            }
        }

        /// <summary>
        /// ゲームオブジェクトの数を得る
        /// </summary>
        /// <returns></returns>
        public int get_gameObjectCount()
        {
            // Live particle count, which is also the number drawn in each pass.
            return gameObjectCount;
        }
        #endregion
    }
}
