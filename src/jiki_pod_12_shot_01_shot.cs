/*
 * Runs a fixed-capacity pool of enemy_02_shot_01_obj projectiles. Shots are spawned by set_obj,
 * moved in Update, tested against a point with a radius in hit_check_damage_sord, and drawn with
 * shader instancing in two passes. Live shots fill gameObjects[0..gameObjectCount); removing one
 * swaps the last live shot into its slot, so order is not kept. LoadContent must run before
 * set_obj or Draw, because it creates the pool array and the instanced model. Each moving shot
 * also leaves trail particles in a jiki_02_shot_01_effect that this class creates, registers with
 * the game and disposes.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using InstancePipeline;

namespace jalvaNex
{
    class jiki_pod_12_shot_01_shot : DrawableGameComponent
    {
        /// <summary>
        /// Caps live shots through targetObjectCount and sizes the three instance parameter arrays
        /// to 300/6 = 50 entries each.
        /// </summary>
        public const int InitialGameObjectCount = 300;
        /// <summary>
        /// 310 entries, ten more than the spawn cap; it sizes objectInstances, and the pool array
        /// is built with the same count.
        /// </summary>
        protected const int MAX = InitialGameObjectCount + 10;

        private EYE_STATE eye;
        private Game this_game;
        /// <summary>
        /// Counts 1 to 100 and then wraps to 0 on the next update.
        /// </summary>
        private int ef_timer;
        private enemy_02_shot_01_obj[] gameObjects;
        private int gameObjectCount;
        /// <summary>
        /// Both the spawn limit checked in set_obj and the count that UpdateGameObjects clamps to.
        /// </summary>
        private int targetObjectCount = InitialGameObjectCount;
        private Random rnd = null;
        private Model mod;
        private InstancedModel instancedModel;
        /// <summary>
        /// Starting size only; DrawGameObjectsWithShaderInstancing replaces these arrays with
        /// larger ones when a model part allows more instances per batch.
        /// </summary>
        private Vector4[] instanceParam0 = new Vector4[InitialGameObjectCount / 6];
        private Vector4[] instanceParam1 = new Vector4[InitialGameObjectCount / 6];
        private Vector4[] instanceParam2 = new Vector4[InitialGameObjectCount / 6];
        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];
        private All_effect all_e;
        private jiki_02_shot_01_effect effect;

        public jiki_pod_12_shot_01_shot(Game game, EYE_STATE E,All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;

            rnd = new Random(Random_Seed);


            // The trail effect is added to game.Components so it updates and draws independently;
            // this class only pushes particles into it.
            effect = new jiki_02_shot_01_effect(game, E,AL,Random_Seed);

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
            // Selects the shader instancing path that DrawGameObjectsWithShaderInstancing relies
            // on when it writes the ShaderInstanceParams arrays.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            gameObjects = new enemy_02_shot_01_obj[InitialGameObjectCount + 10];
            gameObjectCount = 0;
        }

        public void set_obj(Vector3 P, Vector3 r,float d , float s)
        {
            // Z is zeroed so every shot lives on the Z=0 plane.
            P.Z = 0f;

            float k = 1f;

            // Both loops run exactly once (k is 1 and ii stops below 1), so each call spawns at
            // most one shot, and none once the pool holds targetObjectCount.
            for (float i = 0; i < k; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    // The spin rate grows with d: its Y is 0.45 + 0.05·d before scaling by s, e.g.
                    // d=2 and s=1 give 0.55.
                    Vector3 rot = new Vector3(0f, 0.45f + d * 0.05f, 0f);
                    Vector4 rota = new Vector4(r.X, r.Y, r.Z, 0f);
                    // A random Z in [-0.5, 0.5) times 10, giving [-5, 5).
                    Vector3 speed = new Vector3(0f, 0f, (float)rnd.NextDouble() - 0.5f);
                    speed *= 10f;

                    for (float ii = 0f; ii < 1f; ii++)
                    {
                        if (gameObjectCount < targetObjectCount)
                        {
                            gameObjects[gameObjectCount++].set_obj(
                                P, 5f,
                                1f + d,
                                0f,
                                rot * s,
                                rota,
                                speed,
                                new Vector4(0.2f, 1f, 1f, 1f));

                            // The shot starts with 0 HP and deals 150 damage. Its hit size is 2.5
                            // times its Scale, with the heading r.Z stored in Z.
                            gameObjects[gameObjectCount - 1].set_HP(0);
                            gameObjects[gameObjectCount - 1].set_damage(150);
                            float size = gameObjects[gameObjectCount - 1].Scale;
                            size *= 2.5f;
                            gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(size, size * 0.5f, rota.Z, 50150.5f));
                        }
                    }

                }
            }
        }


        /// <summary>
        /// One step per frame; dt is computed but the pool step uses fixed per-frame amounts.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            UpdateGameObjects(dt);

            ef_timer++;
            if (ef_timer > 100) { ef_timer = 0; }
        }

        private void UpdateGameObjects(float dt)
        {
            // i advances only when a shot survives. A removed slot receives the last live shot,
            // and that shot is then processed at the same i in the same pass.
            for (int i = 0; i < gameObjectCount; )
            {
                // Update(2.5f, eye) returning true keeps the shot; false sends it to the removal
                // branch.
                if (gameObjects[i].Update(2.5f, eye))
                {
                    Vector3 d = gameObjects[i].Velocity;
                    // Velocity is turned by move_roll.Z, passed to CreateRotationZ in radians,
                    // then added to Position.
                    d = Vector3.Transform(d, Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));

                    gameObjects[i].Position += d;

                    gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                    gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);

                    // The shot's Z axis follows its heading, and the same angle goes into
                    // hit_size.Z so the collision segment points along the flight direction.
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(gameObjects[i].move_roll.Z);
                    gameObjects[i].hit_size.Z = gameObjects[i].RotateAxis.Z;

                    // Emits one trail particle on every even action_timer value, i.e. every other
                    // frame of the shot's life.
                    if ((gameObjects[i].action_timer % 2f) == 0)
                    {
                        effect.set_obj_3(gameObjects[i].Position, 1, 0.15f, 1f, 0.2f, new Vector4(0.2f, 1f, 0.2f, 0.5f));
                    }

                    i++;
                }
                else
                {
                    // Only shots whose HP went below zero explode with a sound; any other removal
                    // is silent.
                    if (gameObjects[i].HP < 0)
                    {
                        set_bom(i , 0 , Vector3.Zero);
                        all_e.se.play_se_bom(4);
                    }

                    void_obj(i);
                }
            }

            // Keeps the live count from exceeding the spawn cap.
            if (gameObjectCount > targetObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        private void void_obj(int i)
        {
            // Swaps the removed shot with the last live one and shrinks the count. With 5 live
            // shots, removing index 1 moves shot 4 into slot 1, the count becomes 4, and the
            // removed shot sits in slot 4 for reuse.
            enemy_02_shot_01_obj tmp = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = tmp;
        }

        private void set_bom(int i , int type , Vector3 TP)
        {
            // The explosion takes the shot's color at half alpha.
            Vector4 col = gameObjects[i].color;
            col.W = 0.5f;

            //通常エフェクト
            if (type == 0) { all_e.bom_ef.set_obj(gameObjects[i].Position, 1, 0, col); }

            if (type == 1) { all_e.bom_ef.set_obj(gameObjects[i].Position, 2, 1, col); }
        }

        //--------------------------------------------------
        //弾の当たり判定
        //--------------------------------------------------
        public float hit_check_damage_sord(Vector3 P, Vector4 H , float D)
        {
            // Treats each shot as a segment from Position along the rotated (0, size), where size
            // shrinks with LifeTime/LifeTime_def. t projects P onto that segment and counts only
            // strictly between 0 and 1. A hit needs the squared distance to the projected point
            // below H.X²+0.5. For example, size 4 pointing +Y and P at offset (0.5,2,0) give t=0.5
            // and distance² 0.25, a hit for any H.X. A zero size gives 0/0, NaN fails both
            // comparisons, and there is no hit.
            float d = 0f;

            for (int i = 0; i < gameObjectCount; i++)
            {
                float size = gameObjects[i].hit_size.X * gameObjects[i].LifeTime / gameObjects[i].LifeTime_def;
                Vector3 v = new Vector3(0, size, 0);
                v = Vector3.Transform(v, Matrix.CreateRotationZ(gameObjects[i].hit_size.Z));

                Vector3 va = v;
                Vector3 vb = P - gameObjects[i].Position;

                float t = Vector3.Dot(va, vb) / Vector3.Dot(va, va);

                if (t > 0 && t < 1)
                {
                    Vector3 vh = new Vector3(t * va.X, t * va.Y, t *va.Z);

                    if ((vb - vh).LengthSquared() < (H.X * H.X) + 0.5f)
                    {

                        // The hit type comes from get_hit_type(0, H.W). A value of 1.0 adds a
                        // type-1 explosion, and values from 5 up to but not including 9 add
                        // another type-0 one. Each of these also takes one LifeTime from the shot,
                        // shrinking its segment and drawn size.
                        float h_type = all_e.get_hit_type(0, H.W);

                        // Every shot that hits adds its own damage, so overlapping shots stack in
                        // the returned sum.
                        d += gameObjects[i].get_damage();
                        set_bom(i, 0, P);

                        if (h_type == 1.0f)
                        {
                            set_bom(i, 1, P);
                            gameObjects[i].LifeTime--;
                        }

                        if (h_type >= 5f && h_type < 9f)
                        {
                            set_bom(i, 0, P);
                            gameObjects[i].LifeTime--; 
                        }
                    }
                }

            }

            // The sum of all hits, or 0 when nothing touched P.
            if (d > 0f) { return d; }

            return 0;
        }


        public int get_max()
        {
            // Returns the live count, the upper bound callers should use for the index accessors
            // below.
            return gameObjectCount;
        }

        public Vector3 get_pos(int i)
        {
            // For an index above gameObjectCount it returns Vector3.Zero instead of reading the
            // array.
            Vector3 v = Vector3.Zero;

            if (i <= gameObjectCount)
            {
                v = gameObjects[i].Position;   
            }

            return v;
        }
        public Vector4 get_hit_size(int i)
        {
            // An index above gameObjectCount gets Vector4.Zero.
            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_hit_size();
            }

            return Vector4.Zero;
        }
        public float get_damage(int i)
        {
            // An index above gameObjectCount gets 0.
            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_damage();
            }

            return 0f;
        }

        public void set_damage(int i, float D)
        {
            // Subtracts D from the shot's HP; if that shot is later removed in UpdateGameObjects
            // with HP below 0, it explodes.
            if (i <= gameObjectCount)
            {
                gameObjects[i].add_HP(-D);
            }
        }


        public override void Draw(GameTime gameTime)
        {
            // Skips all device and effect work when the pool is empty.
            if (gameObjectCount < 1) { return; }
            DrawGameObjects();
        }

        private void DrawGameObjects()
        {
            // The first pass draws at half size with the current blending. The second draws at 0.8
            // size with DestinationBlend set to One, adding its light over the first.
            // DestinationBlend is then set to InverseSourceAlpha.
            DrawGameObjectsWithShaderInstancing(0.5f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(0.8f);
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // The arrays grow to the part's MaxInstances so one batch can fill them; they are
                // never shrunk.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }

                Effect effect2 = part.Effect;

                //set input streams of instancing 
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                //draw all objects with instancing
                for (int i = 0; i < gameObjectCount; )
                {
                    // Splits the pool into batches of at most MaxInstances; 120 shots with a limit
                    // of 50 draw as 50, 50 and 20.
                    int instanceCount = Math.Min(gameObjectCount - i, part.MaxInstances);

                    for (int j = 0; j < instanceCount; j++)
                    {
                        instanceParam0[j].X = gameObjects[i].Position.X;
                        instanceParam0[j].Y = gameObjects[i].Position.Y;
                        instanceParam0[j].Z = gameObjects[i].Position.Z;
                        // Drawn size is Scale·scl times the remaining lifetime fraction, so a shot
                        // shrinks as its LifeTime is used up.
                        instanceParam0[j].W = gameObjects[i].Scale * scl * gameObjects[i].LifeTime / gameObjects[i].LifeTime_def;

                        instanceParam1[j].X = gameObjects[i].RotateAxis.X;
                        instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
                        instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
                        instanceParam1[j].W = gameObjects[i].Rotation;

                        instanceParam2[j].X = gameObjects[i].color.X;
                        instanceParam2[j].Y = gameObjects[i].color.Y;
                        instanceParam2[j].Z = gameObjects[i].color.Z;
                        instanceParam2[j].W = gameObjects[i].color.W;

                        i++;
                    }

                    //send parameters to gpu
                    effect2.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect2.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect2.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    // The parameter arrays must be committed before each batch's draw call,
                    // because they are rewritten for every batch.
                    effect2.CommitChanges();

                    //draw call
                    part.Draw(instanceCount);
                }

                //reset device state
                part.End();
            }
        }

        //--------------------------------------------------
        //弾の当たり判定
        //--------------------------------------------------
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            // Always reports zero; the damage-dealing hit test is hit_check_damage_sord.
            return 0;
        }
    }
}
