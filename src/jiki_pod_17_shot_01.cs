/*
 * Keeps a pool of blade-like shots, moves them every frame, tests them as line segments against a
 * target point for damage, and draws them with hardware instancing. set_obj writes each new shot
 * into the next free slot of gameObjects; live shots always fill indices 0 to gameObjectCount-1.
 * Update advances every live shot, resizes it by its remaining HP, and swap-removes expired ones.
 * hit_check_damage_sord projects the target onto each blade, adds up the damage, and triggers
 * spark and chip effects. Draw packs the live shots into shader arrays in batches and draws them
 * in two additive passes. LoadContent must run before set_obj, because it creates the pool array.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using InstancePipeline;

namespace jalvaNex
{
    internal class jiki_pod_17_shot_01 : DrawableGameComponent
    {
        // Number of GameObjects we expect to draw (this is not a limit, it's just a starting point)
        public const int InitialGameObjectCount = 50;

        /// <summary>
        /// Array capacity; targetObjectCount (50) keeps the live count below this.
        /// </summary>
        protected const int MAX = 60;
        EYE_STATE eye;
        Game this_game;
        /// <summary>
        /// Removal swaps the last live object into the freed slot, so order within the live range
        /// is not kept.
        /// </summary>
        enemy_02_shot_01_obj[] gameObjects;
        int gameObjectCount;
        Random rnd;

        private Model mod;
        private InstancedModel instancedModel;

        // This is the number of objects we'd like to draw on screen.
        // We'll draw as little/many as we need to reach this number.
        int targetObjectCount = InitialGameObjectCount;

        // Vertex shader always passes down 3 variables, InstanceParam0, InstanceParam1, and InstanceParam2.
        // These are the arrays of .fx parameters.
        Vector4[] instanceParam0 = new Vector4[InitialGameObjectCount];
        Vector4[] instanceParam1 = new Vector4[InitialGameObjectCount];
        Vector4[] instanceParam2 = new Vector4[InitialGameObjectCount];

        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        /// <summary>
        /// Spawn HP and the divisor for resizing: Scale is recomputed every frame as def_size * HP
        /// / HP_MAX.
        /// </summary>
        float HP_MAX = 6000;
        private int ef_timer;
        private All_effect all_e;
        private jiki_02_shot_01_effect effect;
        private Chip_effect_01 chip;
        /// <summary>
        /// Scale of a shot at full HP.
        /// </summary>
        private float def_size = 6f;

        /// <summary>
        /// The trail effect and chip effect are added to game.Components so the game drives them;
        /// Dispose releases both.
        /// </summary>
        public jiki_pod_17_shot_01(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new Random(Random_Seed);

            effect = new jiki_02_shot_01_effect(game, E, AL, Random_Seed);
            game.Components.Add(effect);
            chip = new Chip_effect_01(game, E, Random_Seed);
            game.Components.Add(chip);

            DrawOrder = 65;
        }
        protected override void Dispose(bool disposing)
        {
            effect.Dispose();
            chip.Dispose();
            base.Dispose(disposing);
        }
        /// <summary>
        /// The pool array is created here, so set_obj can only be called after LoadContent has run.
        /// </summary>
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST1/e02s/jiki_pod_17_shot");

            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST1/e02s/jiki_pod_17_shot_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.HardwareInstancing, null);

            InitializeGameObjects();
        }

        void InitializeGameObjects()
        {
            gameObjects = new enemy_02_shot_01_obj[MAX];
            gameObjectCount = 0;
        }

        /// <summary>
        /// Both loops run exactly once, so each call adds one shot if fewer than targetObjectCount
        /// are live and does nothing otherwise. Z is forced to 0, the Y rotation gets a random
        /// offset of -180 to 179, and local upward speed is 8 to 11, since rnd.Next excludes its
        /// upper bound.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 r, float d, float s)
        {
            P.Z = 0.0f;
            for (float i = 0; i < 1f; i++)
            {
                if (gameObjectCount < this.targetObjectCount)
                {
                    Vector3 scl_v = new Vector3(0f, 1.8f, 0f);
                    Vector4 r_v = new Vector4(r.X, r.Y + rnd.Next(-180, 180), r.Z, 0f);
                    Vector3 v = new Vector3(0f, rnd.Next(8, 12), 0f);

                    // n角形
                    for (float rt = 0f; rt < 1; rt++)
                    {
                        if (gameObjectCount < this.targetObjectCount)
                        {
                            //今から設置するオブジェクトの全体のパラメータ
                            gameObjects[gameObjectCount++].set_obj(P, 180f, def_size, 0f, scl_v * s, r_v, v, new Vector4(0.15f, 0.5f, 1.5f, 1.0f));
                            // Each shot starts with 6000 HP and 50 damage per hit. Its hit size
                            // width is 2.5 times the Scale that set_obj assigned, with half that
                            // as height and the spawn Z rotation.
                            gameObjects[gameObjectCount - 1].set_HP(HP_MAX);
                            float def_damage = 50f;
                            gameObjects[gameObjectCount - 1].set_damage(def_damage);
                            float wt = gameObjects[gameObjectCount - 1].Scale;
                            wt *= 2.5f;
                            gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(wt, wt * 0.5f, r_v.Z, 050150.5f));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Allows the game component to update itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Update(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            UpdateGameObjects(dt);

            ef_timer++;
            if (ef_timer > 100)
            {
                ef_timer = 0;
            }
        }
        /// <summary>
        /// The index advances only when a shot survives. When one expires, void_obj moves the last
        /// live shot into slot i and the loop checks slot i again, so that shot is still updated
        /// this frame.
        /// </summary>
        private void UpdateGameObjects(float dt)
        {
            //演算。隙間がある場合。エフェクトを出す。
            for (int i = 0; i < gameObjectCount; )
            {

                // Update the game object
                // If it returns false, the object has expired, so return it to the pool
                //演算でブレイクしたやつ
                if (gameObjects[i].Update(1.25f, eye))
                {
                    // (weakly) simulate gravity
                    Vector3 B = gameObjects[i].Velocity;
                    // Velocity is in the shot's own frame and is turned by move_roll.Z, in
                    // radians, before being added to Position. B is captured before the Y
                    // adjustment below, so that change takes effect next frame.
                    B = Vector3.Transform(B, Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));

                    // Spawn speed is 8 to 11, so this only acts after hits have cut it. For
                    // example, 8 times 0.4 twice gives 1.28, which then climbs to 1.53, 1.78 and
                    // 2.03 and stops rising.
                    if (gameObjects[i].Velocity.Y < 1.8f)
                    {
                        gameObjects[i].Velocity.Y += 0.25f;
                    }
                    gameObjects[i].Position += B;

                    gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                    gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                    // The Z rotation follows move_roll.Z directly instead of accumulating, and
                    // hit_size.Z copies it.
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(gameObjects[i].move_roll.Z);
                    gameObjects[i].hit_size.Z = gameObjects[i].RotateAxis.Z;

                    Vector3 ken_v = new Vector3(0f, 2f * gameObjects[i].Scale, 0f);
                    ken_v = Vector3.Transform(ken_v, Matrix.CreateRotationZ(gameObjects[i].hit_size.Z));
                    // The blade segment starts at Position and runs 2 * Scale along the Z
                    // rotation, using Scale from before this frame's resize. Scale then becomes
                    // def_size * HP / HP_MAX: 6 at 6000 HP, 3 at 3000. Each type-1 hit removes 50
                    // HP, which is 0.05 of scale.
                    gameObjects[i].sord_vector = ken_v;

                    //拡大率
                    gameObjects[i].Scale = def_size * gameObjects[i].HP / HP_MAX;

                    //死ぬまでのカウント
                    gameObjects[i].LifeTime--;

                    ++i;
                }
                else
                {
                    //HP消滅による爆破 論理はないので爆破なし
                    if (gameObjects[i].HP < 0.0f)
                    {
                        // Only shots leaving with HP below 0 pass through set_bom; all expired
                        // shots are then dropped by void_obj.
                        this.set_bom(i, 0, Vector3.Zero);
                    }
                    void_obj(i);
                }
            }

            // This will return bullets if we set targetObjectCount to a lower value
            if (this.targetObjectCount < gameObjectCount)
                this.gameObjectCount = this.targetObjectCount;
        }

        /// <summary>
        /// Swap-remove that costs one swap at any pool size. The expired shot is parked just past
        /// the live range, and its slot is overwritten by the next set_obj.
        /// </summary>
        private void void_obj(int i)
        {
            enemy_02_shot_01_obj GO = this.gameObjects[i];
            gameObjects[i] = this.gameObjects[gameObjectCount - 1];
            gameObjects[gameObjectCount - 1] = GO;
            --gameObjectCount;
        }

        void set_bom(int i, int ht, Vector3 TP)
        {
        }

        /// <summary>
        /// Each live shot is a segment from Position along sord_vector. A Z-distance gate comes
        /// first, then P is projected onto the segment. A hit needs the projection strictly inside
        /// the segment (0 &lt; t &lt; 1) and P closer than sqrt(H.X² + Scale²) to it. Several shots
        /// can add damage in one call.
        /// </summary>
        public float hit_check_damage_sord(Vector3 P, Vector4 H, float D)
        {
            float ret = 0f;
            for (int ii = 0; ii < gameObjectCount; ii++)
            {
                // とりあえず X軸に最大の長さを取ったので
                float dis = P.Z - gameObjects[ii].Position.Z;
                // The squared Z gap is compared with get_hit_range() plus H.X squared, ruling out
                // shots at a clearly different depth before the projection.
                if (dis * dis <= gameObjects[ii].get_hit_range() + H.X * H.X)
                {
                    // まず、Gears のベクトルと単純射影しよう

                    // １、単純射影の為の t を取る

                    // １、１、内積の作成
                    Vector3 A = gameObjects[ii].sord_vector;
                    Vector3 AB = P - gameObjects[ii].Position;
                    // t = (A·AB) / |A|². With A = (0,12,0) and P 3 units along it, t = 36 / 144 =
                    // 0.25. When Scale is 0, A is zero, t is NaN and the range test below fails,
                    // so a fully shrunk shot cannot hit.
                    float t = (A.X * AB.X + A.Y * AB.Y + A.Z * AB.Z) / (A.X * A.X + A.Y * A.Y + A.Z * A.Z);

                    // t が 0 以下はありえないし
                    // 1 以上の場合も何らかの事情で当たってない時にありえるけど
                    // とりあえず置いとく
                    if (0 < t && t < 1.0f)
                    {

                        Vector3 I;
                        // t に併せた長さをそれぞれ取る
                        I.X = t * A.X;
                        I.Y = t * A.Y;
                        I.Z = t * A.Z;
                        // とりあえず ３次元での判定
                        if ((AB - I).LengthSquared() < H.X * H.X + gameObjects[ii].Scale * gameObjects[ii].Scale)
                        {
                            //Gears に当たったので
                            {
                                // とにかくダメージをつける処理
                                ret += gameObjects[ii].damage;

                                //敵の種類によって処理を分けるある場合
                                float ht = H.W;
                                // H.W selects the target's hit type through all_e.get_hit_type,
                                // and the result picks one of the two reactions below.
                                float hit_type = all_e.get_hit_type(0, ht);

                                //どっかに当たった時の到達点
                                Vector3 chip_pos = P - (gameObjects[ii].Position + A * t);
                                // Reset to zero, so every flash and chip spawns exactly at the
                                // projected point Position + A * t.
                                chip_pos = Vector3.Zero;

                                //敵の種類によって効果を変える
                                if (hit_type == 1.0f)
                                {
                                    // move_roll.Z is in radians; converting it lets the effect
                                    // rolls be given in degrees, with the flash rolled a random
                                    // -30 to 30 degrees off it.
                                    float rad_v_16 = MathHelper.ToDegrees(gameObjects[ii].move_roll.Z);
                                    { float all_v = 1f; float roll_v = ((float)rnd.NextDouble() - 0.5f) * 60f; for (float i = 0; i < all_v; i++) { float spd = (2.5f + (float)rnd.NextDouble() * 2f) * 1f; all_e.light_01.set_obj(gameObjects[ii].Position + A * t + chip_pos, 0.8f, new Vector3(0, 0.35f, 0), new Vector3(0, 0, roll_v + rad_v_16), Vector3.Zero, spd, -spd * 0.10f, new Vector4(1f, 0.40f, 0.15f, 0.2f)); } }

                                    // Type 1 throws five chips backwards (180 degrees from the
                                    // travel roll) with spreads of ±7.5, ±45 and ±120 degrees,
                                    // cuts speed to 40 percent, and takes the shot's damage value
                                    // from its own HP, so it shrinks.
                                    for (int kk = 0; kk < 2; kk++)
                                    {
                                        float r_v = rad_v_16 + 180f + ((float)rnd.NextDouble() - 0.5f) * 15f;
                                        chip.set_obj(gameObjects[ii].Position + A * t + chip_pos, 1, 30 + rnd.Next(0, 15), 1.5f + (float)rnd.NextDouble(), -0.01f,
                                        new Vector3(0f, 0.25f + (float)rnd.NextDouble() * 1.0f, 0f), new Vector4(0, 0, r_v, 0), new Vector4(1.25f, 0.3f, 0.1f, 1.0f));
                                    }
                                    for (int kk = 0; kk < 2; kk++)
                                    {
                                        float r_v = rad_v_16 + 180f + ((float)rnd.NextDouble() - 0.5f) * 90f;
                                        chip.set_obj(gameObjects[ii].Position + A * t + chip_pos, 1, 20 + rnd.Next(0, 15), 1.5f + (float)rnd.NextDouble(), -0.01f,
                                        new Vector3(0f, 0.35f + (float)rnd.NextDouble() * 0.80f, 0f), new Vector4(0, 0, r_v, 0), new Vector4(1.0f, 0.4f, 0.0f, 1.0f));
                                    }
                                    for (int kk = 0; kk < 1; kk++)
                                    {
                                        float r_v = rad_v_16 + 180f + ((float)rnd.NextDouble() - 0.5f) * 240f;
                                        chip.set_obj(gameObjects[ii].Position + A * t + chip_pos, 1, 20 + rnd.Next(0, 5), 1f + (float)rnd.NextDouble(), -0f,
                                        new Vector3(0f, 0.45f + (float)rnd.NextDouble() * 0.70f, 0f), new Vector4(0, 0, r_v, 0), new Vector4(1.0f, 0.8f, 0.0f, 1.0f));
                                    }
                                    gameObjects[ii].Velocity *= 0.4f;
                                    gameObjects[ii].HP -= gameObjects[ii].damage;
                                }
                                else
                                {
                                    // Other hit types get one flash and one chip and cut speed to
                                    // 70 percent, with no HP loss. Four times damage is added on
                                    // top of the amount already counted, so a shot at spawn damage
                                    // deals 5 × 50 = 250 per hit.
                                    float rad_v_16 = MathHelper.ToDegrees(gameObjects[ii].move_roll.Z);
                                    { float all_v = 1f; float roll_v = ((float)rnd.NextDouble() - 0.5f) * 60f; for (float i = 0; i < all_v; i++) { float spd = (2.5f + (float)rnd.NextDouble() * 2f) * 1f; all_e.light_01.set_obj(gameObjects[ii].Position + A * t + chip_pos, 0.8f, new Vector3(0, 0.35f, 0), new Vector3(0, 0, roll_v + rad_v_16), Vector3.Zero, spd, -spd * 0.10f, new Vector4(1f, 0.40f, 0.15f, 0.2f)); } }

                                    for (int kk = 0; kk < 1; kk++)
                                    {
                                        float r_v = rad_v_16 + 180f + ((float)rnd.NextDouble() - 0.5f) * 15f;
                                        chip.set_obj(gameObjects[ii].Position + A * t + chip_pos, 1, 20 + rnd.Next(0, 10), 1.5f + (float)rnd.NextDouble(), -0.01f,
                                        new Vector3(0f, 0.25f + (float)rnd.NextDouble() * 0.75f, 0f), new Vector4(0, 0, r_v, 0), new Vector4(1.25f, 0.3f, 0.1f, 1.0f));
                                    }
                                    gameObjects[ii].Velocity *= 0.7f;
                                    ret += gameObjects[ii].damage * 4f;


                                }

                            }
                        }
                    }
                }
            }

            if (ret > 0.0f)
            {
                return ret;
            }
            return 0;
        }

        /// <summary>
        /// Returns the live count, the upper bound for the index getters below.
        /// </summary>
        public int get_max()
        {
            return this.gameObjectCount;
        }

        public Vector3 get_pos(int i)
        {
            Vector3 pos = Vector3.Zero;
            // An index above gameObjectCount yields the zero vector.
            if (i <= gameObjectCount)
            {
                pos = gameObjects[i].Position;
            }
            return pos;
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
            return 0f;
        }

        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                // HP feeds the per-frame resize in UpdateGameObjects, so damage given here shrinks
                // the shot.
                gameObjects[i].add_HP(-D);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Nothing is drawn when the pool is empty.
            if (gameObjectCount < 1) return;

            DrawGameObjects();
        }
        private void DrawGameObjects()
        {
            // With destination blend One the shots are drawn additively, twice: a 0.8-scale copy,
            // then a full-scale one, both with technique 0 and full alpha. Later drawing gets the
            // blend back as InverseSourceAlpha.
            this.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(0.8f, 0, 1f);
            DrawGameObjectsWithShaderInstancing(1f, 0, 1f);

            this.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }
        /// <summary>
        /// For each part, live shots are sent in batches of part.MaxInstances; with MaxInstances 20
        /// and 45 shots, the batches cover 20, 20 and 5. Each instance packs position with scaled
        /// size, rotation axis with angle, and color.
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(float scl, int tec, float alf)
        {
            // Loop over every part in our .fbx
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // Use InstancedModel.MaxInstances to find out how many instances we can draw per batch.
                // If we'd like to draw more objects, we'll split them into smaller batches.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    // The arrays only grow. When they are longer than a batch, only the first
                    // instanceCount entries are refreshed, and part.Draw receives that count.
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }

                Effect fx = part.Effect;

                // Begin_tec and End_tec bracket all batches of one part, using the view,
                // projection and eye position from eye.
                part.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), tec);

                for (int baseIndex = 0; baseIndex < gameObjectCount; baseIndex += part.MaxInstances)
                {
                    int instanceCount = Math.Min(gameObjectCount - baseIndex, part.MaxInstances);

                    // Copy our per-instance data from our game objects
                    // to the .fx params, which get sent down to our Vertex Shader.
                    for (int i = 0; i < instanceCount; i++)
                    {
                        instanceParam0[i].X = gameObjects[baseIndex + i].Position.X;
                        instanceParam0[i].Y = gameObjects[baseIndex + i].Position.Y;
                        instanceParam0[i].Z = gameObjects[baseIndex + i].Position.Z;
                        instanceParam0[i].W = gameObjects[baseIndex + i].Scale * scl;

                        // instanceParam1 is the rotation
                        instanceParam1[i].X = gameObjects[baseIndex + i].RotateAxis.X;
                        instanceParam1[i].Y = gameObjects[baseIndex + i].RotateAxis.Y;
                        instanceParam1[i].Z = gameObjects[baseIndex + i].RotateAxis.Z;
                        instanceParam1[i].W = gameObjects[baseIndex + i].Rotation;

                        // instanceParam2 is the color
                        instanceParam2[i].X = gameObjects[baseIndex + i].color.X;
                        instanceParam2[i].Y = gameObjects[baseIndex + i].color.Y;
                        instanceParam2[i].Z = gameObjects[baseIndex + i].color.Z;
                        // Alpha fades with remaining life: color.W times LifeTime / LifeTime_def
                        // times alf, so a shot with half its life left is drawn at half alpha.
                        instanceParam2[i].W = gameObjects[baseIndex + i].color.W * gameObjects[baseIndex + i].LifeTime / gameObjects[baseIndex + i].LifeTime_def * alf;
                    }

                    // Copy our .fx data to the graphics card
                    fx.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    fx.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    fx.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);

                    fx.CommitChanges();

                    part.Draw(instanceCount);
                }

                part.End_tec(tec);
            }
        }
        /// <summary>
        /// Always returns 0; the geometric damage test is hit_check_damage_sord.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0f;
        }

    }
}
