/*
 * Keeps a pool of up to 100 line-segment shots, moving, hit-testing and drawing them each frame as
 * one XNA game component. set_obj fills the next free slot of gameObjects, and UpdateGameObjects
 * moves and spins each live shot and swap-removes those whose own Update reports them finished, so
 * live shots always occupy indices 0 to gameObjectCount-1. hit_check_damage_sord tests a point
 * against each young shot's 150-unit segment and sums their damage. LoadContent must run before
 * set_obj, because it allocates the pool and loads the instanced model that Draw renders in two
 * batched passes. Trail and impact sparks go to the shared all_e.light_01 emitter.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using InstancePipeline;

namespace jalvaNex
{
    class jiki_pod_13_shot_01 : DrawableGameComponent
    {
        public const int InitialGameObjectCount = 100;
        /// <summary>
        /// The pool has 110 slots, but targetObjectCount caps live shots at 100, both in set_obj
        /// and in the clamp at the end of UpdateGameObjects.
        /// </summary>
        protected const int MAX = InitialGameObjectCount + 10;


        EYE_STATE eye;

        Game this_game;


        enemy_02_shot_01_obj[] gameObjects;
        int gameObjectCount = 0;
        int targetObjectCount = InitialGameObjectCount;

        /// <summary>
        /// Seeded from Random_Seed, so spawn angles and spark placement repeat for the same seed
        /// and the same call order.
        /// </summary>
        Random rnd;

        Model mod = null;

        InstancedModel instancedModel = null;
        /// <summary>
        /// Per-instance shader constants start at 50 entries and are enlarged together when a model
        /// part allows more instances.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        int ef_timer = 0;

        /// <summary>
        /// Shared effect hub that supplies the light_01 spark emitter, sound effects and the
        /// hit-type lookup.
        /// </summary>
        All_effect all_e;
        jiki_02_shot_01_effect effect;

        public jiki_pod_13_shot_01(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new Random(Random_Seed);

            // The companion effect gets the same seed and is registered as its own component, so
            // the game updates and draws it separately; Dispose releases it.
            effect = new jiki_02_shot_01_effect(game, E, AL, Random_Seed);

            game.Components.Add(effect);
            DrawOrder = 65;
        }

        /// <summary>
        /// リソースの解放
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            effect.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// ロード時の処理
        /// </summary>
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/jiki/raser/raser_shot");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/raser/raser_shot_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);
            // The pool array exists only after this call, and set_obj indexes into it.
            InitializeGameObjects();
        }
        private void InitializeGameObjects()
        {
            gameObjects = new enemy_02_shot_01_obj[MAX];
            gameObjectCount = 0;
        }



        /// <summary>
        /// Spawns one shot at P with Z forced to 0; both loops run once, and the count check
        /// silently stops spawning at targetObjectCount. Velocity (0, 0.02, 0) is scaled by s,
        /// rotation Y is r.Y plus a random whole number in -180..179, and spin Y is random in
        /// -10..10.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 r, float d, float s)
        {
            P.Z = 0f;
            for (float l1 = 0.0f; l1 < 1f; l1++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 Mo = new Vector3(0f, 0.02f, 0f);
                    Vector4 Ro = new Vector4(r.X, r.Y + rnd.Next(-180, 180), r.Z, 0f);
                    Vector3 dR = new Vector3(0f, rnd.Next(-10, 11), 0f);

                    for (float l = 0.0f; l < 1f; l++)
                    {
                        if (gameObjectCount < targetObjectCount)
                        {
                            gameObjects[gameObjectCount++].set_obj(
                                P, 10f, 0.5f, 0f, Mo * s, Ro, dR, new Vector4(1f, 0.1f, 0.5f, 1f));
                            gameObjects[gameObjectCount - 1].set_HP(300f);

                            float damage = 100f;
                            gameObjects[gameObjectCount - 1].set_damage(damage);

                            // The hit size comes from the Scale that set_obj just applied: width
                            // 2.5×Scale and height half of that. For example, Scale 10 gives 25
                            // and 12.5.
                            float sz = gameObjects[gameObjectCount - 1].Scale;
                            sz *= 2.5f;
                            gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(sz,sz*0.5f , Ro.Z, 50150.5f));


                        }
                    }

                }
            }

        }




        public override void Update(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Each shot is stepped by a fixed 1f per call, so one frame is one unit of motion and
            // lifetime.
            UpdateGameObjects(elapsed);
            ef_timer++;
            // ef_timer cycles through 0..100, resetting once it reaches 101.
            if (ef_timer > InitialGameObjectCount) ef_timer = 0;

        }
        private void UpdateGameObjects(float dt)
        {

            int i = 0;
            // i advances only for a surviving shot; a removed shot is replaced by the last live
            // one, which is then processed at the same index.
            while (i < gameObjectCount)
            {
                if (gameObjects[i].Update(1f, eye))
                {

                    Vector3 Linear = gameObjects[i].Velocity;

                    // Velocity is rotated about Z by move_roll.Z before it is applied, so the
                    // heading comes from move_roll.
                    Linear = Vector3.Transform(Linear, Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));
                    gameObjects[i].Position += Linear;

                    gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                    gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                    // The Z rotation is set from move_roll.Z rather than accumulated, and it is
                    // mirrored into hit_size.Z so the hit shape faces the same way.
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(gameObjects[i].move_roll.Z);

                    gameObjects[i].hit_size.Z = gameObjects[i].RotateAxis.Z;

                    // sord_vector is the 150-unit segment from Position along the heading that
                    // hit_check_damage_sord tests against.
                    Vector3 vec = new Vector3(0f, 150f, 0f);
                    vec = Vector3.Transform(vec, Matrix.CreateRotationZ(gameObjects[i].hit_size.Z));
                    gameObjects[i].sord_vector = vec;

                    // Scale grows by 1 per frame until it reaches 15; from 10 this takes 5 frames.
                    if (gameObjects[i].Scale < 15f)
                        gameObjects[i].Scale += 1f;



                    // Trail sparks appear only on even LifeTime values while LifeTime exceeds 85%
                    // of LifeTime_def.
                    if ((gameObjects[i].LifeTime % 2 == 0) && (gameObjects[i].LifeTime > gameObjects[i].LifeTime_def * 0.85f))
                    {
                        float l_size = 3f;
                        Linear.Normalize();

                        // A jitter of length 0 or 1 in a random direction, shared by all three
                        // sparks of this burst.
                        Vector3 vector = new Vector3(0f, rnd.Next(0, 2), 0f);
                        vector = Vector3.Transform(vector, Matrix.CreateRotationZ(MathHelper.ToRadians(rnd.Next(-180, 180))));



                        for (float l1 = 0.0f; l1 < l_size; l1++)
                        {
                            // Spark k (0..2) lies (10±2)·(k+1) units along the normalized motion
                            // plus the jitter. scl = 10/distance, capped at 1.25, so a spark about
                            // 10 units out gets scl≈1 and one about 30 units out gets ≈0.33, with
                            // alf = (2..4)·scl.
                            Vector3 VVV = Linear * (10 + rnd.Next(-2, 3)) * (l1 + 1) + vector;
                            float scl = 10f / VVV.Length();
                            if (scl > 1.25f) scl = 1.25f;
                            float ran = ((float)rnd.NextDouble() - 0.5f) * 45f;
                            float alf = (2f + (float)rnd.NextDouble() * 2f) * scl;

                            all_e.light_01.set_obj(gameObjects[i].Position + VVV, 1f,
                                new Vector3(0f, 0.35f, 0f),
                                new Vector3(0f, 0f, ran + MathHelper.ToDegrees(gameObjects[i].move_roll.Z)),
                                Vector3.Zero, alf, -alf * 0.08f,
                                new Vector4(1f, 0.1f, 0.25f, 0.2f));
                        }


                    }

                    // LifeTime drops only for survivors, after the trail check has read it.
                    gameObjects[i].LifeTime--;
                    i += 1;
                }




                else
                {
                    // set_bom receives the index before void_obj swaps the slot, so it still
                    // refers to the dying shot.
                    if (gameObjects[i].HP < 0) set_bom(i, 0, Vector3.Zero);
                    void_obj(i);
                }

            }


            // If targetObjectCount is below the live count, the extra shots stay in their slots
            // but are no longer updated or drawn.
            if (targetObjectCount < gameObjectCount) gameObjectCount = targetObjectCount;

        }

        /// <summary>
        /// Swap-removes shot i: the last live shot moves to i and the removed one is parked just
        /// past the new count. This keeps the live range contiguous but does not keep its order.
        /// </summary>
        void void_obj(int i)
        {
            enemy_02_shot_01_obj a = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = a;
        }

        void set_bom(int i, int ht, Vector3 TP)
        {



        }




        // ダメージ判定
        public float hit_check_damage_sord(Vector3 P, Vector4 H, float D)
        {

            // Sums the damage of every young shot whose segment passes near P; H.X is the target
            // radius and H.W selects the hit type.
            float Damage = 0f;



            for (int i = 0; i < gameObjectCount; i++)
            {

                // Only shots whose LifeTime exceeds 80% of LifeTime_def can deal damage.
                if (gameObjects[i].LifeTime > gameObjects[i].LifeTime_def * 0.8f)
                {


                    Vector3 S = gameObjects[i].sord_vector;

                    Vector3 PP = P - gameObjects[i].Position;



                    float prop = S.X * PP.X + S.Y * PP.Y + S.Z * PP.Z;
                    float lens = S.X * S.X + S.Y * S.Y + S.Z * S.Z;





                    // T = dot(PP,S)/|S|² is P's position along the segment as a fraction of its
                    // length; with S=(0,150,0) and P 75 units ahead, T = 0.5.
                    float T = prop / lens;

                    // Because 0<T<1 is strict, points level with either end of the segment or
                    // beyond it never hit.
                    if (T > 0 && T < 1)
                    {

                        Vector3 Tya_P;

                        Tya_P.X = T * S.X;
                        Tya_P.Y = T * S.Y;
                        Tya_P.Z = T * S.Z;



                        // Compares the squared perpendicular distance with H.X² + 3·Scale²; for
                        // H.X 10 and Scale 15 that is 100+675 = 775, a reach of about 27.8 units.
                        if ((PP - Tya_P).LengthSquared() < (H.X * H.X + gameObjects[i].Scale * gameObjects[i].Scale * 3f))
                        {
                            Damage += gameObjects[i].damage;


                            float ht = H.W;

                            // Hit type 1 plays hit sound 3 and uses the larger spark below; any
                            // other value uses the smaller one.
                            float hit_type = all_e.get_hit_type(0, ht);
                            if (hit_type == 1)
                            {
                                // 跳弾
                                all_e.se.play_se_hit(3);

                            }






                            Vector3 MOM = P - (gameObjects[i].Position + S * T);
                            // The offset is zeroed, so the spark sits on the closest point
                            // Position + S·T.
                            MOM = Vector3.Zero;


                            if (hit_type == 1)
                            {


                                float l_size = 1f;


                                float ran = ((float)rnd.NextDouble() - 0.5f) * 70f;
                                for (float l1 = 0.0f; l1 < l_size; l1++)
                                {
                                    // alf spans 5.25..8.25 with a ±35 degree spread here, against
                                    // 1.5..4.5 and ±22.5 for the other hit type.
                                    float alf = (3.5f + (float)rnd.NextDouble() * 2f) * 1.5f;

                                    all_e.light_01.set_obj(gameObjects[i].Position + S * T + MOM, 0.7f,
                                        new Vector3(0f, 0.35f, 0f),
                                        new Vector3(0f, 0f, ran + MathHelper.ToDegrees(gameObjects[i].move_roll.Z)),
                                        Vector3.Zero, alf, -alf * 0.1f,
                                        new Vector4(1.2f, 0.1f, 0.4f, 0.2f));
                                }
                            }
                            else
                            {
                                float l_size = 1f;


                                float ran = ((float)rnd.NextDouble() - 0.5f) * 45f;
                                for (float l1 = 0.0f; l1 < l_size; l1++)
                                {
                                    float alf = (1f + (float)rnd.NextDouble() * 2f) * 1.5f;

                                    all_e.light_01.set_obj(gameObjects[i].Position + S * T, 0.7f,
                                        new Vector3(0f, 0.35f, 0f),
                                        new Vector3(0f, 0f, ran + MathHelper.ToDegrees(gameObjects[i].move_roll.Z)),
                                        Vector3.Zero, alf, -alf * 0.1f,
                                        new Vector4(1.2f, 0.1f, 0.4f, 0.2f));
                                }


                            }







                        }
                    }
                }


            }

            if (Damage > 0f)
            {
                return (Damage);
            }

            return (0f);
        }


        /// <summary>
        /// Gives the live count; the getters below expect indices from 0 to this value minus one.
        /// </summary>
        public int get_max()
        {
            return gameObjectCount;
        }

        public Vector3 get_pos(int i)
        {
            Vector3 P = Vector3.Zero;
            // Indices above gameObjectCount return Vector3.Zero without reading the array.
            if (i <= gameObjectCount)
            {
                P = gameObjects[i].Position;
            }

            return (P);
        }
        public Vector4 get_hit_size(int i)
        {
            if (i <= gameObjectCount)
            {
                return (gameObjects[i].get_hit_size());
            }

            return (Vector4.Zero);
        }
        public float get_damage(int i)
        {
            if (i <= gameObjectCount)
            {
                return (gameObjects[i].get_damage());
            }

            return (0f);
        }

        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                // Damage is applied as negative HP; once the shot's Update reports it finished
                // with HP below 0, UpdateGameObjects calls set_bom before removing it.
                gameObjects[i].add_HP(-D);
            }

        }



        /// <summary>
        /// 描画処理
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
        /// ゲームオブジェクトの描画処理
        /// </summary>
        private void DrawGameObjects()
        {
            // The first pass uses technique 0 at 2.5× scale with alpha factor 0.8 and the current
            // blend state.
            DrawGameObjectsWithShaderInstancing(2.5f, 0, 0.8f);


            // The second pass draws technique 1 additively at 5× scale with alpha factor 4, then
            // restores InverseSourceAlpha for later components.
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(5f, 1, 4f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }
        private void DrawGameObjectsWithShaderInstancing(float scl, int tec, float alf)
        {

            // ------Shader Instancedで描画

            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // The arrays never shrink; entries past count in a batch keep stale values, but
                // only count instances are drawn.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }


                Effect effect = part.Effect;


                part.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), tec);

                // i advances inside the inner loop, so each outer pass sends the next batch of at
                // most MaxInstances shots.
                for (int i = 0; i < gameObjectCount; )
                {
                    int count = Math.Min(gameObjectCount - i, part.MaxInstances);
                    for (int j = 0; j < count; ++j)
                    {
                        instanceParam0[j].X = gameObjects[i].Position.X;
                        instanceParam0[j].Y = gameObjects[i].Position.Y;
                        instanceParam0[j].Z = gameObjects[i].Position.Z;
                        // W carries the drawn size; for example, Scale 15 gives 37.5 in the first
                        // pass and 75 in the second.
                        instanceParam0[j].W = gameObjects[i].Scale * scl;
                        instanceParam1[j].X = gameObjects[i].RotateAxis.X;
                        instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
                        instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
                        instanceParam1[j].W = gameObjects[i].Rotation;
                        instanceParam2[j].X = gameObjects[i].color.X;
                        instanceParam2[j].Y = gameObjects[i].color.Y;
                        instanceParam2[j].Z = gameObjects[i].color.Z;


                        // The alpha is color.W times LifeTime/LifeTime_def times the pass factor
                        // alf.
                        instanceParam2[j].W = gameObjects[i].color.W
                            * (gameObjects[i].LifeTime / gameObjects[i].LifeTime_def * alf);



                        i++;
                    }

                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    // Parameter changes made between Begin_tec and End_tec reach the device only
                    // after CommitChanges, before each batch draw.
                    effect.CommitChanges();
                    part.Draw(count);
                }

                part.End_tec(tec);


            }
        }


        /// <summary>
        /// The base hit test reports no hit; because it is virtual, a subclass can override it.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H) { return 0f; }



    }
}
