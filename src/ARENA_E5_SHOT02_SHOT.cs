/*
 * Runs a pool of up to 100 heavy enemy shots. set_obj launches a pair of shots with flash and
 * burst effects. UpdateGameObjects moves the shots, leaves a trail effect behind each living shot
 * on every update and removes dead ones by swapping them with the last live entry. Draw renders
 * the shots additively in instanced batches. hit_check_damage sums the damage of every shot a
 * target touches, may knock HP and debris off those shots and stops them slowing below a minimum
 * forward speed. The pool array is created in LoadContent, which must run before any spawn.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics;
using InstancePipeline;

namespace jalvaNex
{
    class ARENA_E5_SHOT02_SHOT : Shot_base_enemy
    {
        /// <summary>
        /// Spawn cap; MAX adds ten spare array slots beyond it.
        /// </summary>
        public const int InitialGameObjectCount = 100;
		protected const int MAX = InitialGameObjectCount + 10;
		
		EYE_STATE eye;
        Game this_game;
        jiki_shot_01_obj[] gameObjects;
        int gameObjectCount;
        System.Random rnd;

        Microsoft.Xna.Framework.Graphics.Model mod;
        InstancedModel instancedModel;

        Chip_effect_01 chip;
        /// <summary>
        /// Trail effect fed from UpdateGameObjects; created and disposed here, like chip.
        /// </summary>
        jiki_pod_19_shot_effect ef1;

        int targetObjectCount = InitialGameObjectCount;
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];

        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        Vector3 jiki_pos = new Vector3(0.0f, 0.0f, 0.0f);

        /// <summary>
        /// Written by set_obj before any shot is spawned, and read by hit_check_damage as the base
        /// of its speed floor.
        /// </summary>
        Vector3 def_speed;
        /// <summary>
        /// Colour shared by the spawned shots and the flashes and bursts set off in set_obj.
        /// </summary>
        Vector4 def_color;

        /// <summary>
        /// Creates the chip and trail effects with the same seed as this pool and adds both to
        /// Game.Components, so they update and draw on their own.
        /// </summary>
        public ARENA_E5_SHOT02_SHOT(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new System.Random(Random_Seed);

            chip = new Chip_effect_01(game, E, Random_Seed);
            this.Game.Components.Add(chip);

            ef1 = new jiki_pod_19_shot_effect(game, E, AL, Random_Seed);
            this.Game.Components.Add(ef1);

            DrawOrder = 65;
        }
 
        /// <summary>
        /// Both helper effects were created in the constructor, so both are disposed with this
        /// component.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            chip.Dispose();
            ef1.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Switches the model to hardware instancing before creating the pool; spawning or updating
        /// before this would index an array that does not exist yet.
        /// </summary>
        protected override void LoadContent()
        {
            mod = Game.Content.Load<Model>("MODEL/jiki/jiki_shot_02");
            instancedModel = Game.Content.Load<InstancePipeline.InstancedModel>("MODEL/jiki/jiki_shot_02_in");

            instancedModel.SetInstancingTechnique(InstancePipeline.InstancingTechnique.HardwareInstancing, null);
            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            gameObjects = new jiki_shot_01_obj[MAX];
            gameObjectCount = 0;
        }

        /// <summary>
        /// Launches two overlapping shots at P in the XY plane: i = 0 with size argument 1.5 and
        /// hit radius 3.5, and i = 1 with 1.9 and 4.25. Each starts at def_speed, with a random
        /// spin within ±12.5 on X and ±40 on Y, 20000 HP and 0.5 damage. The flashes and bursts
        /// after the loop are spawned even when the cap stopped the shots.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 r)
        {
            P.Z = 0.0f;

            def_speed = new Vector3(0.0f, 1.2f, 0.0f);
            P.Y += 0.0f;

            for (float i = 0.0f, n = 2; i < n; ++i)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 j_speed = def_speed;

                    Vector4 j_axis = Vector4.Zero;
                    j_axis.Z += r.Z;

                    Vector3 r_speed = new Vector3(((float)rnd.NextDouble() - 0.5f) * 25.0f, ((float)rnd.NextDouble() - 0.5f) * 80.0f, 0.0f);
                    def_color = new Vector4(1.0f, 0.1f, 1.0f, 2.0f);

                    gameObjects[gameObjectCount++].set_obj(P, 600.0f, 1.5f + 0.4f * i, 0.0f, j_speed, j_axis, r_speed, def_color);
                    gameObjects[gameObjectCount - 1].set_HP(20000.0f);
                    gameObjects[gameObjectCount - 1].set_damage(0.5f);
                    gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(3.5f + 0.75f * i, 0.0f, 0.0f, 50350.1f));
                }
            }

            {
                float n, i;
                n = 3.0f;
                i = (float)rnd.NextDouble() * 180.0f;
                // Three flashes 120 degrees apart from a random start roll i between 0 and 180; cr
                // ranges from 0.4 to 5.2, and -cr × 0.1 is passed as the following argument.
                for (float k = 0.0f; k < n; ++k)
                {
                    float cr = (0.5f + (float)rnd.NextDouble() * 6.0f) * 0.8f;
                    all_e.light_01.set_obj(P, 3.0f, new Vector3(0.0f, 0.0f, 0.0f), new Vector3(0.0f, 0.0f, 360.0f / n * k + i), Vector3.Zero, cr, -cr * 0.1f, def_color);
                }
            }

            all_e.bom_ef_2_enemy.set_obj_3(P, 2, 0.3f, 2.0f, -0.1f, def_color);

 			all_e.bom_ef_3_enemy.set_obj(P, 30.0f, 4.0f, -0.5f, def_color);
       }

        public void set_jiki_pos(Vector3 P)
        {
            jiki_pos = P;
        }

        /// <summary>
        /// Survivors advance i and emit one trail effect at their position. A removed shot leaves i
        /// unchanged, so the shot swapped into its slot is checked next.
        /// </summary>
        protected override void UpdateGameObjects(float dt)
        {
            int i = 0;
            while (i < gameObjectCount)
            {
                if (gameObjects[i].Update(1.25f, eye) == true)
                {
                    ef1.set_obj(gameObjects[i].Position, Vector3.Zero);

                    ++i;
                }
                else
                {
                    // Only a shot ending with HP below zero drops 30 items in its colour
                    // brightened by 1.2, adds 20 score and bursts; any other removed shot is
                    // dropped without effects.
                    if (gameObjects[i].HP < 0.0f)
                    {
                        all_e.item.set_obj(gameObjects[i].Position, 30, gameObjects[i].color * 1.2f, 2.0f, 0.6f, 120.0f);

                        all_e.add_score(20.0f);

                        set_bom(i, 1, Vector3.Zero);
                    }
                    void_obj(i);
                }
            }

            // Keeps the live range within a lowered targetObjectCount.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        /// <summary>
        /// Moves the last live shot into slot i and parks the removed one just past the live range
        /// for reuse.
        /// </summary>
        private void void_obj(int i)
        {
            jiki_shot_01_obj temp = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = temp;
        }

        /// <summary>
        /// Sets HP to -1 on every live shot and leaves removal to UpdateGameObjects.
        /// </summary>
        public void void_shot()
        {
            for (int i = 0; i < gameObjectCount; ++i)
            {
                gameObjects[i].HP = -1.0f;
            }
        }

        /// <summary>
        /// x selects the effect: 1 gives the large burst used when a shot dies, and 0 gives three
        /// chip pieces halfway between the shot and P, aimed at 180 degrees ± 90. Any other x
        /// spawns nothing. The colour is the shot's, with alpha 0.8.
        /// </summary>
        private void set_bom(int i, int x, Vector3 P)
        {
            Vector4 b = gameObjects[i].color;
            b.W = 0.8f;

            if (x == 1)
            {
                all_e.bom_ef_2_enemy.set_obj(gameObjects[i].Position, 0, 3, b);

  				all_e.bom_ef_3_enemy.set_obj(gameObjects[i].Position, 30.0f, 2.0f, 0.1f, b);
 			}
            else if (x == 0)
            {
                for (float i2 = 0.0f, j2 = 3; i2 < j2; ++i2)
                {
                    float k2 = 180.0f + ((float)rnd.NextDouble() - 0.5f) * 180.0f;
                    chip.set_obj(gameObjects[i].Position + (P-gameObjects[i].Position) * 0.5f, 1, 15 + rnd.Next(0, 15), 1.5f + (float)rnd.NextDouble(), -0.01f, new Vector3(0.0f, 0.35f + (float)rnd.NextDouble() * 0.35f, 0.0f), new Vector4(0.0f, 0.0f, k2, 0.0f), b);
                }
            }
        }

        /// <summary>
        /// Checks a target at P with radius H.X against every live shot: Z gap first, then XY
        /// distance, both as squared lengths against get_hit_range() + H.X². The HP loss per
        /// contact is a fixed 100 and D is not read, so a 20000 HP shot needs 201 contacts to drop
        /// below zero. Returns the summed damage, 0.5 per touched shot, or 0.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            if (gameObjectCount == 0)
            {
                return 0.0f;
            }
            else
            {
                float return_D = 0.0f;

                for (int i = 0; i < gameObjectCount; ++i)
                {
                    float x2 = P.Z - gameObjects[i].Position.Z;
                    if (x2 * x2 <= gameObjects[i].get_hit_range() + H.X * H.X)
                    {
                        Vector3 x = gameObjects[i].Position - P;
                        Vector2 d = new Vector2(x.X, x.Y);
                        if (d.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                        {
                            {
                                // Reported on every contact, including the case H.W = 999 that
                                // skips the debris and HP loss below.
                                all_e.get_hit_type(0, H.W);

                                return_D += gameObjects[i].get_damage();

                                // A hit with H.W equal to 999 only adds damage and applies the
                                // speed floor; any other value throws debris and removes 100 HP.
                                if (H.W != 999.0f)
                                {
                                    set_bom(i, 0, P);

                                    gameObjects[i].add_HP(-100.0f);
                                }

                                // Speed floor: a touched shot's Y velocity is raised to at least
                                // 1.2 × 0.15 = 0.18; a faster shot keeps its speed.
                                if (gameObjects[i].Velocity.Y < def_speed.Y * 0.15f)
                                {
                                    gameObjects[i].Velocity.Y = def_speed.Y * 0.15f;
                                }
                            }
                        }
                    }
                }

                if (targetObjectCount < gameObjectCount)
                {
                    gameObjectCount = targetObjectCount;
                }

                if (return_D > 0.0f)
                {
                    return return_D;
                }
                else
                {
                    return 0.0f;
                }
            }
        }

        /// <summary>
        /// Live count and the index bound for the accessors below.
        /// </summary>
        public int get_max()
        {
            return gameObjectCount;
        }

        public Vector3 get_pos(int i)
        {
            Vector3 pos = Vector3.Zero;

            if (i <= gameObjectCount)
            {
                pos = gameObjects[i].Position;
            }

            return pos;
        }

        public Vector4 get_hit_size(int i)
        {
            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_hit_size();
            }
            else
            {
                return Vector4.Zero;
            }
        }

        public float get_damage(int i)
        {
            if (i <= gameObjectCount)
            {
                return gameObjects[i].get_damage();
            }
            else
            {
                return (0.0f);
            }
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
            // Returns before touching render state when the pool is empty.
            if (gameObjectCount < 1)
            {
                return;
            }

            DrawGameObjects();
        }

        /// <summary>
        /// One additive pass at full scale with destination blend One, after which the blend is
        /// restored to InverseSourceAlpha for later drawing.
        /// </summary>
        private void DrawGameObjects()
        {
            GraphicsDevice.RenderState.DestinationBlend = Blend.One;

            DrawGameObjectsWithShaderInstancing(1.0f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        /// <summary>
        /// Uploads live shots per model part in batches of at most part.MaxInstances; for 70 shots
        /// and a limit of 50, this gives two draws of 50 and 20 instances. Only the first k uniform
        /// entries of each batch are drawn.
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancedModelPart part in this.instancedModel.ModelParts)
            {
                // Grows the buffers once to the part's limit so a full batch fits.
                if (this.instanceParam0.Length < part.MaxInstances)
                {
                    this.instanceParam0 = new Vector4[part.MaxInstances];
                    this.instanceParam1 = new Vector4[part.MaxInstances];
                    this.instanceParam2 = new Vector4[part.MaxInstances];
                }

                Effect effect = part.Effect;
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                for (int i = 0; i < gameObjectCount; )
                {
                    int k = Math.Min(this.gameObjectCount - i, part.MaxInstances);

                    for (int j = 0; j < k; j++, i++)
                    {
                        this.instanceParam0[j].X = this.gameObjects[i].Position.X;
                        this.instanceParam0[j].Y = this.gameObjects[i].Position.Y;
                        this.instanceParam0[j].Z = this.gameObjects[i].Position.Z;
                        // scl is always 1.0 from this file's single draw pass.
                        this.instanceParam0[j].W = this.gameObjects[i].Scale * scl;

                        this.instanceParam1[j].X = this.gameObjects[i].RotateAxis.X;
                        this.instanceParam1[j].Y = this.gameObjects[i].RotateAxis.Y;
                        this.instanceParam1[j].Z = this.gameObjects[i].RotateAxis.Z;
                        this.instanceParam1[j].W = this.gameObjects[i].Rotation;

                        this.instanceParam2[j].X = this.gameObjects[i].color.X;
                        this.instanceParam2[j].Y = this.gameObjects[i].color.Y;
                        this.instanceParam2[j].Z = this.gameObjects[i].color.Z;
                        this.instanceParam2[j].W = this.gameObjects[i].color.W;
                    }

                    effect.Parameters["ShaderInstanceParams0"].SetValue(this.instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(this.instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(this.instanceParam2);
                    effect.CommitChanges();

                    part.Draw(k);
                }

                part.End();
            }
        }

        /// <summary>
        /// Returns 0 for any input; damage exchange with this pool uses hit_check_damage.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }
    }
}
