/*
 * Keeps a fixed pool of short-lived shot effect particles and draws them with hardware instancing.
 * Each set_obj call appends at most one particle with a random drift, spin and tilt. Update
 * advances every live particle once per frame and removes dead ones by swapping them to the end of
 * the live range. Draw renders the live range twice per model part: first a smaller, fainter
 * reversed layer, then a full additive layer. Position, spin, scale and color are packed into two
 * parameter arrays per batch.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using InstancePipeline;

namespace jalvaNex
{
    class jiki_shot_01_effect : DrawableGameComponent
    {
        public const int InitialGameObjectCount = 1200;
        protected int drop_count = 1;

        protected const int MAX = InitialGameObjectCount + 10;

        private  EYE_STATE eye;
        Game this_game;

        GameObject[] gameObjects;
        /// <summary>
        /// gameObjects from 0 up to gameObjectCount are the live particles; entries past that count
        /// are reused by set_obj.
        /// </summary>
        int gameObjectCount;


        Random rnd;
        Model mod;

        InstancedModel instancedModel;
        // One time mallocate arrays.
        private int targetObjectCount = InitialGameObjectCount;

        // Array of instance parameters
        private Vector4[] instanceParam0 = new Vector4[50]; 
        /// <summary>
        /// Grown in DrawGameObjectsWithShaderInstancing to part.MaxInstances whenever that is
        /// larger than the current length.
        /// </summary>
        private Vector4[] instanceParam1 = new Vector4[50]; 
        // Array of instance vertices.
        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        All_effect all_e;

        public jiki_shot_01_effect(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new Random(Random_Seed);
            this.DrawOrder = 40;
        }

        protected override void Dispose(bool disposing)
        {
            // base.Dispose() needs to be always called at the end.
            base.Dispose(disposing);
        }
 
        protected override void LoadContent()
        {
            // 3Dモデルを読み込みます
            mod = this_game.Content.Load<Model>("MODEL/jiki/jikishot01ef/jiki_shot_01_ef2");
            instancedModel = Game.Content.Load<InstancedModel>("MODEL/jiki/jikishot01ef/jiki_shot_01_ef2_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.HardwareInstancing, null);
            // gameObjects is only allocated here, in LoadContent.
            this.InitializeGameObjects();
        }
        //
        // Initialize settings for grid sheard objects.
        //
        private void InitializeGameObjects()
        {
            gameObjects = new GameObject[MAX];

        }

        //
        // Per-frame process.
        //
        public override void Update(GameTime gameTime)
        {
            float dt = ((float)gameTime.ElapsedGameTime.TotalSeconds);

            this.UpdateGameObjects(dt);
        }


        private void UpdateGameObjects(float dt)
        {
            // Swap-remove: a dead particle is exchanged with the last live one and the count
            // drops, and i does not advance, so the moved particle is still updated in this pass;
            // particle order is not kept.
            for ( int i=0; i < gameObjectCount;) 
            {
                // Remove condition is here. 
                if (gameObjects[i].Update(1, eye))//boolで死んでいるか判定
                {
                    i++;
                }
                else
                {
                    // Remove object by copy from last object.
                    GameObject tmp = gameObjects[i];
                    gameObjects[i] = gameObjects[--gameObjectCount];
                    gameObjects[gameObjectCount] = tmp;
                }
            }

            // If target object count decremented, remove modified add objects.
            if (targetObjectCount < gameObjectCount) { gameObjectCount = targetObjectCount; }
        }


        public void set_obj(float LT,Vector3  P, float SCL,float SCL_V,Vector4 COL)
        {

            // The counter returns on the second iteration, so each call adds at most one particle,
            // and none once the pool holds targetObjectCount (1200).
            int i = 0;
            while (gameObjectCount < targetObjectCount )
            {
                i++;
                if (i > 1) { return; }
                // Drift direction has components in [-0.5, 0.5) and is normalized, then scaled to
                // length 0.02.
                Vector3 VEC = new Vector3((float)rnd.NextDouble() - 0.5f, (float)rnd.NextDouble() - 0.5f, (float)rnd.NextDouble() - 0.5f);
                VEC.Normalize(); VEC *= 0.02f;
                // Starting Z rotation lies in [-45, 45) and spin speed in [-5, 5).
                Vector4 ROT_P = new Vector4(0, 0, (float)rnd.NextDouble()-0.5f, 0); ROT_P *= 90;
                Vector3 ROT_V = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f); ROT_V *= 10;
                // Arguments are passed in a different order from this method's: position P first,
                // then LT.
                gameObjects[gameObjectCount++].set_obj(P, LT, SCL, SCL_V, VEC, ROT_P, ROT_V,COL);
                
            }

        }

        //
        // Rendering ...
        //
        public override void Draw(GameTime gameTime)
        {
            //１個もなければ描画しない（死ぬかも･･）
            if (gameObjectCount < 1) { return; }


            // Render scene
            this.DrawGameObjects();
        }


        /// <summary>
        /// The first pass uses whatever destination blend is current, with Reversing -1, scale 0.7
        /// and alpha 0.5.
        /// </summary>
        private void DrawGameObjects()
        {
            //リバース通常 
            this.DrawGameObjectsWithShaderInstancing(-1f,0.7f,0.5f);


             // The second pass draws additively with destination blend One; afterwards the blend
             // is left at InverseSourceAlpha.
             GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            //通常はここから
             DrawGameObjectsWithShaderInstancing(1f, 1f,0.9f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;




        }
        private void DrawGameObjectsWithShaderInstancing(float rev,float sc,float al)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // Does this part support more instances?
                if (instanceParam0.Length < part.MaxInstances)
                {
                    // Allocate new arrays.
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                }
                Effect effect = part.Effect;
                // part.Begin and part.End bracket all batches for this part.
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());
                effect.Parameters["Reversing"].SetValue(rev);
                int j = 0;
                // Live particles go out in batches of at most part.MaxInstances; with 130
                // particles and a limit of 60, the batches are 60, 60 and 10.
                while (j < gameObjectCount)
                {
                    // How many instances can we draw?
                    int count = Math.Min(gameObjectCount - j, part.MaxInstances);

                    for (int i = 0; i < count; i++, j++)
                    {
                        // Only X and Y of the position reach the shader; Z of param0 carries the
                        // particle's Z rotation and W its scale times sc.
                        instanceParam0[i].X = gameObjects[j].Position.X;
                        instanceParam0[i].Y = gameObjects[j].Position.Y;
                        instanceParam0[i].Z = gameObjects[j].RotateAxis.Z;
                        instanceParam0[i].W = gameObjects[j].Scale*sc;
                        instanceParam1[i].X = gameObjects[j].color.X;
                        instanceParam1[i].Y = gameObjects[j].color.Y;
                        instanceParam1[i].Z = gameObjects[j].color.Z;
                        // Color alpha is scaled by al.
                        instanceParam1[i].W=gameObjects[j].color.W*al;
                    }
                    // The whole arrays are uploaded; in a short last batch the tail still holds
                    // earlier values, but part.Draw(count) draws only count instances.
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.CommitChanges();

                    // Draw the model, using the specified number of instances.
                    part.Draw(count);
                }

                // End effect rendering.
                part.End();
            }
        }
    }
}
