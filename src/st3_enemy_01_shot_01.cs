/*
 * Runs a pool of enemy shots that fly along their heading. set_obj fills the next free slot with
 * one shot, UpdateGameObjects moves and retires shots each frame, and Draw renders the live range
 * through hardware instancing. Live shots always occupy indexes 0 to gameObjectCount-1; removal
 * swaps a dead slot with the last live one, so order is not kept. hit_check_damage_sord tests a
 * point against every shot as a line segment, hurts the shots it touches and returns the damage
 * they deal. LoadContent must run before set_obj, because it allocates the pool.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using InstancePipeline;

namespace jalvaNex
{
    class st3_enemy_01_shot_01 : Shot_base_enemy
    {

        /// <summary>
        /// Cap on live shots, checked by set_obj and enforced again after each update. The array
        /// gets MAX slots, ten more than this, so the cap rather than the array size limits
        /// spawning.
        /// </summary>
        int targetObjectCount = InitialGameObjectCount;
        public const int InitialGameObjectCount = 200;

        protected const int MAX = InitialGameObjectCount + 10;
        EYE_STATE eye;
        Game this_game;
        enemy_02_shot_01_obj[] gameObjects;
        int gameObjectCount = 0;
        /// <summary>
        /// Seeded from the constructor argument, so the same seed repeats the same sequence of spin
        /// values in set_obj.
        /// </summary>
        Random rnd;
        Model mod;
        InstancedModel instancedModel;

        int ef_timer;
        enemy_02_shot_01_effect effect;

        /// <summary>
        /// Set through set_limit_timer; while it is positive, each shot destroyed with HP below
        /// zero drops an item and awards 200 score.
        /// </summary>
        float limit_timer;
        /// <summary>
        /// Per-instance shader arrays, enlarged in DrawGameObjectsWithShaderInstancing when a model
        /// part allows more instances than their length.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[InitialGameObjectCount+10];

        public st3_enemy_01_shot_01(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;

            rnd = new Random(Random_Seed);


            // Trail effect registered as its own game component so the game updates and draws it;
            // Dispose releases it together with this object.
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



            // The pool is allocated here rather than in the constructor, so set_obj cannot be used
            // until content has loaded.
            this.InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {

            gameObjects = new enemy_02_shot_01_obj[MAX];
            gameObjectCount = 0;


        }

        public void set_obj(Vector3 P, Vector3 r, float d, float s)
        {
            // Flattens the spawn point onto the Z=0 plane.
            P.Z = 0;

            float cnt_limit = 1.0f;


            // Both loops run exactly once with these bounds (k and O start at 0 and stop before
            // 1), so each call spawns at most one shot, and none once the pool holds
            // targetObjectCount shots.
            for (float k = 0.0f; k < cnt_limit; k++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    // Local velocity points along +Y, and its speed grows with d and difficulty,
                    // then is multiplied by s. Example: d=1, get_dif()=2, s=1 gives 0.45+0.05+0.10
                    // = 0.60 per update before it is rotated to the heading.
                    Vector3 v = new Vector3(0, 0.45f + d * 0.05f + all_e.get_dif() * 0.05f, 0);


                    Vector4 t = new Vector4(r.X, r.Y, r.Z, 0);

                    Vector3 C;

                    // Random Z spin in [-5, 5) after scaling by 10.
                    C = new Vector3(0, 0, ((float)rnd.NextDouble() - 0.5f));
                    C = C * 10.0f;

                    for (float O = 0.0f; O < 1.0f; O++)
                    {
                        if (gameObjectCount < targetObjectCount)
                        {
                            gameObjects[gameObjectCount++].set_obj(P, 240 * 1, 1 + d, 0, v * s, t, C, new Vector4(1.0f, 0.6f, 0.3f, 1.0f));

                            // HP is 30d + 15*dif; for example, d=1 and dif=2 give 60.
                            float hp = (float)(30 * d + all_e.get_dif() * 15);
                            gameObjects[gameObjectCount - 1].set_HP(hp);

                            // Damage this shot deals is stored at a fifth: dif=2 gives
                            // (1.5+3.0)*0.2 = 0.9.
                            float damage = (1.5f  + all_e.get_dif() * 1.50f);
                            gameObjects[gameObjectCount - 1].set_damage(damage * 0.2f);

                            float sc = gameObjects[gameObjectCount - 1].Scale;

                            sc *= 2.5f;

                            // Hit segment: X is its length (2.5 times Scale), Y is half of that,
                            // and Z is its angle, which UpdateGameObjects later overwrites with
                            // the current heading.
                            gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(sc, sc * 0.5f, t.Z, 0.5f + 50150f));


                        }
                    }
                }
            }
        }
        protected override void UpdateGameObjects(float dt)
        {

            ef_timer += 1;
            if (ef_timer > 100)
            {
                ef_timer = 0;
            }


            // The index advances only past a live shot. A removed shot is replaced by the last
            // live one, so slot i is processed again and no shot is skipped.
            for (int i = 0; i < gameObjectCount; /* NOP */)
            {
                if (gameObjects[i].Update(1.0f, eye))
                {

                    Vector3 m = gameObjects[i].Velocity;
                    // Velocity is local; rotating it by move_roll.Z turns it into world movement
                    // along the shot's heading.
                    m = Vector3.Transform(m, Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));

                    gameObjects[i].Position += m;


                    gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                    gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                    // Z rotation follows the heading instead of accumulating spin. Copying it into
                    // hit_size.Z keeps the hit segment aligned with the drawn shot.
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(gameObjects[i].move_roll.Z);
                    gameObjects[i].hit_size.Z = gameObjects[i].RotateAxis.Z;



                    // Adds a trail particle on every update where action_timer is an exact even
                    // value.
                    if (gameObjects[i].action_timer % 2.0f == 0.0f)
                    {
                        effect.set_obj_3(gameObjects[i].Position, 1, 0.4f, 1.1f, 0.2f, gameObjects[i].color * 1.0f);

                    }

                    i++;
                }
                else
                {

                    // Only shots with HP below zero explode; other shots whose Update returned
                    // false are removed without effects.
                    if (gameObjects[i].HP < 0.0f)
                    {
                        // set_bom has to run before void_obj, because it reads slot i, which the
                        // swap replaces.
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
            // Trims the live count down to the cap if targetObjectCount is lower.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

        }

        // オブジェクトを削除
        private void void_obj(int i)
        {
            // Swaps slot i with the last live slot and shrinks the count. The removed object then
            // sits just past the live range until set_obj reuses it. Example: with a count of 5,
            // removing index 1 moves index 4 into slot 1 and leaves the count at 4.
            enemy_02_shot_01_obj pobj;

            pobj = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = pobj;

        }

        /// <summary>
        /// Spawns an effect for shot i in its color at half alpha. ht 0 is the death explosion, ht
        /// 1 is a hit effect at the shot, and ht 999 places an effect halfway between the shot and
        /// TP; any other ht spawns nothing.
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
        /// Each shot is a segment from its position, with length hit_size.X times
        /// LifeTime/LifeTime_def and angle hit_size.Z; P hits it when within radius H.X. Every
        /// touched shot adds get_damage() to the total, and unless H.W is 999 it loses D HP and 10
        /// + D LifeTime, which shortens its segment. Returns 0 when nothing is touched.
        /// </summary>
        public float hit_check_damage_sord(Vector3 P, Vector4 H, float D)
        {
            float damage = 0;
            for (int i = 0; i < gameObjectCount; i++)
            {
                float v = gameObjects[i].hit_size.X  * gameObjects[i].LifeTime / gameObjects[i].LifeTime_def;

                Vector3 O = new Vector3(0, v, 0);//直線の長さ
                O = Vector3.Transform(O, Matrix.CreateRotationZ(gameObjects[i].hit_size.Z));
                Vector3 S = O;//直線ベクトル
                Vector3 E = P - gameObjects[i].Position;//対象とする点の位置ベクトル

                // T is E projected onto S as a fraction of S, and only 0<T<1 counts. Example:
                // S=(0,10,0) and E=(2,4,0) give T=0.4, closest point (0,4,0) and distance squared
                // 4, a hit when H.X > 2. A zero-length S gives NaN, which fails both tests.
                float T = (S.X * E.X + S.Y * E.Y + S.Z * E.Z) / (S.X * S.X + S.Y * S.Y + S.Z * S.Z);
                if (T > 0 && T < 1)
                {
                    Vector3 H1;
                    H1.X = T * S.X;//直線上の最短点との座標動径
                    H1.Y = T * S.Y;
                    H1.Z = T * S.Z;

                    if ((E - H1).LengthSquared() < (H.X) * (H.X))
                    {

                        // H.W of 999 only shows the midpoint effect; any other value hurts the
                        // shot, and values below 100 also trigger hit stop and camera shake.
                        if (H.W != 999.0f)
                        {
                            set_bom(i, 1, P);

                            if (H.W < 100.0f)
                            {
                                all_e.set_hit_stop(new Vector4(0.5f, 0.5f, 2, 0));
                                eye.set_shake(1.20f, 0.8f);
                            }


                            gameObjects[i].LifeTime -= 10 * 1.0f;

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
        /// Live count, the exclusive upper bound for the indexed getters below.
        /// </summary>
        public int get_max()
        {
            return gameObjectCount;
        }

        public Vector3 get_pos(int i)
        {
            Vector3 v = Vector3.Zero;
            // An index above gameObjectCount returns Vector3.Zero without reading the array.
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
                // Lowers HP only; the explosion in UpdateGameObjects depends on HP being below
                // zero when the shot is removed.
                gameObjects[i].add_HP(-D);
            }
        }

        public override void Draw(GameTime gameTime)
        {


            // With an empty pool, the model part Begin/End calls are skipped entirely.
            if (gameObjectCount < 1)
            {
                return;
            }

            DrawGameObjects();
        }

        private void DrawGameObjects()
        {

            // Draws the shots twice: the second pass uses additive destination blending to
            // brighten the first. The blend is then set to InverseSourceAlpha so additive mode
            // does not stay on for later drawing.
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
                    // Grown to the largest MaxInstances seen; never shrunk.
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
                    // A batch holds at most part.MaxInstances shots; 120 live shots with
                    // MaxInstances 50 give batches of 50, 50 and 20. iBase advances inside this
                    // inner loop, which is what moves the outer loop on.
                    for (int i = 0; i < iSize; i++)
                    {
                        this.instanceParam0[i].X = gameObjects[iBase].Position.X;
                        this.instanceParam0[i].Y = gameObjects[iBase].Position.Y;
                        this.instanceParam0[i].Z = gameObjects[iBase].Position.Z;
                        // Drawn size shrinks with remaining LifeTime, matching the shortened hit
                        // segment; Scale 2 at half of LifeTime_def draws at 1.
                        this.instanceParam0[i].W = gameObjects[iBase].Scale * scl * gameObjects[iBase].LifeTime / gameObjects[iBase].LifeTime_def;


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

                    // Pushes the parameter values changed inside the active effect pass to the
                    // device before this batch is drawn.
                    effect.CommitChanges();
                    part.Draw(iSize);
                }

                part.End();
            }
        }


        /// <summary>
        /// Always returns 0, so this check never reports contact with these shots.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {

            return 0;

        }
    }
}
