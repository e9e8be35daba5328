/*
 * An enemy made of two mirrored arm models, left at index 0 and right at index 1, posed by another
 * object through the public setters. That object supplies a reference pose, shoulder targets and
 * per-segment arm angle targets. UpdateGameObjects eases the shoulders, five arm segments and a
 * tint colour toward those targets each frame. DrawGameObjectsWithShaderInstancing then draws each
 * model at its shoulder, with one draw per segment for the later mesh parts. The set_obj call
 * resets the shoulders to the spawn point, and the arm helpers read the eased state.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
// for InstancedModels and BasicModelPart
using InstancePipeline;


namespace jalvaNex
{
	class boss_02_arm : BOSS_01_INC
	{
        /// <summary>
        /// Count of models; the same index also selects the arm side (0 left, 1 right) in every
        /// per-side array and getter.
        /// </summary>
        const int MOD_MAX = 2;

        /// <summary>
        /// Segments per arm; each gets its own eased rotation and its own draw pass for the later
        /// mesh parts.
        /// </summary>
        const int ARM_MAX = 5;

        const float HP_def= 50000;

        /// <summary>
        /// Eased toward target_shol_pos plus a side offset. shol_roll is copied straight from its
        /// target and used as radians, while arm_roll is kept in degrees and converted when drawn.
        /// </summary>
        Vector3[] shol_pos = new Vector3[MOD_MAX];
        Vector3[] shol_roll = new Vector3[MOD_MAX];

        Vector3[,] arm_roll = new Vector3[MOD_MAX, ARM_MAX];
        Vector3[,] target_arm_roll = new Vector3[MOD_MAX, ARM_MAX];

        Vector3[] target_shol_pos = new Vector3[MOD_MAX];
        Vector3[] target_shol_roll = new Vector3[MOD_MAX];

        /// <summary>
        /// Reference pose from set_jiki_state. It is copied into arm_jiki_* at the start of each
        /// update, so every arm in one frame uses the same snapshot.
        /// </summary>
        Vector3 jiki_roll, jiki_pos;
        Vector3 arm_jiki_roll, arm_jiki_pos;

        /// <summary>
        /// Tint sent to the shader; it starts at zero and eases toward target_tex_col (initially
        /// dark grey).
        /// </summary>
        Vector4 tex_col;
        Vector4 target_tex_col;

        /// <summary>
        /// Shader wave phase in degrees, wrapped to 0..360.
        /// </summary>
        float wave_timer;


        public boss_02_arm(int id, Game game,EYE_STATE E, All_effect AL,int Random_Seed)
            : base(game,E,AL,MOD_MAX,Random_Seed)
        {
            ID = id;
            ID_count = 0;

            mod_name[0] = "MODEL/ENEMY/ST2/BOSS/arm/boss_02_arm_left";
            mod_name[1] = "MODEL/ENEMY/ST2/BOSS/arm/boss_02_arm_right";

            for (int i = 0; i < MOD_MAX; i++)
            {
                shol_pos[i]=Vector3.Zero;
                shol_roll[i] = Vector3.Zero;

                target_shol_pos[i]=Vector3.Zero;
                target_shol_roll[i] = Vector3.Zero;

                for (int j = 0; j < ARM_MAX; j++)
                {
                    arm_roll[i, j] = Vector3.Zero;
                    target_arm_roll[i, j] = Vector3.Zero;
                }
            }

            tex_col = Vector4.Zero;
            // tex_col starts at zero, so the tint fades in toward this grey instead of appearing
            // at once.
            target_tex_col = new Vector4(0.1f, 0.1f, 0.1f, 1);

            jiki_roll = Vector3.Zero;
            jiki_pos = Vector3.Zero;

            arm_jiki_pos = Vector3.Zero;
            arm_jiki_roll = Vector3.Zero;

            damage = 100;
            atk_damage = 100;

            this.DrawOrder = 21;

            limit_timer = 6000;
		}


		protected override void Dispose(bool disposing)
		{
            base.Dispose(disposing);
		}


        /// <summary>
        /// Converts a degree vector into the object's RotateAxis radians; roll_convert_deg below
        /// does the reverse.
        /// </summary>
        void roll_convert_set(int i,Vector3 R)
        {
            gameObjects[i].RotateAxis.X = MathHelper.ToRadians(R.X);
            gameObjects[i].RotateAxis.Y = MathHelper.ToRadians(R.Y);
            gameObjects[i].RotateAxis.Z = MathHelper.ToRadians(R.Z);
        }

        Vector3 roll_convert_deg(int i)
        {
            Vector3 R= Vector3.Zero;

            R.X = MathHelper.ToDegrees(gameObjects[i].RotateAxis.X);
            R.Y = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Y);
            R.Z = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Z);

            return R;
        }


        public void set_target_shol_state(int i,Vector3 P, Vector3 R)
        {
            target_shol_pos[i] = P;
            target_shol_roll[i] = R;
        }

        public void set_jiki_state(Vector3 P, Vector3 R)
        {
            jiki_pos = P;
            jiki_roll = R;
        }

        /// <summary>
        /// Tip of the first arm segment. A 15-unit vector points left, or right when ff is 1. It is
        /// turned by the shoulder Z angle (radians), then by segment 0's Z angle (degrees), and
        /// added to the shoulder. Example: ff=1 with both angles zero gives shol_pos+(15,0,0); with
        /// arm_roll Z of 90 it gives shol_pos+(0,15,0).
        /// </summary>
        public Vector3 get_arm_top(int ff)
        {
            Vector3 V = new Vector3(-15, 0, 0);

            if (ff == 1)
            {
                V.X *= -1;
            }

            V = Vector3.Transform(V, Matrix.CreateRotationZ(shol_roll[ff].Z));
            V = Vector3.Transform(V, Matrix.CreateRotationZ(MathHelper.ToRadians(arm_roll[ff, 0].Z)));

            return shol_pos[ff] + V;
        }

        public Vector3 get_arm_roll(int ff, int n)
        {
            return arm_roll[ff, n];
        }

        /// <summary>
        /// Gives all five segments of one side the same target, so they converge on one angle at
        /// their differing rates.
        /// </summary>
        public void set_target_arm_roll_all(int ff, Vector3 R)
        {
            for (int i = 0; i < ARM_MAX; i++)
            {
                target_arm_roll[ff, i] = R;
            }
        }

        /// <summary>
        /// Runs each object's Update without removing any. Every object whose Update returns true
        /// gets dead_flg 4.
        /// </summary>
        public void void_part()
        {
            int i = 0;

            while (i < gameObjectCount)
            {
                if (gameObjects[i].Update(lost_range, eye))
                {
                    gameObjects[i].dead_flg = 4;
                }
                i++;
            }
        }


		protected override void UpdateGameObjects()
		{
            // Advances 4 degrees per frame; 358+4=362 wraps to 2, which keeps the radians passed
            // to the shader small.
            wave_timer += 4;
            if (wave_timer > 360)
            {
                wave_timer -= 360;
            }


            arm_jiki_pos=jiki_pos;
            arm_jiki_roll=jiki_roll;

            // Exponential ease: the gap to the target shrinks by 5% per frame. Example: from 0
            // toward 0.1 the first frame gives 0.005.
            tex_col -= target_tex_col;
            tex_col *= 0.95f;
            tex_col += target_tex_col;

			int i = 0;

			// i advances only for objects whose Update returns true. Otherwise set_bom and
			// void_obj run and the same index is checked again, so the loop ends only if void_obj
			// changes that slot or gameObjectCount.
			while (i < gameObjectCount)
			{
				if (gameObjects[i].Update(lost_range,eye))
                {

                    // This pose easing sits inside the per-object loop, so with N objects kept
                    // alive it runs N times per frame, and not at all when none are.
                    for (int k = 0; k < MOD_MAX; k++)
                    {
                        // Shoulder offset from the reference point, mirrored in X for the right
                        // side. It is rotated by the reference angles in Y, X, Z order.
                        Vector3 sM = new Vector3(-6.5f, -1f, -1f);

                        if (k == 1)
                        {
                            sM.X *= -1;
                        }


                        sM = Vector3.Transform(sM, Matrix.CreateRotationY(MathHelper.ToRadians(arm_jiki_roll.Y)));
                        sM = Vector3.Transform(sM, Matrix.CreateRotationX(MathHelper.ToRadians(arm_jiki_roll.X)));
                        sM = Vector3.Transform(sM, Matrix.CreateRotationZ(MathHelper.ToRadians(arm_jiki_roll.Z)));

                        // Closes 20% of the remaining gap to the offset target each frame.
                        shol_pos[k] -= (target_shol_pos[k] + sM);
                        shol_pos[k] *= 0.8f;
                        shol_pos[k] += (target_shol_pos[k] + sM);


                        shol_roll[k] = target_shol_roll[k];

                        for (int j = 0; j < ARM_MAX; j++)
                        {
                            // Follow rate per segment: 0.935, 0.9475, 0.96, 0.9725, then 0.985
                            // clamped to 0.98. Outer segments keep more of their old angle, so
                            // they trail behind the inner ones.
                            float s =0.935f + 0.0125f * j;
                            if(s>0.98f){
                                s=0.98f;
                            }

                            Vector3 sK = arm_jiki_roll + target_arm_roll[k, j];

                            // Shifts the current Z by a full turn so easing takes the short way
                            // round. Example: target 350 with current 10 gives a gap of 340, so
                            // current becomes 370 and eases down to 350.
                            if (sK.Z - arm_roll[k,j].Z > 180)
                            {
                                arm_roll[k, j].Z += 360;
                            }
                            if (sK.Z - arm_roll[k,j].Z < -180)
                            {
                                arm_roll[k, j].Z -= 360;
                            }


                            arm_roll[k, j] -= sK;
                            arm_roll[k,j] *=s;
                            arm_roll[k, j] += sK;
                        }
                    }

                    i++;
				}
				else
				{
                    set_bom(i);
                    void_obj(i);
                }
			}

            // Drops the live count to the requested maximum if that maximum has shrunk.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }


		}


        public Vector3 get_shol_pos(int i)
        {
            return shol_pos[i];
        }
        public Vector3 get_shol_roll(int i)
        {
            return shol_roll[i];
        }
        public void set_tex_col(Vector4 COL)
        {
            target_tex_col = COL;
        }


        void shot_motion_update(int i, float stm)
        {
            if (stm == 1)
            {
                if (gameObjects[i].shot_motion < 100)
                {
                    gameObjects[i].shot_motion += 4;
                }
                else
                {
                    gameObjects[i].shot_motion=100;
                }
            }
            else
            {
                if (gameObjects[i].shot_motion > 0)
                {
                    gameObjects[i].shot_motion -= 2;
                }
                else
                {
                    gameObjects[i].shot_motion=0;
                }
            }
        }

        void back_motion_update(int i, float stm)
        {
            if (stm == 1)
            {
                if (gameObjects[i].back_motion < 100)
                {
                    gameObjects[i].back_motion+= 4;
                }
                else
                {
                    gameObjects[i].back_motion=100;
                }
            }
            else
            {
                if (gameObjects[i].back_motion > 0)
                {
                    gameObjects[i].back_motion -= 2;
                }
                else
                {
                    gameObjects[i].back_motion=0;
                }
            }
        }


        /// <summary>
        /// Spawns the same orange burst at both shoulders whatever index i is given.
        /// </summary>
        public override void set_bom(int i)
        {


            all_e.bom_ef_3.set_obj(shol_pos[0], 120,  4, 0.30f,new Vector4(1,0.4f,0,1));
            all_e.bom_ef_3.set_obj(shol_pos[1], 120,  4, 0.30f,new Vector4(1,0.4f,0,1));

        }
        /// <summary>
        /// Spawns only while below targetObjectCount. The object gets a 180-degree Z rotation and a
        /// random Z spin in [-2.5, 2.5).
        /// </summary>
        public override void set_obj(Vector3 P,int act)
        {
            if (gameObjectCount < targetObjectCount)
            {
                Vector3 S = new Vector3(0f, 0.23f, 0f);
                Vector4 R = new Vector4(0, 0, 180, 0);
                Vector3 RS = new Vector3(0, 0, ((float)rnd.NextDouble() - 0.5f) * 5);

                gameObjects[gameObjectCount++].set_obj(P, 6, S, R, RS, new Vector4(1, 1, 1, 1), ID_count);
                // Instance ids cycle 0..29.
                ID_count++;
                if (ID_count >= 30)
                {
                    ID_count = 0;
                }

                gameObjects[gameObjectCount - 1].action_mode = act;


                gameObjects[gameObjectCount - 1].set_HP(HP_def);

                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(2f,0f,0,10520.7f));

                // Snaps both shoulders to the spawn point so they do not ease in from their old
                // position. The spawn rotation is stored in radians, so Z becomes pi.
                for (int i = 0; i < MOD_MAX; i++)
                {
                    shol_pos[i] = P;
                    shol_roll[i] = new Vector3(MathHelper.ToRadians(R.X),MathHelper.ToRadians(R.Y),MathHelper.ToRadians( R.Z));
                }

                arm_jiki_pos = P;
                arm_jiki_roll = new Vector3(MathHelper.ToRadians(R.X), MathHelper.ToRadians(R.Y), MathHelper.ToRadians(R.Z));
            }
        }

        public override void hit_damage(int i, float d)
        {
            // Damage is taken only while dead_timer is zero.
            if (gameObjects[i].dead_timer == 0)
            {
                gameObjects[i].add_HP(-d);
            }
        }

        public override void hit_bom_damage(int i, float d)
        {

            if (gameObjects[i].dead_timer == 0)
            {
                // Bomb hits deal a quarter damage, e.g. d=400 removes 100 HP.
                gameObjects[i].add_HP(-d*0.25f);
            }

        }

        public override int get_shot_type()
        {
            return 1;
        }



		protected override void DrawGameObjectsWithShaderInstancing()
		{
            Effect effect;


            // One pass per model: mm picks the left or right shoulder, and p counts mesh parts
            // within that model.
            for (int mm = 0; mm < M_MAX; mm++)
            {
                int p = 0;
                //int switch flg
                int fl = 0;


                foreach (InstancedModelPart part in instancedModel[mm].ModelParts)
                {
                    // reallocate buffers, if necessary
                    if (instanceParam0.Length < part.MaxInstances)
                    {
                        // Grows the shared parameter buffers to the part's instance limit; they
                        // are never shrunk.
                        instanceParam0 = new Vector4[part.MaxInstances];
                        instanceParam1 = new Vector4[part.MaxInstances];
                        instanceParam2 = new Vector4[part.MaxInstances];

                    }

                    effect = part.Effect;


                    float snake_siz = 1.0f;


                    fl = 0;

                    effect.Parameters["timer"].SetValue(MathHelper.ToRadians(wave_timer));
                    effect.Parameters["tex_col"].SetValue(tex_col);


                    part.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), fl);


                    int count = 0;
                            // Objects are drawn in batches of at most MaxInstances. Position and
                            // rotation come from shoulder mm, so every instance shares it; only
                            // scale, rotation W and alpha are per object.
                            while (count < gameObjectCount)
                            {
                                // compute instance count for this instance
                                int instanceCount = Math.Min(gameObjectCount - count, part.MaxInstances);

                                // fill the instance paramater buffers
                                for (int i = 0; i < instanceCount; i++)
                                {

                                    instanceParam0[i].X =shol_pos[mm].X;
                                    instanceParam0[i].Y = shol_pos[mm].Y;
                                    instanceParam0[i].Z = shol_pos[mm].Z;
                                    instanceParam0[i].W = gameObjects[count].Scale * snake_siz;


                                    instanceParam1[i].W = gameObjects[count].Rotation;


                                    instanceParam2[i].X = shol_roll[mm].X;
                                    instanceParam2[i].Y = shol_roll[mm].Y;
                                    instanceParam2[i].Z = shol_roll[mm].Z;
                                    instanceParam2[i].W = gameObjects[count].color.W;

                                    count++;
                                }


                                int arm_max=ARM_MAX;

                                // The first four parts are drawn once with segment 0's rotation.
                                // Each later part is drawn ARM_MAX times to form the segment
                                // chain.
                                if (p < 4)
                                {
                                      arm_max=1;
                                }

                                for (int k = 0; k < arm_max; k++)
                                {
                                    for (int i = 0; i < instanceCount; i++)
                                    {
                                        // Each segment is pushed 0.5 further back in Z, e.g. k=3
                                        // gives the shoulder Z minus 1.5, and uses its own degree
                                        // angles converted to radians.
                                        instanceParam0[i].Z = shol_pos[mm].Z-k*0.5f;

                                        instanceParam1[i].X = MathHelper.ToRadians(arm_roll[mm,k].X);
                                        instanceParam1[i].Y = MathHelper.ToRadians(arm_roll[mm,k].Y);
                                        instanceParam1[i].Z = MathHelper.ToRadians(arm_roll[mm,k].Z);
                                    }

                                    // set the params directly onto the effect (not into the graphics device)
                                    effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                                    effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                                    effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                                    // Parameters are committed before each draw so every segment
                                    // pass uses its own rotation.
                                    effect.CommitChanges();

                                    // draw one part, all instances

                                    part.Draw(instanceCount);
                                }
                            }

                    part.End_tec(fl);

                    p++;
                }
            }

		}
	}
}
