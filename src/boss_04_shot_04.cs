/*
 * Manages a pool of up to 100 segment-shaped shots. It also tests a point against them and pays a
 * reward when one is destroyed. set_obj spawns one shot per call with a random spin and sets its
 * HP, damage and hit size. UpdateGameObjects moves live shots, aligns each model and hit segment
 * with its heading, grows them toward scale 15, counts down their life and swaps dead ones past
 * the live count. hit_check_damage_sord tests a point against each young shot's segment and places
 * a spark at each hit. Drawing makes a faint pass, then an additive pass at double size with a
 * second shader technique.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using InstancePipeline;

namespace jalvaNex
{
    //■弾制御クラス
    class boss_04_shot_04 : Shot_base_enemy
    {
        private EYE_STATE eye;
        private Game this_game;
        /// <summary>
        /// Live shots occupy indices 0 to gameObjectCount - 1, and set_obj reuses the slots past
        /// that.
        /// </summary>
        private enemy_02_shot_01_obj[] gameObjects;
        private int gameObjectCount;
        public const int InitialGameObjectCount = 100;
        private System.Random rnd;
        protected const int MAX = 110;
        int targetObjectCount = InitialGameObjectCount;
        Model mod;
        private InstancedModel instancedModel;
        Vector4[] instanceParam0 = new Vector4[50];
        Vector4[] instanceParam1 = new Vector4[50];
        Vector4[] instanceParam2 = new Vector4[50];
        ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];
        int ef_timer;
        enemy_02_shot_01_effect effect;
        /// <summary>
        /// While this is positive, shots removed with negative HP drop an item and add score.
        /// </summary>
        float limit_timer;
        //■初期化
        public boss_04_shot_04(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new Random(Random_Seed);
            // The companion effect runs as its own registered game component, and Dispose releases
            // it together with this component.
            effect = new enemy_02_shot_01_effect(game, E, AL, Random_Seed);
            game.Components.Add(effect);
            base.DrawOrder = 65;
        }
        //■リソースはここで解放
        protected override void Dispose(bool disposing)
        {
            effect.Dispose();
            base.Dispose(disposing);
        }
        //■初期化処理後に呼ばれる。最初の周回だけ。
        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/jiki/raser/raser_shot");
            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/raser/raser_shot_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.HardwareInstancing);
            // The shot array is only allocated here, so set_obj and updates must not run before
            // content has loaded.
            this.InitializeGameObjects();
        }
        private void InitializeGameObjects()
        {
            gameObjects = new enemy_02_shot_01_obj[MAX];
            gameObjectCount = 0;
        }
        //■歩く弾のセット
        public void set_obj(Vector3 P, Vector3 r, float d, float s)
        {
            // Both loops run exactly once per call, so each call spawns at most one shot, and only
            // while fewer than 100 are live.
            for (float l = 0; l < 1; l++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 M = new Vector3(0, 0.02f, 0);
                    // The Y rotation gets a random offset from -180 to 179, because Random.Next
                    // excludes its upper bound. m.Y is a random integer from -10 to 10.
                    Vector4 R = new Vector4(r.X, r.Y + rnd.Next(-180, 180), r.Z, 0.0f);
                    Vector3 m = new Vector3(0, rnd.Next(-10, 11), 0);

                    for (float ITER = 0; ITER < 1; ITER++)
                    {
                        if (gameObjectCount < targetObjectCount)
                        {
                            // The move passed in is (0, 0.02 * s, 0). gameObjectCount - 1 on the
                            // following lines then refers to this new shot.
                            gameObjects[gameObjectCount++].set_obj(
                            P,
                            12,
                            s,
                            0,
                            M * s,
                            R,
                            m,
                            new Vector4(1.2f, 0.45f, 0.15f, 1)
                            );

                            gameObjects[gameObjectCount - 1].set_HP(300);

                            // Damage is 40% of d; for example, d = 50 gives 20.
                            float da = d * 0.4f;
                            gameObjects[gameObjectCount - 1].set_damage(da);
                            float sc = gameObjects[gameObjectCount - 1].Scale;
                            sc *= 2.5f;

                            // The hit size X is 2.5 times the scale the shot holds after set_obj,
                            // and Y is half of that; for example, scale 4 gives X 10 and Y 5.
                            gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(sc, sc * 0.5f, R.Z, 50150.5f));
                        }
                    }
                }

            }

        }

        //■移動処理
        protected override void UpdateGameObjects(float dt)
        {
            {
                ef_timer++; if (ef_timer > 100) ef_timer = 0;
                // i advances only when a shot survives. A removed shot is replaced by the last
                // live one, which is then processed at the same index.
                for (int i = 0; i < gameObjectCount; )
                {
                    if (gameObjects[i].Update(5, eye) == true)
                    {
                        //移動量取得
                        Vector3 move_V = gameObjects[i].Velocity;
                        //自機狙い弾の方向転換はここ
                        move_V = Vector3.Transform(move_V, Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));
                        gameObjects[i].Position += move_V;//移動量の加算
                        gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                        gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                        // The Z orientation is copied straight from move_roll.Z rather than
                        // accumulated from spin, so the model and hit_size.Z both follow the
                        // heading.
                        gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(gameObjects[i].move_roll.Z);
                        gameObjects[i].hit_size.Z = gameObjects[i].RotateAxis.Z;

                        // sord_vector is a 150-unit segment along local +Y, turned by the heading.
                        // hit_check_damage_sord measures it from the shot's position.
                        Vector3 aa = new Vector3(0, 150, 0);
                        aa = Vector3.Transform(aa, Matrix.CreateRotationZ(gameObjects[i].hit_size.Z));
                        gameObjects[i].sord_vector = aa;

                        // Scale grows by 1 per frame until it reaches at least 15; for example, 12
                        // reaches 15 after three frames, and 14.5 ends at 15.5.
                        if (gameObjects[i].Scale < 15.0f)
                        {
                            gameObjects[i].Scale += 1.0f;
                        }

                        // Life drops by one per frame. Both the draw alpha and the hit window read
                        // it.
                        gameObjects[i].LifeTime--;
                        i++;
                    }
                    else
                    {
                        // On removal, a shot with negative HP drops an item and adds 5000 score,
                        // but only while limit_timer is positive and HP is not exactly -999.
                        if(gameObjects[i].HP<0 && limit_timer>0 && gameObjects[i].HP != -999)
                        { 
                            all_e.item.set_obj(gameObjects[i].Position, 20, gameObjects[i].color,1f,0.6f,120f);
                            all_e.add_score(5000);
                        }//倒されたら

                        void_obj(i);
                    }
                }
                if (targetObjectCount < gameObjectCount)
                {
                    gameObjectCount = targetObjectCount;
                }
            }
        }

        /// <summary>
        /// Swap-removal keeps live shots contiguous without shifting, but their order is not
        /// preserved.
        /// </summary>
        private void void_obj(int i)
        {
            enemy_02_shot_01_obj temp = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = temp;
        }

        /// <summary>
        /// Only sets HP to -1. That value meets the reward condition in UpdateGameObjects while
        /// limit_timer is positive, unlike -999.
        /// </summary>
        public void void_shot()
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                gameObjects[i].HP = -1;
            }
        }
        public void set_limit_timer(float lt)
        {
            limit_timer = lt;
        }



        void set_bom(int i,int ht,Vector3 TP)
        {
          
        }


        /// <summary>
        /// Sums the damage of every shot whose segment reaches P, so overlapping shots stack. It
        /// returns 0 when nothing hits.
        /// </summary>
        public float hit_check_damage_sord(Vector3 P, Vector4 H, float D)
        {
            float d = 0;
            for (int i = 0; i < gameObjectCount; i++)
            {
                // Only shots in the first 20% of their life can hit. For example, with a starting
                // life of 12 the bound is 9.6, so life values 12, 11 and 10 pass.
                if (gameObjects[i].LifeTime > gameObjects[i].LifeTime_def * 0.8f)
                {
                    Vector3 T = gameObjects[i].sord_vector;
                    Vector3 T_O_R = P - gameObjects[i].Position;

                    // cup_t is where P projects onto the segment, as a fraction of the segment's
                    // length: dot(offset, T) / |T|². With T = (0, 150, 0) and P 75 units above the
                    // shot, cup_t is 0.5.
                    float cup_t = (T.X * T_O_R.X + T.Y * T_O_R.Y + T.Z * T_O_R.Z) / (T.X * T.X + T.Y * T.Y + T.Z * T.Z);

                    // The bounds are strict, so a point projecting onto or beyond either end of
                    // the segment never counts.
                    if (cup_t > 0 && cup_t < 1)
                    {
                        Vector3 cup;
                        cup.X = cup_t * T.X;
                        cup.Y = cup_t * T.Y;
                        cup.Z = cup_t * T.Z;


                        // The squared distance from P to its closest point on the segment is
                        // compared with H.X² plus 5% of scale². For example, H.X 10 and scale 15
                        // give 100 + 11.25 = 111.25, a reach of about 10.5.
                        if ((T_O_R - cup).LengthSquared() < H.X * H.X + gameObjects[i].Scale * gameObjects[i].Scale * 0.05f)
                        {
                            d += gameObjects[i].damage;
                            float hit_type=H.W;
                            all_e.get_hit_type(0, hit_type);
                            // Half the offset from the closest segment point to P, so the spark
                            // appears midway between them.
                            Vector3 HIT_baku = P - (gameObjects[i].Position + T * cup_t);
                            HIT_baku *= 0.5f;

                            float t = 1;

                            for (float baku = 0; baku < t; baku++)
                            {
                                // kaiten is a random tilt of -22.5 to 22.5 degrees, added to the
                                // heading converted to degrees. XZ_hanni ranges from 4 to 8, and
                                // its negative 8% is passed after it. The loop runs once because t
                                // is 1.
                                float kaiten = ((float)rnd.NextDouble() - 0.5f) * 45;

                                float XZ_hanni = (2.0f + ((float)rnd.NextDouble() * 2.0f)) * 2.0f;

                                all_e.light_01.set_obj(gameObjects[i].Position + T * cup_t + HIT_baku,
                                    1, new Vector3(0f, 0.35f, 0f),
                                    new Vector3(0, 0, kaiten + MathHelper.ToDegrees(gameObjects[i].move_roll.Z)),
                                    Vector3.Zero,
                                    XZ_hanni,
                                    -XZ_hanni * 0.08f,
                                    new Vector4(1f, 0.4f, 0.15f, 0.2f));

                            }

                        }
                    }
                }

            }

            if (d > 0)
            {
                return d;
            }
            return 0;
        }



        public int get_max()
        {
            return gameObjectCount;
        }

        public Vector3 get_pos(int i)
        {
            Vector3 R = Vector3.Zero;
            if (i <= gameObjectCount)
            {
                R = gameObjects[i].Position;
            }
            return R;
        }
        /// <summary>
        /// Like get_pos and get_damage, this returns a zero value when i is greater than
        /// gameObjectCount.
        /// </summary>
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
        /// Applies D as negative HP through add_HP. The reward check in UpdateGameObjects reads the
        /// resulting HP.
        /// </summary>
        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                gameObjects[i].add_HP(-D);
            }
        }

        //■描画
        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1) return;
            {
                DrawGameObjects();
            }

        }

        private void DrawGameObjects()
        {
            // The first pass uses normal size, technique 0 and 40% alpha with the blend already
            // set. The second pass uses double size, technique 1 and full alpha with additive
            // blending, after which the blend is restored.
            this.DrawGameObjectsWithShaderInstancing(1, 0,0.4f);
            base.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
            this.DrawGameObjectsWithShaderInstancing(2, 1,1);
            base.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
        }

        private void DrawGameObjectsWithShaderInstancing(float scl,int tec,float alf) 
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // Enlarge the arrays if needed.
                // Note that gameObjectCount and hence the sizes of the arrays can decrease over time.
                // We don't bother shrinking the arrays - we just leave any extra items at the end
                // of the arrays unused.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }
                Effect effect = part.Effect;
                // Begin_tec and End_tec bracket all of this part's batches with the chosen shader
                // technique.
                part.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(),tec);
                for (int i = 0; i < gameObjectCount; )
                {
                    // Batches never exceed the part's instance limit; for example, 70 shots with a
                    // limit of 50 are drawn as 50 and 20.
                    int iterationCount = Math.Min(gameObjectCount - i, part.MaxInstances);
                    for (int j = 0; j < iterationCount; j++)
                    {
                        instanceParam0[j].X = gameObjects[i].Position.X;
                        instanceParam0[j].Y = gameObjects[i].Position.Y;
                        instanceParam0[j].Z = gameObjects[i].Position.Z;
                        instanceParam0[j].W = gameObjects[i].Scale*scl;
                        instanceParam1[j].X = gameObjects[i].RotateAxis.X;
                        instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
                        instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
                        instanceParam1[j].W = gameObjects[i].Rotation;
                        instanceParam2[j].X = gameObjects[i].color.X;
                        instanceParam2[j].Y = gameObjects[i].color.Y;
                        instanceParam2[j].Z = gameObjects[i].color.Z;
                        // Alpha fades linearly with remaining life and is scaled by alf; for
                        // example, colour alpha 1, 6 of 12 life left and alf 0.4 give 0.2.
                        instanceParam2[j].W = (gameObjects[i].color.W* gameObjects[i].LifeTime/gameObjects[i].LifeTime_def)*alf;
                        i++;
                    }

                    // Pass the instancing parameters to the effect as an array of Vector4.
                    // The length of the arrays need to be exactly the same as specified in the shader code.        
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    effect.CommitChanges();
                    // Only iterationCount instances are drawn, so stale entries left in the arrays
                    // by a larger earlier batch are ignored.
                    part.Draw(iterationCount);
                }
                part.End_tec(tec);
            }
        }

        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }



    }
}
