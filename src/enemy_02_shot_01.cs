/*
 * Manages a pool of one kind of enemy projectile. set_obj fills the next free slot,
 * UpdateGameObjects moves every live shot and spawns its trail, and hit_check_damage_sord tests a
 * point against each shot as a line segment. Live shots occupy slots 0 to gameObjectCount - 1, and
 * a dead one is swapped with the last live one, so slot order changes over time. A shot that
 * leaves the pool with negative HP produces an explosion, an item, score and a sound through the
 * shared All_effect. Drawing uses shader instancing in batches, twice per frame, with the second
 * pass additive.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using InstancePipeline;
#endregion

namespace jalvaNex    {
    class enemy_02_shot_01 : Shot_base_enemy    {
        private Game this_game;
        private EYE_STATE eye;
        /// <summary>
        /// At most 500 shots are live at once inside a 510-slot array; set_obj refuses new shots
        /// once targetObjectCount is reached.
        /// </summary>
        public const int InitialGameObjectCount = 500;
        protected const int MAX = 510;

        enemy_02_shot_01_obj[] gameObjects;
        int gameObjectCount;
        int targetObjectCount = InitialGameObjectCount;
        Random rnd;
        Model mod;

        int ef_timer;
        enemy_02_shot_01_effect effect;
        InstancedModel instancedModel;
        /// <summary>
        /// Per-instance shader data for one batch, regrown to a model part's MaxInstances when that
        /// is larger than 50.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        public enemy_02_shot_01(Game game,EYE_STATE E, All_effect AL,int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            // all_e is inherited from Shot_base_enemy; spawning, scoring, items and blasts all go
            // through it.
            all_e = AL;
            rnd = new Random(Random_Seed);

            // The trail effect is its own component added to the game, so it updates and draws
            // separately; Dispose releases it together with this pool.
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
            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST1/e02s/enemy_02_shot");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST1/e02s/enemy_02_shot_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            InitializeGameObjects();
        }
        void InitializeGameObjects()
        {
            gameObjects = new enemy_02_shot_01_obj[MAX];
            gameObjectCount = 0;
        }
        public void set_obj(Vector3 P, Vector3 r, float d,float s)
        {
            // Shots live in the Z = 0 plane, so the incoming depth is discarded.
            P.Z = 0f;
            float X = 1f;
            // Both loops run exactly once, so each call adds at most one shot.
            for (float i = 0; i < X; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    // Speed grows with d and difficulty. With d = 1 and dif = 2 it is 0.45+0.05+0.1
                    // = 0.6, then multiplied by s.
                    Vector3 vel = new Vector3(0f, 0.45f + (d * 0.05f) + (all_e.get_dif() * 0.05f), 0f);
                    Vector4 R = new Vector4(r.X, r.Y, r.Z, 0f);
                    // Random spin about Z in the range -5 to 5.
                    Vector3 rr = new Vector3(0, 0,((float)rnd.NextDouble() - 0.5f));
                    rr *= 10f;
                    for (float j = 0f; j < 1; j++)
                    {
                        if (gameObjectCount < targetObjectCount)
                        {
                            gameObjects[gameObjectCount++].set_obj(P, 120f, 1f + d, 0f, vel * s, R, rr,new Vector4(0f,1f,0.3f,1f));
                            // HP is 30 per d plus 15 per difficulty step, and damage is 0.2 per
                            // unit of (1 + d + difficulty): with d = 1 and difficulty 2 that gives
                            // HP 60 and damage 0.8.
                            float sk = 30f * d + all_e.get_dif() * 15f;
                            gameObjects[gameObjectCount - 1].set_HP(sk);
                            float skk = (1f + 1f * d + all_e.get_dif() * 1f);
                            gameObjects[gameObjectCount - 1].set_damage(skk * 0.2f);
                            // Hit length is 2.5 times the Scale the slot reports after set_obj and
                            // hit width is half of that; hit_size.Z starts at the shot's Z
                            // rotation.
                            float ssk = gameObjects[gameObjectCount - 1].Scale;
                            ssk *= 2.5f;
                            gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(ssk, ssk * 0.5f, R.Z,50150.5f));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Swaps slot i with the last live slot and shrinks the count in constant time. The shot
        /// moved into i has not been updated yet this frame, which is why the update loop does not
        /// advance i after a removal.
        /// </summary>
        void void_obj(int i)
        {
            enemy_02_shot_01_obj sw;
           
            sw = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = sw;
        }
        protected override void UpdateGameObjects(float dt)
        {
            ef_timer++;
            if (ef_timer > 100)
            {
                ef_timer = 0;
            }

            for (int i = 0; i < gameObjectCount; )
            {
                // Update returns false when the shot should leave the pool.
                if (gameObjects[i].Update(1.0f,eye))
                {
                    Vector3 V = gameObjects[i].Velocity;

                    // Stored velocity points along local +Y and is turned by move_roll.Z each
                    // frame, so changing move_roll steers the shot without touching Velocity.
                    V = Vector3.Transform(V, Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));
                    gameObjects[i].Position += V;
                    gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                    gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(gameObjects[i].move_roll.Z);
                    // Copying the heading into hit_size.Z keeps the collision segment in
                    // hit_check_damage_sord lined up with the drawn shot.
                    gameObjects[i].hit_size.Z = gameObjects[i].RotateAxis.Z;
                    // Trail particles are emitted on even action_timer values.
                    if (gameObjects[i].action_timer % 2 == 0f)
                    {
                        effect.set_obj_3(gameObjects[i].Position, 1, 0.15f, 1f, 0.2f, new Vector4(0.2f, 1f, 0.2f, 0.5f));
                    }
                    i++;
                }
                else
                {
                    // Only HP below zero counts as destroyed; a shot removed with HP of zero or
                    // more gives no reward.
                    if (gameObjects[i].HP < 0)
                    {
                        set_bom(i, 0, Vector3.Zero);
                        all_e.item.set_obj(gameObjects[i].Position, 2, gameObjects[i].color, 1.0f * gameObjects[i].Scale, 0.6f ,120f);
                        all_e.add_score(250f);
                        all_e.se.play_se_bom(4);
                    }
                    void_obj(i); 
                }
            }
            // Trims the live count if targetObjectCount has been lowered below it.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }
        /// <summary>
        /// ht picks the effect: 0 is the destruction blast, 1 a hit blast at the shot, and 999 an
        /// effect halfway between the shot and TP. Any other value spawns nothing.
        /// </summary>
        void set_bom(int i, int ht, Vector3 TP)
        {
          
            Vector4 C;
            C = gameObjects[i].color;
            C.W = 0.5f;
            if (ht == 0)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 2, 0, C);
            }
            if (ht == 1)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 3, 1, C);
            }
            if (ht == 999)
            {
                Vector3 al = TP - gameObjects[i].Position;
                al = al * 0.5f + gameObjects[i].Position;
                all_e.bom_ef_2.set_obj_2(al, 1, 15f, new Vector2(1f, 1f), 0.1f, 0.05f, 0.8f, -0.02f, C);
            }
        }
        /// <summary>
        /// Treats each shot as a segment starting at its position, with length hit_size.X scaled by
        /// the fraction of life left and turned by hit_size.Z. Returns the summed damage of every
        /// shot whose segment lies within H.X of P.
        /// </summary>
        public float hit_check_damage_sord(Vector3 P, Vector4 H, float D)
        {
            float da = 0f;
            for (int i = 0; i < gameObjectCount; i++)
            {
                float X = gameObjects[i].hit_size.X * (gameObjects[i].LifeTime / gameObjects[i].LifeTime_def);
                Vector3 kh = new Vector3(0f, X, 0f);
                kh = Vector3.Transform(kh, Matrix.CreateRotationZ(gameObjects[i].hit_size.Z));
                Vector3 d = kh;
                Vector3 p = P - gameObjects[i].Position;
                // t is P's projection onto the segment as a fraction of its length, and only 0 < t
                // < 1 counts, so points beyond either end miss. Example: shot at origin, heading
                // 0, length 5, P = (1, 2, 0): d = (0, 5, 0), t = 10 / 25 = 0.4, the closest point
                // is (0, 2, 0), and squared distance 1 is under 1 + 0.5 for H.X = 1, so it hits. A
                // zero-length segment yields NaN and never hits.
                float t = (d.X * p.X + d.Y * p.Y + d.Z * p.Z) / (d.X * d.X + d.Y * d.Y + d.Z * d.Z);
                if (t > 0 && t < 1)
                {
                    Vector3 k;
                    k.X = t * d.X;
                    k.Y = t * d.Y;
                    k.Z = t * d.Z;
                    if ((p - k).LengthSquared() < H.X * H.X + 0.5f)
                    {
                        // H.W of 999 marks a contact that only spawns the midpoint effect and
                        // leaves the shot unharmed. Any other contact costs the shot 10 life and D
                        // HP, and an H.W below 100 also shakes the camera.
                        if (H.W != 999f)
                        {
                            set_bom(i, 1, P);
                            if (H.W < 100)
                            {
                                eye.set_shake(0.5f, 0.8f);
                            }
                            gameObjects[i].LifeTime -= 10f;
                            gameObjects[i].HP -= D;
                        }
                        else{
                            set_bom(i, 999, P);
                        }
                        da += gameObjects[i].get_damage();
                    }
                }
            }

            // Damage from overlapping shots adds up; a total of zero or less returns 0.
            if (da > 0f)
            {
                return da;
            }
            return 0f;

        }

        public int get_max()
        {
            return gameObjectCount;
        }
        public Vector3 get_pos(int i)
        {
            Vector3 V = Vector3.Zero;
            if (i <= gameObjectCount)
            {
                V = gameObjects[i].Position;
            }
            return V;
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
        void DrawGameObjects()
        {
            // The second pass redraws the same instances with DestinationBlend One, adding them
            // over the first pass for a brighter result. It then restores InverseSourceAlpha so
            // later draws blend normally.
            DrawGameObjectsWithShaderInstancing(1f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }
        void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // Resize the instance arrays if this model part has more instances than we can currently fit.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }

                Effect effect = part.Effect;

                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                // Draw the mesh multiple times to fit all of the instances into the graphics card's register space.
                for (int index = 0, instanceBufferSize; index < gameObjectCount; )
                {
                    // Each batch takes up to MaxInstances shots, so 130 shots with MaxInstances 60
                    // give batches of 60, 60 and 10. index advances inside the inner loop, which
                    // moves the outer loop forward.
                    instanceBufferSize = Math.Min(gameObjectCount - index, part.MaxInstances);

                    for (int i = 0; i < instanceBufferSize; i += 1)
                    {
                    
                            instanceParam0[i].X = gameObjects[index + 0].Position.X;
                            instanceParam0[i].Y = gameObjects[index + 0].Position.Y;
                            instanceParam0[i].Z = gameObjects[index + 0].Position.Z;
                            // Drawn size shrinks with the fraction of life left, matching the
                            // shrinking hit length.
                            instanceParam0[i].W = gameObjects[index + 0].Scale * scl * (gameObjects[index + 0].LifeTime / gameObjects[index + 0].LifeTime_def);

                            instanceParam1[i].X = gameObjects[index + 0].RotateAxis.X;
                            instanceParam1[i].Y = gameObjects[index + 0].RotateAxis.Y;
                            instanceParam1[i].Z = gameObjects[index + 0].RotateAxis.Z;
                            instanceParam1[i].W = gameObjects[index + 0].Rotation;

                            instanceParam2[i].X = gameObjects[index + 0].color.X;
                            instanceParam2[i].Y = gameObjects[index + 0].color.Y;
                            instanceParam2[i].Z = gameObjects[index + 0].color.Z;
                            instanceParam2[i].W = gameObjects[index + 0].color.W;
                            index += 1;
                    }

                    // Only the first instanceBufferSize entries are drawn; entries past them keep
                    // data from earlier batches.
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    effect.CommitChanges();

                    part.Draw(instanceBufferSize);
                }

                part.End();
            }
        }

        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0f;
        }
    }

}
