/*
 * Drives a pool of enemies that move along Z from negative values to the Z=0 plane, travel on a
 * pattern picked by action_mode, and repeat a charge-and-fire cycle counted by shot_timer. Each
 * frame UpdateGameObjects moves each live enemy, emits sparks through all_e and particles through
 * its own ef component, and fires through its own shot01 component. Kills add effects, an item,
 * score and a sound before void_obj. shot01 and ef are created with the enemy and disposed before
 * it. The draw pass sends per-instance position, rotation and color, with a shot_timer pulse on
 * model parts from index 2.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using InstancePipeline;

namespace jalvaNex
{
    class st4_enemy_03 : CHARACTER_INC
    {
        const int MOD_MAX = 1;
        st4_enemy_03_shot_01 shot01;
        st4_enemy_03_shot_01_ef ef;
        float wave_timer;

        public st4_enemy_03(int id, Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, AL, MOD_MAX, Random_Seed)
        {
            ID = id;
            ID_count = 0;
            mod_name[0] = "MODEL/ENEMY/ST4/e03/enemy_03";

            // shot01 and ef are separate game components, so they update and draw on their own;
            // this class only feeds them through set_obj and disposes them in Dispose.
            shot01 = new st4_enemy_03_shot_01(game, E, AL, Random_Seed);
            this_game.Components.Add(shot01);

            ef = new st4_enemy_03_shot_01_ef(game, E, AL, Random_Seed);
            this_game.Components.Add(ef);

            lost_range = 1.25f;
            damage = 100;
            DrawOrder = 50;
        }

        protected override void  Dispose(bool disposing)
        {
 	         shot01.Dispose();
             ef.Dispose();
             base.Dispose(disposing);
        }

        protected override void UpdateGameObjects()
        {
            // Steps 4 degrees per frame and wraps by subtracting 360; the value only feeds the
            // shader timer in the draw pass.
            wave_timer += 4;
            if (wave_timer > 360)
            {
                wave_timer -= 360;
            }

            for (int i = 0; i < gameObjectCount; )
            {
                if (gameObjects[i].Update(lost_range, eye) == true)//生存中
                {

                    // While below Z=0 the enemy closes in each frame by adding 0.25 then keeping
                    // 98.5%, e.g. -10 becomes -9.75 then about -9.60, and action_timer counts down
                    // during this approach. Once Z reaches or passes 0 it is pinned at 0.
                    if (gameObjects[i].Position.Z < 0)
                    {
                        gameObjects[i].Position.Z += 0.25f;
                        gameObjects[i].Position.Z *= 0.985f;
                        gameObjects[i].action_timer -= 1;
                    }
                    else
                    {
                        gameObjects[i].Position.Z = 0;
                    }

                    // Movement and shot_timer advance only while action_timer is above 2, so the
                    // whole firing cycle pauses whenever this gate is closed.
                    if (gameObjects[i].action_timer > 2)
                    {
                        Vector3 tv3 = Vector3.Zero;
                        // Mode 0 moves toward negative Y; dividing by Scale makes larger enemies
                        // slower, e.g. Scale 2 gives 0.075 per frame, and Scale must not be zero.
                        if (gameObjects[i].action_mode == 0)
                        {
                            tv3 = new Vector3(0, -0.15f / gameObjects[i].Scale, 0);
                        }
                        else if ((gameObjects[i].action_mode == -1) || (gameObjects[i].action_mode == 1))
                        {
                            // Modes 1 and -1 move along X at 0.15/Scale, with the sign of
                            // action_mode giving the direction.
                            tv3 = new Vector3(gameObjects[i].action_mode * 0.15f / gameObjects[i].Scale, 0, 0);
                        }
                        else
                        {
                            // Any other mode moves along X at action_mode*0.18/Scale, but only
                            // while action_timer exceeds 180*(|mode|-1)-60: mode 2 moves while
                            // action_timer is above 120, and mode -3 moves above 300 with a step
                            // of -0.54/Scale, after which the enemy holds still.
                            float t = gameObjects[i].action_mode;
                            if (gameObjects[i].action_mode < 0)
                            {
                                t *= -1;
                            }

                            if (gameObjects[i].action_timer > (180 * (t - 1)) - 60)
                            {
                                tv3 = new Vector3(gameObjects[i].action_mode * 0.18f / gameObjects[i].Scale, 0, 0);
                            }
                        }
                        gameObjects[i].Position += tv3;
                        gameObjects[i].shot_timer++;
                    }

                    // Unit offset rotated by shot_roll.Z degrees about Z, placing the charge
                    // sparks one unit from the enemy in that direction.
                    Vector3 pv3 = new Vector3(0, 1, 0);
                    pv3 = Vector3.Transform(pv3, Matrix.CreateRotationZ(MathHelper.ToRadians(gameObjects[i].shot_roll.Z)));
                    // For shot_timer 1 to 119 the enemy emits a spark every second frame and an ef
                    // particle every fifth frame.
                    if ((gameObjects[i].shot_timer > 0) && (gameObjects[i].shot_timer < 120))
                    {
                        if (gameObjects[i].shot_timer % 2 == 0)
                        {
                            all_e.bom_ef_2_enemy.set_obj_2(gameObjects[i].Position + pv3, 1, 30, new Vector2(1, 1), 0.07f, 0.05f,
                            1 + ((float)rnd.NextDouble() * 1.5f), -0.01f, new Vector4(0.4f, 1.5f, 0.2f, 1));
                        }

                        if (gameObjects[i].shot_timer % 5 == 0)
                        {
                            // The ef particle's Y velocity is -0.2-0.5*cos(2*shot_timer degrees):
                            // shot_timer 5 gives about -0.69 and shot_timer 90 gives 0.3, so the
                            // stream swings over the cycle.
                            float t = gameObjects[i].shot_timer * 2;
                            float r = (float)Math.Cos(MathHelper.ToRadians(t));
                            ef.set_obj(gameObjects[i].Position, 15,
                                new Vector3(0, -0.2f - (r * 0.5f), 0), new Vector3(0, 0, gameObjects[i].move_roll.Z), Vector3.Zero,
                                2, 0, new Vector4(0.4f, 1f, 0.2f, 1));
                        }
                    }

                    // Frames 61 to 99 raise shot_motion by one up to 20, frames 100 to 119 lower
                    // it toward 0, and outside the window it decays to 0. Each even frame in the
                    // window fires shot01 with shot_motion*0.9, at most 18.
                    if ((gameObjects[i].shot_timer > 60) && (gameObjects[i].shot_timer < 120))//発射中
                    {
                        if (gameObjects[i].shot_timer < 100)//増え る
                        {
                            if (gameObjects[i].shot_motion < 20)
                            {
                                gameObjects[i].shot_motion++;
                            }
                        }
                        else
                        {
                            gameObjects[i].shot_motion--;
                            if (gameObjects[i].shot_motion < 0)
                            {
                                gameObjects[i].shot_motion = 0;
                            }
                        }

                        if (gameObjects[i].shot_timer % 2 == 0)
                        {
                            float t = gameObjects[i].shot_motion * 0.9f;// 20
                            shot01.set_obj(gameObjects[i].Position, new Vector3(0, 0, gameObjects[i].move_roll.Z), 1, t);
                        }
                    }
                    else
                    {
                        gameObjects[i].shot_motion--;
                        if (gameObjects[i].shot_motion < 0)
                        {
                            gameObjects[i].shot_motion = 0;
                        }
                    }


                    // Mode 0 restarts the cycle at 140 and every other mode at 180, so the
                    // 120-frame emission window is followed by 20 or 60 quiet frames.
                    if (gameObjects[i].action_mode == 0)
                    {
                        if (gameObjects[i].shot_timer >= 140)
                        {
                            gameObjects[i].shot_timer = 0;
                        }
                    }
                    else
                    {
                        if (gameObjects[i].shot_timer >= 180)
                        {
                            gameObjects[i].shot_timer = 0;
                        }
                    }



                    //当たり判定
                    gameObjects[i].RotateAxis.X = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.X + gameObjects[i].RollV.X);
                    // X and Y spin by RollV each frame, but Z is replaced every frame by
                    // shot_roll.Z converted from degrees, so it follows the aim rather than
                    // accumulating.
                    gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
                    gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(MathHelper.ToRadians(gameObjects[i].shot_roll.Z));
                    gameObjects[i].Rotation = 0;
                    gameObjects[i].Tex_scale = (1);
                    i++;
                }
                else
                {
                    // Only HP below zero pays out effects, an item, 5000 score and a sound; other
                    // removals skip them. void_obj runs either way and i is not advanced, so index
                    // i is examined again.
                    if (gameObjects[i].HP < 0)//0で死亡
                    {
                        set_bom(i);
                        all_e.item.set_obj(gameObjects[i].Position, 50, new Vector4(0.4f, 1.5f, 1, 1) * 1.8f, 2, 0.7f, 180);

                        all_e.add_score(5000);
                        all_e.se.play_se_bom(1);
                    }

                    void_obj(i);
                }
            }

            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }

        public override void set_bom(int i)
        {
            base.set_bom(i);
            // Adds a bom_ef_3 burst on top of what the base set_bom produces.
            all_e.bom_ef_3.set_obj(gameObjects[i].Position, 25, 4, 0.6f, new Vector4(1.5f, 0.4f, 0.2f, 1));
        }

        public void set_obj_TP(Vector3 P, Vector3 MR, float SCL, int act)
        {
            if (gameObjectCount < targetObjectCount)
            {
                // Each spawn gets a fixed 0.16 in R's Y, carries MR.Z in CB's Z, draws a random Y
                // spin in Ry between -7.5 and 7.5, and takes the next ID_count.
                Vector3 R = new Vector3(0, 0.16f, 0);
                Vector4 CB = new Vector4(0, 0, MR.Z, 0);
                Vector3 Ry = new Vector3(0, (((float)rnd.NextDouble() - 0.5f) * 15), 0);
                gameObjects[gameObjectCount++].set_obj(P, Vector3.Zero, SCL, R, CB, Ry, new Vector4(1, 1, 1, 1), ID_count);
                ID_count++;
                gameObjects[gameObjectCount - 1].action_mode = act;

                // HP grows with scale and difficulty: SCL 1.5 at difficulty 2 gives 1000+1200+300
                // = 2500. The hit size's X also scales as SCL*1.5.
                float GL_HP = 1000 + (SCL * 800) + (all_e.get_dif() * 150);
                gameObjects[gameObjectCount - 1].set_HP(GL_HP);
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(SCL * 1.5f, 0, 0, 10550.5f));
            }
        }

        public override float hit_check(Vector3 P, Vector4 H, float D)
        {
            float temp_damage = 0;

            // Reported damage comes only from shot01.hit_check_damage_sord, with the arguments
            // passed through unchanged.
            temp_damage += shot01.hit_check_damage_sord(P, H, D);
            return temp_damage;
        }

        public override int get_shot_type()
        {
            return 1;
        }

        public override float get_contact_flg(int i)
        {
            return 20f;
        }

        protected override void DrawGameObjectsWithShaderInstancing()
        {
            // part_count restarts for each model slot, so the part index test below counts parts
            // within one model.
            for (int i = 0; i < M_MAX; i++)
            {
                int part_count = 0;
                foreach (InstancedModelPart part in instancedModel[i].ModelParts)
                {
                    if (instanceParam0.Length < part.MaxInstances)
                    {
                        instanceParam0 = new Vector4[part.MaxInstances];
                        instanceParam1 = new Vector4[part.MaxInstances];
                        instanceParam2 = new Vector4[part.MaxInstances];
                    }

                    Effect effect = part.Effect;
                    float alp = 1;
                    // Parts whose EmissiveColor vector is longer than 1 use technique flag 1; the
                    // rest use 0.
                    Vector3 emv = effect.Parameters["EmissiveColor"].GetValueVector3();
                    effect.Parameters["timer"].SetValue(MathHelper.ToRadians(wave_timer));

                    int tec_flg = 0;
                    //発光地がないものはノーマルで				
                    if (emv.Length() > 1)
                        tec_flg = 1;

                    part.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), tec_flg);

                    int j = 0;
                    while (j < gameObjectCount)
                    {
                        int instancesPerBatch = Math.Min(gameObjectCount - j, part.MaxInstances);

                        for (int k = 0; k < instancesPerBatch; k++)
                        {
                            instanceParam0[k].X = gameObjects[j].Position.X;
                            instanceParam0[k].Y = gameObjects[j].Position.Y;
                            instanceParam0[k].Z = gameObjects[j].Position.Z;
                            instanceParam0[k].W = gameObjects[j].Scale;
                            instanceParam1[k].X = gameObjects[j].RotateAxis.X;

                            // From part index 2 the Y rotation becomes
                            // -RotateAxis.Y*sin(2*shot_timer degrees) and W becomes 1 plus the
                            // same sine, ranging 0 to 2. At shot_timer 45 these are -RotateAxis.Y
                            // and 2, and at 90 about 0 and 1. Parts 0 and 1 keep the plain Y and W
                            // 1.
                            if (part_count >= 2)
                            {
                                float ti = gameObjects[j].shot_timer * 2;
                                instanceParam1[k].Y = -gameObjects[j].RotateAxis.Y * (float)Math.Sin(MathHelper.ToRadians(ti));
                            }
                            else
                            {
                                instanceParam1[k].Y = gameObjects[j].RotateAxis.Y;
                            }

                            instanceParam1[k].Z = gameObjects[j].RotateAxis.Z;

                            if (part_count >= 2)
                            {
                                float ti = gameObjects[j].shot_timer * 2;
                                instanceParam1[k].W = 1 + (1 * (float)Math.Sin(MathHelper.ToRadians(ti)));
                            }
                            else
                            {
                                 instanceParam1[k].W = 1;
                            }


                            instanceParam2[k].X = gameObjects[j].color.X;
                            instanceParam2[k].Y = gameObjects[j].color.Y;
                            instanceParam2[k].Z = gameObjects[j].color.Z;
                            instanceParam2[k].W = gameObjects[j].color.W * alp;
                            j++;
                        }

                        // Update the shader constants.
                        effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                        effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                        effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                        effect.CommitChanges();

                        part.Draw(instancesPerBatch);
                    }
                    part.End_tec(tec_flg);
                    part_count++;
                }
            }
        }

    }
}
