/*
 * Keeps a pool of attack-bomb objects whose live entries always fill
 * gameObjects[0..gameObjectCount). set_obj adds one per call on the Z=0 plane, UpdateGameObjects
 * steps the live ones and swaps expired ones out, and hit_check_damage totals the alpha-weighted
 * damage of those overlapping a probe. LoadContent must run before set_obj, since it allocates the
 * array and loads the instanced model. The instancing helpers send each live object's position,
 * rotation, scale and color to the shader in batches over two passes.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using InstancePipeline;

namespace jalvaNex
{
    class ATK_BOM : bom_base
    {

        public const int InitialGameObjectCount = 200;
        protected const int MAX = InitialGameObjectCount + 10;
        EYE_STATE eye;

        Game this_game;

        ATK_BOM_OBJ[] gameObjects;
        int gameObjectCount;
        int targetObjectCount = InitialGameObjectCount;
        Random rnd;

        int ef_timer;

        //モデル関連
        Model mod;
        InstancedModel instancedModel;

        /// <summary>
        /// Per-instance shader arrays start at 50 entries; the instancing helper replaces the first
        /// two with larger arrays when a model part allows more instances per batch.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];

        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        public ATK_BOM(Game game, EYE_STATE E, ALL_Slow S, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            slow = S;

            rnd = new Random(Random_Seed);
            this.DrawOrder = 40;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

        }

        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/BOM/ATK/bom_atk_01");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/BOM/ATK/bom_atk_01_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.HardwareInstancing);

            InitializeGameObjects();
        }

        void InitializeGameObjects()
        {
            gameObjects = new ATK_BOM_OBJ[MAX];

            gameObjectCount = 0;
        }

        /// <summary>
        /// Both loops run exactly once, so each call spawns at most one object at P with zero
        /// velocity and angle and a random Z spin in [-5, 5). When the pool already holds
        /// targetObjectCount objects the call does nothing. After the spawn, damage d and a hit
        /// size whose X is scl are applied to the same slot, gameObjectCount-1.
        /// </summary>
        public void set_obj(Vector3 P, float lt, float scl, float scl_v, float d, Vector4 col, int shf)
        {

            P.Z = 0;

            float max = 1;

            for (float n = 0; n < max; n++)
            {

                if (gameObjectCount < targetObjectCount)
                {

                    Vector3 sp = Vector3.Zero;
                    Vector4 Angle = Vector4.Zero;

                    Vector3 Spin = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                    Spin *= 10;

                    for (float m = 0; m < 1; m++)
                    {

                        if( gameObjectCount < targetObjectCount)
                        {
                            gameObjects[gameObjectCount++].set_obj(P, lt, scl, scl_v, sp, Angle, Spin, col, shf);

                            gameObjects[gameObjectCount-1].set_damage(d);
                            gameObjects[gameObjectCount-1].set_hit_size(new Vector4(scl, 0, 0, 90550.5f));
                        }
                    }


                }
            }
        }

        protected override void UpdateGameObjects(float dt)
        {

            ef_timer++;

            if (ef_timer > 100)
            {
                ef_timer = 0;
            }

            // i advances only when the object stays alive, because on removal void_obj moves the
            // last live object into slot i and that object still has to be updated in this pass.
            for (int i = 0; i < gameObjectCount; )
            {
                if (gameObjects[i].Update(1.0f, eye))
                    i++;
                else
                {
                    void_obj(i);
                }
            }
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        /// <summary>
        /// Removes slot i in constant time by swapping it with the last live slot and shrinking the
        /// count, which reorders objects. The dead object lands just past the live range, where the
        /// next spawn reuses it. Example: with count 5 and i = 1, slot 1 gets the old slot 4, slot
        /// 4 gets the removed object, and count becomes 4.
        /// </summary>
        void void_obj(int i)
        {
            ATK_BOM_OBJ t = gameObjects[i];

            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = t;

        }

        /// <summary>
        /// An object hits when both the squared Z gap and the squared XY distance to P fall within
        /// get_hit_range() plus H.X squared. Each hit adds get_damage() times color.W, so faded
        /// objects deal less. Example: range 4 and H.X 1 give a bound of 5, so an object at XY
        /// offset (2, 0) with damage 10 and alpha 0.5 adds 5. A total of zero or below returns 0.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H)
        {

            if (gameObjectCount == 0) { return 0; }

            float ret = 0;

            for (int n = 0; n < gameObjectCount; n++)
            {

                float Dz = P.Z - gameObjects[n].Position.Z;

                if (Dz * Dz <= gameObjects[n].get_hit_range() + H.X * H.X)
                {

                    Vector3 w = gameObjects[n].Position - P;

                    Vector2 v = new Vector2(w.X, w.Y);

                    float dist = v.LengthSquared();

                    if (dist < gameObjects[n].get_hit_range() + H.X * H.X)
                    {
                        ret += gameObjects[n].get_damage() * gameObjects[n].color.W;
                    }

                }
            }

            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
            
            if( ret > 0) { return ret; }

            return 0;

        }

        public int get_max()
        {
            return gameObjectCount;
        }

        public Vector3 get_pos(int i)
        {
            Vector3 ret = Vector3.Zero;

            if( i <= gameObjectCount)
            {
                ret = gameObjects[i].Position;
            }

            return ret;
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
                return gameObjects[i].get_damage()* gameObjects[i].color.W;
            }

            return 0;
        }

        public override void Draw(GameTime gameTime)
        {
        }

        /// <summary>
        /// Draws the pool twice: first with Reversing -1, scale 0.8 and alpha 0.25, then at full
        /// scale and alpha with Reversing 1. DestinationBlend is set after each pass, so One is
        /// current when the second pass starts and InverseSourceAlpha is left set for later
        /// drawing.
        /// </summary>
        void DrawGameObjects()
        {

            {
                DrawGameObjectsWithShaderInstancing(-1, 0.8f, 0.25f);
                GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            }

            {
                DrawGameObjectsWithShaderInstancing(1, 1, 1);
                GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            }


        }

        /// <summary>
        /// Sends instances in batches of at most part.MaxInstances; for example, 120 live objects
        /// with a limit of 50 are drawn as 50, 50 and 20. In the last batch, slots past
        /// instancesThisBatch keep older values but are not drawn.
        /// </summary>
        void DrawGameObjectsWithShaderInstancing(float rev, float sc, float al)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {

                if (instanceParam0.Length < part.MaxInstances)
                {

                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];

                }

                Effect shader = part.Effect;

                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                shader.Parameters["Reversing"].SetValue(rev);

                for (int i = 0; i < gameObjectCount; )
                {
                    int instancesThisBatch = Math.Min(gameObjectCount - i, part.MaxInstances);

                    for (int q = 0; q < instancesThisBatch; q++)
                    {
                        // Per-instance packing: params0 holds the X and Y position, the Z-axis
                        // rotation and the scale times sc; params1 holds RGB and the alpha times
                        // al.
                        instanceParam0[q].X = gameObjects[i].Position.X;
                        instanceParam0[q].Y = gameObjects[i].Position.Y;

                        instanceParam0[q].Z = gameObjects[i].RotateAxis.Z;
                        instanceParam0[q].W = gameObjects[i].Scale * sc;

                        instanceParam1[q].X = gameObjects[i].color.X;
                        instanceParam1[q].Y = gameObjects[i].color.Y;

                        instanceParam1[q].Z = gameObjects[i].color.Z;
                        instanceParam1[q].W = gameObjects[i].color.W * al;

                        ++i;

                    }

                    shader.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    shader.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);

                    shader.CommitChanges();

                    part.Draw(instancesThisBatch);
                }

                part.End();
            }

        }


        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }

        public int get_gameObjectCount()
        {
            return gameObjectCount;
        }

    }
}
