/*
 * Manages collectible chips that burst out from a point, drift and sink, then home in on
 * target_pos once near it and are collected on contact. set_obj fills pool slots with a random
 * upward speed, heading and spin. UpdateGameObjects moves each live chip either freely or along
 * the homing path, depending on its root_flg. hit_check measures against the current target_pos,
 * so set_target_pos should come first; it switches nearby chips to homing, collects touching ones
 * into an HP total and a colour-weighted score, and starts a burst on the Item_effect component.
 * score_update hands over and clears that score.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Microsoft.DirectX.DirectInput;
using InstancePipeline;

namespace jalvaNex
{
    class Item_chip : Item_base
    {
        const int MOD_MAX = 1;

        /// <summary>
        /// This companion effect component is created and added to the game's components in the
        /// constructor, and is disposed together with this one.
        /// </summary>
        Item_effect ef;

        /// <summary>
        /// Read at spawn time; each unit adds 20% to a chip's base scale.
        /// </summary>
        public float difficulty;

        /// <summary>
        /// Sum of colour times scale times K over every chip collected since the last score_update.
        /// </summary>
        Vector4 score;


        public Item_chip(Game game , EYE_STATE E , int Random_Seed)
            : base(game , E , MOD_MAX , Random_Seed)
        {
            score = Vector4.Zero;
            mod_name[0] = "MODEL/item/item";

            ef = new Item_effect(game , E , Random_Seed);
            game.Components.Add(ef);
            // Damage is reported through get_damage. DrawOrder 30 places these chips among the
            // other drawable components.
            damage = 100;
            DrawOrder = 30;
        }

        protected override void Dispose(bool disposing)
        {
            ef.Dispose();
            base.Dispose(disposing);
        }


 
        // Update is called every frame, before Draw during the same frame
        public override void Update(GameTime gameTime)
        {
            // move is empty in this class, so the per-frame work happens in the overridden
            // UpdateGameObjects that base.Update calls.
            move();
            base.Update(gameTime);
        }

        override protected void move()
        {
        }


        override protected void UpdateGameObjects()
        {
            int i = 0;
            while (i < gameObjectCount)
            {
                if (gameObjects[i].Update(1.5f, eye))
                {
                    if (gameObjects[i].root_flg == 0)
                    {
                        // In the free branch, velocity is rotated about Z by the chip's
                        // move_roll.Z in degrees before being added, so each chip drifts along its
                        // own spawn heading.
                        Vector3 yuka_velo = gameObjects[i].Velocity;
                        yuka_velo = Vector3.Transform(yuka_velo, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].move_roll.Z)));

                        gameObjects[i].Position += yuka_velo;
                        // Once action_timer exceeds 10 the chip also sinks by action_timer*0.02,
                        // capped at 2, times 0.25. At action_timer 50 that is 0.25 per update, and
                        // from 100 on it is a steady 0.5.
                        if (gameObjects[i].action_timer > 10)
                        {
                            float hight = gameObjects[i].action_timer * 0.02f;
                            if (hight > 2) { hight = 2; }
                            gameObjects[i].Position.Y += -hight * 0.25f;//　この方が自然っぽい．．
                        }

                    }
                    else
                    {
                        // In the homing branch, the offset from target_pos shrinks by 2% and the
                        // chip then steps toward the target by 0.2 plus 0.005 per homing update,
                        // so the pull speeds up over time. A chip 10 units away on its first
                        // homing update ends 10*0.98 - 0.205 = 9.595 away.
                        gameObjects[i].root_timer += 1;
                        Vector3 chip_pos = gameObjects[i].Position;
                        chip_pos -= target_pos;
                        chip_pos = chip_pos * 0.98f;
                        chip_pos += target_pos;
                        Vector3 to_target = target_pos - chip_pos;
                        to_target.Normalize();
                        chip_pos += to_target * (0.2f + gameObjects[i].root_timer * 0.005f);
                        gameObjects[i].Position = chip_pos;
                        // Clears the flag that set_obj turns on when the chip spawns.
                        gameObjects[i].set_alfa_able(false);
                    }
                    // Damping happens in both branches, but velocity is only added in the free
                    // branch. X and Y spin accumulate RollV, while Z is reset each update to
                    // move_roll.Z converted to radians.
                    gameObjects[i].Velocity *= 0.95f;
                    gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                    gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(MathHelper.ToRadians(gameObjects[i].move_roll.Z));
                    ++i;
                }
                else
                {
                    void_obj(i);
                }
            }

            // Reduce Count
            if (targetObjectCount < gameObjectCount) gameObjectCount = targetObjectCount;
        }

        public override void set_obj(Vector3 P, int mx, Vector4 COL , float scl , float sp , float lt)
        {
            // Spawns up to mx chips at P and quietly stops once targetObjectCount is reached. Each
            // chip gets upward speed 0.05 plus up to sp, a heading in [-180, 180) degrees in R.Z,
            // spin within [-5, 5) on each axis, 300 HP, hit size X of 0.5 + scl, and scale scl*(1
            // + 0.2*difficulty); for example, scl 1 with difficulty 2 gives 1.4.
            for (int i = 0; i < mx; i++)
            {
                if (gameObjectCount < targetObjectCount)
                {
                    Vector3 velo = new Vector3(0f, 0.05f + (float)rnd.NextDouble() * sp, 0f);
                    Vector4 R = new Vector4(0, 0, ((float)rnd.NextDouble() - 0.5f) * 360f, 0f);
                    Vector3 JR = new Vector3(((float)rnd.NextDouble() - 0.5f) * 10, ((float)rnd.NextDouble() - 0.5f) * 10, ((float)rnd.NextDouble() - 0.5f) * 10);

                    gameObjects[gameObjectCount++].set_obj(P, lt , scl + scl * difficulty * 0.2f, 0f, velo, R, JR, COL);
                    gameObjects[gameObjectCount - 1].set_HP(300);
                    gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(0.5f + (float)scl, 0f, 0f, 0f));
                    gameObjects[gameObjectCount - 1].set_alfa_able(true);
                }
            }
        }


        /// <summary>
        /// Only the X and Y distance to target_pos counts; Z is ignored. A squared distance under
        /// 40 (about 6.3 units) sets homing, and one under 1 with action_timer over 10 collects the
        /// chip. Returns the summed HP of chips collected in this call, or 0 when none were
        /// collected or the sum is not positive.
        /// </summary>
        public float hit_check(float K)
        {

            if (gameObjectCount == 0) return 0;

            float hp_sum = 0;
            for (int i = 0; i < gameObjectCount; i++)
            {
                Vector3 yuka = gameObjects[i].Position - target_pos;
                Vector2 yuka_2 = new Vector2(yuka.X, yuka.Y);

                //何かにあたった
                if (yuka_2.LengthSquared() < 40)
                {
                    gameObjects[i].root_flg = 1;
                }
                if( gameObjects[i].action_timer > 10 && yuka_2.LengthSquared() < 1 )//　一応の当たり判定
                {
                    // The burst takes its colour and sizes from the collected chip. It must run
                    // before void_obj, which moves another object into slot i.
                    ef.set_obj_2(gameObjects[i].Position, 1, 15, new Vector2(1, 1), 0, 0, gameObjects[i].Scale * 0.15f, gameObjects[i].Scale * 0.1f, gameObjects[i].color);

                    hp_sum += gameObjects[i].HP;
                    score += gameObjects[i].color * gameObjects[i].Scale * K;
                    // Because i still advances after void_obj, the chip swapped into slot i is not
                    // tested until the next call.
                    void_obj(i);
                }
            }
            // Reduce Count
            if (targetObjectCount < gameObjectCount) gameObjectCount = targetObjectCount;

            if(hp_sum > 0){
                return hp_sum;
            }
            return 0;
        }
        /// <summary>
        /// Returns the score gathered since the previous call and resets it, so each collection is
        /// counted once.
        /// </summary>
        public Vector4 score_update()
        {
            Vector4 yy = score;
            score = Vector4.Zero;
            return yy;
        }

        protected override void DrawGameObjects()
        {
            // Chips are drawn at full scale with half of their colour alpha.
            DrawGameObjectsWithShaderInstancing(1f, 0.5f);
  
        }

        /// <summary>
        /// Uses the same batching as the base class, but draws through Begin_tec/End_tec with
        /// technique 4 and multiplies each instance's scale by sc and its alpha by alf.
        /// </summary>
        protected override void DrawGameObjectsWithShaderInstancing(float sc, float alf)
        {
            for (int j = 0; j < M_MAX; j++)
            {
                int i = 0;
                foreach (InstancedModelPart part in instancedModel[j].ModelParts)
                {
                    if (instanceParam0.Length < part.MaxInstances)
                    {
                        instanceParam0 = new Vector4[part.MaxInstances];
                        instanceParam1 = new Vector4[part.MaxInstances];
                        instanceParam2 = new Vector4[part.MaxInstances];
                    }
                    Effect effect = part.Effect;

                    int tec = 4;

                    part.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), tec);

                    for (int k = 0; k < gameObjectCount; )
                    {
                        // Draw as many particles as instancing allows (see MaxInstances of each part)
                        int instancesPerBatch = Math.Min(gameObjectCount - k, part.MaxInstances);

                        // Get instance position data
                        for (int m = 0; m < instancesPerBatch; m++)
                        {
                            instanceParam0[m].X = gameObjects[k].Position.X;
                            instanceParam0[m].Y = gameObjects[k].Position.Y;
                            instanceParam0[m].Z = gameObjects[k].Position.Z;
                            instanceParam0[m].W = gameObjects[k].Scale * sc;

                            instanceParam1[m].X = gameObjects[k].RotateAxis.X;
                            instanceParam1[m].Y = gameObjects[k].RotateAxis.Y;
                            instanceParam1[m].Z = gameObjects[k].RotateAxis.Z;
                            instanceParam1[m].W = gameObjects[k].Rotation;

                            instanceParam2[m].X = gameObjects[k].color.X;
                            instanceParam2[m].Y = gameObjects[k].color.Y;
                            instanceParam2[m].Z = gameObjects[k].color.Z;
                            instanceParam2[m].W = gameObjects[k].color.W * alf;

                            ++k;
                        }


                        effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                        effect.CommitChanges(); // This call is required every iteration (and, of course, after other changes to Parameters)

                        // Draw the particles with instancing (specified batch size)

                        part.Draw(instancesPerBatch);
                    }

                    part.End_tec(tec);
                    i++;
                }
            }
        }


    }
}
