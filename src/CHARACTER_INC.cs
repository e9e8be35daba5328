/*
 * Keeps a pool of CIObject entries, advances it each frame and draws every live entry once per
 * loaded model with hardware instancing. It also exposes virtual hit, damage and shot queries
 * whose base versions mostly return a neutral value or do nothing. The live entries are the first
 * gameObjectCount slots of gameObjects. Removal swaps an entry to just past that range, so the
 * array keeps its object in a spare slot. LoadContent loads one plain and one instanced model per
 * entry of mod_name, so those names must be set between construction and content loading.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;
using InstancePipeline;

namespace jalvaNex
{
    class CHARACTER_INC : Microsoft.Xna.Framework.DrawableGameComponent
    {
        /// <summary>
        /// Starting value of targetObjectCount; after each update pass gameObjectCount is cut down
        /// to targetObjectCount if it is larger.
        /// </summary>
        public const int InitialGameObjectCount = 30;
        protected int targetObjectCount = InitialGameObjectCount;
        protected CIObject[] gameObjects;
        protected int gameObjectCount;

        /// <summary>
        /// Staging buffers for the three per-instance shader parameters;
        /// DrawGameObjectsWithShaderInstancing regrows them to a model part's MaxInstances when
        /// they are shorter.
        /// </summary>
        protected Vector4[] instanceParam0 = new Vector4[50];
        protected Vector4[] instanceParam1 = new Vector4[50];
        protected Vector4[] instanceParam2 = new Vector4[50];

        /// <summary>
        /// Capacity of the gameObjects pool allocated in InitializeGameObjects.
        /// </summary>
        protected const int MAX = 32;
        protected ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        protected EYE_STATE eye;
        protected Game this_game;
        protected Random rnd;
        protected Model[] mod;
        protected String[] mod_name;
        protected InstancedModel[] instancedModel;
        /// <summary>
        /// Number of models to load and draw; the constructor replaces this default with MX.
        /// </summary>
        protected int M_MAX = 1;
        protected All_effect all_e;

        protected Vector3 target_pos;
        /// <summary>
        /// Passed to each object's Update; an object whose Update returns false is removed from the
        /// live range.
        /// </summary>
        protected float lost_range = 1.2f;
        protected float damage;
        /// <summary>
        /// Offset added to each object's own ID in get_id.
        /// </summary>
        protected int ID;
        protected int ID_count;




        /// <summary>
        /// RS seeds rnd, so equal seeds give equal random sequences; MX sizes the three per-model
        /// arrays.
        /// </summary>
        public CHARACTER_INC(Game game, EYE_STATE E, All_effect AL, int MX, int RS)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new Random(RS);
            M_MAX = MX;
            mod = new Model[MX];
            instancedModel = new InstancedModel[MX];
            mod_name = new String[MX];
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            for (int i = 0; i < M_MAX; i++)
            {
                // Each model name also needs a companion asset with "_in" appended, loaded as the
                // instanced version and switched to hardware instancing.
                mod[i] = this_game.Content.Load<Model>(mod_name[i]);
                instancedModel[i] = this_game.Content.Load<InstancedModel>(mod_name[i] + "_in");
                instancedModel[i].SetInstancingTechnique(InstancingTechnique.HardwareInstancing, null);
            }
            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            // Only the array is allocated here; gameObjectCount is not reset, so the live range is
            // whatever count is already held.
            gameObjects = new CIObject[MAX];
        }


        public override void Update(GameTime gameTime)
        {
            // While the slow flag 0 is set, objects neither move nor expire.
            if (all_e.get_slow(0)) return;
            UpdateGameObjects();
        }

        protected virtual void UpdateGameObjects()
        {
            // i advances only when an object survives, because void_obj moves the last live entry
            // into slot i and that entry must be checked too. With 3 live entries and entry 1
            // failing, entry 2 moves to slot 1, the count drops to 2, and slot 1 is tested again.
            for (int i = 0; i < gameObjectCount; )
            {
                if (gameObjects[i].Update(lost_range, eye))
                {
                    i++;
                }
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
        /// Swaps slot i with the last live slot and shrinks the count by one, so live entries stay
        /// packed at the front; it needs at least one live entry.
        /// </summary>
        protected void void_obj(int i)
        {
            CIObject i_obj = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = i_obj;
        }

        public virtual void set_obj(Vector3 P) { }
        public virtual void set_obj(Vector3 P, int act) { }

        public int get_max()
        {
            return gameObjectCount;
        }

        /// <summary>
        /// Indexes past the tested bound give Vector3.Zero instead of reading the pool.
        /// </summary>
        public Vector3 get_pos(int i)
        {
            Vector3 return_v = Vector3.Zero;
            if (i <= gameObjectCount)
            {
                return_v = gameObjects[i].Position;
            }

            return return_v;
        }
        public virtual Vector4 get_hit_size(int i)
        {
            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_hit_size();
            }

            return Vector4.Zero;
        }

        public virtual void hit_damage(int i, float d)
        {
            gameObjects[i].add_HP(-d);
        }

        public virtual void hit_bom_damage(int i, float d)
        {
            gameObjects[i].add_HP(-d);
        }

        public virtual float hit_check(Vector3 P, Vector4 H, float D)
        {
            return 0.0f;
        }

        public void set_target_pos(Vector3 P)
        {
            target_pos = P;
        }

        public float get_damage()
        {
            return damage;
        }

        public virtual Vector4 get_resist(int i)
        {
            return Vector4.One;
        }

        /// <summary>
        /// Combines the object's own ID with this component's ID offset; out-of-bound indexes give
        /// 0.
        /// </summary>
        public int get_id(int i)
        {
            if (i <= gameObjectCount)
            {
                return gameObjects[i].ID + ID;
            }

            return 0;
        }

        public virtual int get_shot_type()
        {
            return 0;
        }

        public virtual int get_shot_max(int sn)
        {
            return 0;
        }

        public virtual Vector3 get_shot_pos(int sn, int i)
        {
            return Vector3.Zero;
        }

        public virtual Vector4 get_shot_hit_size(int sn, int i)
        {
            return Vector4.Zero;
        }

        public virtual float get_shot_damage(int sn, int i)
        {
            return 0.0f;
        }

        public virtual void hit_shot_damage(int sn, int i, float d)
        {
        }


        public virtual float get_contact_flg(int i)
        {
            return -1;
        }

        /// <summary>
        /// Spawns a burst effect at the object's position with fixed size, timing and orange colour
        /// values.
        /// </summary>
        public virtual void set_bom(int i)
        {
            all_e.bom_ef.set_obj_2(gameObjects[i].Position,
                18, 60, new Vector2(1.0f, 1.0f),
                0.15f, 0.15f, 4.5f, -0.05f, new Vector4(1.0f, 0.2f, 0.0f, 1.0f));
        }

        public override void Draw(GameTime gameTime)
        {
            DrawGameObjects();
        }

        protected virtual void DrawGameObjects()
        {
            // Depth testing is enabled only for the instanced pass and left disabled afterwards,
            // so later draws see it off.
            GraphicsDevice.RenderState.DepthBufferEnable = true;
            DrawGameObjectsWithShaderInstancing();
            GraphicsDevice.RenderState.DepthBufferEnable = false;
        }

        protected virtual void DrawGameObjectsWithShaderInstancing()
        {
            // Every model is drawn at every live object's transform; with M_MAX 2 and 5 objects
            // there are 10 instances.
            for (int i = 0; i < M_MAX; i++)
            {
                foreach (InstancedModelPart modelPart in instancedModel[i].ModelParts)
                {
                    if (instanceParam0.Length < modelPart.MaxInstances)
                    {
                        // ModelPart.MaxInstances increases as more and more instanced rendering is performed  
                        instanceParam0 = new Vector4[modelPart.MaxInstances];
                        instanceParam1 = new Vector4[modelPart.MaxInstances];
                        instanceParam2 = new Vector4[modelPart.MaxInstances];
                    }

                    Effect effect = modelPart.Effect;

                    // Begin sets the camera matrices and eye position for the part; End closes it
                    // once every batch is drawn.
                    modelPart.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                    // Objects go to the GPU in batches no larger than MaxInstances. With 70
                    // objects and MaxInstances 30, the batches are 30, 30 and 10. The full arrays
                    // are uploaded each time, but only the first instancesToGo entries are drawn.
                    for (int j = 0; j < gameObjectCount; )
                    {
                        int instancesToGo = Math.Min(gameObjectCount - j, modelPart.MaxInstances);
                        for (int k = 0; k < instancesToGo; k++)
                        {
                            instanceParam0[k].X = gameObjects[j].Position.X;
                            instanceParam0[k].Y = gameObjects[j].Position.Y;
                            instanceParam0[k].Z = gameObjects[j].Position.Z;
                            instanceParam0[k].W = gameObjects[j].Scale;

                            instanceParam1[k].X = gameObjects[j].RotateAxis.X;
                            instanceParam1[k].Y = gameObjects[j].RotateAxis.Y;
                            instanceParam1[k].Z = gameObjects[j].RotateAxis.Z;
                            instanceParam1[k].W = gameObjects[j].Rotation;

                            instanceParam2[k].X = gameObjects[j].color.X;
                            instanceParam2[k].Y = gameObjects[j].color.Y;
                            instanceParam2[k].Z = gameObjects[j].color.Z;
                            instanceParam2[k].W = gameObjects[j].color.W;

                            j++;
                        }

                        effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                        effect.CommitChanges();
                        modelPart.Draw(instancesToGo);
                    }
                    modelPart.End();
                }
            }
        }
    }
}
