/*
 * Manages up to 100 shots that spawn in pairs: set_obj places two shots of growing size and hit
 * radius at P and starts a three-ray flash and two burst effects through All_effect. Update
 * advances each live shot, emits a trail through the owned jiki_pod_19_shot_effect on every frame,
 * and swap-removes finished shots so that live ones fill gameObjects from index 0 up to
 * gameObjectCount. hit_check_damage tests a target point and radius against each live shot, first
 * in Z and then in XY, sums the damage, spawns effects by hit type and stops hit shots from
 * slowing below 15% of launch speed. Draw renders the live shots in one additive instanced pass.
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
    class jiki_pod_19_shot_shot : Microsoft.Xna.Framework.DrawableGameComponent
    {

        /// <summary>
        /// 110 slots are allocated, but set_obj never fills more than targetObjectCount of them.
        /// </summary>
        public const int InitialGameObjectCount = 100;
        protected const int MAX = InitialGameObjectCount + 10;
        EYE_STATE eye;
        Microsoft.Xna.Framework.Game this_game;

        jiki_shot_01_obj[] gameObjects;
        int gameObjectCount;

        System.Random rnd;
        Microsoft.Xna.Framework.Graphics.Model mod;
        InstancePipeline.InstancedModel instancedModel;

        private int targetObjectCount = InitialGameObjectCount;
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        All_effect all_e;
        Chip_effect_01 chip;
        jiki_pod_19_shot_effect ef1;

        /// <summary>
        /// def_speed is set by set_obj and read by hit_check_damage as a speed floor; hit checks
        /// only pass the empty-pool return after set_obj has run.
        /// </summary>
        Vector3 def_speed;
        Vector4 def_color;
        Vector3 jiki_pos = new Vector3(0, 0, 0);

        /// <summary>
        /// The chip and trail effect components share the seed and are registered with the game, so
        /// they update and draw independently of this component.
        /// </summary>
        public jiki_pod_19_shot_shot(Microsoft.Xna.Framework.Game game, EYE_STATE E,All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new System.Random(Random_Seed);

            chip = new Chip_effect_01(game, E, Random_Seed);
            game.Components.Add(chip);

            ef1 = new jiki_pod_19_shot_effect(game, E, AL, Random_Seed);
            game.Components.Add(ef1);

            DrawOrder = 65;
        }

        protected override void Dispose(bool disposing)
        {
            chip.Dispose();
            ef1.Dispose();
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            mod = Game.Content.Load<Model>("MODEL/jiki/jiki_shot_02");
            instancedModel = Game.Content.Load<InstancePipeline.InstancedModel>("MODEL/jiki/jiki_shot_02_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);
            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            gameObjects = new jiki_shot_01_obj[MAX];
            gameObjectCount = 0;
        }

        /// <summary>
        /// Spawns two shots, i = 0 and i = 1, with set_obj size arguments 1.5 and 1.9, hit radii
        /// 2.5 and 3.25, 100 damage and 300 HP each. The random roll speed is ±12.5 on X and ±40 on
        /// Y, and both shots take r.Z as their Z rotation.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 r)
        {
            P.Z = 0.00f;
            def_speed = new Vector3(0f, 1.2f, 0f);
            P.Y += 0f;

            float loop, i;
            loop = 2;
            for (i = 0; i < loop; i++)
            {
                // With one free slot only the first shot spawns, and the flash below still plays
                // even when the pool is full.
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 speed = def_speed;
                    Vector4 ra = Vector4.Zero;
                    ra.Z += r.Z;
                    Vector3 roll_v = new Vector3((float)rnd.NextDouble() - 0.5f, (float)rnd.NextDouble() - 0.5f, 0f);
                    roll_v.X *= 25 ;
                    roll_v.Y *= 80 ;
                    def_color = new Vector4(1, 0.1f, 1, 2);
                    gameObjects[gameObjectCount++].set_obj(P, 600, 1.5f + 0.4f * i, 0f, speed, ra, roll_v, def_color);
                    gameObjects[gameObjectCount - 1].set_HP(300);
                    gameObjects[gameObjectCount - 1].set_damage(100);
                    gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(2.5f + 0.75f * i, 0, 0, 10));
                    
                }
            }
            // The three flash rays are 120° apart, starting from a random angle of 0–180°, and
            // each has a scale between 0.4 and 5.2.
            loop = 3;
            float start_angle = (float)rnd.NextDouble() * 180f;
            for (i = 0; i < loop; i++)
            {
                float scl = (0.5f + (float)rnd.NextDouble() * 6f)*0.8f;
                all_e.light_01.set_obj(P, 3, new Vector3(0, 0, 0), new Vector3(0, 0, 360 / loop * i + start_angle), Vector3.Zero, scl, -scl * 0.1f, def_color);
            }
            all_e.bom_ef_2.set_obj_3(P, 2, 0.3f, 2,-0.1f, def_color);
            all_e.bom_ef_3.set_obj(P, 30, 4, -0.5f, def_color);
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

        private void UpdateGameObjects(float dt)
        {
            int i = 0;
            while (i < gameObjectCount)
            {
                {
                    // Each surviving shot leaves a trail effect at its position on every frame.
                    if (gameObjects[i].Update(1.25f, eye))
                    {
                        ef1.set_obj(gameObjects[i].Position, Vector3.Zero);
                        i++;
                    }
                    else
                    {
                        // A shot that ends with negative HP shows the burst of set_bom case 1.
                        if (gameObjects[i].HP < 0)
                        {
                            set_bom(i, 1, Vector3.Zero);
                        }
                        void_obj(i);
                        continue;
                    }
                }
            }
            
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }
        private void void_obj(int i)
        {
            jiki_shot_01_obj tmp_b = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = tmp_b;
        }

        /// <summary>
        /// Works on a copy of the shot's colour with alpha set to 0.8. Case 1 spawns two bursts at
        /// the shot; case 0 spawns three chips halfway between the shot and P; any other x spawns
        /// nothing.
        /// </summary>
        private void set_bom(int i,int x,Vector3 P)
        {
            Vector4 col = gameObjects[i].color;
            col.W = 0.8f;
            if (x == 1)
            {
                all_e.bom_ef_2.set_obj(gameObjects[i].Position, 0, 3, col);
                all_e.bom_ef_3.set_obj(gameObjects[i].Position, 30, 2, 0.1f, col);
                return;
            }
            if (x == 0)
            {
                int loop = 3;
                for (int ii = 0; ii < loop; ii++)
                {
                    // a = 180 + (u - 0.5) × 180 spreads the chip angles over 90–270°.
                    float a = 180 + ((float)rnd.NextDouble() - 0.5f) * 180;
                    chip.set_obj(gameObjects[i].Position + (P - gameObjects[i].Position) * 0.5f, 1, 15 + rnd.Next(0, 15), 1.5f + (float)rnd.NextDouble(), -0.01f, new Vector3(0, 0.35f + (float)rnd.NextDouble() * 0.35f, 0), new Vector4(0, 0, a, 0), col);
                }
            }
        }

        /// <summary>
        /// Hits do not remove shots, so one shot can add damage on every call while it overlaps the
        /// target.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            if (gameObjectCount == 0)
            {
                return 0;
            }

            float ret_damage = 0;
             for (int i = 0; i < gameObjectCount; i++)
            {
                // The squared Z gap is checked first as a quick rejection; get_hit_range() is
                // added to H.X squared, and that sum is the limit for squared distances.
                float C = P.Z - gameObjects[i].Position.Z; C *= C;
                if (C > gameObjects[i].get_hit_range() + H.X * H.X) continue;

                Vector3 D_3 = gameObjects[i].Position - P;
                Vector2 D_2 = new Vector2(D_3.X, D_3.Y);


                // The same limit is applied to the squared XY distance.
                if (D_2.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                {
                    float DD = all_e.get_hit_type(0, H.W);
                    ret_damage += gameObjects[i].get_damage();
                    // On hit type 1 the shot spawns chips, shows the hit effect and loses HP equal
                    // to its own damage, so 100 damage against 300 HP takes a third per such hit.
                    if (DD == 1)
                    {
                        set_bom(i, 0, P);
                        gameObjects[i].add_HP(-gameObjects[i].get_damage());
                        ef1.set_obj_2(gameObjects[i].Position, Vector3.Zero);
                    }
                    // Hit types 5 to 8 add four more times the damage, so the shot counts 5× (500
                    // for 100 damage); set_bom with -1 spawns no effect.
                    if (DD >= 5 && DD < 9)
                    {
                        set_bom(i, -1, P);
                        ret_damage += gameObjects[i].get_damage() * 4;
                    }
                    
                    // A hit shot's Y speed is raised to at least 0.15 × 1.2 = 0.18, and faster
                    // shots are left as they are.
                    if (gameObjects[i].Velocity.Y < def_speed.Y * 0.15f)
                    {
                        gameObjects[i].Velocity.Y = def_speed.Y * 0.15f;
                    }
                }
            }

            // If targetObjectCount has been lowered, the live count is trimmed to it here as well
            // as in UpdateGameObjects.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
            if (ret_damage > 0)
            {
                return ret_damage;
            }

            return 0;
        }
        public int get_max()
        {
            return gameObjectCount;
        }
        /// <summary>
        /// Indices above gameObjectCount give zero instead of reading the array.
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
        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                gameObjects[i].add_HP(-D);
            }
        }
        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1) return;
            DrawGameObjects();
        }

        /// <summary>
        /// A single additive pass at scale 1, after which InverseSourceAlpha is restored for the
        /// components drawn later.
        /// </summary>
        private void DrawGameObjects()
        {
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1);
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        /// <summary>
        /// Same batching as the other shot pools, but with the plain Begin/End technique and alpha
        /// taken straight from color.W, with no fading over the shot's lifetime.
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(float scl)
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
                modelPart.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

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
                        instanceParam2[i].W = gameObjects[j + i].color.W;
                    }
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    effect.CommitChanges();
                    modelPart.Draw(instanceCount);
                }
                modelPart.End();
            }
        }


        /// <summary>
        /// This method always reports zero damage; the real test is hit_check_damage.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }

    }


}
