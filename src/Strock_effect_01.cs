/*
 * Keeps a pool of stroke objects, advances them each frame and draws them with shader instancing
 * in additive blending. Live objects are packed at the front of gameObjects, below
 * gameObjectCount. set_obj appends at that count, and UpdateGameObjects swaps expired objects past
 * it, so later set_obj calls reuse those objects. LoadContent must run before set_obj, Update or
 * Draw, because it loads the models and allocates the pool. Draw packs each live object into three
 * Vector4 instance arrays and uploads them in batches capped by each model part's MaxInstances.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InstancePipeline;


namespace jalvaNex 
{
	
	class Strock_effect_01 : DrawableGameComponent
	{
      
        /// <summary>
        /// Ceiling on live objects, applied through targetObjectCount. MAX only sizes the pool, so
        /// at most 50 of its 60 slots are ever live.
        /// </summary>
        protected const int InitialGameObjectCount = 50;
        protected const int MAX = 60;

		EYE_STATE eye;
        Game this_game;
		
		private Model mod;

        private InstancePipeline.InstancedModel instancedModel;

        All_effect all_e;
		
        /// <summary>
        /// gameObjectCount starts at the field default 0 and counts live objects. targetObjectCount
        /// is the ceiling enforced by set_obj and UpdateGameObjects.
        /// </summary>
        int gameObjectCount, targetObjectCount = InitialGameObjectCount;

        stroke_obj[] gameObjects;
        protected int drop_count = 1;
		
        Random rnd;
		
        Vector4[] instanceParam0 = new Vector4[InitialGameObjectCount];
        Vector4[] instanceParam1 = new Vector4[InitialGameObjectCount];
        Vector4[] instanceParam2 = new Vector4[InitialGameObjectCount];
		
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        public Strock_effect_01(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
			eye = E;
			all_e = AL;
            rnd = new Random(Random_Seed);
			
			this.DrawOrder = 80;
        }
		
		protected override void Dispose(bool disposing) 
		{
			base.Dispose(disposing);
        }
		
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST3/BOSS/ef/stroke");

            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST3/BOSS/ef/stroke_in");

            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            gameObjects = new stroke_obj[MAX];
        }

        public override void Update(GameTime gameTime)
        {
		     // While slot 0 of the shared slow state is on, objects stay frozen in place but Draw
		     // still shows them.
		     if (all_e.get_slow(0))
             return;
             this.UpdateGameObjects(0);
        }

        private void UpdateGameObjects(float dt)
        {

            int i = 0;
			// i advances only when the object survives. On removal, the last live object is
			// swapped into slot i and tested in the same pass. Example: with 3 live objects, if
			// object 0 expires, slot 0 gets object 2, the count drops to 2 and index 0 is tested
			// again.
			while(i < gameObjectCount)
			{
                // Each object is stepped by 1 rather than by dt, so motion is counted per frame.
                if (gameObjects[i].Update(1, eye)==true)
				{
					++i;
				}
				else
				{
                    // temporarily cache the object which is to be removed
                    stroke_obj p = gameObjects[i];
					//remove and swap
					gameObjects[i] = gameObjects[--gameObjectCount];
					// The expired object is parked just past the live range instead of being
					// dropped, so set_obj reuses it.
					gameObjects[gameObjectCount] = p;
				}
			}
			
			// Cuts the live range down if the ceiling was lowered below the current count.
			if (targetObjectCount < gameObjectCount)
			{
                gameObjectCount = targetObjectCount;
			}
        }

        public void set_obj(Vector3 P, int max1, float lt, float sc, Vector2 scwh, float scv, Vector3 R, Vector3 V, Vector4 COL, float uv)
        {
            // Each iteration adds at most one object, and any beyond the ceiling are dropped.
            // Example: with 48 live and max1 = 5, only 2 are added.
            for (float a = 0; a < max1; a++)
            {

                if (gameObjectCount < targetObjectCount)
                {
                    // The rotation R is passed on as a Vector4 with W = 0, and the acceleration is
                    // always zero.
                    Vector4 p = Vector4.Zero;

                    p.X = R.X;
                    p.Y = R.Y;
                    p.Z = R.Z;

                    Vector3 acc = new Vector3(0, 0, 0);


                    gameObjects[gameObjectCount++].set_obj(P, lt, sc, scwh, scv, V, p, acc, COL, uv);
                }
            }
        }
		
        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1) return;
            DrawGameObjects();
        }
		
        private void DrawGameObjects()
        {
            // Using One as the destination blend makes strokes add onto whatever is behind them.
            // InverseSourceAlpha is set again afterwards for later components.
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1,1,1);
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            
        }



        private void DrawGameObjectsWithShaderInstancing(float rev, float sc, float al)
        {
            // draw our objects, we use separate model parts as they may have separate attributes required to be passed to HLSL
            foreach (InstancedModelPart im in instancedModel.ModelParts)
            {
                // Grows the three staging arrays when a part allows bigger batches than they hold.
                // They are never shrunk.
                if (instanceParam0.Length < im.MaxInstances)
				{
                    instanceParam0 = new Vector4[im.MaxInstances];
                    instanceParam1 = new Vector4[im.MaxInstances];
                    instanceParam2 = new Vector4[im.MaxInstances];
				}

                Effect e = im.Effect;


                // Camera view, projection and eye position are read from the shared EYE_STATE on
                // every draw.
                im.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());


                e.Parameters["Reversing"].SetValue(rev);
                

                // now we can render our parameterized objects in batches
                for (int i = 0; i < gameObjectCount; )
                {
                    // Example: with 50 live objects and MaxInstances = 20, the batches are 20, 20
                    // and 10, each with its own upload and draw call. i advances inside the inner
                    // loop.
                    int instanceCount = Math.Min(gameObjectCount - i, im.MaxInstances);
                    for (int j = 0; j < instanceCount; ++j, ++i)
                    {
                        instanceParam0[j].X = gameObjects[i].Position.X;
                        instanceParam0[j].Y = gameObjects[i].Position.Y;
                        // The third component carries the rotation's Z, not a position Z. W is the
                        // object's scale times the sc multiplier.
                        instanceParam0[j].Z = gameObjects[i].RotateAxis.Z;
                        instanceParam0[j].W = gameObjects[i].Scale* sc;
                        instanceParam1[j].X = gameObjects[i].color.X;
                        instanceParam1[j].Y = gameObjects[i].color.Y;
                        instanceParam1[j].Z = gameObjects[i].color.Z;
                        // al scales only the alpha channel.
                        instanceParam1[j].W = gameObjects[i].color.W * al;
                        instanceParam2[j].X = gameObjects[i].Scale_wh.X;
                        instanceParam2[j].Y = gameObjects[i].Scale_wh.Y;
                        instanceParam2[j].Z = 0;
                        instanceParam2[j].W = gameObjects[i].uv_pos;

                    }
                    // These names, and "Reversing", must exist as parameters in the part's effect.
                    e.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    e.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    e.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);


                    // Pushes the parameter values set after im.Begin to the device before this
                    // batch is drawn.
                    e.CommitChanges();
                

                    im.Draw(instanceCount);
                }

                
                im.End();
            }






        }
		
		/// <summary>
		/// Returns the number of live objects, 0 when none are active.
		/// </summary>
		public int get_gameObjectCount()
		{
		   return gameObjectCount;
		}
		
	}
}
