/*
 * Keeps a pool of at most ten effect objects. Each one fades in and out over 15 updates, moves in
 * one of three ways chosen by the mode value held in RotateAxis.Z, and grows or shrinks its scale
 * toward a limit held in RollV.X. set_obj spawns into the pool, UpdateGameObjects advances and
 * compacts it, and the get_* accessors read objects by slot index. Each live object is drawn twice
 * with additive blending, the second copy 2% larger. LoadContent allocates the pool, so it must
 * run before set_obj or an update.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

using InstancePipeline;

namespace jalvaNex
{
    class stage6_boss_shot05_ef : bom_base
    {
        /// <summary>
        /// The array has MAX (11) slots, but spawning and the end-of-update trim keep
        /// gameObjectCount at or below targetObjectCount (10).
        /// </summary>
        protected const int InitialGameObjectCount = 10;
        protected const int MAX = 11;
        protected int drop_count = 1;

        EYE_STATE eye;
        private Game this_game;

        private GameObject[] gameObjects;
        private int gameObjectCount;

        private int targetObjectCount = InitialGameObjectCount;

        private Random rnd;

        private Model mod;

        private InstancedModel instancedModel;
        /// <summary>
        /// Shader parameter buffers, replaced with larger arrays if a model part allows more than
        /// 50 instances.
        /// </summary>
        private Vector4[] instanceParam0 = new Vector4[50];
        private Vector4[] instanceParam1 = new Vector4[50];
        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        /// <summary>
        /// Attraction point for mode-2 objects, set through set_target_pos. Only its X and Y are
        /// used.
        /// </summary>
        private Vector3 target_pos = Vector3.Zero;

        public stage6_boss_shot05_ef(Game game, EYE_STATE E,ALL_Slow S, int Random_Seed)
            : base(game)
        {

            this_game = game;
            this.eye = E;
            this.slow = S;
            rnd = new Random(Random_Seed);
            DrawOrder = 80;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            this.mod = this_game.Content.Load<Model>(@"MODEL/ENEMY/ST6/BOSS/s5ef/shot05_ef");

            this.instancedModel = this_game.Content.Load<InstancedModel>(@"MODEL/ENEMY/ST6/BOSS/s5ef/shot05_ef_in");
            this.instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);
            InitializeGameObjects();
        }

        /// <summary>
        /// The pool is allocated only here, during LoadContent.
        /// </summary>
        private void InitializeGameObjects()
        {
            this.gameObjects = new GameObject[MAX];

        }

        public void set_target_pos(Vector3 P)
        {
            target_pos = P;
        }

        protected override void UpdateGameObjects(float dt)
        {

            for (int i = 0; i < this.gameObjectCount; )
            {

                // An object is kept while Update_mini returns true. Otherwise it is swapped out in
                // the else branch.
                if (gameObjects[i].Update_mini(1.5f,eye))
                {
                    // Fade factor. The second test covers the first 15 updates after spawn and
                    // overrides the first when both apply, which happens with lifetimes under 30.
                    // Example: LifeTime_def 60 and LifeTime 55 give 5/15, about 0.33.
                    float alf = 1;
                    if (gameObjects[i].LifeTime < 15)
                    {
                        alf = gameObjects[i].LifeTime / 15;
                    }
                    if (gameObjects[i].LifeTime > gameObjects[i].LifeTime_def - 15)
                    {
                        alf = (gameObjects[i].LifeTime_def - gameObjects[i].LifeTime) / 15;
                    }

                    // A negative LifeTime, such as the -1 set when scale drops below zero, gives a
                    // negative factor that is clamped to fully transparent.
                    if (alf < 0)
                    {
                        alf = 0;
                    }

                    gameObjects[i].color.W = gameObjects[i].alfa_def * alf;

                    // Mode from RotateAxis.Z. Below 0.5 the object drifts by its velocity; below
                    // 1.5 it is pulled to a fixed point; below 2.5 it is pulled to target_pos. At
                    // 2.5 or above it does not move.
                    if (gameObjects[i].RotateAxis.Z < 0.5f)
                    {
                        // Mode 0: the velocity is turned about Z by RollV.Z degrees before it is
                        // added. Example: velocity (1,0,0) with RollV.Z 90 moves the object by
                        // (0,1,0) each update.
                        Vector3 Move = gameObjects[i].Velocity;
                        Move = Vector3.Transform(Move, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].RollV.Z)));

                        gameObjects[i].Position += Move;
                    }
                    else if (gameObjects[i].RotateAxis.Z < 1.5f)
                    {
                        // Mode 1: the fixed point is the X and Y stored in RotateAxis, with Z
                        // pulled toward 0. Keeping 98% of the gap takes a point 100 units off to
                        // 98.
                        Vector3 pos_c = gameObjects[i].RotateAxis;
                        pos_c.Z = 0;

                        gameObjects[i].Position -= pos_c;
                        gameObjects[i].Position *= 0.98f;
                        gameObjects[i].Position += pos_c;
                    }
                    else if (gameObjects[i].RotateAxis.Z < 2.5f)
                    {
                        // Mode 2 uses the same ease toward the current target_pos, keeping 99% of
                        // the gap each update.
                        Vector3 pos_c = target_pos;
                        pos_c.Z = 0;

                        gameObjects[i].Position -= pos_c;
                        gameObjects[i].Position *= 0.99f;
                        gameObjects[i].Position += pos_c;
                    }

                    // LifeTime counts down from its spawn value, and the fade test above depends
                    // on that.
                    gameObjects[i].LifeTime--;

                    // The sign of scall_vect decides whether scale grows or shrinks. Either way it
                    // stops at RollV.X; a value that steps past the limit is snapped back on the
                    // next update.
                    if (gameObjects[i].scall_vect > 0)
                    {
                        if (gameObjects[i].Scale < gameObjects[i].RollV.X)
                        {
                            gameObjects[i].Scale += gameObjects[i].scall_vect;
                        }
                        else
                        {
                            gameObjects[i].Scale = gameObjects[i].RollV.X;
                        }
                    }
                    else
                    {
                        if (gameObjects[i].Scale > gameObjects[i].RollV.X)
                        {
                            gameObjects[i].Scale += gameObjects[i].scall_vect;
                        }
                        else
                        {
                            gameObjects[i].Scale = gameObjects[i].RollV.X;
                        }
                    }

                    // A shrink that passes zero clamps scale to 0 and sets LifeTime to -1, which
                    // also drops alpha to 0 on the next update.
                    if (gameObjects[i].Scale < 0)
                    {
                        gameObjects[i].LifeTime = -1;
                        gameObjects[i].Scale = 0;
                    }

                    i++;
                }
                else
                {

                    // Swaps the dead object with the last live one and shrinks the count. i is not
                    // advanced, so the swapped-in object is updated in this same pass and slot
                    // order changes.
                    GameObject temp = gameObjects[i];
                    gameObjects[i] = gameObjects[--gameObjectCount];
                    gameObjects[gameObjectCount] = temp;
                }
            }

            if (targetObjectCount < this.gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        /// <summary>
        /// Ids are slot indices, and removals reorder slots, so an id may point at a different
        /// object after an update. Ids at or past the live count return (999,0,0).
        /// </summary>
        public Vector3 get_pos(int id)
        {

            if (id < gameObjectCount)
            {
                return gameObjects[id].Position;
            }
            else
            {
                return new Vector3(999, 0, 0);
            }
        }

        public float get_scale(int id)
        {
            if (id < gameObjectCount)
            {
                return gameObjects[id].Scale;
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Ids at or past the live count return -1.
        /// </summary>
        public float get_life(int id)
        {
            if (id < gameObjectCount)
            {
                return gameObjects[id].LifeTime;
            }
            else
            {
                return -1;
            }
        }
        /// <summary>
        /// Ids at or past the live count return -1.
        /// </summary>
        public float get_life_def(int id)
        {
            if (id < gameObjectCount)
            {
                return gameObjects[id].LifeTime_def;
            }
            else
            {
                return -1;
            }
        }
        /// <summary>
        /// Ids at or past the live count return a zero colour.
        /// </summary>
        public Vector4 get_color(int id)
        {
            if (id < gameObjectCount)
            {
                return gameObjects[id].color;
            }
            else
            {
                return Vector4.Zero;
            }
        }

        /// <summary>
        /// R.X becomes the scale limit and R.Z the drift angle in degrees; R.Y is not kept. TPS
        /// supplies the mode point, with X and Y as the mode-1 centre and Z as the mode.
        /// </summary>
        public void set_obj(float LT, float SCL, float SCL_V, Vector3 P, Vector3 V, Vector3 R, Vector3 TPS, Vector4 COL)
        {
            if (gameObjectCount < targetObjectCount)
            {
                Vector4 r = new Vector4(R.X, R.Y, R.Z, 0);

                gameObjects[gameObjectCount++].set_obj(P, LT, SCL, SCL_V, V, Vector4.Zero, Vector3.Zero, COL);
                gameObjects[gameObjectCount - 1].RollV = new Vector3(R.X, 0, R.Z);
                gameObjects[gameObjectCount - 1].RotateAxis = new Vector3(TPS.X, TPS.Y, TPS.Z);

                // Starts fully transparent, so the fade-in sets alpha from the next update.
                gameObjects[gameObjectCount - 1].color.W = 0;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // Nothing is drawn while the pool is empty.
            if (gameObjectCount < 1)
            {
                return;
            }

            DrawGameObjects();
        }

        public void DrawGameObjects()
        {
            // Switches to additive blending for both passes, then restores InverseSourceAlpha.
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;

            DrawGameObjectsWithShaderInstancing(1, 1, 1);
            // The second pass uses the same colour and alpha at 1.02 times the scale.
            DrawGameObjectsWithShaderInstancing(1, 1.02f, 1);

            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;


        }

        private void DrawGameObjectsWithShaderInstancing(float rev,float sc,float al)
        {

            // Each model part is drawn over all live objects, in batches of MaxInstances.
            foreach (InstancedModelPart instances in this.instancedModel.ModelParts)
            {
                if (this.instanceParam0.Length < instances.MaxInstances)
                {
                    this.instanceParam0 = new Vector4[instances.MaxInstances];
                    this.instanceParam1 = new Vector4[instances.MaxInstances];
                }

                Effect effect = instances.Effect;

                instances.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                // The Reversing parameter receives rev; both callers pass 1.
                effect.Parameters["Reversing"].SetValue(rev);

                int instancesToDraw = 0;
                for (int i = 0; i < gameObjectCount;)
                {
                    instancesToDraw = Math.Min(gameObjectCount - i, instances.MaxInstances);
                    for (int j = 0; j < instancesToDraw; ++j)
                    {
                        this.instanceParam0[j].X = gameObjects[i].Position.X;
                        this.instanceParam0[j].Y = gameObjects[i].Position.Y;
                        // The third slot carries a spin angle of two degrees per remaining life
                        // unit rather than Z. Example: LifeTime 45 gives 90 degrees, about 1.571
                        // radians.
                        this.instanceParam0[j].Z =MathHelper.ToRadians(gameObjects[i].LifeTime*2);
                        this.instanceParam0[j].W = gameObjects[i].Scale*sc;

                        this.instanceParam1[j].X = gameObjects[i].color.X;
                        this.instanceParam1[j].Y = gameObjects[i].color.Y;
                        this.instanceParam1[j].Z = gameObjects[i].color.Z;
                        // Alpha is scaled by al, which both passes set to 1.
                        this.instanceParam1[j].W = gameObjects[i].color.W*al;

                        
                        ++i;
                    }
                    effect.Parameters["ShaderInstanceParams0"].SetValue(this.instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(this.instanceParam1);

                    effect.CommitChanges();

                    instances.Draw(instancesToDraw);
                }

                instances.End();

            }
        }
        /// <summary>
        /// Live object count; get_* calls are only meaningful for ids below this value.
        /// </summary>
        public int get_gameObjectCount()
        {
            return gameObjectCount;
        }
    }
}
