using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
#if XBOX360
using Microsoft.Xna.Framework.GamerServices;
#endif
using InstancePipeline;

namespace jalvaNex
{
    class st6_enemy_01_shot_01 : Shot_base_enemy
    {
        #region Constants
        public const int InitialGameObjectCount = 200;
        int targetObjectCount = InitialGameObjectCount;
        protected const int MAX = 210;
        #endregion

        #region Fields
        EYE_STATE eye;
        Game this_game;
        enemy_02_shot_01_obj[] gameObjects;
        int gameObjectCount;
        Random rnd;
        Model mod;
        InstancedModel instancedModel;
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];
        int ef_timer;
        enemy_02_shot_01_effect effect;
        float limit_timer;
        #endregion

        public st6_enemy_01_shot_01(Game game, EYE_STATE E, All_effect AL, int Random_Seed) 
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new Random(Random_Seed);
            effect = new enemy_02_shot_01_effect(game, E, AL, Random_Seed);
            this.Game.Components.Add(effect);
            this.DrawOrder = 65;// 65;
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
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);
            InitializeGameObjects();
        }
        void InitializeGameObjects()
        {
            gameObjects = new enemy_02_shot_01_obj[MAX];
            gameObjectCount = 0;
        }
        public void set_obj(Vector3 P, Vector3 r, float d, float s)
        {
            for (float i = 0; i < 1f; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 MR = new Vector3(0f, 0.02f, 0f);
                    Vector4 rot = new Vector4(r.X, r.Y + rnd.Next(-180, 180), r.Z, 0f);
                    Vector3 rollv = new Vector3(0, rnd.Next(-10,11), 0f);
                    for (float j = 0; j < 1f; j++)
                    {
                        if (gameObjectCount < targetObjectCount)
                        {
                            gameObjects[gameObjectCount++].set_obj(P, 10f, s, 0f, MR * s, rot, rollv, new Vector4(2f, 0.75f, 0.25f, 1f));
                            gameObjects[gameObjectCount - 1].set_HP(300);
                            gameObjects[gameObjectCount - 1].set_damage(d);
                            float r2 = gameObjects[gameObjectCount - 1].Scale * 2.5f;
                            gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(r2, r2 * 0.5f, rot.Z, 50150.5f));

                        }
                    }
                }
            }
         }
        /// <summary>
        /// Update your GameObjects.  Cull objects when they go off-screen to 
        /// make room for new objects.
        /// </summary>
        protected override void UpdateGameObjects(float dt)
        {
            Vector3 vec;

            ef_timer++;
            if (ef_timer > 100)
            {
                ef_timer = 0;
            }
            for (int i = 0; i < gameObjectCount; )
            {
                if (gameObjects[i].Update(5f, eye) == true)
                {
                    vec = gameObjects[i].Velocity;
                    vec = Vector3.Transform(vec, Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));
                    gameObjects[i].Position += vec;
                    gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                    gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(gameObjects[i].move_roll.Z);
                    gameObjects[i].hit_size.Z = gameObjects[i].RotateAxis.Z;

                    Vector3 sord_vect = new Vector3(0f, 150f, 0f);
                    sord_vect = Vector3.Transform(sord_vect, Matrix.CreateRotationZ(gameObjects[i].hit_size.Z));
                    gameObjects[i].sord_vector = sord_vect;

                    if (gameObjects[i].Scale < 15)
                    {
                        gameObjects[i].Scale += 1.0f;
                    }

                    gameObjects[i].LifeTime--;
                    i++;
                }
                else
                {
                    if (gameObjects[i].HP < 0 && limit_timer > 0 && gameObjects[i].HP != -999)
                    {
                        all_e.item.set_obj(gameObjects[i].Position, 20, gameObjects[i].color, 1f, 0.6f, 120);
                        all_e.add_score(5000f);
                    }
                    void_obj(i);
                }
            }
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }
        void void_obj(int i)
        {
            enemy_02_shot_01_obj temp;
            temp = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = temp;
        }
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
        void set_bom(int i, int ht, Vector3 TP)
        {
        }
        public float hit_check_damage_sord(Vector3 P, Vector4 H, float D)
        {
            float damage = 0f;
            for (int w = 0; w < gameObjectCount; w++)
            {
                if (gameObjects[w].LifeTime > gameObjects[w].LifeTime_def * 0.8f)
                {
                    Vector3 p = gameObjects[w].sord_vector;
                    Vector3 c = P - gameObjects[w].Position;
                    float t = (p.X * c.X + p.Y * c.Y + p.Z * c.Z) / (p.X * p.X + p.Y * p.Y + p.Z * p.Z);
                    if (t > 0 && t < 1)
                    {
                        Vector3 foot;
                        foot.X = t * p.X;
                        foot.Y = t * p.Y;
                        foot.Z = t * p.Z;
                        if ((c - foot).LengthSquared() < (H.X * H.X) + (gameObjects[w].Scale * gameObjects[w].Scale * 0.05f))
                        {
                            damage += gameObjects[w].damage;
                            float DT1 = H.W;
                            all_e.get_hit_type(0, DT1);
                            Vector3 xx = P - (gameObjects[w].Position + p * t);
                            xx *= 0.5f;
                            float ii = 1;
                            float ang = ((float)rnd.NextDouble() - 0.5f) * 45.0f;
                            for (float j = 0; j < ii; j++)
                            {
                                float scl = (2f + (float)rnd.NextDouble() * 2f) * 2f;
                                all_e.light_01.set_obj(gameObjects[w].Position + p * t + xx, 1, new Vector3(0, 0.35f, 0f), new Vector3(0f, 0f, ang + MathHelper.ToDegrees(gameObjects[w].move_roll.Z)), Vector3.Zero, scl, -scl * 0.08f, new Vector4(1.0f, 0.4f, 0.15f, 0.2f));
                            }
                        }
                    }
                }
            }
            if (damage > 0)
            {
                return damage;
            }
            else return 0f;
        }
        public int get_max()
        {
            return gameObjectCount;
        }
        public Vector3 get_pos(int i)
        {
            Vector3 a = Vector3.Zero;
            if (i <= gameObjectCount)
            {
                a = gameObjects[i].Position;
            }
            return a;
        }
        public Vector4 get_hit_size(int i)
        {
            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_hit_size();
            }
            else return Vector4.Zero;
        }
        public float get_damage(int i)
        {
            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_damage();
            }
            else return 0f;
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
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;

            DrawGameObjectsWithShaderInstancing(0.6f, 0, 1f);
            DrawGameObjectsWithShaderInstancing(0.8f, 1, 0.8f);
            DrawGameObjectsWithShaderInstancing(1.0f, 1, 1.0f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }
        private void DrawGameObjectsWithShaderInstancing(float scl, int tec, float alf)
        {
            foreach (InstancedModelPart instancedModelPart in instancedModel.ModelParts)
            {
                #region Resize Vector4 Array
                // Resize the Vector4 array for shader instance parameters if they can't hold
                // our instances.
                if (instanceParam0.Length < instancedModelPart.MaxInstances)
                {
                    instanceParam0 = new Vector4[instancedModelPart.MaxInstances];
                    instanceParam1 = new Vector4[instancedModelPart.MaxInstances];
                    instanceParam2 = new Vector4[instancedModelPart.MaxInstances];
                }
                #endregion

                #region setting model effects
                Effect effect = instancedModelPart.Effect;
                instancedModelPart.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), tec);
                #endregion

                #region Draw ObjectInstance with InstancePipeline
                #region Setup ShaderInstanceParams Parameters
                // Setup the ShaderInstanceParams parameters.
                int instanceStep = 0;
                for (int i = 0; i < gameObjectCount; i += instancedModelPart.MaxInstances)
                {
                    int shaderInstances = Math.Min(gameObjectCount - i, instancedModelPart.MaxInstances);
                    for (int j = 0; j < shaderInstances; j++, instanceStep++)
                    {
                        #region instance pos & scl
                        instanceParam0[j].X = gameObjects[instanceStep].Position.X;
                        instanceParam0[j].Y = gameObjects[instanceStep].Position.Y;
                        instanceParam0[j].Z = gameObjects[instanceStep].Position.Z;
                        instanceParam0[j].W = gameObjects[instanceStep].Scale * scl;
                        #endregion
                        #region instance rot
                        instanceParam1[j].X = gameObjects[instanceStep].RotateAxis.X;
                        instanceParam1[j].Y = gameObjects[instanceStep].RotateAxis.Y;
                        instanceParam1[j].Z = gameObjects[instanceStep].RotateAxis.Z;
                        instanceParam1[j].W = gameObjects[instanceStep].Rotation;
                        #endregion
                        #region instance color
                        instanceParam2[j].X = gameObjects[instanceStep].color.X;
                        instanceParam2[j].Y = gameObjects[instanceStep].color.Y;
                        instanceParam2[j].Z = gameObjects[instanceStep].color.Z;
                        instanceParam2[j].W = gameObjects[instanceStep].color.W;
                        #endregion
                    }

                    // Set ShaderInstanceParams parameters on the effect.
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);

                    // Commit the changes to the effect parameters we just made.
                    effect.CommitChanges();

                    #region Draw Model Mesh
                    instancedModelPart.Draw(shaderInstances);
                    #endregion
                }
                #endregion

                #region end tec
                instancedModelPart.End_tec(tec);
                #endregion
                #endregion
            }
        }
        public virtual float hit_check(Vector3 P, Vector4 H) { return 0f; }
    }
}
