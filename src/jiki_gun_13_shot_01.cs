/*
 * Runs a pool of laser shots as a drawable game component, with at most targetObjectCount (50)
 * live at once. set_obj spawns one shot at a time. Update moves and spins each shot along its own
 * Z-rotated velocity, grows it, trails light sparks, and swap-removes shots whose own Update
 * reports them finished. Each shot carries a 150-unit segment (sord_vector), and
 * hit_check_damage_sord tests a point and radius against it, summing damage and spawning impact
 * sparks. Draw renders live shots through shader instancing in two passes, fading alpha with
 * remaining life. LoadContent must run before set_obj or Draw, since it allocates the pool and
 * loads the instanced model.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Linq;
using InstancePipeline;

namespace jalvaNex
{
    class jiki_gun_13_shot_01 : Microsoft.Xna.Framework.DrawableGameComponent
    {

        /// <summary>
        /// Starting cap on live shots and the initial length of the instance parameter arrays;
        /// set_obj stops spawning once gameObjectCount reaches targetObjectCount.
        /// </summary>
        public const int InitialGameObjectCount = 50;
        /// <summary>
        /// Pool capacity; the array has 60 slots although spawning stops at targetObjectCount.
        /// </summary>
        protected const int MAX = 60;

        EYE_STATE eye;
        Game this_game;

        /// <summary>
        /// Live shots occupy indices 0 to gameObjectCount-1; slots past that hold removed shots
        /// that void_obj swapped there.
        /// </summary>
        enemy_02_shot_01_obj[] gameObjects;

        protected int gameObjectCount;
        protected int targetObjectCount = InitialGameObjectCount;


        /// <summary>
        /// Seeded from the constructor argument, so spawn angles and spark jitter repeat for the
        /// same seed.
        /// </summary>
        Random rnd;

        Model mod;
        /// <summary>
        /// Per-batch shader instance data, regrown to a model part's MaxInstances when that is
        /// larger.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[InitialGameObjectCount];
        Vector4[] instanceParam1 = new Vector4[InitialGameObjectCount];
        Vector4[] instanceParam2 = new Vector4[InitialGameObjectCount];
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];
        InstancedModel instancedModel;

        int ef_timer;
        All_effect all_e;

        jiki_02_shot_01_effect effect;


        /// <summary>
        /// Builds a companion jiki_02_shot_01_effect with the same view, effect set and seed, and
        /// registers it with the game so it updates and draws on its own; DrawOrder 65 orders this
        /// component's drawing among the game's components.
        /// </summary>
        public jiki_gun_13_shot_01(Game game, EYE_STATE E, All_effect AL,int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;

            all_e = AL;
            rnd = new Random(Random_Seed);

            effect = new jiki_02_shot_01_effect(game, E, AL, Random_Seed);
            game.Components.Add(effect);

            DrawOrder = 65;
        }
        /// <summary>
        /// Disposes the companion effect created in the constructor before the base cleanup runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            effect.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Loads the instanced laser model, selects shader instancing, then allocates the empty
        /// pool; set_obj and Draw depend on all three.
        /// </summary>
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/jiki/raser/raser_shot");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/raser/raser_shot_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            gameObjects = new enemy_02_shot_01_obj[MAX];
            gameObjectCount = 0;
        }

        /// <summary>
        /// Spawns one shot at P with Z forced to 0, moving along local +Y at 0.02 times s, with a
        /// random yaw; does nothing once gameObjectCount has reached targetObjectCount.
        /// </summary>
        public void set_obj(Vector3 P,Vector3 r,float d,float s)
        {


            P.Z = 0;


            float n, m;



            int sum2 = 1;

            int R2 = 1;
            
            // Both loop counts are 1, so each call adds at most one shot.
            for (int e = 0; e < sum2; e++)
            {
                if (gameObjectCount < targetObjectCount)
                {

                    Vector3 vp = new Vector3(0.0f, 0.02f, 0.0f);
                    // Adds a random offset from -180 to 179 to the Y rotation, because Next's
                    // upper bound is exclusive.
                    Vector4 jr = new Vector4(r.X,r.Y+rnd.Next(-180,180),r.Z,0.0f);
                    // Random spin rate on Y from -10 to 10 inclusive.
                    Vector3 vr = new Vector3(0.0f, rnd.Next(-10, 10+1), 0.0f);

                    for (int a = 0; a < R2; a++)
                    {
                        if (gameObjectCount < targetObjectCount)
                        {
                            // Fills the next free slot with color (1, 0.1, 0.25, 1); the calls
                            // below then set HP 300 and damage 10 on that same slot at
                            // gameObjectCount-1.
                            gameObjects[gameObjectCount++].set_obj(P, 15.0f, 0.5f, 0, vp*s,jr,vr,new Vector4(1,0.1f,0.25f,1));
                            gameObjects[gameObjectCount-1].set_HP(300);

                            m = 10.0f;
                            gameObjects[gameObjectCount - 1].set_damage(m);

                            // Hit size is derived from the shot's scale: with Scale 15, n is 37.5
                            // and the first two components become 37.5 and 18.75.
                            n = gameObjects[gameObjectCount - 1].Scale;
                            n = n * 2.5f;
                            gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(n, n * 0.5f, jr.Z, 50150.5f));
                        
                        }

                    }
                }
            }

        }


        /// <summary>
        /// Advances every live shot once per frame.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            float dt;
            dt = (float)gameTime.ElapsedGameTime.TotalSeconds;


            UpdateGameObjects(dt);
            ef_timer++;
            if (ef_timer > 100)
            {
                ef_timer = 0;

            }

        }

        /// <summary>
        /// i advances only for shots that stay alive; a removed shot is replaced by the last live
        /// one, which is then processed in the same pass at the same index.
        /// </summary>
        private void UpdateGameObjects(float dt)
        {
            int i = 0;
            while (i < gameObjectCount)
            {

                // Each shot steps with a value of 1.0, so the movement below is per frame.
                if (gameObjects[i].Update(1.0f, eye))
                {
                    Vector3 v2 = gameObjects[i].Velocity;

                    // Velocity is held in the shot's local frame and rotated by move_roll.Z, so
                    // the shot travels along its heading.
                    v2 = Vector3.Transform(v2, Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));
                    gameObjects[i].Position += v2;

                    // X and Y spin by RollV each frame, while Z is pinned to the heading so the
                    // model points the way it flies.
                    gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                    gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);

                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(gameObjects[i].move_roll.Z);


                    // The hit angle follows the heading, and sord_vector becomes a 150-unit
                    // segment from the shot's position along that heading; hit_check_damage_sord
                    // tests against this segment.
                    gameObjects[i].hit_size.Z = gameObjects[i].RotateAxis.Z;


                    Vector3 vek = new Vector3(0, 150, 0);

                    vek = Vector3.Transform(vek, Matrix.CreateRotationZ(gameObjects[i].hit_size.Z));

                    gameObjects[i].sord_vector = vek;


                    // Scale grows by 1 per frame, up to 15.
                    if (gameObjects[i].Scale < 15)
                    {
                        gameObjects[i].Scale++;
                    }

                    // Sparks are emitted on even LifeTime values only while more than 85% of life
                    // remains; with LifeTime_def 100 and LifeTime starting there, bursts come at
                    // 100, 98 … 86, eight in all.
                    if (gameObjects[i].LifeTime % 2 == 0 && gameObjects[i].LifeTime > gameObjects[i].LifeTime_def * 0.85f)
                    {
                        float area = 5;
                        // v2 becomes a unit direction, so sparks are spaced by distance along the
                        // path rather than by speed.
                        v2.Normalize();
                        // A shared jitter offset of length 0 or 1, in a random direction, shifts
                        // the whole burst.
                        Vector3 mp3 = new Vector3(0, rnd.Next(0, 2), 0);
                        mp3 = Vector3.Transform(mp3, Matrix.CreateRotationZ(MathHelper.ToRadians(rnd.Next(-180, 180))));
                        for (float a = 0; a < area; a++)
                        {
                            // Five sparks roughly 10, 20, 30, 40 and 50 units ahead, each step
                            // jittered by -2 to 2.
                            Vector3 mp = v2 * (10 + rnd.Next(-2, 2 + 1)) * (a + 1)+mp3;



                            // Farther sparks are shorter: at length 10 scl is 1, at 50 it is 0.2,
                            // and very near the shot it is capped at 1.25.
                            float scl = 10 / (mp.Length());

                            if (scl > 1.25f)
                            {
                                scl = 1.25f;
                            }

                            // gd tilts each spark by up to ±22.5 degrees around the heading, which
                            // is converted to degrees for the light effect.
                            float gd = ((float)rnd.NextDouble() - 0.5f) * 45;
                            float lng = (2.0f + (float)rnd.NextDouble() * 2.0f) * scl;


                            all_e.light_01.set_obj(gameObjects[i].Position + mp, 1,
                 new Vector3(0, 0.35f, 0), new Vector3(0, 0, gd + MathHelper.ToDegrees(gameObjects[i].move_roll.Z)),
                  Vector3.Zero,
                 lng, -lng * 0.08f,
                 new Vector4(1, 0.1f, 0.25f, 0.2f));


                        }
                    }

                    // LifeTime counts down once per frame; it also scales draw alpha and gates
                    // spark emission and hit checks.
                    gameObjects[i].LifeTime--;
                    i++;
                }
                else
                {
                    if (gameObjects[i].HP < 0)
                    {
                        set_bom(i, 0, Vector3.Zero);
                    }

                    void_obj(i);
                }

            }

            // If targetObjectCount has been lowered below the live count, the surplus shots at the
            // end are dropped without going through removal.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        //Unordered remove
        private void void_obj(int i)
        {
            // Moves the removed shot to the first slot past the shrunken count; order is not kept,
            // but live shots stay packed at the front.
            enemy_02_shot_01_obj temp = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = temp;
        }

        private void set_bom(int i, int ht, Vector3 TP)
        {


        }




        /// <summary>
        /// Tests point P with radius H.X against each shot's segment and returns the summed damage
        /// of every shot it touches, or 0. Only shots with LifeTime above 80% of LifeTime_def can
        /// hit. H.W selects the impact-spark style through all_e.get_hit_type.
        /// </summary>
        public float hit_check_damage_sord(Vector3 P, Vector4 H, float D)
        {
            //H=X Z=h,D=damage


            float s = 0;

            for (int i = 0; i < gameObjectCount; i++)
            {
                float z_gap = P.Z - gameObjects[i].Position.Z;

                // A cheap Z-distance reject comes first: the squared Z gap must not exceed the
                // shot's hit range plus H.X squared.
                if (z_gap * z_gap <= gameObjects[i].get_hit_range() + H.X * H.X && gameObjects[i].LifeTime > gameObjects[i].LifeTime_def * 0.8f)
                {
                    Vector3 vek1 = gameObjects[i].sord_vector;
                    Vector3 dd = P - gameObjects[i].Position;

                    // tt is the projection of P onto sord_vector as a fraction of its length, and
                    // 0<tt<1 keeps only points beside the segment, not beyond its ends. Example:
                    // heading 0 gives vek1 (0,150,0); with dd (3,75,0), tt = 11250/22500 = 0.5.
                    float tt = (vek1.X * dd.X + vek1.Y * dd.Y + vek1.Z * dd.Z) / (vek1.X * vek1.X + vek1.Y * vek1.Y + vek1.Z * vek1.Z);
                    if (tt > 0 && tt < 1)
                    {
                        Vector3 kp2;


                        kp2.X = tt * vek1.X;
                        kp2.Y = tt * vek1.Y;
                        kp2.Z = tt * vek1.Z;



                        // Continuing the example, kp2 is (0,75,0) and the squared gap is 9; with
                        // H.X 2 and Scale 15 the limit is 4 + 56.25 = 60.25, so the shot hits.
                        if ((dd - kp2).LengthSquared() < H.X * H.X + gameObjects[i].Scale * gameObjects[i].Scale * 0.25f)
                        {
                            // Damage adds up across all shots touched in one call.
                            s += gameObjects[i].damage;


                            float ht = H.W;
                            float ht0=all_e.get_hit_type(0, ht);



                               Vector3 mppp = P - (gameObjects[i].Position + vek1 * tt);

                              mppp = Vector3.Zero;

                            // Hit type 1 gives a longer spark (2.5 to 4.5) with a ±30 degree
                            // spread; other types give 1.5 to 2.5 within ±22.5 degrees. Both place
                            // the spark at the nearest point on the segment.
                            if (ht0 == 1)
                            {
                                float sum2 = 1;
                                float gd = ((float)rnd.NextDouble() - 0.5f) * 60;
                                for (float o = 0; o < sum2; o++)
                                {

                                    float lng = (2.5f + (float)rnd.NextDouble() * 2.0f) * (1);


                                    all_e.light_01.set_obj(gameObjects[i].Position + vek1 * tt + mppp, 0.8f,
                                        new Vector3(0, 0.35f, 0), new Vector3(0, 0, gd + MathHelper.ToDegrees(gameObjects[i].move_roll.Z)),
                                         Vector3.Zero,
                    lng, -lng * 0.1f,
                         new Vector4(1, 0.4f, 0.15f, 0.2f));

                                }



                            }
                            else
                            {



                                float sum2 = 1;
                                float gd = ((float)rnd.NextDouble() - 0.5f) * 45;
                                for (float o = 0; o < sum2; o++)
                                {

                                    float lng = (1.5f + (float)rnd.NextDouble() * 1.0f) * (1);


                                    all_e.light_01.set_obj(gameObjects[i].Position + vek1 * tt, 0.8f,
                                        new Vector3(0, 0.35f, 0), new Vector3(0, 0, gd + MathHelper.ToDegrees(gameObjects[i].move_roll.Z)),
                                         Vector3.Zero,
                    lng, -lng * 0.1f,
                 new Vector4(1, 0.4f, 0.15f, 0.2f));

                                }




                            }
                        }

                    }

                }




            }


            // A negative total is reported as 0.
            if (s > 0)
            {
                return s;
            }
            return 0;
        }
        /// <summary>
        /// Number of live shots, which sit at indices below this count.
        /// </summary>
        public int get_max()
        {
            int max = 0;
            max = gameObjectCount;
            return max;
        }
        /// <summary>
        /// Returns the shot's position, or zero when i exceeds gameObjectCount.
        /// </summary>
        public Vector3 get_pos(int i)
        {
            Vector3 poi = Vector3.Zero;
            if (i <= gameObjectCount)
            {
                poi = gameObjects[i].Position;
            }
            return poi;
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
        /// Applies damage D by subtracting it from the shot's HP.
        /// </summary>
        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                gameObjects[i].add_HP(-D);
            }

        }

        /// <summary>
        /// Draws nothing when no shot is live.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1)
            {
                return;
            }

            DrawGameObjects();

        }
        /// <summary>
        /// Draws in two passes: a 0.6-scale pass with technique 0 at 20% alpha under the current
        /// blend, then a 1.8-scale pass with technique 1 at full alpha with additive destination
        /// blending. The blend is restored to InverseSourceAlpha afterwards for later draws.
        /// </summary>
        private void DrawGameObjects()
        {

            DrawGameObjectsWithShaderInstancing(0.6f, 0, 0.2f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1.8f, 1, 1.0f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }


        /// <summary>
        /// For each model part, shots are sent in batches of at most MaxInstances: with 50 shots
        /// and MaxInstances 20, that is three draws of 20, 20 and 10. Array entries past
        /// instanceCount keep data from the previous batch but are not drawn.
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(float scl , int tec, float alf)
        {
            foreach (InstancedModelPart modelPart in instancedModel.ModelParts)
            {
                if (instanceParam0.Length < modelPart.MaxInstances)
                {
                    instanceParam0 = new Vector4[modelPart.MaxInstances];
                    instanceParam1 = new Vector4[modelPart.MaxInstances];
                    instanceParam2 = new Vector4[modelPart.MaxInstances];
                }

                Effect effect = modelPart.Effect;
                // Begin_tec and End_tec bracket all of this part's batches, using the given
                // technique and the camera's view, projection and eye position.
                modelPart.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(),tec);


                int gameObjectIndex = 0;
                while (gameObjectIndex < gameObjectCount)
                {
                    int instanceCount = Math.Min(gameObjectCount - gameObjectIndex,
                                                 modelPart.MaxInstances);

                    for (int instanceIndex = 0; instanceIndex < instanceCount; instanceIndex++)
                    {

                        // インスタンスデータを追加する
                        instanceParam0[instanceIndex].X = gameObjects[gameObjectIndex].Position.X;
                        instanceParam0[instanceIndex].Y = gameObjects[gameObjectIndex].Position.Y;
                        instanceParam0[instanceIndex].Z = gameObjects[gameObjectIndex].Position.Z;
                        // W carries the pass-scaled size; Scale 15 gives 9 in the first pass and
                        // 27 in the second.
                        instanceParam0[instanceIndex].W = gameObjects[gameObjectIndex].Scale*scl;

                        instanceParam1[instanceIndex].X = gameObjects[gameObjectIndex].RotateAxis.X;
                        instanceParam1[instanceIndex].Y = gameObjects[gameObjectIndex].RotateAxis.Y;
                        instanceParam1[instanceIndex].Z = gameObjects[gameObjectIndex].RotateAxis.Z;
                        instanceParam1[instanceIndex].W = gameObjects[gameObjectIndex].Rotation;

                        instanceParam2[instanceIndex].X = gameObjects[gameObjectIndex].color.X;
                        instanceParam2[instanceIndex].Y = gameObjects[gameObjectIndex].color.Y;
                        instanceParam2[instanceIndex].Z = gameObjects[gameObjectIndex].color.Z;
                        // Alpha fades with remaining life: color.W 1, LifeTime 50 of 100 and alf
                        // 0.2 give 0.1.
                        instanceParam2[instanceIndex].W = gameObjects[gameObjectIndex].color.W * gameObjects[gameObjectIndex].LifeTime / gameObjects[gameObjectIndex].LifeTime_def*alf;

                        gameObjectIndex++;
                    }

                    // Each batch uploads all three arrays and commits before drawing, because the
                    // same arrays are refilled for the next batch.
                    effect.Parameters["ShaderInstanceParams0"].SetValue(
                        instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(
                        instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(
                        instanceParam2);
                    effect.CommitChanges();

                    modelPart.Draw(instanceCount);
                }


                modelPart.End_tec(tec);
            }
        }



        public virtual float hit_check(Vector3 P, Vector4 H)//P=位置、H=当たり判定
        {
            return 0;
        }


    }





}
