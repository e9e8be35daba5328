/*
 * Keeps a pool of up to 800 enemy bullets, fired five at a time in a fan, moved and aged each
 * frame, tested against a point on request, and drawn with shader instancing. Live bullets occupy
 * gameObjects from 0 to gameObjectCount - 1. Removal swaps the last live entry into the freed
 * slot, so order is not kept and loops that remove re-check the same index. LoadContent must run
 * before set_obj, since it creates the pool array. Destroyed bullets spawn explosion effects and,
 * under conditions, items and score through the shared All_effect.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InstancePipeline;

namespace jalvaNex
{
   
    class st5_enemy_01_shot_02 : Microsoft.Xna.Framework.DrawableGameComponent
    {
        /// <summary>
        /// Cap on live bullets; the array has 10 spare slots beyond it.
        /// </summary>
        public const int InitialGameObjectCount = 800;
        protected const int MAX = InitialGameObjectCount + 10;
        int targetObjectCount = InitialGameObjectCount;

        EYE_STATE eye;
        Game this_game;


        boss_01_shot_03_obj[] gameObjects;
        int gameObjectCount;
        Random rnd;


        Model mod;
        InstancedModel instancedModel;
        /// <summary>
        /// Per-instance shader data, regrown to a model part's MaxInstances when that is larger
        /// than 50.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];

        ObjectInstanceVertex[] objectInstances =
            new ObjectInstanceVertex[MAX];
        int ef_timer;

        All_effect all_e;
        Chip_effect_01 chip;
        /// <summary>
        /// Set from outside through set_limit_timer; a negative value stops destroyed bullets from
        /// dropping items and score.
        /// </summary>
        float limit_timer;

        public st5_enemy_01_shot_02(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new Random(Random_Seed);

            // The chip effect is registered as its own component and disposed together with this
            // one.
            chip = new Chip_effect_01(game, E, Random_Seed);
            game.Components.Add(chip);
            DrawOrder = 70;

        }
        protected override void Dispose(bool disposing)
        {
            chip.Dispose();
            base.Dispose(disposing);
        }
        /// <summary>
        /// Loads the instanced model, selects shader instancing for it, then creates the pool;
        /// set_obj before this would index a null array.
        /// </summary>
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST2/e01/s2/enemy_01_shot_02");

            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST2/e01/s2/enemy_01_shot_02_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);


            InitializeGameObjects();

        }

        void InitializeGameObjects()
        {


            // Slots are written in place through the array; only void_obj moves whole entries.
            gameObjects = new boss_01_shot_03_obj[MAX];

            gameObjectCount = 0;

        }

        /// <summary>
        /// Spawns up to five bullets at P for i = -2 to 2. Each gets sideways speed i * 0.03 and
        /// forward speed s - |i| * 0.075, so with s = 1 the centre gets (0, 1) and the outer pair
        /// (±0.06, 0.85). Z is forced to 0. The capacity test is inside the loop, so near the cap
        /// only part of the fan is added.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 r, float LT,float d, float s, Vector4 COL)
        {
            P.Z = 0;



            for (float i = -2; i < 3; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    float ii = i;
                    if (ii < 0)
                    {
                        ii *= -1;
                    }
                    Vector3 SPD = new Vector3(i * 0.03f, s - ii * 0.075f,0);
                    Vector4 ROT = new Vector4(r.X, r.Y, r.Z, 0.0f);
                    Vector3 ROTSPD = new Vector3(0f, 0f, 0);

                    if (gameObjectCount < targetObjectCount)
                    {
                        gameObjects[gameObjectCount++].set_obj(P, LT,1 + d, 0, SPD, ROT, ROTSPD, COL);


                        // Every bullet gets HP 800, damage 2 and hit radius 0.5 + d / 4; d = 2
                        // gives 1.0.
                        float HP_set = 800;
                        gameObjects[gameObjectCount - 1].set_HP(HP_set);

                        float D_set = 2;
                        gameObjects[gameObjectCount - 1].set_damage(D_set);

                        gameObjects[gameObjectCount - 1].set_hit_size(new Vector4((0.5f + d / 4), 000f, 000f, 50350.1f));
                    }
                }
            }
        }
        public override void Update(GameTime gameTime)
        {
            // During slowdown, bullets neither move nor age.
            if (all_e.get_slow(0))
            {
                return;
            }
           
            float dt = (float)(0f);

            //	エフェクトの更新処理
            UpdateGameObjects(dt);

            // Cycles through 1 to 100, then 0.
            ef_timer++;

            if (ef_timer > 100)
            {
                ef_timer = 0;
            }

        }
        void UpdateGameObjects(float dt)
        {
            //ゲームオブジェクトの更新
            int i = 0;
            while (i < gameObjectCount)
            {
                //ゲームオブジェクトの更新
                if (gameObjects[i].Update(1f, eye))
                {

                    // The step is the stored velocity plus a constant 0.05 in Y, rotated about Z
                    // by move_roll.Z. Only the step is rotated, so Velocity stays unrotated. For
                    // example, velocity (0, 1) with move_roll.Z = π/2 moves the bullet by (-1.05,
                    // 0).
                    Vector3 spd = gameObjects[i].Velocity + new Vector3(0f, 0.05f, 0f);

                    spd = Vector3.Transform(spd, Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));

                    gameObjects[i].Position += spd  ;


                    // While LifeTime is above half of LifeTime_def, the velocity shrinks by 4% a
                    // frame. Otherwise Y gains 0.014 a frame.
                    if (gameObjects[i].LifeTime > gameObjects[i].LifeTime_def * 0.5f)
                    {
                        gameObjects[i].Velocity *= 0.96f;
                    }
                    else
                    {
                        gameObjects[i].Velocity.Y += 0.014f;
                    }

                    // Only a surviving bullet advances i; after a removal the last live entry sits
                    // at this index and must be processed next.
                    i++;

                }
                else
                {

                    // A removed bullet with HP below zero explodes and plays a sound. It drops an
                    // item and adds 30 score only if HP is not exactly -999 and limit_timer is not
                    // negative.
                    if (gameObjects[i].HP < 0)
                    {


                        set_bom(i, 0, Vector3.Zero);

                        if (gameObjects[i].HP != -999)
                        {
                            if (limit_timer >= 0f)
                            {
                                all_e.item.set_obj(gameObjects[i].Position, 1, gameObjects[i].color * 1.5f, (1f * gameObjects[i].Scale), 0.6f, 120f);
                                all_e.add_score(30);
                            }
                        }

                        all_e.se.play_se_bom(4);
                    }



                    void_obj(i);
                }
                
            }
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

        }
        /// <summary>
        /// Constant-time removal: the last live bullet fills slot i and the removed one is parked
        /// just past the new end.
        /// </summary>
        void void_obj(int i)
        {
            boss_01_shot_03_obj tmp = gameObjects[i];

            gameObjects[i] = gameObjects[--gameObjectCount];

            gameObjects[gameObjectCount] = tmp;
        }
        /// <summary>
        /// Only sets HP to -1 on every live bullet; nothing is removed here. If such a bullet later
        /// reaches the removal branch of UpdateGameObjects, -1 counts as below zero and not -999,
        /// so it explodes and may drop an item.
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
        /// ht picks the effect. 0 and 1 give bom_ef types 2 and 3 at the bullet, and 999 gives a
        /// bom_ef_2 effect halfway to TP: bullet (10, 0) with TP (0, 0) places it at (5, 0). Other
        /// values spawn nothing. Each effect uses the bullet's colour with alpha 0.5.
        /// </summary>
        void set_bom(int i, int ht, Vector3 TP)
        {
            Vector4 CO = gameObjects[i].color;

            CO.W = 0.5f;

            if (ht == 0)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 2, 0, CO);
            }
            if (ht == 1)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 3, 0, CO);
            }

            if (ht == 999)
            {
                Vector3 P1 = TP - gameObjects[i].Position;
                P1 *= 0.5f;
                P1 += gameObjects[i].Position;
                all_e.bom_ef_2.set_obj_2(P1, 1 , 15f, new Vector2(1), 0.1f, 0.05f, 0.8f, -0.02f, CO);
            }

        }
        /// <summary>
        /// Tests every live bullet against P in the XY plane only and returns the summed get_damage
        /// of the bullets touched. An empty pool or a total that is not positive returns 0; three
        /// touching bullets of damage 2 return 6.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {

            if (gameObjectCount == 0)
            {
                return 0;
            }
           
			float damage = 0;

            for (int i = 0; i < gameObjectCount; i++)
            {
				Vector3 A = gameObjects[i].Position - P;


				// The squared distance is compared with get_hit_range() + H.X². With
				// get_hit_range() = 1 and H.X = 2, a bullet counts as hit inside distance √5 ≈
				// 2.24.
				if (new Vector2(A.X, A.Y).LengthSquared() < gameObjects[i].get_hit_range() + (H.X * H.X))
                {

                    // With H.W of 999 the bullet gets the midpoint effect, keeps its HP and stays
                    // in the pool, but its damage is still counted. Any other W costs the bullet D
                    // HP and removes it; W below 100 also adds the ht 1 explosion and a camera
                    // shake.
                    if (H.W != 999)
                    {

                        if (H.W < 100)
                        {
                            set_bom(i, 1, P);
                            eye.set_shake(0.7f, 0.8f);
                        }

            	        gameObjects[i].HP -= D;
                    }
                    else
                    {
                        set_bom(i, 999, P);
                    }

                    damage += gameObjects[i].get_damage();

                    if (H.W != 999)
                    {
                        // i-- re-tests the bullet swapped into this slot.
                        void_obj(i);
                        i--;
                    }
                }


            }
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
            if (damage > 0)
            {
                return damage;
            }
            return 0;

        }
        /// <summary>
        /// Number of live bullets, not the capacity.
        /// </summary>
        public int get_max()
        {
            return gameObjectCount;
        }
        /// <summary>
        /// Index accessors for callers looping up to get_max(); an index above gameObjectCount
        /// yields zero values.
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
        /// Lowers HP through add_HP; the bullet is not removed here.
        /// </summary>
        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                gameObjects[i].add_HP(-D);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1)
            {
                return;
            }

            DrawGameObjects();
        }
        #region DrawGameObject
        /// <summary>
        /// Draws the pool twice: at 0.6 scale with destination blend SourceColor, then at full
        /// scale with destination blend One. Afterwards it sets destination blend back to
        /// InverseSourceAlpha.
        /// </summary>
        void DrawGameObjects()
        {
            //	エフェクトを描く時に乗算要素でアルファブレンディングするための設定
            GraphicsDevice.RenderState.DestinationBlend = Blend.SourceColor;

            DrawGameObjectsWithShaderInstancing(.6f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.One;

            DrawGameObjectsWithShaderInstancing(1f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }
        /// <summary>
        /// For each model part, bullets are uploaded in batches of at most MaxInstances; 120
        /// bullets with MaxInstances 50 give batches of 50, 50 and 20. Each instance carries
        /// position with scale * scl in W, the rotation axis with the angle in W, and RGBA colour.
        /// </summary>
        void DrawGameObjectsWithShaderInstancing(float scl)
        {
            // draw all instanced model parts
            foreach (InstancedModelPart modelPart in instancedModel.ModelParts)
            {
                if (instanceParam0.Length < modelPart.MaxInstances)
                {
                    instanceParam0 = new Vector4[modelPart.MaxInstances];
                    instanceParam1 = new Vector4[modelPart.MaxInstances];
                    instanceParam2 = new Vector4[modelPart.MaxInstances];
                }

                Effect effect = modelPart.Effect;
                modelPart.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                for (int objectInstanceOffset = 0;
                    objectInstanceOffset < gameObjectCount;
                    objectInstanceOffset += modelPart.MaxInstances)
                {
                    int instanceCount =
                        Math.Min(gameObjectCount - objectInstanceOffset, modelPart.MaxInstances);

                    for (int i = 0; i < instanceCount; i++)
                    {
                        instanceParam0[i].X = gameObjects[objectInstanceOffset + i].Position.X;
                        instanceParam0[i].Y = gameObjects[objectInstanceOffset + i].Position.Y;
                        instanceParam0[i].Z = gameObjects[objectInstanceOffset + i].Position.Z;
                        instanceParam0[i].W = gameObjects[objectInstanceOffset + i].Scale * scl;

                        instanceParam1[i].X = gameObjects[objectInstanceOffset + i].RotateAxis.X;
                        instanceParam1[i].Y = gameObjects[objectInstanceOffset + i].RotateAxis.Y;
                        instanceParam1[i].Z = gameObjects[objectInstanceOffset + i].RotateAxis.Z;
                        instanceParam1[i].W = gameObjects[objectInstanceOffset + i].Rotation;

                        instanceParam2[i].X = gameObjects[objectInstanceOffset + i].color.X;
                        instanceParam2[i].Y = gameObjects[objectInstanceOffset + i].color.Y;
                        instanceParam2[i].Z = gameObjects[objectInstanceOffset + i].color.Z;
                        instanceParam2[i].W = gameObjects[objectInstanceOffset + i].color.W;
                    }

                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    // CommitChanges pushes the new arrays before drawing. Slots past instanceCount
                    // keep older data, but only instanceCount instances are drawn.
                    effect.CommitChanges();

                    modelPart.Draw(instanceCount);
                }

                modelPart.End();
            }
        }
        #endregion
        public virtual float hit_check(Vector3 P, Vector4 H)
        {


            return 0;

        }
    }

}
