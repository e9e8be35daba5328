/*
 * Keeps a fixed pool of Itemobj slots, with the live ones packed into indices 0 to
 * gameObjectCount-1, updates them each frame and draws them with shader instancing from one or
 * more loaded models. Subclasses fill mod_name in their constructors. LoadContent then loads each
 * model and its instanced variant and allocates the pool. Update walks the live range and swaps
 * out any object whose own Update returns false. Draw copies each live object's position, scale,
 * rotation and colour into three Vector4 arrays and sends them to the effect in batches.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Microsoft.DirectX.DirectInput;
using InstancePipeline;

namespace jalvaNex
{
    /// <summary>
    /// In this class set_obj and the shot hooks are empty or return zero, and nothing here raises
    /// gameObjectCount, so objects only appear through a subclass's set_obj.
    /// </summary>
    class Item_base : Microsoft.Xna.Framework.DrawableGameComponent
    {
        /// <summary>
        /// targetObjectCount starts at 500 and caps how many slots set_obj may fill. MAX (510) is
        /// the pool length, so the live range stays inside the array.
        /// </summary>
        public const int InitialGameObjectCount = 500;
        protected const int MAX = 510;
        protected EYE_STATE eye;
        protected Game this_game;
        protected Random rnd;
        protected Itemobj[] gameObjects;


        protected int gameObjectCount;
        protected int targetObjectCount = InitialGameObjectCount;

        protected Model[] mod;
        protected string[] mod_name;
        protected int M_MAX = 1;
        protected InstancedModel[] instancedModel;

        protected Vector3 target_pos;
        protected float damage;

        /// <summary>
        /// These are per-batch upload buffers for the three shader parameters. 50 is only a
        /// starting length: each buffer grows to a part's MaxInstances when smaller and never
        /// shrinks.
        /// </summary>
        protected Vector4[] instanceParam0 = new Vector4[50];
        protected Vector4[] instanceParam1 = new Vector4[50];
        protected Vector4[] instanceParam2 = new Vector4[50];
        protected ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];


        /// <summary>
        /// MX sets the length of mod, instancedModel and mod_name. RS seeds rnd, so a given seed
        /// gives the same spawn sequence.
        /// </summary>
        public Item_base(Game game, EYE_STATE E, int MX, int RS)
            : base(game)
        {
            this_game = game;
            eye = E;
            rnd = new Random(RS);
            M_MAX = MX;
            mod = new Model[MX];
            instancedModel = new InstancedModel[MX];
            mod_name = new string[MX];
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Loads the models and sets up the instancing technique.
        /// </summary>
        protected override void LoadContent()
        {
            // Every mod_name entry must be set before this runs. The instanced form of each model
            // is loaded from the same asset name with _in appended.
            for (int i = 0; i < M_MAX; i++)
            {
                mod[i] = this_game.Content.Load<Model>(mod_name[i]);
                instancedModel[i] = this_game.Content.Load<InstancedModel>(mod_name[i] + "_in");
                instancedModel[i].SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null); // set technique first
            }
            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            // The pool is allocated here rather than in the constructor, so set_obj cannot be used
            // before LoadContent has run.
            gameObjects = new Itemobj[MAX];
        }

        // Update is called every frame, before Draw during the same frame
        public override void Update(GameTime gameTime)
        {
            UpdateGameObjects();
        }

        virtual protected void move()
        {
        }

        /// <summary>
        /// When an object's Update returns false it is removed with void_obj. The index is not
        /// advanced, because the object swapped in from the end now sits at i and still needs its
        /// update this frame.
        /// </summary>
        virtual protected void UpdateGameObjects()
        {
            int i = 0;
            while (i < gameObjectCount)
            {
                if (gameObjects[i].Update(1.5f, eye))
                {
                    ++i;
                    continue;
                }
                else
                {
                    void_obj(i);
                }
            }

            // Reduce Count
            if (targetObjectCount < gameObjectCount) gameObjectCount = targetObjectCount;
        }
        
        virtual public void set_obj(Vector3 P, int mx, Vector4 COL, float scl, float sp, float lt)
        {
        }
        public int get_max() { return gameObjectCount; }
        /// <summary>
        /// Returns Vector3.Zero for an index above gameObjectCount.
        /// </summary>
        public Vector3 get_pos(int i)
        {
            Vector3 pos = Vector3.Zero;
            if (i <= gameObjectCount) { pos = gameObjects[i].Position; }
            return pos;
        }
        public Vector4 get_hit_size(int i)
        {
            if (i <= gameObjectCount) { return gameObjects[i].get_hit_size(); }
            return Vector4.Zero;
        }
        public void hit_damage(int i, float d) { gameObjects[i].add_HP(-d); }
        public void set_target_pos(Vector3 P) { target_pos = P; }
        public float get_damage() { return damage; }

        virtual public int get_shot_max(int sn) { return 0; }
        virtual public Vector3 get_shot_pos(int sn,int i) { return Vector3.Zero; }
        virtual public Vector4 get_shot_hit_size(int sn, int i) { return Vector4.Zero; }
        virtual public float get_shot_damage(int sn, int i) { return 0; }
        virtual public void hit_shot_damage(int sn, int i, float d) { }

        public int get_gameObjectCount()
        {
            return (gameObjectCount);
        }

        // Updates the position of the vertices and draws them
        public override void Draw(GameTime gameTime)
        {
            // With no live objects, every model part's Begin and End are skipped as well.
            if (gameObjectCount < 1) { return; }
            DrawGameObjects();
        }

        virtual protected void DrawGameObjects()
        {
            // The base draw ignores both arguments; the Item_chip override uses them as scale and
            // alpha multipliers.
            DrawGameObjectsWithShaderInstancing(0f, 0f);
        }

        virtual protected void DrawGameObjectsWithShaderInstancing(float sc, float alf)
        {
            for (int n = 0; n < M_MAX; n++)
            {
                foreach (InstancedModelPart part in instancedModel[n].ModelParts)
                {
                    // All three buffers grow together so each can hold one full batch for this
                    // part.
                    if (instanceParam0.Length < part.MaxInstances)
                    {
                        instanceParam0 = new Vector4[part.MaxInstances];
                        instanceParam1 = new Vector4[part.MaxInstances];
                        instanceParam2 = new Vector4[part.MaxInstances];
                    }
                    Effect effect = part.Effect;

                    part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());
                    // Live objects go out in consecutive batches of at most MaxInstances, and i
                    // advances inside the copy loop. With 130 objects and MaxInstances 60, the
                    // batches draw 60, 60 and then 10 instances.
                    for (int i = 0; i < gameObjectCount; )
                    {
                        // Draw as many particles as instancing allows (see MaxInstances of each part)
                        int instancesPerBatch = Math.Min(gameObjectCount - i, part.MaxInstances);

                        // Get instance position data
                        for (int j = 0; j < instancesPerBatch; j++)
                        {
                            // Per instance, param0 holds position and scale, param1 holds rotation
                            // axis and angle, and param2 holds RGBA colour.
                            instanceParam0[j].X = gameObjects[i].Position.X;
                            instanceParam0[j].Y = gameObjects[i].Position.Y;
                            instanceParam0[j].Z = gameObjects[i].Position.Z;
                            instanceParam0[j].W = gameObjects[i].Scale;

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


                        effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                        effect.CommitChanges(); // This call is required every iteration (and, of course, after other changes to Parameters)

                        // Draw the particles with instancing (specified batch size)

                        part.Draw(instancesPerBatch);
                    }

                    part.End();
                }
            }
        }

        /// <summary>
        /// Removes slot i in constant time by swapping it with the last live object and shrinking
        /// the count, so order is not kept and the removed object stays parked just past the live
        /// range. For example, with 5 live objects void_obj(1) moves slot 4 into slot 1, puts the
        /// old slot-1 object in slot 4 and leaves 4 live.
        /// </summary>
        protected void void_obj(int i)
        {
            Itemobj anc_gameObject = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = anc_gameObject;
        }
    }
}
