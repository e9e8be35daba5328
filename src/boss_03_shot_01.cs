/*
 * Keeps a pool of boss projectiles in a fixed array whose first gameObjectCount slots are the live
 * shots. set_obj and set_obj_2 add shots at the end of that range. UpdateGameObjects advances them
 * and removes finished ones by swapping them with the last live shot. hit_check_damage tests a
 * circle against each shot and returns the summed contact damage. The array is created in
 * LoadContent, so shots can only be spawned after content has loaded, and drawing uses shader
 * instancing in two blended passes.
 */
using InstancePipeline;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System;
using System.Linq;


namespace jalvaNex
{
    internal class boss_03_shot_01 : Shot_base_enemy
    {
        public const int InitialGameObjectCount = 0x1f4;
        /// <summary>
        /// Size of the shot array; targetObjectCount below keeps the live count under this.
        /// </summary>
        protected const int MAX = 510;
        private EYE_STATE eye;
        private Game this_game;
        private enemy_01_shot_01_obj[] gameObjects;
        private int gameObjectCount;
        private Random rnd;
        private Model mod;
        private InstancedModel instancedModel;
        /// <summary>
        /// Cap on live shots; spawners stop adding at this count, and the update and hit passes
        /// clamp the count back to it.
        /// </summary>
        private int targetObjectCount = 500;
        /// <summary>
        /// Per-instance shader buffers, grown on first draw to the model part's MaxInstances and
        /// reused for every batch after that.
        /// </summary>
        private Vector4[] instanceParam0 = new Vector4[50];
        private Vector4[] instanceParam1 = new Vector4[50];
        private Vector4[] instanceParam2 = new Vector4[50];
        private int ef_timer;
        private Chip_effect_01 chip;
        /// <summary>
        /// While positive, destroyed shots also drop items and add score.
        /// </summary>
        private float limit_timer;
        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        /// <summary>
        /// The seeded Random makes spin axes and debris repeat for the same seed; the chip effect
        /// is registered as its own game component, so it updates and draws independently of this
        /// one.
        /// </summary>
        public boss_03_shot_01(Game game, EYE_STATE E, All_effect AL, int Random_Seed) : base(game)
        {
            this.this_game = game;
            this.eye = E;
            this.all_e = AL;
            this.rnd = new Random(Random_Seed);
            this.chip = new Chip_effect_01(game, E, Random_Seed);
            game.Components.Add(this.chip);
            this.DrawOrder = 70;
        }

        protected override void Dispose(bool disposing)
        {
            // The chip component is owned here, so it is disposed together with the pool.
            this.chip.Dispose();
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            this.mod = this.this_game.Content.Load<Microsoft.Xna.Framework.Graphics.Model>("MODEL/ENEMY/ST4/e02s/enemy_02_shot");
            this.instancedModel = this.this_game.Content.Load<InstancePipeline.InstancedModel>("MODEL/ENEMY/ST4/e02s/enemy_02_shot_in");
            this.instancedModel.SetInstancingTechnique(InstancePipeline.InstancingTechnique.ShaderInstancing, null);
            this.InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            this.gameObjects = new enemy_01_shot_01_obj[MAX];
            this.gameObjectCount = 0;
        }

        /// <summary>
        /// Both loops run exactly once, so one shot is spawned if there is room. For d=2, s=1 the
        /// upward speed is 0.01+0.08*1/2=0.05, HP is 350*8=2800 and damage is 3+6 plus difficulty.
        /// d must be nonzero because it divides the speed.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 r, float d, float s, Vector4 COL)
        {
            // Shots live on the z=0 plane, and hit tests use only X and Y.
            P.Z = 0f;
            float num = 1f;
            float num2 = 0f;
            while (num2 < num)
            {
                if (this.gameObjectCount < this.targetObjectCount)
                {
                    Vector3 velocity = new Vector3(0f, 0.01f + ((0.08f * s) / d), 0f);
                    Vector4 rotation_Axis = new Vector4(r.X, r.Y, r.Z, 0f);
                    // Each component is random in -5..5, passed to the shot along with the spin
                    // axis.
                    Vector3 v = new Vector3(((float)this.rnd.NextDouble()) - 0.5f, ((float)this.rnd.NextDouble()) - 0.5f, ((float)this.rnd.NextDouble()) - 0.5f);
                    v *= 10f;
                    for (float num6 = 0f; num6 < 1f; num6++)
                    {
                        if (this.gameObjectCount < this.targetObjectCount)
                        {
                            this.gameObjects[this.gameObjectCount++].set_obj(P, 600f, 1f + ((d * d) * 0.8f), 0f, velocity, rotation_Axis, v, COL);
                            float num3 = ((350f * d) * d) * d;
                            this.gameObjects[this.gameObjectCount - 1].set_HP(num3);
                            float damage = 3f + (3f * d);
                            damage += (float)(1f * this.all_e.get_dif());
                            this.gameObjects[this.gameObjectCount - 1].set_damage(damage);
                            // Grows with d squared and is capped at 0.9. It is added to 50250 in
                            // the hit-size W, so d=2 gives 0.4 and W=50250.4.
                            float num5 = (d * d) * 0.1f;
                            if (num5 > 0.9f)
                            {
                                num5 = 0.9f;
                            }
                            this.gameObjects[this.gameObjectCount - 1].set_hit_size(new Vector4(0.5f + ((d * d) * 0.5f), 0f, 0f, 50250f + num5));
                        }
                    }
                }
                num2 += 1f;
            }
        }

        /// <summary>
        /// Spawns a fan of up to 13 shots, for i from -6 to 6, stopping early once the cap is
        /// reached. Horizontal speed is 0.04*i and vertical speed is s-0.01*i². The outer shots at
        /// i=±6 move at ±0.24 sideways and s-0.36 upward, which bends the spread into an arc. HP
        /// (200d³) and damage (2.5+2.5d) are lower than in set_obj.
        /// </summary>
        public void set_obj_2(Vector3 P, Vector3 r, float d, float s, Vector4 COL)
        {
            P.Z = 0f;
            for (float i = -6f; i < 7f; i++)
            {
                if (this.gameObjectCount < this.targetObjectCount)
                {
                    float num2 = i;
                    if (num2 < 0f)
                    {
                        num2 = -num2;
                    }
                    Vector3 velocity = new Vector3(i * 0.04f, s - ((num2 * num2) * 0.01f), 0f);
                    Vector4 rotation_Axis = new Vector4(r.X, r.Y, r.Z, 0f);
                    Vector3 v = new Vector3(((float)this.rnd.NextDouble()) - 0.5f, ((float)this.rnd.NextDouble()) - 0.5f, ((float)this.rnd.NextDouble()) - 0.5f);
                    v *= 10f;
                    this.gameObjects[this.gameObjectCount++].set_obj(P, 600f, 1f + ((d * d) * 0.8f), 0f, velocity, rotation_Axis, v, COL);
                    float num3 = ((200f * d) * d) * d;
                    this.gameObjects[this.gameObjectCount - 1].set_HP(num3);
                    float damage = 2.5f + (2.5f * d);
                    damage += (float)(1f * this.all_e.get_dif());
                    this.gameObjects[this.gameObjectCount - 1].set_damage(damage);
                    // Fixed W of 50250.5 instead of the d-dependent value used in set_obj.
                    this.gameObjects[this.gameObjectCount - 1].set_hit_size(new Vector4(0.5f + ((d * d) * 0.5f), 0f, 0f, 50250.5f));
                }
            }
        }

        /// <summary>
        /// dt is unused; each shot is stepped with a fixed 1.2 factor.
        /// </summary>
        protected override void UpdateGameObjects(float dt)
        {
            // Cycles through 1..100 and then resets to 0.
            this.ef_timer++;
            if (this.ef_timer > 100)
            {
                this.ef_timer = 0;
            }
            int num = 0;
            while (num < this.gameObjectCount)
            {
                // A true result keeps the shot. Its upward speed is raised by 0.1 per frame until
                // it reaches at least 0.35, and its sideways speed decays by 5% per frame.
                if (this.gameObjects[num].Update(1.2f, this.eye))
                {
                    if (this.gameObjects[num].Velocity.Y < 0.35f)
                    {
                        this.gameObjects[num].Velocity.Y += 0.1f;
                    }
                    this.gameObjects[num].Velocity.X *= 0.95f;
                    // The index only advances for kept shots. After a removal, the shot swapped
                    // into this slot still needs processing.
                    num++;
                }
                else
                {
                    // Shots leaving for other reasons vanish silently. Only negative HP triggers
                    // the explosion, sound and debris.
                    if (this.gameObjects[num].HP < 0f)
                    {
                        this.set_bom(num, 0, Vector3.Zero);
                        if (this.limit_timer > 0f)
                        {
                            this.all_e.item.set_obj(this.gameObjects[num].Position, ((int)(2f * this.gameObjects[num].Scale)) + 1, this.gameObjects[num].color * 1.1f, 0.7f * this.gameObjects[num].Scale, 0.6f, 120f);
                            this.all_e.add_score(20f);
                        }
                        this.all_e.se.play_se_bom(4);
                        for (int i = 0; i < 2; i++)
                        {
                            // Gives an angle between 90 and 270 degrees around Z, so the two chips
                            // fly at random angles around 180.
                            float euler = 180f + ((((float)this.rnd.NextDouble()) - 0.5f) * 180);
                            this.chip.set_obj(this.gameObjects[num].Position, 1, 10 + this.rnd.Next(0, 10), 2f + ((float)this.rnd.NextDouble()), -0.05f, new Vector3(0f, 0.25f + (((float)this.rnd.NextDouble()) * 0.4f), 0f), new Vector4(0f, 0f, euler, 0f), new Vector4(1f, 0.4f, 0f, 1f));
                        }
                    }
                    this.void_obj(num);
                }
            }
            if (this.targetObjectCount < this.gameObjectCount)
            {
                this.gameObjectCount = this.targetObjectCount;
            }
        }

        /// <summary>
        /// Removes shot i in O(1) by swapping it with the last live shot and shrinking the count.
        /// Pool order is not kept, and the removed object stays in the array slot just past the
        /// live range.
        /// </summary>
        private void void_obj(int i)
        {
            enemy_01_shot_01_obj obj2 = this.gameObjects[i];
            this.gameObjects[i] = this.gameObjects[--this.gameObjectCount];
            this.gameObjects[this.gameObjectCount] = obj2;
        }

        /// <summary>
        /// ht picks the effect. 0 is the destruction burst, 1 is the contact burst with a different
        /// second argument, and 999 puts a burst halfway between the shot and TP. For a shot at
        /// (0,0,0) and TP (4,2,0) that is (2,1,0). The burst uses the shot's color at alpha 0.5.
        /// </summary>
        private void set_bom(int i, int ht, Vector3 TP)
        {
            Vector4 color = this.gameObjects[i].color;
            color.W = 0.5f;
            if (ht == 0)
            {
                this.all_e.bom_ef.set_obj(this.gameObjects[i].Position, 3, 1, color);
            }
            if (ht == 1)
            {
                this.all_e.bom_ef.set_obj(this.gameObjects[i].Position, 3, 2, color);
            }
            if (ht == 999)
            {
                Vector3 v = TP - this.gameObjects[i].Position;
                v = (v * 0.5f) + this.gameObjects[i].Position;
                this.all_e.bom_ef_2.set_obj_2(v, 1, 15f, new Vector2(1f, 1f), 0.1f, 0.05f, 0.8f, -0.02f, color);
            }
        }

        /// <summary>
        /// Overlap test in the XY plane: squared distance against the shot's hit range plus H.X².
        /// H.W sets the response. At 999 only a midpoint effect plays and the shot is untouched.
        /// Below 100 the shot loses D HP, shakes the view and is removed at once. Otherwise the
        /// shot loses D HP and stays. Every overlapping shot adds its damage to the return value.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            if (this.gameObjectCount == 0)
            {
                return 0f;
            }
            float damage = 0f;
            for (int i = 0; i < this.gameObjectCount; i++)
            {
                Vector3 vector = this.gameObjects[i].Position - P;
                Vector2 vector2 = new Vector2(vector.X, vector.Y);
                if (vector2.LengthSquared() < (this.gameObjects[i].get_hit_range() + (H.X * H.X)))
                {
                    if (H.W != 999f)
                    {
                        if (H.W < 100f)
                        {
                            this.set_bom(i, 1, P);
                            this.eye.set_shake(0.5f, 0.8f);
                            this.gameObjects[i].HP -= D;
                            damage += this.gameObjects[i].get_damage();
                            // The post-decrement re-checks slot i on the next pass, because
                            // void_obj moved the last shot into it.
                            this.void_obj(i--);
                            continue;
                        }
                        this.gameObjects[i].HP -= D;
                    }
                    else
                    {
                        this.set_bom(i, 999, P);
                    }
                    damage += this.gameObjects[i].get_damage();
                }
            }
            if (this.targetObjectCount < this.gameObjectCount)
            {
                this.gameObjectCount = this.targetObjectCount;
            }
            if (damage > 0f)
            {
                return damage;
            }
            return 0f;
        }

        /// <summary>
        /// Number of live shots, which is the range the index-based getters below are meant to
        /// read.
        /// </summary>
        public int get_max()
        {
            return this.gameObjectCount;
        }

        public Vector3 get_pos(int i)
        {
            Vector3 zero = Vector3.Zero;
            if (i <= this.gameObjectCount)
            {
                zero = this.gameObjects[i].Position;
            }
            return zero;
        }

        public Vector4 get_hit_size(int i)
        {
            if (i <= this.gameObjectCount)
            {
                return this.gameObjects[i].get_hit_size();
            }
            return new Vector4(0f, 0f, 0f, 0f);
        }

        public float get_damage(int i)
        {
            if (i <= this.gameObjectCount)
            {
                return this.gameObjects[i].get_damage();
            }
            return 0f;
        }

        /// <summary>
        /// Uses add_HP rather than the direct HP write, unlike the hit test.
        /// </summary>
        public void set_damage(int i, float D)
        {
            if (i <= this.gameObjectCount)
            {
                this.gameObjects[i].add_HP(-D);
            }
        }

        /// <summary>
        /// Sets HP below zero for every live shot, which makes the update pass treat them as
        /// destroyed when they are removed.
        /// </summary>
        public void void_shot()
        {
            for (int i = 0; i < this.gameObjectCount; i++)
            {
                this.gameObjects[i].HP = -1f;
            }
        }

        /// <summary>
        /// Any positive value turns on item and score drops for shots destroyed afterwards.
        /// </summary>
        public void set_limit_timer(float lt)
        {
            this.limit_timer = lt;
        }

        public override void Draw(GameTime gameTime)
        {
            if (this.gameObjectCount >= 1)
            {
                this.DrawGameObjects();
            }
        }

        /// <summary>
        /// The same shots are drawn twice: first at full size with destination blend SourceColor,
        /// then at 0.8 size added on top with Blend.One. InverseSourceAlpha is restored afterward
        /// so later components get the usual alpha blending.
        /// </summary>
        private void DrawGameObjects()
        {
            base.GraphicsDevice.RenderState.DestinationBlend = Blend.SourceColor;
            this.DrawGameObjectsWithShaderInstancing(1f);
            base.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            this.DrawGameObjectsWithShaderInstancing(0.8f);
            base.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        /// <summary>
        /// num runs across batches, so each shot is written exactly once. With 120 shots and
        /// MaxInstances of 50, the batches hold 50, 50 and 20. Slots past num3 keep stale data, but
        /// part.Draw(num3) only draws the filled ones.
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancedModelPart part in this.instancedModel.ModelParts)
            {
                // The arrays must hold a full batch, because the inner loop writes up to
                // MaxInstances entries.
                if (this.instanceParam0.Length < part.MaxInstances)
                {
                    this.instanceParam0 = new Vector4[part.MaxInstances];
                    this.instanceParam1 = new Vector4[part.MaxInstances];
                    this.instanceParam2 = new Vector4[part.MaxInstances];
                }
                Effect effect = part.Effect;
                part.Begin(this.eye.get_view(), this.eye.get_projection(), this.eye.get_eye_pos());
                int num = 0;
                while (num < this.gameObjectCount)
                {
                    int num3 = Math.Min(this.gameObjectCount - num, part.MaxInstances);
                    for (int i = 0; i < num3; i++)
                    {
                        this.instanceParam0[i].X = this.gameObjects[num].Position.X;
                        this.instanceParam0[i].Y = this.gameObjects[num].Position.Y;
                        this.instanceParam0[i].Z = this.gameObjects[num].Position.Z;
                        // W carries the draw scale for the shader, multiplied by the pass factor.
                        this.instanceParam0[i].W = this.gameObjects[num].Scale * scl;
                        this.instanceParam1[i].X = this.gameObjects[num].RotateAxis.X;
                        this.instanceParam1[i].Y = this.gameObjects[num].RotateAxis.Y;
                        this.instanceParam1[i].Z = this.gameObjects[num].RotateAxis.Z;
                        // W of the second parameter holds the current rotation angle about the
                        // axis in XYZ.
                        this.instanceParam1[i].W = this.gameObjects[num].Rotation;
                        this.instanceParam2[i].X = this.gameObjects[num].color.X;
                        this.instanceParam2[i].Y = this.gameObjects[num].color.Y;
                        this.instanceParam2[i].Z = this.gameObjects[num].color.Z;
                        this.instanceParam2[i].W = this.gameObjects[num].color.W;
                        num++;
                    }
                    effect.Parameters["ShaderInstanceParams0"].SetValue(this.instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(this.instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(this.instanceParam2);
                    effect.CommitChanges();
                    part.Draw(num3);
                }
                part.End();
            }
        }

        /// <summary>
        /// Always reports no damage; collision for this pool goes through hit_check_damage.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0f;
        }
    }
}
