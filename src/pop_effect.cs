/*
 * Pools short-lived instanced particles. set_obj appends a particle to the live block at the front
 * of a fixed array. Update runs each live particle's own GameObject.Update and compacts out those
 * that report death. Draw renders the live block additively with shader instancing. Live particles
 * always occupy indices 0 to gameObjectCount-1, and both update and draw walk only that range. The
 * wave_timer angle advanced in Update feeds the shader's timer parameter in Draw. While
 * slow.get_slow(0) is true, Update does nothing, so particles and the wave freeze but are still
 * drawn.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using InstancePipeline;

namespace jalvaNex
{
    class Pop_effect : DrawableGameComponent
    {
        EYE_STATE eye;
        protected const int InitialGameObjectCount = 800;
        Game this_game;
        GameObject[] gameObjects;
        int gameObjectCount;

        protected int drop_count = 1;
        /// <summary>
        /// Array capacity is 810, ten slots above targetObjectCount, so set_obj's cap of 800 is
        /// always reached before the array fills.
        /// </summary>
        protected const int MAX = InitialGameObjectCount + 10;
        private int targetObjectCount = InitialGameObjectCount;
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        Random rnd;

        //modelデーター
        Model mod;
        InstancedModel instancedModel;

        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];

        /// <summary>
        /// Wave angle in degrees, kept at or below 360 by Update and converted to radians only when
        /// handed to the shader.
        /// </summary>
        float wave_timer;
        ALL_Slow slow;
 
		public Pop_effect(Game game, EYE_STATE E, ALL_Slow S, int Random_Seed)
			: base(game)
		{
            this_game = game;
            eye = E;
            slow = S;
		    rnd = new Random(Random_Seed);
			DrawOrder = 80;
		}

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST3/pop_ef/pop");

            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST3/pop_ef/pop_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            // The pool is allocated here rather than in the constructor, so set_obj must not be
            // called before LoadContent has run.
            InitializeGameObjects();
        }

        /// <summary>
        /// Initializes the GameObjects
        /// </summary>
        private void InitializeGameObjects()
        {
            gameObjects = new GameObject[MAX];
        }

		public override void Update(GameTime gameTime)
        {
		    if (slow.get_slow(0))
		    {
		        return;
		    }

            // Steps 4 degrees per frame, a full cycle every 90 frames; subtracting 360 instead of
            // resetting keeps the overshoot, e.g. 364 becomes 4.
            wave_timer += 4;
            if (wave_timer > 360)
            {
               wave_timer -= 360;
             }

			UpdateGameObjects(0);
        }
        /// <summary>
        /// Animates all of the current flying GameObjects.
        /// </summary>
        private void UpdateGameObjects(float dt)
        {
                // A dead particle is swapped with the last live one and the count shrinks, and i
                // is not advanced, so the moved-in particle is still updated this pass. With 5
                // live and index 1 dying, index 4 moves to 1, the dead one parks at 4 and the
                // count becomes 4.
                for (int i = 0; i < gameObjectCount; )
                {
                    if (gameObjects[i].Update(1, eye) == true)//生存中
                    {
                        i++;
                    }
                    else//死亡
                    {
                        GameObject t = gameObjects[i];
                        gameObjects[i] = gameObjects[--gameObjectCount];
                        gameObjects[gameObjectCount] = t;
                    }
                }

                // Trims the live block if targetObjectCount has dropped below the count; particles
                // past the new count are no longer updated or drawn.
                if (targetObjectCount < gameObjectCount)
                {
                    gameObjectCount = targetObjectCount;
                }
        }

        /// <summary>
        /// Sets the next object in the arrays
        /// </summary>
        /// <param name="P">位置</param>
        /// <param name="V">速度</param>
        /// <param name="LT">寿命</param>
        /// <param name="SCL">倍率</param>
        /// <param name="SCLV">速度加算値</param>
        /// <param name="COL">色</param>
        public void set_obj(Vector3 P, Vector3 V, float LT, float SCL, float SCLV, Vector4 COL)
        {
            // Appends only while under targetObjectCount; when the pool is full the request is
            // dropped without notice.
            if (gameObjectCount < targetObjectCount)
            {
                Vector4 CB = Vector4.Zero;
                // Ry ends up as the zero vector, but the NextDouble call still advances the seeded
                // rnd sequence on every accepted call.
                Vector3 Ry = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);;
                Ry *= 0;
                gameObjects[gameObjectCount++].set_obj(P, LT,SCL, SCLV, V, CB, Ry, COL);
            }
        }
        /// <summary>
        /// モデルの本体
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount<1)
            {
                return;
            }

            DrawGameObjects();
        }

        /// <summary>
        /// Draws all of the current flying GameObjects
        /// </summary>
        private void DrawGameObjects()
        {
            // DestinationBlend One adds the particles onto what is already drawn; the state is set
            // back to InverseSourceAlpha right after, so other components draw with that blend.
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing();
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;//戻す
        }

        /// <summary>
        /// Draws the GameObjects using shader instancing.
        /// </summary>
        protected void DrawGameObjectsWithShaderInstancing()
        {
            int part_count = 0;
            int tec_flg = 0;


            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // Both parameter arrays grow together to the part's batch size and are never
                // shrunk, so later parts reuse the larger arrays.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }

                Effect effect = part.Effect;
                float alp = 1;
                tec_flg = 0;

                effect.Parameters["timer"].SetValue(MathHelper.ToRadians(wave_timer));



                part.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), tec_flg);
  
                int i = 0;

                while (i < gameObjectCount)
                {
                    // Each part draws every live particle in batches of at most MaxInstances; with
                    // 120 live and MaxInstances 50 the batches are 50, 50 and 20. Entries past
                    // instancesPerBatch keep values from an earlier batch, but part.Draw is only
                    // given the batch count.
                    int instancesPerBatch = Math.Min(gameObjectCount - i, part.MaxInstances);

                    for (int j = 0; j < instancesPerBatch; j++)
                    {
                        instanceParam0[j].X = gameObjects[i].Position.X;
                        instanceParam0[j].Y = gameObjects[i].Position.Y;
                        instanceParam0[j].Z = gameObjects[i].Position.Z;
                        instanceParam0[j].W = gameObjects[i].Scale*alp;
                        instanceParam2[j].X = gameObjects[i].color.X;
                        instanceParam2[j].Y = gameObjects[i].color.Y;
                        instanceParam2[j].Z = gameObjects[i].color.Z;
                        instanceParam2[j].W = gameObjects[i].color.W;
                        i++;
                    }

                    // Update the shader constants.
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    effect.CommitChanges();

                    part.Draw(instancesPerBatch);
                }

                part.End_tec(tec_flg);

                // Move to the next part in the model.
                part_count++;
            }
        }

        /// <summary>
        /// 今生きているエフェクトの数を返す。
        /// </summary>
        /// <returns></returns>
        public int get_gameObjectCount()
        {
            return gameObjectCount;
        }
  
    }
}
