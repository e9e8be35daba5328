/*
 * Runs a pool of boss projectiles: it spawns them, moves and spins them each update, leaves trail
 * particles behind them, removes them when their own Update reports them finished, tests them
 * against a sword segment, and draws them in batches with shader instancing. Live shots fill
 * gameObjects from index 0 up to gameObjectCount, and removal swaps the last live shot into the
 * freed slot. Spawning and removal change this range, and hit checks, the getters and drawing read
 * it. LoadContent must run before set_obj, because it allocates the pool.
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
    class boss_01_shot_02 : Shot_base_enemy
    {
        /// <summary>
        /// Spawn cap. The array holds MAX = 510 slots, ten more than this, and set_obj stops adding
        /// once gameObjectCount reaches targetObjectCount.
        /// </summary>
        public const int InitialGameObjectCount = 500;
        protected const int MAX = InitialGameObjectCount + 10;

        EYE_STATE eye;
        Game this_game;

        boss_01_shot_02_obj[] gameObjects;
        int gameObjectCount = 0;
        int targetObjectCount = InitialGameObjectCount;


        Random rnd;

        Model mod;

        InstancedModel instancedModel;
        /// <summary>
        /// Starts with room for 50 instances per part and is reallocated in
        /// DrawGameObjectsWithShaderInstancing if a model part allows more.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        int ef_timer;
        enemy_02_shot_01_effect effect;


        float limit_timer;

        /// <summary>
        /// Creates its own trail effect component, with the same eye, effect hub and seed, and adds
        /// it to the game's Components so the game updates and draws it alongside this pool.
        /// </summary>
        public boss_01_shot_02(Game game, EYE_STATE E,All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;

            eye = E;
            all_e = AL;
            rnd = new Random(Random_Seed);

            effect = new enemy_02_shot_01_effect(game, E, AL, Random_Seed);
            this_game.Components.Add(effect);

            DrawOrder = 70;
        }

        protected override void Dispose(bool disposing)
        {

            // The trail effect is owned here, so it is disposed before the base class disposes.
            effect.Dispose();
            
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST1/e02s/enemy_02_shot");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST1/e02s/enemy_02_shot_in");
            // Selects shader instancing, which is the technique
            // DrawGameObjectsWithShaderInstancing feeds through its ShaderInstanceParams arrays.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            // Allocates the pool and resets the live count, so any shots that existed are dropped.
            gameObjects = new boss_01_shot_02_obj[MAX];
            gameObjectCount = 0;
        }

        /// <summary>
        /// Spawns one shot at P, with Z forced to 0, if the live count is under the cap. Speed is
        /// 0.45 + 0.05·d + 0.05·difficulty, multiplied by s. For example, with d = 1, difficulty 0
        /// and s = 1, the shot moves up at 0.5 per tick, has 30 HP and deals 0.9 damage.
        /// </summary>
        public void set_obj(int M,Vector3 P,Vector3 r,float d,float s)
        {
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 vel = new Vector3(0, 0.45f + d * 0.05f + all_e.get_dif() * 0.05f, 0);

                    vel *= s;




                    P.Z = 0;

                    Vector4 rot = new Vector4(r.X, r.Y, r.Z, 0);

             
                    // The Z spin is random in [-0.5, 0.5) and, after the ×10 below, in [-5, 5).
                    Vector3 spin = new Vector3(0, 0, (float)rnd.NextDouble() - 0.5f);
                  
                    spin *= 10f;


                    // The loop body runs exactly once: i goes from 0 to 1 and then stops.
                    for (float i = 0; i < 1; i++)
                    {
                        if (gameObjectCount < targetObjectCount)
                        {
                            gameObjects[gameObjectCount++].set_obj(M, P, 240 , 1.0f + d, 0, vel, rot, spin, new Vector4(1.2f, 0.5f, 0.250f, 1));
                            {
                                float set_HP = 30.0f * d + all_e.get_dif() * 15;
                                gameObjects[gameObjectCount - 1].set_HP(set_HP);

                                float set_damage = 3.0f + 1.5f * d + all_e.get_dif() * 1.5f;
                                // The damage stored is one fifth of the formula, so d = 1 with
                                // difficulty 0 gives (3 + 1.5) × 0.2 = 0.9.
                                gameObjects[gameObjectCount - 1].set_damage(set_damage* 0.2f);

                                float si = gameObjects[gameObjectCount - 1].Scale;

                                si *= 2.5f;
                                // The hit size is packed as length 2.5 × Scale in X, half that in
                                // Y, the shot's Z rotation in Z and a fixed W.
                                // hit_check_damage_sord reads X as the segment length and Z as its
                                // angle.
                                Vector4 h = new Vector4(si, si * 0.5f, rot.Z, 50150.5f);
                                gameObjects[gameObjectCount - 1].set_hit_size(h);

                            }

                            

                        }
                    }
                }
            }
           
        }


        protected override void UpdateGameObjects(float dt)
        {
            // ef_timer cycles 0–100 and is not read elsewhere in this class.
            ef_timer++;
            if (ef_timer > 100) { ef_timer = 0; }

            // i is advanced only for shots that survive. A removed shot's slot receives the last
            // live shot, which must be updated in this same pass.
            for (int i = 0; i < gameObjectCount; )
            {
                bool ans= gameObjects[i].Update(1,eye);

                if (ans){
                    Vector3 v = gameObjects[i].Velocity;
                    // Velocity is stored unrotated and turned by move_roll.Z each tick, so the
                    // shot travels in its heading.
                    v = Vector3.Transform(v, Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));
                    gameObjects[i].Position += v;

                    gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                    gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                    // The Z rotation is taken directly from move_roll.Z, so the model faces its
                    // travel direction, and hit_size.Z copies it so the hit segment stays aligned
                    // with the model.
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(gameObjects[i].move_roll.Z);
                    gameObjects[i].hit_size.Z = gameObjects[i].RotateAxis.Z;

                
                    if (gameObjects[i].mode == 0)
                    {
                        // Mode 0 emits a trail particle every second action_timer tick, and mode 1
                        // emits one every fifth tick, with different size and type arguments.
                        if (gameObjects[i].action_timer % 2 == 0)
                        {
                            effect.set_obj_3(gameObjects[i].Position, 1, 0.35f, 0.85f, 0, gameObjects[i].color*1.2f);
                        }

                    }
                    if (gameObjects[i].mode == 1)
                    {
                        if (gameObjects[i].action_timer % 5 == 0)
                        {
                            effect.set_obj_3(gameObjects[i].Position, 1, 0.4f, 1f, 2, gameObjects[i].color*1.2f);
                        }

                    }

                    i++;

                }
                else
                {
                    // Only shots with negative HP (destroyed, for example by the sword or by
                    // void_shot) explode and play a sound. An item and 200 points are granted only
                    // while limit_timer is positive. Shots with HP of 0 or more are removed
                    // silently.
                    if (gameObjects[i].HP < 0)
                    {
                        set_bom(i, 0, Vector3.Zero);
                        if (limit_timer > 0)
                        {
                            all_e.item.set_obj(gameObjects[i].Position, 1, gameObjects[i].color, 1 * gameObjects[i].Scale, 0.6f, 120);
                            all_e.add_score(200);
                        }
                        all_e.se.play_se_bom(4);
                    }
                    void_obj(i);
                }
            }

            // Clamps the live count to the cap if targetObjectCount has been lowered below it.
            if (targetObjectCount < gameObjectCount) { gameObjectCount = targetObjectCount; }


        }
        /// <summary>
        /// Removes shot i in O(1) by swapping it with the last live shot and shrinking the count.
        /// The pool order is not preserved.
        /// </summary>
        void void_obj(int i)
        {


            boss_01_shot_02_obj co_obj = gameObjects[i];

            gameObjects[i] = gameObjects[--gameObjectCount];


            gameObjects[gameObjectCount] = co_obj;
        }

        /// <summary>
        /// ht picks the explosion variant: 0 for destruction and 1 for a sword hit. 999 places a
        /// second-effect burst halfway between the shot and TP.
        /// </summary>
        void set_bom(int i, int ht, Vector3 TP)
        {
            Vector4 bom_color = gameObjects[i].color;

            bom_color.W = 0.5f;
            if (ht == 0)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 1, 0,bom_color);
            }
            if (ht == 1)
            {
                all_e.bom_ef.set_obj(gameObjects[i].Position, 0, 1, bom_color);
            }
            if (ht == 999)
            {
                Vector3 p2 = TP - gameObjects[i].Position;

                p2 = p2 * 0.5f + gameObjects[i].Position;

                all_e.bom_ef_2.set_obj_2(p2, 1, 15, new Vector2(1.0f, 1.0f), 0.1f, 0.050f, 0.800f, +-0.02f,bom_color);

            }
        }



        /// <summary>
        /// Treats each shot as a segment from its position, pointing along hit_size.Z, and tests
        /// whether point P lies within radius H.X of it. The segment shortens with remaining life,
        /// so hit_size.X 5 at half LifeTime gives length 2.5. The return value is the summed damage
        /// of every touched shot.
        /// </summary>
        public float hit_check_damage_sord(Vector3 P, Vector4 H,float D)
        {
            float  damage = 0;
            for (int i = 0; i < gameObjectCount; i++)
            {

                float si = gameObjects[i].hit_size.X * gameObjects[i].LifeTime / gameObjects[i].LifeTime_def;
                Vector3 v = new Vector3(0, si, 0);
                v = Vector3.Transform(v, Matrix.CreateRotationZ(gameObjects[i].hit_size.Z));

                Vector3 seg = v;
                Vector3 w = P - gameObjects[i].Position;


                //点と線分距離の計算↓
                float c1 = seg.X * w.X + seg.Y * w.Y + seg.Z * w.Z;

                float c2 = seg.X * seg.X + seg.Y * seg.Y + seg.Z * seg.Z;
                //点と線分座標の最短距離計算

                if (c1 > 0 && c1 < c2)
                {
                    Vector3 pb = new Vector3();
                    pb.X = (c1 / c2) * seg.X;
                    pb.Y = (c1 / c2) * seg.Y;
                    pb.Z = (c1 / c2) * seg.Z;

                    Vector3 dis = w - pb;


                    if (dis.LengthSquared() < H.X * H.X)
                    {
                        // A normal hit (W below 100) adds hit stop, camera shake and a burst. Any
                        // W other than 999 then cuts the shot's lifetime by 10 + D and its HP by
                        // D. W = 999 only spawns the midpoint burst and leaves the shot unchanged.
                        if (H.W != 999)
                        {// 暗黒剣ではない
                            if (H.W < 100)
                            {//通常攻撃
                                all_e.set_hit_stop(new Vector4(0.5f, 0.5f, 2, 0));
                                eye.set_shake(1.2f, 0.8f);
                                set_bom(i, 1, P);
 
                            }

                            gameObjects[i].LifeTime -= 10;
                            gameObjects[i].LifeTime -= D;
                            gameObjects[i].HP -= D;
                        }
                        else
                        {//暗黒剣
                            set_bom(i, 999, P);
                        }


                        damage += gameObjects[i].get_damage();

                    }
                }
            }




            // A total of 0 or less is returned as 0.
            if (damage > 0)
            {
                return damage;
            }

            return 0;

        }


        public void void_shot()
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                // Marks every live shot as destroyed, so when it is removed, the HP < 0 branch in
                // UpdateGameObjects plays its explosion and sound, and possibly drops an item.
                gameObjects[i].HP = -1;
            }
        }

        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
        }

        /// <summary>
        /// Returns the live count, which is the upper bound for the indexed getters below.
        /// </summary>
        public int get_max()
        {
            return gameObjectCount;
        }

        public Vector3 get_pos(int i)
        {
            Vector3 back = Vector3.Zero;
            if (i <= gameObjectCount) { back = gameObjects[i].Position; }

            return back;
        }

        public Vector4 get_hit_size(int i)
        {
            if (i <= gameObjectCount) { return gameObjects[i].get_hit_size(); }
            return Vector4.Zero;
        }
        public float get_damage(int i)
        {
            if (i <= gameObjectCount) { return gameObjects[i].get_damage(); }
            return 0;
        }
        public void set_damage(int i, float D)
        {
            // Damage is applied as a negative add_HP, without the lifetime reduction the sword
            // check applies.
            if (i <= gameObjectCount) { gameObjects[i].add_HP(-D); }
        }

        #region Draw

        public override void Draw(GameTime gameTime)
        {
            // Nothing is drawn when the pool is empty.
            if (gameObjectCount < 1) return;

            
            DrawGameObjects();
        }

        private void DrawGameObjects()
        {
            // Draws all shots twice: once with the current blend state, then again with
            // DestinationBlend One, which adds the second pass onto what is already drawn. The
            // blend is then set back to InverseSourceAlpha.
            DrawGameObjectsWithShaderInstancing(1f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.One;

            DrawGameObjectsWithShaderInstancing(1f);

            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

        }

        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            // For each model part create a list of instances and draw it using instancing

            foreach (InstancedModelPart modelPart in instancedModel.ModelParts)
            {
                // Grows the three parameter arrays so one batch can hold a part's full
                // MaxInstances.
                if (instanceParam0.Length < modelPart.MaxInstances)
                {
                    instanceParam0 = new Vector4[modelPart.MaxInstances];
                    instanceParam1 = new Vector4[modelPart.MaxInstances];
                    instanceParam2 = new Vector4[modelPart.MaxInstances];
                }
                
                Effect instancingEffect = modelPart.Effect;

                // Begin the effect.
                modelPart.Begin(eye.get_view(), eye.get_projection(),eye.get_eye_pos());

                // set instances 
                for (int i = 0; i < gameObjectCount; )
                {
                    // Shots are sent in batches of at most MaxInstances. For example, 120 shots
                    // with MaxInstances 50 are drawn as 50, 50 and 20. Entries past instanceCount
                    // keep stale data, but only instanceCount instances are drawn.
                    int instanceCount = Math.Min(gameObjectCount - i, modelPart.MaxInstances);

                    for (int j = 0; j < instanceCount; ++j)
                    {
                        instanceParam0[j].X = gameObjects[i].Position.X;
                        instanceParam0[j].Y = gameObjects[i].Position.Y;
                        instanceParam0[j].Z = gameObjects[i].Position.Z;
                        // W carries the draw scale, shrunk by the remaining lifetime fraction in
                        // the same way as the hit segment.
                        instanceParam0[j].W = gameObjects[i].Scale * scl * gameObjects[i].LifeTime/gameObjects[i].LifeTime_def;

                        instanceParam1[j].X = gameObjects[i].RotateAxis.X;
                        instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
                        instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
                        // W holds the Rotation value, alongside the three rotation axes in X, Y
                        // and Z.
                        instanceParam1[j].W = gameObjects[i].Rotation;

                        instanceParam2[j].X = gameObjects[i].color.X;
                        instanceParam2[j].Y = gameObjects[i].color.Y;
                        instanceParam2[j].Z = gameObjects[i].color.Z;
                        instanceParam2[j].W = gameObjects[i].color.W;

                        ++i;
                    }

                    // Upload the instance info to the graphics card.
                    instancingEffect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    instancingEffect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    instancingEffect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    // CommitChanges pushes the new parameter values to the device before the draw
                    // call, because the effect is already inside Begin.
                    instancingEffect.CommitChanges();

                    // Tell the GPU to draw
                    modelPart.Draw(instanceCount);
                }
                
                modelPart.End();
            }
        }

        #endregion

        /// <summary>
        /// Returns 0 for every input. Sword contact is handled by hit_check_damage_sord instead.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H) { return 0; }


    }
}
