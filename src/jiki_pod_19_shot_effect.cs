/*
 * Keeps a pool of short-lived shot-effect objects and draws them all with shader instancing.
 * set_obj and set_obj_2 append one object to the live region of the gameObjects array, which
 * LoadContent must create first. Each Update advances every live object, grows and fades
 * survivors, and compacts out the ones whose Update reports false by swapping them to the end.
 * Draw packs each object's position, scale, rotation and colour into three Vector4 arrays. It
 * sends these to the instanced model in batches, using additive destination blending.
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
    class jiki_pod_19_shot_effect : DrawableGameComponent
    {
        #region Constatns

        /// <summary>
        /// The number of instances that may be alive at once.
        /// </summary>
        public const int InitialGameObjectCount = 250;
        /// <summary>
        /// The array has 10 spare slots beyond the 250 targetObjectCount allows.
        /// </summary>
        protected const int MAX = InitialGameObjectCount+10;
        #endregion

        #region Fields
        EYE_STATE eye;
        
        private Game this_game;
        
        jiki_shot_01_obj[] gameObjects;

        int gameObjectCount;
        

        int targetObjectCount = InitialGameObjectCount;

        Random rnd;

        Model mod;
        InstancedModel instancedModel;
        /// <summary>
        /// Start at 50 entries and are regrown to each model part's MaxInstances when that is
        /// larger.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];

        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];//インスタンス用配列宣言

        All_effect all_e;
        Vector4 def_color;
        Vector3 jiki_pos = new Vector3(0,0,0);
        #endregion

        #region Initialization
        public jiki_pod_19_shot_effect(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new Random(Random_Seed);
            // Sets where this component falls in the draw order among other components.
            DrawOrder = 65;
        }
        #endregion
        #region constructure
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #endregion
        #region Content loading / unloading
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/jiki/jiki_shot_02");
            instancedModel = this_game.Content.Load<InstancePipeline.InstancedModel>("MODEL/jiki/jiki_shot_02_in");
            instancedModel.SetInstancingTechnique(InstancePipeline.InstancingTechnique.ShaderInstancing, null);


            InitializeGameObjects();
        }

        /// <summary>
        /// Initialize the component's GameObject array.
        /// </summary>
        private void InitializeGameObjects
            ()
        {
            // Live objects always occupy slots 0..gameObjectCount-1. Later slots hold removed
            // objects that the next spawn overwrites.
            gameObjects = new jiki_shot_01_obj[MAX];
            gameObjectCount = 0;

            
        }
        #endregion
        #region objの設定
        public void set_obj(Vector3 P,Vector3 r)
        {
            P.Z = 0;
            // The float loop body runs once, with i = 0, so the scale argument is always 1.
            for(float i=0;i<1;i++)
            {
                // Once 250 objects are live, further spawns are silently dropped.
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 a = Vector3.Zero;
                    Vector4 roll = Vector4.Zero;
                    roll.Z += r.Z;

                    // Random spin lies in [-12.5, 12.5) on X and [-40, 40) on Y. rnd.Next(-2,1)
                    // excludes 1, so the second argument below is 8, 9 or 10.
                    Vector3 spin = new Vector3(((float)rnd.NextDouble()-0.5f)*25, ((float)rnd.NextDouble() - 0.5f) * 80, 0);

                    def_color = new Vector4( 1,0.1f,1, 2);
                    gameObjects[gameObjectCount++].set_obj(P, 10+rnd.Next(-2,1), 1+0.5f*i,0,a, roll, spin, def_color);
                    gameObjects[gameObjectCount - 1].set_HP(2000);
                    
                }
                  
            }
        }
        #endregion
        #region objの設定_2
        public void set_obj_2(Vector3 P, Vector3 r)
        {
            P.Z = 0;
            for (float i = 0; i < 1; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 a = Vector3.Zero;
                    Vector4 roll = Vector4.Zero;
                    roll.Z += r.Z;

                    Vector3 spin = new Vector3(((float)rnd.NextDouble() - 0.5f) * 25, ((float)rnd.NextDouble() - 0.5f) * 80, 0);

                    def_color = new Vector4( 1,0.1f,1, 2);
                    // Unlike set_obj, the second argument is fixed at 10 and the scale argument at
                    // 5.5.
                    gameObjects[gameObjectCount++].set_obj(P, 10, 5.5f + 1f * i, 0, a, roll, spin, def_color);
                    gameObjects[gameObjectCount - 1].set_HP(2000);
                    
                }

            }
        }
        #endregion
        public void set_jiki_pos(Vector3 P)
        {
            jiki_pos = P;
        }
        #region Game logic

        /// <summary>
        /// Allows the game to run logic such as updating the world.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // dt is handed on, but each object is actually stepped by a fixed 1 per call.
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            UpdateGameObjects(dt);
        }


        private void UpdateGameObjects(float dt)
        {
            // i advances only when an object survives. On removal, the last live object is swapped
            // into slot i and is checked in the same pass.
            for (int i = 0; i < gameObjectCount; )
            {
               
                if (gameObjects[i].Update(1,eye)==true)
                {
                    gameObjects[i].Scale += 0.08f;
                    // Alpha is half the remaining LifeTime fraction. A ratio of 0.5 gives 0.25.
                    gameObjects[i].color.W= 0.5f*gameObjects[i].LifeTime /gameObjects[i].LifeTime_def;

                    ++i;
                }
                else
                {
                    void_obj(i);
                }
                
            }
                
            
            
            

            // Trims the count if it somehow exceeds the target.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }
        
        
        #endregion
        #region void処理
        private void void_obj(int i)
        {
            jiki_shot_01_obj temp = gameObjects[i];
            // Swaps the dead object past the live region instead of shifting, so removal order is
            // not preserved.
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = temp;
        }
        #endregion
        public int get_max()
        {
            
            return gameObjectCount;
            
        }

        #region Rendering
        /// <summary>
        /// Allows the game component to draw itself.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1)
                return;
            
            DrawGameObjects();
            
        }


        /// <summary>
        /// Render the GameObjects in the component's game object list
        /// </summary>
        private void DrawGameObjects()
        {
            // Destination blend One makes the shots add light onto the scene. The usual
            // InverseSourceAlpha is restored right after drawing.
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
                DrawGameObjectsWithShaderInstancing(1);
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
                
        }
        
        #region Hardware Instancing
        /// <summary>
        /// Draw up to the maximum number of GameObjects simultaneously using the 
        /// "InstancedModel" helper class
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // If our parameter array isn't large enough, re-create it
                // to be the correct size.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }

                Effect effect = part.Effect;
                
                // Begin processing this model.  If we're unable to draw all objects
                // in our list in one batch, we make multiple Draw calls below.

                    part.Begin(eye.get_view(),eye.get_projection(),eye.get_eye_pos());
            
                // i advances inside the inner loop. Each batch takes the next up to MaxInstances
                // objects, so 260 objects with a limit of 100 draw as 100, 100 and 60.
                for (int i = 0; i < gameObjectCount; )
                {
                    // Determine how many instances can fit into this batch
                    int batchSize = Math.Min(gameObjectCount - i, part.MaxInstances);
                    // Entries beyond batchSize keep data from earlier batches, but
                    // part.Draw(batchSize) draws only the first batchSize entries.
                    for (int j = 0; j < batchSize; ++j)
                    {
                        instanceParam0[j].X = gameObjects[i].Position.X;
                        instanceParam0[j].Y = gameObjects[i].Position.Y;
                        instanceParam0[j].Z = gameObjects[i].Position.Z;
                        instanceParam0[j].W = gameObjects[i].Scale * scl;

                        instanceParam1[j].X = gameObjects[i].RotateAxis.X;
                        instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
                        instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
                        instanceParam1[j].W = gameObjects[i].Rotation;
                        
                        instanceParam2[j].X = gameObjects[i].color.X;
                        instanceParam2[j].Y = gameObjects[i].color.Y;
                        instanceParam2[j].Z = gameObjects[i].color.Z;
                        instanceParam2[j].W = gameObjects[i].color.W;

                        ++i;
                    }

                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    
                    // Commit changes once rather than committing on every 
                    // shader parameter updates
                    effect.CommitChanges();

                    // Draw this batch of instances.
                    part.Draw(batchSize);
                }
                part.End();
            }

        }
        #endregion
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            // Always reports 0 here. Subclasses may override it.
            return 0;
        }

        #endregion
    }

}
