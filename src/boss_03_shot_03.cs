/*
 * Runs a pooled group of enemy shots that drift upward, take hits, and break into smaller shots
 * and debris when destroyed. Live objects sit packed at the front of a fixed array, and
 * gameObjectCount marks the end of that live range. set_obj appends to the pool and
 * UpdateGameObjects advances or removes entries. hit_check_damage tests collisions against this
 * pool and the child shot pool. When an entry dies it is swapped with the last live one, so slot
 * order is not stable. Draw sends the live range to the GPU in batches sized to what each model
 * part can take.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using System;
using InstancePipeline;

namespace jalvaNex
{
    class boss_03_shot_03 : Shot_base_enemy
    {
        /// <summary>
        /// Pool capacity used by set_obj; MAX adds ten spare slots to the array beyond this.
        /// </summary>
        public const int InitialGameObjectCount = 500;
        protected const int MAX = InitialGameObjectCount + 10;

        private EYE_STATE eye;

        private Game this_game;

        private st2_enemy_02_shot_01_obj[] gameObjects;
        private int gameObjectCount;
        /// <summary>
        /// Upper bound on live objects; set_obj refuses to spawn past it, and the update and hit
        /// passes clamp the count to it.
        /// </summary>
        int targetObjectCount = InitialGameObjectCount;

        private System.Random rnd;

        private Model mod;

        private InstancedModel instancedModel;
        /// <summary>
        /// Per-instance shader parameters, reused for every batch;
        /// DrawGameObjectsWithShaderInstancing grows them to the part's MaxInstances when 50 is too
        /// small.
        /// </summary>
        private Vector4[] instanceParam0 = new Vector4[50];
        private Vector4[] instanceParam1 = new Vector4[50];
        private Vector4[] instanceParam2 = new Vector4[50];

        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        private int ef_timer;
        private Chip_effect_01 chip;
        private Vector3 target_pos;
        /// <summary>
        /// Child shot pool that destroyed objects split into; it also takes part in
        /// hit_check_damage and limit_timer.
        /// </summary>
        st3_enemy_03_shot_02 shot;

        /// <summary>
        /// Items and score are granted for kills only while this is above zero; set through
        /// set_limit_timer.
        /// </summary>
        private float limit_timer;

        public boss_03_shot_03(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            this.eye = E;
            this.all_e = AL;
            target_pos = Vector3.Zero;
            rnd = new System.Random(Random_Seed);

            // The chip and child shot components are added to Game.Components so the game updates
            // and draws them; Dispose releases them along with this one.
            chip = new Chip_effect_01(game, E, Random_Seed);
            Game.Components.Add(chip);

            shot = new st3_enemy_03_shot_02(game, E, AL, Random_Seed);
            Game.Components.Add(shot);

            // Draw order relative to other components; lower DrawOrder values draw earlier.
            DrawOrder = 70;
        }

        protected override void Dispose(bool disposing)
        {
            chip.Dispose();
            shot.Dispose();
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            // LOAD !!!!!!!!!!!!!!!!  MODEL

            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST3/e03/s1/enemy_03_shot_01");

            // LOAD !!!!!!!!!!!!!!!!  INSTANCE MODEL

            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST3/e03/s1/enemy_03_shot_01_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);


            // The pool array is created only here, so gameObjects is null until LoadContent has
            // run.
            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            //loop through and add the game objects
            gameObjects = new st2_enemy_02_shot_01_obj[MAX];

            // Initialize the game object count
            gameObjectCount = 0;
        }

        public void set_target_pos(Vector3 TP)
        {
            target_pos = TP;
        }

        /// <summary>
        /// Spawns at most one object per call, because both loops run a single pass. The spawn
        /// point is flattened to Z = 0 so that the 2D hit tests in hit_check_damage line up. d
        /// scales the object's HP (5*d) and hit radius (1.5 + 0.5*d), and it feeds two of the
        /// set_obj arguments.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 r, float d)
        {
            P.Z = 0;
            for (float i = 1, j = 0; j < i; j++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 move_vec = new Vector3(0, 0.05f, 0);
                    Vector4 roll_vec = new Vector4(r.X, r.Y, r.Z, 0);
                    // Random per-axis values in [-5, 5) after the *10; the Z part is later used as
                    // the base angle when the object splits into child shots.
                    Vector3 move_rol = new Vector3((float)rnd.NextDouble() - 0.5f, (float)rnd.NextDouble() - 0.5f, (float)rnd.NextDouble() - 0.5f);
                    move_rol *= 10;
                    for (float lp = 0; lp < 1; lp++)
                    {
                        if (gameObjectCount < targetObjectCount)
                        {
                            gameObjects[gameObjectCount++].set_obj(P, 300f*d, 0.50f+d, 0
                            , move_vec, roll_vec, move_rol, new Vector4(0.3f, 2f, 0.1f, 1));

                            float hp = 5 * d;
                            gameObjects[gameObjectCount - 1].set_HP(hp);

                            // Contact damage grows with difficulty: for example, get_dif() = 2
                            // gives 20 + 10 = 30.
                            float damage = 20 + all_e.get_dif()* 5;
                            gameObjects[gameObjectCount - 1].set_damage(damage);
                            gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(1.5f+d*0.5f, 0, 0, 50250.8f));
                        }
                    }
                }
            }
        }

        protected override void UpdateGameObjects(float dt)
        {
            // ef_timer counts 1..100 and resets to 0 once it passes 100.
            ef_timer++;
            if(ef_timer > 100)
            {
                ef_timer = 0;
            }

            for (int i = 0; i < gameObjectCount; i++)
            {
                // A true result means the object is still alive. While action_timer is positive,
                // it then gains 0.01 upward speed per update until Velocity.Y reaches 0.35.
                if (gameObjects[i].Update(1.1f, eye))
                {
                    if(gameObjects[i].action_timer > 0 && gameObjects[i].Velocity.Y < 0.35f)
                    {
                        gameObjects[i].Velocity.Y += 0.01f;
                    }
                }
                else
                {
                    // Only objects that died with negative HP get effects; objects dropped for any
                    // other reason are removed silently by void_obj below.
                    if (gameObjects[i].HP < 0)
                    {
                        set_bom(i, 0, Vector3.Zero);

                        if (limit_timer > 0)
                        {
                            all_e.item.set_obj(gameObjects[i].Position, 7
                                , gameObjects[i].color * 1.5f, 1.2f * gameObjects[i].scall_def, 0.6f
                                , 120f);

                            all_e.add_score(20);
                        }
                        all_e.se.play_se_bom(4);

                        // HP of exactly -9999 is the marker written by void_shot, so cleared
                        // objects explode but do not split.
                        if (gameObjects[i].HP > -9999)
                        {
                            // The split spawns (int)Scale child shots spaced 120 degrees apart,
                            // offset by the object's move_roll.Z plus a random integer in [-10,
                            // 9]. For example, a Scale of 3.7 gives three shots at 0, 120 and 240
                            // plus that offset.
                            float rol_zz = rnd.Next(-10, 10);
                            int num = (int)gameObjects[i].Scale;
                            for (int k = 0; k < num; k++)
                            {
                                shot.set_obj(gameObjects[i].Position,
                                    new Vector3(0, 0, k * 120 + gameObjects[i].move_roll.Z + rol_zz), 1, 0.1f);
                            }
                        }

                        for (int num = 0; num < 3; num++)
                        {
                            // The debris angle is in [90, 270), which is 180 plus or minus 90.
                            float ke = 180 + ((float)rnd.NextDouble() - 0.5f) * 180;
                            chip.set_obj(gameObjects[i].Position, 1,
                                20 + rnd.Next(0, 20), (2 + (float)rnd.NextDouble()),
                                -0.05f, new Vector3(0, 0.25f + (float)rnd.NextDouble() * 0.4f, 0), new Vector4(0, 0, ke, 0),
                                new Vector4(0, 0.5f, 1, 1));
                        }
                    }
                    // The last live object is swapped into slot i, so i-- makes the loop process
                    // that swapped-in object on the next pass.
                    void_obj(i); i--;
                }
            }

            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        /// <summary>
        /// Marks every live object with the -9999 sentinel, so on the next update the dying ones
        /// skip the split. Also clears the child shot pool.
        /// </summary>
        public void void_shot()
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                gameObjects[i].HP = -9999f;
            }
            shot.void_shot();
        }

        /// <summary>
        /// Removes slot i in O(1) by swapping it with the last live entry and shrinking the count.
        /// The dead object stays in the array just past the live range.
        /// </summary>
        private void void_obj(int i)
        {
            st2_enemy_02_shot_01_obj tmp_0 = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = tmp_0;
        }

        /// <summary>
        /// Effect selector: ht 0 is a death burst, ht 1 is a larger hit burst, and ht 999 places a
        /// small effect halfway between the object and TP.
        /// </summary>
        private void set_bom(int i, int ht, Vector3 TP)
        {
            Vector4 ccol = gameObjects[i].color;
            ccol.W = 0.5f;


            if (ht == 0)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 3, 1, ccol);

                all_e.bom_ef_3.set_obj(gameObjects[i].Position, 20, 2.2f, -0.1f, gameObjects[i].color);
            }

            if (ht == 1)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 3, 2, ccol);

                all_e.bom_ef_3.set_obj(gameObjects[i].Position, 20, 4f, -0.15f, gameObjects[i].color);
            }

            if (ht == 999)
            {
                // Midpoint: Position + 0.5*(TP - Position). For example, an object at (0,0,0) and
                // TP at (4,2,0) give (2,1,0).
                Vector3 tmp = TP - gameObjects[i].Position;
                tmp *= 0.5f;
                tmp += gameObjects[i].Position;

                all_e.bom_ef_2.set_obj_2(tmp, 1, 15, new Vector2(1, 1), 0.1f, 0.05f, 0.8f, -0.02f, ccol);
            }
        }

        /// <summary>
        /// Returns the total contact damage to apply to the caller, starting with the child shots'
        /// contribution. The test is 2D only: squared XY distance against the object's hit range
        /// plus H.X squared. For example, with a hit range of 4 and H.X = 1, a hit needs a distance
        /// squared below 5.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            float D_tmp = 0;
            D_tmp += shot.hit_check_damage_sord(P, H, D);

            if (gameObjectCount == 0)
            {
                return D_tmp;
            }

            for (int i = 0; i < gameObjectCount; i++)
            {
                Vector3 tmp = gameObjects[i].Position - P;
                Vector2 tmp_2 = new Vector2(tmp.X, tmp.Y);
                if (tmp_2.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                {
                    // H.W == 999 is a touch that does not harm the object. It still adds contact
                    // damage and makes a midpoint effect, but the object stays alive.
                    if (H.W != 999)
                    {
                        set_bom(i, 1, P);
                        // Only H.W values below 100 shake the camera.
                        if (H.W < 100) { eye.set_shake(0.5f, 0.8f); }

                        gameObjects[i].HP -= D;
                        gameObjects[i].LifeTime -= D;
                    }
                    else
                    {
                        set_bom(i, 999, P);
                    }
                    D_tmp += gameObjects[i].get_damage();
                    if (H.W != 999)
                    {
                        // A harming hit removes the object at once, whatever HP remains, so the
                        // death branch in UpdateGameObjects never runs for it.
                        void_obj(i);
                        i--;
                    }
                }

            }

            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

            if (D_tmp > 0)
            {
                return D_tmp;
            }
            else
            {
                return 0;
            }
        }

        public int get_max()
        {
            return gameObjectCount;
        }

        /// <summary>
        /// The index is checked only against gameObjectCount; a larger index returns Vector3.Zero.
        /// </summary>
        public Vector3 get_pos(int i)
        {
            Vector3 P = Vector3.Zero;
            if (i <= gameObjectCount)
            {
                P = gameObjects[i].Position;
            }
            return P;
        }

        public Vector4 get_hit_size(int i)
        {
            if (i <= gameObjectCount)
            {
                Vector4 Ho = gameObjects[i].get_hit_size();
                // The hit radius shrinks with remaining lifetime: for example, LifeTime at half of
                // LifeTime_def halves X.
                Ho.X = Ho.X * (gameObjects[i].LifeTime / gameObjects[i].LifeTime_def);
                return Ho;
            }
            else
            {
                return Vector4.Zero;
            }
        }

        public float get_damage(int i)
        {
            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_damage();
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Outside damage lowers both HP and LifeTime, so it also shrinks the radius reported by
        /// get_hit_size.
        /// </summary>
        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                gameObjects[i].add_HP(-D);
                gameObjects[i].LifeTime -= D;
            }
        }

        /// <summary>
        /// Also forwarded to the child shots, so both pools share the same reward window.
        /// </summary>
        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
            shot.set_limit_timer(lt);
        }

        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1)
            {
                return;
            }

            DrawGameObjects();
        }

        private void DrawGameObjects()
        {
            // Additive blending for these shots; it is restored to InverseSourceAlpha afterwards
            // so later components draw with normal alpha blending.
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;

            DrawGameObjectsWithShaderInstancing(1, 1);

            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        /// <summary>
        /// scl multiplies each instance's scale and alf multiplies its alpha; both are 1 here.
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(float scl, float alf)
        {

            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {

                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }

                Effect effect = part.Effect;


                // Begin the effect, specifying the same view and projection matrices for the whole scene.
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                // i advances inside the inner loop, one per packed instance. For example, 120
                // objects with MaxInstances 50 are drawn as batches of 50, 50 and 20.
                for (int i = 0; i < gameObjectCount; )
                {
                    int count = System.Math.Min(gameObjectCount - i, part.MaxInstances);

                    for (int k = 0; k < count; k++)
                    {
                        // Packing per instance: params0 holds position and scale, params1 holds
                        // rotation axis and angle, params2 holds color with alpha times alf.
                        instanceParam0[k].X = gameObjects[i].Position.X;
                        instanceParam0[k].Y = gameObjects[i].Position.Y;
                        instanceParam0[k].Z = gameObjects[i].Position.Z;
                        instanceParam0[k].W = gameObjects[i].Scale * scl;
                        instanceParam1[k].X = gameObjects[i].RotateAxis.X;
                        instanceParam1[k].Y = gameObjects[i].RotateAxis.Y;
                        instanceParam1[k].Z = gameObjects[i].RotateAxis.Z;
                        instanceParam1[k].W = gameObjects[i].Rotation;

                        instanceParam2[k].X = gameObjects[i].color.X;
                        instanceParam2[k].Y = gameObjects[i].color.Y;
                        instanceParam2[k].Z = gameObjects[i].color.Z;
                        instanceParam2[k].W = gameObjects[i].color.W * alf;

                        i++;
                    }

                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    // CommitChanges pushes the new parameter values to the effect before this
                    // batch is drawn.
                    effect.CommitChanges();

                    // Draw some instances.
                    part.Draw(count);
                }

                part.End();
            }

        }

        //TAMA CHECK
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            // Always returns 0; collision is handled in hit_check_damage instead.
            return 0;
        }
    }
}
