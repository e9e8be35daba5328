/*
 * Keeps a pool of up to 200 jiki_shot_01_obj objects, fills slots with set_obj, advances and culls
 * them each Update, and draws them with shader instancing. Live objects sit at indices 0 to
 * gameObjectCount-1 of gameObjects. Removing one swaps it with the last live entry, so the order
 * is not kept. Other components test hits through hit_check_damage, or walk the objects by index
 * using get_max, get_pos, get_hit_size, get_damage and set_damage. LoadContent must run before
 * set_obj, because only it allocates the pool.
 */
using System;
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
    /// <summary>
    /// This is a game component that implements IUpdateable.
    /// </summary>
    class jiki_gun_03_shot_01 : Microsoft.Xna.Framework.DrawableGameComponent
    {

        /// <summary>
        /// Spawn cap: set_obj adds nothing once gameObjectCount reaches targetObjectCount, which
        /// starts at this value.
        /// </summary>
        public const int InitialGameObjectCount = 200;

        /// <summary>
        /// Length of gameObjects and objectInstances, ten slots above the spawn cap.
        /// </summary>
        protected const int MAX = InitialGameObjectCount + 10;

        EYE_STATE eye;
        Game this_game;
        /// <summary>
        /// Entries below gameObjectCount are live; entries from there up are spare slots that
        /// set_obj writes into again.
        /// </summary>
        jiki_shot_01_obj[] gameObjects;
        int targetObjectCount = InitialGameObjectCount;

        int gameObjectCount;
        Random rnd;
        Model mod;

        InstancedModel instancedModel;
        /// <summary>
        /// Per-instance shader arrays, refilled for each batch when drawing and grown there if a
        /// model part's MaxInstances exceeds their length. Param0 carries position in XYZ and scale
        /// in W.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];//大きさ
        Vector4[] instanceParam1 = new Vector4[50];//回転
        Vector4[] instanceParam2 = new Vector4[50];//色
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];
        Vector3 jiki_pos = new Vector3(0, 0, 0);

        All_effect all_e;

        Chip_effect_01 chip;

        /// <summary>
        /// Random_Seed seeds this component's own Random and is also handed to the chip effect it
        /// creates.
        /// </summary>
        public jiki_gun_03_shot_01(Game game,EYE_STATE E,All_effect AL,int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;

            rnd = new Random(Random_Seed);

            // The chip effect is registered as a separate game component, so the game updates and
            // draws it; Dispose below disposes it together with this component.
            chip = new Chip_effect_01(game, E, Random_Seed);
            game.Components.Add(chip);


            // DrawOrder 65 places these objects among the other drawable components.
            DrawOrder = 65;
        }

        protected override void Dispose(bool disposing)
        {
            chip.Dispose();
            base.Dispose(disposing);
        }
        /// <summary>
        /// Load your graphics content.
        /// </summary>
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/jiki/jiki_gun_03_shot_01");

            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/jiki_gun_03_shot_01_in");

            // Shader instancing matches the ShaderInstanceParams arrays filled in
            // DrawGameObjectsWithShaderInstancing.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            InitializeGameObjects();
        }


        private void InitializeGameObjects()
        {
            // The pool is created only here, so set_obj cannot be used before content has loaded.
            gameObjects = new jiki_shot_01_obj[MAX];
            gameObjectCount = 0;

        }

        //生成
        public void set_obj(Vector3 P,Vector3 r,float d_col)
        {
            // Every new object is flattened onto the z = 0 plane whatever Z the caller passed.
            P.Z = 0f;
            P.Y += 0;
            // With kazu fixed at 1, the outer loop runs once per call.
            int kazu = 1;
            for (float j = 0; j < kazu; j++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    // d_col blends the colour from red toward green: 0 gives (1, 0, 0.1, 1), and
                    // 0.5 gives (0.5, 1, 0.1, 1).
                    Vector4 c = new Vector4(1 * (1 - d_col), 2 * d_col, 0.1f, 1);
                    Vector3 vect = new Vector3(0, 1.75f, 0);
                    Vector4 rot = Vector4.Zero;
                    rot.Z += r.Z;
                    // Random Y component in the range 0 to 30, passed to the object just before
                    // the colour.
                    Vector3 qu = new Vector3(0, (float)rnd.NextDouble() * 30, 0);

                    if (gameObjectCount < targetObjectCount)
                    {
                        // Writes the slot at the current count and then increments it, so the
                        // lines below reach the new object at gameObjectCount - 1.
                        gameObjects[gameObjectCount++].set_obj(P, 600, 2,0,vect, rot, qu, c);
                        // HP and damage scale with d_col; for example, 0.5 gives HP 15 and damage
                        // 45.
                        gameObjects[gameObjectCount - 1].set_HP(0+d_col*30);
                        gameObjects[gameObjectCount - 1].set_damage(30+d_col*30);
                        gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(1.5f, 0, 0, 10));

                        //光==================================
                        float light_count = 1;
                        // With light_count 1, the single light's Z angle is r_sita, a random value
                        // from 0 to 180.
                        float r_sita = (float)rnd.NextDouble()*180f;
                        for (float i = 0; i < light_count; i++)
                        {
                            // Light size is between 0.2 and 2.6, and it is given a shrink value of
                            // minus one tenth of that size.
                            float size_l = (0.5f+(float)rnd.NextDouble()*6)*0.4f;
                            all_e.light_01.set_obj(gameObjects[gameObjectCount - 1].Position, 3,
                                new Vector3(0, 0, 0), new Vector3(0, 0, 360/light_count*i+r_sita), Vector3.Zero,
                                size_l, -size_l*0.1f, new Vector4(0.4f,0.4f,0.6f, 0.4f));
                        }

                        all_e.bom_ef_2.set_obj_3(gameObjects[gameObjectCount - 1].Position, 1,
                            0.3f, 1.5f, -0.1f, new Vector4(0.6f, 0.8f, 1f, 0.5f));
                        

                    }
                }
            }
        }

        public void set_jiki_pos(Vector3 P)
        {
            jiki_pos = P;
        }

        /// <summary>
        /// Allows the game component to update itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Update(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            UpdateGameObjects(dt);
        }




        private void UpdateGameObjects(float dt)
        {
            // i advances only when the object survives, because void_obj moves a different object
            // into slot i, which must be checked next.
            int i = 0;
            while (i < gameObjectCount)
            {
                if (gameObjects[i].Update(1, eye))
                {
                    ++i;
                }
                else
                {
                    // Only objects whose HP has dropped below zero burst into chips when removed;
                    // the others just vanish.
                    if (gameObjects[i].HP < 0)
                    {
                        set_bom(i);
                    }
                    void_obj(i);
                }
            }

            // Keeps the live count within the cap.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        /// <summary>
        /// Swap-remove, e.g. with count 5, removing index 1 moves the object at 4 into slot 1, sets
        /// count to 4, and parks the removed object at index 4 for reuse.
        /// </summary>
        private void void_obj(int i)
        {
            jiki_shot_01_obj obj = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = obj;
        }

        private void set_bom(int i)
        {
            // The object's colour is reused for the chips, with alpha set to 0.8.
            Vector4 c = gameObjects[i].color;
            c.W=0.8f;

            int c_max = 2;

            for (int j = 0; j < c_max; j++)
            {
                // Each of the two chips gets an angle from 120 to 240 and a value from 15 to 29 as
                // its third argument, since Next(0, 15) yields 0 to 14.
                float r = 180f + ((float)rnd.NextDouble()-0.5f)*120;
                chip.set_obj(gameObjects[i].Position, 1,
                    15+rnd.Next(0,15), 1.5f + (float)rnd.NextDouble(), -0.01f,
                    new Vector3(0, 0.35f + (float)rnd.NextDouble() * 0.3f, 0), 
                    new Vector4(0, 0, r, 0), c);
            }
        }

        /// <summary>
        /// ダメージを返して戻す
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H,float D)
        {
            // With no live objects there is nothing to test, and the result is 0.
            if (gameObjectCount == 0)
            {
                return 0;
            }

            float hit = 0;

            for (int i = 0; i < gameObjectCount; i++)
            {
                // A cheap rejection on Z first, comparing the squared Z gap with the object's hit
                // range plus the square of H.X.
                float range_z_2 = P.Z - gameObjects[i].Position.Z;
                if (!(range_z_2 * range_z_2 > gameObjects[i].get_hit_range() + H.X * H.X))
                {
                    Vector3 range_vec = gameObjects[i].Position - P;
                    Vector2 range_vec_2 = new Vector2(range_vec.X, range_vec.Y);
                    // The same threshold is then applied to the squared distance in the XY plane.
                    if (range_vec_2.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                    {
                        // A hit spawns chips and lowers HP but leaves the object in the pool; it
                        // is removed only when its own Update returns false.
                        set_bom(i);

                        // Damage adds up across every object hit in this call, so one probe can
                        // collect several hits.
                        hit += gameObjects[i].get_damage();
                        gameObjects[i].add_HP(-D);
                    }
                }
            }

            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

            if (hit > 0)
            {
                return hit;
            }
            return 0;
        }


        /// <summary>
        /// Returns the live count; valid indices for the getters below run from 0 to this value
        /// minus 1.
        /// </summary>
        public int get_max()
        {
            return gameObjectCount;
        }

        public Vector3 get_pos(int i)
        {
            Vector3 temp_s = Vector3.Zero;
            // The zero vector is returned only when i is greater than gameObjectCount.
            if (i <= gameObjectCount)
            {
                temp_s = gameObjects[i].Position;
            }
            return temp_s;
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

        /// <summary>
        /// Applies D as a loss of HP to the indexed object; removal still waits for
        /// UpdateGameObjects.
        /// </summary>
        public void set_damage(int i, float D)
        {

            if (i <= gameObjectCount)
            {
                gameObjects[i].add_HP(-D);
            }
        }


        /// <summary>
        /// This is called when the game component should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Draw(GameTime gameTime)
        {
            // Skips all render-state changes when the pool is empty.
            if (gameObjectCount < 1) return;
            DrawGameObjects();
        }

        private void DrawGameObjects()
        {
            // Two passes: a 0.6-scale pass with SourceColor destination blending, then a
            // full-scale additive pass. Afterwards the destination blend is left at
            // InverseSourceAlpha.
            GraphicsDevice.RenderState.DestinationBlend = Blend.SourceColor;
            DrawGameObjectsWithShaderInstancing(0.6f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1);

            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

        }

        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (var depthInstance in this.instancedModel.ModelParts)
            {
                // The arrays grow to the part's MaxInstances so a full batch fits.
                if (this.instanceParam0.Length < depthInstance.MaxInstances)
                {
                    this.instanceParam0 = new Vector4[depthInstance.MaxInstances];
                    this.instanceParam1 = new Vector4[depthInstance.MaxInstances];
                    this.instanceParam2 = new Vector4[depthInstance.MaxInstances];
                }
                var depthEffect = depthInstance.Effect;
                depthInstance.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                int i = 0;
                while (i < gameObjectCount)
                {
                    // Batches are capped at MaxInstances; with 130 objects and a limit of 50, the
                    // draws cover 50, 50 and 30.
                    int nextBatchSize = Math.Min(gameObjectCount - i, depthInstance.MaxInstances);

                    for (int j = 0; j < nextBatchSize; j++)
                    {
                        instanceParam0[j].X = gameObjects[i].Position.X;//大きさ
                        instanceParam0[j].Y = gameObjects[i].Position.Y;
                        instanceParam0[j].Z = gameObjects[i].Position.Z;
                        instanceParam0[j].W = gameObjects[i].Scale * scl;

                        instanceParam1[j].X = gameObjects[i].RotateAxis.X;//回転
                        instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
                        instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
                        instanceParam1[j].W = gameObjects[i].Rotation;

                        instanceParam2[j].X = gameObjects[i].color.X;//色
                        instanceParam2[j].Y = gameObjects[i].color.Y;
                        instanceParam2[j].Z = gameObjects[i].color.Z;
                        instanceParam2[j].W = gameObjects[i].color.W;

                        ++i;
                    }

                    // Only the first nextBatchSize entries are current; any later entries hold
                    // values from an earlier batch and are not drawn.
                    depthEffect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    depthEffect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    depthEffect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);

                    depthEffect.CommitChanges();

                    depthInstance.Draw(nextBatchSize);

                }
                depthInstance.End();
            }
        }



        /// <summary>
        /// The base version reports no hit; derived classes may override it.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }




    }
}
