/*
 * Manages a pool of up to 100 homing shots that spawn in a fan of 12 and run a timed sequence of
 * steps. First they slow down, then get a sideways kick, then climb, then steer toward a target
 * from all_e.target, leaving a trail through a jiki_shot_01_effect component that this class
 * creates and disposes. Shots that Update drops with HP below zero or no lifetime left produce
 * explosion, light and sound effects before being swap-removed. Enemy code calls hit_check_damage
 * to collide against the live shots: it sums their damage and lowers their HP, and their removal
 * waits for the next Update. Drawing uses hardware instancing in batches per model part, with a
 * fixed colour.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using InstancePipeline;

namespace jalvaNex
{
    class jiki_pod_14_shot : Microsoft.Xna.Framework.DrawableGameComponent
    {
        /// <summary>
        /// Cap on live shots. The array has MAX (110) slots, and every spawn checks against this
        /// cap.
        /// </summary>
        public const int InitialGameObjectCount = 100;
        protected const int MAX = 110;

        EYE_STATE eye;

        Game this_game;

        int targetObjectCount = InitialGameObjectCount;

        jiki_shot_03_obj[] gameObjects;
        /// <summary>
        /// Live shots always occupy slots 0 to gameObjectCount-1.
        /// </summary>
        int gameObjectCount;

        Random rnd;

        Model mod;
        InstancedModel instancedModel;
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];
        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        All_effect all_e;

        /// <summary>
        /// A trail-effect component owned by this object. The constructor adds it to
        /// Game.Components, and Dispose disposes it.
        /// </summary>
        jiki_shot_01_effect effect;

        Vector3 jiki_pos = new Vector3(0,0,0);

        public jiki_pod_14_shot(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;

            all_e = AL;

            rnd = new Random(Random_Seed);

            // The trail component gets the same random seed, so its random sequence starts the
            // same as this class's sequence.
            effect = new jiki_shot_01_effect(game, E, AL, Random_Seed);
            game.Components.Add(effect);

            DrawOrder = 65;
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the owned trail component before the base class cleans up this one.
            effect.Dispose();
            
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Microsoft.Xna.Framework.Graphics.Model>("MODEL/jiki/jiki_pod_02_shot_01");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/jiki_pod_02_shot_01_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.HardwareInstancing, null);
            // The pool array exists only after this call, so set_obj and the hit queries rely on
            // LoadContent having run.
            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            gameObjects = new jiki_shot_03_obj[MAX];
            gameObjectCount = 0;
        }

        //弾の設定
        public void set_obj(Vector3 P)
        {
            // P is a copy, so zeroing Z places every spawned shot on the z = 0 plane without
            // changing the caller's vector.
            P.Z = 0;
            // Spawns up to 12 shots, stopping once the pool reaches targetObjectCount.
            for (float i = 0, n = 12; i < n; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 V = new Vector3(0f, 0.3f, 0f);
                    // Rotates (0, 0.3, 0) about Z by -240 + 10i degrees, giving -240 down to -130.
                    // For i = 0 this is about (-0.26, -0.15, 0). For i = 6 (-180°) it is (0, -0.3,
                    // 0). For i = 11 it is about (0.23, -0.19, 0). The fan opens toward negative Y
                    // and sweeps from -X to +X.
                    V = Vector3.Transform(V, Matrix.CreateRotationZ(MathHelper.ToRadians(-240 + 10 * i)));

                    Vector4 ro = new Vector4(0, 0, 0, 0);

                    Vector3 mo = Vector3.Zero;
                    // Random value in [-7.5, 7.5), passed to the shot as the Y of its mo vector.
                    mo.Y = ((float)rnd.NextDouble() - 0.5f) * 15f;

                    if (gameObjectCount < targetObjectCount)
                    {
                        Vector4 c = new Vector4(1.2f, 0f, 0.25f, 1f);
                        gameObjects[gameObjectCount++].
                            set_obj(P, 360, 1.2f, 0, V, ro, mo, c, rnd.Next(-5, 0));

                        // The freshly filled slot is gameObjectCount - 1, because the increment
                        // happened above.
                        gameObjects[gameObjectCount - 1].set_HP(100);
                        gameObjects[gameObjectCount - 1].set_damage(200);
                        gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(2.0f, 0f, 0f, 10f));

                        // Each shot locks onto a target ID from all_e.target and stores that
                        // target's current position.
                        int tid = all_e.target.get_ID();
                        gameObjects[gameObjectCount - 1].set_target(tid, all_e.target.get_pos(tid));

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

        private void UpdateGameObjects(float dt)
        {
            for (int i = 0; i < gameObjectCount; )
            {
                // Each surviving shot then runs steps keyed to its action_timer. Several ranges
                // overlap, so at timer 12, for example, the slowdown, climb and X damping all
                // apply in the same update.
                if (gameObjects[i].Update(1.8f, eye))
                {
                    //減速
                    if (gameObjects[i].action_timer > 0 && gameObjects[i].action_timer < 15)
                    {
                        // Velocity falls by 3% per update for timers 1 to 14. Over those 14
                        // updates it ends at about 0.65 of its starting value.
                        gameObjects[i].Velocity *= 0.97f;
                    }
                    //回転
                    if (gameObjects[i].action_timer == 10)
                    {
                        Vector3 mv = new Vector3(0f, 1.0f, 0.0f);
                        // Rotates (0,1,0) by a random angle in [-180, 180) degrees. Zeroing Y and
                        // normalising leaves a unit vector along ±X, scaled to 0.35. So at timer
                        // 10 the shot gains ±0.35 on X and -0.2 on Y.
                        mv = Vector3.Transform(mv, Matrix.CreateRotationZ(MathHelper.ToRadians(((float)rnd.NextDouble() - 0.5f) * 360f)));
                        mv.Y = 0;
                        mv.Normalize();
                        mv *= 0.35f;
                        gameObjects[i].Velocity += mv + new Vector3(0, -0.2f, 0);

                    }
                    //上昇
                    if (gameObjects[i].action_timer > 10 && gameObjects[i].action_timer < 240)
                    {
                        if (gameObjects[i].action_timer < 180)
                        {
                            if (gameObjects[i].Velocity.Y < 0.2f)
                            {
                                // Below 0.2, Y velocity grows by a fixed 0.01 per update. From 0.2
                                // up to 0.7 it grows by 3% per update, so 0.2 reaches 0.7 in about
                                // 43 updates.
                                gameObjects[i].Velocity.Y += 0.01f;
                            }
                            else if (gameObjects[i].Velocity.Y < 0.7f)
                            {
                                gameObjects[i].Velocity.Y *= 1.03f;
                            }

                        }
                        else
                        {
                            if (gameObjects[i].Velocity.Y < 1.5f)
                            {
                                // Between timers 180 and 239, Y velocity grows by 1% per update
                                // while it is below 1.5.
                                gameObjects[i].Velocity.Y *= 1.01f;
                            }
                        }

                        // During the climb, X velocity decays by 0.2% per update.
                        gameObjects[i].Velocity.X *= 0.998f;
                    }
                    //追尾
                    if (gameObjects[i].action_timer > 20 && gameObjects[i].action_timer < 180)
                    {
                        // A target position with Y equal to 999 triggers a retarget: the shot
                        // takes a new ID from all_e.target.get_ID().
                        if (all_e.target.get_pos(gameObjects[i].target_id).Y == 999)
                        {
                            int tid = all_e.target.get_ID();
                            gameObjects[i].set_target(tid, all_e.target.get_pos(tid));
                        }
                        gameObjects[i].set_target_pos(all_e.target.get_pos(gameObjects[i].target_id));

                        for (int j = 0; j < 3; j++)
                        {
                            // all_e.homing is applied three times per update at rate 0.5, each
                            // call taking the move_roll returned by the previous one.
                            gameObjects[i].move_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].move_roll, gameObjects[i].target_pos, 0.5f);
                        }
                        
                    }

                    //エフェクト追加
                    if (gameObjects[i].action_timer > 30)
                    {
                        // After timer 30, each surviving shot adds one trail effect per update at
                        // its position.
                        effect.set_obj(40, gameObjects[i].Position, 1, 0, new Vector4(0.5f, 0f, 0.1f, 1));
                    }
                    i++;
                }
                else
                {
                    //衝突エフェクト追加
                    if(gameObjects[i].HP<0||gameObjects[i].LifeTime<=0)
                    {
                        set_bom(i, 1);
                        all_e.se.play_se_bom(3);
                    }

                    // i is not advanced here, because void_obj moves the last live shot into slot
                    // i and that shot still needs processing this pass.
                    void_obj(i);
                }

            }
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        //オブジェクトを一つ消す。gameObjectCountを一つ減らす
        private void void_obj(int i)
        {
            jiki_shot_03_obj temp = gameObjects[i];
            // Swap-remove without keeping order. With 5 live shots and i = 1, slot 1 receives the
            // old slot 4 and the count drops to 4.
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = temp;
        }

        private void set_bom(int i, int type=0)
        {
            // Only type 1 produces effects. The default type 0 does nothing, which is what
            // hit_check_damage passes.
            if (type == 1)
            {
                Vector4 s_col = gameObjects[i].color;
                s_col.W = 1;
                // The attack burst always gets white (Vector4.One). The two effects below get the
                // shot's colour with alpha forced to 1.
                all_e.atk_bom.set_obj(gameObjects[i].Position, 30, 12, -0.2f, 15, Vector4.One, 0);

                all_e.bom_ef.set_obj_3(gameObjects[i].Position, 4, 1.1f, 3, 1.8f, s_col);

                all_e.bom_ef_3.set_obj(gameObjects[i].Position, 60, 8, -0.2f, s_col);


                float k = 2.0f;
                // The two light rays are k = 2 evenly spaced Z angles, 180° apart, starting from a
                // random c in [0, 180).
                float c = (float)rnd.NextDouble() * 180f;

                for (float a = 0; a < k; a++)
                {
                    // s ranges from 7.5 up to 11.25. For example, s = 10 gives -0.5 for the -s *
                    // 0.05 argument.
                    float s = ((float)3.0f + (float)rnd.NextDouble() * 1.5f) * 2.5f;
                    all_e.light_01.set_obj(gameObjects[i].Position, 15f, new Vector3(0f, 0.35f, 0f), new Vector3(0f, 0f, 360.0f / k * a + c), Vector3.Zero, s, -s * 0.05f, s_col);
                }
            }
        }

        //弾の当たり判定敵用
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            if (gameObjectCount == 0) return (0);

            float damage = 0;

            for (int j = 0; j < gameObjectCount; j++)
            {
                float PZ = P.Z - gameObjects[j].Position.Z;
                // Cheap Z prefilter before the planar test. It compares squared Z distance to the
                // shot's hit range plus the square of the enemy radius H.X.
                if (PZ * PZ <= gameObjects[j].get_hit_range() + H.X * H.X)
                {
                    Vector3 K = gameObjects[j].Position - P;
                    Vector2 C = new Vector2(K.X, K.Y);
                    // Planar test on X and Y, with a strict less-than. For a hit range of 4 and
                    // H.X = 3, the threshold is 13, so an XY offset of (3, 2) (squared length 13)
                    // misses.
                    if (C.LengthSquared() < gameObjects[j].get_hit_range() + H.X * H.X)
                    {
                        set_bom(j);

                        // Damage from every overlapping shot is summed, so one call can report
                        // several hits.
                        damage = damage + gameObjects[j].get_damage();

                        // When get_hit_type(0, H.W) returns 1, each hit costs the shot ten times D
                        // HP instead of D. Shots are not removed here; the next Update decides.
                        float hit_type = all_e.get_hit_type(0, H.W);
                        if (hit_type == 1)
                        {//胴体と同じオブジェの色だったら
                            gameObjects[j].add_HP(-(D*10));
                        }
                        else
                        {
                            gameObjects[j].add_HP(-(D));
                        }
                    }
                }
            }

            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

            // A total of zero or less is reported as 0.
            if (damage > 0)
            {
                return (damage);//hit
            }
            else
            {
                return (0);
            }
        }

        public int get_max()
        {
            return (gameObjectCount);
        }

        public Vector3 get_pos(int i)
        {
            Vector3 P = Vector3.Zero;
            // Indices above gameObjectCount return Vector3.Zero instead of reading the array.
            if (i <= gameObjectCount)
            {
                P = gameObjects[i].Position;
            }

            return (P);
        }

        public Vector4 get_hit_size(int i)
        {
            if (i <= gameObjectCount)
            {
                return (gameObjects[i].get_hit_size());
            }
            else
            {
                return (Vector4.Zero);
            }
        }

        public float get_damage(int i)
        {
            if (i <= gameObjectCount)
            {
                return (gameObjects[i].get_damage());
            }
            else
            {
                return (0);
            }
        }

        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                // Lowers the shot's HP by D. If the shot's Update returns false with HP below
                // zero, it explodes when removed.
                gameObjects[i].add_HP(-D);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1) return;

            DrawGameObjects();

        }

        private void DrawGameObjects()
        {
            DrawGameObjectsWithShaderInstancing(1.0f);
        }

        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // 一度に処理できるインスタンス数を超えていたら、配列を新たに作る
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }

                Effect effect = part.Effect;
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());
                for (int i = 0; i < gameObjectCount; )
                {
                    int instanceCount = Math.Min(gameObjectCount - i, part.MaxInstances);

                    for (int j = 0; j < instanceCount; )
                    {
                        // シェーダに情報を渡す
                        instanceParam0[j].X = gameObjects[i].Position.X;
                        instanceParam0[j].Y = gameObjects[i].Position.Y;
                        instanceParam0[j].Z = gameObjects[i].Position.Z;
                        instanceParam0[j].W = gameObjects[i].Scale * scl;
                        instanceParam1[j].X = gameObjects[i].RotateAxis.X;
                        instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
                        instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
                        instanceParam1[j].W = gameObjects[i].Rotation;
                        // Every shot is drawn with the fixed colour (1.5, 1.5, 1.5, 1), not its
                        // own color field.
                        instanceParam2[j].X = 1.5f;
                        instanceParam2[j].Y = 1.5f;
                        instanceParam2[j].Z = 1.5f;
                        instanceParam2[j].W = 1f;
                        j++;
                        i++;
                    }
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    effect.CommitChanges();
                    // Batches are capped at part.MaxInstances. For example, 100 shots with a limit
                    // of 40 draw as 40, 40 and 20.
                    part.Draw(instanceCount);
                }
                part.End();
            }
        }


        /// <summary>
        /// Always returns 0 here. Derived classes may override it.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)//敵にあたる判定
        {
            return (0);
        }
    }

}
