/*
 * A pool of up to 100 bullets that are spawned by set_obj, stepped and culled in Update,
 * collision-tested by hit_check_damage, and drawn in batches with shader instancing. Live bullets
 * occupy indices 0 to gameObjectCount - 1. A removal swaps the dead bullet with the last live one,
 * so order is not kept, and an index read earlier can name a different bullet after the next
 * update. Each bullet records all_e.target's current ID at spawn, leaves a trail through the owned
 * jiki_shot_01_effect once fast enough, and triggers all_e's explosion effects when it dies of
 * damage or age.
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
    class jiki_pod_05_shot : Microsoft.Xna.Framework.DrawableGameComponent
    {
        /// <summary>
        /// Live bullets are capped at 100, while the object array and instance buffer hold 110.
        /// </summary>
        public const int InitialGameObjectCount = 100;
        protected const int MAX = InitialGameObjectCount + 10;	// 110

        EYE_STATE eye;

        private Game this_game;

        private int targetObjectCount = InitialGameObjectCount;
        /// <summary>
        /// Slots from gameObjectCount upward keep dead entries that set_obj overwrites for reuse.
        /// </summary>
        private jiki_shot_03_obj[] gameObjects;
        private int gameObjectCount;

        System.Random rnd;

        Model mod;

        InstancedModel instancedModel;
        /// <summary>
        /// Per-instance shader constants for one batch. They are grown at draw time to a part's
        /// MaxInstances when that exceeds 50.
        /// </summary>
        private Vector4[] instanceParam0 = new Vector4[50];
        private Vector4[] instanceParam1 = new Vector4[50];
        private Vector4[] instanceParam2 = new Vector4[50];
        private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

        Vector3 jiki_pos = new Vector3(0.0f, 0.0f, 0.0f);

        All_effect all_e;

        /// <summary>
        /// Trail effect owned by this pool; created and registered in the constructor and disposed
        /// in Dispose.
        /// </summary>
        jiki_shot_01_effect effect;

        public jiki_pod_05_shot(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;

            eye = E;
            all_e = AL;

            //記憶させる
            rnd = new System.Random(Random_Seed);

            effect = new jiki_shot_01_effect(game, E, AL, Random_Seed);
            game.Components.Add(effect);

            // 2D・3D描画時描画順Ｐ
            this.DrawOrder = 65;
        }

        protected override void Dispose(bool disposing)
        {
            effect.Dispose();

            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/jiki/jiki_shot_03");

            instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/jiki_shot_03_in");
            // Selects the shader-instancing path that DrawGameObjectsWithShaderInstancing feeds
            // through the ShaderInstanceParams arrays.
            instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

            // gameObjects exists only from here on, so set_obj and Update depend on LoadContent
            // having run first.
            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            // Setting the count to zero discards every live bullet.
            gameObjects = new jiki_shot_03_obj[MAX];
            gameObjectCount = 0;
        }

        // H ゲームオブジェクトの生成
        public void set_obj(Vector3 P, Vector3 RR)
        {
            // Bullets are always placed on the Z = 0 plane, whatever the spawn point.
            P.Z = 0.0f;

            // Requests beyond the 100-bullet cap are dropped without notice.
            if (gameObjectCount < targetObjectCount)
            {
                // Start velocity is (0, 0.1, 0), the rotation comes from the caller's Z roll, and
                // a random Y spin falls between -7.5 and 7.5.
                Vector3 sp = new Vector3(0.0f, 0.1f, 0.0f);
                Vector4 rt = new Vector4(0.0f, 0.0f, RR.Z, 0.0f);
                Vector3 roll = Vector3.Zero;

                roll.Y = ((float)rnd.NextDouble() - 0.5f) * 15.0f;


                if (gameObjectCount < targetObjectCount)
                {
                    Vector4 colr = new Vector4(0.0f, 1.0f, 0.25f, 1.0f);

                    // The next free slot is overwritten through set_obj; the last argument is a
                    // random integer from -10 to 9.
                    gameObjects[gameObjectCount++].set_obj(P, 360.0f, 4.0f, 0.0f, sp, rt, roll, colr, rnd.Next(-10, 10));

                    gameObjects[gameObjectCount - 1].set_HP(100.0f);
                    gameObjects[gameObjectCount - 1].set_damage(100.0f);
                    gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(4.5f, 0.0f, 0.0f, 10.0f));
                    // The target is fixed at spawn: all_e.target's current ID and that target's
                    // position at this moment.
                    int n = all_e.target.get_ID();
                    gameObjects[gameObjectCount - 1].set_target(n, all_e.target.get_pos(n));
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
            // i advances only for live bullets. A removed bullet is replaced by the former last
            // entry, which then has to be processed at the same index.
            for (int i = 0; i < gameObjectCount; )
            {
                // A false result from Update(1.1f, eye) means the bullet is to be removed this
                // frame.
                if (gameObjects[i].Update(1.1f, eye) == true)
                {
                    // Speed grows 5% per frame until it reaches 1 and may overshoot slightly (0.98
                    // becomes about 1.03). From the spawn speed of 0.1, it takes 19 frames to pass
                    // 0.25 and start the trail, and 48 to pass 1.
                    if (gameObjects[i].Velocity.Y < 1.0f)
                    {
                        gameObjects[i].Velocity.Y *= 1.05f;
                    }

                    if (gameObjects[i].Velocity.Y > 0.25f)
                    {
                        effect.set_obj(15.0f, gameObjects[i].Position, 1.5f, 0.0f, new Vector4(0.0f, 1.0f, 0.2f, 0.8f));
                    }
                    i++;
                }
                else
                {
                    // Only bullets that died from damage (HP below zero) or old age explode with
                    // sound; any other removal is silent.
                    if (gameObjects[i].HP < 0.0f || gameObjects[i].LifeTime <= 0.0f)
                    {
                        set_bom(i, 1);
                        all_e.se.play_se_bom(3);
                    }

                    void_obj(i);
                }
            }

            // Keeps the live count within the cap.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }


        /// <summary>
        /// Constant-time removal: swap with the last live slot and shrink the count, leaving the
        /// dead object in the tail slot.
        /// </summary>
        void void_obj(int i)
        {
            jiki_shot_03_obj tmp = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = tmp;
        }


        //ボム
        void set_bom(int i, int type)
        {
            // Type 1 is the full death explosion: a blast, two burst effects and a light. Any
            // other type draws only a half-transparent hit flash at the bullet.
            if (type == 1)
            {
                all_e.atk_bom.set_obj(gameObjects[i].Position, 10, 6.0f, -0.3f, 150, Vector4.One, 0);

                //爆発エフェクト
                Vector4 colr = gameObjects[i].color;
                // Death effects use the bullet's color at full opacity.
                colr.W = 1.0f;

                all_e.bom_ef_2.set_obj_3(gameObjects[i].Position, 3, 1.1f, 1.5f, 1.8f, colr);

                all_e.bom_ef_3.set_obj(gameObjects[i].Position, 10.0f, 10.0f, -0.5f, colr);


                //ライトエフェクトばら撒く
                float pn = 1.0f;
                // With pn = 1 the loop runs once, so the light's angle is just phi2, a random 0 to
                // 180 degrees; scl ranges from 10.5 to 14.
                float phi2 = ((float)rnd.NextDouble()) * 180.0f;

                for (float lp = 0; lp < pn; lp++)
                {
                    float scl;

                    scl = (3.0f + ((float)rnd.NextDouble()) * 1.0f) * 3.5f;

                    all_e.light_01.set_obj(gameObjects[i].Position, 15.0f,
                        new Vector3(0.0f, 0.35f, 0.0f), new Vector3(0.0f, 0.0f, 360.0f / pn * lp + phi2), Vector3.Zero,
                            scl, -scl * 0.05f, colr);
                }


                return;
            }

            //弾エフェクト
            Vector4 colrb = gameObjects[i].color;
            colrb.W = 0.5f;

            all_e.bom_ef.set_obj(gameObjects[i].Position, 1, 0, colrb);
        }

        /// <summary>
        /// Adds up the damage of every live bullet overlapping the object at P, using H.X as its
        /// radius, and lowers each such bullet's HP by D. Bullets are not removed here; that is
        /// left to UpdateGameObjects.
        /// </summary>
        public float hit_check_damage(Vector3 P, Vector4 H, float D)
        {
            if (gameObjectCount == 0)
            {
                return 0.0f;
            }

            float ret = 0.0f;

            for (int i = 0; i < gameObjectCount; i++)
            {
                // Cheap Z rejection comes first. get_hit_range is compared directly with squared
                // distances, plus H.X squared.
                float dz = P.Z - gameObjects[i].Position.Z;
                if (dz * dz > (gameObjects[i].get_hit_range() + H.X * H.X))
                {
                    continue;
                }
                Vector3 diff = (gameObjects[i].Position - P);
                Vector2 diff2 = new Vector2(diff.X, diff.Y);
                // The full test uses only the XY distance. For example, a hit range of 20 and H.X
                // = 2 give 24, so an offset of (3, 3), squared 18, counts as a hit.
                if (diff2.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
                {
                    // Every overlapping bullet shows a hit flash and adds its full damage, so
                    // several bullets can land in one call.
                    set_bom(i, 0);

                    ret += gameObjects[i].get_damage();
                    gameObjects[i].add_HP(-D);
                }
            }

            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }

            if (ret > 0.0f)
            {


                return ret;
            }

            return 0.0f;

        }
        /// <summary>
        /// Returns the live count, not the array capacity.
        /// </summary>
        public int get_max()
        {
            return gameObjectCount;
        }

        public Vector3 get_pos(int i)
        {
            Vector3 ret = Vector3.Zero;

            // Indices above gameObjectCount return Vector3.Zero; get_hit_size, get_damage and
            // set_damage below use the same bound.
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
            DrawGameObjectsWithShaderInstancing(1.0f);
        }

        private void DrawGameObjectsWithShaderInstancing(float scl)
        {

            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // Buffers grow to the largest MaxInstances of any part and are never shrunk.
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                    instanceParam2 = new Vector4[part.MaxInstances];
                }

                // This local is the part's shader, not the trail effect field.
                Effect effect = part.Effect;
                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                // Draws in batches of at most MaxInstances, with offset advancing inside the inner
                // loop. For example, 100 bullets with MaxInstances 40 draw as 40, 40 and 20.
                for (int offset = 0; offset < gameObjectCount; )
                {
                    int thisLoop = Math.Min(gameObjectCount - offset, part.MaxInstances);

                    for (int i = 0; i < thisLoop; )
                    {
                        // Each instance packs position plus scale in params 0, rotation axis plus
                        // angle in params 1, and an all-ones tint in params 2.
                        instanceParam0[i].X = gameObjects[offset].Position.X;
                        instanceParam0[i].Y = gameObjects[offset].Position.Y;
                        instanceParam0[i].Z = gameObjects[offset].Position.Z;
                        instanceParam0[i].W = gameObjects[offset].Scale * scl;

                        instanceParam1[i].X = gameObjects[offset].RotateAxis.X;
                        instanceParam1[i].Y = gameObjects[offset].RotateAxis.Y;
                        instanceParam1[i].Z = gameObjects[offset].RotateAxis.Z;
                        instanceParam1[i].W = gameObjects[offset].Rotation;

                        instanceParam2[i].X = 1.0f;
                        instanceParam2[i].Y = 1.0f;
                        instanceParam2[i].Z = 1.0f;
                        instanceParam2[i].W = 1.0f;

                        i++;
                        offset++;
                    }

                    // The whole arrays are uploaded, but part.Draw renders only the first thisLoop
                    // entries; later ones may still hold data from an earlier batch.
                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    effect.CommitChanges();

                    part.Draw(thisLoop);
                }

                part.End();
            }
        }
        /// <summary>
        /// Always returns 0; collision damage for this pool goes through hit_check_damage.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0.0f;
        }
    }
}
