/*
 * Runs a pool of at most 200 active projectiles that are drawn with shader instancing. set_obj
 * fills the next free slot and spawns a light and a flash through the shared All_effect. Update
 * speeds up and enlarges each live shot and retires finished ones by swapping them past the active
 * count. hit_check_damage tests one target against every live shot and adds up their damage. The
 * pool array is created only in LoadContent, so set_obj, Update and the hit checks depend on
 * LoadContent having run first.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using InstancePipeline;


namespace jalvaNex
{
    class jiki_gun_06_shot_01 : Microsoft.Xna.Framework.DrawableGameComponent
    {
        EYE_STATE eye;
        Game this_game;
        All_effect all_e;

        Vector3 jiki_pos = new Vector3(0, 0, 0);

        //モデル
        Model mod;
        InstancedModel instancedModel;

        /// <summary>
        /// Debris component owned here; it is added to the game in the constructor and disposed in
        /// Dispose.
        /// </summary>
        Chip_effect_01 chip;

        #region VARIABLE SECTION IMPORTED FROM TUTORIAL SAMPLE

        /// <summary>
        /// Slots [0, gameObjectCount) hold live shots, and the slots after them keep retired
        /// objects.
        /// </summary>
        private jiki_shot_01_obj[] gameObjects;
        /// <summary>
        /// The cap of 200 live shots sits below the array size of 210.
        /// </summary>
        public const int InitialGameObjectCount = 200;
        protected const int MAX = 210;

        private int gameObjectCount;
        private int targetObjectCount = InitialGameObjectCount;

        Random rnd;

        #endregion

        /// <summary>
        /// Per-batch instance data buffers; they grow to part.MaxInstances when a part allows more
        /// than 50.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        public jiki_gun_06_shot_01(Game game,EYE_STATE E, All_effect AL,int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;

            all_e = AL;

            rnd = new Random(Random_Seed);

            chip = new Chip_effect_01(game, E, Random_Seed);
            this.Game.Components.Add(chip);

            this.DrawOrder = 65;
        }

        protected override void Dispose(bool disposing)
        {
            chip.Dispose();
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/jiki/jiki_gun_03_shot_01");

            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/jiki_gun_03_shot_01_in");
            // Loads the instanced model and selects shader instancing, which
            // DrawGameObjectsWithShaderInstancing relies on.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);
            
            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            this.gameObjects = new jiki_shot_01_obj[MAX];
            this.gameObjectCount = 0;
        }


        /// <summary>
        /// Starts one shot at P facing r.Z; when 200 shots are already live the request is dropped
        /// without effect.
        /// </summary>
        public void set_obj(Vector3 P,Vector3 r,float d_col)
        {
            // Z is forced to 0, so every shot lies in the XY plane.
            P.Z = 0;
            P = P + new Vector3(0.0f, 0.0f, 0);

            // ゲームオブジェクトの数を増やす
            if (this.gameObjectCount < targetObjectCount)
            {
                    Vector4 color = new Vector4(1.5f,0.5f,0.25f,1f);

                    Vector3 vel = new Vector3(0, 0.8f, 0);

                    Vector4 rotate = Vector4.Zero;
                    rotate.Z += r.Z;



                    // Random spin of 0 to 30 about Y.
                    Vector3 spin = new Vector3(0, (float)rnd.NextDouble() * 30, 0);

                        // Fills the next slot and then sets its HP to 0, damage to 120 and hit
                        // size through gameObjectCount-1.
                        this.gameObjects[this.gameObjectCount++].set_obj(P,
                            600f,
                            1,
                            0,
                            vel,
                            rotate,
                            spin,
                            color);
                            this.gameObjects[this.gameObjectCount-1].set_HP(0);
                            this.gameObjects[this.gameObjectCount-1].set_damage(120);
                            this.gameObjects[this.gameObjectCount-1].set_hit_size(new Vector4(2, 0, 0, 10));


                            // 光
                            float cnt = 1;
                            // cnt is 1, so the loop makes one light whose angle is r_roll (0 to
                            // 180) and whose size scl lies between 0.2 and 2.6.
                            float r_roll = (float)rnd.NextDouble() * 180;
                            for (int angle = 0; angle < cnt; angle++)
                            {
                                float scl = (0.5f + (float)rnd.NextDouble() * 6) * 0.4f;
                                all_e.light_01.set_obj(this.gameObjects[this.gameObjectCount-1].Position, 3,
                                    Vector3.Zero,
                                    new Vector3(0, 0, 360 / cnt * angle + r_roll), Vector3.Zero,
                                    scl, -scl * 0.1f, new Vector4(0.4f, 0.4f, 0.6f, 0.4f));
                            }


                            all_e.bom_ef_2.set_obj_3(this.gameObjects[this.gameObjectCount - 1].Position,
                            1,
                            0.3f, 1.5f, -0.1f,
                            new Vector4(0.6f, 0.8f, 1f, 0.5f));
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

        /// <summary>
        /// The index advances only for kept shots; a removed shot is replaced by the last live one,
        /// which is then checked at the same index.
        /// </summary>
        private void UpdateGameObjects(float dt)
        {
            for (int i = 0; i < this.gameObjectCount; )
            {
                if (this.gameObjects[i].Update(1,eye))
                {
                    // Y speed grows by 4% per frame until it reaches 5; starting from 0.8, this
                    // takes about 47 frames.
                    if (this.gameObjects[i].Velocity.Y < 5)
                    {
                        this.gameObjects[i].Velocity.Y *= 1.04f;
                    }

                    // Scale grows by 7% per frame until it reaches 3.5, and the hit radius X
                    // follows the scale.
                    if (this.gameObjects[i].Scale < 3.5f)
                    {
                        this.gameObjects[i].Scale *= 1.07f;

                        this.gameObjects[i].hit_size.X = this.gameObjects[i].Scale;
                    }

                    if (this.gameObjects[i].damage < 60)
                    {
                        this.gameObjects[i].damage += 3;
                    }

                    i++;
                }
                else
                {
                    // Only shots whose HP went below 0, for example through set_damage or
                    // hit_check_damage, burst into chips when retired.
                    if (this.gameObjects[i].HP < 0)
                    {
                        set_bom(i);
                    }

                    void_obj(i);
                }
            }

            if (targetObjectCount < this.gameObjectCount )
            {
                this.gameObjectCount = targetObjectCount;
            }
        }

        /// <summary>
        /// Swap-removal. For example, with count 5 and i = 1, slot 1 gets slot 4's shot, slot 4
        /// keeps the old object, and the count drops to 4.
        /// </summary>
        private void void_obj(int i)
        {
            jiki_shot_01_obj escape = gameObjects[i];
            gameObjects[i] = gameObjects[--this.gameObjectCount];
            gameObjects[this.gameObjectCount] = escape;
        }


        /// <summary>
        /// Spawns two chips heading at 180 degrees ±60, lasting 15 to 29 steps, sized 1.5 to 2.5,
        /// moving at 0.35 to 0.65, with alpha 0.8.
        /// </summary>
        private void set_bom(int i)
        {
            Vector4 shot_color = this.gameObjects[i].color;
            shot_color.W = 0.8f;

            // チップ
            for (int angle = 0; angle < 2; angle++)
            {
                float roll = 180 + ((float)rnd.NextDouble() - 0.5f) * 120;
                chip.set_obj(this.gameObjects[i].Position,
                    1,
                    15 + (rnd.Next(0,15)),
                    1.5f + (float)rnd.NextDouble(),
                    -0.01f,
                    new Vector3(0, 0.35f + (float)rnd.NextDouble() * 0.3f, 0),
                    new Vector4(0, 0, roll, 0),
                    shot_color);

            }
        }

        /// <summary>
        /// Tests target P with radius H.X against every live shot, bursts and damages each shot it
        /// hits by D, and returns the summed shot damage.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {

            if (this.gameObjectCount == 0)
            {
                return 0;
            }

            float ans = 0;

            for (int i = 0; i < this.gameObjectCount; i++)
            {
                // A cheap Z-distance test first, using the same threshold as the XY test below.
                float hit_z = P.Z - this.gameObjects[i].Position.Z;
                if (hit_z * hit_z > this.gameObjects[i].get_hit_range() + H.X * H.X)
                {
                    //もしz軸上で近く無かったら終わる
                    continue;
                }


                Vector3 diff = this.gameObjects[i].Position - P;
                Vector2 diff_xy = new Vector2(diff.X, diff.Y);
                if (diff_xy.LengthSquared() < this.gameObjects[i].get_hit_range() + H.X * H.X)
                {
                    set_bom(i);
                    ans += this.gameObjects[i].get_damage();
                    this.gameObjects[i].add_HP(-D);
                }
            }

            if (targetObjectCount < this.gameObjectCount)
            {
                this.gameObjectCount = targetObjectCount;
            }

            // A sum that is zero or negative is returned as 0.
            if (ans > 0)
            {
                return ans;
            }
            else
            {
                return 0;
            }
        }

        public int get_max()
        {
            return this.gameObjectCount;
        }

        public Vector3 get_pos(int i)
        {

            Vector3 ans = Vector3.Zero;

            // Returns Vector3.Zero when i is above the live count; the getters below use the same
            // test.
            if (i <= this.gameObjectCount)
            {
                ans = this.gameObjects[i].Position;
            }

            return ans;
        }

        public Vector4 get_hit_size(int i)
        {
            if (i <= this.gameObjectCount)
            {
                return this.gameObjects[i].get_hit_size();
            }

            return Vector4.Zero;
        }

        public float get_damage(int i)
        {

            if (i <= this.gameObjectCount)
            {
                return this.gameObjects[i].get_damage();
            }

            return 0;
        }

        public void set_damage(int i,float D)
        {
            if (i <= this.gameObjectCount)
            {
                this.gameObjects[i].add_HP(-D);
            }
        }

        public override void Draw(GameTime gameTime)
        {

            if (gameObjectCount < 1)
            {
                return;
            }

                DrawGameObjects();
                return;
        }

        private void DrawGameObjects()
        {

            // Draws twice: first at 0.6 scale with SourceColor as the destination blend, then at
            // full scale with additive blending, and finally leaves InverseSourceAlpha set.
            this.GraphicsDevice.RenderState.DestinationBlend = Blend.SourceColor;
            DrawGameObjectsWithShaderInstancing(0.6f);


            this.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1.0f);

            this.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

        }

        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                if (this.instanceParam0.Length < part.MaxInstances)
                {
                    this.instanceParam0 = new Vector4[part.MaxInstances];
                    this.instanceParam1 = new Vector4[part.MaxInstances];
                    this.instanceParam2 = new Vector4[part.MaxInstances];
                }

                Effect effect = part.Effect;
                part.Begin(this.eye.get_view(), this.eye.get_projection(), this.eye.get_eye_pos());

                for (int j = 0; j < this.gameObjectCount; )
                {
                    // Splits the shots into batches of at most MaxInstances; for example, 120
                    // shots with 50 per batch draw as 50, 50 and 20.
                    int instances = Math.Min(this.gameObjectCount - j, part.MaxInstances);

                    for (int k = 0; k < instances; k++)
                    {
                        // Packs data per instance: Params0 holds position and scaled size, Params1
                        // holds rotation axis and angle, and Params2 holds colour.
                        this.instanceParam0[k].X = this.gameObjects[j].Position.X;
                        this.instanceParam0[k].Y = this.gameObjects[j].Position.Y;
                        this.instanceParam0[k].Z = this.gameObjects[j].Position.Z;
                        this.instanceParam0[k].W = this.gameObjects[j].Scale * scl;

                        this.instanceParam1[k].X = this.gameObjects[j].RotateAxis.X;
                        this.instanceParam1[k].Y = this.gameObjects[j].RotateAxis.Y;
                        this.instanceParam1[k].Z = this.gameObjects[j].RotateAxis.Z;
                        this.instanceParam1[k].W = this.gameObjects[j].Rotation;

                        this.instanceParam2[k].X = this.gameObjects[j].color.X;
                        this.instanceParam2[k].Y = this.gameObjects[j].color.Y;
                        this.instanceParam2[k].Z = this.gameObjects[j].color.Z;
                        this.instanceParam2[k].W = this.gameObjects[j].color.W;

                        j++;
                    }

                    effect.Parameters["ShaderInstanceParams0"].SetValue(this.instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(this.instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(this.instanceParam2);
                    effect.CommitChanges();
                    part.Draw(instances);
                }

                part.End();
            }
        }

        /// <summary>
        /// Returns 0 for any input; damage is reported through hit_check_damage.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {

            return 0;
        }
    }
}
