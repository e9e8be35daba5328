/*
 * Runs a pool of short-lived shot-effect particles for the player and draws them with shader
 * instancing. set_obj spawns one particle into the next free slot of a fixed array, and Update
 * steps each active particle every frame, damping and sinking its velocity and fading its alpha
 * with remaining lifetime. Dead particles are swapped behind the active count, so slots 0 to
 * gameObjectCount-1 are always the live set. Draw packs each live particle's position, scale,
 * rotation and color into three Vector4 arrays and sends them to the effect in batches.
 * LoadContent must run before set_obj, because it creates the slot array.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InstancePipeline;
using System;
using System.Linq;
namespace jalvaNex
{
    class jiki_gun_17_ef : Microsoft.Xna.Framework.DrawableGameComponent
    {
        public const int InitialGameObjectCount = 100;
        /// <summary>
        /// The array has 110 slots, but set_obj stops spawning at targetObjectCount (100), so the
        /// last ten slots are never filled by it.
        /// </summary>
        protected const int MAX = InitialGameObjectCount + 10;
        /// <summary>
        /// Supplies the view, projection and eye position for drawing, and is passed to every
        /// particle's Update.
        /// </summary>
        EYE_STATE eye = null;
        // Target number of objects.
        int targetObjectCount = InitialGameObjectCount;
        Game this_game = null;
        // Our game objects. In this sample all game objects are functionally equivalent
        jiki_shot_01_obj[] gameObjects;
        // Number of active gameObjects
        int gameObjectCount = 0;
        // Shared random number generator
        Random rnd = null;
        //モデル2Dでエフェクト用
        Model mod = null;
        // Instanced model
        InstancedModel instancedModel;
        // Instance params for each effect type
        Vector4[] instanceParam0 = new Vector4[50];
        /// <summary>
        /// These start at 50 entries and are replaced with larger arrays in
        /// DrawGameObjectsWithShaderInstancing when a model part allows more instances per batch.
        /// </summary>
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];

        // Our objects each define a position and translation
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        All_effect all_e = null;
        Vector3 jiki_pos = new Vector3(0.0f, 0.0f, 0.0f);
        /// <summary>
        /// The seed fixes the random sequence, so the same seed gives the same spread of spawn
        /// angles and spins; DrawOrder 65 places this component among the other drawables.
        /// </summary>
        public jiki_gun_17_ef(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new Random(Random_Seed);
            DrawOrder = 65;
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>(@"MODEL/jiki/shot_effect");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/shot_effect_in");
            // Set model instancing technique
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);
            // Runs after the models load, and resets the active count to zero.
            InitializeGameObjects();
        }


        // Initializes our objects. Our objects are functionally equivalent.
        private void InitializeGameObjects()
        {
            gameObjects = new jiki_shot_01_obj[MAX];
            gameObjectCount = 0;
        }
        public void set_obj(Vector3 P, Vector3 r, float side)
        {
            P.Z = 0.0f;
            P.Y += 0.0f;


            // The loop runs exactly once (k goes from 0 to below 1), so each call spawns at most
            // one particle.
            for (float i = 1.0f, k = 0; k < i; k++)
            {
                if (gameObjectCount < targetObjectCount)
                {

                    // side flips the sideways drift; with side = -1 the X velocity is -0.75.
                    Vector3 vel = new Vector3(0.75f * side, -0.45f, 0.4f);
                    Vector4 rot_all = Vector4.Zero;
                    //左右の向きに角度処理
                    rot_all.Z += ((float)rnd.NextDouble() - 0.50f) * 8 + r.Z;

                    // Random.Next excludes its upper bound, so spin is -10..10 on X and Y and
                    // -2..2 on Z.
                    Vector3 spin = new Vector3(rnd.Next(-10, 11), rnd.Next(-10, 11), rnd.Next(-2, 3));

                    if (gameObjectCount < targetObjectCount)
                    {
                        // Post-increment fills slot gameObjectCount and then grows the count,
                        // which is why the following setters address gameObjectCount - 1.
                        gameObjects[gameObjectCount++].set_obj(P, 25.0f, 3.5f, 0, vel, rot_all, spin,
                                                               new Vector4(1, 1, 1, 1));
                        gameObjects[gameObjectCount - 1].set_HP(1.0f);
                        gameObjects[gameObjectCount - 1].set_damage(55);
                        gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(1.0f, 0.0f, 0.0f, 10.0f));
                    }
                }
            }
        }

        public void set_jiki_pos(Vector3 P)
        {
            jiki_pos = P;
        }

        // Called to update our game objects
         
        public override void Update(GameTime gameTime)
        {
            // elapsed is passed on, but particles are stepped with a fixed 1.0, so motion is per
            // frame rather than per second.
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            UpdateGameObjects(elapsed);
        }

        private void UpdateGameObjects(float dt)
        {
            int i = 0;

            while (i < gameObjectCount)
            {
                // When a particle reports it has ended, the last live particle is swapped into
                // slot i and i is not advanced, so the swapped-in one is still updated this frame.
                if (gameObjects[i].Update(1.0f, eye) == false)
                {
                    void_obj(i);
                    continue;
                }
                // Sideways speed keeps 90% per frame, e.g. 0.75 becomes about 0.26 after 10
                // frames.
                gameObjects[i].Velocity.X *= 0.9f;
                // Z speed drops by 0.05 per frame until it reaches about -0.4; from the spawn
                // value 0.4 that takes 16 frames.
                if (gameObjects[i].Velocity.Z > -0.4f)
                {
                    gameObjects[i].Velocity.Z -= 0.05f;
                }
                // Alpha follows the fraction of life left, e.g. 10 of 40 remaining gives 0.25.
                gameObjects[i].color.W = gameObjects[i].LifeTime / gameObjects[i].LifeTime_def;
                ++i;
            }
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }
        private void void_obj(int i)
        {
            jiki_shot_01_obj TMP = gameObjects[i];
            // Swapping rather than overwriting keeps the retired object in its slot past the
            // active count, where the next spawn reuses it.
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = TMP;
        }
        /// <summary>
        /// Returns the number of live particles, not the array capacity.
        /// </summary>
        public int get_max()
        {
            return gameObjectCount;
        }

        // Called when the game has determined that game objects need to be drawn
        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1)
            {
                return;
            }
            DrawGameObjects();
        }

        // Loop through all game objects and draw them
        private void DrawGameObjects()
        {
            // The blend is set before drawing and set again afterwards.
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;


            DrawGameObjectsWithShaderInstancing(1.0f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // Resize local instance params collection to support all objects to be rendered in a batch
                if (instanceParam0.Length < part.MaxInstances)
                {
                    // All three arrays are resized together so each index i describes the same
                    // instance in every array.
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }

                // Get part's effect ready for rendering with ShaderInstancing
                Effect effect = part.Effect;
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());
                int index = 0;
                while (index < gameObjectCount)
                {
                    // Determine instance count for each batch to be rendered
                    int instanceCount = Math.Min(gameObjectCount - index, part.MaxInstances);
                    for (int i = 0; i < instanceCount; ++i, ++index)
                    {
                        instanceParam0[i].X = gameObjects[index].Position.X;
                        instanceParam0[i].Y = gameObjects[index].Position.Y;
                        instanceParam0[i].Z = gameObjects[index].Position.Z;
                        // W holds scale, Y of the second array's W holds rotation angle, and the
                        // third array carries RGBA color.
                        instanceParam0[i].W = gameObjects[index].Scale * scl;
                        instanceParam1[i].X = gameObjects[index].RotateAxis.X;
                        instanceParam1[i].Y = gameObjects[index].RotateAxis.Y;
                        instanceParam1[i].Z = gameObjects[index].RotateAxis.Z;
                        instanceParam1[i].W = gameObjects[index].Rotation;
                        instanceParam2[i].X = gameObjects[index].color.X;
                        instanceParam2[i].Y = gameObjects[index].color.Y;
                        instanceParam2[i].Z = gameObjects[index].color.Z;
                        instanceParam2[i].W = gameObjects[index].color.W;
                    }
                    // Set instance params on our ShaderInstancing technique
                    // NOTE: one for each batch, now
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);

                    // Commit effect parameter changes
                    effect.CommitChanges();

                    // Draw instanceCount number of instances
                    part.Draw(instanceCount);
                }
                // Signal end of instanced rendering for this part
                part.End();
            }
        }
        /// <summary>
        /// Returns 0 for any position and hit size; being virtual, it can be overridden by a
        /// derived class.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }
    }
}
