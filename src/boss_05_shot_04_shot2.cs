/*
 * Keeps a pool of up to 700 instanced rock projectiles for a boss attack. set_obj spawns them,
 * UpdateGameObjects moves and culls them each frame, and the live ones are drawn in batches with
 * shader instancing. Live rocks occupy slots 0 to gameObjectCount-1, and removal swaps a rock with
 * the last live one, so order is not kept and loops must re-examine an index after a removal. A
 * destroyed rock larger than scale 2 splits into two smaller rocks, while hit_check_damage and the
 * index accessors let outside code damage rocks and read their positions and hit sizes. The pool
 * array is created in LoadContent, so spawning and updating rely on content having loaded first.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

using InstancePipeline;



namespace jalvaNex 
{
	class boss_05_shot_04_shot2 : Shot_base_enemy
	{
        /// <summary>
        /// Spawning stops at this count rather than at MAX, because targetObjectCount starts here
        /// and every spawn checks it.
        /// </summary>
        public const int InitialGameObjectCount = 700;  // 初期配置オブジェクト数 
        /// <summary>
        /// Length of the pool array; slots past the live count are reused by the next spawn.
        /// </summary>
        protected const int MAX = 710;                  // 最大オブジェクト数

		EYE_STATE eye;
        Game this_game;
        st2_enemy_02_shot_01_obj[] gameObjects;
        /// <summary>
        /// Number of live rocks; every loop, accessor and draw works only on indices below it.
        /// </summary>
        int gameObjectCount;
		/// <summary>
		/// Seeded from the constructor argument, so a given seed repeats the same sequence of
		/// random angles, speeds and chip effects.
		/// </summary>
		System.Random rnd;

        Model mod;
        InstancedModel instancedModel;
        int ef_timer;
        Chip_effect_01 chip;
        Vector3 target_pos;

        /// <summary>
        /// Rocks destroyed in UpdateGameObjects only drop an item and add score while this is above
        /// zero; set_limit_timer is its only writer.
        /// </summary>
        private float limit_timer;
        private int targetObjectCount = InitialGameObjectCount;

        /// <summary>
        /// Per-instance shader arrays that grow to the model part's MaxInstances at draw time; 50
        /// is only the starting length.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];

        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        /// <summary>
        /// Creates its own chip effect with the same seed and registers it as a game component, so
        /// the chips update and draw on their own. DrawOrder 70 places these rocks in the draw
        /// sequence.
        /// </summary>
        public boss_05_shot_04_shot2(Game game,EYE_STATE E,All_effect AL,int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            target_pos = Vector3.Zero;
            rnd = new System.Random(Random_Seed);

            chip = new Chip_effect_01(game, E,Random_Seed);
            game.Components.Add(chip);
            DrawOrder = 70;
        }

        /// <summary>
        /// Disposes the chip effect created in the constructor before the base component.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            chip.Dispose();
            base.Dispose(disposing);
        }


        protected override void LoadContent()
        {
            mod = Game.Content.Load<Model>("MODEL/ENEMY/ST5/BOSS/s4/rock");
            instancedModel = Game.Content.Load<InstancedModel>("MODEL/ENEMY/ST5/BOSS/s4/rock_in");
            // Selects shader instancing, which DrawGameObjectsWithShaderInstancing depends on when
            // it fills the ShaderInstanceParams arrays.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            // The pool array only exists from here on, so set_obj and UpdateGameObjects must not
            // run before LoadContent.
            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            gameObjects = new st2_enemy_02_shot_01_obj[MAX];
            gameObjectCount = 0;
        }

        public void set_target_pos(Vector3 TP)
        {
            target_pos = TP;
        }

        /// <summary>
        /// Appends rocks at P, heading along r.Z degrees, with scale scl. The loop bounds set the
        /// count: type 0 spawns two rocks (h = 0, 1), type 1 spawns two (h = -1, 1), and any other
        /// type spawns one with only the base velocity. Nothing is added once targetObjectCount is
        /// reached.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 r, float scl, int type)
        {
            // Rocks live on the Z = 0 plane; hit_check_damage also measures only X and Y.
            P.Z = 0f;

            float sa = 0f;
            float h_1 = 1;
            float k_1 = 1;
            if (type == 0)
            {
                h_1 = 2;
            }
            if (type == 1)
            {
                sa = -1f;
                h_1 = 1.5f;
                k_1 = 2;
            }

            // Speed factor shared by every rock of this call: 0.7 plus 0 to 10 steps of 0.3, so
            // 0.7 to 3.7, giving a base upward speed of 0.28 to 1.48.
            float rand_1 = 0.7f + rnd.Next(0, 11) * 0.3f;

            for (float h = sa; h < h_1; h += k_1)
            {
                if (gameObjectCount < targetObjectCount)
                {


                    Vector3 vel = new Vector3(0f, 0.4f * rand_1, 0f);
                    Vector4 moveroll = new Vector4(r.X, r.Y, r.Z, 0);
                    // Wraps a negative heading into the 0 to 360 range so the type 1 formula below
                    // measures it from 180.
                    if (moveroll.Z < 0)
                    {
                        moveroll.Z += 360f;
                    }

                    if (type == 1)
                    {
                        // Type 1 shrinks the heading's offset from 180 to 30 percent and fans the
                        // pair to either side with h = -1 and 1. For example, r.Z = 270 gives 27
                        // degrees plus or minus 4.5 to 40.5.
                        moveroll.Z = ((moveroll.Z - 180) * 0.3f) + (45 * rnd.Next(1, 10) * 0.1f) * h;

                        Vector3 vel_2 = new Vector3(0f, 1f, 0f);
                        // A unit vector rotated by the negated heading in degrees is added, so the
                        // rock gains a speed of 1 along its heading on top of the base velocity.
                        vel_2 = Vector3.Transform(vel_2, Matrix.CreateRotationZ(MathHelper.ToRadians(-moveroll.Z)));
                        vel += vel_2;
                    }

                    if (type == 0)
                    {
                        // Type 0 jitters the heading by -40 to +40 degrees in 10-degree steps and
                        // cuts the base speed to a quarter before adding the unit heading vector.
                        moveroll.Z += 10 * rnd.Next(-4, 5);


                        vel.Y *= 0.25f;

                        Vector3 vel_2 = new Vector3(0f, 1f, 0f);
                        vel_2 = Vector3.Transform(vel_2, Matrix.CreateRotationZ(MathHelper.ToRadians(-moveroll.Z)));
                        vel += vel_2;
                    }

                    // Tumble rate of -5 to +5 on each axis, chosen separately for each rock.
                    Vector3 ang_vel = new Vector3((float)rnd.NextDouble() - .5f, (float)rnd.NextDouble() - .5f, (float)rnd.NextDouble() - .5f);
                    ang_vel = ang_vel * 10;

                    if (gameObjectCount < targetObjectCount)
                    {
                        // Lifetime 600 and a pale yellow colour; the HP, damage and hit size below
                        // are written to the slot just filled at gameObjectCount - 1.
                        gameObjects[gameObjectCount++].set_obj(P, 600, scl, type, vel, moveroll, ang_vel, new Vector4(1f,1f,0.7f,1f));
                        float sitHP = 500 * scl;  // ここでHP決めてます
                        gameObjects[gameObjectCount - 1].set_HP(sitHP);

                        // Damage grows with size and difficulty. For scl 2 and difficulty 1, a
                        // rock gets 1000 HP, 15 damage and a hit size X of 3.5.
                        float set_atk = 5 * scl + all_e.get_dif() * 5;
                        gameObjects[gameObjectCount - 1].set_damage(set_atk);


                        gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(1.5f + scl, 0, 0, 80250.8f));
                    }
                }
            }



        }


        /// <summary>
        /// Advances every live rock once. i only advances for a survivor, because a removal moves
        /// the last live rock into slot i, and that rock must then be processed too.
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
                if (gameObjects[i].Update(1.5f, eye))
                {
                    // Velocity is damped toward a fixed drift of 1.35 opposite the heading rather
                    // than toward zero. Subtracting the drift, scaling by 0.987 and adding it back
                    // keeps the drift and shrinks only the difference, by 1.3 percent per frame.
                    Vector3 ue_muki = new Vector3(0f, -1.35f, 0);
                    ue_muki = Vector3.Transform(ue_muki, Matrix.CreateRotationZ(MathHelper.ToRadians(-gameObjects[i].move_roll.Z)));

                    gameObjects[i].Velocity = gameObjects[i].Velocity - ue_muki;
                    gameObjects[i].Velocity *= 0.987f;
                    gameObjects[i].Velocity = gameObjects[i].Velocity + ue_muki;

                    i++;
                }
                else
                {
                    // Only rocks whose HP went below zero explode; a rock leaving the loop with HP
                    // not below zero is removed silently.
                    if (gameObjects[i].HP < 0)
                    {
                        set_bom(i, 0, Vector3.Zero);

                        // The item drop and 20 points are only granted while the limit timer is
                        // positive.
                        if (limit_timer > 0)
                        {
                            all_e.item.set_obj(gameObjects[i].Position, (int)(0.8f * gameObjects[i].Scale), new Vector4(1.25f, 0.4f, 0.1f, 1f) * 1.5f, 1f * gameObjects[i].scall_def, 0.6f, 120f);

                            all_e.add_score(20);
                        }
                        all_e.se.play_se_bom(4);

                        // Rocks larger than scale 2 split into two type 0 rocks at 70 percent
                        // scale, keeping the heading; HP of exactly -9999 from void_shot prevents
                        // the split. A scale-4 rock splits to 2.8, then to 1.96, which no longer
                        // splits.
                        if (gameObjects[i].HP > -9999f && gameObjects[i].Scale > 2f)
                        {

                            Vector3 sitRoll = new Vector3(0f, 0f, gameObjects[i].move_roll.Z);
                            // set_obj appends the fragments at the end, so gameObjects[i] still
                            // refers to the dying rock. void_obj below then swaps the last
                            // fragment into slot i, where it is processed in this same pass.
                            set_obj(gameObjects[i].Position, sitRoll, gameObjects[i].Scale * 0.7f, 0);
                        }
                        for (int k = 0; k < 3; k++)
                        {

                            // Each of the three chips gets an angle between 90 and 270 degrees,
                            // centred on 180.
                            float ch_r = 180 + (float)(((float)rnd.NextDouble() - .5f) * 180);
                            chip.set_obj(gameObjects[i].Position, 1, 20 + rnd.Next(0, 20), 2.0f + (float)rnd.NextDouble(), -0.05f,
                                new Vector3(0f, .25f + (float)rnd.NextDouble() * 0.4f, 0f),
                                new Vector4(0, 0, ch_r, 0),
                                new Vector4(0, 0.5f, 1f, 1f));
                        }
                    }

                    void_obj(i);
                }
            }

            // Trims the live count back to the cap; any rocks past it are dropped without effects.
            if (targetObjectCount < gameObjectCount) //誤作動防止
            {
                gameObjectCount = targetObjectCount;
            }
        }

        /// <summary>
        /// Sets every live rock's HP to -9999, the value UpdateGameObjects checks to skip splitting
        /// when such a rock is destroyed.
        /// </summary>
        public void void_shot()
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                gameObjects[i].HP = -9999f; //最後の位置判定防止
            }
        }

        /// <summary>
        /// Removes slot i in constant time by swapping it with the last live rock and shrinking the
        /// count. The removed rock stays just past the live range, where the next spawn reuses the
        /// slot.
        /// </summary>
        private void void_obj(int i) //minasi
        {
            var HM = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = HM;
        }

        /// <summary>
        /// Spawns effects at rock i. ht 0 (destruction) and ht 1 (hit) drive the same two effects
        /// with different parameters, ht 999 places a single effect halfway between the rock and
        /// TP, and any other value does nothing.
        /// </summary>
        private void set_bom(int i, int ht, Vector3 TP)
        {
            Vector4 c = new Vector4(1.2f, 0.3f, 0.1f, 1f);
            // The alpha of 1 is overridden, so every effect here uses half alpha.
            c.W = 0.5f;

            if (ht == 0)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 3, 1, c);

                all_e.bom_ef_3.set_obj(gameObjects[i].Position, 20, 2.2f, -0.1f, c);

            }
            if (ht == 1)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 3, 2, c);

                all_e.bom_ef_3.set_obj(gameObjects[i].Position, 20, 4.0f, -0.15f, c);
            }

            if (ht == 999)
            {
                // Midpoint example: a rock at (0,0,0) and TP at (4,2,0) give an effect at (2,1,0).
                Vector3 mid_pos = TP - gameObjects[i].Position;
                mid_pos = (mid_pos * 0.5f) + gameObjects[i].Position;
                all_e.bom_ef_2.set_obj_2(mid_pos, 1, 15, new Vector2(1f, 1f), 0.1f, 0.05f, 0.8f, -0.02f, c);
            }
        }

        /// <summary>
        /// Tests a circle at P with radius H.X against every live rock in the XY plane and returns
        /// the summed damage of the rocks touched, or 0 if none. The squared distance is compared
        /// with the rock's get_hit_range() plus H.X squared.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            float damage=0;

            if(gameObjectCount==0){return damage;}

            for (int i = 0; i < gameObjectCount; i++)
            {
                Vector3 gen_pos = gameObjects[i].Position - P;
                Vector2 xy_pos = new Vector2(gen_pos.X, gen_pos.Y);
                if (xy_pos.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                {
                    // H.W selects the reaction: 999 only shows a contact effect and leaves the
                    // rock alive, while any other value damages and removes it.
                    if (H.W != 999)
                    {
                        set_bom(i, 1, P);

                        // Below 100, the hit shakes the camera and forces HP to -1, so the rock
                        // counts as destroyed even if D is not applied.
                        if (H.W < 100)
                        {
                            eye.set_shake(0.5f,0.8f);

                            gameObjects[i].HP = -1f; //軽減防止
                        }

                        // D only applies once the rock's action_timer exceeds 5.
                        if (gameObjects[i].action_timer > 5)
                        {
                            gameObjects[i].HP -= D;
                        }




                        // Nudges the rock 0.1 along its heading.
                        Vector3 vel_2 = new Vector3(0f, 0.1f, 0f);
                        vel_2 = Vector3.Transform(vel_2, Matrix.CreateRotationZ(MathHelper.ToRadians(-gameObjects[i].move_roll.Z)));
                        gameObjects[i].Velocity += vel_2;


                    }

                    else
                    {
                        set_bom(i, 999, P);
                    }

                    damage += gameObjects[i].get_damage();

                    // The rock is removed here, so UpdateGameObjects never sees it, and it yields
                    // no item, score or split. i-- re-tests the rock swapped into this slot.
                    if (H.W != 999)
                    {
                        void_obj(i);
                        i--;
                    }
                }




            }

            if (targetObjectCount < gameObjectCount) //誤作動防止
            {
                gameObjectCount = targetObjectCount;
            }

            // Rocks with damage 15 and 10 give 25; a sum that is not positive returns 0.
            if (damage > 0)
            {
                return damage;
            }
            else
            {
                return 0;
            }

        }

		/// <summary>
		/// Live count, the exclusive upper bound for the index accessors below.
		/// </summary>
		public int get_max()
		{
			return gameObjectCount;
		}

        public Vector3 get_pos(int i)
        {
            Vector3 arg_P = Vector3.Zero;

            if (i <= gameObjectCount)
            {
                arg_P = gameObjects[i].Position;
            }
            return arg_P;
        }

        public Vector4 get_hit_size(int i)
        {
            if (i <= gameObjectCount)
            {
                Vector4 aa = gameObjects[i].get_hit_size();

                // Scales the hit width by the share of lifetime left: LifeTime 300 of 600 halves
                // X.
                aa.X *= (gameObjects[i].LifeTime / gameObjects[i].LifeTime_def);

                return aa;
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

        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
				// Outside damage is ignored until action_timer exceeds 5, the same guard
				// hit_check_damage uses.
				if (gameObjects[i].action_timer > 5) //誤作動防止
				{
					gameObjects[i].add_HP(-D);
				}
            }
        }

        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
        }


		//////////////////こっから下描画
		public override void Draw(GameTime gameTime)
		{
			if (gameObjectCount < 1) { return; }



			DrawGameObjects();
		}

		// ゲームオブジェクトを描画 DrawGameObjects
		private void DrawGameObjects()
		{
			// Sets ordinary alpha blending on the device; the setting stays in place after
			// drawing.
			GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            //通常
            DrawGameObjectsWithShaderInstancing(1.0f,1.0f);
		}

		// シェーダインスタンシングで描画 DrawGameObjectsWithShaderInstancing
		private void DrawGameObjectsWithShaderInstancing(float scl,float alf)
		{
            // Each model part is drawn separately; scl multiplies each rock's scale and alf its
            // alpha, and DrawGameObjects passes 1 for both.
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // The arrays grow to the part's batch size and never shrink, so a full batch
                // always fits.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }
                Effect effect = part.Effect;

                // Begin takes the camera's view, projection and eye position, and part.End must
                // follow after all batches of this part.
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());
                {
                    int ii = 0;
                    while (ii < gameObjectCount)
                    {
                        // Batches of up to MaxInstances: with 120 rocks and a limit of 50, the
                        // part draws 50, 50 and 20. Entries past count keep the previous batch's
                        // values but are not drawn.
                        int count = Math.Min(gameObjectCount - ii, part.MaxInstances);
                        for (int i = 0; i < count; ++i)
                        {
                            // Param0 carries position and scale, Param1 the rotation axis and
                            // angle, and Param2 the colour with alpha. ii walks the pool across
                            // batches.
                            instanceParam0[i].X = gameObjects[ii].Position.X;
                            instanceParam0[i].Y = gameObjects[ii].Position.Y;
                            instanceParam0[i].Z = gameObjects[ii].Position.Z;
                            instanceParam0[i].W = gameObjects[ii].Scale * scl;
                            instanceParam1[i].X = gameObjects[ii].RotateAxis.X;
                            instanceParam1[i].Y = gameObjects[ii].RotateAxis.Y;
                            instanceParam1[i].Z = gameObjects[ii].RotateAxis.Z;
                            instanceParam1[i].W = gameObjects[ii].Rotation;
                            instanceParam2[i].X = gameObjects[ii].color.X;
                            instanceParam2[i].Y = gameObjects[ii].color.Y;
                            instanceParam2[i].Z = gameObjects[ii].color.Z;
                            instanceParam2[i].W = gameObjects[ii].color.W * alf;
                            ++ii;
                        }

                        effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                        // Parameter changes made inside Begin only reach the shader after
                        // CommitChanges, so it must come before part.Draw.
                        effect.CommitChanges();

                        // draw instances
                        part.Draw(count);
                    }
                }
                part.End();
            }

            
		}

		////////////////こっからobject定義
		public virtual float hit_check(Vector3 P, Vector4 H)//自分、相手、相手
		{
			// Always returns 0; collision for this pool goes through hit_check_damage.
			return 0;
		}

	}
 }
