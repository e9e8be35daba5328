using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

#region Using Statements
using InstancePipeline;
#endregion

namespace jalvaNex
{
    class jiki_arm_17_shot_ef : DrawableGameComponent
    {
        public const int InitialGameObjectCount = 20;

        protected const int MAX = 30;
        EYE_STATE eye;

        Game this_game;

        jiki_shot_03_obj[] gameObjects;
        int gameObjectCount;
        /// <summary>
        /// Caps live shots at 20 even though the array holds MAX (30); set_obj drops requests
        /// beyond the cap.
        /// </summary>
        int targetObjectCount = InitialGameObjectCount;

        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];

        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        System.Random rnd;

        Model mod;
        InstancedModel instancedModel;
        All_effect all_e;

        Vector3 jiki_pos= new Vector3(0, 0, 0);
        jiki_shot_01_effect effect;

        //発射エフェクト
        public jiki_arm_17_shot_ef(Game game, EYE_STATE E, All_effect AL,int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            // The same seed gives the same sequence of spins and streak angles.
            rnd = new System.Random(Random_Seed);

            effect = new jiki_shot_01_effect(game, E, AL,Random_Seed);
            // Registered with the game so the framework updates and draws the trail; Dispose
            // disposes it with this component.
            game.Components.Add(effect);

            DrawOrder=65;
        }

        protected override void Dispose(bool disposing)
        {
            // Remove component
            effect.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Loads the models and the instancing shader.
        /// Also initializes game objects
        /// </summary>
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/jiki/jiki_shot_03");


            // Load our instanced model.
            // The processed instanced model file contains both the original asset
            // that was processed by content pipeline, new vertex declaration and shader parameters
            // that represent instance vertex elements, in addition to custom shader effect for instancing that was applied
            // to MainModelGeometryShader effect file
            instancedModel = this_game.Content.Load<InstancedModel>(@"MODEL/jiki/jiki_shot_03_in");

            // Enable instancing by creating and setting hardware instancing technique!
            // All the instanced models need to have this technique set before we draw
            instancedModel.SetInstancingTechnique(InstancingTechnique.HardwareInstancing, null);

            // Initialize the game objects
            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            gameObjects = new jiki_shot_03_obj[MAX];

            gameObjectCount = 0;
        }

        public void set_obj(Vector3 P, Vector3 RR) 
        {
            // Shots start on the Z = 0 plane whatever Z the caller passes.
            P.Z = 0;

            if (gameObjectCount < targetObjectCount) {

                Vector3 dir = new Vector3(0, 2, 0);
               
                Vector4 rx = new Vector4(0, 0, RR.Z, 0);

                Vector3 rv = Vector3.Zero;
                // Random vertical spin in [-7.5, 7.5).
                rv.Y = ((float)rnd.NextDouble() - 0.5f) * 15;

                if (gameObjectCount < targetObjectCount) {

                    Vector4 co = new Vector4(0, 0.4f, 1.2f, 1);

                    // rnd.Next(-10, 10) yields -10..9; the upper bound is exclusive.
                    gameObjects[gameObjectCount++].set_obj(P, 6, 3, 0, dir, rx,rv, co, rnd.Next(-10, 10));
                    gameObjects[gameObjectCount - 1].set_HP(50);
                    gameObjects[gameObjectCount - 1].set_damage(100f);
                    gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(2.5f, 0, 0, 10));
                    // Each shot locks on to the target that is current at launch time.
                    int i = all_e.target.get_ID();
                    gameObjects[gameObjectCount - 1].set_target(i, all_e.target.get_pos(i));

                  


                }

            }
        }

        public void set_jiki_pos(Vector3 P) 
        {
            jiki_pos = P;
        }

        /// <summary>
        /// Allows the game component to update itself.
        /// Updates game objects
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Update(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            UpdateGameObjects(dt);
        }

        private void UpdateGameObjects(float dt)
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                if (gameObjects[i].Update(1.1f,eye))
                {
                    // Remaining-life ratio; trail size is its square times 4, e.g. at half life
                    // 0.5*0.5*4 = 1, at full life 4.
                    float life_t = gameObjects[i].LifeTime / gameObjects[i].LifeTime_def;
                    // Vertical speed decays 5% per update, so after 14 updates about half remains
                    // (0.95^14 ≈ 0.49).
                    gameObjects[i].Velocity.Y *= 0.95f;
                    effect.set_obj(20, gameObjects[i].Position, (life_t*life_t)*4, 0.2f,
                                   new Vector4(0.6f, 0.5f, 0.4f,1.0f));
                }
                else
                {
                    void_obj(i);
                    // Slot i now holds the shot swapped in from the end, so it is processed again
                    // instead of skipped.
                    i--;              
                }
            }

            // Keeps the live count within the cap.
            if (targetObjectCount < gameObjectCount) gameObjectCount = targetObjectCount;
        }

        /// <summary>
        /// Swap-remove: the last live shot moves into slot i and the removed one is parked just
        /// past the live count, so live shots stay packed in 0..count-1 but their order changes.
        /// </summary>
        private void void_obj(int i) 
        {
            jiki_shot_03_obj ghost_o = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = ghost_o;
        }

        private void set_bom(int i, int type) 
        {
            if (type == 0)
            {
                Vector4 c = gameObjects[i].color;

                c.W = 1;

                all_e.bom_ef.set_obj_3(gameObjects[i].Position, 4
                                                             , 1.1f, 3f, 1.8f
                                                             , c);

                all_e.bom_ef_3.set_obj(gameObjects[i].Position, 60f, 8f, -0.2f, c);

                float lmax = 2;

                float rot_add = (float)rnd.NextDouble() * 180;

                // Two light streaks 360/2 = 180 degrees apart, with the pair turned by a random
                // 0..180 degrees.
                for (float l = 0; l < lmax; l++)
                {
                    // Width in [7.5, 11.25); it shrinks by 5% of its start width per step.
                    float w = (3 + (float)rnd.NextDouble() * 1.5f) * 2.5f;
                    all_e.light_01.set_obj(gameObjects[i].Position, 15, new Vector3(0, 0.35f, 0), new Vector3(0, 0, 360 / lmax * l + rot_add), Vector3.Zero,
                        w, -w * 0.05f, c);
                }
            }
            else
            {
                Vector4 c = gameObjects[i].color;
                c.W = 0.5f;
                all_e.bom_ef.set_obj(gameObjects[i].Position, 1, 0, c);
            }
        }

        public float hit_check_damage(Vector3 P ,Vector4 H,float D)         //hitで消滅しつつダメージ返す
        {
            // With no live shots there is nothing to hit and the result is 0.
            if (gameObjectCount == 0) return 0;

            float dmg = 0;

            for (int i = 0; i < gameObjectCount; i++)
            {                                
                //Z軸方向の高速化判定
                float a = (P.Z - gameObjects[i].Position.Z);
                // Cheap Z-only rejection before the 2D test; both compare squared distances, so no
                // square root is taken.
                if ((a * a) > gameObjects[i].get_hit_range()+(H.X)*(H.X))
                {
                    continue;
                }

                Vector3 p = gameObjects[i].Position - P;

                Vector2 p2 = new Vector2(p.X, p.Y);

                // Only X and Y count here; the edge itself (>=) is a miss, while the Z test above
                // lets it through.
                if ((p2).LengthSquared() >= gameObjects[i].get_hit_range() + (H.X) * (H.X))
                {
                    continue;
                }

                // Every overlapping shot adds its damage and loses D HP, but the explosion plays
                // only for hit type 1.
                float type = all_e.get_hit_type(0, H.W);
                if (type == 1)
                {
                    set_bom(i, 0);
                }

                // A shot is not removed here even after losing HP; any removal happens in the next
                // Update.
                dmg += gameObjects[i].get_damage();
                gameObjects[i].add_HP(-D);
            }

            if (targetObjectCount < gameObjectCount) gameObjectCount = targetObjectCount;

            if (dmg > 0) return dmg;
            return 0;
        }

        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }

        /// <summary>
        /// Live count; valid indices run from 0 to this value minus 1.
        /// </summary>
        public int get_max() 
        {
            return gameObjectCount;
        }

        public Vector3 get_pos(int i) 
        {
            Vector3 v = Vector3.Zero;
            if (i <= gameObjectCount)
            { 
                v = gameObjects[i].Position;                               
            }
            return v;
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

        public void set_damage(int i ,float D) 
        {
            if (i <= gameObjectCount)
            {
              gameObjects[i].add_HP(-D);               
            }
        }

        /// <summary>
        /// Draws nothing; the shots are shown through their trail effect
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        /// 
        public override void Draw(GameTime gameTime)
        {
        }

        /// <summary>
        /// Draws game objects with shader instancing
        /// </summary>
        private void DrawGameObjects()
        {
            DrawGameObjectsWithShaderInstancing(1);
        }

        /// <summary>
        /// Setups shader parameters and the geometry to create instanced objects through InstancePipeline sample library.
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancedModelPart modelPart in instancedModel.ModelParts)
            {
                // Check that we don't have more instances than the arrays hold ie we need to refresh 
                // our shader constants
                if (instanceParam0.Length < modelPart.MaxInstances)
                {
                    // Set the maximum number of instance count
                    instanceParam0 = new Vector4[modelPart.MaxInstances];
                    instanceParam1 = new Vector4[modelPart.MaxInstances];
                    instanceParam2 = new Vector4[modelPart.MaxInstances];
                }

                // Holds the effect that's used to draw all the objects in the geometry (mesh)
                Effect effect = modelPart.Effect;

                // Begin drawing instanced geometry
                modelPart.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                // Splits objects into batches of at most MaxInstances, e.g. 25 objects with
                // MaxInstances 10 draw as 10, 10 and 5; slots past the batch keep old values but
                // only batch instances are drawn.
                for (int i = 0; i < gameObjectCount;)
                {
                    // Determine how many instances to draw
                    int batch = Math.Min(gameObjectCount - i, modelPart.MaxInstances);

                    for (int j = 0; j < batch; ++j)
                    {
                        instanceParam0[j].X = gameObjects[i].Position.X;
                        instanceParam0[j].Y = gameObjects[i].Position.Y;
                        instanceParam0[j].Z = gameObjects[i].Position.Z;
                        instanceParam0[j].W = gameObjects[i].Scale * scl;

                        instanceParam1[j].X = gameObjects[i].RotateAxis.X;
                        instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
                        instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
                        instanceParam1[j].W = gameObjects[i].Rotation;

                        instanceParam2[j].X = 1;
                        instanceParam2[j].Y = 1;
                        instanceParam2[j].Z = 1;
                        instanceParam2[j].W = 1;

                        ++i;
                    }

                    // Set shader parameters for rendering
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);

                    // Submit shader constants to the device
                    effect.CommitChanges();

                    // Do the actual drawing
                    modelPart.Draw(batch);
                }
                // Finish drawing instanced geometry
                modelPart.End();
            }
        }
    }
}
