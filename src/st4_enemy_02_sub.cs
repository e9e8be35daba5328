/*
 * Drives a pool of small fragment enemies held in the inherited gameObjects array. set_obj_TP adds
 * a fragment with a fixed speed, a heading and a turn rate. UpdateGameObjects runs each fragment
 * through a frame-counted schedule of surfacing, damping its Y spin, turning and finally falling
 * away, and removes dead fragments with score, item and explosion effects. shot_motion is a 0–100
 * gauge that the draw pass uses to scale and fade the model parts.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InstancePipeline;

namespace jalvaNex
{
    //小破片
    //is Component!!
    class st4_enemy_02_sub : CHARACTER_INC//専用 Component
    {
        private const int  MOD_MAX = 1;//aboutModel
        private float wave_timer;

        /// <summary>
        /// damage and DrawOrder are the same for every fragment. mod_name[0] is the only model path
        /// set here.
        /// </summary>
        public st4_enemy_02_sub(int id, Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, AL, 1, Random_Seed) //MAXの中からidをコール
        {
            ID = id;
            ID_count = 0;

            mod_name[0] = @"MODEL/ENEMY/ST4/e02sub/enemy_02_sub";

            damage = 100;

            DrawOrder = 50;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        protected override void UpdateGameObjects()
        {
            // wave_timer advances 4 degrees per update and wraps into 0–360. The draw pass hands
            // it to the shader in radians, so the wave repeats every 90 updates.
            wave_timer += 4;
            if (wave_timer > 360) wave_timer -= 360;

            // i advances only for surviving fragments, so after void_obj the same index is
            // examined again.
            for (int i = 0; i < gameObjectCount; )
            {
                if (gameObjects[i].Update(lost_range, eye))
                {

                    #region 時差で行動
                    // While below Z = 0, a fragment rises toward it: Z gains 0.25 and is then
                    // damped, so -10 becomes (-10 + 0.25) * 0.9985 ≈ -9.735. Decrementing
                    // action_timer while submerged holds back the timed phases below, and Z is
                    // held at 0 once reached.
                    if (gameObjects[i].Position.Z < 0)
                    { 
                        gameObjects[i].Position.Z +=  0.25f;
                        gameObjects[i].Position.Z *=  0.9985f;
                        gameObjects[i].action_timer--;
                    }
                    else
                    {
                        gameObjects[i].Position.Z = 0;
                    }

                    // The windows chained through a and b are tested against action_timer. Frames
                    // 3–29 damp the Y spin by 0.95 per frame and frames 31–89 damp it by 0.9.
                    // Frames 61–539 and 541–859 add RollV.Z to move_roll.Z. Past 860 the fragment
                    // falls away.
                    float a = 30;
                    if (gameObjects[i].action_timer > 2 && gameObjects[i].action_timer < a) gameObjects[i].RotateAxis.Y *= 0.95f;

                    float b = a;
                    a += 60;
                    if (gameObjects[i].action_timer > b && gameObjects[i].action_timer < a) gameObjects[i].RotateAxis.Y *= 0.9f;

                    b = a;
                    a += 30;

                    b = a;
                    a += 420;
                    if (gameObjects[i].action_timer > b - 60 && gameObjects[i].action_timer < a) gameObjects[i].move_roll.Z += gameObjects[i].RollV.Z;

                    b = a;
                    a += 320;
                    if (gameObjects[i].action_timer > b && gameObjects[i].action_timer < a) gameObjects[i].move_roll.Z += gameObjects[i].RollV.Z;

                    b = a;
                    a += 210;
                    // Falling phase: Velocity.Y drops by 0.01 each frame, and the velocity, turned
                    // by shot_roll.Z degrees, is added to Position. shot_motion shrinks here,
                    // whereas in all earlier phases it grows.
                    if (gameObjects[i].action_timer > b)
                    {
                        gameObjects[i].Velocity.Y -= 0.01f;
                        Vector3 p = gameObjects[i].Velocity;
                        p = Vector3.Transform(p, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].shot_roll.Z)));
                        gameObjects[i].Position += p;

                        shot_motion_update(i, 0);
                    }
                    else
                    {
                        shot_motion_update(i, 1);
                    }

                    gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                    gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(MathHelper.ToRadians(gameObjects[i].move_roll.Z));
                    gameObjects[i].Rotation = FastMath.NormalizeRotation(gameObjects[i].Rotation + MathHelper.ToRadians(1));

                    //color
                    float sinwave = (float)Math.Sin(MathHelper.ToRadians(gameObjects[i].action_timer * 1.0f));
                        sinwave = (sinwave + 1.0f) * 0.5f;
                        gameObjects[i].Tex_scale =0.5f +  0.5f * sinwave;

                    i++;
                    #endregion
                }
                else
                {
                    //get bom
                    if (gameObjects[i].HP < 0 & gameObjects[i].HP > -9999)
                    {
                        set_bom(i);
                        all_e.item.set_obj(gameObjects[i].Position, 45, gameObjects[i].color * 2.0f, 2.5f, 0.7f, 60f * 3);
                        all_e.add_score(5000f);

                        all_e.se.play_se_bom(1);
                    }


                    void_obj(i);
                }
            }

            // If the allowed count was lowered, the live count is cut down to it after the pass.
            if (targetObjectCount < gameObjectCount) gameObjectCount = targetObjectCount;
        }

        /// <summary>
        /// stm &gt; 0 raises shot_motion by 10 per call, and otherwise it is lowered by 2. Each
        /// side clamps on the call after crossing its bound: 95 becomes 105 and then 100, and 1
        /// becomes -1 and then 0.
        /// </summary>
        private void shot_motion_update(int i, float stm)
        {
            if (stm > 0)
            {
                if (gameObjects[i].shot_motion < 100)
                {
                    gameObjects[i].shot_motion +=10; ;
                }
                else
                {
                    gameObjects[i].shot_motion = 100;
                }
            }
            else
            {
                if (gameObjects[i].shot_motion > 0)
                {
                    gameObjects[i].shot_motion -= 2f ;
                }
                else
                {
                    gameObjects[i].shot_motion = 0;
                }
            }
        }

        public override void set_bom(int i)
        {
            base.set_bom(i);
            all_e.bom_ef_3.set_obj(gameObjects[i].Position, 25, 4f, 0.6f, new Vector4(1f, 0.4f, 0, 1));
        }

        //突進だけの破片を準備
        public void set_obj_TP(                        Vector3 P, float S, 
                            Vector3 TR, float rs, int act)
        {
            // Does nothing when the pool is already at targetObjectCount. The fragment moves at
            // 0.1 along its local Y, with its heading set to TR.Z + 180 degrees, which reverses
            // it. Only TR.Z is read from TR.
            if (gameObjectCount < targetObjectCount)
            {

                Vector3 Mtr = new Vector3(0, 0.1f, 0);//move tra
                Vector4 Mext = new Vector4(0, 0, TR.Z + 180, 0);// move ext

                Vector3 R = Vector3.Zero;
                if (R.Z == 0) R.Z = 1;
                               
                gameObjects[gameObjectCount++].set_obj(P, P, S,
                                                     Mtr, Mext, R,
                                                     new Vector4(1, 1, 1, 1), 0);

                // rs becomes the per-frame turn that UpdateGameObjects adds to move_roll.Z during
                // the turning windows.
                gameObjects[gameObjectCount - 1].RollV.Z = rs;


                // HP grows with difficulty: get_dif() = 2 gives 10000 + 2 * 5000 = 20000.
                float hp = 10000f + (all_e.get_dif() * 5000);
                gameObjects[gameObjectCount - 1].set_HP(hp);
            }
        }



        protected override void DrawGameObjectsWithShaderInstancing()
        {
            for (int j = 0; j < M_MAX; j++)
            {
                int modelPartCount = 0;

                foreach (InstancedModelPart Part in instancedModel[j].ModelParts)
                {

                    if (instanceParam0.Length < Part.MaxInstances)
                    {
                        instanceParam0 = new Vector4[Part.MaxInstances];
                        instanceParam1 = new Vector4[Part.MaxInstances];
                        instanceParam2 = new Vector4[Part.MaxInstances];
                    }

                    Effect effect = Part.Effect;

                    float U_alfa = 1f;

                    //==
                    Vector3 C = effect.Parameters["EmissiveColor"].GetValueVector3();

                    effect.Parameters["timer"].SetValue(MathHelper.ToRadians(wave_timer));

                    // An EmissiveColor longer than 1 sets BL = 1, which is passed to both
                    // Begin_tec and End_tec.
                    int BL = 0;
                    if (C.Length() > 1.0f) BL = 1;

                    Part.Begin_tec(eye.get_view(), 
                        eye.get_projection(), 
                        eye.get_eye_pos(), BL);

                    //==

                    for (int i = 0; i < gameObjectCount; )
                    {
                        // Objects are sent in batches of at most MaxInstances, so 250 fragments
                        // with MaxInstances 100 draw as 100, 100 and 50.
                        int instanceCount = Math.Min(gameObjectCount - i, Part.MaxInstances);

                        // Copy matrices from object array into buffer
                        for (int j1 = 0; j1 < instanceCount; j1++)
                        {

                            instanceParam0[j1].X = gameObjects[i].Position.X;
                            instanceParam0[j1].Y = gameObjects[i].Position.Y;
                            instanceParam0[j1].Z = gameObjects[i].Position.Z - 2f;

                            instanceParam1[j1].X = gameObjects[i].RotateAxis.X;
                            instanceParam1[j1].Y = gameObjects[i].RotateAxis.Y;
                            instanceParam1[j1].Z = gameObjects[i].RotateAxis.Z;
                            instanceParam1[j1].W = gameObjects[i].Rotation;
                            // The first part of each model shrinks to 20% of Scale as shot_motion
                            // goes from 100 to 0. Later parts scale with shot_motion alone, vanish
                            // at 0, and take their Z rotation from shot_roll.Z instead.
                            if (modelPartCount == 0)
                            {
                                instanceParam0[j1].W = gameObjects[i].Scale * (1f - ((100f - gameObjects[i].shot_motion) / 100f * 0.80f));
                            }

                            if (modelPartCount > 0)
                            {

                                instanceParam0[j1].W = gameObjects[i].Scale * ((gameObjects[i].shot_motion /100f));
                                instanceParam1[j1].Z = MathHelper.ToRadians(gameObjects[i].shot_roll.Z);
                            }

                            instanceParam2[j1].X = gameObjects[i].color.X;
                            instanceParam2[j1].Y = gameObjects[i].color.Y;
                            instanceParam2[j1].Z = gameObjects[i].color.Z;
                            // Alpha uses the same 0.2–1 factor as the first part's scale, and
                            // U_alfa is 1 here.
                            instanceParam2[j1].W = gameObjects[i].color.W * U_alfa * (1f - ((100f - gameObjects[i].shot_motion) / 100f * 0.80f));

                            i++;
                        }

                        effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);

                        effect.CommitChanges();

                        // Instanced draw call
                        Part.Draw(instanceCount);
                    }

                    Part.End_tec(BL);
                    modelPartCount++;
                }
            }
        }
    }
}
