/*
 * Manages a pool of up to 500 enemy projectiles. It spawns them with speed, HP and damage scaled
 * by the caller's level and the game difficulty, moves them each update, tests them against a
 * point-with-radius hit, and draws them with shader instancing. set_obj appends a shot.
 * UpdateGameObjects moves live shots and swap-removes finished ones, spawning explosions, items
 * and score when a shot leaves with negative HP. hit_check_damage_sord and set_damage lower HP,
 * and void_shot makes it negative on every shot. Both drawn size and collision length scale by
 * LifeTime / LifeTime_def, so shots shrink as their lifetime runs down.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using InstancePipeline;

namespace jalvaNex
{
    class boss_02_shot_04 : Shot_base_enemy
    {

        public const int InitialGameObjectCount = 500;
        /// <summary>
        /// Ten spare slots above targetObjectCount; only the first gameObjectCount entries are
        /// live.
        /// </summary>
        protected const int MAX = InitialGameObjectCount + 10;

        EYE_STATE eye;
        Game this_game;

        boss_01_shot_02_obj[] gameObjects;
        int gameObjectCount = 0;
        int targetObjectCount = InitialGameObjectCount;
        Random rnd;

        Model mod;//enemy_main
        InstancedModel instancedModel;//enemy_main
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];

        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];
        /// <summary>
        /// Counter that climbs by one per update and returns to 0 after passing 100.
        /// </summary>
        int ef_timer;
        enemy_02_shot_01_effect effect;

        /// <summary>
        /// When positive, shots destroyed with negative HP drop an item and add 200 score.
        /// </summary>
        float limit_timer;

        public boss_02_shot_04(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new Random(Random_Seed);

            // Added to game.Components so the game runs it alongside this component; Dispose
            // disposes it too.
            effect = new enemy_02_shot_01_effect(game, E, AL, Random_Seed);
            game.Components.Add(effect);

            DrawOrder = 70;
        }



        protected override void Dispose(bool disposing)
        {
            effect.Dispose();
            base.Dispose(disposing);
        }
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>(@"MODEL/ENEMY/ST1/e02s/enemy_02_shot");
            instancedModel = this_game.Content.Load<InstancedModel>(@"MODEL/ENEMY/ST1/e02s/enemy_02_shot_in");

            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            InitializeGameObjects();
        }
        void InitializeGameObjects()
        {
            gameObjects = new boss_01_shot_02_obj[MAX];

            gameObjectCount = 0;
        }

        public void set_obj(int M, Vector3 P, Vector3 r, float d, float s)
        {
            // Flattens the spawn point onto the Z = 0 plane.
            P.Z = 0;
            float numX = 1;
            for (float j = 0; j < numX; j++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    P.Z = 0;
                    Vector3 vel;
                    // Forward speed along local +Y. Example: d = 1, difficulty 2 gives 0.45 + 0.05
                    // + 0.1 = 0.6, then multiplied by s.
                    vel = new Vector3(0, 0.45f + d * 0.05f + all_e.get_dif() * 0.05f, 0);

                    Vector4 rot = new Vector4(r.X, r.Y, r.Z, 0);
                    Vector3 spin;
                    // Random Z spin in the range -5 to just under 5 after scaling by 10.
                    spin = new Vector3(0, 0, ((float)rnd.NextDouble() - 0.5f));
                    spin *= 10;

                    for (float i = 0; i < 1; i++)
                    {
                        if (gameObjectCount < targetObjectCount)
                        {
                            gameObjects[gameObjectCount++].set_obj(M, P, 240, 1.0f + d, 0, vel * s, rot, spin, new Vector4(1.25f, 0.2f, 0.7f, 1));

                            float MHP;
                            // Example: d = 1, difficulty 2 gives HP 30 + 30 = 60.
                            MHP = 30.0f * d + all_e.get_dif() * 15;
                            gameObjects[gameObjectCount - 1].set_HP(MHP);

                            float DM;
                            // Example: d = 1, difficulty 2 gives 1.2 + 1 + 3 = 5.2, stored as
                            // 0.52.
                            DM = 1.2f + 1.0f * d + all_e.get_dif() * 1.5f;
                            gameObjects[gameObjectCount - 1].set_damage(DM * 0.1f);

                            float hitS;
                            float hitH;
                            // Collision segment length is 2.5 times the shot's scale and the
                            // second component is half that; Z starts at the spawn angle rot.Z.
                            hitS = gameObjects[gameObjectCount - 1].Scale;
                            hitS *= 2.5f;
                            hitH = hitS * 0.5f;
                            gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(hitS, hitH, rot.Z, 50000 + 150 + 0.2f));
                        }
                    }
                }
            }
        }
        protected override void UpdateGameObjects(float dt)
        {
            // Advanced once per update call.
            ef_timer++;
            if (ef_timer > 100)
            {
                ef_timer = 0;
            }

			for (int i = 0; i < gameObjectCount; )
			{
                // Shots advance with a fixed step of 1 regardless of dt.
                if (gameObjects[i].Update(1, eye))
                {
                    Vector3 pos_vec;
                    pos_vec = gameObjects[i].Velocity;
                    // Rotates the local velocity by the heading about Z: (0, v, 0) at a heading of
                    // pi/2 becomes (-v, 0, 0).
                    pos_vec = Vector3.Transform(pos_vec, Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));
                    gameObjects[i].Position += pos_vec;

                    gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                    gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                    // The visible Z rotation is set to the heading each frame, and hit_size.Z
                    // copies it so the collision segment points the same way.
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(gameObjects[i].move_roll.Z);
                    gameObjects[i].hit_size.Z = gameObjects[i].RotateAxis.Z;

                    i++;
                }
                else
                {
                    // Negative HP marks a destroyed shot; a shot removed with HP of 0 or more
                    // leaves with no explosion, item or score.
                    if (gameObjects[i].HP < 0)
                    {
                        set_bom(i, 0, Vector3.Zero);
                        if (limit_timer > 0)
                        {
                            all_e.item.set_obj(gameObjects[i].Position, 1, gameObjects[i].color, 1.0f * gameObjects[i].Scale, 0.6f, 120);
                            all_e.add_score(200);
                        }
                        all_e.se.play_se_bom(4);
                    }
                    // The last live shot is swapped into slot i, and i is not advanced, so that
                    // shot is processed in this same pass.
                    void_obj(i);
                }
			}
			// Trims the live count if targetObjectCount was lowered below it.
			if (targetObjectCount < gameObjectCount)
			{
				gameObjectCount = targetObjectCount;
			}
		}

        /// <summary>
        /// Swaps slot i with the last live slot and shrinks the count; order is not kept.
        /// </summary>
        private void void_obj(int i)
        {
            boss_01_shot_02_obj tmp = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = tmp;
        }
        /// <summary>
        /// ht 0 and 1 spawn bom_ef with different flag pairs, and 999 spawns a bom_ef_2 burst; any
        /// other value does nothing.
        /// </summary>
        private void set_bom(int i, int ht, Vector3 TP)
        {
            Vector4 cor = gameObjects[i].color;
            cor.W = 0.5f;

            if (ht == 0)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 1, 0, cor);
            }
            if (ht == 1)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 0, 1, cor);
            }
            if (ht == 999)
            {
                // Places the burst halfway between the shot and the hitting point TP.
                Vector3 mid_pos = TP - gameObjects[i].Position;
                mid_pos = mid_pos * 0.5f + gameObjects[i].Position;
                all_e.bom_ef_2.set_obj_2(mid_pos, 1, 15, new Vector2(1, 1), 0.1f, 0.05f, 0.8f, -0.02f, cor);
 
            }
 
        }

        /// <summary>
        /// For each shot, takes a segment from its position along its heading and tests whether
        /// point P lies within radius H.X of it. It returns the summed damage of every shot
        /// touched, or 0.
        /// </summary>
        public float hit_check_damage_sord(Vector3 P, Vector4 H, float D)
        {
            float Damage = 0;
            for (int i = 0; i < gameObjectCount; i++)
            {
                float ScalX;
                Vector3 RootAxis;
                // Segment length shrinks with remaining lifetime: hit_size.X 5 at half lifetime
                // gives 2.5. At 0 the divisor below is 0, dot becomes NaN, and the range test
                // rejects the shot.
                ScalX = gameObjects[i].hit_size.X * gameObjects[i].LifeTime / gameObjects[i].LifeTime_def;
                RootAxis = new Vector3(0, ScalX, 0);
                RootAxis = Vector3.Transform(RootAxis, Matrix.CreateRotationZ(gameObjects[i].hit_size.Z));

                Vector3 c;
                c = P - gameObjects[i].Position;

                float dot;
                // Projection parameter of c onto the segment, (axis·c) / |axis|²; only 0 < dot < 1
                // (strictly between the endpoints) goes on to the distance test.
                dot = (RootAxis.X * c.X + RootAxis.Y * c.Y + RootAxis.Z * c.Z) / (RootAxis.X * RootAxis.X + RootAxis.Y * RootAxis.Y + RootAxis.Z * RootAxis.Z);
                if (0 < dot && dot < 1)
                {
                    Vector3 d;
                    d.X = dot * RootAxis.X;
                    d.Y = dot * RootAxis.Y;
                    d.Z = dot * RootAxis.Z;
                    // Squared distance from P to its closest point on the segment, compared with
                    // the squared radius.
                    if ((c - d).LengthSquared() < H.X * H.X)
                    {
                        // H.W of 999 only spawns the midpoint burst and leaves the shot unharmed;
                        // below 100 it also adds hit stop, shake and a hit explosion; other values
                        // only apply damage.
                        if (H.W != 999)
                        {
                            if (H.W < 100)
                            {
                                all_e.set_hit_stop(new Vector4(0.5f, 0.5f, 2.0f, 0));
                                eye.set_shake(1.2f, 0.8f);
                                set_bom(i, 1, P);
                            }
                            // Lifetime drops by 10 plus D and HP by D. Example: D 5 takes 15 off
                            // LifeTime, so the shot also shortens and shrinks on screen.
                            gameObjects[i].LifeTime -= 10;
                            gameObjects[i].LifeTime -= D;
                            gameObjects[i].HP -= D;
                        }
                        else
                        {
                            set_bom(i, 999, P);
                        }
                        Damage += gameObjects[i].get_damage();
                    }
                }
            }
            // A total of 0 or less comes back as 0.
            if (Damage > 0)
            {
                return Damage;
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Makes every live shot's HP negative, which is the condition UpdateGameObjects checks to
        /// give a removed shot its explosion, sound and, with limit_timer positive, item and score.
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
        /// Live shot count, the upper bound for the index-based accessors below.
        /// </summary>
        public int get_max()
        {
            return gameObjectCount;
        }
        /// <summary>
        /// Indexes above gameObjectCount return Vector3.Zero.
        /// </summary>
        public Vector3 get_pos(int i)
        {
            Vector3 t1 = Vector3.Zero;
            if (i <= gameObjectCount)
            {
                t1 = gameObjects[i].Position;
            }
            return t1;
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
        /// Lowers the shot's HP by D through add_HP.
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
                return;

            DrawGameObjects();
        }
        private void DrawGameObjects()
        {
            DrawGameObjectsWithShaderInstancing(1);
            // The second pass blends additively, then the default InverseSourceAlpha destination
            // blend is restored for later drawing.
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1);
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancedModelPart instancedModelPart in instancedModel.ModelParts)
            {
                // Grows all three arrays together so they can always hold one full batch.
                if (instanceParam0.Length < instancedModelPart.MaxInstances)
                {
                    instanceParam0 = new Vector4[instancedModelPart.MaxInstances];
                    instanceParam1 = new Vector4[instancedModelPart.MaxInstances];
                    instanceParam2 = new Vector4[instancedModelPart.MaxInstances];
                }

                Effect effect = instancedModelPart.Effect;

                // Uses the shared camera from eye, not a camera of its own.
                instancedModelPart.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                // Batch instances when the MaxInstances is lower than the instances count.
                for (int currentInstancesCount = 0; currentInstancesCount < gameObjectCount; )
                {
                    int instancesCount = Math.Min(gameObjectCount - currentInstancesCount, instancedModelPart.MaxInstances);
                    for (int i = 0; i < instancesCount; i++)
                    {
                        instanceParam0[i].X = gameObjects[currentInstancesCount].Position.X;
                        instanceParam0[i].Y = gameObjects[currentInstancesCount].Position.Y;
                        instanceParam0[i].Z = gameObjects[currentInstancesCount].Position.Z;
                        // Drawn size follows remaining lifetime: Scale 2 at LifeTime 120 of 240
                        // draws at 1.
                        instanceParam0[i].W = gameObjects[currentInstancesCount].Scale * scl * gameObjects[currentInstancesCount].LifeTime / gameObjects[currentInstancesCount].LifeTime_def;

                        instanceParam1[i].X = gameObjects[currentInstancesCount].RotateAxis.X;
                        instanceParam1[i].Y = gameObjects[currentInstancesCount].RotateAxis.Y;
                        instanceParam1[i].Z = gameObjects[currentInstancesCount].RotateAxis.Z;
                        instanceParam1[i].W = gameObjects[currentInstancesCount].Rotation;

                        instanceParam2[i].X = gameObjects[currentInstancesCount].color.X;
                        instanceParam2[i].Y = gameObjects[currentInstancesCount].color.Y;
                        instanceParam2[i].Z = gameObjects[currentInstancesCount].color.Z;
                        instanceParam2[i].W = gameObjects[currentInstancesCount].color.W;

                        currentInstancesCount++;
                    }

                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    effect.CommitChanges();
                    instancedModelPart.Draw(instancesCount);
                }
                instancedModelPart.End();
            }
        }

        /// <summary>
        /// Always returns 0 here; collision damage comes from hit_check_damage_sord.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }
    }

}
