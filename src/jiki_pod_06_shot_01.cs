/*
 * Keeps a pool of up to 100 homing projectiles and draws them with shader instancing. set_obj adds
 * one object. Each Update, UpdateGameObjects moves every live object through phases keyed on its
 * action_timer: drifting while picking a waypoint near its target, homing on that waypoint,
 * tracking the target while firing jiki_pod_06_shot_02 shots, then flying back to jiki_pos, where
 * item_cost is called with -100. When Update reports that an object has ended, it is swapped past
 * gameObjectCount and may trigger explosion effects through All_effect. The constructor creates
 * and registers the trail effect and secondary shot components, and LoadContent must run before
 * set_obj because LoadContent allocates the pool.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using InstancePipeline;

namespace jalvaNex
{
    class jiki_pod_06_shot_01 : DrawableGameComponent
    {
        /// <summary>
        /// Limit on live objects through targetObjectCount. The array has MAX (110) slots, so
        /// set_obj never fills the slots past 100.
        /// </summary>
        public const int InitialGameObjectCount = 100;
        protected const int MAX = 110;

        /// <summary>
        /// Current game objects list
        /// </summary>
        private A02_shot_02_obj[] gameObjects;
        /// <summary>
        /// Live objects occupy indices 0 to gameObjectCount - 1. Removed ones are swapped to just
        /// past this boundary.
        /// </summary>
        private int gameObjectCount;
        private int targetObjectCount = InitialGameObjectCount;

        //(Instanceの個数分)配列を作る
        private Vector4[] instanceParam0 = new Vector4[50];
        private Vector4[] instanceParam1 = new Vector4[50];
        private Vector4[] instanceParam2 = new Vector4[50];

        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];
        private Vector3 target_pos = Vector3.Zero;
        /// <summary>
        /// The point objects return to in their last phase. The owner sets it every frame through
        /// set_jiki_pos.
        /// </summary>
        private Vector3 jiki_pos = Vector3.Zero;
        private EYE_STATE eye;
        private Game this_game;
        private System.Random rnd;
        private Model mod;
        private InstancedModel instancedModel;
        private All_effect all_e;
        private jiki_shot_01_effect effect;
        private float limit_timer;
        /// <summary>
        /// Secondary shot pool fired from objects in phase 3. Its hit results are the only thing
        /// hit_check_damage returns.
        /// </summary>
        private jiki_pod_06_shot_02 shot;

        public jiki_pod_06_shot_01(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new System.Random(Random_Seed);
            // Both child components are added to Game.Components so the framework updates and
            // draws them, and both are disposed together with this pool.
            effect = new jiki_shot_01_effect(game, E, AL, Random_Seed);
            this.Game.Components.Add(effect);
            shot = new jiki_pod_06_shot_02(game, E, AL, Random_Seed);
            this.Game.Components.Add(shot);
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

            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/jiki_pod_06_shot_in");
            instancedModel.SetInstancingTechnique(InstancePipeline.InstancingTechnique.ShaderInstancing, null);//シェーダインスタンシングを使用

            // The pool array is only allocated here, so set_obj must not run before LoadContent.
            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            gameObjects = new A02_shot_02_obj[MAX];
            gameObjectCount = 0;
        }

        public void set_obj(Vector3 P, Vector3 R)
        {
            // Spawns are flattened onto the Z = 0 plane.
            P.Z = 0;

            // When 100 objects are already live, the request is dropped without notice.
            if (gameObjectCount < targetObjectCount)
            {
                // The initial sideways velocity is -0.5, 0 or 0.5, because Next's upper bound is
                // exclusive.
                Vector3 move = new Vector3(this.rnd.Next(-1, 2) * 0.5f, 0f, 0f);
                // The X rotation is offset by 90 degrees. Phase 2 later shrinks RotateAxis.X by
                // 10% per frame.
                Vector4 RotateAxis = new Vector4(R.X + 90, R.Y, R.Z, 0);

                Vector3 RV = Vector3.Zero;

                // RV.Y is uniform in [-7.5, 7.5).
                RV.Y = ((float)this.rnd.NextDouble() - 0.5f) * 15f;

                Vector4 color = new Vector4(0.2f, 1.5f, 1.5f, 1f);
                color.W = 1f;
                // The last argument is an integer from -10 to 9.
                gameObjects[gameObjectCount++].set_obj(P, 1200f, 3.5f, 0.0f, move, RotateAxis, RV, color, this.rnd.Next(-10, 10));
                // HP starts at 1, which allows exactly one repeated attack cycle at the end of
                // phase 3 before the object flies back.
                gameObjects[gameObjectCount - 1].set_HP(1);
                gameObjects[gameObjectCount - 1].set_damage(1);
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(0.2f, 0, 0, 10550.5f));

                // The initial target is whatever all_e.target.get_ID returns at spawn time.
                int target_num = all_e.target.get_ID();
                gameObjects[gameObjectCount - 1].set_target(target_num, all_e.target.get_pos(target_num));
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

        private void UpdateGameObjects()
        {
            // i advances only for objects that stay alive. A removed object is replaced by the
            // last live one through void_obj, and that object is processed at the same i.
            for (int i = 0; i < gameObjectCount; )
            {
                if (gameObjects[i].Update(5f, eye))
                {
                    // Phase bounds are 0 to 30 waypoint pick, 30 to 70 homing, 70 to 180 tracking
                    // and firing, and above 180 return. The checks are strict inequalities, so at
                    // exactly 30, 70 or 180 none of the first three phase blocks runs.
                    float time_1 = 30;
                    float time_2 = time_1 + 40;
                    float time_3 = time_2 + 110;

                    if (gameObjects[i].action_timer > 0 && gameObjects[i].action_timer < time_1)
                    {
                        // Drifts 0.2 units per frame along the heading, which is local +Y rotated
                        // by move_roll.Z.
                        Vector3 move_tmp6 = new Vector3(0, 0.2f, 0);
                        move_tmp6 = Vector3.Transform(move_tmp6, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));
                        gameObjects[i].Position += move_tmp6;

                        Vector3 target_p = all_e.target.get_pos(gameObjects[i].target_id);

                        // A Y of 999 from get_pos is treated as a lost target, and a new target ID
                        // is fetched.
                        if (target_p.Y == 999)
                        {
                            int target_num = all_e.target.get_ID();
                            gameObjects[i].set_target(target_num, all_e.target.get_pos(target_num));
                        }

                        // The waypoint is a point 7, 8 or 9 units from the target at a random
                        // angle from -180 to 179 degrees. It is rerolled every frame of this
                        // phase, so the last roll before 30 is the one phase 2 homes on.
                        Vector3 target_tmp = new Vector3(0, 7, 0);

                        target_tmp.Y += rnd.Next(0, 3);

                        target_tmp = Vector3.Transform(target_tmp, Matrix.CreateRotationZ(MathHelper.ToRadians(rnd.Next(-180, 180))));
                        gameObjects[i].set_target_pos(all_e.target.get_pos(gameObjects[i].target_id) + target_tmp);
                    }

                    if (gameObjects[i].action_timer > time_1 && gameObjects[i].action_timer < time_2)
                    {
                        // The extra tilt from spawn decays 10% per frame; for example, 90 becomes
                        // about 1.5 after 39 updates.
                        gameObjects[i].RotateAxis.X *= 0.9f;

                        // Ten calls to all_e.homing per frame compound its adjustment of move_roll
                        // toward target_pos, compared with one call using 1.2 in phase 3.
                        for (int r = 0; r < 10; r++)
                        {
                            gameObjects[i].move_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].move_roll, gameObjects[i].target_pos, 2);
                        }

                        Vector3 move_tmp = gameObjects[i].Velocity;
                        move_tmp = Vector3.Transform(move_tmp, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));

                        // This is position minus waypoint, normalized, so subtracting 0.3 times it
                        // pulls the object 0.3 units per frame straight toward the waypoint, on
                        // top of its rotated velocity.
                        Vector3 target_tmp = gameObjects[i].Position - gameObjects[i].target_pos;
                        target_tmp.Normalize();

                        gameObjects[i].Position += move_tmp - target_tmp * 0.3f;
                        // Velocity loses 1% per frame.
                        gameObjects[i].Velocity *= 0.99f;

                        Vector3 len_target = gameObjects[i].Position - gameObjects[i].target_pos;
                        if (len_target.Length() < 1)
                        {
                            // Within 1 unit of the waypoint the timer jumps to 70, ending phase 2.
                            // Phase 3 begins once the timer exceeds 70.
                            gameObjects[i].action_timer = time_2;
                        }
                    }
                    if (gameObjects[i].action_timer > time_2 && gameObjects[i].action_timer < time_3)
                    {
                        Vector3 target_p = all_e.target.get_pos(gameObjects[i].target_id);

                        if (target_p.Y == 999)
                        {
                            int target_num = all_e.target.get_ID();
                            gameObjects[i].set_target(target_num, all_e.target.get_pos(target_num));
                        }

                        // In this phase target_pos is the target itself, with no offset, refreshed
                        // every frame.
                        gameObjects[i].set_target_pos(all_e.target.get_pos(gameObjects[i].target_id));

                        for (int r = 0; r < 1; r++)
                        {
                            gameObjects[i].move_roll = all_e.homing(gameObjects[i].Position, gameObjects[i].move_roll, gameObjects[i].target_pos, 1.2f);
                        }


                        // Shots are fired only on even timer values above 100 and below 180.
                        if (gameObjects[i].action_timer > time_2 + 30 && gameObjects[i].action_timer % 2 == 0)
                        {
                            shot.set_obj(gameObjects[i].Position, new Vector3(0, 0, gameObjects[i].move_roll.Z), 2, 4);
                        }

                        // Backs off 0.1 units per frame against its heading while firing.
                        Vector3 move_tmp = new Vector3(0, -0.1f, 0);
                        move_tmp = Vector3.Transform(move_tmp, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));
                        gameObjects[i].Position += move_tmp;
                    }
                    if (gameObjects[i].action_timer > time_3)
                    {
                        // At exactly 181 an object with HP left spends one HP and restarts at
                        // time_1 with a sideways speed of -0.5 to 0.5 in steps of 0.25. With HP at
                        // 0, nothing happens on that frame.
                        if (gameObjects[i].action_timer == (time_3 + 1))
                        {
                            if (gameObjects[i].HP > 0)
                            {
                                gameObjects[i].HP -= 1;//粘着の個数だけ削って終わり
                                gameObjects[i].Velocity = new Vector3(rnd.Next(-2, 3) * 0.25f, 0, 0);
                                // Phase 1 needs a timer below 30, so from this value its waypoint
                                // reroll is skipped and target_pos keeps the target position set
                                // in phase 3.
                                gameObjects[i].action_timer = time_1;//もう一回動かして攻撃
                            }
                        }
                        else
                        {
                            // Return speed grows with time past 180 up to a cap. At 230 it is 50 /
                            // 100 * 2 = 1 unit per frame, and from 280 on it is 2.
                            float spd_tmp6 = gameObjects[i].action_timer - time_3;
                            if (spd_tmp6 > 100)
                            {
                                spd_tmp6 = 100;
                            }
                            Vector3 target_tmp = gameObjects[i].Position - jiki_pos;
                            target_tmp.Normalize();
                            gameObjects[i].Position += -target_tmp * spd_tmp6 / 100 * 2;

                            Vector3 hit_check = gameObjects[i].Position - jiki_pos;
                            // Within 2.1 units of jiki_pos the object gets HP -999 and item_cost
                            // is called with -100. On removal, that -999 selects the type 0
                            // explosion without sound.
                            if (hit_check.Length() < 2.1f)
                            {
                                gameObjects[i].HP = -999;
                                all_e.item_cost( -100 );
                            }
                        }
                    }
                    // From 5 on, a trail particle is emitted every frame, one unit behind the
                    // object along its heading.
                    if (gameObjects[i].action_timer >= 5)
                    {
                        Vector3 effect_pos_tmp = new Vector3(0, -1, 0);
                        effect_pos_tmp = Vector3.Transform(effect_pos_tmp, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));

                        effect.set_obj(25, gameObjects[i].Position + effect_pos_tmp, 1.2f, 0.05f, new Vector4(1.5f, 0.5f, 0.25f, 1f));
                    }
                    i++;
                }
                else
                {
                    // Objects that Update reports as ended are always removed. An explosion is
                    // added only if HP is below zero or LifeTime has run out: HP -999 gets type 0,
                    // and any other value gets type 1 plus a sound.
                    if ((gameObjects[i].HP < 0) || (gameObjects[i].LifeTime <= 0))
                    {
                        if (gameObjects[i].HP == -999)
                        {
                            set_bom(i, 0);
                        }
                        else
                        {
                            set_bom(i, 1);
                            all_e.se.play_se_bom(3);
                        }
                    }

                    // Removal swaps this slot with the last live one, which is why i is not
                    // advanced here.
                    void_obj(i);
                }

            }


            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }
        /// <summary>
        /// Swaps slot i with the last live slot and shrinks the count. Removal therefore takes
        /// constant time but does not keep order, and the removed object stays in the array past
        /// the live range.
        /// </summary>
        private void void_obj(int i)
        {
            A02_shot_02_obj hit_tmp;
            hit_tmp = gameObjects[i];
            gameObjects[i] = gameObjects[(gameObjectCount = gameObjectCount - 1)];
            gameObjects[gameObjectCount] = hit_tmp;
        }
        /// <summary>
        /// Sets HP to -1 on every live object. Once Update reports them ended, the removal branch
        /// gives each one the type 1 explosion and sound.
        /// </summary>
        public void void_shot()
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                gameObjects[i].HP = -1;
            }
        }
        /// <summary>
        /// Returns the position of the live object farthest from P, or Vector3.Zero if there are
        /// none. On a tie the earlier index is kept because the comparison is strict.
        /// </summary>
        public Vector3 get_F_pos(Vector3 P)
        {
            Vector3 ret = Vector3.Zero;
            float len_f = 0;

            for (int i = 0; i < gameObjectCount; i++)
            {
                Vector3 len = P - gameObjects[i].Position;
                if (len.Length() > len_f)
                {
                    len_f = (P - gameObjects[i].Position).Length();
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
        /// Type 1 adds a bom_ef_2 burst plus four light_01 streaks 90 degrees apart, starting at a
        /// random angle from 0 to 180. Each streak gets s_tmp between 3.6 and 5.4 and -0.05 times
        /// s_tmp. Any other type adds a single bom_ef burst at half alpha.
        /// </summary>
        private void set_bom(int i, int type)
        {
            if (type == 1)
            {
                Vector4 color_tmp = gameObjects[i].color;
                color_tmp.W = 1;
                all_e.bom_ef_2.set_obj_3(gameObjects[i].Position, 8, 1.1f, 3, 1.8f, color_tmp);

                float c = 4;
                float r_t = (float)rnd.NextDouble() * 180;
                for (float j_t = 0; j_t < c; j_t++)
                {
                    float s_tmp = (3 + (float)rnd.NextDouble() * 1.5f) * 1.2f;
                    all_e.light_01.set_obj(gameObjects[i].Position, 15, new Vector3(0f, 0.35f, 0f), new Vector3(0f, 0f, (360 / c * j_t) + r_t), new Vector3(0f, 0f, 0f), s_tmp, -s_tmp * 0.05f, color_tmp);
                }
            }
            else
            {
                Vector4 color_tmp = gameObjects[i].color;
                color_tmp.W = 0.5f;
                all_e.bom_ef.set_obj(gameObjects[i].Position, 2, 0, color_tmp);
            }
        }

        /// <summary>
        /// Only the secondary pool's hit_check_damage_sord result is returned; the homing objects
        /// themselves are not tested here.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            float ret_f = 0;
            ret_f += shot.hit_check_damage_sord(P, H, D);

            return ret_f;
        }
        public int get_max()
        {
            return gameObjectCount;
        }
        /// <summary>
        /// Returns Vector3.Zero for any i greater than gameObjectCount.
        /// </summary>
        public Vector3 get_pos(int i)
        {
            Vector3 ret_V = Vector3.Zero;

            if (i <= gameObjectCount)
            {
                ret_V = gameObjects[i].Position;
            }

            return ret_V;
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
        /// <summary>
        /// Applies D as negative HP through add_HP. Indices above gameObjectCount are ignored.
        /// </summary>
        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                gameObjects[i].add_HP(-D);
            }
        }
        /// <summary>
        /// With no live objects nothing is drawn. Otherwise the destination blend is One, which is
        /// additive, while drawing, and is then set to InverseSourceAlpha.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1) return;

            this.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            DrawGameObjects();
            this.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

        }

        #region DrawGameObjects
        private void DrawGameObjects()
        {
            // A multiplier of 1 leaves each object's own Scale unchanged.
            DrawGameObjectsWithShaderInstancing(1f);

        }


        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            // For each model part, objects are sent in batches of at most part.MaxInstances; for
            // example, 100 live objects with MaxInstances 60 draw as 60 and then 40.
            // instancesDrawn indexes gameObjects, while i indexes the slot in the parameter
            // arrays.
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                //「各Instanceのパラメータを渡す配列」のサイズが足りない場合はサイズ拡張
                if (instanceParam0.Length < part.MaxInstances)
                {
                    // The three arrays grow together so that a full batch fits. They start with 50
                    // entries.
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }

                //エフェクトを取得
                var effect = part.Effect;

                //レンダリングの準備に入ることを知らせる
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                //描画したインスタンスの数
                int instancesDrawn = 0;

                //描画していないインスタンスの数が0になるまで繰り返す
                while (instancesDrawn < gameObjectCount)
                {
                    //インスタンスの描画数 = Min(残ってるインスタンスの数, 1パスで描画できるインスタンスの最大数)
                    int instanceCount = Math.Min(gameObjectCount - instancesDrawn, part.MaxInstances);

                    //インスタンスのパラメータをシェーダに渡すパラメーターの配列に登録する
                    for (int i = 0; i < instanceCount; i++)
                    {
                        // Parameter array 0 gets position in xyz and Scale times scl in w. Array 1
                        // gets RotateAxis and Rotation, and array 2 gets all ones. Slots past
                        // instanceCount keep values from an earlier batch, but only instanceCount
                        // instances are drawn.
                        instanceParam0[i].X = gameObjects[instancesDrawn].Position.X;
                        instanceParam0[i].Y = gameObjects[instancesDrawn].Position.Y;
                        instanceParam0[i].Z = gameObjects[instancesDrawn].Position.Z;
                        instanceParam0[i].W = gameObjects[instancesDrawn].Scale * scl;
                        instanceParam1[i].X = gameObjects[instancesDrawn].RotateAxis.X;
                        instanceParam1[i].Y = gameObjects[instancesDrawn].RotateAxis.Y;
                        instanceParam1[i].Z = gameObjects[instancesDrawn].RotateAxis.Z;
                        instanceParam1[i].W = gameObjects[instancesDrawn].Rotation;
                        instanceParam2[i].X = 1.0f;
                        instanceParam2[i].Y = 1.0f;
                        instanceParam2[i].Z = 1.0f;
                        instanceParam2[i].W = 1.0f;

                        instancesDrawn++;
                    }

                    //エフェクトの各パラメータに値をセットしてコミット
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);//被写体の姿勢を渡す

                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    effect.CommitChanges();

                    //バッチ単位で描画
                    part.Draw(instanceCount);
                }

                //レンダリングパスの終了を知らせる
                part.End();

            }
        }

        #endregion

        /// <summary>
        /// Always returns 0; this pool reports damage through hit_check_damage instead.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }


    }

}
