/*
 * Keeps a fixed pool of GameObject entries, spawns bursts into it through set_obj and set_obj_2,
 * advances them once per Update and draws every live entry with shader instancing. The array is
 * filled densely: entries 0 to gameObjectCount-1 are live, and finished ones are swapped past the
 * end instead of being freed. LoadContent must run before any spawn, update or draw, since it
 * creates the array and loads the instanced model. Drawing makes two passes over the same entries,
 * a dim alpha-blended one and a brighter additive one.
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
    /// <summary>
    /// Drawn at DrawOrder 80, set in the constructor, so components with a lower DrawOrder draw
    /// before it.
    /// </summary>
    class Item_effect : DrawableGameComponent
    {
        protected const int InitialGameObjectCount = 200;
        /// <summary>
        /// Array length is ten slots more than targetObjectCount, which is what actually caps
        /// spawning, so at most 200 of the 210 slots are ever live.
        /// </summary>
        protected const int MAX = InitialGameObjectCount + 10;
        protected EYE_STATE eye;
        /// <summary>
        /// Spawn cap checked by set_obj and set_obj_2; UpdateGameObjects also clamps
        /// gameObjectCount down to it.
        /// </summary>
        protected int targetObjectCount = InitialGameObjectCount;
        Game this_game = null;

        GameObject[] gameObjects;
        /// <summary>
        /// Number of live entries; slots at and above this index hold leftover data and are skipped
        /// by update and draw.
        /// </summary>
        int gameObjectCount;
        Random rnd;
        Model mod;
        InstancedModel instancedModel;

        /// <summary>
        /// Per-batch instance data for the shader, regrown in DrawGameObjectsWithShaderInstancing
        /// when a model part allows more than 50 instances.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        /// <summary>
        /// The seed makes the random spread of spawned entries repeat for the same Random_Seed.
        /// </summary>
        public Item_effect(Game game, EYE_STATE E, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            rnd = new Random(Random_Seed);
            DrawOrder = 80;
            
        }
        protected override void Dispose(bool disposing)
        {

            base.Dispose(disposing);
        }
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/item/item_ef/item_ef");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/item/item_ef/item_ef_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);
            // The array is created here rather than in the constructor, so spawning before
            // LoadContent finds no array.
            InitializeGameObjects();
        }
        private void InitializeGameObjects()
        {
            gameObjects = new GameObject[MAX];
        }
        public override void Update(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            UpdateGameObjects(dt);
        }
        private void UpdateGameObjects(float dt)
        {
            // Swap-remove loop: i advances only when the entry survives; a dead entry trades
            // places with the last live one and the count shrinks, so the moved entry is updated
            // in this same pass. Example: with 3 live entries and entry 0 dead, entry 2 moves to
            // slot 0, the count becomes 2, and slot 0 is checked again.
            for (int i = 0; i < gameObjectCount; )
            {
                // A fixed 1.0 is passed as the first argument, so each Update is one step whatever
                // time has elapsed.
                if (gameObjects[i].Update(1.0f,eye))
                {
                    i++;
                }
                else
                {
                    GameObject tmp = gameObjects[i];
                    gameObjects[i] = gameObjects[--gameObjectCount];
                    gameObjects[gameObjectCount] = tmp;
                }
            }
            // Trims the live range if targetObjectCount is below the current count; trimmed
            // entries are dropped.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

        }
        public void set_obj(Vector3 P, int max1, int max2, Vector4 COL)
        {
            // First burst: max1 entries fly out from P in random XY directions with their own
            // spin; once the cap is reached further requests are skipped.
            for (float i = 0; i < max1; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 v = new Vector3(((float)rnd.NextDouble() - 0.5f), ((float)rnd.NextDouble() - 0.5f), 0);
                    v.Normalize();
                    // Speed after normalizing is 0.04 to 0.12 per step; a random draw of 0.5 gives
                    // 0.08.
                    v *= (0.04f + 0.08f *(float)rnd.NextDouble());
                    Vector4 R = Vector4.Zero;
                    // Spin only about Z, between -5 and 5 after the scaling below.
                    Vector3 RV = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    RV *= 10;

                    gameObjects[gameObjectCount++].set_obj(P, 30.0f + (float)rnd.NextDouble() * 30f, 1, 0.025f, v, R, RV, COL);
                }
            }

            // Second burst: max2 stationary entries at P with a random Z angle between -45 and 45
            // and a spin between -2.5 and 2.5.
            for (float i = 0; i < max2; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 v = Vector3.Zero;
                    Vector4 R = new Vector4(0, 0, (float)rnd.NextDouble() - 0.5f,0);
                    R *= 90;
                    Vector3 RV = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    RV *= 5;

                    // The numeric arguments grow with i, so each later entry is larger: i = 0
                    // gives 10, 1.5, 0.08 and i = 2 gives 20, 4.5, 0.24.
                    gameObjects[gameObjectCount++].set_obj(P, 5.0f + 5.0f * (i + 1), 1.5f * (i + 1), 0.08f * (i + 1), v, R, RV, COL);
                }
            }
        }
        /// <summary>
        /// General form of the first burst in set_obj: rm scales the random X and Y before
        /// normalizing, biasing the direction, and speed is sv plus up to svr. Example: rm = (1, 0)
        /// gives purely horizontal directions.
        /// </summary>
        public void set_obj_2(Vector3 P, int max, float lt, Vector2 rm, float sv, float svr, float scl, float scls, Vector4 col)
        {
            for (float i = 0; i < max; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 v = new Vector3(((float)rnd.NextDouble() - 0.5f) * rm.X, ((float)rnd.NextDouble() - 0.5f) * rm.Y, 0);
                    v.Normalize();
                    v *= (sv + svr * (float)rnd.NextDouble());
                    Vector4 R = Vector4.Zero;
                    Vector3 RV = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    RV *= 10;

                    gameObjects[gameObjectCount++].set_obj(P, lt, scl, scls, v, R, RV, col);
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
        private void DrawGameObjects()
        {
            // First pass: Reversing -1, scale 0.8, alpha 0.25, with whatever destination blend is
            // already set.
            DrawGameObjectsWithShaderInstancing(-1,0.8f,0.25f);
            // Additive destination blend for the second pass at full scale and alpha 0.8; it is
            // set back to InverseSourceAlpha afterward so later components use normal alpha
            // blending.
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1,1,0.8f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

        }

        private void DrawGameObjectsWithShaderInstancing(float rev, float sc,float al)
        {

            foreach (InstancedModelPart modelPart in instancedModel.ModelParts)
            {
                // Grows both arrays to the part's MaxInstances so a full batch fits; they never
                // shrink.
                if (instanceParam0.Length < modelPart.MaxInstances)
                {
                    instanceParam0 = new Vector4[modelPart.MaxInstances];
                    instanceParam1 = new Vector4[modelPart.MaxInstances];
                }

                Effect effect = modelPart.Effect;

                modelPart.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());
                // Sign sent to the shader; the two passes in DrawGameObjects use -1 and 1.
                effect.Parameters["Reversing"].SetValue(rev);

                // Splits live entries into batches of at most MaxInstances, so 120 entries with a
                // limit of 50 draw as 50, 50 and 20; i runs across batches while index restarts at
                // 0 in each.
                for (int i = 0; i < gameObjectCount; )
                {
                    // Calculate the number of instances to copy into the instance buffer
                    int instanceCount = Math.Min(gameObjectCount - i, modelPart.MaxInstances);

                    for (int index = 0; index < instanceCount; index++)
                    {
                        instanceParam0[index].X = gameObjects[i].Position.X;
                        instanceParam0[index].Y = gameObjects[i].Position.Y;
                        // Z carries the Z rotation angle rather than a position, so the shader
                        // gets no Z position.
                        instanceParam0[index].Z = gameObjects[i].RotateAxis.Z;
                        instanceParam0[index].W = gameObjects[i].Scale * sc;

                        instanceParam1[index].X = gameObjects[i].color.X;
                        instanceParam1[index].Y = gameObjects[i].color.Y;
                        instanceParam1[index].Z = gameObjects[i].color.Z;
                        // Alpha is scaled per pass to 0.25 or 0.8 of the entry's own alpha.
                        instanceParam1[index].W = gameObjects[i].color.W * al;
                        i++;
                    }

                    // Send instance data to the effect
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    // The whole array is sent, but only the first instanceCount entries are drawn,
                    // so values left over from a larger earlier batch have no effect.
                    effect.CommitChanges();

                    modelPart.Draw(instanceCount);
                }
                modelPart.End();
            }
        }
        public int get_gameObjectCount()
        {
            return gameObjectCount;
        }

    }
}
