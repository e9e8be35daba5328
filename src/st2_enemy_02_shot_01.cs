/*
 * Manages a pool of up to 500 shots: set_obj spawns each shot in the next free slot,
 * UpdateGameObjects steps them every frame and removes finished ones, and hit_check_damage tests
 * them against a circle and reports their damage. Live shots always fill slots 0 to
 * gameObjectCount - 1. Removal swaps the last live shot into the freed slot, so order is not kept.
 * A shot whose HP has fallen below zero is removed with an explosion, an item, score, a sound and
 * three particles from a Chip_effect_01 that this class creates and owns. Draw renders all live
 * shots additively in batches through shader instancing, and LoadContent must run before any spawn
 * because it allocates the pool.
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
    /// <summary>

    /// This is a game component that implements IUpdateable.

    /// 

    /// 最終更新

    /// 旋風

    /// </summary>

    class st2_enemy_02_shot_01 : Shot_base_enemy
    {

        /// <summary>

        /// The initial number of global game objects to create

        /// </summary>

        public const int InitialGameObjectCount = 500;

         /// <summary>
         /// Pool array size; set_obj stops at targetObjectCount (500), so the last ten slots are
         /// never filled by a spawn.
         /// </summary>
         protected const int MAX = 510;

        private EYE_STATE eye;



        private Game this_game;



        /// <summary>
        /// Live-object cap checked by set_obj; after each update and hit test the count is also
        /// clamped down to it.
        /// </summary>
        protected int targetObjectCount = InitialGameObjectCount;
        private st2_enemy_02_shot_01_obj[] gameObjects;

        /// <summary>
        /// Number of live shots; slots from this index upward hold removed or never-used entries.
        /// </summary>
        private int gameObjectCount;

        /// <summary>
        /// Seeded from the constructor argument, so a given seed replays the same spawn offsets and
        /// particle spread.
        /// </summary>
        private Random rnd;

        protected Model mod;

        protected InstancedModel instancedModel;



        //InstanceParam*は、描画時にエフェクトのパラメータにセットされる定数配列



        //InstanceParam0.XYZにワールド座標、InstanceParam0.Wにスケール

        Vector4[] instanceParam0 = new Vector4[50];



        //InstanceParam1はオブジェクトの回転

        Vector4[] instanceParam1 = new Vector4[50];



        /// <summary>
        /// InstanceParam2 carries each object's RGBA color, with alpha multiplied by the alf
        /// argument at draw time.
        /// </summary>
        Vector4[] instanceParam2 = new Vector4[50];





        //毎フレームセットされる頂点バッファInstanceData用

        protected ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];



        // エフェクトインスタンシング



        int ef_timer;

        /// <summary>
        /// Particle component fed three entries each time a shot dies with negative HP; this class
        /// creates it, registers it with the game and disposes it.
        /// </summary>
        Chip_effect_01 chip;

        Vector3 target_pos;

        // 使用開始

        public st2_enemy_02_shot_01(Game game, EYE_STATE E,All_effect AL, int Random_Seed)

            : base(game)
        {

            this_game = game;

            eye = E;
            all_e = AL;




            target_pos = Vector3.Zero;

            rnd = new Random(Random_Seed);




            chip = new Chip_effect_01(game, eye, Random_Seed);
            // Adding it to game.Components lets the framework update and draw it alongside this
            // component.
            game.Components.Add(chip);



            // Components with a lower DrawOrder are drawn before these shots.
            DrawOrder = 70;
        }



        protected override void Dispose(bool disposing)
        {
            // The owned chip component is disposed before the base cleanup runs.
            chip.Dispose();
            base.Dispose(disposing);

        }

        
        protected override void LoadContent()
        {

            //モデルのロード
            mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST2/e02/s1/enemy_02_shot_01");
             
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST2/e02/s1/enemy_02_shot_01_in");

            // Shader instancing is what DrawGameObjectsWithShaderInstancing feeds through the
            // ShaderInstanceParams arrays.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);





            // The pool is only allocated here, so set_obj, UpdateGameObjects and the hit tests
            // need LoadContent to have run first.
            InitializeGameObjects();

        }





        void InitializeGameObjects()
        {

            gameObjects = new st2_enemy_02_shot_01_obj[MAX];
            

            gameObjectCount = 0;

        }


        // ターゲットセット
        public void set_target_pos(Vector3 TP)
        {

            target_pos = TP;

        }




        // 敵小
        public void set_obj(Vector3 P,Vector3 r,float d)
        {

            
            
            {

                // Z is zeroed so every shot spawns on the Z = 0 plane; the hit tests compare X and
                // Y only.
                P.Z = 0;


                {

                    // Both loops here run a single pass (max is 1, and the inner loop stops at i <
                    // 1), so each call adds at most one shot and none once 500 are live.
                    int max = 1;
                    for (float j = 0; j < max; j++)
                    {

                        if (gameObjectCount < targetObjectCount)
                        {

                            Vector3 v = new Vector3(0, 0, 0);

                            Vector4 r2 = new Vector4(r.X, r.Y, r.Z, 0);


                            // vec points along Z only, with a random value in [-0.5, 0.5) scaled
                            // by 10 to [-5, 5); NextDouble 0.8 gives (0, 0, 3).
                            Vector3 vec = new Vector3(0, 0,  (float)(rnd.NextDouble() - 0.5));//正面方向

                            vec = vec *10;

                            for (float i = 0; i < 1; i++)
                            {

                                if (gameObjectCount < targetObjectCount)
                                {

                                    // For d = 2 the call receives 20 and 3 as its second and third
                                    // arguments, and the color is a fixed opaque orange (1, 0.4,
                                    // 0.1, 1).
                                    gameObjects[gameObjectCount++].set_obj(P, 10 * d, 1+d, 0, v, r2, vec, 
                                        new Vector4(1.0f,0.4f,0.1f,1));


                                    // HP grows by ten per unit of d (d = 2 gives 20). The reward
                                    // in UpdateGameObjects only fires once HP is below zero.
                                    float hp_a = 10 * d;

                                    

                                    gameObjects[gameObjectCount - 1].set_HP(hp_a);


                                    // Contact damage rises by 5 per step of get_dif: a value of 2
                                    // gives 20.
                                    float dm = 10 + all_e.get_dif() * 5;

                                    gameObjects[gameObjectCount - 1].set_damage(dm);

                                    // Only X depends on d here (d = 2 gives 2.5); get_hit_size
                                    // later shrinks X in proportion to the remaining LifeTime.
                                    gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(1.5f + d *0.5f, 0,0,50250.8f));


                                }

                            }

                        }
                    }
                }


               

            }

        }


        protected override void UpdateGameObjects(float dt)
        {

            // ピカエフェクトタイマー
            ef_timer++;
            // ef_timer counts up to 100 and wraps back to 0.
            if (ef_timer > 100)
            {

                ef_timer = 0;


            }


            int i = 0;

            while (i < gameObjectCount)
            {

                // Update returning true keeps the shot; false means it is finished and must be
                // removed in this pass.
                if (gameObjects[i].Update(1.1f, eye))
                {


                    if (gameObjects[i].action_timer > 0)
                    {
                        // While action_timer is positive, Velocity.Y climbs by 0.01 per frame
                        // until it reaches 0.85, about 85 frames from zero.
                        if (gameObjects[i].Velocity.Y < 0.85f)
                        {

                            gameObjects[i].Velocity.Y += 0.01f;

                        }


                    }


                    i++;
                }

                else
                {



                    // Only shots brought below zero HP get the reward; a shot ending with HP of
                    // zero or more is removed without effects.
                    if (gameObjects[i].HP < 0)
                    {

                        set_bom(i, 0, Vector3.Zero);




                        // The item takes the shot's color brightened 1.5 times and a size of 0.8
                        // times scall_def.
                        all_e.item.set_obj(gameObjects[i].Position, 4, gameObjects[i].color*1.5f,0.8f*gameObjects[i].scall_def, 0.6f, 120);

                        all_e.add_score(20);




                        all_e.se.play_se_bom(4);



                        for (int k = 0; k < 3; k++)
                        {

                            // angle is 180 plus up to ±90, so it falls in [90, 270) degrees;
                            // NextDouble 0.25 gives 135.
                            float angle = 180 + ((float)rnd.NextDouble() - 0.5f) * 180;


                            // Each particle gets a random integer from 20 to 39, a float in [2,
                            // 3), an upward Y of 0.25 to 0.65 and a fixed blue-leaning color.
                            chip.set_obj(gameObjects[i].Position, 1, 20 + rnd.Next(0, 20),
                                2 + (float)rnd.NextDouble(), -0.05f, new Vector3(0, 0.25f + (float)rnd.NextDouble() * 0.4f, 0),
                                new Vector4(0, 0, angle, 0),
                                 new Vector4(0, 0.5f, 1, 1));

                        }

                    }


                    // void_obj moves the last live shot into slot i, so i is not advanced and that
                    // shot is updated in the same pass.
                    void_obj(i);



                }


            }

            // Keeps gameObjectCount at or below targetObjectCount; shots beyond the cap are
            // dropped without effects.
            if (targetObjectCount < gameObjectCount)
            {

                gameObjectCount = targetObjectCount;

            }

        }




        /// <summary>
        /// Swap-removal in constant time: the last live shot fills slot i, the removed one is
        /// parked just past the live range, and the count drops by one. Loops that call this must
        /// recheck slot i afterwards.
        /// </summary>
        void void_obj(int i)
        {

            st2_enemy_02_shot_01_obj ob = gameObjects[i];

            // 消失の処理

            gameObjects[i] = gameObjects[--gameObjectCount];

            gameObjects[gameObjectCount] = ob;

        }



        /// <summary>
        /// Spawns effects at shot i, keyed by ht: 0 on death, 1 on a damaging hit with a larger
        /// burst, and 999 for a contact flash; any other ht does nothing. The burst color keeps the
        /// shot's RGB with alpha set to 0.5.
        /// </summary>
        void set_bom(int i,int ht,Vector3 TP)
        {
            Vector4 c = gameObjects[i].color;

            c.W = 0.5f;

            if (ht == 0)
            {

                  all_e.bom_ef.set_obj(gameObjects[i].Position, 3, 1, c);



                all_e.bom_ef_3.set_obj(gameObjects[i].Position, 20, 2.2f, -0.1f, gameObjects[i].color);



            }

            if (ht == 1)
            {

                all_e.bom_ef.set_obj(gameObjects[i].Position, 3, 2, c);


                all_e.bom_ef_3.set_obj(gameObjects[i].Position, 20, 4.0f, -0.15f, gameObjects[i].color);



            }


            if (ht == 999)
            {
                

                // The 999 flash sits halfway between the shot and TP: a shot at (0, 0, 0) and TP
                // at (4, 2, 0) give (2, 1, 0).
                Vector3 TP2 = TP - gameObjects[i].Position;
                TP2 = TP2 *0.5f + gameObjects[i].Position;   

                
                all_e.bom_ef_2.set_obj_2(TP2,1, 15, new Vector2(1, 1), 0.1f, 0.05f, 0.8f, -0.02f, c);



            }


        }




        /// <summary>
        /// Tests every live shot against a circle at P in X and Y, with H.X as the extra radius and
        /// H.W choosing the mode, and returns the summed damage of the shots touched. When H.W is
        /// not 999, each touched shot loses D from HP and LifeTime and is removed. When H.W is 999,
        /// it only shows a flash and stays.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H,float D)
        {


            // No live shots means no damage.
            if (gameObjectCount == 0)
            {
                
                    return 0;
            }



            float return_d = 0;

            for (int i = 0; i < gameObjectCount; i++)
            {

                if (i < gameObjectCount)
                {
                    Vector3 hit = gameObjects[i].Position - P;
                    Vector2 hit2 = new Vector2(hit.X, hit.Y);

                    // The squared XY distance is compared with the shot's get_hit_range plus H.X
                    // squared; differences in Z are ignored.
                    if (hit2.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                    {


                        if (H.W != 999)
                        {

                            set_bom(i, 1, P);


                            if (H.W < 100)
                            {
                                // 大砲の時　揺らす
                                eye.set_shake(0.5f, 0.8f);

                            }



                            // D comes off both HP and LifeTime, but the shot is removed just
                            // below, so it never reaches the HP check in UpdateGameObjects.
                            gameObjects[i].HP -= D;
                            gameObjects[i].LifeTime -= D;


                        }

                        else
                        {


                            // 当たり判定エフェクト

                            set_bom(i, 999, P);
                            


                        }

                        // Damage from every touched shot is summed, so overlapping shots add up.
                        return_d += gameObjects[i].get_damage();

                        if (H.W != 999)
                        {
                            void_obj(i);
                            // Stepping i back makes the loop retest the shot that void_obj moved
                            // into slot i.
                            i--;
                        }

                    }

                }
            }

            if (targetObjectCount < gameObjectCount)
            {

                gameObjectCount = targetObjectCount;

            }

            // A sum of zero or less is reported as 0.
            if (return_d > 0)
            {

                return return_d;

            }
            else
            {
                return 0;

            }

        }



        /// <summary>
        /// Returns the live count, which callers use as the bound for the index-based getters
        /// below.
        /// </summary>
        public int get_max()
        {

            return gameObjectCount;

        }



        public Vector3 get_pos(int i)
        {

            Vector3 return_v = Vector3.Zero;

            // Indexes up to and including gameObjectCount read the slot; larger ones return
            // Vector3.Zero.
            if (i <= gameObjectCount)
            {

                return_v = gameObjects[i].Position;

            }

            return return_v;
        }



        public Vector4 get_hit_size(int i)
        {

            
            if (i <= gameObjectCount)
            {

                Vector4 r = gameObjects[i].get_hit_size();

                // X shrinks with the remaining life: LifeTime 30 out of a LifeTime_def of 60
                // halves it.
                r.X = r.X * (gameObjects[i].LifeTime / gameObjects[i].LifeTime_def);

                return r;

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




        public void set_damage(int i, float D)
        {

            if (i <= gameObjectCount)
            {

                // Damage lowers HP and LifeTime together, so it also shrinks the radius reported
                // by get_hit_size.
                gameObjects[i].add_HP(-D);

                gameObjects[i].LifeTime -= D;


            }

        }







        /// <summary>

        /// Draws all the GameObjects that have been added to this fairy

        /// GameObjectManager.

        /// </summary>

        public override void Draw(GameTime gameTime)
        {


              // Nothing is drawn and the blend state is left alone when no shot is live.
              if (gameObjectCount < 1)
            {

                return;

            }

               // アドティブカラー
                 GraphicsDevice.RenderState.DestinationBlend = Blend.One;




            // Drawn with DestinationBlend set to One, so shot colors add onto the scene;
            // afterwards the state is set to InverseSourceAlpha for later components.
            DrawGameObjects();




            // ブレンドカラー
            GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;


        }



        // 描画
        void DrawGameObjects()
        {


            // 通とう

            DrawGameObjectsWithShaderInstancing(1,1);


        }

        /// <summary>
        /// Renders in batches of at most part.MaxInstances per model part; scl multiplies every
        /// scale and alf every alpha. With 120 shots and MaxInstances of 50, each part draws 50,
        /// 50, then 20.
        /// </summary>
        void DrawGameObjectsWithShaderInstancing(float scl,float alf)
        {

            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {




                // InstanceParamが十分な配列長かどうかチェック
                if (instanceParam0.Length < part.MaxInstances)
                {
                    // The three arrays grow together to the part's limit so a full batch fits.
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];

                }


                Effect effect = part.Effect;
                // Begin takes the eye's view, projection and position; every batch for this part
                // is drawn before End.
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                for (int j = 0; j < gameObjectCount; )
                {

                    // j runs across batches and is advanced inside the fill loop, which ends the
                    // outer loop once all shots are copied.
                    int instncs = Math.Min(gameObjectCount - j, part.MaxInstances);
                    for (int i = 0; i < instncs; i++)
                    {

                        {

                            // エフェクトに渡すパラメータに位置、回転値等をセット
                            instanceParam0[i].X = gameObjects[j].Position.X;
                            instanceParam0[i].Y = gameObjects[j].Position.Y;
                            instanceParam0[i].Z = gameObjects[j].Position.Z;
                            instanceParam0[i].W = gameObjects[j].Scale * scl;

                            // 回転
                            instanceParam1[i].X = gameObjects[j].RotateAxis.X;
                            instanceParam1[i].Y = gameObjects[j].RotateAxis.Y;
                            instanceParam1[i].Z = gameObjects[j].RotateAxis.Z;
                            instanceParam1[i].W = gameObjects[j].Rotation;

                            instanceParam2[i].X = gameObjects[j].color.X;
                            instanceParam2[i].Y = gameObjects[j].color.Y;
                            instanceParam2[i].Z = gameObjects[j].color.Z;
                            instanceParam2[i].W = gameObjects[j].color.W*alf;




                            j++;
                        }

                    }

                    // Whole arrays are uploaded; slots past instncs hold values from an earlier
                    // batch, and Draw is passed instncs as the count.
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);

                    // CommitChanges pushes the new parameter values before this batch is drawn.
                    effect.CommitChanges();
                    part.Draw(instncs);

                }

                part.End();

            }

        }



        // 通常の当たり判定 -> ボムは bullets_s_manager で管理
        public virtual float hit_check(Vector3 P, Vector4 H)
        {

            // Returns 0 for every input; the test that reports damage and removes shots is
            // hit_check_damage.
            return 0;

        }

    }

}
