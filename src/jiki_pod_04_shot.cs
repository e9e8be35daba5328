/*
 * Manages a pool of up to 30 single homing projectiles that accelerate upward, leave blue trails
 * and are drawn with hardware instancing. set_obj claims the next free slot of gameObjects, and
 * UpdateGameObjects advances the live prefix below gameObjectCount each frame. Finished shots are
 * swap-removed behind the count, and hit_check_damage and the index accessors read that same
 * prefix. Trail particles go to the jiki_shot_01_effect component the constructor registers with
 * the game, and bursts go to the shared All_effect pools. LoadContent must run before set_obj,
 * because it allocates the array.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using InstancePipeline;

using System.Xml.XPath;
using System.Xml.Serialization;

using System.Collections; //要素の追加
using System.Xml.Schema;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace jalvaNex
{
    class jiki_pod_04_shot : Microsoft.Xna.Framework.DrawableGameComponent
    {
        public const int InitialGameObjectCount = 30; //一度に表示するオブジェクトの数
        protected const int MAX = 40; //gameObjects配列のサイズ
        private EYE_STATE eye;
        private Game this_game;

        /// <summary>
        /// Slots below gameObjectCount are live. Slots past it keep removed objects, which set_obj
        /// reinitialises in place.
        /// </summary>
        jiki_shot_03_obj[] gameObjects = null;
        int gameObjectCount;
        System.Random rnd;//乱数

        Model mod;
        private InstancedModel instancedModel = null;
        /// <summary>
        /// These start with 50 entries. They are reallocated to a model part's MaxInstances when
        /// that is larger.
        /// </summary>
        Vector4[] instanceParam0 = new Vector4[50]; //座標
        Vector4[] instanceParam1 = new Vector4[50]; //回転
        Vector4[] instanceParam2 = new Vector4[50]; //カラー

        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        private All_effect all_e;

        /// <summary>
        /// Caps live shots. set_obj refuses to spawn past it, and UpdateGameObjects and
        /// hit_check_damage clamp the count down to it.
        /// </summary>
        int targetObjectCount = InitialGameObjectCount; //一度に表示するオブジェクトの数

        jiki_shot_01_effect effect;

        Vector3 jiki_pos = new Vector3(0, 0, 0);

        public jiki_pod_04_shot(Game game, EYE_STATE E, All_effect AL, int Random_Seed):base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new System.Random(Random_Seed);

            // The trail effect is its own game component, so it updates and draws on its own.
            // Dispose releases it here.
            effect = new jiki_shot_01_effect(game, E, AL, Random_Seed);
            game.Components.Add(effect);

            DrawOrder = 65;


        }

        protected override void Dispose(bool disposing)
        {
            effect.Dispose();

            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            // Only instancedModel is used when drawing. It is set to hardware instancing before
            // the pool is created.
            mod = Game.Content.Load<Model>("MODEL/jiki/jiki_shot_03");
            instancedModel = Game.Content.Load<InstancedModel>("MODEL/jiki/jiki_shot_03_in");
            instancedModel.SetInstancingTechnique(InstancingTechnique.HardwareInstancing, null);//ハードウェアインスタンシングあり

            InitializeGameObjects();
        }

        private void InitializeGameObjects() //オブジェクトを初期化する
        {
            gameObjects = new jiki_shot_03_obj[MAX];

            gameObjectCount = 0;
        }



        public void set_obj(Vector3 P,Vector3 RR)
        {
            // Spawns are flattened onto Z = 0.
            P.Z = 0;

            if (gameObjectCount < targetObjectCount)
            {
                Vector3 R1 = new Vector3(0,0.7f,0);
                // Only RR.Z from the caller is passed on, in the Z slot of the AR argument. RR.X
                // and RR.Y are ignored.
                Vector4 AR = new Vector4(0, 0, RR.Z, 0);

                Vector3 RR2 = Vector3.Zero;
                // A random value in [-7.5, 7.5) is passed as the shot's RR argument.
                RR2.Y = ((float)rnd.NextDouble() - 0.5f) * 15;

                if (gameObjectCount < targetObjectCount)
                {
                    Vector4 S1 = new Vector4(0f, 0.4f, 1.2f, 1);
                    // The post-increment claims the slot, and the following lines address the new
                    // shot as gameObjectCount - 1. rnd.Next(-10, 10) yields an integer from -10 to
                    // 9.
                    gameObjects[gameObjectCount++].set_obj(P, 360, 2.8f, 0, R1, AR, RR2, S1, rnd.Next(-10, 10));

                    gameObjects[gameObjectCount - 1].set_HP(50);
                    gameObjects[gameObjectCount - 1].set_damage(100);
                    gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(2.5f, 0, 0, 10));

                    // The new shot locks on to the id the shared target tracker currently
                    // supplies, along with that target's position.
                    int ti = all_e.target.get_ID();
                    gameObjects[gameObjectCount - 1].set_target(ti, all_e.target.get_pos(ti));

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
            // i advances only past surviving shots. After void_obj, slot i holds the former last
            // shot, which is processed next in the same pass.
            for (int i = 0; i < gameObjectCount; )
            {
                if (gameObjects[i].Update(1.1f,eye))
                {
                    //途中

                    if (gameObjects[i].Velocity.Y < 1.5f)
                    {
                        gameObjects[i].Velocity.Y += 0.02f;
                    }


                    // Every flying shot drops a blue trail particle each update.
                    effect.set_obj(20, gameObjects[i].Position, 1.2f, 0.05f, new Vector4(0.1f, 0.4f, 1.5f, 1));
                    i++;


                }
                else
                {
                    //寿命消滅
                    if (gameObjects[i].HP < 0 || gameObjects[i].LifeTime <= 0)
                    {
                        all_e.atk_bom.set_obj(gameObjects[i].Position, 15, 8, -0.5f, 50, Vector4.One,0);
                        // Type 1 takes the else branch of set_bom, which adds a single
                        // half-transparent burst on top of atk_bom.
                        set_bom(i,1);
                        all_e.se.play_se_bom(3);


                    }

                    void_obj(i);

                }
            }

            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

        }

        private void void_obj(int i)
        {
            // Swap-remove. With 5 live shots, removing i = 1 puts slot 4 into slot 1 and the
            // removed object into slot 4, and the count drops to 4.
            jiki_shot_03_obj o = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = o;
        }

        private void set_bom(int i ,int type)
        {
            // Type 0 makes the full burst with smoke and two light streaks. Every other type makes
            // one faint bom_ef puff.
            if (type == 0)
            {
                Vector4 C = gameObjects[i].color;
                C.W = 1f;
                all_e.bom_ef.set_obj_3(gameObjects[i].Position, 4, 1.1f,3, 1.8f, C);

                all_e.bom_ef_3.set_obj(gameObjects[i].Position, 60, 8, -0.2f, C);


                float num = 2; //生成数
                // Two streaks are spaced 180° apart from a random base angle in [0°, 180°). Each
                // starts at size 7.5 to 11.25 and shrinks by 5% of that per step.
                float RR1 = 180 * (float)rnd.NextDouble();
                for (float q = 0; q < num; q++)
                {
                    float sc = (3 + (float)rnd.NextDouble() * 1.5f)*2.5f;
                    all_e.light_01.set_obj(gameObjects[i].Position, 15,
                                    new Vector3(0, 0.35f, 0),
                                    new Vector3(0, 0, (360 / num) * q + RR1), 
                                    Vector3.Zero, sc, -sc * 0.05f, C);
                }
            }
            else
            {
                Vector4 C = gameObjects[i].color;
                C.W = 0.5f;
                all_e.bom_ef.set_obj(gameObjects[i].Position, 1, 0, C);

            }

        }




        public float hit_check_damage(Vector3 P,Vector4 H,float D)
        {
            // With no live shots, 0 is returned without consulting the hit-type lookup.
            if (gameObjectCount == 0)
            {
                return 0; //オブジェクトが1つもないので判定なし
            }

            float ret = 0;
            for (int i = 0; i < gameObjectCount; i++)
            {
                float dz = P.Z - gameObjects[i].Position.Z;
                // This rejects on Z distance first, using the same squared threshold as the XY
                // test.
                if (dz * dz > gameObjects[i].get_hit_range() + H.X * H.X) 
                {
                    continue;
                }
                Vector3 Q = gameObjects[i].Position - P;
                Vector2 distv = new Vector2(Q.X,Q.Y);
                // The hit test compares squared XY distance with get_hit_range() plus H.X squared.
                // If get_hit_range() is 4 and H.X is 2, an offset of (2, 1) with a squared
                // distance of 5 is under 8 and counts as a hit.
                if (distv.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                {
                    float h_type = all_e.get_hit_type(0,H.W);
                    // The full burst is shown only when all_e.get_hit_type(0, H.W) returns 1. HP
                    // loss is D either way.
                    if (h_type == 1)
                    {
                        set_bom(i, 0);
                     }
                    // The returned total sums the damage of every shot touched in this call.
                    ret += gameObjects[i].get_damage();
                    gameObjects[i].add_HP(-D);
                }

            }
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

            // A sum of 0 or below is reported as 0.
            if (ret > 0) return ret;
            return 0;
        }

        /// <summary>
        /// This returns the live count. Valid getter indices run from 0 to this value minus one.
        /// </summary>
        public int get_max()
        {
            return gameObjectCount;
        }
        public Vector3 get_pos(int i)
        {
            Vector3 V3 = Vector3.Zero;
            // Indices above gameObjectCount return Vector3.Zero without reading the array.
            if (i <= gameObjectCount)
            {
                V3 = gameObjects[i].Position;
            }
            return V3;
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
        /// Applies D as HP loss. Removal happens on the next UpdateGameObjects pass, once the
        /// shot's Update returns false.
        /// </summary>
        public void set_damage(int i, float D)
        {
            if (i <= gameObjectCount)
            {
                gameObjects[i].add_HP(-D);

            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (gameObjectCount < 1)
            {
                return;
            }

            DrawGameObjects();
        }

        private void DrawGameObjects()
        {
            DrawGameObjectsWithShaderInstancing(1);
        }

        private void DrawGameObjectsWithShaderInstancing(float scl)
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // Ensure parameter arrays are large enough for the maximum number of supported instances
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }

                Effect effect = part.Effect;
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());//view , projection,eye position


                int index = 0;
                while (index < gameObjectCount)
                {
                    int instanceIndex = 0;
                    // Shots are drawn in batches of at most part.MaxInstances. With 35 live shots
                    // and a limit of 30, that means draws of 30 and then 5.
                    int count = Math.Min(gameObjectCount - index, part.MaxInstances);
                    while (instanceIndex < count)
                    {

                        instanceParam0[instanceIndex].X = gameObjects[index].Position.X;
                        instanceParam0[instanceIndex].Y = gameObjects[index].Position.Y;
                        instanceParam0[instanceIndex].Z = gameObjects[index].Position.Z;
                        instanceParam0[instanceIndex].W = gameObjects[index].Scale*scl;

                        instanceParam1[instanceIndex].X = gameObjects[index].RotateAxis.X;
                        instanceParam1[instanceIndex].Y = gameObjects[index].RotateAxis.Y;
                        instanceParam1[instanceIndex].Z = gameObjects[index].RotateAxis.Z;
                        instanceParam1[instanceIndex].W = gameObjects[index].Rotation;

                        // The tint is fixed at 1 for every shot.
                        instanceParam2[instanceIndex].X = 1;
                        instanceParam2[instanceIndex].Y = 1;
                        instanceParam2[instanceIndex].Z = 1;
                        instanceParam2[instanceIndex].W = 1;

                        instanceIndex++;
                        index++;
                    }

                    // Whole arrays are uploaded per batch. Stale entries beyond count are not
                    // drawn, because part.Draw(count) limits the instances rendered.
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    effect.CommitChanges();
                    part.Draw(count);
                }

                part.End();
            }
        }

        /// <summary>
        /// Always returns 0. Damaging collisions go through hit_check_damage.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }


    }
}
