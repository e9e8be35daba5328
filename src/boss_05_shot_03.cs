/*
 * Runs a pool of enemy bullets for a boss. set_obj spawns shots into a fixed array,
 * UpdateGameObjects moves each through three phases, hit_check_damage tests them against a circle,
 * and Draw renders the live ones with shader instancing. A shot first falls, with its vertical
 * speed relaxing toward -0.4, until it reaches the player's height. It then brakes and turns
 * toward the player for about twenty frames while its model changes shape, and finally launches
 * along its heading, leaving a trail. Live shots fill slots 0 to gameObjectCount - 1 and dead ones
 * are swapped past that count, so update, collision and drawing read only that prefix. LoadContent
 * must run before set_obj, because it creates the array.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using InstancePipeline;
namespace jalvaNex
{
    class boss_05_shot_03 : Shot_base_enemy
    {
        public const int InitialGameObjectCount = 100;   // 最初に表示出来る数
        /// <summary>
        /// Capacity of the pool array and the instance buffer; the live count is held to
        /// targetObjectCount, which is lower.
        /// </summary>
        protected const int MAX = 110;
        private EYE_STATE eye;
        private Game this_game;
        private jiki_shot_03_obj[] gameObjects;
        private int gameObjectCount;
        private Random rnd;
        private int targetObjectCount = InitialGameObjectCount;
        private Model mod;
        private InstancedModel instancedModel;
        /// <summary>
        /// Per-instance shader constants, one entry per instance in a batch; they are regrown in
        /// the draw method when a model part allows more than 50 instances.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];
        jiki_shot_01_effect_enemy effect;
        /// <summary>
        /// When negative, shots killed by damage give no item or score; they still explode.
        /// </summary>
        float limit_timer;
        /// <summary>
        /// The trail effect is registered as its own game component here, so it updates and draws
        /// on its own; Dispose releases it together with this object.
        /// </summary>
        public boss_05_shot_03(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new Random(Random_Seed);

            effect = new jiki_shot_01_effect_enemy(game, E, AL, Random_Seed);
            game.Components.Add(effect);

            DrawOrder = 65;
        }

        protected override void Dispose(bool disposing)
        {
            effect.Dispose();
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST5/BOSS/s3/boss_shot03");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST5/BOSS/s3/boss_shot03_in");

            // Selects shader instancing, which DrawGameObjectsWithShaderInstancing feeds through
            // the ShaderInstanceParams arrays.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            InitializeGameObjects();
        }
        // ------------------------------------------------------
        // GameObjects — インスタンスのアニメーション
        // ------------------------------------------------------
        private void InitializeGameObjects()
        {
            // Slots start empty and the count starts at zero; set_obj fills the slot at
            // gameObjectCount.
            gameObjects = new jiki_shot_03_obj[MAX];
            gameObjectCount = 0;
        }

        /// <summary>
        /// Spawns one shot at P, flattened to Z = 0, with speed S along local +Y turned by R.Z
        /// degrees about Z; for example S = 2 and R.Z = 90 give a velocity of (-2, 0, 0). SCL is
        /// offset by scale_def, and the call does nothing once targetObjectCount shots are live.
        /// </summary>
        public void set_obj(Vector3 P, float S, Vector3 R, float SCL)
        {
            SCL += scale_def;
            P.Z = 0;
            if (gameObjectCount < targetObjectCount)
            {
                Vector3 v = new Vector3(0, S, 0);
                v = Vector3.Transform(v, Microsoft.Xna.Framework.Matrix.CreateRotationZ(MathHelper.ToRadians(R.Z)));
                Vector4 move_roll = new Vector4(R.X, R.Y, R.Z, 0);
                Vector3 ch = Vector3.Zero;
                // ch gets random Y and Z components in the range [-1, 1).
                ch.Y = ((float)rnd.NextDouble() - 0.5f) * 2;
                ch.Z = ((float)rnd.NextDouble() - 0.5f) * 2;
                if (gameObjectCount < targetObjectCount)
                {
                    Vector4 clr = new Vector4(4.0f * 0.3f, 1.0f * 0.35f, 1.0f * 0.1f, 1f);
                    gameObjects[gameObjectCount++]
                        .set_obj(P, 30 * 60.0f, SCL, 0,
                        v, move_roll, ch, clr,0);
                    // Falling-phase stats are high HP and low contact damage; the end of mode 1
                    // replaces them with the launch values.
                    gameObjects[gameObjectCount - 1].set_HP(10000);
                    gameObjects[gameObjectCount - 1].set_damage(0.5f);
                    gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(2.0f, 0, 0, 10350.4f));
                    // Starts the per-shot shape state: Y = 0 draws parts 2 and 3 at full size and
                    // hides parts 4 and 5, while X and Z are angles in degrees for parts 4 and 5.
                    gameObjects[gameObjectCount - 1].target_pos = new Vector3(-90, 0, -90);
                }
            }
        }

        /// <summary>
        /// Writes the class-level target_pos field, which is separate from each shot's own
        /// target_pos.
        /// </summary>
        public void set_target_pos(Vector3 P)
        {
            target_pos = P;
        }

        /// <summary>
        /// Advances every live shot one step. i only increases for shots that stay alive, because
        /// void_obj moves the last live shot into slot i and that shot must still be processed in
        /// this pass.
        /// </summary>
        protected override void UpdateGameObjects(float dt)
        {
            for (int i = 0; i < gameObjectCount; )
            {
                if (gameObjects[i].Update_minimam(6.0f / 5.0f,eye))     // 生きている
                {
                    if (gameObjects[i].action_mode == 0)
                    {
                        // Spin: RollV.Z, in radians, is added to the heading in degrees, and the
                        // heading is then wrapped to stay within -360 to 360.
                        gameObjects[i].move_roll.Z += MathHelper.ToDegrees(gameObjects[i].RollV.Z);
                        if (gameObjects[i].move_roll.Z > 360)
                        {
                            gameObjects[i].move_roll.Z -= 360;
                        }
                        if (gameObjects[i].move_roll.Z < -360)
                        {
                            gameObjects[i].move_roll.Z += 360;
                        }
                        gameObjects[i].Position += gameObjects[i].Velocity;
                        // Shifting by 0.4 before and after the 0.98 damping makes vertical speed
                        // relax toward -0.4 instead of 0, while X decays by 2% per frame; for
                        // example V.Y = 2 becomes (2 + 0.4) * 0.98 - 0.4 = 1.952.
                        gameObjects[i].Velocity -= new Vector3(0, -0.4f, 0);
                        gameObjects[i].Velocity *= 0.98f;
                        gameObjects[i].Velocity += new Vector3(0, -0.4f, 0);

                        // Falling ends once the shot is at or below the player's current height.
                        if (gameObjects[i].Position.Y <= all_e.get_jiki_pos().Y)
                        {
                            gameObjects[i].action_mode = 1;
                        }
                    }
                    else if (gameObjects[i].action_mode == 1)
                    {
                        // Hold phase: the shot brakes and damps its spin, homes on the player, and
                        // raises target_pos.Y by 0.2 per frame up to 1 while X and Z shrink, which
                        // changes the drawn shape.
                        gameObjects[i].Velocity *= 0.8f;
                        gameObjects[i].RotateAxis.Y *= 0.9f;
                        gameObjects[i].RollV.Y *= 0.5f;
                        // The homing step runs five times per frame, each call taking the previous
                        // result as its heading.
                        for (int j = 0; j < 5; j++)
                        {
                            gameObjects[i].move_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].move_roll, all_e.get_jiki_pos(), 1.0f);
                        }
                        if (gameObjects[i].target_pos.Y < 1)
                        {
                            gameObjects[i].target_pos.Y += 0.2f;
                        }
                        else
                        {
                            gameObjects[i].target_pos.Y = 1;
                        }

                        gameObjects[i].target_pos.X *= 0.9f;
                        gameObjects[i].target_pos.Z *= 0.9f;

                        gameObjects[i].action_timer++;

                        // 60 / 3 is integer division (20), so the shot launches on the frame
                        // action_timer passes 20.
                        if (gameObjects[i].action_timer > 60 / 3)
                        {
                            // Launch: velocity restarts from zero and homing_EX sets the heading.
                            // The shot takes its attack stats (HP 1000, damage 5, new hit size),
                            // the shape is fixed at full, and the timer resets for mode 2.
                            gameObjects[i].Velocity = Vector3.Zero;

                            gameObjects[i].move_roll = all_e.homing_EX(gameObjects[i].Position, gameObjects[i].move_roll, all_e.get_jiki_pos(), 0.0f);

                            gameObjects[i].action_mode = 2;
                            gameObjects[i].set_HP(10000.0f * 0.1f);
                            gameObjects[i].set_damage(5);
                            gameObjects[i].set_hit_size(new Vector4(3.0f, 0, 0, 80350.1f));

                            gameObjects[i].target_pos.Y = 1;
                            gameObjects[i].target_pos.X = 0;
                            gameObjects[i].target_pos.Z = 0;

                            gameObjects[i].action_timer = 0;
                        }
                    }
                    else
                    {
                        // Flight phase: RollV.Y is fixed at 2 degrees per frame in radians, and
                        // forward speed grows by 0.04 per frame until it reaches 1.4, about 35
                        // frames from zero.
                        gameObjects[i].action_timer++;

                        gameObjects[i].RollV.Y = MathHelper.ToRadians(2);

                        if (gameObjects[i].Velocity.Y < 42.0f / 30.0f)
                        {
                            gameObjects[i].Velocity.Y += 1.2f / 30.0f;
                        }

                        // Velocity is held in the shot's local frame; rotating it by the heading
                        // makes the shot fly along move_roll.Z.
                        Vector3 temp = gameObjects[i].Velocity;
                        temp = Vector3.Transform(temp, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));

                        gameObjects[i].Position += temp;

                        // Emits a trail puff on every other frame.
                        if (gameObjects[i].action_timer % 2 == 0)
                        {
                            effect.set_obj(20.0f, gameObjects[i].Position, 1.5f, 0.15f / 3.0f, new Vector4(1.5f, 0.5f, 0.1f, 1));
                        }

                        // 45 / 3 is 15 in integer division. For the first 15 frames the shot homes
                        // more strongly and spins the part 4 and 5 angles by +45 and +60 degrees
                        // per frame, wrapped to ±360.
                        if (gameObjects[i].action_timer < 45 / 3)
                        {
                            for (int j = 0; j < 2; j++)
                            {
                                gameObjects[i].move_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].move_roll, all_e.get_jiki_pos(), 2.1f / 3.0f);
                            }
                            // Subtracting -45 adds 45.
                            gameObjects[i].target_pos.X -= -45;
                            if (gameObjects[i].target_pos.X < -360)
                            {
                                gameObjects[i].target_pos.X += 360;
                            }
                            if (gameObjects[i].target_pos.X > 360)
                            {
                                gameObjects[i].target_pos.X -= 360;
                            }
                            gameObjects[i].target_pos.Z += 60;
                            if (gameObjects[i].target_pos.Z < -360)
                            {
                                gameObjects[i].target_pos.Z += 360;
                            }
                            if (gameObjects[i].target_pos.Z > 360)
                            {
                                gameObjects[i].target_pos.Z -= 360;
                            }
                        }
                        else
                        {
                            // After the first 15 frames, homing weakens to 0.4 per call and the
                            // angles ease toward fixed values.
                            for (int j = 0; j < 2; j++)
                            {
                                gameObjects[i].move_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].move_roll, all_e.get_jiki_pos(), 0.4f);
                            }
                            // Each frame X becomes (X + 45) * 0.85 - 45 and converges on -45,
                            // while Z likewise converges on 60; for example X = 0 gives -6.75.
                            gameObjects[i].target_pos.X -= -45;
                            gameObjects[i].target_pos.X *= 0.85f;
                            gameObjects[i].target_pos.X += -45;
                            gameObjects[i].target_pos.Z -= 60;
                            gameObjects[i].target_pos.Z *= 0.85f;
                            gameObjects[i].target_pos.Z += 60;
                        }
                    }

                    // RotateAxis feeds the shader: Y accumulates spin from RollV.Y, and Z mirrors
                    // the heading converted to radians.
                    gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(MathHelper.ToRadians(gameObjects[i].move_roll.Z));
                    i++;
                }
                else            // 死んでいる
                {
                    // Only shots destroyed by damage or expired by lifetime explode; any other
                    // false result from Update_minimam removes the shot silently.
                    if (gameObjects[i].HP < 0 || gameObjects[i].LifeTime <= 0)
                    {
                        // A reward needs a kill by damage (HP below zero) and a limit_timer that
                        // is not negative; timeouts only explode.
                        if (limit_timer >= 0 && gameObjects[i].HP < 0)
                        {
                            all_e.item.set_obj(gameObjects[i].Position, 10, gameObjects[i].color * 1.2f, 1.5f * gameObjects[i].Scale, 0.6f, 60.0f * 2);
                            all_e.add_score(10 * 2);
                        }
                        // Type 1 is the large death explosion; type 0 is the small burst that
                        // hit_check_damage uses.
                        set_bom(i, 1);
                        all_e.se.play_se_bom(3);
                    }

                    void_obj(i);
                }
            }

            // Keeps the live count within targetObjectCount.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        // i は 後ろから消す
        private void void_obj(int i)
        {
            // Swapping instead of overwriting keeps the removed object in the array just past the
            // live range, where the next set_obj reuses it; live order is not preserved.
            jiki_shot_03_obj t = gameObjects[i];

            gameObjects[i] = gameObjects[--gameObjectCount];

            gameObjects[gameObjectCount] = t;
        }

        /// <summary>
        /// Marks every live shot as killed by damage. The next update explodes and removes them,
        /// giving rewards when limit_timer is not negative.
        /// </summary>
        public void void_shot()
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                gameObjects[i].HP = -1f;
            }
        }

        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
        }

        /// <summary>
        /// Type 1 is a large burst plus light flares; with max = 1 the loop runs once, at a random
        /// angle rn in [0, 180). Any other type gives a small burst at half alpha.
        /// </summary>
        private void set_bom(int i, int type)
        {
            if (type == 1)
            {
                Vector4 cl = gameObjects[i].color;
                cl.W = 1.0f * 1.0f;
                all_e.bom_ef_2.set_obj_3(gameObjects[i].Position, 8, 1.1f, 3.0f, 1.8f, cl);
                float max = 1.00f;
                float rn = (float)(rnd.NextDouble() * 180);
                for (float j = 0; j < max; j++)
                {
                    float scl = (3f + (float)rnd.NextDouble() * 1.5f)*2.5f;
                    all_e.light_01.set_obj(gameObjects[i].Position, 15f * 1, new Vector3(0f, 0.35f, 0),
                        new Vector3(0f, 0f, (360f / max) * j + rn), Vector3.Zero,
                        scl, -scl * 0.05f, cl);
                }
            }
            else
            {
                Vector4 cl = gameObjects[i].color;
                cl.W = 0.5f;
                all_e.bom_ef.set_obj(gameObjects[i].Position, 2, 0, cl);
            }
        }

        /// <summary>
        /// Tests a circle at P with radius H.X against each live shot in the XY plane only, and
        /// adds the shot's get_damage to the returned total for every overlap; H.W selects how the
        /// hit shot is hurt.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            if (gameObjectCount == 0)
            {
                return 0.0f;
            }

            float damage = 0;

            for (int i = 0; i < gameObjectCount; i++)
            {
                Vector3 length = gameObjects[i].Position - P;
                Vector2 length_2 = new Vector2(length.X, length.Y);
                // Compares squared distance with get_hit_range() plus H.X squared, so no square
                // root is taken.
                if (length_2.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                {
                    // H.W equal to 999 leaves HP alone but still counts damage, and 90550.5
                    // subtracts D. Any other value pops a small burst and subtracts 90000, more
                    // than the highest HP this class assigns (10000), so the next update removes
                    // the shot.
                    if (H.W != 999f)
                    {
                        if (H.W != 90550.5f)
                        {
                            set_bom(i, 0);
                            gameObjects[i].add_HP(-90000);
                        }
                        else
                        {
                            gameObjects[i].add_HP(-D);
                        }
                    }
                    damage += gameObjects[i].get_damage();
                }
            }
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

            // A total that is not positive is reported as 0.
            if (damage > 0)
            {
                return damage;
            }
            return 0;
        }

        /// <summary>
        /// Number of live shots; the accessors below address live shots at indexes 0 to get_max() -
        /// 1.
        /// </summary>
        public int get_max()
        {
            return gameObjectCount;
        }

        public Vector3 get_pos(int i)
        {
            // Indexes above gameObjectCount yield Vector3.Zero.
            if (i <= gameObjectCount)
            {
                return gameObjects[i].Position;
            }
            return Vector3.Zero;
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
        /// Subtracts D from the shot's HP.
        /// </summary>
        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                gameObjects[i].add_HP(-D);
            }
        }
        // ------------------------------------------------------
        // Drawing
        // ------------------------------------------------------
        public override void Draw(GameTime gameTime)
        {
            // Nothing is drawn while no shot is live.
            if (gameObjectCount < 1)
            {
                return;
            }

            DrawGameObjects();
        }

        private void DrawGameObjects()
        {
            // Makes two passes over the same instances, the first with the current blend state and
            // the second additive (DestinationBlend = One); the blend is then set to
            // InverseSourceAlpha for later drawing.
            DrawGameObjectsWithShaderInstancing(1.0f, 0);

            GraphicsDevice.RenderState.DestinationBlend = Blend.One;

            DrawGameObjectsWithShaderInstancing(1.0f, 1);

            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }
        // ------------------------------------------------------
        // Shader Instancing
        // ------------------------------------------------------
        private void DrawGameObjectsWithShaderInstancing(float scl, int mode)
        {
            // part_num is the index of the model part being drawn. Parts 2 to 5 are the ones scaled
            // and turned by target_pos.
            int part_num = 0;
            // Each model part is drawn for all live shots in batches of at most part.MaxInstances.
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // The buffers only grow, to the largest MaxInstances seen, so every batch fits.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }

                Effect effect = part.Effect;

                // Begin takes the view, projection and eye position from the camera state once per
                // part, before any batch is drawn.
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                for (int cnt = 0; cnt < gameObjectCount; )
                {
                    // Batch size is the smaller of the remaining shots and the part limit; for
                    // example 100 shots with MaxInstances 50 take two draws per part.
                    int c = Math.Min(this.gameObjectCount - cnt, part.MaxInstances);

                    for (int i = 0; (cnt < gameObjectCount) && (i < c); i++)
                    {
                        instanceParam0[i].X = gameObjects[cnt].Position.X;
                        instanceParam0[i].Y = gameObjects[cnt].Position.Y;
                        instanceParam0[i].Z = gameObjects[cnt].Position.Z;

                        // Parts 2 and 3 scale by 1 - target_pos.Y, floored at 0, and parts 4 and 5
                        // by target_pos.Y. As Y climbs to 1, one pair shrinks away while the other
                        // grows in; with Scale 2 and Y = 0.4 they get 1.2 and 0.8.
                        if (part_num == 2 || part_num == 3)
                        {
                            instanceParam1[i].X = 0;
                            instanceParam1[i].W = 0;

                            instanceParam1[i].Y = gameObjects[cnt].RotateAxis.Y;
                            instanceParam1[i].Z = gameObjects[cnt].RotateAxis.Z;

                            float bai = 1f - gameObjects[cnt].target_pos.Y;

                            if (bai < 0)
                            {
                                bai = 0;
                            }

                            instanceParam0[i].W = gameObjects[cnt].Scale * scl * bai;
                        }
                        else if (part_num == 4)
                        {
                            // Parts 4 and 5 also get tilt angles from target_pos X and Z in the X
                            // and W slots; part 5 negates Z so the two turn as mirror images.
                            instanceParam1[i].X = MathHelper.ToRadians(gameObjects[cnt].target_pos.X);
                            instanceParam1[i].W = MathHelper.ToRadians(gameObjects[cnt].target_pos.Z);

                            instanceParam1[i].Y = gameObjects[cnt].RotateAxis.Y;
                            instanceParam1[i].Z = gameObjects[cnt].RotateAxis.Z;
                            instanceParam0[i].W = gameObjects[cnt].Scale * scl * gameObjects[cnt].target_pos.Y;
                        }
                        else if (part_num == 5)
                        {
                            instanceParam1[i].X = MathHelper.ToRadians(gameObjects[cnt].target_pos.X);
                            instanceParam1[i].W = MathHelper.ToRadians(-gameObjects[cnt].target_pos.Z);

                            instanceParam1[i].Y = gameObjects[cnt].RotateAxis.Y;
                            instanceParam1[i].Z = gameObjects[cnt].RotateAxis.Z;
                            instanceParam0[i].W = gameObjects[cnt].Scale * scl * gameObjects[cnt].target_pos.Y;
                        }
                        else
                        {
                            instanceParam1[i].X = 0;
                            instanceParam1[i].W = 0;

                            instanceParam1[i].Y = gameObjects[cnt].RotateAxis.Y;
                            instanceParam1[i].Z = gameObjects[cnt].RotateAxis.Z;
                            instanceParam0[i].W = gameObjects[cnt].Scale * scl;
                        }


                        // The third parameter set is all ones for every instance.
                        instanceParam2[i].X = 1;
                        instanceParam2[i].Y = 1;
                        instanceParam2[i].Z = 1;
                        instanceParam2[i].W = 1;

                        ++cnt;
                    }

                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);

                    // CommitChanges pushes the arrays to the effect before the batch of c
                    // instances is drawn.
                    effect.CommitChanges();

                    part.Draw(c);
                }

                part.End();

                ++part_num;
            }
        }
        // ------------------------------------------------------
        // 当たり判定球体
        // ------------------------------------------------------
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0.0f;
        }
        /// <summary>
        /// Class-level target written by set_target_pos; each shot keeps its own separate
        /// target_pos.
        /// </summary>
        private Microsoft.Xna.Framework.Vector3 target_pos = Vector3.Zero;
        /// <summary>
        /// Added to every spawn scale in set_obj.
        /// </summary>
        private float scale_def = 1.0f;
    }
}
