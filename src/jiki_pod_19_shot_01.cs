/*
 * Runs a pool of homing objects: set_obj spawns one at a position, and each Update moves every
 * live object through timed phases chosen by its action_timer. Those phases are a launch with a
 * jittered near-miss aim, strong homing combined with a pull toward a point circling the jiki,
 * then true homing while firing through the shot component. After that the object either repeats
 * those phases or flies back to jiki_pos and is absorbed there. Live objects fill slots 0 to
 * gameObjectCount-1, and removal swaps a dead one past that count. hit_check_damage and the
 * get_/set_ accessors let outside collision code read and damage them, while Draw renders all live
 * objects in batches through shader instancing, one pass per model part.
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

namespace jalvaNex
{
    /// <summary>
    /// Passes its random seed, eye and All_effect on to the two child components it creates, and
    /// draws at DrawOrder 65.
    /// </summary>
    class jiki_pod_19_shot_01 : Microsoft.Xna.Framework.DrawableGameComponent
    {
        /// <summary>
        /// Cap on live objects, checked by set_obj and by the clamps in UpdateGameObjects and
        /// hit_check_damage; the pool array itself holds MAX slots.
        /// </summary>
        public const int InitialGameObjectCount = 20;
        protected const int MAX = 30;

        EYE_STATE eye;

        Game this_game;

        A02_shot_02_obj[] gameObjects;
        int gameObjectCount;

        int targetObjectCount = InitialGameObjectCount;
        System.Random rnd;

        Model mod;
        InstancePipeline.InstancedModel instancedModel;

        /// <summary>
        /// Per-batch shader parameter buffers; DrawGameObjectsWithShaderInstancing replaces them
        /// with larger arrays when a model part allows more than 50 instances per draw.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        All_effect all_e;
        jiki_shot_01_effect effect;
        float limit_timer;
        jiki_pod_19_shot_shot shot;

        /// <summary>
        /// jiki_pos, set through set_jiki_pos, is the point that returning objects fly to and are
        /// absorbed at, while roll_update reads all_e.get_jiki_pos() instead.
        /// </summary>
        Vector3 target_pos = Vector3.Zero;
        Vector3 jiki_pos = Vector3.Zero;

        public jiki_pod_19_shot_01(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;

            eye = E;

            all_e = AL;
            rnd = new System.Random(Random_Seed);
            // The engine trail effect and the sub-shot component are added to game.Components so
            // the game updates and draws them itself; Dispose releases both along with this
            // component.
            effect = new jiki_shot_01_effect(game, E, AL, Random_Seed);
            game.Components.Add(effect);

            shot = new jiki_pod_19_shot_shot(game, E, AL, Random_Seed);
            game.Components.Add(shot);

            this.DrawOrder = 65;
        }

        protected override void Dispose(bool disposing)
        {
            effect.Dispose();
            shot.Dispose();
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            // The pool array is created only at the end of this method, so set_obj must not be
            // called before content has loaded.
            mod = this_game.Content.Load<Model>("MODEL/ARENA/05/s03/ARENA5_shot_03");
            instancedModel = this_game.Content.Load<InstancePipeline.InstancedModel>("MODEL/ARENA/05/s03/ARENA5_shot_03_in");
            // Shader instancing is the technique that reads the ShaderInstanceParams arrays filled
            // during drawing.
            instancedModel.SetInstancingTechnique(InstancePipeline.InstancingTechnique.ShaderInstancing, null);
            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            gameObjects = new A02_shot_02_obj[MAX];
            gameObjectCount = 0;
        }

        /// <summary>
        /// Spawns one object at P with its Z flattened to 0 and its heading taken from R; once
        /// gameObjectCount reaches targetObjectCount the request is dropped. The element at index
        /// gameObjectCount is reinitialised in place, so a slot freed by void_obj is reused.
        /// </summary>
        public void set_obj(Vector3 P, Vector3 R)
        {
            P.Z = 0.0f;
            if (gameObjectCount < targetObjectCount)
            {
                // X drift is -0.5, 0 or 0.5, because Next(-1, 2) yields -1, 0 or 1.
                Vector3 MOV = new Vector3(rnd.Next(-1, 2) * 0.5f, 0, 0);
                Vector4 Roll = new Vector4(R.X + 90, R.Y, R.Z, 0);

                Vector3 Rotate = Vector3.Zero;
                // Random Y spin offset from -7.5 up to 7.5.
                Rotate.Y = ((float)rnd.NextDouble() - 0.5f) * 15.0f;

                Vector4 col = new Vector4(2.0f, 0.1f, 1.0f, 1f);
                col.W = 1;

                gameObjects[gameObjectCount++].set_obj(P, 1200, 2.5f, 3, MOV, Roll, Rotate, col, rnd.Next(-10, 10));

                gameObjects[gameObjectCount - 1].set_HP(500);
                gameObjects[gameObjectCount - 1].set_damage(100);
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(3, 0, 0, 10550.5f));

                // Each new object locks onto the ID that all_e.target hands out at spawn time,
                // together with that target's current position.
                int ID = all_e.target.get_ID();
                gameObjects[gameObjectCount - 1].set_target(ID, all_e.target.get_pos(ID));
            }
        }

        public void set_target_pos(Vector3 P)
        {
            target_pos = P;
        }
        public void set_jiki_pos(Vector3 P)
        {
            jiki_pos = P;
        }

        public override void Update(GameTime gameTime)
        {
            UpdateGameObjects();
        }
        /// <summary>
        /// Pulls object i 20% of the way toward an anchor 15 units from all_e.get_jiki_pos(), and
        /// that anchor turns 1.5 degrees around Z per LifeTime unit. Example: an object 10 units
        /// from the anchor ends 8 units from it; done every tick, this keeps the object circling
        /// near the jiki.
        /// </summary>
        private void roll_update(int i)
        {
            Vector3 MOV = new Vector3(0, 15, 0);
            MOV = Vector3.Transform(MOV, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].LifeTime * 1.5f)));

            gameObjects[i].Position -= (MOV + all_e.get_jiki_pos());
            gameObjects[i].Position *= 0.8f;
            gameObjects[i].Position += (MOV + all_e.get_jiki_pos());
        }
        /// <summary>
        /// Walks the live slots; when Update_mini returns true the object stays, and its
        /// action_timer picks the phase: launch below 30, close homing from 30 to 70, targeted
        /// homing with firing from 70 to 180, and past 180 either a loop back or the return flight.
        /// </summary>
        private void UpdateGameObjects()
        {
            for (int i = 0; i < gameObjectCount; )
            {
                if (gameObjects[i].Update_mini(5.0f, eye))
                {
                    // RollV.X is set to 1 on a hit and shrinks by 3% per tick here; model part 4
                    // draws it as a flash strength.
                    gameObjects[i].RollV.X *= 0.97f;

                    float ed = 30;
                    float ed2 = ed + 40;
                    float ed3 = ed2 + 110;

                    if (gameObjects[i].action_timer > 0 && gameObjects[i].action_timer < ed)
                    {
                        // Launch: moves 0.2 units per tick along the heading move_roll.Z.
                        Vector3 w = new Vector3(0, 0.2f, 0);
                        w = Vector3.Transform(w, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));
                        gameObjects[i].Position += w;

                        Vector3 tar_pos = all_e.target.get_pos(gameObjects[i].target_id);
                        // A Y of 999 from get_pos is treated as a lost target, so a fresh ID is
                        // requested.
                        if (tar_pos.Y == 999)
                        {
                            int ID = all_e.target.get_ID();
                            gameObjects[i].set_target(ID, all_e.target.get_pos(ID));
                        }

                        //最初だけニアミスさせる
                        Vector3 tar_offs = new Vector3(0, 7, 0);
                        // The offset length is 7, 8 or 9, at a random angle from -180 to 179
                        // degrees. It is re-rolled every tick of this phase, so the aim point
                        // jitters around the target.
                        tar_offs.Y += rnd.Next(0, 3);
                        tar_offs = Vector3.Transform(tar_offs, Matrix.CreateRotationZ(MathHelper.ToRadians(rnd.Next(-180, 180))));

                        gameObjects[i].set_target_pos(all_e.target.get_pos(gameObjects[i].target_id) + tar_offs);
                    }
                    // Strong homing: ten homing steps per tick at strength 2 toward the last
                    // offset aim point, plus the orbit pull and a 1% speed decay.
                    if (gameObjects[i].action_timer > ed && gameObjects[i].action_timer < ed2)
                    {
                        gameObjects[i].RotateAxis.X *= 0.9f;

                        for (int j = 0; j < 10; j++)
                        {
                            gameObjects[i].move_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].move_roll, gameObjects[i].target_pos, 2);
                        }

                        roll_update(i);

                        gameObjects[i].Velocity *= 0.99f;
                    }
                    // Attack phase: the aim point becomes the target's exact position, with two
                    // gentler homing steps per tick.
                    if (gameObjects[i].action_timer > ed2 && gameObjects[i].action_timer < ed3)
                    {
                        Vector3 tar_pos = all_e.target.get_pos(gameObjects[i].target_id);
                        if (tar_pos.Y == 999)
                        {
                            int ID = all_e.target.get_ID();
                            gameObjects[i].set_target(ID, all_e.target.get_pos(ID));
                        }

                        gameObjects[i].set_target_pos(all_e.target.get_pos(gameObjects[i].target_id));
                        for (int j = 0; j < 2; j++)
                        {
                            gameObjects[i].move_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].move_roll, gameObjects[i].target_pos, 1.0f);
                        }

                        // Fires only after timer 120, on every tenth tick. ro swings the shot
                        // angle by up to 8 degrees over LifeTime, and target_id % 8 * 45 shifts
                        // the phase of that swing. Example: target_id 3 and LifeTime 90 give
                        // sin(180 - 135 degrees), about 0.707, so the swing is about 5.66 degrees.
                        if (gameObjects[i].action_timer > ed2 + 50 && (gameObjects[i].action_timer % 10) == 0)
                        {
                            Vector3 ro = new Vector3(0, 0, 8 * (float)Math.Sin((double)MathHelper.ToRadians(gameObjects[i].LifeTime * 2 - gameObjects[i].target_id % 8 * 45)));
                            shot.set_obj(gameObjects[i].Position, new Vector3(0, 0, gameObjects[i].move_roll.Z) + ro);
                        }

                        roll_update(i);
                    }

                    if (gameObjects[i].action_timer > ed3)
                    {
                        // On the first tick past 180, a remaining scall_vect charge is spent and
                        // the timer set back to 30, which replays the homing and firing phases.
                        // With no charge left, the object goes on to the return flight.
                        if (gameObjects[i].action_timer == ed3 + 1)
                        {
                            if (gameObjects[i].scall_vect > 0)
                            {
                                gameObjects[i].scall_vect--;
                                gameObjects[i].action_timer = ed;
                            }
                        }
                        else
                        {
                            // Return speed ramps with the time since 180 and caps at 2 units per
                            // tick from timer 280 on. Example: at timer 230, m is 50 and the step
                            // is 1 unit.
                            float m = gameObjects[i].action_timer - ed3;
                            if (m > 100)
                            {
                                m = 100;
                            }
                            Vector3 vec = gameObjects[i].Position - jiki_pos;
                            vec.Normalize();
                            gameObjects[i].Position -= vec * m / 100.0f * 2.0f;

                            // Coming within 2.1 units of jiki_pos sets HP to -999, which later
                            // selects the quiet type 0 burst, and calls item_cost(-100).
                            if ((gameObjects[i].Position - jiki_pos).Length() < 2.1f)
                            {
                                gameObjects[i].HP = -999;
                                all_e.item_cost(-100);
                            }
                        }
                    }


                    // The trail point sits one unit behind the object, opposite the direction it
                    // moves in during launch.
                    if (gameObjects[i].action_timer >= 5)
                    {
                        Vector3 eng_pos = new Vector3(0, -1, 0);
                        eng_pos = Vector3.Transform(eng_pos, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));
                        effect.set_obj(25, gameObjects[i].Position + eng_pos, 1.2f, 0.05f, new Vector4(1.5f, 0.5f, 0.25f, 1.0f));
                    }

                    // ゲームオブジェクトを進める
                    i++;
                }
                else
                {
                    // Objects leaving with negative HP or spent LifeTime get an explosion: HP
                    // -999, set when absorbed at the jiki, gives the quiet type 0, and anything
                    // else gives type 1 with a sound. Removal happens in every case, and i is not
                    // advanced because void_obj moves the last live object into slot i.
                    if (gameObjects[i].HP < 0 || gameObjects[i].LifeTime <= 0)
                    {
                        if (gameObjects[i].HP == -999)
                        {
                            set_bom(i,0);
                        }
                        else
                        {
                            set_bom(i,1);
                            all_e.se.play_se_bom(3);
                        }
                    }

                    // 寿命を過ぎたので削除
                    void_obj(i);
                }
            }

            // ゲームオブジェクト数制限
            if (targetObjectCount < gameObjectCount)
            {
                // Truncating the count leaves the dropped objects in the array past the live
                // range.
                gameObjectCount = targetObjectCount;
            }
        }

        /// <summary>
        /// Swap-removal does not keep the order of live objects. The removed object sits just past
        /// the live range, where the next set_obj reinitialises it.
        /// </summary>
        private void void_obj(int i)
        {
            A02_shot_02_obj t = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = t;
        }
        /// <summary>
        /// Sets HP to -1 on every live object, so each one takes the type 1 explosion branch when
        /// it leaves the pool.
        /// </summary>
        public void void_shot()
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                gameObjects[i].HP = -1;
            }
        }
        /// <summary>
        /// Returns the position of the live object farthest from P, taking the first one on ties;
        /// returns Vector3.Zero when the pool is empty or every object sits at P.
        /// </summary>
        public Vector3 get_F_pos(Vector3 P)
        {
            Vector3 ret = Vector3.Zero;
            float far_dis = 0;
            for (int i = 0; i < gameObjectCount; i++)
            {
                Vector3 wk = P - gameObjects[i].Position;
                if (wk.Length() > far_dis)
                {
                    far_dis = (P - gameObjects[i].Position).Length();
                    ret = gameObjects[i].Position;
                }
            }
            return ret;
        }
        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
        }

        /// <summary>
        /// Type 1 is a full explosion: a burst from bom_ef_2 plus four light streaks 90 degrees
        /// apart, starting from a random angle of 0 to 180 degrees, each with a scale of 3.6 to
        /// 5.4. Any other type gives a small half-transparent bom_ef puff.
        /// </summary>
        private void set_bom(int i, int type)
        {
            if (type==1)
            {
                Vector4 bom_col = gameObjects[i].color; bom_col.W = 1;
                all_e.bom_ef_2.set_obj_3(gameObjects[i].Position, 8, 1.1f, 3, 1.8f, bom_col);

                float ss = 4;
                float p_sta = (float)rnd.NextDouble() * 180;
                for (float j = 0; j < ss; j++)
                {
                    float burn_scl = (3.0f + (float)rnd.NextDouble() * 1.5f) * 1.2f;
                    all_e.light_01.set_obj(gameObjects[i].Position, 15,
                    new Vector3(0, 0.35f, 0), new Vector3(0, 0, 360 / ss * j + p_sta), Vector3.Zero, burn_scl, -burn_scl * 0.05f, bom_col);
                }
            }
            else
            {
                Vector4 col=gameObjects[i].color;
                col.W = 0.5f;
                all_e.bom_ef.set_obj(gameObjects[i].Position, 2, 0, col);
            }
        }

        /// <summary>
        /// Tests a probe at P with radius H.X against every live object and returns the damage the
        /// probe takes, starting with whatever the sub-shots report. get_hit_range is summed with
        /// H.X squared and compared with squared distances, so a hit needs both the squared Z gap
        /// and the squared XY distance to fall within that sum.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            float dmg = 0.0f;
            dmg += shot.hit_check_damage(P, H, D);
            if (gameObjectCount == 0)
            {
                return dmg;
            }

            for (int i = 0; i < gameObjectCount; i++)
            {
                float d3 = P.Z - gameObjects[i].Position.Z;
                if (d3 * d3 <= gameObjects[i].get_hit_range() + H.X * H.X)
                {
                    Vector3 wk = gameObjects[i].Position - P;
                    Vector2 Pxy = new Vector2(wk.X, wk.Y);
                    if (Pxy.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                    {
                        // Every hit adds the object's damage. When get_hit_type returns 1, the
                        // damage is added a second time and the object loses only a tenth of D;
                        // otherwise the object loses half of D. Example: a D of 200 costs the
                        // object 20 HP in the first case and 100 in the second.
                        dmg += gameObjects[i].get_damage();
                        float hit_type = all_e.get_hit_type(0, H.W);
                        if (hit_type == 1)
                        {
                            gameObjects[i].add_HP(-D * 0.1f);

                            dmg += gameObjects[i].get_damage();

                            float p_sta = (float)rnd.NextDouble() * 180;
                            float burn_scl = (1.0f + (float)rnd.NextDouble() * 0.4f) * 6.0f;
                            all_e.light_01.set_obj(gameObjects[i].Position, 3,
                            new Vector3(0, 0.35f, 0), new Vector3(0, 0, p_sta), Vector3.Zero, burn_scl, -burn_scl * 0.05f, new Vector4(1, 0.1f, 1, 1.0f));
                        }
                        else
                        {
                            gameObjects[i].add_HP(-D / 2);
                        }

                        // Starts the hit flash that Update decays and part 4 draws.
                        gameObjects[i].RollV.X = 1.0f;
                    }
                }
            }

            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

            // A total that is not positive is reported as 0.
            if (dmg > 0)
            {
                return dmg;
            }
            return 0.0f;
        }

        /// <summary>
        /// Returns the live count, not the array size MAX.
        /// </summary>
        public int get_max()
        {
            return gameObjectCount;
        }
        public Vector3 get_pos(int i)
        {
            Vector3 ret = Vector3.Zero;
            // These index checks compare against <= gameObjectCount; above that, the getters
            // return Zero or 0 and set_damage does nothing.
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
            return 0.0f;
        }
        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                gameObjects[i].add_HP(-D);
            }
        }

        /// <summary>
        /// Skips drawing when the pool is empty; afterwards blending is set to InverseSourceAlpha
        /// for the components drawn later.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1)
            {
                return;
            }
            this.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjects();
            this.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        private void DrawGameObjects()
        {
            DrawGameObjectsWithShaderInstancing(1.0f);
        }

        /// <summary>
        /// Draws each model part once per batch of up to MaxInstances objects, packing per-object
        /// data into three Vector4 arrays that the instancing shader reads. Example: 45 objects
        /// with MaxInstances 20 are drawn in batches of 20, 20 and 5; entries past instanceCount
        /// keep older data but are not drawn.
        /// </summary>
        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
           
            // Saved so that the device blend state is put back once all parts are drawn.
            Blend dbuw = this.GraphicsDevice.RenderState.DestinationBlend;
            int part_num = 0;
            foreach (InstancePipeline.InstancedModelPart modelPart in instancedModel.ModelParts)
            {
                if (instanceParam0.Length < modelPart.MaxInstances)
                {
                    instanceParam0 = new Vector4[modelPart.MaxInstances];
                    instanceParam1 = new Vector4[modelPart.MaxInstances];
                    instanceParam2 = new Vector4[modelPart.MaxInstances];
                }

                Effect effect = modelPart.Effect;

                // Parts 1, 2 and 4 blend additively, and the rest use normal alpha blending.
                if (part_num == 1 || part_num == 2 || part_num == 4)
                {
                    this.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
                }
                else
                {
                    this.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
                }

                modelPart.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());
                for (int i = 0; i < gameObjectCount; )
                {
                    int instanceCount = Math.Min(gameObjectCount - i, modelPart.MaxInstances);

                    for (int o = 0; o < instanceCount; o++)
                    {
                        instanceParam0[o].X = gameObjects[i].Position.X;
                        instanceParam0[o].Y = gameObjects[i].Position.Y;
                        instanceParam0[o].Z = gameObjects[i].Position.Z;
                        instanceParam0[o].W = gameObjects[i].Scale * scl;

                        instanceParam1[o].X = 0;
                        instanceParam1[o].Y = gameObjects[i].RotateAxis.Y;

                        // Part 3 keeps the object's own RotateAxis.Z; the other parts spin by one
                        // degree per action_timer unit.
                        if (part_num == 3)
                        {
                            instanceParam1[o].Z = gameObjects[i].RotateAxis.Z;
                        }
                        else
                        {
                            float ro = MathHelper.ToRadians(gameObjects[i].action_timer);
                            instanceParam1[o].Z = ro;
                        }

                        instanceParam1[o].W = gameObjects[i].Rotation;

                        instanceParam2[o].X = 1;
                        instanceParam2[o].Y = 1;
                        instanceParam2[o].Z = 1;
                        instanceParam2[o].W = 1;

                        // Part 4 alpha follows RollV.X, so this part shows the decaying hit flash.
                        if (part_num == 4)
                        {
                            instanceParam2[o].W = gameObjects[i].RollV.X;
                        }

                        i++;
                    }

                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    // Committing after the arrays are set pushes this batch's values to the shader
                    // before the draw call.
                    effect.CommitChanges();

                    modelPart.Draw(instanceCount);
                }

                modelPart.End();
                part_num++;
            }

            this.GraphicsDevice.RenderState.DestinationBlend = dbuw;
        }


        /// <summary>
        /// Returns 0 in this class; a subclass can override it.
        /// </summary>
        virtual public float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }

    }
}
