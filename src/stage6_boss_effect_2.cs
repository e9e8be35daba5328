/*
 * Runs a pool of up to 150 effect objects and draws them additively with shader instancing.
 * set_obj appends objects. UpdateGameObjects moves, spins, scales and fades them and compacts the
 * active range. The draw path packs a few fields per object into two shader arrays, using camera
 * matrices from the shared EYE_STATE. Indices returned by get_laser_flg and read by get_pos and
 * get_life refer to the current active range and can change on the next update, because dead
 * objects are swapped with the last active one.
 */
#region Using Directives

using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using InstancePipeline;

#endregion

namespace jalvaNex
{
    class stage6_boss_effect_2 : bom_base
    {
        #region Constants

        /// <summary>
        /// Active-object cap; MAX adds ten spare slots, giving an array of 160.
        /// </summary>
        protected const int InitialGameObjectCount = 150;

        protected const int MAX = InitialGameObjectCount + 10;

        #endregion

        #region Fields

        protected int drop_count = 1;

        private int targetObjectCount = InitialGameObjectCount;


        EYE_STATE eye;
        Game this_game;


        private GameObject[] gameObjects;
        int gameObjectCount;

        System.Random rnd;           //疑似乱数


        private Model mod;
        private InstancedModel instancedModel;

        // Fields for instancing
        private Vector4[] instanceParam0 = new Vector4[InitialGameObjectCount / 4];
        /// <summary>
        /// These start at 37 entries (150/4 with integer division) and are replaced by arrays of
        /// part.MaxInstances entries when shorter.
        /// </summary>
        private Vector4[] instanceParam1 = new Vector4[InitialGameObjectCount / 4];
        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];


        #endregion

        #region Initialization
        /// <summary>
        /// Constructs our particle system component.
        /// </summary>
        public stage6_boss_effect_2(Game game ,EYE_STATE E, ALL_Slow S, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            // slow is not declared in this class; it comes from bom_base.
            slow = S;

            this.rnd = new System.Random(Random_Seed);

            // DrawOrder 80 draws this effect after components with lower values, such as the map
            // at 20.
            this.DrawOrder = 80;
        }

        /// <summary>
        /// Called when graphics resources need to be unloaded. Override this method to unload any
        /// game-specific graphics resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/BOM/ST6EF3/map_ef_2");
            this.instancedModel = this_game.Content.Load<InstancedModel>("MODEL/BOM/ST6EF3/map_ef_2_in");
            // The instanced model is the one drawn, and it is switched to shader instancing before
            // the first draw.
            this.instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            InitializeGameObjects();

         }

        private void InitializeGameObjects()
        {
            gameObjects = new GameObject[MAX];

        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Updates the particle system.
        /// Update the list of active particles.
        /// </summary>

        protected override void UpdateGameObjects(float dt)
        {
            // Update the particles.
            for (int i = 0; i < gameObjectCount; )
            {
                // Update_mini, given 1.5f and the camera state, decides whether the object stays
                // active; survivors get the changes below.
                if (gameObjects[i].Update_mini(1.5f, eye))
                {

                    // Alpha fades linearly with remaining life: with LifeTime_def 100 and LifeTime
                    // 25, a is 0.25 and alpha is a quarter of alfa_def.
                    float a = gameObjects[i].LifeTime / gameObjects[i].LifeTime_def;
                    gameObjects[i].color.W = gameObjects[i].alfa_def * a;

                    // Objects with a negative scall_vect move on every update. The rest wait until
                    // LifeTime is more than 50 below LifeTime_def; with LifeTime_def 120, they
                    // start moving once LifeTime drops below 70.
                    if (gameObjects[i].scall_vect < 0)//レーザー系
                    {
                        gameObjects[i].Position.X += gameObjects[i].Velocity.X;
                        gameObjects[i].Position.Y += gameObjects[i].Velocity.Y;
                        gameObjects[i].Position.Z += gameObjects[i].Velocity.Z;

                    }
                    else if(gameObjects[i].LifeTime < (gameObjects[i].LifeTime_def - 50f))//集束系の丸弾用
                    {
                        gameObjects[i].Position.X += gameObjects[i].Velocity.X;
                        gameObjects[i].Position.Y += gameObjects[i].Velocity.Y;
                        gameObjects[i].Position.Z += gameObjects[i].Velocity.Z;

                    }

                    // Each RotateAxis component is treated as an angle, advanced by RollV and
                    // wrapped by FastMath.NormalizeRotation.
                    gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                    gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Z + gameObjects[i].RollV.Z);

                    gameObjects[i].LifeTime -= 1f;

                    // Scale changes by scall_vect each update and stops at zero instead of going
                    // negative.
                    gameObjects[i].Scale += gameObjects[i].scall_vect;
                    if (gameObjects[i].Scale < 0f) gameObjects[i].Scale = 0f;


                    // Move on to the next particle.
                    i++;
                }
                else
                {
                    // Final particle in the list is no longer active,
                    // so overwrite it with the particle currently
                    // at the end of the active list.
                    GameObject temp = gameObjects[i];
                    // Swap-remove: the last active object takes this slot and i is not advanced,
                    // so it is processed in the same pass.
                    gameObjects[i] = gameObjects[--gameObjectCount];
                    gameObjects[gameObjectCount] = temp;
                }
            }

            // Trims the active range when the cap is below the count.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        /// <summary>
        /// Returns the first index at or after id whose object has a negative scall_vect and a
        /// LifeTime strictly between et and st, or -1. Passing the last result plus one walks
        /// through every match. With st 60 and et 20, an object at LifeTime 40 matches, but one at
        /// 60 does not.
        /// </summary>
        public int get_laser_flg(int id, float st, float et)
        {
            for (int i = id; i < gameObjectCount; i++)
            {
                if (gameObjects[i].scall_vect < 0 && gameObjects[i].LifeTime > et && gameObjects[i].LifeTime < st) return i;
            }
            return -1;
        }

        public Vector3 get_pos(int id)
        {
            // Ids at or beyond the active count return (999, 0, 0) instead of a stale slot.
            if (id < gameObjectCount) return gameObjects[id].Position;
            return new Vector3(999f, 0f, 0f);
        }

        public float get_life(int id)
        {
            // -1 marks an id outside the active range.
            if (id < gameObjectCount) return gameObjects[id].LifeTime;
            return -1f;
        }

        public void set_obj(float SCL_V, float LT, float SCL, Vector3 P, Vector3 V, Vector3 R, Vector3 RS, Vector4 COL)
        {
            // Requests past the cap are dropped. The rotation R gets 0 as its W before it is
            // stored.
            if (gameObjectCount >= targetObjectCount) return;
            Vector4 s = new Vector4(R, 0f);
            gameObjects[gameObjectCount++].set_obj(P, LT, SCL, SCL_V, V, s, RS, COL);
        }

        /// <summary>
        /// Draws the particle system.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1) return;
            DrawGameObjects();
        }

        public void DrawGameObjects()
        {

            // Destination blend One makes the effect additive. Source blend and alpha-blend
            // enabling are left as they are, and InverseSourceAlpha is restored afterwards.
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;

            // Reversing is 1, scale is unchanged, and alpha is scaled to 85 percent.
            DrawGameObjectsWithShaderInstancing(1.0f, 1.0f, 0.85f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        private void DrawGameObjectsWithShaderInstancing(float rev, float sc, float al)
        {
            foreach (InstancedModelPart part in this.instancedModel.ModelParts)
            {
                if (this.instanceParam0.Length < part.MaxInstances)
                {
                    this.instanceParam0 = new Vector4[part.MaxInstances];
                    this.instanceParam1 = new Vector4[part.MaxInstances];
                }

                Effect effect = part.Effect;
                /////////シェーダーパープマネージメント追加
                part.Begin(eye.get_view(),eye.get_projection(),eye.get_eye_pos());
                // Set once per part, so it applies to all of that part's batches.
                effect.Parameters["Reversing"].SetValue(rev);

                // Draw particles in batches no larger than the hardware limit.
                for (int i = 0; i < gameObjectCount; i += part.MaxInstances)
                {
                    // Collect batched positions and colors.
                    int iBatchSize = Math.Min(gameObjectCount - i, part.MaxInstances);

                    // At most MaxInstances objects go into each draw, and only iBatchSize
                    // instances are requested.
                    for (int j = 0; j < iBatchSize; j++)
                    {
                        // Set per-instance parameter values.
                        this.instanceParam0[j].X = this.gameObjects[i + j].Position.X;
                        this.instanceParam0[j].Y = this.gameObjects[i + j].Position.Y;
                        
                        // Position Z is not sent: the Z slot carries scall_vect, and W carries
                        // scale times sc.
                        this.instanceParam0[j].Z = this.gameObjects[i + j].scall_vect;
                        this.instanceParam0[j].W = this.gameObjects[i + j].Scale * sc;

                        // param1 carries red, then RotateAxis.Z in the green slot, then blue, with
                        // alpha multiplied by al. color.Y and the other rotation components are
                        // not sent.
                        this.instanceParam1[j].X = this.gameObjects[i + j].color.X;
                        this.instanceParam1[j].Y = this.gameObjects[i + j].RotateAxis.Z;
                        this.instanceParam1[j].Z = this.gameObjects[i + j].color.Z;
                        this.instanceParam1[j].W = this.gameObjects[i + j].color.W * al;
                         
                    }

                    // Set the parameter arrays.
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    // Pushes the new arrays after Begin, so the draw sees this batch's data.
                    effect.CommitChanges();
                    // Draw particles.
                    part.Draw(iBatchSize);
                }
                /////////シェーダーパープマネージメントのおしまい
                part.End();
            }
        }

        #endregion

        /// <summary>
        /// Current number of active objects, which bounds the valid ids for get_pos and get_life.
        /// </summary>
        public int get_gameObjectCount()
        {
            return gameObjectCount;
        }

    }
}
