/*
 * Keeps a pool of up to 110 short-lived particles for the stage 6 map effect. LoadContent must run
 * before set_obj, because it creates the object array. set_obj adds particles while the count is
 * below targetObjectCount. Each update moves and spins them, fades their alpha by the share of
 * lifetime left and changes scall_vect. A dead particle is swapped with the last live one. Draw
 * does nothing: the owner calls DrawGameObjects, which draws the pool twice with hardware
 * instancing, first with normal blending and then with additive blending.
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
    class stage6_map_effect : bom_base
    {
        //ゲームオブジェクトの最小数
        protected const int InitialGameObjectCount = 100;
        //通常の最大表示個数
        protected const int MAX = 110;

        //プレーヤーアイズ
        EYE_STATE eye;

        Game this_game;

        //発生ポリゴン総数（slow付）
        int targetObjectCount = InitialGameObjectCount;
        //発生ポリゴン総数
        GameObject[] gameObjects;
        int gameObjectCount;
        System.Random rnd;

        protected int drop_count = 1;

        //インスタンス描画
        Model mod;
        InstancedModel instancedModel;

        /// <summary>
        /// These start at 50 entries and grow to each part's MaxInstances when drawing.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        //**********

        public stage6_map_effect(Game game, EYE_STATE E,
            ALL_Slow S, int Random_Seed)
            : base(game)
        {
            this_game = game;

            eye = E;
            slow = S;

            // A seeded generator gives the same random sequence each run for the same seed.
            rnd = new System.Random(Random_Seed);

            DrawOrder = 40;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        //描画を呼ぶ
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/BOM/ST6EF/map_ef");

            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/BOM/ST6EF/map_ef_in");
            // The instanced model must be set to hardware instancing before the parts can draw in
            // batches.
            instancedModel.SetInstancingTechnique(InstancingTechnique.HardwareInstancing, null);

            InitializeGameObjects();
        }

        //**********

        private void InitializeGameObjects()
        {
            gameObjects = new GameObject[MAX];
        }

        //**********

        protected override void UpdateGameObjects(float dt)
        {
            int i = 0;
            while (i < gameObjectCount)
            {
                // Update_mini decides with 1.5 and the eye state when a particle is retired; false
                // sends it to the swap-removal branch.
                if (gameObjects[i].Update_mini(1.5f, eye))
                {
                    //Alpha枯れ
                    float lt_diff = gameObjects[i].LifeTime / gameObjects[i].LifeTime_def;
                    gameObjects[i].color.W = gameObjects[i].alfa_def * lt_diff;

                    gameObjects[i].Position.X += gameObjects[i].Velocity.X;
                    gameObjects[i].Position.Y += gameObjects[i].Velocity.Y;
                    gameObjects[i].Position.Z += gameObjects[i].Velocity.Z;

                    gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(
                        gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                    gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(
                        gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(
                        gameObjects[i].RotateAxis.Z + gameObjects[i].RollV.Z);

                    // LifeTime drops after alpha is set, so the alpha used this frame comes from
                    // the value before the drop.
                    gameObjects[i].LifeTime -= 1.0f;

                    // While over 60 ticks are left, scall_vect falls by 1 per tick. In the last 60
                    // it is raised to at least 1 and then climbs by 1 per tick.
                    if (gameObjects[i].LifeTime > 60)
                    {
                        gameObjects[i].scall_vect -= 1.0f;
                    }
                    else
                    {
                        if (gameObjects[i].scall_vect < 1.0f) gameObjects[i].scall_vect = 1.0f;
                        gameObjects[i].scall_vect += 1.0f;
                    }

                    ++i;
                }
                else
                {
                    //最後だけ削除
                    GameObject hcopy = gameObjects[i];
                    // The dead entry is swapped with the last live one and the count drops. i does
                    // not move, so the moved-in particle is still updated this frame, but the
                    // order of the particles changes.
                    gameObjects[i] = gameObjects[--gameObjectCount];
                    gameObjects[gameObjectCount] = hcopy;
                }
            }

            // Cuts the live count down if targetObjectCount is below it.
            if (targetObjectCount < gameObjectCount) gameObjectCount = targetObjectCount;
        }

        //構築
        public void set_obj(int type, float LT, float SCL,
                Vector3 P, Vector3 V, Vector3 R, Vector3 RS, Vector4 COL)
        {
            // When the pool is full the spawn is dropped. R becomes the xyz of the roll vector,
            // with W set to 0.
            if (gameObjectCount < targetObjectCount)
            {
                Vector4 m_roll = new Vector4(R, 0);
                gameObjects[gameObjectCount++].set_obj(P, LT, SCL, 50.0f,
                        V, m_roll, RS, COL);
            }
        }

        //通常描画
        public override void Draw(GameTime gameTime)
        {
        }

        //インスタンス描画
        public void DrawGameObjects()
        {
            // First pass: Reversing is -1, scale 0.8 and alpha 0.25, with the blend state as it
            // was.
            DrawGameObjectsWithShaderInstancing(-1.0f, 0.8f, 0.25f);

            // Second pass: additive blending, full scale and half alpha. DestinationBlend is then
            // set to InverseSourceAlpha, so later draws do not blend additively.
            this.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1.0f, 1.0f, 0.5f);
            this.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        private void DrawGameObjectsWithShaderInstancing(float rev, float sc, float al)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                }

                Effect modelEffect = part.Effect;

                //開始
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());
                // Reversing is set after Begin, per part, so each pass's sign reaches that part's
                // effect.
                modelEffect.Parameters["Reversing"].SetValue(rev);

                //ここからパラメータセット
                int count = 0;
                while (count < gameObjectCount)
                {
                    int instanceCount = Math.Min(gameObjectCount - count, part.MaxInstances);
                    for (int i = 0; i < instanceCount; i++)
                    {
                        //World
                        instanceParam0[i].X = gameObjects[count].Position.X;
                        instanceParam0[i].Y = gameObjects[count].Position.Y;

                        // Z carries scall_vect for the shader. W carries Scale times this pass's
                        // sc.
                        instanceParam0[i].Z = gameObjects[count].scall_vect;

                        instanceParam0[i].W = gameObjects[count].Scale * sc;

                        //Color
                        instanceParam1[i].X = gameObjects[count].color.X;
                        instanceParam1[i].Y = gameObjects[count].color.Y;
                        instanceParam1[i].Z = gameObjects[count].color.Z;
                        // Alpha is the faded alpha from the update, times this pass's al.
                        instanceParam1[i].W = gameObjects[count].color.W * al;

                        count++;
                    }
                    modelEffect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    modelEffect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    modelEffect.CommitChanges();

                    // Draws only the instanceCount entries filled in this batch. Entries past that
                    // may still hold data from an earlier batch.
                    part.Draw(instanceCount);
                }

                //終了
                part.End();
            }
        }

        //**********

        public int get_gameObjectCount()
        {
            // Returns the number of live particles, the ones before index gameObjectCount.
            return gameObjectCount;
        }
    }
}
