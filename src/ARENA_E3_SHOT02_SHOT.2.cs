/*
 * Pools the spinning bullets fired by the pods, moves and fades them each tick, tests them against
 * a hit shape and draws them with instancing. set_obj appends a bullet at the end of the live
 * range. UpdateGameObjects advances every bullet and swap-removes those whose alpha reaches zero.
 * hit_check_damage_sord returns damage from at most one bullet per call and spawns the matching
 * hit effect.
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
    class ARENA_E3_SHOT02_SHOT : Shot_base_enemy
    {

        public const int InitialGameObjectCount = 120;
        protected const int MAX = 180;
        private EYE_STATE eye;
        Game this_game;
        private A03_shot_03_obj[] gameObjects; //モデル描画用
        private int gameObjectCount;
        private System.Random rnd;

        Model mod;
        InstancedModel instancedModel;
        int targetObjectCount = InitialGameObjectCount;
        Vector4[] instanceParam0 = new Vector4[30];	// pos+scl
        Vector4[] instanceParam1 = new Vector4[30];	// rotAxis+rot

        public ARENA_E3_SHOT02_SHOT(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game)
        {
            this_game = game;
            eye = E;
            all_e = AL;
            rnd = new System.Random(Random_Seed);


            
            this.DrawOrder = 65;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            mod = this_game.Content.Load<Model>("MODEL/jiki/jiki_pod_07_shot");
            instancedModel =
               this_game.Content.Load<InstancedModel>("MODEL/jiki/jiki_pod_07_shot_in");
            // Hardware instancing is requested here, unlike the pods. Transforms still reach the
            // effect through the ShaderInstanceParams arrays.
            instancedModel.SetInstancingTechnique(InstancingTechnique.HardwareInstancing, null);

            InitializeGameObjects();
        }

        private void InitializeGameObjects()
        {
            // Bullet storage exists only after LoadContent, so set_obj must not be called before
            // content has loaded.
            gameObjects = new A03_shot_03_obj[MAX];
            gameObjectCount = 0;
        }

        public void set_obj(Vector3 P, Vector3 R, float S, float SC)
        {
            // Bullets are flattened to Z = 0, the same plane as the pods that fire them.
            P.Z = 0;
            if (gameObjectCount < targetObjectCount)
            {
                // R.Z becomes the starting heading in degrees, and R.X and R.Y are stored as
                // move_roll.
                Vector3 V = R;

                // With S = 2 from the pods, each bullet steps 2 units per tick while turning 15
                // degrees, so it traces a loop of 24 steps.
                gameObjects[gameObjectCount++].set_obj(S, P, R.Z,new Vector2(V.X,V.Y), 1);
            }
        }

        protected override void UpdateGameObjects(float dt)
        {
            for (int i = 0; i < gameObjectCount; i++)
            {
                // Once a bullet is above Y = 100 it loses 0.1 alpha per tick and is removed after
                // roughly ten ticks. Bullets below that line never fade.
                if (gameObjects[i].pos.Y > 100)
                    gameObjects[i].alfa -= 0.1f;
                gameObjects[i].update();

                if (gameObjects[i].alfa <= 0)
                    void_obj(i);
            }

            // Trims the live count if targetObjectCount has been lowered below it.
            if (targetObjectCount < gameObjectCount)
                gameObjectCount = targetObjectCount;
        }

        /// <summary>
        /// Swap-removes bullet i with the last live one. The bullet moved into slot i is next
        /// updated on the following frame.
        /// </summary>
        private void void_obj(int i)
        {
            A03_shot_03_obj w = gameObjects[i];
            gameObjects[i] = gameObjects[--gameObjectCount];
            gameObjects[gameObjectCount] = w;
        }

        /// <summary>
        /// Tests each live bullet with index 0 against a sphere of radius H.X + H.W around P, and
        /// skips the test when both are zero. The loop stops at the first bullet in range, and that
        /// bullet stays in the pool.
        /// </summary>
        public float hit_check_damage_sord(Vector3 P, Vector4 H, float D)
        {
            float damage = 0;
            for (int i = 0; i < gameObjectCount; i++)
            {
                float l = (P - gameObjects[i].pos).Length();
                float l_d = (new Vector2(P.X, P.Y) - new Vector2(gameObjects[i].pos.X, gameObjects[i].pos.Y)).Length(); //Z軸無視

                if (gameObjects[i].index == 0  )//敵の攻撃防止
                {
                    if (H.X != 0 || H.W != 0)
                        if (l < H.X + H.W)
                        {
                            if (D != -999)
                            {
                                // A normal contact adds 1/500. When D is -999, the sword rule
                                // instead adds 5 if the bullet is also within 2 * H.X on the XY
                                // plane, else 1/15000. For example, with H.X = 1.5 and H.W = 0, a
                                // bullet 1.4 units away is hit and scores 5 since 1.4 < 3.
                                damage += (1f / 500);
                                set_bom(i, 2);
                            }
                            else//剣当たり判定
                            {
                                if (H.X * 2 > l_d)
                                {
                                    
                                    damage += 5;
                                    set_bom(i, 3);
                                }
                                else
                                    damage += (1f / 15000);
                            }
                            break;
                        }
                }
            }

            return damage;
        }

        /// <summary>
        /// The types are independent checks. Type 0 is a small white burst. Type 1 is a large burst
        /// with light streaks and also resets alpha to 1. Type 2 is the contact spark and type 3
        /// the sword-cut burst.
        /// </summary>
        private void set_bom(int i, int type)
        {
            if (type == 0)
                all_e.bom_ef.set_obj(gameObjects[i].pos, 2, 0, new Vector4(white.X, white.Y, white.Z, 1));
            if (type == 1)
            {
                gameObjects[i].alfa = 1;
                all_e.bom_ef_2.set_obj_3(gameObjects[i].pos, 12, 0.4f, 3, 1.0f, new Vector4(white.X, white.Y, white.Z, 1));

                // 360 / LNG is 36 with LNG = 10, so the ten streaks fan evenly from J, a random
                // start angle between 0 and 180.
                float LNG = 10; float J = (float)rnd.NextDouble() * 180;
                for (float u = 0; u < LNG; u++)
                {
                    float speed = (3 + (((float)rnd.NextDouble() * 1.5f)));
                    all_e.light_01.set_obj(gameObjects[i].pos, 15, new Vector3(0, 0.5f, 0), new Vector3(0, 0, (360 / LNG) * u + J), Vector3.Zero, speed, -speed * 0.05f, new Vector4(white.X, white.Y, white.Z, 1));
                }
            }
            if (type == 2) //剣の当たり判定
            {
                all_e.bom_ef.set_obj(gameObjects[i].pos, 6, 3, new Vector4(white.X, white.Y, white.Z, 1));
            }
            if (type == 3) //剣で切ったぞーエフェクト
            {
                all_e.bom_ef.set_obj(gameObjects[i].pos, 4, 0, new Vector4(white.X, white.Y, white.Z, 1));
            }
        }

        public override void Draw(GameTime gameTime)
        {
            // skip raster graphics calculate
            if (gameObjectCount < 1)
            {
                return;
            }

                // Bullets draw with DestinationBlend InverseSourceAlpha, and the blend is set to
                // One afterwards.
                base.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            DrawGameObjects();
            base.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
        }

        private void DrawGameObjects()
        {
            DrawGameObjectsWithShaderInstancing();
        }

        private void DrawGameObjectsWithShaderInstancing()
        {
            foreach (InstancedModelPart part in instancedModel.ModelParts)
            {
                // ensure instance parameter arrays are large enough for this ModelPart
                if (instanceParam0.Length < part.MaxInstances)
                {
                    instanceParam0 = new Vector4[part.MaxInstances];
                    instanceParam1 = new Vector4[part.MaxInstances];
                }

                Effect effect = part.Effect;

                part.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

                // loop over gameObjects, rendering in batches of ModelPart.MaxInstances
                for (int iObj = 0; iObj < gameObjectCount; )
                {
                    int instanceCount = Math.Min(gameObjectCount - iObj, part.MaxInstances);

                    for (int i = 0; i < instanceCount; ++i)
                    {
                        instanceParam0[i].X = gameObjects[iObj].pos.X;
                        instanceParam0[i].Y = gameObjects[iObj].pos.Y;
                        instanceParam0[i].Z = gameObjects[iObj].pos.Z;
                        // Scale is fixed at 0.5 for every bullet. Params1 carries only the Z roll,
                        // in degrees as stored, with the current alpha in W.
                        instanceParam0[i].W = 0.5f;

                        instanceParam1[i].X = 0;
                        instanceParam1[i].Y = 0;
                        instanceParam1[i].Z = gameObjects[iObj].roll_z;
                        instanceParam1[i].W = gameObjects[iObj].alfa;

                        ++iObj;
                    }

                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    effect.CommitChanges();

                    part.Draw(instanceCount);
                }
                part.End();
            }
        }

        /// <summary>
        /// Always returns 0; bullet damage comes only from hit_check_damage_sord.
        /// </summary>
        public virtual float hit_check(Vector3 P, Vector4 H)
        {
            return 0;
        }
    }
}
