/*
 * Manages a fixed pool of up to 200 enemy shots that are spawned in fans of three, steered and
 * sped up each frame, tested as rotated line segments against a probe point, and drawn with shader
 * instancing. Live shots fill indices 0 to gameObjectCount-1 of gameObjects, and removal swaps a
 * finished entry with the last live one, so order is not kept and nothing is allocated after
 * LoadContent. UpdateGameObjects, reached through the base Update, moves the shots and retires
 * finished ones. It grants score, an item and an explosion only when HP fell below zero.
 * hit_check_damage_sord returns the summed contact damage of shots touched by the probe, and Draw
 * renders every shot in two passes.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InstancePipeline;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace jalvaNex
{
    class st5_enemy_03_shot : Shot_base_enemy
    {
        public const int InitialGameObjectCount = 200;
        /// <summary>
        /// Live-shot cap checked by set_obj and enforced again at the end of UpdateGameObjects; it
        /// starts at 200 and this class never reassigns it.
        /// </summary>
        private int targetObjectCount = InitialGameObjectCount;

        /// <summary>
        /// Array length of gameObjects is ten slots above the cap, so index gameObjectCount stays
        /// in range even when the pool is full.
        /// </summary>
        protected const int MAX = InitialGameObjectCount + 10;

        EYE_STATE eye;
        Game this_game;
        /// <summary>
        /// Shot pool whose elements are updated in place through the array index and never
        /// allocated one by one.
        /// </summary>
        enemy_02_shot_01_obj[] gameObjects;
        int gameObjectCount;
        Random rnd;

        Model mod;
        InstancedModel instancedModel;
        /// <summary>
        /// Per-batch shader parameter buffers, 50 entries at first and grown to a model part's
        /// MaxInstances when that is larger.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        /// <summary>
        /// Frame counter that is incremented each update and reset to 0 when it passes 100, so it
        /// cycles through 0 to 100.
        /// </summary>
        int ef_timer;
        /// <summary>
        /// Companion component that the constructor creates and registers with the game, and that
        /// is disposed together with this one.
        /// </summary>
        enemy_02_shot_01_effect effect;

        /// <summary>
        /// The seed makes the random spin of spawned shots repeat for the same seed, and the
        /// companion effect gets the same seed; components with a lower DrawOrder than 70 draw
        /// first.
        /// </summary>
        public st5_enemy_03_shot(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            this.eye = E;
            this.all_e = AL;

            rnd = new Random(Random_Seed);


            effect = new enemy_02_shot_01_effect(game, E, AL, Random_Seed);
            game.Components.Add(effect);
            this.DrawOrder = 70;


        }
        /// <summary>
        /// Disposes the companion effect before the base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            effect.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Also allocates the pool, so set_obj must not be called before LoadContent has run; the
        /// shots are drawn from the instanced model.
        /// </summary>
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST2/e03/s1/enemy_03_shot_01");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST2/e03/s1/enemy_03_shot_01_in");
            // Shader instancing is what DrawGameObjectsWithShaderInstancing feeds through the
            // ShaderInstanceParams arrays.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);
            InitializeGameObjects();
        }

        /// <summary>
        /// Resets the pool to empty; a second call discards all live shots.
        /// </summary>
        private void InitializeGameObjects()
        {
            gameObjects = new enemy_02_shot_01_obj[MAX];
            gameObjectCount = 0;
        }

        /// <summary>
        /// Spawns three shots at P, each with r packed into a Vector4 with W = 0, HP scaled by d
        /// and the difficulty, and q * s as the fifth set_obj argument. For h = -1, 0 and 1, q is
        /// (-0.1, 0, 0), (0, 0.125, 0) and (0.1, 0, 0), so the side shots start sideways and the
        /// centre one along Y. Shots beyond the 200 cap are dropped without notice.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 r, float d, float s)
        {
            // P is a value copy, so zeroing Z affects only the spawned shots and not the caller's
            // vector.
            P.Z = 0;

            for (float h = -1; h < 2; h++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 q = new Vector3(0.1f * h, 0.125f - 0.125f * (h * h), 0);
                    Vector4 g = new Vector4(r.X, r.Y, r.Z, 0);
                    // Z spin drawn uniformly from [-0.5, 0.5) and scaled to [-5, 5), one draw per
                    // shot.
                    Vector3 rot = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    rot *= 10;

                    // Runs exactly once; the cap is checked again inside.
                    for (float i = 0; i < 1; i++)
                    {
                        if (gameObjectCount < targetObjectCount)
                        {
                            gameObjects[gameObjectCount++].set_obj(P, 120, 2 + d, 0, q * s, g, rot,
                                new Vector4(1.25f, 0.6f, 0.25f, 1f));


                            // Example: d = 1 and all_e.get_dif() = 2 give 30 + 30 = 60 HP.
                            float hp = 30 * d + all_e.get_dif() * 15;
                            gameObjects[gameObjectCount - 1].set_HP(hp);

                            float dam = 0.85f;
                            gameObjects[gameObjectCount - 1].set_damage(dam);
                            // The hit size derives from the Scale set by set_obj: X = 1.5 * Scale
                            // is the segment length used by hit_check_damage_sord and Y is half of
                            // it. Z starts as r.Z and is overwritten each update with the shot's Z
                            // rotation.
                            float sc = gameObjects[gameObjectCount - 1].Scale;
                            sc *= 1.5f;
                            gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(sc, sc * 0.5f, g.Z, 50150.5f));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Advances every live shot once. i moves on only when the shot survives, because removal
        /// swaps the last live shot into slot i and that shot must still be handled in this pass.
        /// The dt argument is not read.
        /// </summary>
        protected override void UpdateGameObjects(float dt)
        {

            ef_timer++;
            if (ef_timer > 100)
            {
                ef_timer = 0;
            }

            for (int i = 0; i < gameObjectCount; )
            {
                // A false return from the shot's own Update sends it to the removal branch below.
                if (gameObjects[i].Update(1.2f, eye))
                {
                    Vector3 v;
                    v = gameObjects[i].Velocity;

                    // Velocity is rotated about Z by the heading move_roll.Z, in radians, before
                    // being added to Position.
                    v = Vector3.Transform(v, Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));

                    gameObjects[i].Position += v;

                    // X and Y of the model axis spin by RollV each frame, while Z always matches
                    // the heading; all three are normalised by FastMath.NormalizeRotation.
                    gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                    gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(gameObjects[i].move_roll.Z);

                    // all_e.homing works in degrees in tg.Z, so the heading is converted there and
                    // back; outside the homing window the round trip leaves the heading as it was.
                    Vector3 tg = Vector3.Zero;
                    tg.Z = MathHelper.ToDegrees(gameObjects[i].move_roll.Z);

                    // Homing toward all_e.get_jiki_pos() happens only while action_timer is below
                    // 45, with rate argument 1 when all_e.get_hard() returns 1 and 1.2 otherwise.
                    if (gameObjects[i].action_timer < 45)
                    {
                        if (all_e.get_hard() == 1)
                        {
                            tg = all_e.homing(gameObjects[i].Position, tg, all_e.get_jiki_pos(), 1f);
                        }
                        else
                        {
                            tg = all_e.homing(gameObjects[i].Position, tg, all_e.get_jiki_pos(), 1.2f);
                        }

                    }
                    gameObjects[i].move_roll.Z = MathHelper.ToRadians(tg.Z);

                    // Forward speed Y grows by 0.03 per frame up to 2 when get_hard() returns 1,
                    // else up to 1.4. The check comes before the add, so speed can pass the cap by
                    // less than 0.03; for example 1.39 becomes 1.42.
                    if (all_e.get_hard() == 1)
                    {
                        if (gameObjects[i].Velocity.Y < 2)
                        {
                            gameObjects[i].Velocity.Y += 0.03f;
                        }
                    }
                    else
                    {

                        if (gameObjects[i].Velocity.Y < 1.4f)
                        {
                            gameObjects[i].Velocity.Y += 0.03f;
                        }
                    }

                    // Sideways speed decays by 6% per frame, so a side shot's X speed falls to
                    // about half within 11 frames (0.94^11 ≈ 0.506).
                    gameObjects[i].Velocity.X = gameObjects[i].Velocity.X * 0.94f;

                    // Keeps the collision segment aligned with the drawn rotation.
                    gameObjects[i].hit_size.Z = gameObjects[i].RotateAxis.Z;

                    i++;
                }
                else
                {
                    // Only a shot whose HP is strictly below zero pays out explosion, item, 150
                    // score and sound; a shot at exactly 0 HP or ending for another reason is
                    // removed silently.
                    if (gameObjects[i].HP < 0)
                    {
                        this.set_bom(i, 0, Vector3.Zero);

                        this.all_e.item.set_obj(gameObjects[i].Position, 1,
                        gameObjects[i].color * 2, 0.5f * gameObjects[i].Scale, 0.6f, 120);

                        this.all_e.add_score(150);

                        this.all_e.se.play_se_bom(4);
                    }
                    // No i++ here, so the shot swapped into slot i is checked next.
                    this.void_obj(i);
                }
            }

            // Clamps the live count to targetObjectCount, dropping any shots above it.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        /// <summary>
        /// Removes shot i in constant time by swapping it with the last live shot and shrinking the
        /// count, which keeps the retired entry past the live range for the next set_obj to reuse.
        /// Example: with count 5, removing 1 moves shot 4 into slot 1 and count becomes 4.
        /// </summary>
        private void void_obj(int i)
        {
            enemy_02_shot_01_obj tt = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = tt;
        }

        /// <summary>
        /// Spawns effects at shot i in its colour with alpha 0.5. ht 0 is used on HP death and ht 1
        /// on a normal hit, where it adds a bom_ef_3 burst. ht 999 places the effect at the
        /// midpoint between the shot and TP, and any other ht spawns nothing. Example: shot at
        /// (0,0,0) and TP (4,2,0) give NP (2,1,0).
        /// </summary>
        private void set_bom(int i, int ht, Vector3 TP)
        {
            Vector4 NC = gameObjects[i].color;
            NC.W = 0.5f;

            if (ht == 0)
            {
                this.all_e.bom_ef.set_obj(gameObjects[i].Position, 2, 1, NC);
            }
            if (ht == 1)
            {
                this.all_e.bom_ef.set_obj(gameObjects[i].Position, 2, 2, NC);
                this.all_e.bom_ef_3.set_obj(gameObjects[i].Position, 15, 3, -0.12f, gameObjects[i].color * 1.5f);
            }
            if (ht == 999)
            {
                Vector3 NP = TP - gameObjects[i].Position;
                NP = NP * 0.5f + gameObjects[i].Position;

                this.all_e.bom_ef_2.set_obj_2(NP, 1, 15, new Vector2(1f, 1f), 0.1f, 0.05f, 0.8f, -0.02f, NC);

            }
        }

        /// <summary>
        /// Tests the probe point P with radius H.X against every shot. Each shot is treated as a
        /// segment from its Position along angle hit_size.Z, and its length hit_size.X shrinks in
        /// proportion to LifeTime / LifeTime_def. H.W of 999 only spawns a midpoint effect and
        /// leaves the shot alive. Any other H.W costs the shot 10 LifeTime and D HP and removes it.
        /// Returns the summed get_damage of touched shots, or 0 if that sum is not positive.
        /// </summary>
        public float hit_check_damage_sord(Vector3 P, Vector4 H, float D)
        {
            float damage = 0;

            for (int i = 0; i < gameObjectCount; i++)
            {
                float len = gameObjects[i].hit_size.X * gameObjects[i].LifeTime / gameObjects[i].LifeTime_def;
                Vector3 sv = new Vector3(0, len, 0);
                sv = Vector3.Transform(sv, Matrix.CreateRotationZ(gameObjects[i].hit_size.Z));

                Vector3 ss = sv;

                Vector3 bb = P - gameObjects[i].Position;

                // k is the projection of P onto the segment as a fraction of its length. Example:
                // segment (0, 1.5, 0) and offset bb (0.2, 0.75, 0) give k = 1.125 / 2.25 = 0.5, a
                // foot point of (0, 0.75, 0) and a squared distance of 0.04. A zero-length segment
                // makes k NaN or infinite, which fails the range test.
                float k = (ss.X * bb.X + ss.Y * bb.Y + ss.Z * bb.Z) / (ss.X * ss.X + ss.Y * ss.Y + ss.Z * ss.Z);

                //線の中に交点があったら・・・
                if (k > 0 && k < 1)
                {
                    Vector3 x;
                    x.X = k * ss.X;
                    x.Y = k * ss.Y;
                    x.Z = k * ss.Z;

                    // Squared distance from the segment to P, compared with H.X squared plus a
                    // fixed 0.5.
                    if ((bb - x).LengthSquared() < H.X * H.X + 0.5f)
                    {
                        if (H.W != 999)
                        {
                            set_bom(i, 1, P);
                            // Camera shake only when H.W is below 100.
                            if (H.W < 100)
                            {
                                this.eye.set_shake(0.5f, 0.8f);
                            }
                            gameObjects[i].LifeTime -= 10;
                            gameObjects[i].HP -= D;
                        }
                        else
                        {
                            set_bom(i, 999, P);
                        }

                        // Damage is read before void_obj because removal moves another shot into
                        // slot i, and i-- then revisits that slot. A shot removed here never
                        // reaches the HP check in UpdateGameObjects, so it yields no score or
                        // item.
                        damage += gameObjects[i].get_damage();
                        if (H.W != 999)
                        {
                            void_obj(i);
                            i--;
                        }
                    }
                }
            }
            // A sum of zero or below returns 0.
            if (damage > 0)
            {
                return damage;
            }
            return 0;
        }

        /// <summary>
        /// Number of live shots, which is the exclusive bound for index-based callers of the
        /// getters below.
        /// </summary>
        public int get_max()
        {
            return gameObjectCount;
        }

        /// <summary>
        /// Indices above gameObjectCount return Vector3.Zero, and the getters below follow the same
        /// bound with zero results.
        /// </summary>
        public Vector3 get_pos(int i)
        {
            Vector3 p = Vector3.Zero;
            if (i <= gameObjectCount)
            {
                p = gameObjects[i].Position;
            }
            return p;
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
        /// Lowers the shot's HP by D through add_HP. Removal and rewards wait until
        /// UpdateGameObjects sees the shot end with HP below zero.
        /// </summary>
        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                gameObjects[i].add_HP(-D);
            }
        }

        /// <summary>
        /// Skips all drawing while no shot is live.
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
        /// Draws every shot twice. The first pass is at 0.8 scale with the current destination
        /// blend, and the second at full scale with destination blend One. Destination blend is
        /// then set back to InverseSourceAlpha for components drawn later.
        /// </summary>
        private void DrawGameObjects()
        {
            DrawGameObjectsWithShaderInstancing(0.8f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1);
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        /// <summary>
        /// For each model part, uploads per-shot parameters in batches of at most MaxInstances and
        /// draws each batch. Example: 130 shots with MaxInstances 50 draw as 50, 50 and 30. The
        /// arrays are uploaded whole, and entries past count keep earlier values that Draw(count)
        /// does not use.
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            for (int k = 0; k < instancedModel.ModelParts.Count; k++)
            {
                InstancedModelPart instancedModelPart = instancedModel.ModelParts[k];
                // The three buffers grow together so each can hold a full batch.
                if (instanceParam0.Length < instancedModelPart.MaxInstances)
                {
                    instanceParam0 = new Vector4[instancedModelPart.MaxInstances];
                    instanceParam1 = new Vector4[instancedModelPart.MaxInstances];
                    instanceParam2 = new Vector4[instancedModelPart.MaxInstances];
                }

                Effect e = instancedModelPart.Effect;
                instancedModelPart.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                for (int i = 0; i < gameObjectCount; )
                {
                    int count = Math.Min(gameObjectCount - i, instancedModelPart.MaxInstances);

                    for (int j = 0; j < count; )
                    {
                        // Params0 holds position and drawn size, which shrinks with LifeTime /
                        // LifeTime_def like the collision segment. Params1 holds RotateAxis and
                        // Rotation, and Params2 the RGBA colour.
                        instanceParam0[j].X = gameObjects[i].Position.X;
                        instanceParam0[j].Y = gameObjects[i].Position.Y;
                        instanceParam0[j].Z = gameObjects[i].Position.Z;
                        instanceParam0[j].W = gameObjects[i].Scale * scl * gameObjects[i].LifeTime / gameObjects[i].LifeTime_def;

                        instanceParam1[j].X = gameObjects[i].RotateAxis.X;
                        instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
                        instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
                        instanceParam1[j].W = gameObjects[i].Rotation;

                        instanceParam2[j].X = gameObjects[i].color.X;
                        instanceParam2[j].Y = gameObjects[i].color.Y;
                        instanceParam2[j].Z = gameObjects[i].color.Z;
                        instanceParam2[j].W = gameObjects[i].color.W;

                        // j indexes the batch and i the pool; both advance together, so the outer
                        // loop resumes where the batch ended.
                        j++;
                        i++;
                    }

                    e.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    e.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    e.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    e.CommitChanges();

                    instancedModelPart.Draw(count);
                }

                instancedModelPart.End();
            }
        }

        /// <summary>
        /// Returns 0 for every input here; derived classes can override it.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }
    }
}
