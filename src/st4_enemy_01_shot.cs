/*
 * Runs a pool of up to 500 enemy shots. set_obj spawns them, UpdateGameObjects moves them and
 * removes finished ones, hit_check_damage resolves collisions against a caller's hitbox, and Draw
 * renders them with shader instancing through the shared eye camera. Live shots stay packed at the
 * front of gameObjects, and every removal goes through void_obj, which swaps the removed shot
 * behind the live range. A shot that leaves the pool during an update with negative HP triggers an
 * explosion, an item drop, 20 points, a sound and three chips from the Chip_effect_01 component
 * this object owns, all reached through all_e apart from the chips.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using InstancePipeline;

namespace jalvaNex
{
    class st4_enemy_01_shot : Shot_base_enemy
    {


        // The number of instance obj in the scene.
        public const int InitialGameObjectCount = 500;

        // Maximum number of game objects / mon
        protected const int MAX = InitialGameObjectCount+10;

        // Game component objects.
        EYE_STATE eye = null;


        Game this_game;
        /// <summary>
        /// Entries 0 to gameObjectCount-1 are live; removed shots are swapped just past that range.
        /// </summary>
        enemy_01_shot_01_obj[] gameObjects;
        int gameObjectCount;

        int targetObjectCount = InitialGameObjectCount;
        Random rnd;

        // Shader instancing data.
        Model mod;
        InstancedModel instancedModel;
        /// <summary>
        /// Upload buffers for one batch; they are replaced by larger arrays when a model part's
        /// MaxInstances exceeds their length.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        /// <summary>
        /// Advanced once per UpdateGameObjects call and reset to 0 after passing 100, so it cycles
        /// through 0 to 100.
        /// </summary>
        int ef_timer = 0;

        /// <summary>
        /// Created and registered with the game in the constructor and disposed together with this
        /// object. Its pieces are spawned when a shot is destroyed during an update.
        /// </summary>
        Chip_effect_01 chip;

        public st4_enemy_01_shot(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
			: base(game)
        {
            this_game = game;
            eye = E; all_e = AL;

            rnd = new System.Random(Random_Seed);

            // Uses the same random seed as this object.
            chip = new Chip_effect_01(game, E, Random_Seed);
            // Once registered, the game updates and draws the chips on its own schedule.
            Game.Components.Add(chip);

            DrawOrder = 70;


        }

        /// <summary>
        /// Release resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // This object created the chip component, so it disposes of it before the base
            // release.
            chip.Dispose();

            // Base class performs actual resource release.
            base.Dispose(disposing);
        }



        /// <summary>
        /// Load your graphics content.
        /// </summary>
        protected override void LoadContent()
        {
            mod = Game.Content.Load<Model>("MODEL/ENEMY/ST1/e01s/enemy_01_shot");
            instancedModel = Game.Content.Load<InstancedModel>("MODEL/ENEMY/ST1/e01s/enemy_01_shot_in");


            // Shader instancing matches the ShaderInstanceParams arrays filled in
            // DrawGameObjectsWithShaderInstancing.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            // Initialize all objects and perform one time animations setup.
            InitializeGameObjects();
        }




        /// <summary>
        /// Initializes the game objects.
        /// </summary>
        void InitializeGameObjects()
        {
            gameObjects = new enemy_01_shot_01_obj[MAX];
            gameObjectCount = 0;
        }


        /// <summary>
        /// Spawns one shot at P, flattened to Z 0, with rotation r, and d scales its strength.
        /// Example: d 2 gives a scale argument of 3, HP 60, damage 2.6 plus get_dif(), and hit size
        /// X 1.0. Nothing is spawned when the pool already holds targetObjectCount shots.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 r,float d)
        {
            P.Z = 0;

            // This loop and the inner one each run exactly once.
            for (float i = 1f, i2 = 0f; i2 < i; i2 ++)
            {
                if (gameObjectCount < targetObjectCount)
                {

                    Vector3 S = new Vector3(0,0.4f,0);
                    Vector4 rot = new Vector4(r.X,r.Y,r.Z,0);

                    // Random Z in [-0.5, 0.5), which the next line scales to [-5, 5).
                    Vector3 ud_v = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
        
                    ud_v *= 10;

                    for (float i3 = 0; i3 < 1; i3 += 1)
                    {
                        if (gameObjectCount < targetObjectCount)
                        {
                            // The new shot takes the first free slot, and gameObjectCount - 1
                            // below refers to it. Its color is fixed at (1, 0.5, 0, 1).
                            gameObjects[gameObjectCount++].set_obj(P, 600, 1+d , 0, S, rot, ud_v,new Vector4(1,0.5f,0,1));

                            float HP = 30f * d;
                            gameObjects[gameObjectCount - 1].set_HP(HP);

                            // Damage grows with d and with the difficulty value from all_e.
                            float D = 1.0f + 0.8f * d + all_e.get_dif() * 1;
                            gameObjects[gameObjectCount - 1].set_damage(D);

                              // Of the hit size, only X depends on d.
                              gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(0.5f + d * 0.25f, 0, 0, 50350.1f));

                        }
                    }
                }
            }
        }



        /// <summary>
        /// Update game objects.
        /// </summary>
        /// <param name="dt">The amount of time to advance.</param>
        protected override void UpdateGameObjects(float dt)
        {
            ef_timer++;
            if (ef_timer > 100)
                ef_timer = 0;

            // Every shot is updated with a step of 1 whatever dt is. When Update returns false the
            // shot is swap-removed and i stays put, so the swapped-in shot is updated in this same
            // loop.
            for (int i = 0; i < gameObjectCount; )
            {
                // If out, swap with last object and update all others.
                if (gameObjects[i].Update(1f,eye))
                {
                    i++;
                }
                else
                {
                    // Only a shot whose HP is below zero counts as destroyed and gets effects,
                    // score and chips; other finished shots are removed without them.
                    if (gameObjects[i].HP < 0)
                    {
                        set_bom(i, 0, Vector3.Zero);
                        // The item takes the shot's color brightened by 1.25 and a size of 0.7
                        // times the shot's scale.
                        all_e.item.set_obj(gameObjects[i].Position,3,gameObjects[i].color*1.25f,0.7f * gameObjects[i].Scale,0.6f,120);
                        all_e.add_score(20);

                        all_e.se.play_se_bom(4);

                        for (int i2 = 0; i2 < 3; i2++)
                        {
                            // Angle in degrees in [90, 270), so the three chips spread around 180.
                            float ang = 180 + ((float)rnd.NextDouble() - 0.5f) * 180;

                            chip.set_obj(gameObjects[i].Position, 1, 20 + rnd.Next(0, 20),
                                2f + (float)rnd.NextDouble(), -0.05f, new Vector3(0, 0.25f + (float)rnd.NextDouble() * 0.4f, 0), new Vector4(0, 0, ang, 0), new Vector4(1, 0.4f, 0, 1));

                        }
                    }

                    // Runs after the effects, because they still read gameObjects[i] before the
                    // swap replaces it.
                    void_obj(i);
                }
            }

            // Trims the live range if targetObjectCount is lower than the count.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }



        /// <summary>
        /// Swaps slot i with the last live slot and shrinks the count, so order is not kept. A
        /// caller looping forward must test index i again afterward.
        /// </summary>
        private void void_obj(int i)
        {
            enemy_01_shot_01_obj g = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = g;
        }

        /// <summary>
        /// Spawns the hit effect for shot i, using its color with alpha set to 0.5. ht 0 and 1
        /// select bom_ef with a different third argument, 999 places a bom_ef_2 effect halfway
        /// between the shot and TP, and any other ht spawns nothing.
        /// </summary>
        private void set_bom(int i,int ht,Vector3 TP)
        {
            Vector4 col = gameObjects[i].color;
            col.W = 0.5f;

            if (ht == 0)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 3, 1, col);
            }
            if (ht == 1)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 3, 2, col);
            }
            if (ht == 999)
            {
                Vector3 pos = TP - gameObjects[i].Position;
                // Example: a shot at (0,0,0) and TP (4,2,0) give (2,1,0).
                pos = pos * 0.5f + gameObjects[i].Position;

                all_e.bom_ef_2.set_obj_2(pos, 1, 15, new Vector2(1, 1), 0.100f, 0.05f, 0.8f, -0.020f, col);

            }

        }


        /// <summary>
        /// Tests every live shot against P in the XY plane and returns the summed get_damage of the
        /// shots touched, or 0. H.X is the caller's radius. H.W 999 leaves the touched shots in
        /// place with unchanged HP; any other value damages and removes them, and a value below 100
        /// also shakes the camera.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            if (gameObjectCount == 0)
                return 0;

            float d = 0;

            for (int i = 0; i < gameObjectCount; i++)
            {
                Vector3 PP = gameObjects[i].Position - P;
                Vector2 PPP = new Vector2(PP.X, PP.Y);

                // Z is ignored. The shot's get_hit_range() is added to the caller's radius
                // squared; example: range 1 and H.X 2 give a threshold of 5, so a squared distance
                // of 4 counts as a hit.
                if (PPP.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                {
                    if (H.W != 999)
                    {
                        set_bom(i, 1, P);
                        if (H.W < 100)
                        {
                            eye.set_shake(0.5f, 0.8f);
                        }

                        // This HP loss never reaches the destroyed branch of UpdateGameObjects,
                        // because the shot is removed right below.
                        gameObjects[i].HP -= D;

                    }
                    else
                    {
                        set_bom(i, 999, P);
                    }

                    d += gameObjects[i].get_damage();
                    if (H.W != 999)
                    {
                        void_obj(i);
                        // Steps back so that the shot swapped into slot i is tested too.
                        i--;
                    }
                }
            }

            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

            // A total of zero or less is reported as 0.
            if (d > 0)
            {
                return d;
            }

            return 0;
        }

        /// <summary>
        /// Live shot count; shots sit at indices 0 to one less than this.
        /// </summary>
        public int get_max()//リスト取り出しMAX値
        {
            return gameObjectCount;
        }

        /// <summary>
        /// For i greater than gameObjectCount this returns Vector3.Zero instead of reading the
        /// array.
        /// </summary>
        public Vector3 get_pos(int i)//リストからshotの場所を引き渡す
        {
            Vector3 P = Vector3.Zero;
            if (i <= gameObjectCount)
            {
                P = gameObjects[i].Position;
            }

            return P;
        }

        /// <summary>
        /// For i greater than gameObjectCount this returns Vector4.Zero.
        /// </summary>
        public Vector4 get_hit_size(int i)//リストからshotの当たり判定を引き渡す
        {
            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_hit_size();
            }

            return Vector4.Zero;
        }


        /// <summary>
        /// For i greater than gameObjectCount this returns 0.
        /// </summary>
        public float get_damage(int i)//リストからshotの取らせるダメージを引き渡す
        {
            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_damage();
            }
            return 0;
        }


        /// <summary>
        /// Lowers the shot's HP by D without removing it; any removal happens later, when its
        /// Update returns false in UpdateGameObjects.
        /// </summary>
        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                gameObjects[i].add_HP(-D);
            }
        }

        /// <summary>
        /// Draws the game component, if enabled.
        /// </summary>
        /// <param name="gameTime">Used to determine whether to show or hide the game
        /// component based on the state of visible the object.</param>
        public override void Draw(GameTime gameTime)
        {
            // An empty pool draws nothing and also skips the blend changes below.
            if (gameObjectCount < 1)
                return;

            DrawGameObjects();
        }

        /// <summary>
        /// Draws the game objects.
        /// </summary>
        void DrawGameObjects()
        {
            // Two layers are drawn: a 0.6-scale core with DestinationBlend SourceColor, then a
            // full-size layer with additive destination blending. Afterwards the destination blend
            // goes back to InverseSourceAlpha.
            GraphicsDevice.RenderState.DestinationBlend = Blend.SourceColor;

            DrawGameObjectsWithShaderInstancing(0.6f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.One;

            DrawGameObjectsWithShaderInstancing(1f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        /// <summary>
        /// Uses shader instancing to draw the game objects.
        /// </summary>
        void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // Make sure the instance params array is big enough.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }


                // Setup all instanced parameters for this model part effect.
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                // Iterate through all the game objects, but in pieces.
                for (int i = 0; i < gameObjectCount; )
                {
                    // See how many instances should be drawn in this loop. The instanced model part
                    // can only handle a certain amount at once.
                    int instanceCount = Math.Min(gameObjectCount - i, part.MaxInstances);

                    // Store the instance parameters.
                    for (int j = 0; j < instanceCount; j++)
                    {
                        // The batch loop's i advances here, once per stored instance, so each
                        // batch of at most part.MaxInstances continues where the previous one
                        // stopped.
                        instanceParam0[j].X = gameObjects[i].Position.X;
                        instanceParam0[j].Y = gameObjects[i].Position.Y;
                        instanceParam0[j].Z = gameObjects[i].Position.Z;
                        instanceParam0[j].W = gameObjects[i].Scale * scl;

                        // RotateAxis and Rotation go to the second parameter array.
                        instanceParam1[j].X = gameObjects[i].RotateAxis.X;
                        instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
                        instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
                        instanceParam1[j].W = gameObjects[i].Rotation;

                        instanceParam2[j].X = gameObjects[i].color.X;
                        instanceParam2[j].Y = gameObjects[i].color.Y;
                        instanceParam2[j].Z = gameObjects[i].color.Z;
                        instanceParam2[j].W = gameObjects[i].color.W;


                        i++;
                    }

                    // Pass them to the effect.
                    part.Effect.Parameters["ShaderInstanceParams0"].SetValue(
                        instanceParam0);
                    part.Effect.Parameters["ShaderInstanceParams1"].SetValue(
                        instanceParam1);
                    part.Effect.Parameters["ShaderInstanceParams2"].SetValue(
                        instanceParam2);
                    // Committed before Draw so that the new arrays reach the shader.
                    part.Effect.CommitChanges();

                    // Draw the instanced model part.
                    part.Draw(instanceCount);
                }

                // Cleanup our part.
                part.End();
            }
        }

        /// <summary>
        /// Returns 0 for every input.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }

    }
}
