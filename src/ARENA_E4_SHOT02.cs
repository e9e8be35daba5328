/*
 * Keeps a pool of enemy shots in a fixed array, where the first gameObjectCount slots are live and
 * removed shots are swapped to the end so their slots can be reused. set_obj spawns a shot at a
 * flattened position aimed at the current target_pos, so callers set the target before spawning.
 * UpdateGameObjects moves each shot through three phases keyed on its action_timer: drifting with
 * a jittered aim point, then damping and steering, then homing on target_pos while leaving trail
 * particles in the companion effect component. Shots with HP below zero or no lifetime left
 * explode, and award an item and score while limit_timer is non-negative. hit_check_damage tests a
 * circle against every live shot, and Draw batches live shots into hardware-instanced draw calls.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using InstancePipeline;


namespace jalvaNex
{
    class ARENA_E4_SHOT02 : Shot_base_enemy
    {
        /// <summary>
        /// Seeds targetObjectCount, so set_obj accepts at most 50 live shots even though MAX sizes
        /// the array to 60 slots.
        /// </summary>
        public const int InitialGameObjectCount = 50;
        protected const int MAX = 60;


        /// <summary>
        /// Camera state, passed to every shot's Update and used for the draw matrices and for
        /// screen shake on hits.
        /// </summary>
        EYE_STATE eye;
        Game this_game;

        /// <summary>
        /// Only indices below gameObjectCount are live; entries past it are old shots kept for
        /// reuse by set_obj.
        /// </summary>
        A02_shot_02_obj[] gameObjects;
        int gameObjectCount;

        /// <summary>
        /// Spawn cap checked by set_obj; the live count is also clamped back to it after updates
        /// and hit checks.
        /// </summary>
        int targetObjectCount = InitialGameObjectCount;
        System.Random rnd;

        // the model we will draw to create our abostract
        Model mod;
        InstancedModel instancedModel;

        //parameters for each instances
        Vector4[] instanceParam0 = new Vector4[InitialGameObjectCount];
        /// <summary>
        /// Per-instance shader data, sized to 50 at first and regrown in the draw loop to any model
        /// part's MaxInstances that is larger.
        /// </summary>
        Vector4[] instanceParam1 = new Vector4[InitialGameObjectCount];
        Vector4[] instanceParam2 = new Vector4[InitialGameObjectCount];
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        /// <summary>
        /// Companion particle component that receives the shot trails; it is added to
        /// game.Components in the constructor and disposed together with this component.
        /// </summary>
        jiki_shot_01_effect_enemy effect;


        /// <summary>
        /// Steering goal set through set_target_pos; shots copy it when spawned and home on it in
        /// the later phases.
        /// </summary>
        Vector3 target_pos = Vector3.Zero;
        Vector3 jiki_pos = Vector3.Zero;

        /// <summary>
        /// Item drops and score from destroyed shots are only given while this value is zero or
        /// above.
        /// </summary>
        float limit_timer;
        /// <summary>
        /// Seeding rnd with Random_Seed makes spread, jitter and light angles repeat for the same
        /// seed; the trail effect gets the same seed.
        /// </summary>
        public ARENA_E4_SHOT02(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {

            this_game = game;
            eye = E;
            // all_e supplies the target ID, homing math, items, score, sound and explosion effects
            // used throughout this class.
            all_e = AL;
            // 乱数生成器を初期化（先で定義。初期化方法は任意。
            rnd = new System.Random(Random_Seed);

            effect = new jiki_shot_01_effect_enemy(game, E, AL, Random_Seed);
            game.Components.Add(effect);


            // Higher DrawOrder values draw later among the game's drawable components.
            DrawOrder = 65;
        }
        protected override void Dispose(bool disposing)
        {
            effect.Dispose();
            base.Dispose(disposing);
        }

        // abstractェ、´、首モデルをロードし、初期化する。
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/jiki/jiki_pod_08_shot");

            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/jiki_pod_08_shot_in");
            // The draw path relies on the hardware instancing technique selected here.
            instancedModel.SetInstancingTechnique(InstancingTechnique.HardwareInstancing, null);
            // The shot array is allocated here, so set_obj must not be called before LoadContent
            // has run.
            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {

            gameObjects = new A02_shot_02_obj[MAX];
            gameObjectCount = 0;
        }

        /// <summary>
        /// Spawns one shot, or does nothing once 50 are live. Example: rnd.Next(-2, 3) yields -2 to
        /// 2, so the start velocity X is one of -0.2, -0.1, 0, 0.1 or 0.2 and Y is -0.1; the X
        /// rotation is R.X + 90; the spin about Y falls in [-7.5, 7.5). Each shot starts with
        /// lifetime 1200, scale 3.5, 2000 HP and 20 damage, and is locked to the current target ID
        /// and target_pos.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 R)
        {
            // Z is forced to 0 because movement and hit tests work only in the XY plane.
            P.Z = 0;
            if (gameObjectCount < targetObjectCount)
            {
                Vector3 v = new Vector3(rnd.Next(-2, 3) * 0.1f, -0.1f, 0);
                Vector4 rs = new Vector4(R.X + 90, R.Y, R.Z, 0);
                Vector3 ra = Vector3.Zero;
                ra.Y = ((float)rnd.NextDouble() - 0.5f) * 15;

                Vector4 c = new Vector4(1.5f, 0.5f, 0.1f, 1.0f);
                c.W = 1.0f;
                gameObjects[gameObjectCount++].set_obj(P, 1200, 3.5f, 0.0f, v, rs, ra, c, rnd.Next(-10, 10));
                gameObjects[gameObjectCount - 1].set_HP(2000);
                gameObjects[gameObjectCount - 1].set_damage(20);
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(2, 0, 0, 10570.9f));
                int i = all_e.target.get_ID();
                gameObjects[gameObjectCount - 1].set_target(i, target_pos);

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
        /// The index only advances for surviving shots, because void_obj moves the last live shot
        /// into slot i, and that shot must still be updated in this pass. Each shot's Update gets a
        /// fixed 2.5 rather than dt.
        /// </summary>
        protected override void UpdateGameObjects(float dt)
        {
            // updating the position and rotation of each game object has very
            // basic logic

            // go over all of the game objects, and removing the ones that are 
            // no longer alive (like 2112, when their LifeTime is up.
            for (int i = 0; i < gameObjectCount; )
            {

                if (gameObjects[i].Update(2.5f, eye))
                {

                    // The phase borders are 30 and 90 (30 + 20 + 40). A timer of exactly 30 falls
                    // in no movement phase, and a timer of exactly 90 only emits a trail.
                    float destroyerBorder = 30;
                    float doBorder = destroyerBorder + 20 + 40;
                    // First phase: the shot moves along its velocity rotated by its heading, and
                    // its own aim point is re-randomised each frame around target_pos.
                    if (gameObjects[i].action_timer > 0 && gameObjects[i].action_timer < destroyerBorder)
                    {
                        Vector3 v = gameObjects[i].Velocity;
                        v = Vector3.Transform(v, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));
                        gameObjects[i].Position += v;


                        Vector3 PrT = target_pos;
                        Vector3 PrI = new Vector3(0, 7, 0);

                        // The offset length is 7 to 9 (Next(0, 3) gives 0 to 2), turned by a
                        // random angle from -180 to 179 degrees so shots spread around the target.
                        PrI.Y += rnd.Next(0, 3);

                        PrI = Vector3.Transform(PrI, Matrix.CreateRotationZ(MathHelper.ToRadians(rnd.Next(-180, 180))));

                        gameObjects[i].set_target_pos(PrT + PrI);

                    }
                    // Second phase: the roll axis decays 10% per frame and three homing steps at
                    // rate 1 turn the heading toward target_pos. The Y velocity eases toward 0.05:
                    // a Y of -0.1 becomes (-0.15 × 0.98) + 0.05 = -0.097.
                    if (gameObjects[i].action_timer > destroyerBorder && gameObjects[i].action_timer < doBorder)
                    {
                        gameObjects[i].RotateAxis.X *= 0.9f;
                        for (int bb = 0; bb < 3; bb++)
                        {
                            gameObjects[i].move_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].move_roll, target_pos, 1);
                        }
                        Vector3 v = gameObjects[i].Velocity;
                        v = Vector3.Transform(v, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));
                        gameObjects[i].Velocity.X *= 0.995f;

                        gameObjects[i].Velocity.Y -= 0.05f;
                        gameObjects[i].Velocity.Y *= 0.98f;
                        gameObjects[i].Velocity.Y += 0.05f;

                    }

                    // Third phase: the shot follows the live target_pos with two homing steps at
                    // rate 0.65 and moves. Y velocity eases toward 1.5 by 3% per frame: -0.1
                    // becomes (-1.6 × 0.97) + 1.5 = -0.052, and X decays 2%.
                    if (gameObjects[i].action_timer > doBorder)
                    {
                        gameObjects[i].set_target_pos(target_pos);
                        for (int bb = 0; bb < 2; bb++)
                        {
                            gameObjects[i].move_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].move_roll, gameObjects[i].target_pos, 0.65f);
                        }
                        Vector3 v = gameObjects[i].Velocity;
                        v = Vector3.Transform(v, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));
                        gameObjects[i].Position += v;
                        gameObjects[i].Velocity.X *= 0.98f;

                        gameObjects[i].Velocity.Y -= 1.5f;
                        gameObjects[i].Velocity.Y *= 0.97f;
                        gameObjects[i].Velocity.Y += 1.5f;
                    }


                    if (gameObjects[i].action_timer >= doBorder)
                    {
                        // The trail spawns one unit along the heading-rotated -Y axis, opposite
                        // the positive Y speed this phase converges to.
                        Vector3 d = new Vector3(0, -1, 0);
                        d = Vector3.Transform(d, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));
                        effect.set_obj(25, gameObjects[i].Position + d, 1.2f, 0.05f, new Vector4(1.5f, 0.5f, 0.25f, 1));

                    }
                    i++;
                }
                else
                {
                    // Shots that Update reports as finished for any other reason are removed
                    // without an explosion.
                    if (gameObjects[i].HP < 0 || gameObjects[i].LifeTime <= 0)
                    {
                        if (limit_timer >= 0)
                        {
                            all_e.item.set_obj(gameObjects[i].Position, 20, gameObjects[i].color * 1.4f, 1.5f, 0.6f, 120);
                            all_e.add_score(20);
                        }
                        set_bom(i, 1);
                        all_e.se.play_se_bom(3);
                    }
                    void_obj(i);
                }
            }
            // Shots past the cap stay in the array beyond gameObjectCount and are simply no longer
            // live.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        /// <summary>
        /// Swap-remove: the last live shot fills slot i and the removed one is parked just past the
        /// live range. This is constant time but changes the shot order.
        /// </summary>
        private void void_obj(int i)
        {
            A02_shot_02_obj x = gameObjects[i];

            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = x;
        }
        /// <summary>
        /// Sets every live shot's HP to -1, which the update removal branch counts as destroyed.
        /// </summary>
        public void void_shot()
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                gameObjects[i].HP = -1;
            }
        }
        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
        }

        /// <summary>
        /// Type 1 is the full explosion: two burst effects plus cc lights spread evenly around a
        /// random base angle. With base_plus 40, the lights point at 40 and 220 degrees, each
        /// scaled between 15 and 22.5 and shrinking by 5% of that per step. Any other type gives
        /// one half-alpha burst.
        /// </summary>
        private void set_bom(int i, int type)
        {
            if (type == 1)
            {
                Vector4 v = gameObjects[i].color;
                v.W = 1;
                all_e.bom_ef_2.set_obj_3(gameObjects[i].Position, 8, 1.2f, 3f, 1.8f, v);
                all_e.bom_ef_3.set_obj(gameObjects[i].Position, 30, 10, 0.1f, new Vector4(1.5f, 0.4f, 0.2f, 1));

                float cc = 2.0f;
                float base_plus = (float)rnd.NextDouble() * 180;
                for (float j = 0; j < cc; j++)
                {
                    float light_scl = (3.0f + (float)rnd.NextDouble() * 1.5f) * 5;
                    all_e.light_01.set_obj(gameObjects[i].Position, 15, new Vector3(0, 0.35f, 0), new Vector3(0, 0, 360 / cc * j + base_plus), Vector3.Zero, light_scl, -light_scl * 0.05f, v);
                }

            }
            else
            {
                Vector4 v = gameObjects[i].color;
                v.W = 0.5f;
                all_e.bom_ef.set_obj(gameObjects[i].Position, 2, 0, v);
            }

        }

        /// <summary>
        /// Tests a circle at P with radius H.X against every live shot in XY. A hit occurs when the
        /// squared distance is below get_hit_range() + H.X², so H.X = 3 adds 9. H.W of 999 disables
        /// hits; below 100 the shot explodes and is removed, otherwise it loses D HP. Returns the
        /// summed damage of the touched shots, or 0.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            if (gameObjectCount == 0)
            {
                return 0;
            }
            float result = 0;

            for (int i = 0; i < gameObjectCount; i++)
            {
                Vector3 D3 = gameObjects[i].Position - P;
                Vector2 D2 = new Vector2(D3.X, D3.Y);
                if (D2.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X && H.W != 999)
                {
                    if (H.W < 100)
                    {
                        set_bom(i, 1);
                        eye.set_shake(1.2f, 0.8f);
                        result += gameObjects[i].get_damage();

                        void_obj(i);
                        // The shot swapped into slot i has not been tested yet, so the index is
                        // stepped back to test it.
                        i--;
                    }
                    else
                    {
                        result += gameObjects[i].get_damage();
                        gameObjects[i].HP -= D;
                    }
                }

            }
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
            // 最終的に
            if (result > 0)
            {

                return result;

            }
            return 0;
        }

        /// <summary>
        /// Returns the live count, the exclusive upper bound for the index-based accessors below.
        /// </summary>
        public int get_max()
        {
            return gameObjectCount;
        }

        public Vector3 get_pos(int i)
        {
            Vector3 result = Vector3.Zero;
            // Indices above gameObjectCount return Vector3.Zero instead of reading the array.
            if (i <= gameObjectCount)
            {
                result = gameObjects[i].Position;
            }
            return result;
        }

        public Vector4 get_hit_size(int i)
        {
            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_hit_size();
            }
            else
            {
                return Vector4.Zero;

            }
        }

        public float get_damage(int i)
        { if (i <= gameObjectCount)
            {
                return gameObjects[i].get_damage();
            }
            return 0;
        }

        /// <summary>
        /// Subtracts D from the indexed shot's HP through add_HP.
        /// </summary>
        public void set_damage(int i, float D)
        { if (i <= gameObjectCount)
        {
            gameObjects[i].add_HP(-D);
            }

        }
        public override void Draw(GameTime gameTime)
        {
            // make sure there is someting to draw, it helps performance to
            // exit right away if there is nothing to draw this frame.
            if (gameObjectCount < 1)
                return;
            DrawGameObjects();

        }

        /// <summary>
        /// Draws the game objects with hardware instancing.
        /// </summary>
        private void DrawGameObjects()
        {
            // Draws at scale factor 1.
            DrawGameObjectsWithShaderInstancing(1);

        }

        /// <summary>
        /// Draws the game objects with hardware shader instancing/
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            // For each model part, shots are uploaded in batches of at most MaxInstances: 50 shots
            // with a MaxInstances of 20 draw as 20, 20 and 10. Param0 holds position and scaled
            // size, param1 holds the rotation axis and angle, and param2 is a constant white tint.
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }

                Effect effect = part.Effect;
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                int remainingInstances = gameObjectCount;
                int currentInstance = 0;
                while (remainingInstances > 0)
                {
                    int instancesThisPass = Math.Min(remainingInstances, part.MaxInstances);

                    for (int i = 0; i < instancesThisPass; i++, currentInstance++)
                    {
                        instanceParam0[i].X = gameObjects[currentInstance].Position.X;
                        instanceParam0[i].Y = gameObjects[currentInstance].Position.Y;
                        instanceParam0[i].Z = gameObjects[currentInstance].Position.Z;
                        instanceParam0[i].W = gameObjects[currentInstance].Scale * scl;

                        instanceParam1[i].X = gameObjects[currentInstance].RotateAxis.X;
                        instanceParam1[i].Y = gameObjects[currentInstance].RotateAxis.Y;
                        instanceParam1[i].Z = gameObjects[currentInstance].RotateAxis.Z;
                        instanceParam1[i].W = gameObjects[currentInstance].Rotation;

                        instanceParam2[i].X = 1;
                        instanceParam2[i].Y = 1;
                        instanceParam2[i].Z = 1;

                        instanceParam2[i].W = 1;

                    }
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    // Pushes the changed parameter arrays to the device before drawing, which an
                    // XNA effect needs when values change inside an active pass.
                    effect.CommitChanges();
                    part.Draw(instancesThisPass);

                    remainingInstances -= instancesThisPass;
                }


                part.End();
            }
        }
        /// <summary>
        /// Returns 0 whatever the input; damage-based collision goes through hit_check_damage.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }
    }
}
