/*
 * Manages a pool of up to 200 enemy shots. set_obj and set_obj_2 fill slots at the end of a fixed
 * array, and UpdateGameObjects moves each live shot, steers its sideways speed and drops dead ones
 * with a swap-with-last removal. Draw renders every live shot in instanced batches. Other code
 * tests the pool against a target with hit_check_damage, which adds up the damage of every
 * overlapping shot and takes HP from each. The array is created in LoadContent, so spawning must
 * wait until content has loaded, and a chip effect owned by this component shows the debris.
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
    class ARENA_E4_SHOT01 : Shot_base_enemy
    {
        /// <summary>
        /// Spawn cap and starting value of targetObjectCount; MAX adds ten spare slots to the
        /// array, so spawning stops at 200 while the array holds 210.
        /// </summary>
        public const int InitialGameObjectCount = 200;
		protected const int MAX = InitialGameObjectCount + 10;
		
		EYE_STATE eye;
        Game this_game;
        /// <summary>
        /// Live shots occupy indices 0 to gameObjectCount - 1; removal swaps a dead entry past that
        /// range, so the order of shots is not kept.
        /// </summary>
        jiki_shot_01_obj[] gameObjects;
        int gameObjectCount;
        System.Random rnd;

        Microsoft.Xna.Framework.Graphics.Model mod;
        InstancedModel instancedModel;

        Chip_effect_01 chip;

        /// <summary>
        /// Checked before every spawn and enforced again after each update and hit test; lowering
        /// it trims the live range from the end.
        /// </summary>
        int targetObjectCount = InitialGameObjectCount;
        /// <summary>
        /// Per-batch shader uniform buffers for position and scale, rotation axis and angle, and
        /// colour; fifty is only the starting size, and drawing grows them to a part's
        /// MaxInstances.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];

        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        Vector3 jiki_pos = new Vector3(0.0f, 0.0f, 0.0f);

        /// <summary>
        /// Read only when a shot is removed: while it is negative, shots that end with HP below
        /// zero give no item, score or debris.
        /// </summary>
        float limit_timer = 0.0f;

        /// <summary>
        /// Scales both the forward speed in set_obj and the sway in UpdateGameObjects; at 0.8 the
        /// forward speed is 1.5 × 0.8 = 1.2.
        /// </summary>
        float speed_K = 0.8f;

        /// <summary>
        /// Seeds this pool's random generator and the chip effect with the same value, so one seed
        /// gives repeatable spawns and debris. The chip effect is added to Game.Components, so it
        /// updates and draws on its own.
        /// </summary>
        public ARENA_E4_SHOT01(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new System.Random(Random_Seed);

            chip = new Chip_effect_01(game, E, Random_Seed);
            this.Game.Components.Add(chip);

            DrawOrder = 65;
        }
 
        protected override void Dispose(bool disposing)
        {
            // The chip effect was created in the constructor, so it is disposed together with this
            // component.
            chip.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Switches the instanced model to hardware instancing and only then creates the pool;
        /// set_obj and UpdateGameObjects index gameObjects, so they must not run before this.
        /// </summary>
        protected override void LoadContent()
        {
            mod = Game.Content.Load<Model>("MODEL/jiki/jiki_shot_01");
            instancedModel = Game.Content.Load<InstancePipeline.InstancedModel>("MODEL/jiki/jiki_shot_01_in");

            instancedModel.SetInstancingTechnique(InstancePipeline.InstancingTechnique.HardwareInstancing, null);
            InitializeGameObjects();
        }

        /// <summary>
        /// Allocates MAX slots and marks none of them live; removed slots are reused later rather
        /// than reallocated.
        /// </summary>
        private void InitializeGameObjects()
        {
            gameObjects = new jiki_shot_01_obj[MAX];
            gameObjectCount = 0;
        }

        /// <summary>
        /// Fires a fan of four shots from P in the XY plane, with Z forced to 0. The loop runs i
        /// from -3 to 3 and skips -1, 0 and 1, leaving -3, -2, 2 and 3, which pass i × 0.4 (-1.2,
        /// -0.8, 0.8, 1.2) as the fourth set_obj argument. Each shot takes r.Z as its axis Z, 400
        /// HP and 2 damage. Once the cap is reached, the rest of the fan is dropped without notice.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 r)
        {
            P.Z = 0.0f;
            
            P.Y += 0.0f;

            for (float i = -3.0f; i < 4.0f; ++i)
			{
                if (i <= 1.0f && i >= -1.0f)
                {
                }
                else
                {
                    if (gameObjectCount < targetObjectCount)
                    {
                        Vector3 j_speed = new Vector3(0.0f, 1.5f * speed_K, 0.0f);

                        Vector4 j_axis = Vector4.Zero;
                        j_axis.Z += r.Z;

                        Vector3 r_speed = new Vector3(0.0f, 0.0f, 0.0f);

                        if (gameObjectCount < targetObjectCount)
                        {
                            // The post-increment claims the next free slot; the calls that follow
                            // reach the same shot through gameObjectCount - 1.
                            gameObjects[gameObjectCount++].set_obj(P, 600.0f, 2.5f, i * 0.4f, j_speed, j_axis, r_speed, new Vector4(1.6f, 0.4f, 0.2f, 1.5f));
                            gameObjects[gameObjectCount - 1].set_HP(400.0f);
                            gameObjects[gameObjectCount - 1].set_damage(2.0f);
                            gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(2.0f, 0.0f, 0.0f, 50350.1f));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same four offsets as set_obj, but puts the spread into the axis angle instead.
        /// For i = -3 the Z value is r.Z - 60 plus a random offset within ±4, and for i = 3 it is
        /// r.Z + 60 ± 4. Speed is 1.5 without speed_K and damage is 5. Each spawned shot also gets
        /// one light flash at a random roll and a burst effect at its position.
        /// </summary>
        public void set_obj_2(Vector3 P, Vector3 r)
        {
            P.Z = 0.0f;

            P.Y += 0.0f;

            for (float i = -3.0f; i < 4.0f; ++i)
            {
                if (i <= 1.0f && i >= -1.0f)
                {
                }
                else
                {
                    if (gameObjectCount < targetObjectCount)
                    {
                        Vector3 j_speed = new Vector3(0.0f, 1.5f, 0.0f);

                        Vector4 j_axis = Vector4.Zero;
                        j_axis.Z += ((float)rnd.NextDouble() - 0.5f) * 8.0f + r.Z + i * 20.0f;

                        Vector3 r_speed = new Vector3(0.0f, 0.0f, 0.0f);

                        if (gameObjectCount < targetObjectCount)
                        {
                            gameObjects[gameObjectCount++].set_obj(P, 600.0f, 2.5f, 0.0f, j_speed, j_axis, r_speed, new Vector4(1.6f, 0.4f, 0.2f, 1.5f));
                            gameObjects[gameObjectCount - 1].set_HP(400.0f);
                            gameObjects[gameObjectCount - 1].set_damage(5.0f);
                            gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(2.0f, 0.0f, 0.0f, 50350.1f));

                            {
                                float n, start_roll;
                                n = 1.0f;
                                start_roll = (float)rnd.NextDouble() * 180.0f;
                                // With n at 1 this runs once, so the flash roll is simply
                                // start_roll; a larger n would space flashes 360 / n degrees
                                // apart.
                                for (float k = 0.0f; k < n; ++k)
                                {
                                    float cr = (0.5f + (float)rnd.NextDouble() * 6.0f) * 0.4f;
                                    all_e.light_01.set_obj(gameObjects[gameObjectCount - 1].Position, 3.0f, new Vector3(0.0f, 0.0f, 0.0f), new Vector3(0.0f, 0.0f, 360.0f / n * k + start_roll), Vector3.Zero, cr, -cr * 0.1f, new Vector4(0.4f, 0.4f, 0.6f, 0.4f));
                                }
                            }

                            all_e.bom_ef_2.set_obj_3(gameObjects[gameObjectCount - 1].Position, 1, 0.3f, 1.5f, -0.1f, new Vector4(0.6f, 0.8f, 1.0f, 0.5f));
                        }
                    }
                }
            }
        }

        public void set_jiki_pos(Vector3 P)
        {
            jiki_pos = P;
        }

        /// <summary>
        /// Walks the live range with a manual index. A surviving shot advances i. A removed shot is
        /// swapped with the last live one and i stays put, so the swapped-in shot is still updated
        /// in this pass.
        /// </summary>
        protected override void UpdateGameObjects(float dt)
        {
            int i = 0;
            while (i < gameObjectCount)
            {
                if (gameObjects[i].Update(1.2f, eye) == true)
                {
                    // Sideways sway: a vector of length scall_vect × 1.2 is rotated by
                    // action_timer × 8 degrees, and only its X part, length × cos(angle), is kept.
                    // With scall_vect 1, action_timer 0 gives X = 1.2, 11.25 gives 90° and X ≈ 0,
                    // and 22.5 gives -1.2.
                    Vector3 speed = new Vector3(gameObjects[i].scall_vect * 1.5f * speed_K, 0.0f, 0.0f);

                    speed = Vector3.Transform(speed, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].action_timer * 10.0f * speed_K)));

                    gameObjects[i].Velocity.X = speed.X;

                    ++i;
                }
                else
                {
                    // A removed shot drops an item, adds 20 score and throws debris only when
                    // limit_timer is not negative and its HP is below zero; otherwise it vanishes
                    // without effects.
                    if (limit_timer >= 0.0f)
                    {
                        if (gameObjects[i].HP < 0.0f)
                        {
                            all_e.item.set_obj(gameObjects[i].Position, 8, gameObjects[i].color, 0.8f * gameObjects[i].Scale, 0.6f, 120.0f);

                            all_e.add_score(20.0f);

                            set_bom(i);
                        }
                    }
                    void_obj(i);
                }
            }

            // Trims the live range if targetObjectCount was lowered below the current count.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        /// <summary>
        /// Removes in constant time: the last live shot moves into slot i, and the removed one is
        /// parked just past the live range, where the next spawn reuses it.
        /// </summary>
        private void void_obj(int i)
        {
            jiki_shot_01_obj temp = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = temp;
        }

        /// <summary>
        /// Spawns two chip pieces at the shot in its colour with alpha 0.8, each aimed at 180
        /// degrees plus a random turn within ±60, with random life and upward speed.
        /// </summary>
        private void set_bom(int i)
        {
            Vector4 b = gameObjects[i].color;
            b.W = 0.8f;

			for (float i2 = 0.0f, j2 = 2.0f; i2 < j2; ++i2)
			{
				float k2 = 180.0f + ((float)rnd.NextDouble() - 0.5f) * 120.0f;

				chip.set_obj(gameObjects[i].Position, 1, 15 + rnd.Next(0, 15), 1.5f + (float)rnd.NextDouble(), -0.01f, new Vector3(0.0f, 0.35f + (float)rnd.NextDouble() * 0.3f, 0.0f), new Vector4(0.0f, 0.0f, k2, 0.0f), b);
			}
        }

        /// <summary>
        /// Tests a target at P with radius H.X against every live shot. The Z gap is tested first,
        /// then the XY distance; both compare squared lengths with get_hit_range() + H.X². Each hit
        /// throws debris, adds the shot's damage to the total and takes D from its HP. Shots are
        /// not removed here, so several can hit in one call. The summed damage is returned, or 0
        /// when nothing hit or the pool is empty.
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
                    float z_gap = P.Z - gameObjects[i].Position.Z;
                    // This test uses <= while the XY test below uses a strict <, so a target
                    // exactly on the edge passes here but not there.
                    if (z_gap * z_gap <= gameObjects[i].get_hit_range() + H.X * H.X)
                    {
                        Vector3 x = gameObjects[i].Position - P;
                        Vector2 d = new Vector2(x.X, x.Y);
                        if (d.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                        {
                            {
                                set_bom(i);

                                return_D += gameObjects[i].get_damage();

                                gameObjects[i].add_HP(-D);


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
        /// Returns the live count, the bound for the indexed accessors below.
        /// </summary>
        public int get_max()
        {
            return gameObjectCount;
        }

        /// <summary>
        /// Falls back to Vector3.Zero only when i is greater than gameObjectCount.
        /// </summary>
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

        /// <summary>
        /// Takes D from shot i's HP; any removal or reward happens later in UpdateGameObjects, not
        /// here.
        /// </summary>
        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                gameObjects[i].add_HP(-D);
            }
        }

        /// <summary>
        /// Sets HP to -1 on every live shot without removing any; removal is left to
        /// UpdateGameObjects.
        /// </summary>
        public void void_shot()
        {
            for (int i = 0; i < gameObjectCount; ++i)
            {
                gameObjects[i].HP = -1.0f;
            }
        }

        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
        }

        public override void Draw(GameTime gameTime)
        {
            // Returns before touching render state when no shot is live.
            if (gameObjectCount < 1)
            {
                return;
            }

            DrawGameObjects();
        }

        /// <summary>
        /// Draws the pool twice: first at 0.6 scale with destination blend SourceColor, then at
        /// full size with destination blend One. The blend is then set back to InverseSourceAlpha,
        /// so components drawn later see that state.
        /// </summary>
        private void DrawGameObjects()
        {
            GraphicsDevice.RenderState.DestinationBlend = Blend.SourceColor;
            DrawGameObjectsWithShaderInstancing(0.6f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjectsWithShaderInstancing(1.0f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        /// <summary>
        /// For each model part, copies live shots into the three uniform arrays in batches of at
        /// most part.MaxInstances and issues one instanced draw per batch. With 120 shots and
        /// MaxInstances 50, the batches are 50, 50 and 20. The whole arrays are uploaded each time,
        /// but Draw(k) uses only the first k entries, so leftovers from an earlier batch are not
        /// drawn.
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancedModelPart part in this.instancedModel.ModelParts)
            {
                // Grows the buffers to the part's limit so a full batch always fits; they never
                // shrink.
                if (this.instanceParam0.Length < part.MaxInstances)
                {
                    this.instanceParam0 = new Vector4[part.MaxInstances];
                    this.instanceParam1 = new Vector4[part.MaxInstances];
                    this.instanceParam2 = new Vector4[part.MaxInstances];
                }

                Effect effect = part.Effect;
                // Begin and End bracket each part, so every batch of that part uses the same view,
                // projection and eye position.
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                for (int i = 0; i < gameObjectCount; )
                {
                    int k = Math.Min(this.gameObjectCount - i, part.MaxInstances);

                    for (int j = 0; j < k; j++, i++)
                    {
                        this.instanceParam0[j].X = this.gameObjects[i].Position.X;
                        this.instanceParam0[j].Y = this.gameObjects[i].Position.Y;
                        this.instanceParam0[j].Z = this.gameObjects[i].Position.Z;
                        // scl shrinks each instance in the first of the two passes in
                        // DrawGameObjects.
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
                    // Commits the new uniform values before the draw call that uses them.
                    effect.CommitChanges();

                    part.Draw(k);
                }

                part.End();
            }
        }

        /// <summary>
        /// Always reports 0; damage exchange with this pool goes through hit_check_damage.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }
    }
}
