/*
 * Keeps a pool of up to 1000 live particles, spawned in bursts by the set_obj family and drawn in
 * batches by shader instancing from one instanced model. Live particles sit at the front of
 * gameObjects, in indices 0 to gameObjectCount - 1. Update advances them and removes dead ones by
 * swapping each with the last live one. LoadContent has to run before any spawn, because it
 * creates the array. Draw renders every live particle twice, a faint reversed pass and then an
 * additive pass, and afterwards restores alpha blending.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using InstancePipeline;

namespace jalvaNex
{
    class enemy_02_shot_01_effect : DrawableGameComponent
    {

        protected const int InitialGameObjectCount = 1000;      //　初期化のオブジェクト個数
        /// <summary>
        /// The array has 10 slots beyond InitialGameObjectCount, but spawning stops at
        /// targetObjectCount, which starts at the same 1000.
        /// </summary>
        protected const int MAX = InitialGameObjectCount + 10;        //　最大数

        EYE_STATE eye;
        Game this_game;
        All_effect all_e;

        GameObject[] gameObjects;        //　オブジェクト型
        /// <summary>
        /// Number of live particles, which is also the index of the next free slot.
        /// </summary>
        int gameObjectCount;         //　オブジェクト型の増分
        System.Random rnd;           //　ランダム

        protected int drop_count = 1;      //　生成する数

        Model mod;
        InstancedModel instancedModel;

        int targetObjectCount = InitialGameObjectCount;
        /// <summary>
        /// Both start with 50 entries and are replaced by larger arrays when a model part's
        /// MaxInstances exceeds that; they are reused across batches and frames.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];

        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        public enemy_02_shot_01_effect(Game game,EYE_STATE E,All_effect AL,int Random_Seed)
            : base(game)
        {
            all_e = AL;

            this_game = game;
            eye = E;
            rnd = new System.Random(Random_Seed);
            this.DrawOrder = 80;
        }

        protected override void Dispose(bool disposing)
        {
                
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST1/e02s/EF/bom_02_ef");

            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST1/e02s/EF/bom_02_ef_in");
            // Shader instancing is what the draw code relies on: per-instance data goes to the
            // shader as the ShaderInstanceParams0/1 arrays.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            InitializeGameObjects();
        }


        private void InitializeGameObjects()
        {
            gameObjects = new GameObject[MAX];
        }

        public override void Update(GameTime gameTime)
        {
            // While get_slow(0) is true no particle advances or expires, but Draw still renders
            // them, so the effect freezes in place.
            if (all_e.get_slow(0))
            {
                return;
            }
            
            UpdateGameObjects(0);
        }

        private void UpdateGameObjects(float dt)
        {
            // index only moves past a particle that stays alive. A dead one is swapped with the
            // last live one and the count drops, so the swapped-in particle is updated in this
            // same pass. With 3 live and slot 0 dead, slot 2 moves to slot 0 and is checked next,
            // leaving 2 live.
            for (int index = 0; index < gameObjectCount;)
            {
                if (gameObjects[index].Update(1,eye))
                    ++index;
                else
                {
                    GameObject temp = gameObjects[index];
                    gameObjects[index] = gameObjects[--gameObjectCount];
                    gameObjects[gameObjectCount] = temp;
                }
            }
            // Keeps the live count within targetObjectCount, dropping any particles past it.
            if (targetObjectCount < gameObjectCount)
                gameObjectCount = targetObjectCount;
        }

        /// <summary>
        /// Two kinds per call. First come max1 moving particles in random XY directions at speed
        /// 0.04 to 0.12, with a second argument of 30 to 60. Then come max2 still particles whose
        /// arguments grow with i: i = 0 gives 10, 1.5, 0.08 and i = 1 gives 15, 3, 0.16. Their
        /// fourth-vector Z is random in -45 to 45. Capacity is checked for each particle, so once
        /// 1000 are live the rest are skipped.
        /// </summary>
        public void set_obj(Vector3 P, int max1, int max2, Vector4 COL)
        {
            for (float i = 0; i < max1; i++)
            {
                //　パーティクルセットの制御の上限以下だったら実行
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 set_v = new Vector3((float)rnd.NextDouble() - 0.5f, (float)rnd.NextDouble() - 0.5f, 0);
                    set_v.Normalize();
                    set_v *= 0.04f + 0.08f * (float)rnd.NextDouble();
                    Vector4 set_v2 = Vector4.Zero;
                    Vector3 set_v3 = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    set_v3 *= 10.0f;

                    // Post-increment writes into the first free slot and grows the live range by
                    // one in the same step.
                    gameObjects[gameObjectCount++].set_obj(P, 30 + (float)rnd.NextDouble() * 30f, 1, 0.025f, set_v,
                               set_v2,
                               set_v3, COL);
                }
            }

            for (float i = 0; i < max2; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 set_v4 = Vector3.Zero;
                    Vector4 set_v5 = new Vector4(0, 0, (float)rnd.NextDouble() - 0.5f, 0);
                    set_v5 *= 90;
                    Vector3 set_v6 = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    set_v6 *= 5f;

                    gameObjects[gameObjectCount++].set_obj(P, 5 + 5 * (i + 1), 1.5f * (i + 1), 0.08f * (i + 1), set_v4,
                               set_v5,
                               set_v6, COL);
                }
            }
        }

        /// <summary>
        /// Like the moving half of set_obj, with caller-set values. rm scales the random X and Y
        /// spread before normalizing, so unequal rm biases directions toward the larger axis. Speed
        /// is sv plus up to svr: sv 0.1 with svr 0.1 gives 0.1 to 0.2.
        /// </summary>
        public void set_obj_2(Vector3 P, int max, float lt, Vector2 rm, float sv, float svr, float scl, float scls, Vector4 col)
        {
            for (float i = 0; i < max; i++)
            {
                //　パーティクルセットの制御の上限以下だったら実行
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 SET_V = new Vector3(((float)rnd.NextDouble() - 0.5f) * rm.X, ((float)rnd.NextDouble() - 0.5f) * rm.Y, 0);
                    SET_V.Normalize();
                    SET_V *= sv + svr * (float)rnd.NextDouble();
                    Vector4 SET_V2 = Vector4.Zero;
                    Vector3 SET_V3 = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    SET_V3 *= 10.0f;

                    gameObjects[gameObjectCount++].set_obj(P, lt, scl, scls, SET_V,
                               SET_V2,
                               SET_V3, col);
                }
            }
        }

        /// <summary>
        /// Same spray as set_obj's first loop, with three changes. Speed is multiplied by v, so a
        /// negative v reverses each direction. The 30 to 60 second argument is multiplied by lt,
        /// and the third and fourth arguments by sc. The fourth-vector Z also gets a random -180 to
        /// 180.
        /// </summary>
        public void set_obj_3(Vector3 P, int max1,float lt,float sc,float v, Vector4 COL)
        {
            for (float i = 0; i < max1; i++)
            {
                //　パーティクルセットの制御の上限以下だったら実行
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 set_v = new Vector3((float)rnd.NextDouble() - 0.5f, (float)rnd.NextDouble() - 0.5f, 0);
                    set_v.Normalize();
                    set_v *= 0.04f + 0.08f * (float)rnd.NextDouble();
                    set_v *= v;
                    Vector4 set_v2 = Vector4.Zero;
                    set_v2.Z = ((float)rnd.NextDouble() - 0.5f) * 360;
                    Vector3 set_v3 = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    set_v3 *= 10.0f;

                    gameObjects[gameObjectCount++].set_obj(P, (30 + (float)rnd.NextDouble() * 30f) * lt, 1*sc, 0.025f * sc, set_v,
                               set_v2,
                               set_v3, COL);
                }
            }
        }

        /// <summary>
        /// Spawns max1 copies that share velocity V and the given lt, sc and scv; they differ only
        /// in a random Z of -180 to 180 in the last vector.
        /// </summary>
        public void set_obj_4(Vector3 P, int max1, float lt, float sc,float scv, Vector3 V, Vector4 COL)
        {
            for (float i = 0; i < max1; i++)
            {
                //　パーティクルセットの制御の上限以下だったら実行
                if (gameObjectCount < targetObjectCount)
                {
                    Vector4 set_v2 = Vector4.Zero;
                    Vector3 set_v3 = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    set_v3 *= 360;

                    gameObjects[gameObjectCount++].set_obj(P, lt, sc, scv, V,
                               set_v2,
                               set_v3, COL);
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1)
            {
                return;
            }



            DrawGameObjects();
        }



        /// <summary>
        /// The first pass uses Reversing -1, 80% size and quarter alpha under whatever blend state
        /// is current. The second switches DestinationBlend to One and adds full-size, full-alpha
        /// copies on top. DestinationBlend is then set to InverseSourceAlpha whatever it was
        /// before, so later draws get ordinary alpha blending.
        /// </summary>
        private void DrawGameObjects()
        {
            

            DrawGameObjectsWithShaderInstancing(-1,0.8f,0.25f);

            //---------------------------------
            // 加算ブレンドモードに切り替え
            //---------------------------------
            this.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            //---------------------------------
            // 加算パーティクルの描画
            //---------------------------------
            DrawGameObjectsWithShaderInstancing(1,1f,1f);

            this.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }


        /// <summary>
        /// Sends particles in batches of at most part.MaxInstances: 130 live with MaxInstances 50
        /// draws 50, 50, then 30. rev is passed to the shader as Reversing, sc scales each
        /// particle's size and al its alpha.
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(float rev,float sc,float al)
        {
            // Iterate the mesh parts that make up this model.
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // If the array of instance parameters is not long enough,
                // allocate a new, larger array.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                }

                // Get the effect for this mesh part, which we need in order
                // to call these InstancedModelPart methods.
                Effect effect = part.Effect;

                // Begin the effect. Note that we pass the view and projection
                // matrices to this call, so the mesh part does not need to
                // have its Effect properties directly set.
                part.Begin(eye.get_view(), eye.get_projection(),eye.get_eye_pos());

                // Set once per part, before its batches, since every batch of that part shares it.
                effect.Parameters["Reversing"].SetValue(rev);

                // Draw as many instances of the mesh part as we can fit into
                // one of our array of instance paramaters.
                for (int batchFirst = 0; batchFirst < gameObjectCount; )
                {
                    // using Math.Min to insure that we dont go out of bounds
                    int batchCount = Math.Min(gameObjectCount - batchFirst,
                                                        part.MaxInstances);

                    // Fill up the instance parameter array.
                    for (int i = 0; i < batchCount; i++)
                    {
                        
                        // Only X and Y of the position are sent. The third slot carries
                        // RotateAxis.Z and the fourth the scale times sc; the second array carries
                        // the color with its alpha times al.
                        instanceParam0[i].X = gameObjects[batchFirst].Position.X;
                        instanceParam0[i].Y = gameObjects[batchFirst].Position.Y;
                        instanceParam0[i].Z = gameObjects[batchFirst].RotateAxis.Z;
                        instanceParam0[i].W = gameObjects[batchFirst].Scale * sc;

                        instanceParam1[i].X = gameObjects[batchFirst].color.X;
                        instanceParam1[i].Y = gameObjects[batchFirst].color.Y;
                        instanceParam1[i].Z = gameObjects[batchFirst].color.Z;
                        instanceParam1[i].W = gameObjects[batchFirst].color.W * al;

                        // batchFirst advances here, once per packed particle, which is what ends
                        // the outer batch loop.
                        ++batchFirst;
                    }

                    // Set the instance parameter array as an effect paramter.
                    effect.Parameters["ShaderInstanceParams0"].SetValue(
                                                        instanceParam0);
                    // Both arrays are uploaded whole. Entries past batchCount still hold data from
                    // earlier batches, but only batchCount instances are drawn.
                    effect.Parameters["ShaderInstanceParams1"].SetValue(
                                                        instanceParam1);

                    // Commit the changes to the effect paramters.
                    effect.CommitChanges();

                    // Draw the mesh part.
                    part.Draw(batchCount);
                }

                // End the effect.
                part.End();
            }
        }


        /// <summary>
        /// Current count of all live game objects.
        /// </summary>
        public int get_gameObjectCount()
        {
            return gameObjectCount;
        }

    }
}
