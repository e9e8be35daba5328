/*
 * Keeps a pool of up to 100 homing projectiles in a fixed array, with the active entries always at
 * indices 0 to gameObjectCount − 1. set_obj launches one projectile aimed at the ID reported by
 * all_e.target. Update advances each projectile, steers it toward its target during a window of
 * its action_timer, and drops trail particles into a companion effect component. When a projectile
 * ends, Update may spawn explosions and compacts the pool by swapping the dead entry with the last
 * active one. hit_check_damage sums the damage of every active projectile touching a target. Draw
 * sends positions and rotations to an instanced model in batches sized to each part's
 * MaxInstances.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using InstancePipeline;

namespace jalvaNex
{
    class jiki_pod_11_shot_01 : Microsoft.Xna.Framework.DrawableGameComponent
    {
        /// <summary>
        /// Cap on active projectiles. set_obj refuses new ones at this count, even though the array
        /// holds MAX (110) slots.
        /// </summary>
        public const int InitialGameObjectCount = 100;
        protected const int MAX = 110;

        private int targetObjectCount = InitialGameObjectCount;
	    
	    private EYE_STATE eye;
	    private Game this_game;

        /// <summary>
        /// Active projectiles are packed at the front of this array. Entries from gameObjectCount
        /// onward are spare or hold removed projectiles.
        /// </summary>
        private jiki_shot_03_obj[] gameObjects;
        private int gameObjectCount;

	    /// <summary>
	    /// Seeded from Random_Seed, so the spin values and burst angles drawn from it repeat for
	    /// the same seed.
	    /// </summary>
	    private System.Random rnd;
	    private Model mod;

	    private InstancedModel instancedModel;

        /// <summary>
        /// Per-batch shader parameters with 50 entries to start.
        /// DrawGameObjectsWithShaderInstancing enlarges them when a model part allows more
        /// instances per batch.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];

        protected ObjectInstanceVertex[] objectInstances;

        All_effect all_e;
        /// <summary>
        /// Trail particle component that this pool creates, registers and disposes.
        /// </summary>
        jiki_shot_01_effect effect;

        float limit_timer = 0f;

	    public jiki_pod_11_shot_01(Game game,EYE_STATE E,All_effect AL, int Random_Seed)
            : base(game)
	    {

            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new System.Random(Random_Seed);

            objectInstances = new ObjectInstanceVertex[MAX];

            effect = new jiki_shot_01_effect(game, E, AL, Random_Seed);
            game.Components.Add(effect);
      

            target_pos = Vector3.Zero;

 	        // Higher DrawOrder values are drawn later, so this pool draws after components at 50.
 	        DrawOrder = 65;
	    }

        protected override void Dispose(bool disposing)
        {
            effect.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Switches the instanced model to shader instancing, which the draw path fills through the
        /// ShaderInstanceParams arrays. The pool array is also created here, so set_obj and Update
        /// need content loaded first.
        /// </summary>
        protected override void LoadContent()
	    {
            mod = this_game.Content.Load<Model>("MODEL/jiki/jiki_shot_03");

            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/jiki_shot_03_in");

 			instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            // オブジェクトを初期化する
            InitializeGameObjects();
 	    }

        private void InitializeGameObjects()
        {

            // Pool of MAX slots; nothing is active until set_obj is called.
            gameObjects = new jiki_shot_03_obj[MAX];
            gameObjectCount = 0;

        }

        /// <summary>
        /// Launches one projectile at P with rotation R and is ignored once 100 are active. Z is
        /// forced to 0. Each projectile gets HP 10, damage 100, hit size (0.8, 0, 0, 10), a Y spin
        /// between −7.5 and 7.5, and the target ID currently reported by all_e.target with that
        /// target's position.
        /// </summary>
        public void set_obj(Vector3 P,Vector3 R)
        {

            Vector3 vel = new Vector3(0f, 0.7f, 0f);

            P.Z = 0;

            if (gameObjectCount >= targetObjectCount)
                return;

            Vector4 rot = new Vector4(R.X, R.Y, R.Z, 0f);

            Vector3 spin = Vector3.Zero;
            spin.Y = ((float)rnd.NextDouble() - 0.5f) * 15f;

            if (gameObjectCount < targetObjectCount)
            {
                Vector4 col = new Vector4(1.2f, 0.2f, 0.5f, 1.0f);

                col.W = 1f;

                // gameObjectCount++ claims the next free slot, so the following lines address that
                // slot as gameObjectCount − 1.
                gameObjects[gameObjectCount++].set_obj(P, 380f, 2.0f, 0f, vel, rot, spin, col, rnd.Next(-10,10));

                gameObjects[gameObjectCount - 1].set_HP(10f);

                gameObjects[gameObjectCount - 1].set_damage(100.0f);
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(0.8f, 0f, 0f, 10.0f));

                int ID = all_e.target.get_ID();
                gameObjects[gameObjectCount - 1].set_target(ID,all_e.target.get_pos(ID));

            }

        }

        Vector3 target_pos;
        public void set_target_pos(Vector3 P)
        {
            target_pos = P;
        }

        // 更新処理
        public override void Update(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            UpdateGameObjects(dt);
        }

        // すべてのゲームオブジェクトについて、位置と速度を更新する
        private void UpdateGameObjects(float dt)
        {
           // i advances only when a projectile survives. A removed projectile is replaced by the
           // last active entry, which is then checked at the same index.
           for (int i = 0; i < gameObjectCount; )
            {
                bool flg = gameObjects[i].Update(2.5f,eye);

                if (flg)
                {

                    // Steering happens only while action_timer is strictly between 40 and 140, so
                    // a projectile flies unsteered before and after that window.
                    if (gameObjects[i].action_timer > 40f && gameObjects[i].action_timer < 140f)
                    {

                        // If the tracked target's position has Y equal to 999, a fresh target ID
                        // is fetched from all_e.target before steering.
                        if (all_e.target.get_pos(gameObjects[i].target_id).Y == 999)
                        {
                            int ID = all_e.target.get_ID();
                            gameObjects[i].set_target(ID, all_e.target.get_pos(ID));
                        }

                        gameObjects[i].set_target_pos(all_e.target.get_pos(gameObjects[i].target_id));
                        // homing is applied to move_roll three times in a row, each time with
                        // factor 0.85.
                        for (int k = 0; k < 3; k++)
                        {
                            gameObjects[i].move_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].move_roll, gameObjects[i].target_pos, 0.85f);
                        }

                    }

                    // A trail particle is emitted once action_timer passes 5, and only when
                    // action_timer holds an even whole value.
                    if (gameObjects[i].action_timer > 5f && gameObjects[i].action_timer % 2f == 0f)
                    {
                        effect.set_obj(12f, gameObjects[i].Position, 1.2f, 0.05f, new Vector4(1.4F, 0.3F, 0.8F, 1.0f));
                    }

                    i++;

                }
                else
                {

                    // Only projectiles with HP below 0 or with no LifeTime left get the explosion,
                    // burst and sound. Any other ending reported by Update removes the projectile
                    // silently.
                    if (gameObjects[i].HP < 0f || gameObjects[i].LifeTime <= 0f)
                    {
                        all_e.atk_bom.set_obj(gameObjects[i].Position,10f,5f,-0.2f,40f,Vector4.One,0);

                        set_bom(i,1);
                        all_e.se.play_se_bom(3);
                    }
                    void_obj(i);
                }
            }
           // Keeps the active count within targetObjectCount.
           if (targetObjectCount < this.gameObjectCount)
           {
               this.gameObjectCount = targetObjectCount;
           }

        }

        /// <summary>
        /// Removes entry i by swapping it with the last active entry and shrinking the count. Order
        /// is not preserved, and the removed object stays past gameObjectCount until set_obj writes
        /// that slot again.
        /// </summary>
        private void void_obj(int i)
        {

            jiki_shot_03_obj temp = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = temp;

        }

        /// <summary>
        /// Marks every active projectile with HP −1 without removing any. If UpdateGameObjects
        /// later removes them, its HP check gives each one the large burst.
        /// </summary>
        public void void_shot()
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                gameObjects[i].HP = -1f;
            }

        }

        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
        }

        /// <summary>
        /// Type 1 is the large burst used when a projectile ends. Any other type is the small flash
        /// used on a hit.
        /// </summary>
        private void set_bom(int i,int type)
        {

            if(type == 1)
            {

                Vector4 color = gameObjects[i].color;

                color.W = 1f;

                all_e.bom_ef_2.set_obj_3(gameObjects[i].Position, 8, 1.1f, 3f, 1.8f, color);

                // Four lights are spread 90 degrees apart around Z, all shifted by one random
                // offset from 0 to 180. Each has a size between 3.6 and 5.4 ((3 + 0..1.5) × 1.2)
                // and a rate of −5% of that size.
                float max = 4;
                float rota = (float)rnd.NextDouble() * 180f;
                for (float j = 0; j < max; j++)
                {
                    float scl = (3f + (float)rnd.NextDouble() * 1.5f) * 1.2f;

                    all_e.light_01.set_obj(gameObjects[i].Position, 15f, new Vector3(0f, 0.35f, 0f), new Vector3(0f, 0f, 360f / max * j + rota),
                        Vector3.Zero, scl, -scl * 0.05f, color);

                }

            }
            else
            {

                Vector4 color = gameObjects[i].color;

                // The small hit flash uses the projectile's color at half alpha.
                color.W = 0.5f;

                all_e.bom_ef.set_obj(gameObjects[i].Position, 2, 0, color);

            }

        }

        /// <summary>
        /// Sums the damage of every active projectile overlapping a target at P with hit radius
        /// H.X. Each hit projectile gets a small flash and loses 100 HP, but it stays in the pool
        /// here; only UpdateGameObjects removes entries.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {

            if (gameObjectCount == 0)
                return 0f;

            float damage = 0f;

            for (int KI = 0; KI < gameObjectCount; KI++)
            {

                // A cheap Z test runs first: the squared Z gap must not exceed get_hit_range()
                // plus H.X squared.
                float length = P.Z - gameObjects[KI].Position.Z;

                if (length * length > gameObjects[KI].get_hit_range() + H.X * H.X)
                    continue;

                Vector3 range = gameObjects[KI].Position - P;

                Vector2 range2 = new Vector2(range.X, range.Y);

                // The squared XY distance is compared with the same threshold, which adds the
                // projectile's range to the target's squared radius. For instance, if
                // get_hit_range() gave 0.64 and H.X were 0.5, the threshold would be 0.89, so an
                // XY gap under about 0.94 would hit.
                if (range2.LengthSquared() < gameObjects[KI].get_hit_range() + H.X * H.X)
                {

                    set_bom(KI,0);

                    gameObjects[KI].add_HP(-100f);
                    damage += gameObjects[KI].get_damage();

                }

            }
            if (targetObjectCount < this.gameObjectCount)
            {
                this.gameObjectCount = targetObjectCount;
            }
            // A sum that is zero or negative comes back as 0.
            if (damage > 0f)
                return damage;

            return 0f;
        }
        /// <summary>
        /// Returns the number of active projectiles, not the array capacity.
        /// </summary>
        public int get_max()
        {
            return gameObjectCount;
        }
        /// <summary>
        /// For an index above gameObjectCount, this returns Vector3.Zero instead of reading the
        /// array. The getters and set_damage below guard in the same way.
        /// </summary>
        public Vector3 get_pos(int i)
        {
            if (i > gameObjectCount)
                return Vector3.Zero;

            return gameObjects[i].Position;
        }
        public Vector4 get_hit_size(int i)
        {

            if (i > gameObjectCount)
                return Vector4.Zero;

            return gameObjects[i].get_hit_size();
        }
        public float get_damage(int i)
        {

            if (i > gameObjectCount)
                return 0;

            return gameObjects[i].get_damage();
        }

        public void set_damage(int i, float D)
        {

            if (i > gameObjectCount)
                return;

            gameObjects[i].add_HP(-D);

        }

        /// <summary>
        /// Nothing is drawn when no projectile is active.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1)
                return;

            DrawGameObjects();
        }

        private void DrawGameObjects()
        {

            DrawGameObjectsWithShaderInstancing(1f);

        }

        /// <summary>
        /// scl multiplies every projectile's own Scale; DrawGameObjects passes 1.
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {

            foreach (InstancedModelPart instancedModelPart in instancedModel.ModelParts)
            {

                // Grows all three parameter arrays together so each can hold a full batch for this
                // part.
                if(instanceParam0.Length < instancedModelPart.MaxInstances)
                {

                    instanceParam0 = new Vector4[instancedModelPart.MaxInstances];
                    instanceParam1 = new Vector4[instancedModelPart.MaxInstances];
                    instanceParam2 = new Vector4[instancedModelPart.MaxInstances];

                }

                Effect effect = instancedModelPart.Effect;

                // Begin and End for the part bracket all of its batches.
                instancedModelPart.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                // 'ceil' the division, so any remainder causes an extra loop
                int loops = (int)Math.Ceiling(gameObjectCount / (float)instancedModelPart.MaxInstances);

                // loop for the 'ceil'ed number of iterations
                for (int i = 0; i < loops; i++)
                {
                    // we know how many iterations we expect per pass, except the last which will likely have a remainder
                    int count = 0;
                    // Example: with 100 active and MaxInstances of 60, loops is 2. The first batch
                    // carries 60 projectiles and the last carries 100 % 60 = 40.
                    if (i != loops - 1)
                    {
                        count = instancedModelPart.MaxInstances;
                    }
                    else
                    {
                        count = gameObjectCount % instancedModelPart.MaxInstances;
                        // if there is no remainder (%), set to max instances
                        if (count == 0) count = instancedModelPart.MaxInstances;
                    }

                    // loop through the GameObjects we're going to send
                    for (int j = 0; j < count; j++)
                    {

                        // assign to an array instead
                        instanceParam0[j].X = gameObjects[i * instancedModelPart.MaxInstances + j].Position.X;
                        instanceParam0[j].Y = gameObjects[i * instancedModelPart.MaxInstances + j].Position.Y;
                        instanceParam0[j].Z = gameObjects[i * instancedModelPart.MaxInstances + j].Position.Z;
						// W packs the projectile's Scale times scl next to its position. Batch i
						// starts at projectile i × MaxInstances.
						instanceParam0[j].W = gameObjects[i * instancedModelPart.MaxInstances + j].Scale * scl;

                        // param1 carries the rotation axis in XYZ and the angle in W.
                        instanceParam1[j].X = gameObjects[i * instancedModelPart.MaxInstances + j].RotateAxis.X;
                        instanceParam1[j].Y = gameObjects[i * instancedModelPart.MaxInstances + j].RotateAxis.Y;
                        instanceParam1[j].Z = gameObjects[i * instancedModelPart.MaxInstances + j].RotateAxis.Z;
						instanceParam1[j].W = gameObjects[i * instancedModelPart.MaxInstances + j].Rotation;

                        // param2 is set to 1 on every component for every instance.
                        instanceParam2[j].X = 1f;
                        instanceParam2[j].Y = 1f;
                        instanceParam2[j].Z = 1f;
						instanceParam2[j].W = 1f;

                    }

                    // set the instance parameters on the Effect
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    // Only the first count entries were refreshed for this batch; later entries
                    // keep values from an earlier batch.
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    // Array values set on the effect reach the device only after CommitChanges.
                    effect.CommitChanges();

                    // now draw the batch
                    instancedModelPart.Draw(count);

                }

                instancedModelPart.End();
            }
        }

        /// <summary>
        /// Always returns 0. Collision damage from this pool is read through hit_check_damage.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {

            return 0f;
        }

    }
}
