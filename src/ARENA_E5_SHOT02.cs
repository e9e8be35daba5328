/*
 * Runs a pool of up to 20 homing enemy projectiles that move through timed phases: a short drift
 * while picking a scattered aim point around the stored target, homing with a pull into an orbit
 * around the player position, steady homing toward the exact target while firing secondary shots,
 * then a slide into the player position. set_obj spawns objects, UpdateGameObjects advances them
 * and removes dead ones by swapping with the last live slot, and hit_check_damage applies incoming
 * hits. The positions given to set_target_pos and set_jiki_pos are stored and later read by
 * spawning, homing and the final approach. Removal picks either a small burst or a scored
 * explosion, and Draw renders the live pool with hardware instancing.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using InstancePipeline;

namespace jalvaNex
{
    /// <summary>
    /// all_e is inherited from Shot_base_enemy; the constructor sets it before any spawn or hit
    /// check reads it.
    /// </summary>
    class ARENA_E5_SHOT02 : Shot_base_enemy
    {
        /// <summary>
        /// Spawn cap: set_obj refuses new objects once this many are live, and the live count is
        /// clamped back to it after updates and hit checks.
        /// </summary>
        public const int InitialGameObjectCount = 20;
        /// <summary>
        /// Size of the pool array; slots past the live count hold removed objects that set_obj
        /// overwrites on the next spawn.
        /// </summary>
        protected const int MAX = 30;

        private EYE_STATE eye = null;

        private Game this_game;

        /// <summary>
        /// Live objects occupy indices 0 to gameObjectCount-1, and the swap removals keep that
        /// range packed.
        /// </summary>
        private A02_shot_02_obj[] gameObjects;
        private int gameObjectCount = 0;
        private int targetObjectCount = InitialGameObjectCount;

        private System.Random rnd;

        private Microsoft.Xna.Framework.Graphics.Model mod;
        private InstancedModel instancedModel;

        /// <summary>
        /// Per-instance shader parameters; the draw loop grows them when a model part allows more
        /// instances than their length.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];

        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        private jiki_shot_01_effect effect;

        /// <summary>
        /// A negative value suppresses the item drop and score when an object is destroyed.
        /// </summary>
        private float limit_timer = 0;

        public ARENA_E5_SHOT02_SHOT shot;

        /// <summary>
        /// target_pos is the aim point read by set_obj and the homing phases; jiki_pos is the point
        /// objects orbit and finally slide into.
        /// </summary>
        Vector3 target_pos = Vector3.Zero;
        Vector3 jiki_pos = Vector3.Zero;
        /// <summary>
        /// Creates the trail effect and secondary shot components and registers them so the game
        /// updates and draws them alongside this one; all three use the same seed.
        /// </summary>
        public ARENA_E5_SHOT02(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;

            all_e = AL;

            rnd = new System.Random(Random_Seed);

            effect = new jiki_shot_01_effect(game, E, AL, Random_Seed);
            game.Components.Add(effect);

            shot = new ARENA_E5_SHOT02_SHOT(game, E, AL, Random_Seed);
            game.Components.Add(shot);

            this.DrawOrder = 65;
        }

        /// <summary>
        /// Disposes the two child components before the base.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            effect.Dispose();
            shot.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Loads the model and its instanced form, then allocates the pool; set_obj has no array to
        /// write into before this runs.
        /// </summary>
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Microsoft.Xna.Framework.Graphics.Model>("MODEL/ARENA/05/s03/ARENA5_shot_03");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ARENA/05/s03/ARENA5_shot_03_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.HardwareInstancing, null);

            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            gameObjects = new A02_shot_02_obj[MAX];
            gameObjectCount = 0;
        }

        /// <summary>
        /// Spawns one object at P with Z forced to 0, or does nothing when 20 are already live.
        /// rnd.Next(-1, 2) yields -1, 0 or 1, so the lateral offset is -0.5, 0 or 0.5; the Y speed
        /// term lies in [-7.5, 7.5) and the last argument in -10..9.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 R)
        {
            P.Z = 0;

            if (gameObjectCount < targetObjectCount)
            {
                Vector3 t = new Vector3(rnd.Next(-1, 2) * 0.5f, 0, 0);
                // The X rotation is shifted 90 degrees from the caller's angle.
                Vector4 ro = new Vector4(R.X + 90, R.Y, R.Z, 0);

                Vector3 sp = Vector3.Zero; ;
                sp.Y = ((float)rnd.NextDouble() - 0.5f) * 15;

                Vector4 col = new Vector4(2.0f, 0.1f, 1f, 1);
                col.W = 1;
                gameObjects[gameObjectCount++].set_obj(P, 1200, 2.5f, 3f, t, ro,sp , col, rnd.Next(-10,10));

                // gameObjectCount - 1 is the slot just filled through the post-increment above.
                gameObjects[gameObjectCount - 1].set_HP(6000);
                gameObjects[gameObjectCount - 1].set_damage(1);
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(3f, 0, 0, 10550.5f));


                // Stores the current target id with target_pos; the id mod 8 later sets the phase
                // of the firing sweep.
                int target_id = all_e.target.get_ID();
                gameObjects[gameObjectCount - 1].set_target(target_id, target_pos);
            }
        }

        public void set_target_pos(Vector3 P)
        {
            target_pos = P;
        }

        public void set_jiki_pos(Vector3 P)
        {
            jiki_pos = P;
        }

        /// <summary>
        /// Pulls object i 20% of the way toward an anchor 15 units from jiki_pos, at an angle of
        /// LifeTime*1.5 degrees. Example: LifeTime 60 rotates (0,15,0) by 90 degrees to (-15,0,0),
        /// and an object 10 units from that anchor ends 8 units from it.
        /// </summary>
        private void roll_update(int i)
        {
            Vector3 t = new Vector3(0, 15, 0);
            t = Vector3.Transform(t, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].LifeTime * 1.5f)));
            gameObjects[i].Position -= (t + jiki_pos);
            gameObjects[i].Position *= 0.8f;
            gameObjects[i].Position += (t + jiki_pos);
        }
        /// <summary>
        /// Advances every live object and removes dead ones. i advances only when the object
        /// survives, because removal moves the last live object into slot i, and that object still
        /// needs its update this frame.
        /// </summary>
        protected override void UpdateGameObjects(float dt)
        {
            int i = 0;
            while (i < gameObjectCount)
            {
                if (gameObjects[i].Update_mini(5, eye))
                {
                    // Decays the hit flash that hit_check_damage sets to 1; the last draw part
                    // reads this value.
                    gameObjects[i].RollV.X *= 0.97f;

                    // Phase bounds on action_timer: 0-30 drift, 30-70 scattered homing, 70-180
                    // direct homing with firing, and the approach after 180. The comparisons are
                    // strict, so at exactly 30, 70 and 180 no phase code runs.
                    float A0 = 30;
                    float A1 = A0 + 40;
                    float A2 = A1 + 110;

                    if (gameObjects[i].action_timer > 0 && gameObjects[i].action_timer < A0)
                    {
                        // Drifts 0.2 units per frame along heading move_roll.Z and picks a new aim
                        // point each frame, 7 to 9 units from target_pos in a random direction;
                        // the last pick carries into the next phase.
                        Vector3 t = new Vector3(0, 0.2f, 0);
                        t = Vector3.Transform(t, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));
                        gameObjects[i].Position += t;

                        Vector3 t2 = new Vector3(0, 7, 0);
                        t2.Y += rnd.Next(0, 3);
                        t2 = Vector3.Transform(t2, Matrix.CreateRotationZ(MathHelper.ToRadians(rnd.Next(-180,180))));
                        gameObjects[i].set_target_pos(target_pos + t2);
                    }

                    if (gameObjects[i].action_timer > A0 && gameObjects[i].action_timer < A1)
                    {
                        // Ten homing steps of strength 2 per frame turn the heading hard toward
                        // the scattered aim point, while roll_update draws the object toward its
                        // orbit around jiki_pos.
                        gameObjects[i].RotateAxis.X *= 0.9f;

                        for (int p = 0; p < 10; p++)
                        {
                            gameObjects[i].move_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].move_roll, gameObjects[i].target_pos, 2);
                        }

                        roll_update(i);

                        gameObjects[i].Velocity *= 0.99f;
                    }

                    if (gameObjects[i].action_timer > A1 && gameObjects[i].action_timer < A2)
                    {
                        // Aims at the exact target and turns more gently, with two steps of
                        // strength 1.
                        gameObjects[i].set_target_pos(target_pos);

                        for (int p = 0; p < 2; p++)                        {
                            gameObjects[i].move_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].move_roll, gameObjects[i].target_pos, 1);
                        }

                        // Fires at timer values above 120 that are multiples of 10, which gives
                        // 130 through 170. The added Z angle swings ±15 degrees with LifeTime*2
                        // and is offset by (target_id % 8)*45 degrees, so objects with different
                        // ids sweep out of step.
                        if (gameObjects[i].action_timer > A1 + 50 && (gameObjects[i].action_timer % 10) == 0)
                        {
                            Vector3 S = new Vector3(0, 0, 15 * (float)Math.Sin(MathHelper.ToRadians(gameObjects[i].LifeTime* 2 - gameObjects[i].target_id % 8 * 45)));
                            shot.set_obj(gameObjects[i].Position,  new Vector3(0, 0, gameObjects[i].move_roll.Z) + S);
                        }

                        roll_update(i);
                    }

                    if (gameObjects[i].action_timer > A2)
                    {
                        // Exactly one frame after A2: if scall_vect has loops left, one is used
                        // and the timer jumps back to 30, which replays homing and firing;
                        // otherwise nothing happens this frame and the approach starts on the
                        // next.
                        if (gameObjects[i].action_timer == A2 + 1)
                        {
                            if (gameObjects[i].scall_vect > 0)
                            {
                                gameObjects[i].scall_vect --;
                                gameObjects[i].action_timer = A0;
                            }

                        }
                        else
                        {
                            // Slides toward jiki_pos at a speed that ramps from 0 to 2 units per
                            // frame over 100 frames; for example, timer 230 gives t = 50 and a
                            // step of 1 unit.
                            float t = gameObjects[i].action_timer - A2;
                            if (t > 100) t = 100;
                            Vector3 t2 = gameObjects[i].Position - jiki_pos;
                            t2.Normalize();
                            gameObjects[i].Position -= t2 * t / 100 * 2;

                            // Coming within 2.1 units sets the HP -999 marker, which the removal
                            // branch treats as arrival: a small burst with no score or item.
                            if ((gameObjects[i].Position - jiki_pos).Length() < 2.1f)
                            {
                                gameObjects[i].HP = -999;
                            }
                        }
                    }

                    // From timer 5 on, drops a trail particle 1 unit behind the object along its
                    // heading.
                    if (gameObjects[i].action_timer >= 5)
                    {
                        Vector3 t2 = new Vector3(0, -1, 0);
                        t2 = Vector3.Transform(t2, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));

                        effect.set_obj(25, gameObjects[i].Position + t2, 1.2f, 0.05f,
                            new Vector4(1.5f, 0.5f, 0.25f, 1));
                    }

                    i++;
                }
                else
                {
                    // Only objects with negative HP or spent lifetime produce an effect; other
                    // removed objects vanish without one.
                    if ((gameObjects[i].HP < 0) || (gameObjects[i].LifeTime <= 0))
                    {
                        if (gameObjects[i].HP == -999)
                        {
                            set_bom(i, 0);
                        }
                        else
                        {
                            // The item and 20 points are granted only while limit_timer is
                            // non-negative; the large explosion and its sound play either way.
                            if (limit_timer >= 0)
                            {
                                all_e.item.set_obj(gameObjects[i].Position, MAX, gameObjects[i].color * 2.5f, 0.8f * gameObjects[i].Scale, 0.6f, 120);
                                all_e.add_score(20);
                            }

                            set_bom(i, 1);

                            all_e.se.play_se_bom(3);
                            
                        }
                    }
                    void_obj(i);
                }
            }

            // Clamps the live count down to the cap.
            if (targetObjectCount < gameObjectCount) gameObjectCount = targetObjectCount;
        }

        /// <summary>
        /// Swap-removes slot i: the last live object moves into i, and the removed one is parked
        /// just past the new count.
        /// </summary>
        private void void_obj(int i)
        {
            A02_shot_02_obj temp = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = temp;
        }

        /// <summary>
        /// Sets every live object's HP to -1, which differs from the -999 arrival marker, so
        /// removal takes the explosion path; it also clears the secondary shots.
        /// </summary>
        public void void_shot()
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                gameObjects[i].HP = -1;
            }

            shot.void_shot();
        }

        /// <summary>
        /// Returns the position of the live object farthest from P, or Vector3.Zero when none are
        /// live; dist starts at 0, so any object not exactly at P can win.
        /// </summary>
        public Vector3 get_F_pos(Vector3 P)
        {
            Vector3 ans = Vector3.Zero;

            float dist = 0;

            for (int i = 0; i < gameObjectCount; i++)
            {
                Vector3 T = P - gameObjects[i].Position;

                if (T.Length() > dist)
                {
                    dist = (P - gameObjects[i].Position).Length();
                    ans = gameObjects[i].Position;
                }
            }

            return ans;
        }

        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
        }

        /// <summary>
        /// Type 1 gives a large burst in the object's color made opaque, plus four light streaks 90
        /// degrees apart, rotated together by a random 0-180 degrees, each sized 3.6 to 5.4 with a
        /// shrink argument of -5% of that size. Any other type gives a small burst at half alpha.
        /// </summary>
        private void set_bom(int i, int type)
        {
            if (type == 1)
            {
                Vector4 col0 = gameObjects[i].color;

                col0.W = 1;

                all_e.bom_ef_2_enemy.set_obj_3(gameObjects[i].Position, 8, 1.1f, 3f, 1.8f, col0);

                float t = 4;

                float rand_rt = (float)rnd.NextDouble() * 180;

                for (float r = 0; r < t; r++)
                {
                    float s = (3 + (float)rnd.NextDouble() * 1.5f) * 1.2f;

                    all_e.light_01.set_obj(gameObjects[i].Position, 15, new Vector3(0.0f, 0.35f, 0), new Vector3(0, 0, 360 / t * r + rand_rt),
                        Vector3.Zero, s, -s * 0.05f, col0);
                }
            }
            else
            {
                Vector4 col2 = gameObjects[i].color;

                col2.W = 0.5f;
                all_e.bom_ef.set_obj(gameObjects[i].Position, 2, 0, col2);
            }
        }

        /// <summary>
        /// Returns the total contact damage from the secondary shots and this pool for a probe at P
        /// with radius H.X, and applies D to any objects it touches. An object counts as hit when
        /// both the squared Z gap and the squared XY distance are below its hit range plus H.X
        /// squared. When H.W is not 999, the object also loses D*10 HP, its damage is added a
        /// second time and a small flash plays.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            float damage = 0.0f;
            damage += shot.hit_check_damage(P, H, D);
            if (gameObjectCount == 0) return damage;

            for (int i = 0; i < gameObjectCount; i++)
            {
                float t = P.Z - gameObjects[i].Position.Z;
                // A quick rejection on the Z gap before the XY test.
                if (t * t > gameObjects[i].get_hit_range() + H.X * H.X) continue;

                Vector3 t1 = gameObjects[i].Position - P;
                Vector2 t2 = new Vector2(t1.X, t1.Y);
                if (t2.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                {
                    damage += gameObjects[i].get_damage();

                    all_e.get_hit_type(0, H.W);

                    if (H.W != 999)
                    {
                        gameObjects[i].add_HP(-D * 10);
                        damage += gameObjects[i].get_damage();

                        float t3 = (float)rnd.NextDouble() * 180;
                        float rand_size = (1 + (float)rnd.NextDouble() * 0.4f) * 6;

                        all_e.light_01.set_obj(gameObjects[i].Position, 3, new Vector3(0.0f, 0.35f, 0), new Vector3(0, 0, t3),
                        Vector3.Zero, rand_size, -rand_size * 0.05f, new Vector4(1.0f, 0.1f, 1f, 1));
                    }

                    // Sets the hit flash to full on any contact; UpdateGameObjects decays it
                    // afterwards.
                    gameObjects[i].RollV.X = 1f;
                }
            }

            if (targetObjectCount < gameObjectCount) gameObjectCount = targetObjectCount;

            // Returns 0 for any total that is not above zero.
            if (damage > 0)
            {
                return damage;
            }

            return 0;
        }

        /// <summary>
        /// Returns the live count, which bounds the indices used by the accessors below.
        /// </summary>
        public int get_max()
        {
            return gameObjectCount;
        }

        /// <summary>
        /// Returns slot i's position, or Vector3.Zero when i is greater than the live count.
        /// </summary>
        public Vector3 get_pos(int i)
        {
            Vector3 ans = Vector3.Zero;
            if (i <= gameObjectCount)
                ans = gameObjects[i].Position;
            return ans;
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
        /// Subtracts D from HP directly, without the *10 used in hit_check_damage.
        /// </summary>
        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                gameObjects[i].add_HP(-D);
            }
        }


        /// <summary>
        /// Skips drawing when no objects are live; sets additive blending around the draw and
        /// leaves InverseSourceAlpha set afterwards.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1) return;

            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjects();
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }
        private void DrawGameObjects()
        {
            DrawGameObjectsWithShaderInstancing( 1.0f);
        }
        /// <summary>
        /// Draws each model part over all live objects in batches of at most part.MaxInstances; for
        /// example, 45 objects with MaxInstances 20 would give batches of 20, 20 and 5. tec_num_ is
        /// the part's index: parts 1, 2 and 4 blend additively and the rest with
        /// InverseSourceAlpha. The blend in effect on entry is restored at the end.
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            Blend bl = GraphicsDevice.RenderState.DestinationBlend;

            int tec_num_ = 0;
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                if (instanceParam0.Length < part.MaxInstances) { instanceParam0 = new Vector4[part.MaxInstances]; }
                if (instanceParam1.Length < part.MaxInstances) { instanceParam1 = new Vector4[part.MaxInstances]; }
                if (instanceParam2.Length < part.MaxInstances) { instanceParam2 = new Vector4[part.MaxInstances]; }

                Effect effect = part.Effect;

                if (tec_num_ == 1 || tec_num_ == 2 || tec_num_ == 4)
                {
                    GraphicsDevice.RenderState.DestinationBlend = Blend.One;
                }
                else
                {
                    GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
                }

                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                int i = 0;

                while (i < gameObjectCount)
                {
                    // Each batch refills slots 0 to count-1; the whole arrays are uploaded, but
                    // only count instances are drawn.
                    int count = Math.Min(gameObjectCount - i, part.MaxInstances);
                    for (int k = 0; k < count; ++k)
                    {
                        instanceParam0[k].X = gameObjects[i].Position.X;
                        instanceParam0[k].Y = gameObjects[i].Position.Y;
                        instanceParam0[k].Z = gameObjects[i].Position.Z;
                        instanceParam0[k].W = gameObjects[i].Scale * scl;

                        instanceParam1[k].X = 0;
                        instanceParam1[k].Y = gameObjects[i].RotateAxis.Y;

                        // Part 3 takes its spin from RotateAxis.Z; the other parts spin with
                        // action_timer read as degrees.
                        if (tec_num_ == 3)
                        {
                            instanceParam1[k].Z = gameObjects[i].RotateAxis.Z;
                        }
                        else
                        {
                            float t = MathHelper.ToRadians(gameObjects[i].action_timer);
                            instanceParam1[k].Z = t;
                        }

                        instanceParam1[k].W = gameObjects[i].Rotation;

                        instanceParam2[k].X = 1f;
                        instanceParam2[k].Y = 1f;
                        instanceParam2[k].Z = 1f;
                        instanceParam2[k].W = 1f;

                        // Part 4 receives the hit flash as its fourth parameter; the other parts
                        // receive 1.
                        if (tec_num_ == 4)
                        {
                            instanceParam2[k].W = gameObjects[i].RollV.X;
                        }
                        ++i;
                    }

                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);

                    effect.CommitChanges();

                    part.Draw(count);
                }

                part.End();

                tec_num_++;
            }

            GraphicsDevice.RenderState.DestinationBlend = bl;
        }

        /// <summary>
        /// Always returns 0; collision damage is computed by hit_check_damage.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;

        }
    }
}
