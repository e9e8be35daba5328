/*
 * Runs a pool of enemy shots. set_obj appends a shot, and UpdateGameObjects moves, spins and ages
 * the live shots and swaps dead ones out of the live range. hit_check_damage_sord tests a point
 * against each young shot's line segment and returns the summed damage, and Draw renders the pool
 * with hardware instancing in two blended passes. Live shots are the first gameObjectCount entries
 * of gameObjects, which is created in LoadContent, so LoadContent must run before the pool is
 * used. eye supplies camera data, and all_e supplies shared effects, items and score.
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
    class boss_03_shot_04 : Shot_base_enemy
    {
        /// <summary>
        /// Live shots are capped at targetObjectCount, 100, although the array holds MAX, 110,
        /// slots.
        /// </summary>
        public const int InitialGameObjectCount = 100;
        protected const int MAX = 110;
        EYE_STATE eye;
        Game this_game;
        enemy_02_shot_01_obj[] gameObjects;
        int gameObjectCount;
        int targetObjectCount = InitialGameObjectCount;
        System.Random rnd;
        Model mod;
        InstancedModel instancedModel;
        /// <summary>
        /// Per-instance shader data for one batch; these arrays start at 50 entries and grow to a
        /// model part's MaxInstances when drawing.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];
        int ef_timer;
        enemy_02_shot_01_effect effect;
        float limit_timer;

        public boss_03_shot_04(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new System.Random(Random_Seed);
            effect = new enemy_02_shot_01_effect(game, E, AL, Random_Seed);
            // Added to the game's component list so the game drives it; Dispose releases it before
            // the base class.
            game.Components.Add(effect);
            base.DrawOrder = 65;
        }

        protected override void Dispose(bool disposing)
        {
            effect.Dispose();
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/jiki/raser/raser_shot");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/raser/raser_shot_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.HardwareInstancing, null);
            InitializeGameObjects();
        }

        void InitializeGameObjects()
        {
            gameObjects = new enemy_02_shot_01_obj[MAX];
            gameObjectCount = 0;
        }

        public void set_obj(Vector3 P, Vector3 r, float d, float s)
        {
            float i,ii;
            // Both loops run exactly once, so a call adds at most one shot, and nothing once 100
            // shots are live.
            for (ii = 1f, i = 0; i < ii; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 V = new Vector3(0, 0.02f, 0);
                    // Random.Next excludes its upper bound, so the Y angle gets an offset from
                    // -180 to 179, and the Y spin in RS ranges from -10 to 10.
                    Vector4 R = new Vector4(r.X,
                        r.Y + rnd.Next(-180, 180), r.Z, 0);
                    Vector3 RS = new Vector3(0,
                        rnd.Next(-10, 11), 0);
                    for (float ii_in = 0; ii_in < 1; ii_in++)
                    {
                        if (gameObjectCount < targetObjectCount)
                        {
                            gameObjects[gameObjectCount++].set_obj(
                            P, 12, s, 0, V * s, R, RS,
                            new Vector4(0.2f, 1, 1.8f, 1));
                            gameObjects[gameObjectCount - 1].set_HP(300.0f);
                            gameObjects[gameObjectCount - 1].set_damage(d);
                            // Hit size X is the spawn scale times 2.5 and Y is half of that, so s
                            // = 4 gives (10, 5). Z carries the rotation angle, which
                            // UpdateGameObjects keeps in step.
                            float t2 = gameObjects[gameObjectCount - 1].Scale;
                            t2 *= 2.5f;
                            gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(
                                t2, t2 * 0.5f, R.Z,
                                50150.5f));
                        }
                    }
                }
            }
        }

        protected override void UpdateGameObjects(float dt)
        {
            // Counts up each update and wraps to 0 once it passes 100.
            ef_timer++;
            if (ef_timer > InitialGameObjectCount)
                ef_timer = 0;

            // The index advances only for surviving shots; a removed shot is replaced by the last
            // live one, which this same pass then checks at i.
            for (int i = 0; i < gameObjectCount; )
            {
                if (gameObjects[i].Update(5, eye))
                {
                    Vector3 V = gameObjects[i].Velocity;
                    // The velocity is turned about Z by move_roll.Z before being added, so each
                    // shot travels along its own heading.
                    V = Vector3.Transform(V, Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));
                    gameObjects[i].Position += V;
                    gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                    gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                    // X and Y spin by RollV each frame while Z follows move_roll.Z; hit_size.Z
                    // copies it so collisions use the drawn angle.
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(gameObjects[i].move_roll.Z);
                    gameObjects[i].hit_size.Z = gameObjects[i].RotateAxis.Z;
                    // sord_vector is a 150-unit segment from Position along the shot's heading,
                    // used by hit_check_damage_sord.
                    Vector3 sord_o = new Vector3(0, 150, 0);
                    sord_o = Vector3.Transform(sord_o, Matrix.CreateRotationZ(gameObjects[i].hit_size.Z));
                    gameObjects[i].sord_vector = sord_o;
                    // Scale rises by one per frame until it reaches at least 15; from 12.5 it goes
                    // 13.5, 14.5, 15.5 and then stays.
                    if (gameObjects[i].Scale < 15)
                        gameObjects[i].Scale++;
                    gameObjects[i].LifeTime -= 1;
                    i++;
                }
                else
                {
                    //パワーアイテム
                    if (gameObjects[i].HP < 0 && limit_timer>0 && gameObjects[i].HP != -999)
                    {
                        all_e.item.set_obj(gameObjects[i].Position, 20, gameObjects[i].color, 1, 0.6f, 120);
                        all_e.add_score(5000);
                    }
                    void_obj(i);
                }
            }
            if(targetObjectCount<gameObjectCount)
                    gameObjectCount=targetObjectCount;
        }

        /// <summary>
        /// Removal swaps the shot with the last live one and shrinks the count. This takes constant
        /// time but does not keep shot order, and the removed data stays just past the live range.
        /// </summary>
        void void_obj(int i)
        {
            enemy_02_shot_01_obj tempGameObject = new enemy_02_shot_01_obj();

            tempGameObject = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = tempGameObject;
        }

        public void void_shot()
        {
            // Sets HP to -1 on every live shot, a value the removal branch counts as negative HP
            // for the item drop.
            for (int i = 0; i < gameObjectCount; i++)
            {
                gameObjects[i].HP = -1;
            }
        }

        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
        }
        void set_bom(int i, int ht, Vector3 TP)
        {
           
        }

        public float hit_check_damage_sord(Vector3 P, Vector4 H, float D)
        {
            float r = 0;

            for (int i = 0; i < gameObjectCount; i++)
            {
                // Only shots in their first fifth of life can hit; with a lifetime of 12 that
                // holds while LifeTime stays above 9.6.
                if (gameObjects[i].LifeTime > gameObjects[i].LifeTime_def * 0.8f)
                {
                    Vector3 A = gameObjects[i].sord_vector;
                    Vector3 B = P - gameObjects[i].Position;
                    // t is P's projection onto the segment from Position to Position +
                    // sord_vector, as a fraction of its length. A zero sord_vector gives 0/0, a
                    // NaN, which fails the range test, so the shot is skipped.
                    float t = (A.X * B.X + A.Y * B.Y + A.Z * B.Z) /
                        (A.X * A.X + A.Y * A.Y + A.Z * A.Z);
                    if (0 < t && t < 1)
                    {
                        Vector3 C;
                        C.X = t * A.X;
                        C.Y = t * A.Y;
                        C.Z = t * A.Z;
                        
                        // Compares the squared distance from P to its nearest point on the segment
                        // with H.X squared plus 0.05 times scale squared. With H.X 10 and scale 15
                        // the bound is 111.25, about 10.5 units.
                        if ((B - C).LengthSquared() < (H.X * H.X + gameObjects[i].Scale * gameObjects[i].Scale * 0.05f))
                        {
                            r += gameObjects[i].damage;

                            float ifx = H.W;
                            all_e.get_hit_type(0, ifx);

                            //エフェクト
                            Vector3 ef_v = P - (gameObjects[i].Position + A * t);
                            ef_v *= 0.5f;
                            float efq = 1;
                            float se = (float)(rnd.NextDouble()) - 0.5f;
                            se *= 45;
                            for (float ii2 = 0; ii2 < efq; ii2++)
                            {
                                float ul = 2 + (float)(rnd.NextDouble())*2.0f;
                                ul *=2;
                                all_e.light_01.set_obj(
                                    gameObjects[i].Position + A*t + ef_v,
                                    1, new Vector3(0, 0.35f, 0),
                                    new Vector3(0, 0, se + MathHelper.ToDegrees(gameObjects[i].move_roll.Z)),
                                    Vector3.Zero, ul, -ul * 0.08f,
                                    new Vector4(1, 0.4f, 0.15f, 0.2f));
                            }
                        }
                    }
                }
            }
            // A sum that is not positive, such as one built from negative damage values, is
            // reported as 0.
            if (r > 0)
                return r;
            return 0;
        }
        public int get_max()
        {
            return gameObjectCount;
        }

        public Vector3 get_pos(int i)
        {
            Vector3 V = Vector3.Zero;
            if (i <= gameObjectCount)
                V = gameObjects[i].Position;

            return V;
        }

        public Vector4 get_hit_size(int i)
        {
            if (i <= gameObjectCount)
                return gameObjects[i].get_hit_size();
            return Vector4.Zero;
        }

        public float get_damage(int i)
        {
            if (i <= gameObjectCount)
                return gameObjects[i].get_damage();
            return 0;
        }

        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
                gameObjects[i].add_HP(-D);
        }

        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1)
                return;
            DrawGameObjects();
        }

        /// <summary>
        /// Draws the game objects using instancing.
        /// </summary>
        void DrawGameObjects()
        {
            // The first pass uses technique 0 at normal scale and 40 percent alpha with the
            // current blend. The second uses technique 1 at double scale and full alpha with
            // DestinationBlend One, so it adds light over the first.
            DrawGameObjectsWithShaderInstancing(1, 0, 0.4f);
            base.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(2, 1, 1);
            // Setting InverseSourceAlpha afterwards keeps later draws from inheriting additive
            // blending.
            base.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        /// <summary>
        /// Draws the game objects using shader-based instancing.
        /// </summary>
        /// <remarks>Requires model that implements InstancedModel content pipeline extension.</remarks>
        private void DrawGameObjectsWithShaderInstancing(float scl, int tec, float alf)
        {
            // Set instancing parameters and draw instanced geometry.
            

            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                if (instanceParam0.Length < part.MaxInstances)
                {
                    // this instancing pass can't hold the required number of instances, so grow our array
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }

                Effect effect = part.Effect;
                part.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(),tec);

                // Shots are sent in batches of at most MaxInstances; with 120 shots and 50 per
                // batch, the batches are 50, 50 and 20.
                int numItemsRemaining = gameObjectCount;
                for (int i = 0; i < numItemsRemaining; )
                {
                    int instanceCount = Math.Min(numItemsRemaining - i, part.MaxInstances);
                    for (int j = 0; j < instanceCount; j++)
                    {
                        instanceParam0[j].X = gameObjects[i].Position.X;
                        instanceParam0[j].Y = gameObjects[i].Position.Y;
                        instanceParam0[j].Z = gameObjects[i].Position.Z;
                        instanceParam0[j].W = gameObjects[i].Scale*scl;

                        instanceParam1[j].X = gameObjects[i].RotateAxis.X;
                        instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
                        instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
                        instanceParam1[j].W = gameObjects[i].Rotation;


                        instanceParam2[j].X = gameObjects[i].color.X;
                        instanceParam2[j].Y = gameObjects[i].color.Y;
                        instanceParam2[j].Z = gameObjects[i].color.Z;
                        // Alpha fades with the remaining lifetime and the pass factor: colour
                        // alpha 1 at LifeTime 6 of 12 with alf 0.4 gives 0.2.
                        instanceParam2[j].W = gameObjects[i].color.W*gameObjects[i].LifeTime / gameObjects[i].LifeTime_def*alf;


                        i++;
                    }

                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    effect.CommitChanges();

                    part.Draw(instanceCount);
                }

                part.End_tec(tec);
            }
        }
        /// <summary>
        /// Returns 0 in this class; damage checks for its shots go through hit_check_damage_sord.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }
    }
}
