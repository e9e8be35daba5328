/*
 * Runs a pooled 2D particle burst. Spawn methods fill slots of a fixed array. Each update advances
 * the live particles and compacts out any whose Update returns false. Drawing sends the live range
 * to the GPU in instanced batches, in two blended passes. effect_base_enemy supplies the gate:
 * while the shared ALL_Slow reports slowdown for index 0, nothing advances. LoadContent must run
 * before any spawn or update, because it allocates the particle array.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using InstancePipeline;

namespace jalvaNex
{
    /// <summary>
    /// Base for effect components whose per-frame step is gated by a shared ALL_Slow; the derived
    /// constructor assigns slow before the game's first Update.
    /// </summary>
    class effect_base_enemy: DrawableGameComponent
    {
        protected ALL_Slow slow;
        
         public effect_base_enemy(Game game)
            : base(game)
        {

        }
         public override void Update(GameTime gameTime)
         {
             // While slowdown is active for index 0 the frame is skipped entirely, so particles
             // hold still; base.Update is not called on either path.
             if (slow.get_slow(0))
                 return;
             // The argument passed here is 0; the override below ignores it and advances one fixed
             // step per call.
             UpdateGameObjects(0);
         }

         protected virtual void UpdateGameObjects(float dt)
         {

         }
    }

//////////////////////////
///Bom_effect_01///
//////////////////////////
    class Bom_effect_01_enemy : effect_base_enemy
    {
        EYE_STATE eye;
        Game this_game;

        protected const int InitialGameObjectCount = 700;
        /// <summary>
        /// The array has 710 slots, but every spawn method stops at targetObjectCount (700), so the
        /// last ten slots are never filled.
        /// </summary>
        protected const int MAX = 710;
        GameObject[] gameObjects;
        int gameObjectCount;

        System.Random rnd;

        Model mod;
        InstancedModel instancedModel;
        /// <summary>
        /// Per-instance shader arrays that are reused for every batch; they are enlarged at draw
        /// time when a model part allows more instances than they hold.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];

        int targetObjectCount = InitialGameObjectCount;

        protected int drop_count = 1;
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        public Bom_effect_01_enemy(Game game, EYE_STATE E,ALL_Slow S, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            slow = S;
            rnd = new System.Random(Random_Seed);

            // With DrawOrder 40 these effects draw before enemy_02, which uses 50.
            DrawOrder = 40;
        }


        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }


        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/BOM/bom_01_ef");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/BOM/bom_01_ef_in");

            instancedModel.SetInstancingTechnique(InstancingTechnique.HardwareInstancing);

            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            // Slots are created here rather than in the constructor, so spawning or updating
            // before LoadContent would hit a null array.
            gameObjects = new GameObject[MAX];
        }


        protected override void UpdateGameObjects(float dt)
        {
            // i advances only past live particles. An expired one is swapped with the last live
            // slot, the count shrinks, and slot i is checked again, so the moved particle still
            // updates this frame.
            for (int i = 0; i < gameObjectCount; )
            {
                if (gameObjects[i].Update(1,eye))
                    ++i;
                else
                {
                    GameObject dmy = gameObjects[i];
                    // Example: with 5 live and slot 1 expired, slot 1 takes slot 4's particle, the
                    // expired one moves to slot 4 outside the live range, and the count becomes 4.
                    gameObjects[i] = gameObjects[--gameObjectCount];
                    gameObjects[gameObjectCount] = dmy;
                }
            }


            // Keeps the live range within the spawn limit.
            if (targetObjectCount < gameObjectCount)
                gameObjectCount = targetObjectCount;

        }

        /// <summary>
        /// Spawns max1 drifting shards and then max2 stationary pieces at P, all tinted COL.
        /// Requests beyond the pool limit are dropped silently.
        /// </summary>
        public void set_obj(Vector3 P, int max1,int max2,Vector4 COL)
        {
            for (float i = 0; i < max1; ++i)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    // Random direction in the XY plane, normalized, then scaled to a speed between
                    // 0.04 and 0.12.
                    Vector3 vel = new Vector3((float)rnd.NextDouble() - 0.5f, (float)rnd.NextDouble() - 0.5f, 0);
                    vel.Normalize();
                    vel *= 0.04f + 0.08f * (float)rnd.NextDouble();
                    Vector4 roll = Vector4.Zero;
                    Vector3 roll_v = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    roll_v *= 10;

                    gameObjects[gameObjectCount++].set_obj(P, 30 + (float)rnd.NextDouble() * 30, 1, 0.025f, vel, roll, roll_v, COL);
                }
            }

            // Each piece gets values that grow with its index. For i = 0 it passes 10, 1.5 and
            // 0.08; for i = 2 it passes 20, 4.5 and 0.24.
            for (float i = 0; i < max2; ++i){
                if (gameObjectCount < targetObjectCount){
                    Vector3 vel = Vector3.Zero;
                    Vector4 roll = new Vector4(0, 0, (float)rnd.NextDouble() - 0.5f, 0);
                    // Starting roll about Z falls between -45 and 45; the spin about Z falls
                    // between -2.5 and 2.5.
                    roll *= 90;
                    Vector3 roll_v = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    roll_v *= 5;

                    gameObjects[gameObjectCount++].set_obj(P, 5+5*(i+1), 1.5f*(i+1), 0.08f*(i+1), vel, roll, roll_v, COL);
                }
            }
        }


        /// <summary>
        /// rm stretches the random X and Y before normalizing, which biases the direction. With rm
        /// = (1, 0) every particle moves along plus or minus X, at a speed between sv and sv + svr.
        /// </summary>
        public void set_obj_2(Vector3 P, int max, float lt, Vector2 rm, float sv, float svr, float scl, float  scls, Vector4 col)
        {
            for (float i = 0; i < max; ++i)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 vel = new Vector3(((float)rnd.NextDouble() - 0.5f) * rm.X, ((float)rnd.NextDouble() - 0.5f) * rm.Y, 0);
                    vel.Normalize();
                    vel *= sv + svr * (float)rnd.NextDouble();
                    Vector4 roll = Vector4.Zero;
                    Vector3 roll_v = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    roll_v *= 10;

                    gameObjects[gameObjectCount++].set_obj(P, lt, scl, scls, vel, roll, roll_v, col);
                }
            }
        }



        /// <summary>
        /// Same shard burst as the first loop of set_obj, but speed is multiplied by v. The
        /// lifetime-like value is scaled by lt and the next two values by sc; for example lt = 2
        /// gives 60 to 120 instead of 30 to 60.
        /// </summary>
        public void set_obj_3(Vector3 P, int max1, float lt, float sc, float v, Vector4 COL)
        {
            for (float i = 0; i < max1; ++i)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 vel = new Vector3((float)rnd.NextDouble() - 0.5f, (float)rnd.NextDouble() - 0.5f, 0);
                    vel.Normalize();
                    vel *= 0.04f + 0.08f * (float)rnd.NextDouble();
                    vel *= v;
                    Vector4 roll = Vector4.Zero;
                    Vector3 roll_v = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    roll_v *= 10;

                    gameObjects[gameObjectCount++].set_obj(P, (30 + (float)rnd.NextDouble() * 30)*lt, 1*sc, 0.025f*sc, vel, roll, roll_v, COL);
                }
            }
        }

        /// <summary>
        /// Every particle gets the same velocity V and the same lt, sc and scv; only the spin about
        /// Z is random, between -180 and 180.
        /// </summary>
        public void set_obj_4(Vector3 P, int max1, float lt, float sc, float scv,Vector3 V, Vector4 COL)
        {
            for (float i = 0; i < max1; ++i)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector4 roll = Vector4.Zero;
                    Vector3 roll_v = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    roll_v *= 360;

                    gameObjects[gameObjectCount++].set_obj(P, (lt), sc, scv , V, roll, roll_v, COL);
                }
            }
        }


//描画
        public override void Draw(GameTime gameTime)
        {
            // Nothing is submitted when no particles are live.
            if (gameObjectCount < 1)
                return;

            DrawGameObjects();
        }

        private void DrawGameObjects()
        {//炎
            // First pass: the shader gets Reversing -1, size scaled by 0.8 and alpha scaled by
            // 0.25, under the current blend state.
            DrawGameObjectsWithShaderInstancing(-1,0.8f,0.25f);
            //光
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            // Second pass: with DestinationBlend set to One the particles add light at full size
            // and alpha.
            DrawGameObjectsWithShaderInstancing(1,1,1);
            // DestinationBlend is set back to InverseSourceAlpha after the additive pass.
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        private void DrawGameObjectsWithShaderInstancing(float rev,float sc,float al)
        {
                foreach (InstancedModelPart part in instancedModel.ModelParts)
                {
                    // Grows both arrays so one batch can fill a part's full instance limit.
                    if (instanceParam0.Length < part.MaxInstances)
                    {
                        instanceParam0 = new Vector4[part.MaxInstances];
                        instanceParam1 = new Vector4[part.MaxInstances];
                    }

                    Effect effect = part.Effect;

                    part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                    effect.Parameters["Reversing"].SetValue(rev);

                    for (int i = 0; i < gameObjectCount; )
                    {
                        // Draws in chunks no larger than MaxInstances; for example, 700 live
                        // particles with a limit of 60 give 11 full batches and one of 40.
                        int batchSize = Math.Min(gameObjectCount - i, part.MaxInstances);

                        for (int j = 0; j < batchSize; ++j)
                        {
                            //Position
                            instanceParam0[j].X = gameObjects[i].Position.X;
                            instanceParam0[j].Y = gameObjects[i].Position.Y;
                            // The Z slot carries the rotation angle, not a depth, so every
                            // instance is drawn in the XY plane.
                            instanceParam0[j].Z = gameObjects[i].RotateAxis.Z;
                            instanceParam0[j].W = gameObjects[i].Scale*sc;
                            //color
                            instanceParam1[j].X = gameObjects[i].color.X;
                            instanceParam1[j].Y = gameObjects[i].color.Y;
                            instanceParam1[j].Z = gameObjects[i].color.Z;
                            instanceParam1[j].W = gameObjects[i].color.W*al;

                            ++i;
                        }

                        effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        // Required between Begin and Draw so the parameter arrays set above reach
                        // the GPU.
                        effect.CommitChanges();
                        // Only the first batchSize entries are drawn; leftover entries from
                        // earlier batches are ignored.
                        part.Draw(batchSize);
                    }

                    part.End();
                }
        }




        /// <summary>
        /// Number of live particles, i.e. the occupied prefix of the pool.
        /// </summary>
        public int get_gameObjectCount(){
            return gameObjectCount;
        }



    }//class
}
