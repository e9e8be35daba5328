using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InstancePipeline;

namespace jalvaNex
{
    class jiki_gun_08_shot : DrawableGameComponent
    {
        public const int InitialGameObjectCount = 200;
        protected const int MAX = 210;

        EYE_STATE eye;

        Game this_game;
        jiki_shot_01_obj[] gameObjects;
        int gameObjectCount;
        int targetObjectCount = InitialGameObjectCount;
        Random rnd;

        Model mod;

        InstancedModel instancedModel;
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];


        All_effect all_e;

        //effect
        Chip_effect_01 chip;

        Vector3 jiki_pos = new Vector3(0, 0, 0);

        float speed_K = 0.7F;

        public jiki_gun_08_shot(Game game,EYE_STATE E,All_effect AL,int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;

            all_e = AL;

            rnd = new Random(Random_Seed);

            chip = new Chip_effect_01(game, E, Random_Seed);
            game.Components.Add(chip);

            this.DrawOrder = 65;
        }

        protected override void Dispose(bool disposing)
        {
            chip.Dispose();
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/jiki/jiki_shot_01");

            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/jiki_shot_01_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            gameObjects = new jiki_shot_01_obj[MAX];
            gameObjectCount = 0;
        }

        public void set_obj(Vector3 P, Vector3 r)
        {
            P.Z = 0;
            P.Y  = P.Y + 0;

            for (float i = -3; i < 4; i++)
            {
                if (i > 1 || i < -1)
                {

                    if (gameObjectCount < targetObjectCount)
                    {
                        Vector3 S = new Vector3(0, 1.5F * speed_K, 0);

                        Vector4 R = Vector4.Zero;

                        R.Z = r.Z;


                        Vector3 jP = new Vector3(0,0,0);



                        if (gameObjectCount < targetObjectCount)
                        {
                            gameObjects[gameObjectCount++].set_obj(P,
                                    600, 1,
                                    i * 0.4F, S,
                                    R, jP,
                                    new Vector4(1.2F, 0.3F, 0, 1));

                            gameObjects[gameObjectCount - 1].set_HP(0);
                            gameObjects[gameObjectCount - 1].set_damage(50);

                            gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(0.75F, 0, 0, 10));
                        }


                    }

                }

            }

        }

        public void set_obj_2(Vector3 P,Vector3 r)
        {
            P.Z = 0;
            P.Y  = P.Y + 0;

            for (float i = -3; i < 4; i++)
            {
                if (i > 1 || i < -1)
                {

                    if (gameObjectCount < targetObjectCount)
                    {
                        Vector3 S = new Vector3(0, 1.5F, 0);

                        Vector4 R = Vector4.Zero;

                        R.Z = R.Z + (((float)rnd.NextDouble() - 0.5F) * 8 + r.Z + i * 20);


                        Vector3 jP = new Vector3(0, 0, 0);



                        if (gameObjectCount < targetObjectCount)
                        {
                            gameObjects[gameObjectCount++].set_obj(P,
                                    600, 1,
                                    0, S,
                                    R, jP,
                                    new Vector4(0.8F, 0.4F, 0.1F, 1));

                            gameObjects[gameObjectCount - 1].set_HP(0);
                            gameObjects[gameObjectCount - 1].set_damage(80);

                            gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(0.75F, 0, 0, 10));

                            float s = 1;
                            float rr = (float)rnd.NextDouble() * 180;
                            for (float i2 = 0; i2 < s; i2++)
                            {
                                float power = 0.5F + (float)rnd.NextDouble() * 6;
                                power = power * 0.4F;

                                all_e.light_01.set_obj(gameObjects[gameObjectCount - 1].Position, 3,
                                     new Vector3(0, 0, 0), new Vector3(0, 0, 360 / s * i2 + rr), Vector3.Zero,
                                    power, -power * 0.1F, new Vector4(0.4F, 0.4F, 0.6F, 0.4F));
                            }

                            all_e.bom_ef_2.set_obj_3(gameObjects[gameObjectCount - 1].Position, 1, 0.3F, 1.5F, -0.1F, new Vector4(0.6F, 0.8F, 1, 0.5F));

                        }


                    }

                }

            }

        }

        public void set_jiki_pos(Vector3 P)
        {
            jiki_pos = P;
        }


        public override void Update(GameTime gameTime)
        {

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            UpdateGameObjects(dt);

        }

        //--------------------------------
        private void UpdateGameObjects(float dt)
        {
            for (int i = 0; i < gameObjectCount; /* nothing */ )
            {
                if (gameObjects[i].Update(1.2F, eye))
                {

                    Vector3 Axis = new Vector3(gameObjects[i].scall_vect * 1.5F * speed_K, 0, 0);

                    Axis = Vector3.Transform(Axis, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].action_timer * 10F * speed_K)));

                    gameObjects[i].Velocity.X = Axis.X;

                    if (gameObjects[i].Scale < 7.5F)
                    {
                        gameObjects[i].Scale = gameObjects[i].Scale * 1.045F;
                        gameObjects[i].damage = gameObjects[i].damage * 1.04F;

                        gameObjects[i].set_hit_size(new Vector4(gameObjects[i].Scale * 0.75F, 0, 0, 10));
                    }

                    i++;
                }
                else
                {
                    if (gameObjects[i].HP < 0)
                    {
                        set_bom(i);
                    }

                    void_obj(i);

                }
            }

#if !XBOX
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
#endif
        }

        private void void_obj(int i)
        {
            jiki_shot_01_obj temp = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = temp;
        }

        private void set_bom(int i)
        {
            Vector4 cc = gameObjects[i].color;

            cc.W = 0.8F;

            for (int i2 = 0; i2 < 2; i2++)
            {
                float rr = 180 + ((float)rnd.NextDouble() - 0.5F) * 120;

                chip.set_obj(gameObjects[i].Position, 1, 15 + rnd.Next(0, 15), 1.5F + (float)rnd.NextDouble(), -0.01F,
                    new Vector3(0, 0.35F + (float)rnd.NextDouble() * 0.3F, 0), new Vector4(0, 0, rr, 0), cc);
            }

        }

        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            if (gameObjectCount == 0)
            {
                return 0;
            }

            float ret = 0;

            for (int i = 0; i < gameObjectCount; i++)
            {
                float z_gap = P.Z - gameObjects[i].Position.Z;

                if (z_gap * z_gap <= gameObjects[i].get_hit_range() + H.X * H.X)
                {
                    Vector3 temp = gameObjects[i].Position - P;

                    Vector2 temp_2 = new Vector2(temp.X, temp.Y);

                    if (temp_2.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                    {
                        //弾を破壊
                        set_bom(i);

                        ret = ret + gameObjects[i].get_damage();


                        gameObjects[i].add_HP(-D);
                    }

                }
            }

#if !XBOX
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
#endif

            if (ret > 0)
            {
                return ret;
            }
            else
            {
                return 0;
            }

        }

        public int get_max()
        {
            return gameObjectCount;
        }

        public Vector3 get_pos(int i)
        {
            Vector3 ret = Vector3.Zero;

            if (i <= gameObjectCount)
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
                return gameObjects[i].get_damage();
            }

            return 0;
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

        private void DrawGameObjects()
        {
            GraphicsDevice.RenderState.DestinationBlend = Blend.SourceColor;
            DrawGameObjectsWithShaderInstancing(0.6F);

            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1);

            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

        }

        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            // Iterate through the instanced model's different parts.
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // Resize my instance array if necessary.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }

                // Retrieve the shader associated with this part of the instanced model.
                Effect effect = part.Effect;

                // Initialize the shader with the current view, projection, 
                // and light material key constants.
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                // Draw as many instances as this shader can handle at once.
                // objectInstances.Length >= gameObjectCount
                for (int i = 0; i < gameObjectCount; /* nothing */ )
                {
                    // Create an array of instance constants representing all the
                    // instances to draw this time. Set the instance contants' transformations.
                    int numInstances = Math.Min(gameObjectCount - i, part.MaxInstances);

                    for (int j = 0; j < numInstances; j++, i++)
                    {
                        // Set the postion
                        instanceParam0[j].X = gameObjects[i].Position.X;
                        instanceParam0[j].Y = gameObjects[i].Position.Y;
                        instanceParam0[j].Z = gameObjects[i].Position.Z;
                        instanceParam0[j].W = gameObjects[i].Scale * scl;

                        instanceParam1[j].X = gameObjects[i].RotateAxis.X;
                        instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
                        instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
                        instanceParam1[j].W = gameObjects[i].Rotation;

                        instanceParam2[j].X = gameObjects[i].color.X;
                        instanceParam2[j].Y = gameObjects[i].color.Y;
                        instanceParam2[j].Z = gameObjects[i].color.Z;
                        instanceParam2[j].W = gameObjects[i].color.W;
                    }

                    // Set those instance constants and commit the settings.
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);

                    effect.CommitChanges();

                    // Draw this set of instances! Whoosh!
                    part.Draw(numInstances);
                }

                // All done drawing this part of the instanced model.
                part.End();
            }
        }


        public virtual float hit_check(Vector3 P, Vector4 H)
        {

            return 0;
        }

    }
}
