/*
 * Runs a pool of up to 50 short-lived shots. set_obj puts one shot in the next free slot. Update
 * moves and spins each live shot, grows it, sheds sparks through the shared All_effect early in
 * its life, and counts its LifeTime down; finished shots are swapped out past gameObjectCount, so
 * the first gameObjectCount entries of gameObjects are the live ones. hit_check_damage_sord tests
 * a point against each young shot's 150-unit sord_vector segment and sums their damage. Draw
 * renders the live shots twice with shader instancing, once faint and once additive, and
 * LoadContent must run before set_obj because it allocates the array.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using InstancePipeline;

namespace jalvaNex
{
    class jiki_pod_06_shot_02 : Microsoft.Xna.Framework.DrawableGameComponent
    {

        /// <summary>
        /// MAX leaves 10 slots above the initial count, but set_obj never fills past
        /// targetObjectCount.
        /// </summary>
        public const int InitialGameObjectCount = 50;
        protected const int MAX = InitialGameObjectCount + 10;
        EYE_STATE eye;
        Microsoft.Xna.Framework.Game this_game;

        /// <summary>
        /// Slots from 0 up to gameObjectCount hold live shots; later slots hold spent shots whose
        /// slots set_obj overwrites.
        /// </summary>
        enemy_02_shot_01_obj[] gameObjects;
        int gameObjectCount;

        System.Random rnd;
        Microsoft.Xna.Framework.Graphics.Model mod;
        InstancePipeline.InstancedModel instancedModel;
        int ef_timer;
        /// <summary>
        /// targetObjectCount caps spawning in set_obj and trims the live count at the end of
        /// UpdateGameObjects.
        /// </summary>
        private int targetObjectCount = InitialGameObjectCount;
        /// <summary>
        /// These per-instance buffers start at 50 entries and are replaced with larger ones when a
        /// model part allows more instances per draw call.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        All_effect all_e;
        jiki_02_shot_01_effect effect;

        /// <summary>
        /// The companion effect component gets the same seed and is registered with the game here,
        /// so it updates and draws on its own; DrawOrder 65 sets where this component draws among
        /// the others.
        /// </summary>
        public jiki_pod_06_shot_02(Microsoft.Xna.Framework.Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new System.Random(Random_Seed);

            effect = new jiki_02_shot_01_effect(game, E, AL, Random_Seed);
            game.Components.Add(effect);


            DrawOrder = 65;
        }
        /// <summary>
        /// The companion effect created in the constructor is disposed together with this
        /// component.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            effect.Dispose();
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            mod = Game.Content.Load<Model>("MODEL/jiki/raser/raser_shot");
            instancedModel = Game.Content.Load<InstancePipeline.InstancedModel>("MODEL/jiki/raser/raser_shot_in");
            // Shader instancing must be selected before the draw code writes the
            // ShaderInstanceParams arrays that the effect reads per instance.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);
            InitializeGameObjects();
        }
        private void InitializeGameObjects()
        {
            gameObjects = new enemy_02_shot_01_obj[MAX];
            gameObjectCount = 0;
        }



        /// <summary>
        /// Both loops run exactly once, so each call spawns at most one shot at P with Z forced to
        /// 0. s scales the base velocity (0, 0.02, 0): s = 50 gives (0, 1, 0) per update. The Y
        /// rotation gets a random offset from -180 to 179, because the upper bound of Next is
        /// exclusive, and the Y roll speed is a whole number from -10 to 10.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 r, float d,float s)
        {
            P.Z = 0.00f;
            float loop = 1;
            for (float i = 0; i < loop; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {

                    Vector3 speed = new Vector3(0, 0.02f, 0);
                    Vector4 ra = new Vector4(r.X, r.Y+ rnd.Next(-180,180), r.Z, 0);
                    Vector3 roll_v = new Vector3(0, 1f * rnd.Next(-10, 11), 0);

                    int loop2 = 1;
                    for (float j = 0; j < loop2; j++)
                    {
                        // When the pool already holds targetObjectCount shots the call spawns
                        // nothing and reports nothing.
                        if (gameObjectCount < targetObjectCount)
                        {
                            // The post-increment fills the slot and grows the count together, so
                            // the following lines reach the new shot as gameObjectCount - 1.
                            gameObjects[gameObjectCount++].set_obj(P, 30, 0.5f, 0f, speed*s, ra, roll_v, new Vector4(1.2f, 0.7f, 0.3f, 1f));
                            gameObjects[gameObjectCount - 1].set_HP(300);
                            float Dage = 25f;
                            gameObjects[gameObjectCount - 1].set_damage(Dage);
                            // Scale is read after set_obj, so the hit box X is 2.5 times the Scale
                            // that set_obj gave the shot, Y is half of that, and Z is the starting
                            // roll ra.Z; Update overwrites hit_size.Z on every frame.
                            float r2 = gameObjects[gameObjectCount - 1].Scale;
                            r2 *= 2.5f;
                            gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(r2, r2*0.5f, ra.Z, 50150.5f));
                        }
                    }

                }
            }
        }
        /// <summary>
        /// dt is computed but the movement uses fixed per-frame steps, so speed depends on the
        /// frame rate.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            UpdateGameObjects(dt);
            // The timer cycles through 0 to 100: when it reaches 101 it is reset to 0.
            ef_timer++;
            if (ef_timer > 100) ef_timer = 0;

        }

        /// <summary>
        /// i advances only past surviving shots, because removal swaps the last live shot into slot
        /// i and that shot must be checked in the same pass.
        /// </summary>
        private void UpdateGameObjects(float dt)
        {
            int i = 0;
            while (i < gameObjectCount)
            {
                {
                    if (gameObjects[i].Update(5, eye))
                    {
                        Vector3 speed = gameObjects[i].Velocity;
                        // Velocity is rotated about Z by move_roll.Z, so the shot travels along
                        // its roll: velocity (0, 1, 0) with move_roll.Z = π/2 moves by (-1, 0, 0).
                        speed = Vector3.Transform(speed, Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));
                        gameObjects[i].Position += speed;
                        gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                        gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                        // The Z rotation is set from move_roll.Z rather than accumulated, and the
                        // copy to hit_size.Z keeps the hit box facing the same way.
                        gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(gameObjects[i].move_roll.Z);
                        gameObjects[i].hit_size.Z = gameObjects[i].RotateAxis.Z;

                        // sord_vector is a 150-unit segment from Position, rotated like the
                        // movement; hit_check_damage_sord tests points against it.
                        Vector3 jj = new Vector3(0, 150, 0);
                        jj = Vector3.Transform(jj, Matrix.CreateRotationZ(gameObjects[i].hit_size.Z));
                        gameObjects[i].sord_vector = jj;

                        // Scale grows by 1 per update and stops once it reaches 15 or more, so a
                        // fractional start such as 14.5 ends at 15.5.
                        if (gameObjects[i].Scale < 15)
                        {
                            gameObjects[i].Scale++;
                        }

                        // Sparks appear on even LifeTime values while LifeTime stays above 85% of
                        // LifeTime_def. With LifeTime_def at 30 the limit is 25.5, so the values
                        // 30, 28 and 26 emit, three times three sparks.
                        if (gameObjects[i].LifeTime % 2 == 0 && gameObjects[i].LifeTime > gameObjects[i].LifeTime_def*0.85f)
                        {
                            float loop = 3;

                            // speed is normalised only after the shot has moved, so here it only
                            // sets the spark direction along the line of travel.
                            speed.Normalize();
                            Vector3 Shft = new Vector3(0, rnd.Next(0, 2), 0);
                            Shft = Vector3.Transform(Shft, Matrix.CreateRotationZ(MathHelper.ToRadians(rnd.Next(-180, 180))));
                            for (float j = 0; j < loop; j++)
                            {
                                // Spark j lies about 10×(j+1) units ahead, give or take 2×(j+1),
                                // plus a random 0- or 1-unit sideways offset.
                                Vector3 Shft2 = speed * (10f + rnd.Next(-2, 3)) * (j + 1) +Shft;
                                // The spark size falls with distance and is capped at 1.25: about
                                // 10 units away gives 1.0, about 30 units gives roughly 0.33.
                                float scl_won = 10 / Shft2.Length();
                                if (scl_won > 1.25f) scl_won = 1.25f;
                                float ra = ((float)rnd.NextDouble() - 0.5f) * 45;
                                float scl = (2 + (float)rnd.NextDouble() * 2) * scl_won;
                                all_e.light_01.set_obj(gameObjects[i].Position + Shft2, 1, new Vector3(0, 0.35f, 0), new Vector3(0, 0, ra + MathHelper.ToDegrees(gameObjects[i].move_roll.Z)), Vector3.Zero, scl, -scl * 0.08f, new Vector4(1, 0.1f, 0.25f, 0.2f));
                            }
                        }

                        // LifeTime is counted down only after the spark test has read it, and only
                        // surviving shots move i forward.
                        gameObjects[i].LifeTime -= 1;
                        i++;
                    }
                    else
                    {
                        // Shots that end with negative HP go through set_bom before removal; the
                        // others are removed without it.
                        if (gameObjects[i].HP < 0)
                        {
                            set_bom(i, 0, Vector3.Zero);
                        }
                        void_obj(i);
                        continue;
                    }
                }
            
            }
            // If targetObjectCount has been lowered, the live count is cut to it, and the shots
            // above the cut drop out without going through removal.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }
        /// <summary>
        /// Swap-removal: the last live shot fills slot i, the count shrinks by one, and the removed
        /// shot moves just past the live range where set_obj can reuse its slot.
        /// </summary>
        private void void_obj(int i)
        {
            enemy_02_shot_01_obj tmp_b = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = tmp_b;
        }
        private void set_bom(int i, int ht, Vector3 TP)
        {
            
        }

        /// <summary>
        /// Sums the damage of every shot whose sord_vector segment passes within reach of P, and
        /// spawns a spark at the nearest point of each segment that hits.
        /// </summary>
        public float hit_check_damage_sord(Vector3 P, Vector4 H, float D)
        {
            float ret_damage = 0;

            for (int i = 0; i < gameObjectCount; i++)
            {
                // Only shots whose LifeTime is still above 80% of LifeTime_def can hit.
                if (gameObjects[i].LifeTime > gameObjects[i].LifeTime_def*0.8f)
                {
                    Vector3 sord_dist = gameObjects[i].sord_vector;
                    Vector3 sord_jiki = P - gameObjects[i].Position;

                    // dot is the projection of P - Position onto sord_vector as a fraction of its
                    // length. Only values strictly between 0 and 1 go on, so points off either end
                    // of the segment are ignored.
                    float dot = (sord_dist.X * sord_jiki.X + sord_dist.Y * sord_jiki.Y + sord_dist.Z * sord_jiki.Z);
                    dot /= (sord_dist.X * sord_dist.X + sord_dist.Y * sord_dist.Y + sord_dist.Z * sord_dist.Z);
                    if (dot > 0 && dot < 1)
                    {
                        Vector3 ne_pos;
                        ne_pos.X = dot * sord_dist.X;
                        ne_pos.Y = dot * sord_dist.Y;
                        ne_pos.Z = dot * sord_dist.Z;

                        // Example: sord_vector (0, 150, 0) and P - Position (3, 75, 0) give dot =
                        // 0.5, closest point (0, 75, 0) and squared distance 9; with H.X = 2 and
                        // Scale = 15 the limit is 4 + 56.25 = 60.25, so it hits.
                        if ((sord_jiki - ne_pos).LengthSquared() < H.X * H.X + gameObjects[i].Scale * gameObjects[i].Scale * 0.25f)
                        {
                            ret_damage += gameObjects[i].damage;
                            float stp = H.W;
                            // The hit type comes from all_e using H.W; type 1 doubles the spark
                            // scale to 4–8, and other types keep it at 2–4.
                            float hit_type = all_e.get_hit_type(0, stp);
                            Vector3 tp= P - (gameObjects[i].Position + sord_dist * dot);
                            tp = Vector3.Zero;
                            if (hit_type == 1)
                            {   
                                float loop = 1;
                                float ra = ((float)rnd.NextDouble() - 0.5f) * 45;
                                for (float j = 0; j < loop; j++)
                                {
                                    float scl = (2 + (float)rnd.NextDouble() * 2) * 2;
                                    all_e.light_01.set_obj(gameObjects[i].Position + sord_dist * dot + tp, 1, new Vector3(0, 0.35f, 0), new Vector3(0, 0, ra + MathHelper.ToDegrees(gameObjects[i].move_roll.Z)), Vector3.Zero, scl, -scl * 0.08f, new Vector4(1, 0.4f, 0.15f, 0.2f));
                                }
                            }
                            else
                            {
                                float loop = 1;
                                float ra = ((float)rnd.NextDouble() - 0.5f) * 45;
                                for (float j = 0; j < loop; j++)
                                {
                                    float scl = (2 + (float)rnd.NextDouble() * 2) * 1;
                                    all_e.light_01.set_obj(gameObjects[i].Position + sord_dist * dot , 1, new Vector3(0, 0.35f, 0), new Vector3(0, 0, ra + MathHelper.ToDegrees(gameObjects[i].move_roll.Z)), Vector3.Zero, scl, -scl * 0.08f, new Vector4(1, 0.4f, 0.15f, 0.2f));
                                }

                            }
                            
                        }
                    }
                }

            }


                // The summed damage is returned, or 0 when no shot hit.
                if (ret_damage > 0)
                {
                    return ret_damage;
                }

                return 0;
        }
        /// <summary>
        /// The live count is the upper bound for the index-based getters below.
        /// </summary>
        public int get_max()
        {
            return gameObjectCount;
        }
        /// <summary>
        /// Indices above gameObjectCount give a zero vector instead of reading the array.
        /// </summary>
        public Vector3 get_pos(int i)
        {
            Vector3 B = Vector3.Zero;
            if (i <= gameObjectCount)
            {
                B = gameObjects[i].Position;
            }
            return B;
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
        /// The shot's HP drops by D; its own Update decides whether it ends, and set_bom runs only
        /// if HP is below zero by then.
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
            // Nothing is drawn and no effect is begun when there are no live shots.
            if (gameObjectCount < 1) return;
            DrawGameObjects();
        }

        /// <summary>
        /// The first pass draws the shots small (0.6×) and faint (alpha × 0.4) with technique 0
        /// under the current blending. The second draws them large (2×) with technique 1 under
        /// additive blending, then restores InverseSourceAlpha for the components drawn after this
        /// one.
        /// </summary>
        private void DrawGameObjects()
        {
            DrawGameObjectsWithShaderInstancing(0.6f,0,0.4f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(2f,1,1);
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        /// <summary>
        /// Live shots are sent in batches of at most MaxInstances per model part: position and
        /// scaled size, rotation axis and angle, and colour with faded alpha go into three Vector4
        /// arrays.
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(float scl,int tec,float alf)
        {

            foreach (InstancedModelPart modelPart in instancedModel.ModelParts)
            {
                if (instanceParam0.Length < modelPart.MaxInstances)
                {
                    instanceParam0 = new Vector4[modelPart.MaxInstances];
                    instanceParam1 = new Vector4[modelPart.MaxInstances];
                    instanceParam2 = new Vector4[modelPart.MaxInstances];
                }
                Effect effect = modelPart.Effect;
                modelPart.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), tec);
                // Example: 60 live shots with MaxInstances 50 give two draws, one of 50 and one of
                // 10 instances.
                for (int j = 0; j < gameObjectCount; j += modelPart.MaxInstances)
                {
                    int instanceCount = Math.Min(gameObjectCount - j, modelPart.MaxInstances);
                    for (int i = 0; i < instanceCount; i++)
                    {
                        instanceParam0[i].X = gameObjects[j + i].Position.X;
                        instanceParam0[i].Y = gameObjects[j + i].Position.Y;
                        instanceParam0[i].Z = gameObjects[j + i].Position.Z;
                        instanceParam0[i].W = gameObjects[j + i].Scale*scl;
                        instanceParam1[i].X = gameObjects[j + i].RotateAxis.X;
                        instanceParam1[i].Y = gameObjects[j + i].RotateAxis.Y;
                        instanceParam1[i].Z = gameObjects[j + i].RotateAxis.Z;
                        instanceParam1[i].W = gameObjects[j + i].Rotation;
                        instanceParam2[i].X = gameObjects[j + i].color.X;
                        instanceParam2[i].Y = gameObjects[j + i].color.Y;
                        instanceParam2[i].Z = gameObjects[j + i].color.Z;
                        // Alpha fades with the life left: color.W 1, half of LifeTime_def
                        // remaining and alf 0.4 give 0.2.
                        instanceParam2[i].W = gameObjects[j + i].color.W* gameObjects[j + i].LifeTime / gameObjects[j + i].LifeTime_def * alf;
                        
                    }
                    // The whole arrays are uploaded each batch; entries past instanceCount may
                    // hold old data, but only instanceCount instances are drawn.
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    effect.CommitChanges();
                    modelPart.Draw(instanceCount);
                }
                modelPart.End_tec(tec);
            }
        }





        /// <summary>
        /// This method always reports zero damage; the segment test is in hit_check_damage_sord.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }

    }


}
