/*
 * Keeps a pool of up to 100 stage-6 map effect objects that fade, drift, spin and pulse over their
 * lifetime. set_obj appends objects to the live range 0 to gameObjectCount - 1. UpdateGameObjects
 * ages them and removes dead ones by swapping with the last live entry. Draw does nothing, so
 * other code must call DrawGameObjects. That method renders the pool three times: once with
 * Reversing set to -1 at reduced size and alpha under the current blend, then twice additively.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using InstancePipeline;

namespace jalvaNex
{        
    /// <summary>
    /// ÇÏ°èÇR
    /// </summary>
    class stage6_map_effect_2 : bom_base
    {
        protected const int InitialGameObjectCount = 100;
        /// <summary>
        /// The array has 10 more slots than set_obj ever fills.
        /// </summary>
        protected const int MAX = InitialGameObjectCount + 10;

        EYE_STATE eye;
        Game this_game;

        GameObject[] gameObjects;
        int gameObjectCount;
        System.Random rnd;
        Model mod;
        InstancedModel instancedModel;

        protected int drop_count = 1;
        private int targetObjectCount = InitialGameObjectCount;

        private Vector4[] instanceParam0 = new Vector4[50];
        private Vector4[] instanceParam1 = new Vector4[50];

        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        /// <summary>
        /// DrawOrder is 40. The ALL_Slow value is kept in the inherited slow field.
        /// </summary>
        public stage6_map_effect_2(Game game, EYE_STATE E, ALL_Slow S, int Random_Seed)
            : base(game)
        {

            this_game = game;
            eye = E;
            slow = S;
            rnd = new System.Random(Random_Seed);//ÉâÉìÉ_ÉÄê∂ê¨Ç…égópÇ∑ÇÈèâä˙íl
            DrawOrder = 40;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }



        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/BOM/ST6EF2/map_ef_2");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/BOM/ST6EF2/map_ef_2_in");


            // Select the shader instancing technique.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            InitializeGameObjects();
        }


        private void InitializeGameObjects()
        {
            // The live count begins at the field default of 0.
            gameObjects = new GameObject[MAX];
        }


        protected override void UpdateGameObjects(float dt)
        {
            // éÄñSîªíË
            int i = 0;
            while (i < gameObjectCount)
            {
                // A true result keeps the object. False removes it in the else branch.
                if (gameObjects[i].Update_mini(1.5f, eye))//éÄñSîªíË
                {
                    float scl = gameObjects[i].LifeTime / gameObjects[i].LifeTime_def;
                    // Alpha fades linearly with lifetime. Example: alfa_def 0.8 with LifeTime 30
                    // of 120 gives 0.2.
                    gameObjects[i].color.W = gameObjects[i].alfa_def * scl;

                    // The object stays in place until LifeTime has fallen more than 50 below its
                    // starting value, and then moves by Velocity each frame.
                    if (gameObjects[i].LifeTime < gameObjects[i].LifeTime_def - 50)
                    {
                        gameObjects[i].Position.X += gameObjects[i].Velocity.X;
                        gameObjects[i].Position.Y += gameObjects[i].Velocity.Y;
                        gameObjects[i].Position.Z += gameObjects[i].Velocity.Z;
                    }

                    gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                    gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Z + gameObjects[i].RollV.Z);

                    gameObjects[i].LifeTime--;

                    // While LifeTime is above 60, scall_vect drops by 1 each frame. After that it
                    // is raised to at least 1 and then climbs by 1 each frame. The shader receives
                    // it in instanceParam0.Z.
                    if (gameObjects[i].LifeTime > 60)
                        gameObjects[i].scall_vect -= 1.0f;
                    else
                    {
                        if (gameObjects[i].scall_vect < 1)
                            gameObjects[i].scall_vect = 1;
                        gameObjects[i].scall_vect += 1.0f;
                    }
                    i++;
                }
                else // Destroy game object by replacing it with the last object in the array.
                {
                    // Swaps the dead object with the last live one. i is not advanced, so the
                    // swapped-in object is updated next.
                    GameObject temp = gameObjects[i];
                    gameObjects[i] = gameObjects[--gameObjectCount];
                    gameObjects[gameObjectCount] = temp;

                    // oh. wait. we dont have as many objects to work with now. oh well.
                }
            }

            // Now that we are done messing with the array, trim the tail to meet targetObjectCount.
            if(targetObjectCount < gameObjectCount)
                    gameObjectCount = targetObjectCount;
        }

        public void set_obj(
            int type,//ÉIÉuÉWÉFÉNÉgÇÃéÌóﬁ
            float LT,//êÖñCíPà éûä‘
            float SCL,//ëÂÇ´Ç≥
            Vector3 P, Vector3 V, Vector3 R, Vector3 RS, Vector4 COL)
        {
            // Calls made while the pool holds targetObjectCount objects are dropped.
            if (gameObjectCount < targetObjectCount)
            {
                // The rotation is extended to a Vector4 with W set to 0 before being stored.
                Vector4 R2 = new Vector4(R, 0);
                gameObjects[gameObjectCount++].set_obj(P, LT, SCL, 50, V, R2, RS, COL);
            }
        }



        /// <summary>
        /// Left empty, so drawing happens only when DrawGameObjects is called directly.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {

        }

        public void DrawGameObjects()
        {

            // The first pass uses the current blend with Reversing -1, size 0.8 and alpha 0.25.
            // The next two passes are additive at full size, with alpha 0.85 and 1.
            DrawGameObjectsWithShaderInstancing( -1f , 0.8f , 0.25f);
            //////////////////////////////////////
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;

            DrawGameObjectsWithShaderInstancing(1.0f, 1f, 0.85f);
            DrawGameObjectsWithShaderInstancing(1.0f, 1f, 1f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        /// <summary>
        /// The pool is drawn in batches of at most MaxInstances, with two Vector4 values per
        /// object. The second carries color X, the Z rotation in place of color Y, color Z, and
        /// alpha times al.
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(float rev , float sc , float al)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                if (instanceParam0.Length < part.MaxInstances)//ó]î≤ÇÊÇËèÓïÒÇ™ëÂÇ´Ç¢èÍçá
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    
                }
                Effect effect = part.Effect;

                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());
                // Set per pass, because each call to DrawGameObjects draws with different values.
                effect.Parameters["Reversing"].SetValue(rev);

                for (int i = 0; i < gameObjectCount; )
                {
                    // Start a new bath. Determine how many instances to draw this batch.
                    int thisBatchSize = Math.Min(gameObjectCount - i, part.MaxInstances);

                    for (int j = 0; j < thisBatchSize; j++)
                    {

                        instanceParam0[j].X = gameObjects[i].Position.X;
                        instanceParam0[j].Y = gameObjects[i].Position.Y;
                        instanceParam0[j].Z = gameObjects[i].scall_vect;
                        instanceParam0[j].W = gameObjects[i].Scale * sc;

                        instanceParam1[j].X = gameObjects[i].color.X;
                        instanceParam1[j].Y = gameObjects[i].RotateAxis.Z;
                        instanceParam1[j].Z = gameObjects[i].color.Z;
                        instanceParam1[j].W = gameObjects[i].color.W * al;

                        i++;
                    }

                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.CommitChanges();
                    // Only thisBatchSize entries are drawn, even though the full arrays were
                    // uploaded.
                    part.Draw(thisBatchSize);
                }

                part.End();
            }
        }



        public int get_gameObjectCount()
        {
            // Returns the number of live effect objects.
            return gameObjectCount;
        }

    }



}
