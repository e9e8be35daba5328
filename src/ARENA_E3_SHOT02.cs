/*
 * Runs a pool of enemy pods that launch from a spawn point, settle near a target, fire bursts
 * through an owned ARENA_E3_SHOT02_SHOT, and finally home on jiki_pos. The owner feeds aim points
 * through set_target_pos and set_jiki_pos and spawns pods with set_obj. UpdateGameObjects moves
 * each live pod through phases timed by its action_timer and swap-removes pods whose Update fails,
 * so slots 0 to gameObjectCount - 1 always hold the live ones. The trail effect and bullet
 * components are created and registered here and disposed together. Drawing packs pod transforms
 * into shader-instancing parameter arrays.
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
    class ARENA_E3_SHOT02 : Shot_base_enemy
    {

        /// <summary>
        /// set_obj stops adding pods once gameObjectCount reaches targetObjectCount, which starts
        /// at this value. MAX only sizes the backing array.
        /// </summary>
        public const int InitialGameObjectCount = 100;
        protected const int MAX = 110;
        private EYE_STATE eye;
        Game this_game;
        private A02_shot_02_obj[] gameObjects; //モデル描画用
        /// <summary>
        /// Slots 0 to gameObjectCount - 1 are live. The slots beyond them keep removed pods as
        /// storage that set_obj reuses.
        /// </summary>
        private int gameObjectCount;
        private System.Random rnd;

        Model mod;
        InstancedModel instancedModel;
        jiki_shot_01_effect_enemy effect;

        /// <summary>
        /// Set through set_limit_timer. A pod destroyed while this is zero or more drops an item
        /// and adds score; otherwise it only explodes.
        /// </summary>
        float limit_timer;
        ARENA_E3_SHOT02_SHOT shot;

        int targetObjectCount = InitialGameObjectCount;
        /// <summary>
        /// These start sized for 50 instances. DrawGameObjectsWithShaderInstancing replaces all
        /// three arrays when a model part allows more.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];	// pos+scl
        Vector4[] instanceParam1 = new Vector4[50];	// rotAxis+rot
        Vector4[] instanceParam2 = new Vector4[50];

        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        /// <summary>
        /// target_pos steers launch, homing and firing. jiki_pos is where pods charge in their last
        /// phase. The owner must refresh both before updates for the aim to be current.
        /// </summary>
        private Vector3 target_pos = Vector3.Zero;
        private Vector3 jiki_pos = Vector3.Zero;

        public ARENA_E3_SHOT02(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new System.Random(Random_Seed);
            // Both child components join the game's component list, so they update and draw on
            // their own. Dispose releases both before the base.
            effect = new jiki_shot_01_effect_enemy(game, E, AL, Random_Seed);
            game.Components.Add(effect);

            shot = new ARENA_E3_SHOT02_SHOT(game, E, AL, Random_Seed);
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
            mod = this_game.Content.Load<Model>("MODEL/jiki/jiki_pod_06_shot");
            instancedModel =
               this_game.Content.Load<InstancedModel>("MODEL/jiki/jiki_pod_06_shot_in");
            // Shader instancing is selected, so pod transforms reach the GPU through the
            // ShaderInstanceParams arrays filled while drawing.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            // Pod storage exists only after LoadContent, so set_obj must not run before content
            // has loaded.
            gameObjects = new A02_shot_02_obj[MAX];
            gameObjectCount = 0;
        }

        public void set_obj(Vector3 P, Vector3 R)
        {
            // Pods live in the Z = 0 plane, so the spawn point is flattened whatever depth the
            // caller passes.
            P.Z = 0;

            if (gameObjectCount < targetObjectCount)
            {
                // rnd.Next(-1, 2) yields -1, 0 or 1, so the starting sideways value is -0.2, 0 or
                // 0.2. RS.Y below is a random value between -7.5 and 7.5.
                Vector3 V = new Vector3(rnd.Next(-1, 2) * 0.2f, 0, 0);
                Vector4 M = new Vector4(R.X + 90, R.Y, R.Z, 0);
                Vector3 RS = Vector3.Zero;
                RS.Y = ((float)rnd.NextDouble() - 0.5f) * 15;
                
                Vector4 c = new Vector4(1.5f, 0.5f, 0.1f, 1.0f);
                c.W = 1;

                // The new pod takes the next free slot. The lines after the increment reach it as
                // gameObjectCount - 1.
                gameObjects[gameObjectCount++].set_obj(P, 1200, 3.5f, 0, V, M, RS, c, rnd.Next(-10, 10));
                float hp = 1000;
                // Hard mode, where get_hard() returns 1, doubles HP from 1000 to 2000. HP also
                // bounds how many times a pod can repeat its firing cycle, because each restart
                // costs one point.
                if (all_e.get_hard() == 1)
                    hp = 2000;
                gameObjects[gameObjectCount - 1].set_HP(hp);
                gameObjects[gameObjectCount - 1].set_damage(1);
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(1.5f, 0, 0, 10550.5f));
                // The target id and the current target_pos are captured at spawn. The launch phase
                // overwrites the pod's own target position every tick.
                int id =all_e.target.get_ID();
                gameObjects[gameObjectCount - 1].set_target(id, target_pos);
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

        protected override void UpdateGameObjects(float dt)
        {
            
            for (int i = 0; i < gameObjectCount; i++)
            {
                // Update receives 5 and the camera state. A false result sends the pod to the
                // death branch, which always removes it.
                if (gameObjects[i].Update(5, eye))
                {
                    float a = 30; //出撃から敵に向かって移動する時間
                    float b = a + 40; //狙い定め　向かう時間
                    float c = b + 110;//射撃時間
                    

                    // The phase bounds are strict: launch is (0, 30), homing is (30, 70), firing
                    // is (70, 180) and return is above 180. A timer sitting exactly on a bound
                    // runs no phase that tick.
                    if (gameObjects[i].action_timer > 0 && gameObjects[i].action_timer < a)
                    {
                        // During launch the pod drifts 0.125 units per tick along +Y, rotated by
                        // its move_roll.Z heading.
                        Vector3 MOVE_R = new Vector3(0, 0.125f, 0);
                        MOVE_R = Vector3.Transform(MOVE_R, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));
                        gameObjects[i].Position += MOVE_R;

                        // The aim point is re-rolled every launch tick as target_pos plus an
                        // offset of length 7 to 9 at a random angle, spreading pods around the
                        // target. The last roll before the timer passes 30 is the one kept.
                        Vector3 p = target_pos;
                        Vector3 R = new Vector3(0, 7, 0);
                        R.Y += (rnd.Next(0, 3));
                        R = Vector3.Transform(R, Matrix.CreateRotationZ(MathHelper.ToRadians(rnd.Next(-180, 180))));
                        gameObjects[i].set_target_pos(p + R);
                    }
                    if (gameObjects[i].action_timer > a && gameObjects[i].action_timer < b)
                    {
                        
                        // Each homing tick shrinks RotateAxis.X by 10 percent, easing the spawn
                        // tilt toward zero.
                        gameObjects[i].RotateAxis.X *= 0.9f;
                       
                        // Ten calls to all_e.homing with step 2.0 per tick turn the heading hard
                        // toward target_pos.
                        for (int j = 0; j < 10; j++)
                        {
                            gameObjects[i].move_roll =
                                all_e.homing(gameObjects[i].Position, gameObjects[i].move_roll, target_pos, 2.0f);
                        }                        

                        Vector3 move_r = gameObjects[i].Velocity;
                        move_r = Vector3.Transform(move_r, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));
                        // target_vect points from the aim point to the pod, so subtracting 0.3 of
                        // it pulls the pod 0.3 units toward the aim point on top of its rotated
                        // velocity. That velocity decays by 1 percent per tick.
                        Vector3 target_vect = gameObjects[i].Position - gameObjects[i].target_pos;
                        target_vect.Normalize();
                        gameObjects[i].Position += (move_r - target_vect * 0.3f);
                        gameObjects[i].Velocity = gameObjects[i].Velocity * 0.99f;

                        Vector3 LNG = (gameObjects[i].Position - gameObjects[i].target_pos);
                        // Coming within 1 unit of the aim point ends homing early by jumping
                        // action_timer to b.
                        if (LNG.Length() < 1)
                            gameObjects[i].action_timer = b;
                        
                    }
                    if (gameObjects[i].action_timer > b && gameObjects[i].action_timer < c)
                    {
                        // While firing, the aim point snaps back to the live target_pos, and a
                        // single weak homing call at 0.2 keeps the heading tracking it.
                        gameObjects[i].set_target_pos(target_pos);
                        for (int j = 0; j < 1; j++)
                        {
                            gameObjects[i].move_roll =
                                all_e.homing(gameObjects[i].Position, gameObjects[i].move_roll, gameObjects[i].target_pos, 0.2f);
                        }

                        // Bullets start only after 30 ticks of firing and only on even
                        // action_timer values. Each leaves along the pod's heading with speed 2
                        // and scale argument 4.
                        if (gameObjects[i].action_timer > (b + 30) )
                        {
                            if (gameObjects[i].action_timer % 2 == 0)
                                shot.set_obj(gameObjects[i].Position, new Vector3(0, 0, gameObjects[i].move_roll.Z), 2, 4);
                        }

                        // The pod creeps 0.1 units per tick opposite its launch direction while
                        // shooting.
                        Vector3 move_r = new Vector3(0, -0.1f, 0);
                        move_r = Vector3.Transform(move_r, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));
                        gameObjects[i].Position += move_r;
                        
                    }
                    if (gameObjects[i].action_timer > c)
                    {
                        // At exactly c + 1 a pod with HP left pays 1 HP, gets a new drift of -0.4
                        // to 0.4 on X and 0.4 on Y, and restarts at a = 30. A pod at 1000 HP can
                        // repeat the cycle up to 1000 times.
                        if (gameObjects[i].action_timer == c + 1)
                        {
                            if (gameObjects[i].HP > 0)
                            {
                                gameObjects[i].HP -= 1;
                                gameObjects[i].Velocity = new Vector3(rnd.Next(-2, 3) * 0.2f, 0.4f, 0);
                                gameObjects[i].action_timer = a;
                            }
                        }
                        else
                        {
                            // A pod whose HP ran out at c + 1 keeps its timer going and heads for
                            // jiki_pos. The pull ramps from 0 to 2 units per tick over 100 ticks;
                            // at t = 50 it moves 1 unit.
                            float t = (gameObjects[i].action_timer - c);
                            if (t > 100)
                                t = 100;
                            Vector3 r = gameObjects[i].Position - jiki_pos;
                            r.Normalize();
                            gameObjects[i].Position -= (r * (t / 100) * 2);
                            // Reaching within 2.1 units of jiki_pos sets HP to -999. The death
                            // branch reads that as reaching jiki_pos rather than as a kill.
                            if((gameObjects[i].Position - jiki_pos).Length() < 2.1f)
                                gameObjects[i].HP = -999;
                        }
                    }

                    //エフェクト
                    if (gameObjects[i].action_timer >= 5)
                    {
                        // Trail particles appear one unit opposite the launch direction, rotated
                        // by the heading, once action_timer reaches 5.
                        Vector3 move_r = new Vector3(0, -1, 0);
                        move_r = Vector3.Transform(move_r, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));
                        effect.set_obj(25, gameObjects[i].Position + move_r, 1.2f, 0.05f, new Vector4(1.5f, 0.5f, 0.25f, 1.0f));
                    }

                }
                else
                {
                    //死亡処理
                    if (gameObjects[i].HP < 0 || gameObjects[i].LifeTime <= 0)
                    {
                        if (gameObjects[i].HP == -999)//自機命中処理
                            set_bom(i, 0);
                        else
                        {
                            // Items and 20 score points are awarded only while limit_timer is zero
                            // or more. The large burst and the sound play either way.
                            if (limit_timer >= 0)
                            {
                                all_e.item.set_obj(gameObjects[i].Position, 30, gameObjects[i].color * 2.5f, 0.8f * gameObjects[i].Scale, 0.6f, 120);
                                all_e.add_score(20);
                            }
                            set_bom(i, 1);
                            all_e.se.play_se_bom(3);
                        }

                        
                    }
                    // A pod that fails Update with HP at or above zero and LifeTime left is
                    // removed with no effect at all.
                    void_obj(i);
                }
            }
            // Trims the live count if targetObjectCount has been lowered below it.
            if (targetObjectCount < gameObjectCount)
                gameObjectCount = targetObjectCount;
        }

        /// <summary>
        /// Removes pod i in constant time by swapping it with the last live pod and shrinking the
        /// count. The pod moved into slot i is next updated on the following frame.
        /// </summary>
        private void void_obj(int i)
        {
            A02_shot_02_obj w = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = w;
        }

        //固定砲台アサルトモード用
        public void void_shot()
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                // Sets HP to -1 on every live pod. The death branch then treats each as destroyed
                // once its Update reports it gone.
                gameObjects[i].HP = -1;
            }
        }

        
        /// <summary>
        /// Returns the live pod farthest from P, keeping the first one on ties. Returns
        /// Vector3.Zero when no pods are live.
        /// </summary>
        public Vector3 get_F_pos(Vector3 P)
        {
            Vector3 ret = Vector3.Zero;
            float vect_len = 0;

            for (int i = 0; i < gameObjectCount; i++)
            {
                if ((P - gameObjects[i].Position).Length() > vect_len)
                {
                    vect_len = (P - gameObjects[i].Position).Length();
                    ret = gameObjects[i].Position;
                }
            }

            return ret;
        }

        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
        }
        
        private void set_bom(int i, int type)
        {
            // Type 1 is the kill burst: a ring of four light streaks 90 degrees apart from a
            // random start angle, at speeds from 3.6 to 5.4. Any other type gives the small burst
            // used on reaching jiki_pos.
            if (type == 1)
            {
                Vector4 col = gameObjects[i].color;
                col.W = 1;
                all_e.bom_ef_2.set_obj_3(gameObjects[i].Position, 8, 1.1f, 3, 1.8f, col);

                float LNG = 4.0f; float start_roll = (float)rnd.NextDouble() * 180;
                for (float u = 0; u < LNG; u++)
                {
                    float speed = (3 + (((float)rnd.NextDouble() * 1.5f))) * 1.2f;
                    all_e.light_01.set_obj(gameObjects[i].Position, 15, new Vector3(0, 0.35f, 0),
                        new Vector3(0, 0, (360 / LNG) * u + start_roll), Vector3.Zero, speed, -speed * 0.05f, col);
                }
            }
            else
            {
                Vector4 col = gameObjects[i].color;
                col.W = 0.5f;
                all_e.bom_ef.set_obj(gameObjects[i].Position, 2, 0, col);
            }
            
        }

        /// <summary>
        /// The pods themselves add nothing here. The result is only the bullet component's contact
        /// or sword damage for P with hit size H.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            float damage = 0;
            damage += shot.hit_check_damage_sord(P, H, D);
            return damage;
        }

        /// <summary>
        /// Returns the live pod count, which callers use as the index bound for get_pos,
        /// get_hit_size, get_damage and set_damage.
        /// </summary>
        public int get_max()
        {
            return gameObjectCount;
        }

        public Vector3 get_pos(int i)
        {
            Vector3 ret = Vector3.Zero;
            if (i <= gameObjectCount)
                ret = gameObjects[i].Position;
            return ret;
        }

        public Vector4 get_hit_size(int i)
        {
            if (i <= gameObjectCount)
                return gameObjects[i].get_hit_size();
            return Vector4.Zero;
        }

        public float get_damage(int i)
        {
            if (i <= gameObjectCount)
                return gameObjects[i].get_damage();
            return 0;
        }

        /// <summary>
        /// Damage is applied as a negative add_HP, so a pod pushed below zero HP takes the death
        /// branch once its Update fails.
        /// </summary>
        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
                gameObjects[i].add_HP(-D);
        }

        /// <summary>
        /// Nothing is drawn when no pods are live. Otherwise pods draw additively with
        /// DestinationBlend One, and the blend is reset to InverseSourceAlpha afterwards.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // skip raster graphics calculate
            if (gameObjectCount < 1)
            {
                return;
            }
                base.GraphicsDevice.RenderState.DestinationBlend = Blend.One;

            DrawGameObjects();
            base.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        private void DrawGameObjects()
        {
            DrawGameObjectsWithShaderInstancing(1);
        }

        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // ensure instance parameter arrays are large enough for this ModelPart
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }

                Effect effect = part.Effect;

                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                // loop over gameObjects, rendering in batches of ModelPart.MaxInstances
                for (int iObj = 0; iObj < gameObjectCount; )
                {
                    // Each batch takes at most part.MaxInstances pods. With 100 pods and a limit
                    // of 50, the loop issues two draws of 50.
                    int instanceCount = Math.Min(gameObjectCount - iObj, part.MaxInstances);

                    for (int i = 0; i < instanceCount; ++i)
                    {
                        instanceParam0[i].X = gameObjects[iObj].Position.X;
                        instanceParam0[i].Y = gameObjects[iObj].Position.Y;
                        instanceParam0[i].Z = gameObjects[iObj].Position.Z;
                        // W carries the scale times scl, which is 1 from DrawGameObjects. Params2
                        // is filled with 1s for every instance.
                        instanceParam0[i].W = gameObjects[iObj].Scale * scl;
                        instanceParam1[i].X = gameObjects[iObj].RotateAxis.X;
                        instanceParam1[i].Y = gameObjects[iObj].RotateAxis.Y;
                        instanceParam1[i].Z = gameObjects[iObj].RotateAxis.Z;
                        instanceParam1[i].W = gameObjects[iObj].Rotation;
                        instanceParam2[i].X = 1;
                        instanceParam2[i].Y = 1;
                        instanceParam2[i].Z = 1;
                        instanceParam2[i].W = 1;
                       

                        ++iObj;
                    }

                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    effect.CommitChanges();

                    part.Draw(instanceCount);
                }
                part.End();
            }
        }

        /// <summary>
        /// Pods report no hit through this method; collisions go through hit_check_damage and the
        /// per-index accessors.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }
    }
}
