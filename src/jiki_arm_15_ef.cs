/*
 * Keeps a pool of up to 50 ring-shaped light effects spawned through set_obj, advances them every
 * frame and draws the live ones with shader instancing and additive blending. Live objects sit at
 * the front of gameObjects, from index 0 up to gameObjectCount, and finished ones are swapped past
 * that boundary, so nothing is reallocated during play. LoadContent must run before set_obj,
 * because it creates the pool. Draw copies each live object's position, scale, rotation and colour
 * into three Vector4 arrays and uploads them to the instanced model's effect in batches.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using InstancePipeline;

namespace jalvaNex
{
    class jiki_arm_15_ef : Microsoft.Xna.Framework.DrawableGameComponent
    {
        // ゲームオブジェクトの最大数
        public const int InitialGameObjectCount = 50;
        /// <summary>
        /// Pool capacity; set_obj only ever fills the first targetObjectCount (50) slots.
        /// </summary>
        protected const int MAX = 60;

        private EYE_STATE eye;
        private Game this_game;
        private Light_effect_01_obj[] gameObjects;

        // 現在稼働中のオブジェクト数
        private int gameObjectCount = 0;
        /// <summary>
        /// Upper bound on live objects; UpdateGameObjects also clamps gameObjectCount down to it.
        /// </summary>
        private int targetObjectCount = InitialGameObjectCount;

        System.Random rnd;

        // モデル
        Model mod;
        InstancedModel instancedModel;

        // インスタンス
        Vector4[] instanceParam0 = new Vector4[InitialGameObjectCount];
        Vector4[] instanceParam1 = new Vector4[InitialGameObjectCount];
        Vector4[] instanceParam2 = new Vector4[InitialGameObjectCount];


        // オブジェクト頂点
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        /// <summary>
        /// Frame counter that Update cycles through 0 to 100.
        /// </summary>
        int ef_timer=0;

        public jiki_arm_15_ef(Game game, EYE_STATE E, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            rnd = new System.Random(Random_Seed);

            // Components with a higher DrawOrder draw later, so this effect renders after
            // components with lower values.
            this.DrawOrder = 80;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            mod   = this_game.Content.Load<Model>("MODEL/jiki/raser/ring/raser_ring");
            instancedModel   = this_game.Content.Load<InstancedModel>("MODEL/jiki/raser/ring/raser_ring_in");
            // Selects shader instancing, which is the path DrawGameObjectsWithShaderInstancing
            // feeds through the ShaderInstanceParams arrays.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            InitializeGameObjects();
        }

        // ゲームオブジェクトを初期化
        private void InitializeGameObjects()
        {
            // Replaces the pool and empties it, so any effects spawned earlier are dropped.
            gameObjects = new Light_effect_01_obj[MAX];

            gameObjectCount = 0;
        }


        public void set_obj(Vector3 P,float LT, Vector3 V, Vector3 r,Vector3 RS , float slc, float slcv , Vector4 COL)
        {
            // Calls made while the pool is full are ignored without notice.
            if (gameObjectCount < targetObjectCount)
            {
                // Adds a random integer from -180 to 179 to the Y rotation, since Next excludes
                // its upper bound, so rings spawned with the same r still differ in angle.
                Vector4 rot = new Vector4(r.X, r.Y + rnd.Next(-180, 180), r.Z, 0);

                // Runs exactly one iteration, so each call adds at most one object.
                for (float i = 0; i < 1; i++)
                {
                    if (gameObjectCount < targetObjectCount)
                    {
                        // Writes into the first free slot and then advances the live count.
                        gameObjects[gameObjectCount++].set_obj(P, LT, slc, slcv, V, rot,RS, COL);
                    }
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            {
                float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

                // ゲームオブジェクトのアップデートをおこなう
                UpdateGameObjects(dt);

                ef_timer++;
                if (ef_timer > 100)
                {
                    ef_timer = 0;
                }

            }
        }

        // ゲームオブジェクトのアップデートをおこなう
        // ゲームオブジェクトを移動させて、消滅したオブジェクトを削除する
        private void UpdateGameObjects(float dt)
        {
            // i only advances when the object survives, so after a removal the object swapped into
            // slot i is updated in the same pass. Example: with 3 live objects and slot 0
            // finished, slot 2 moves to 0, the count becomes 2, and slot 0 is checked again.
            for (int i = 0; i < gameObjectCount; )
            {
                // Each object is stepped by a fixed 1.5, not by the frame time; a return of false
                // means it has finished.
                if (gameObjects[i].Update(1.5f ,eye))
                {
                    i++;
                }
                else
                {
                    void_obj(i);
                }
            }

            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        // ゲームオブジェクトの消滅
        private void void_obj(int i)
        {
            // The finished object trades places with the last live one and the live count shrinks,
            // which keeps live objects contiguous without shifting the rest; their order is not
            // preserved.
            Light_effect_01_obj temp = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = temp;
        }

        /// <summary>
        /// Returns the number of live objects, not the capacity.
        /// </summary>
        public int get_max()
        {
            return (gameObjectCount);
        }

        public override void Draw(GameTime gameTime)
        {
            // Skips all instancing setup when nothing is live.
            if (gameObjectCount < 1)
            {
                return;
            }

            DrawGameObjects();
        }

        private void DrawGameObjects()
        {

            // Destination blend One adds the rings onto whatever is already drawn; it is set back
            // to InverseSourceAlpha afterwards for later draws.
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;

            DrawGameObjectsWithShaderInstancing(1.0f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;



        }

        // inst for instanced model
        void DrawGameObjectsWithShaderInstancing(float scl)
        {
            {
                foreach (InstancedModelPart part in instancedModel.ModelParts)
                {
                    // エフェクトパラメータの作成
                    if (instanceParam0.Length < part.MaxInstances)
                    {
                        // Grows all three parameter arrays together so each can hold a full batch
                        // of part.MaxInstances; they never shrink.
                        instanceParam0 = new Vector4[part.MaxInstances];
                        instanceParam1 = new Vector4[part.MaxInstances];
                        instanceParam2 = new Vector4[part.MaxInstances];
                    }

                    Effect instancekEfect = part.Effect;

                    // インフォメーション更新
                    part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                    int gameObjectIndex = 0;
                    while (gameObjectIndex < gameObjectCount)
                    {
                        // Splits the work into batches of at most MaxInstances: 50 live objects
                        // with a limit of 20 give three draws of 20, 20 and 10.
                        int currentInstances = Math.Min(gameObjectCount - gameObjectIndex, part.MaxInstances);

                        for (int i = 0; i < currentInstances; i++)
                        {
                            instanceParam0[i].X = gameObjects[gameObjectIndex].Position.X;
                            instanceParam0[i].Y = gameObjects[gameObjectIndex].Position.Y;
                            instanceParam0[i].Z = gameObjects[gameObjectIndex].Position.Z;
                            // W carries the object's scale multiplied by scl, which
                            // DrawGameObjects passes as 1.0.
                            instanceParam0[i].W = gameObjects[gameObjectIndex].Scale * scl ;

                            instanceParam1[i].X = gameObjects[gameObjectIndex].RotateAxis.X;
                            instanceParam1[i].Y = gameObjects[gameObjectIndex].RotateAxis.Y;
                            instanceParam1[i].Z = gameObjects[gameObjectIndex].RotateAxis.Z;
                            // This array holds the rotation axis with the angle in W, and the next
                            // holds the RGBA colour.
                            instanceParam1[i].W = gameObjects[gameObjectIndex].Rotation;

                            instanceParam2[i].X = gameObjects[gameObjectIndex].color.X;
                            instanceParam2[i].Y = gameObjects[gameObjectIndex].color.Y;
                            instanceParam2[i].Z = gameObjects[gameObjectIndex].color.Z;
                            instanceParam2[i].W = gameObjects[gameObjectIndex].color.W;


                            gameObjectIndex++;
                        }

                        // The whole arrays are uploaded for each batch, and part.Draw is told how
                        // many of their entries to use.
                        instancekEfect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        instancekEfect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        instancekEfect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);

                        // Applies the changed parameters before the draw call.
                        instancekEfect.CommitChanges();
                        part.Draw(currentInstances);

                    }

                    // Closes this part once all its batches are drawn, before the next part
                    // begins.
                    part.End();
                }
            }
        }


    }
}
