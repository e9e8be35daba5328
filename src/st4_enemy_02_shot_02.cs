/*
 * Pool of enemy shots that accelerate along their heading after a delay. set_obj spawns one shot
 * per call, UpdateGameObjects moves, speeds up and retires shots, and Draw renders the live range
 * in two instanced passes. The live shots always fill indexes 0 to gameObjectCount-1, and removal
 * swaps in the last live shot. hit_check_damage_sord treats each shot as a segment that both hurts
 * and is hurt by what touches it. LoadContent must run before set_obj, since it allocates the
 * pool.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using InstancePipeline;

namespace jalvaNex
{
    class st4_enemy_02_shot_02 : Shot_base_enemy
    {
        /// <summary>
        /// Cap on live shots; it equals MAX here, so the pool spawns until the array is full.
        /// </summary>
        int targetObjectCount = InitialGameObjectCount;
        public const int InitialGameObjectCount = 100;

        EYE_STATE eye;
        Game this_game;
        enemy_02_shot_01_obj[] gameObjects;
        int gameObjectCount = 0;
        /// <summary>
        /// Seeded from the constructor argument, so the same seed repeats the same spin values.
        /// </summary>
        Random rnd;
        Model mod;
        InstancedModel instancedModel;

        int ef_timer;
        enemy_02_shot_01_effect effect;

        /// <summary>
        /// While positive, shots destroyed with HP below zero drop an item and add 200 score; set
        /// by set_limit_timer.
        /// </summary>
        float limit_timer;

        Vector3 target_pos = Vector3.Zero;

        protected const int MAX = InitialGameObjectCount;

        /// <summary>
        /// Shader instance arrays, enlarged during drawing to each part's MaxInstances.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[InitialGameObjectCount];

        public st4_enemy_02_shot_02(Game game, EYE_STATE E, All_effect AL,int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            target_pos = Vector3.Zero;

            rnd = new Random(Random_Seed);


            // Trail effect added as a separate game component; Dispose releases it with this
            // object.
            effect = new enemy_02_shot_01_effect(game, E, AL, Random_Seed);
            game.Components.Add(effect);

            this.DrawOrder = 70;
        }
        protected override void Dispose(bool disposing)
        {
            effect.Dispose();
            base.Dispose(disposing);
        }
        protected override void LoadContent()
        {
            

            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST1/e02s/enemy_02_shot");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST1/e02s/enemy_02_shot_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.HardwareInstancing, null);



            // Allocating the pool here means set_obj cannot run before content has loaded.
            this.InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {

            gameObjects = new enemy_02_shot_01_obj[MAX];
            gameObjectCount = 0;


        }

        public void set_obj(Vector3 P, Vector3 r, float d, float s)
        {

            
            // Spawn point is flattened onto the Z=0 plane.
            P.Z = 0;

            float cnt_limit = 1.0f;


            // With these bounds both loops run once, so a call spawns at most one shot, and none
            // when the pool is full.
            for (float k = 0.0f; k < cnt_limit; k++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    // Local velocity along +Y, scaled by s. Example: d=2, get_dif()=1, s=1 gives
                    // 0.45+0.10+0.05 = 0.60 per update.
                    Vector3 v = new Vector3(0,0.45f + d * 0.05f + all_e.get_dif() * 0.05f,0);


                    Vector4 t = new Vector4(r.X,r.Y,r.Z, 0);

                    Vector3 C;

                    // Random Z spin in [-5, 5).
                    C = new Vector3(0, 0, ((float)rnd.NextDouble() - 0.5f));
                    C = C * 10.0f;

                    for (float O = 0.0f; O < 1.0f; O++)
                    {
                        if (gameObjectCount < targetObjectCount)
                        {
                            gameObjects[gameObjectCount++].set_obj(P, 240 * 1, 1 + d, 0, v * s, t, C, new Vector4(0.25f, 0.6f, 1.5f, 1.0f));

                            // HP is 30d + 15*dif; for example, d=2 and dif=1 give 75.
                            float hp = (float)(30 * d + all_e.get_dif() * 15);
                            gameObjects[gameObjectCount - 1].set_HP(hp);

                            // Unlike the speed, damage also grows with d and is stored at a fifth:
                            // d=1 and dif=2 give (1.5+1.5+3.0)*0.2 = 1.2.
                            float damage = (1.5f + 1.5f * d + all_e.get_dif() * 1.50f) ;
                            gameObjects[gameObjectCount - 1].set_damage(damage * 0.2f);

                            float sc = gameObjects[gameObjectCount - 1].Scale;

                            sc *= 2.5f;

                            // Hit segment length is 2.5 times Scale, and its angle is t.Z until
                            // updates overwrite it with the heading.
                            gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(sc,sc*0.5f, t.Z,0.5f+50150f));


                        }
                    }
                }
            }
        }
        public void set_target_pos(Vector3 P)
        {
            target_pos = P;
        }
        protected override void UpdateGameObjects(float dt)
        {

            ef_timer += 1;
            if (ef_timer > 100)
            {
                ef_timer = 0;
            }
            

            for (int i = 0; i < gameObjectCount; /* NOP */)
            {
                // The index only advances past a live shot; a removed slot receives the last live
                // shot and is examined again.
                if (gameObjects[i].Update(1.0f,eye))
                {

                    // After 120 timer units, local forward speed climbs by 0.005 per update while
                    // it is below 0.65; a shot starting at 0.45 needs about 40 updates to reach
                    // it.
                    if (gameObjects[i].action_timer > 120.0f && gameObjects[i].Velocity.Y < 0.65f)
                    {
                        gameObjects[i].Velocity.Y += 0.005f;
                    }

                    Vector3 m = gameObjects[i].Velocity;
                    // Rotation by move_roll.Z turns the local velocity into world motion along the
                    // heading.
                    m = Vector3.Transform(m, Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));

                    gameObjects[i].Position += m;

                    gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                    gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                    // Z rotation is the heading rather than accumulated spin; copying it to
                    // hit_size.Z keeps the hit segment aligned with the drawn shot.
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(gameObjects[i].move_roll.Z);
                    gameObjects[i].hit_size.Z = gameObjects[i].RotateAxis.Z;



                    // A trail particle on every update where action_timer is exactly even.
                    if (gameObjects[i].action_timer % 2.0f == 0.0f)
                    {
                        effect.set_obj_3(gameObjects[i].Position, 1, 0.65f, 1.1f, 0.2f, gameObjects[i].color * 1.0f );

                    }

                    i++;
                }
                else
                {

                    // Only shots whose HP is below zero explode and may drop items; others are
                    // removed silently.
                    if (gameObjects[i].HP < 0.0f)
                    {
                        // Effects read slot i, so they must come before void_obj overwrites it.
                        set_bom(i, 0, Vector3.Zero);
                        if (limit_timer > 0.0f)
                        {
                            all_e.item.set_obj(gameObjects[i].Position, 1, gameObjects[i].color, 1.0f * gameObjects[i].Scale, 0.6f, 120.0f);
                            all_e.add_score(200);
                        }

                        all_e.se.play_se_bom(4);

                    }

                    this.void_obj(i);
                }

                

            }
            // Trims the live count if the cap is below it.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

        }

        // オブジェクトを削除
        private void void_obj(int i)
        {
            // Moves the last live shot into slot i and drops the count by one; the removed shot
            // waits past the live range for reuse. With a count of 3, removing index 0 moves index
            // 2 there and leaves the count at 2.
            enemy_02_shot_01_obj pobj;

            pobj =gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = pobj;

        }

        /// <summary>
        /// Effect at shot i in its color with alpha 0.5. ht 0 is the explosion, ht 1 a hit effect
        /// on the shot, and ht 999 an effect at the midpoint between the shot and TP; other values
        /// draw nothing.
        /// </summary>
        private void set_bom(int i, int ht, Vector3 TP)
        {
            Vector4 c = gameObjects[i].color;
            c.W = 0.5f;

            if (ht == 0)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 1, 0, c);
            }
            if (ht == 1)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 0, 2, c);
            }
            if (ht == 999)
            {
                Vector3 E = TP - gameObjects[i].Position;
                E = E * 0.5f + gameObjects[i].Position;



                all_e.bom_ef_2.set_obj_2(E, 1, 15.0f, new Vector2(1, 1), 0.1f, 0.05f, 0.8f, -0.02f, c);
            }
            
        }

        /// <summary>
        /// Point P hits a shot when it lies within H.X of the shot's segment, whose length is
        /// hit_size.X times the remaining LifeTime fraction and whose angle is hit_size.Z. Each hit
        /// adds the shot's get_damage() to the result; unless H.W is 999 the shot loses D HP and 20
        /// + D LifeTime, double the fixed lifetime cost used by the other enemy shot pool. Returns
        /// 0 with no hits.
        /// </summary>
        public float hit_check_damage_sord(Vector3 P, Vector4 H, float D)
        {
            float damage = 0;
            for (int i = 0; i < gameObjectCount; i++)
            {
                float v = gameObjects[i].hit_size.X * gameObjects[i].LifeTime / gameObjects[i].LifeTime_def;

                Vector3 S = new Vector3(0, v , 0);//直線の長さ
                S = Vector3.Transform(S, Matrix.CreateRotationZ(gameObjects[i].hit_size.Z));
                Vector3 E = P - gameObjects[i].Position;//対象とする点の位置ベクトル

                // Projection fraction of E along S; only points strictly between the segment ends
                // count. Example: S=(0,8,0) and E=(1,2,0) give T=0.25, closest point (0,2,0) and
                // distance squared 1, a hit when H.X > 1. A zero-length S yields NaN and never
                // hits.
                float T = (S.X * E.X + S.Y * E.Y + S.Z * E.Z) / (S.X * S.X + S.Y * S.Y + S.Z * S.Z);
                if (T > 0 && T < 1)
                {
                    Vector3 H1;
                    H1.X = T * S.X;//直線上の最短点との座標動径
                    H1.Y = T * S.Y;
                    H1.Z = T * S.Z;

                    if ((E - H1).LengthSquared() < (H.X) * (H.X))
                    {

                        // H.W of 999 only shows the midpoint effect; other values hurt the shot,
                        // and values under 100 also add hit stop and shake.
                        if (H.W != 999.0f)
                        {
                            set_bom(i, 1, P);

                            if (H.W < 100.0f)
                            {
                                all_e.set_hit_stop(new Vector4(0.5f, 0.5f, 2, 0));
                                eye.set_shake(1.20f, 0.8f);
                            }

                            gameObjects[i].LifeTime -= 20 * 1.0f;

                            gameObjects[i].LifeTime -= D * 1.0f;
                            gameObjects[i].HP -= D * 1.0f;

                        }
                        else
                        {
                            set_bom(i, 999, P);
                        }


                        damage += gameObjects[i].get_damage();


                    }
                }
            }
            

            if (damage > 0)
            {
                return damage;
            }

            return 0;
        }

        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
        }

        /// <summary>
        /// Live shot count, the exclusive bound for the indexed getters.
        /// </summary>
        public int get_max()
        {
            return gameObjectCount;
        }

        public Vector3 get_pos(int i)
        {
            Vector3 v = Vector3.Zero;
            // An index above gameObjectCount yields Vector3.Zero.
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
                return gameObjects[i].get_damage(); ;
            }
            return 0;

        }

        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                // Lowers HP only; the explosion in UpdateGameObjects happens if HP is below zero
                // when the shot's Update ends it.
                gameObjects[i].add_HP(-D);
            }
        }

        public override void Draw(GameTime gameTime)
        {


            // Skips the instanced draw calls entirely when no shots are live.
            if (gameObjectCount < 1)
            {
                return;
            }

            DrawGameObjects();
        }

        private void DrawGameObjects()
        {

            // Two passes: the second uses additive destination blending to brighten the first, and
            // then the blend returns to InverseSourceAlpha so later drawing is not additive.
            DrawGameObjectsWithShaderInstancing(1.0f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.One;

            DrawGameObjectsWithShaderInstancing(1.0f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;


        }


        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            // For each model part, apply the instance data and draw
            foreach (InstancedModelPart part in this.instancedModel.ModelParts)
            {
                // Reallocate the array if needed
                if (this.instanceParam0.Length < part.MaxInstances)
                {
                    // The arrays only grow, to the largest MaxInstances among the parts.
                    this.instanceParam0 = new Vector4[part.MaxInstances];
                    this.instanceParam1 = new Vector4[part.MaxInstances];
                    this.instanceParam2 = new Vector4[part.MaxInstances];
                }

                Effect effect = part.Effect;

                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                // Process in smaller batches to prevent instancing buffer overflows.
                for (int iBase = 0; iBase < gameObjectCount; /* NOP */)
                {
                    // Add new instances to a batch
                    int iSize = Math.Min(gameObjectCount - iBase, part.MaxInstances);
                    // Shots are sent in batches of at most MaxInstances; 70 live shots with
                    // MaxInstances 50 give batches of 50 and 20. iBase is advanced here, which
                    // ends the outer loop.
                    for (int i = 0; i < iSize; i++)
                    {
                        this.instanceParam0[i].X = gameObjects[iBase].Position.X;
                        this.instanceParam0[i].Y = gameObjects[iBase].Position.Y;
                        this.instanceParam0[i].Z = gameObjects[iBase].Position.Z;
                        // Drawn size follows the same LifeTime fraction as the hit segment, so a
                        // shot drawn smaller is also hit over a shorter length.
                        this.instanceParam0[i].W = gameObjects[iBase].Scale * scl * gameObjects[iBase].LifeTime / gameObjects[iBase].LifeTime_def ;
                
                
                        this.instanceParam1[i].X = gameObjects[iBase].RotateAxis.X;
                        this.instanceParam1[i].Y = gameObjects[iBase].RotateAxis.Y;
                        this.instanceParam1[i].Z = gameObjects[iBase].RotateAxis.Z;
                        this.instanceParam1[i].W = gameObjects[iBase].Rotation;

                
                        this.instanceParam2[i].X = gameObjects[iBase].color.X;
                        this.instanceParam2[i].Y = gameObjects[iBase].color.Y;
                        this.instanceParam2[i].Z = gameObjects[iBase].color.Z;
                        this.instanceParam2[i].W = gameObjects[iBase].color.W;

                        iBase++;
                    }

                    // Apply the instance data to the model and draw
                    effect.Parameters["ShaderInstanceParams0"].SetValue(this.instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(this.instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(this.instanceParam2);

                    // Sends parameter changes made inside the active pass to the device before
                    // drawing this batch.
                    effect.CommitChanges();
                    part.Draw(iSize);
                }

                part.End();
            }
        }


        /// <summary>
        /// Always 0; this general check never reports contact with these shots.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            
            return 0;

        }
    }
}
