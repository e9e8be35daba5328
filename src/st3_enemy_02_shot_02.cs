/*
 * Manages a pool of up to 100 enemy shots. set_obj adds one shot, UpdateGameObjects turns each
 * shot toward target_pos for a while, speeds it up, moves it and leaves a trail, and Draw renders
 * the shots twice with shader instancing. A shot's hit area is a line segment from its position
 * along its heading whose length shrinks with remaining lifetime, and hit_check_damage_sord tests
 * this segment against a circle. Live shots occupy slots 0 to gameObjectCount-1 and are removed by
 * swapping with the last one, so loops revisit an index after a removal.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

using InstancePipeline;



namespace jalvaNex 
{
    class st3_enemy_02_shot_02 : Shot_base_enemy
    {
        public const int InitialGameObjectCount = 100;  // 初期配置オブジェクト数 
        /// <summary>
        /// The cap equals the pool size, so set_obj can fill every slot.
        /// </summary>
        protected const int MAX = 100;                  // 最大オブジェクト数

        EYE_STATE eye;
        Game this_game;
        enemy_02_shot_01_obj[] gameObjects;
        int gameObjectCount;
        System.Random rnd;

        Model mod;
        InstancedModel instancedModel;
        int ef_timer;
        enemy_02_shot_01_effect effect;
        /// <summary>
        /// Destroyed shots only drop an item and add score while this is positive; set_limit_timer
        /// writes it.
        /// </summary>
        float limit_timer;
        /// <summary>
        /// The point passed to all_e.homing during each shot's homing window; set_target_pos writes
        /// it.
        /// </summary>
        Vector3 target_pos;

        private int targetObjectCount = InitialGameObjectCount;

        /// <summary>
        /// Per-instance shader arrays that grow to the model part's MaxInstances at draw time.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];

        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        /// <summary>
        /// Creates a trail effect with the same seed and effect hub and registers it as a game
        /// component; UpdateGameObjects feeds it through set_obj_3.
        /// </summary>
        public st3_enemy_02_shot_02(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            target_pos = Vector3.Zero;
            rnd = new System.Random(Random_Seed);

            effect = new enemy_02_shot_01_effect(game, E,AL, Random_Seed);
            game.Components.Add(effect);
            DrawOrder = 70;
        }

        /// <summary>
        /// Disposes the trail effect before the base component.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            effect.Dispose();
            base.Dispose(disposing);
        }


        protected override void LoadContent()
        {
            mod = Game.Content.Load<Model>("MODEL/ENEMY/ST1/e02s/enemy_02_shot");
            instancedModel = Game.Content.Load<InstancedModel>("MODEL/ENEMY/ST1/e02s/enemy_02_shot_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            // The pool array is created only here, so set_obj must not be called before
            // LoadContent.
            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            gameObjects = new enemy_02_shot_01_obj[MAX];
            gameObjectCount = 0;
        }

        /// <summary>
        /// Adds one shot at P heading along r.Z (both loops run exactly once). d raises size,
        /// speed, HP and damage, and s scales speed. For d = 2, difficulty 1 and s = 1: speed 0.6,
        /// scale argument 3, HP 75, damage 0.9.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 r, float d, float s) //出て下向き　0
        {
            P.Z = 0f;

            for (float h = 0f, k = 1f; h < k; h++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 vel = new Vector3(0f, 0.45f + (d * 0.05f) + (all_e.get_dif()*0.05f), 0f);
                    
                    vel *= s;

                    Vector4 moveroll = new Vector4(r.X,r.Y,r.Z, 0);

                    // Spin only about Z, from -5 to +5.
                    Vector3 ang_vel = new Vector3(0f, 0f, (float)rnd.NextDouble() - .5f);
                    ang_vel = ang_vel * 10;

                    for (float i = 0f; i < 1f; i++)
                    {
                        if (gameObjectCount < targetObjectCount)
                        {
                            // Lifetime 240 and an orange colour; the calls below configure the
                            // slot just filled at gameObjectCount - 1.
                            gameObjects[gameObjectCount++].set_obj(P, 240f, 1f + d, 0f, vel, moveroll, ang_vel, new Vector4(1f, 0.6f, 0.3f, 1f));

                            float sitHP = 30 * d + all_e.get_dif() * 15;  // ここでHP決めてます
                            gameObjects[gameObjectCount - 1].set_HP(sitHP);

                            float damage = 1.5f + 1.5f * d + all_e.get_dif() * 1.5f;
                            gameObjects[gameObjectCount - 1].set_damage((damage) * 0.15f);
                            float kijun_scl = gameObjects[gameObjectCount - 1].Scale;
                            kijun_scl *= 2.5f;
                            // Hit segment length is 2.5 times the shot's scale in X, with half
                            // that in Y and the heading in Z; UpdateGameObjects refreshes the
                            // heading every frame.
                            gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(kijun_scl, kijun_scl * 0.5f, moveroll.Z, 50150.5f));

                        }
                    }
                }   
            }
        }

        public void set_target_pos(Vector3 P)
        {
            target_pos = P;
        }


        /// <summary>
        /// Steps every live shot; i only advances for a survivor, because a removal swaps the last
        /// live shot into slot i.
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
                if (gameObjects[i].Update(1f, eye))
                {
                    // Homing only acts while action_timer is strictly between 10 and 90.
                    // move_roll.Z is kept in radians, so it is converted to degrees for
                    // all_e.homing and back, with 1.65 passed as the turn parameter.
                    if (gameObjects[i].action_timer > 10 && gameObjects[i].action_timer < 90)
                    {
                        Vector3 hom = Vector3.Zero;
                        hom.Z = MathHelper.ToDegrees(gameObjects[i].move_roll.Z);

                        hom = all_e.homing(gameObjects[i].Position, hom, target_pos, 1.65f);

                        gameObjects[i].move_roll.Z = MathHelper.ToRadians(hom.Z);
                    }

                    // After tick 120, speed along the heading grows by 0.005 per frame while it is
                    // below 0.65, so a speed of 0.6 takes about 10 frames to get there.
                    if (gameObjects[i].action_timer > 120 && gameObjects[i].Velocity.Y < 0.65f)
                    {
                        gameObjects[i].Velocity.Y += 0.005f;
                    }

                    // The shot moves along local Y rotated by the heading, so Velocity.Y is its
                    // speed along the heading.
                    Vector3 mov = gameObjects[i].Velocity;
                    mov = Vector3.Transform(mov, Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));
                    gameObjects[i].Position += mov;


                    // X and Y tumble by RollV while Z follows the heading; hit_size.Z copies it so
                    // hit_check_damage_sord uses the current direction.
                    gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                    gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(gameObjects[i].move_roll.Z);

                    gameObjects[i].hit_size.Z = gameObjects[i].RotateAxis.Z;

                    // Adds a trail puff every second tick, in the shot's colour brightened by 1.2.
                    if (gameObjects[i].action_timer % 2 == 0)
                    {
                        effect.set_obj_3(gameObjects[i].Position, 1, 0.65f, 1.1f, 0.2f, new Vector4(gameObjects[i].color.X, gameObjects[i].color.Y, gameObjects[i].color.Z, gameObjects[i].color.W) * 1.2f);

                    }
                    
                    

                    i++;
                }
                else
                {
                    // Only shots with HP below zero explode and may pay out; others leave the loop
                    // quietly.
                    if (gameObjects[i].HP < 0)
                    {
                        set_bom(i, 0, Vector3.Zero);

                        // The item drop and 200 points are only granted while the limit timer is
                        // positive.
                        if (limit_timer > 0)
                        {
                            all_e.item.set_obj(gameObjects[i].Position, 1, gameObjects[i].color, 1f * gameObjects[i].Scale, 0.6f, 120f);

                            all_e.add_score(200f);
                        }
                        all_e.se.play_se_bom(4);
                    }

                    void_obj(i);
                }
            }

            // Trims the live count back to the cap; any shots past it are dropped without effects.
            if (targetObjectCount < gameObjectCount) //誤作動防止
            {
                gameObjectCount = targetObjectCount;
            }
        }

        /// <summary>
        /// Constant-time removal: slot i takes the last live shot, and the removed shot moves just
        /// past the live range.
        /// </summary>
        private void void_obj(int i) //minasi
        {
            var HM = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = HM;
        }

        /// <summary>
        /// Effects use the shot's colour at half alpha: ht 0 on destruction, ht 1 on a hit, and ht
        /// 999 a single effect midway between the shot and TP.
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
                Vector3 se = TP - gameObjects[i].Position;
                se = (se * 0.5f) + gameObjects[i].Position;
                all_e.bom_ef_2.set_obj_2(se, 1, 15, new Vector2(1f, 1f), 0.1f, 0.05f, 0.8f, -0.02f, c);
            }
        }

        /// <summary>
        /// Tests a circle at P with radius H.X against each shot's segment and returns the summed
        /// damage of the shots touched, or 0. Shots are damaged but never removed here;
        /// UpdateGameObjects culls them later.
        /// </summary>
        public float hit_check_damage_sord(Vector3 P, Vector4 H, float D)
        {
            float D_2 = 0;

            for (int i = 0; i < gameObjectCount; i++)
            {
                // Segment length shrinks with remaining lifetime: hit_size.X of 7.5 with 120 of
                // 240 left gives 3.75.
                float m_w = gameObjects[i].hit_size.X * gameObjects[i].LifeTime / gameObjects[i].LifeTime_def;

                Vector3 X = new Vector3(0f, m_w, 0f);
                X = Vector3.Transform(X, Matrix.CreateRotationZ(gameObjects[i].hit_size.Z));

                Vector3 b = P - gameObjects[i].Position;

                // Projection of P onto the segment, 0 at the shot and 1 at the tip. With X =
                // (0,5,0) and b = (1,2,0), the result is 10/25 = 0.4, the foot is (0,2,0) and the
                // squared distance is 1. A zero-length segment gives NaN, which fails the range
                // test.
                float dot_ty = ((X.X * b.X) + (X.Y * b.Y) + (X.Z * b.Z)) / ((X.X * X.X) + (X.Y * X.Y) + (X.Z * X.Z));
                // The strict bounds mean points beyond either end miss, even when they are within
                // H.X of the end point.
                if (dot_ty > 0 && dot_ty < 1)
                {
                    Vector3 foot;
                    foot.X = dot_ty * X.X;
                    foot.Y = dot_ty * X.Y;
                    foot.Z = dot_ty * X.Z;

                    if ((b - foot).LengthSquared() < H.X * H.X)
                    {
                        // H.W 999 only shows a contact effect; any other value damages the shot.
                        if (H.W != 999)
                        {

                            set_bom(i, 1, P);

                            // Below 100, a hit also triggers hit stop and a camera shake.
                            if (H.W < 100)
                            {
                                all_e.set_hit_stop(new Vector4(0.5f, 0.5f, 2f, 0));
                                eye.set_shake(1.2f, 0.8f);
                            }
                            // Each hit costs 20 plus D of lifetime, which shortens both the hit
                            // segment and the drawn size, as well as D of HP.
                            gameObjects[i].LifeTime -= 20f;
                            gameObjects[i].LifeTime -= D;
                            gameObjects[i].HP -= D;
                        }

                        else
                        {
                            set_bom(i, 999, P);
                        }

                        // Damage is counted for every touching shot, including the 999 contact
                        // case.
                        D_2 += gameObjects[i].get_damage();
                    }
                }
            }

            if (D_2 > 0)
            {
                return D_2;
            }
            else
            {
                return 0;
            }
        }

        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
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
                // Unlike the segment test, this returns the stored hit size without lifetime
                // scaling.
                return gameObjects[i].get_hit_size();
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
                // Subtracts D through add_HP with no age check.
                gameObjects[i].add_HP(-D);
            }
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
            // The first pass uses whatever destination blend is currently set, and the second
            // repeats the draw with additive blending. The state is then restored to inverse
            // source alpha.
            DrawGameObjectsWithShaderInstancing(1f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        // シェーダで描画 DrawGameObjectsWithShaderInstancing
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
			// Each part draws in batches of up to MaxInstances, and the parameter arrays grow when
			// a part allows more instances than they hold.
			foreach (InstancedModelPart part in instancedModel.ModelParts)
			{
				if (instanceParam0.Length < part.MaxInstances)
				{
					instanceParam0 = new Vector4[part.MaxInstances];
					instanceParam1 = new Vector4[part.MaxInstances];
					instanceParam2 = new Vector4[part.MaxInstances];
				}

				Effect effect = part.Effect;
				// Param1 の w と Param2 は ==== シェーダー側の値と一致させること！ ==== です。

				part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());
				{
					int i = 0;
					while (i < gameObjectCount)
					{
						// With 80 shots and a limit of 50, the batches are 50 and 30; entries past
						// count keep older values but are not drawn.
						int count = Math.Min(gameObjectCount - i, part.MaxInstances);
						for (int j = 0; j < count; ++j)
						{
							instanceParam0[j].X = gameObjects[i].Position.X;
							instanceParam0[j].Y = gameObjects[i].Position.Y;
							instanceParam0[j].Z = gameObjects[i].Position.Z;
							// Drawn scale shrinks with remaining lifetime, so a shot with 60 of
							// 240 left draws at a quarter of its size.
							instanceParam0[j].W = gameObjects[i].Scale*scl * 
gameObjects[i].LifeTime / gameObjects[i].LifeTime_def;
							instanceParam1[j].X = gameObjects[i].RotateAxis.X;
							instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
							instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
							instanceParam1[j].W = gameObjects[i].Rotation;
							instanceParam2[j].X = gameObjects[i].color.X;
							instanceParam2[j].Y = gameObjects[i].color.Y;
							instanceParam2[j].Z = gameObjects[i].color.Z;
							instanceParam2[j].W = gameObjects[i].color.W;

							++i;
						}

						// ここでシェーダのパラメータをセットしています
						effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
						effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
						effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
						// Parameter changes only reach the shader after CommitChanges, so it must
						// precede part.Draw.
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
            // Always returns 0; collision for these shots goes through hit_check_damage_sord.
            return 0;
        }

    }
 }
