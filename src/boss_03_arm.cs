/*
 * Drives a two-armed boss part. Each update eases two shoulder positions toward targets offset
 * from a followed pose, and eases each arm's angles toward a target by the shorter way round. It
 * also animates a sword angle per arm in one of three modes. Outside code steers it through
 * setters: set_jiki_state and set_target_shol_state give what to follow, set_order and
 * set_order_one pick the sword mode and its values, and set_add_color picks a tint. The draw pass
 * reads the same shol_pos, arm_roll and sord_roll arrays that UpdateGameObjects writes, so the
 * drawn pose is the one from the latest update. Spawning, damage and explosions act on the base
 * class's object list.
 */
using System;
using System.Linq;

using InstancePipeline;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Audio;

namespace jalvaNex
{
    //敵
    class boss_03_arm : BOSS_01_INC
    {
        //モデル数
        const int MOD_MAX = 2;
        /// <summary>
        /// Number of segments per arm and the second dimension of every [model, segment] array;
        /// with 1, loops over p run once and only segment 0 exists, which get_arm_top, get_sord_top
        /// and the draw pass read directly.
        /// </summary>
        const int ARM_MAX = 1;
		
		/// <summary>
		/// Hit points given to each object spawned in set_obj.
		/// </summary>
		float HP_def = 50000;
		/// <summary>
		/// Current shoulder positions per model, eased toward target in UpdateGameObjects and used
		/// as the instance position when drawing.
		/// </summary>
		Vector3[] shol_pos = new Vector3[MOD_MAX];
		Vector3[] shol_roll = new Vector3[MOD_MAX];
		/// <summary>
		/// arm_roll is in degrees and is eased toward arm_jiki_roll + target_arm_roll; sord_roll is
		/// a further sword angle in degrees whose Z is added on top of the arm's Z.
		/// </summary>
		Vector3[,] arm_roll = new Vector3[MOD_MAX, ARM_MAX];
		Vector3[,] sord_roll = new Vector3[MOD_MAX, ARM_MAX];
		Vector3[,] target_sord_roll = new Vector3[MOD_MAX, ARM_MAX];
		Vector3 jiki_roll, jiki_pos;
		Vector3[,] target_arm_roll = new Vector3[MOD_MAX, ARM_MAX];
		Vector3[] target_shol_pos = new Vector3[MOD_MAX];
		Vector3[] target_shol_roll = new Vector3[MOD_MAX];
		/// <summary>
		/// Per-segment sword settings written by set_order: mode 0 decays the sword angle to zero,
		/// mode 1 eases toward target_sord_roll keeping sord_K of the gap, any other mode swings by
		/// cosine with sord_timer advancing sord_timer_speed degrees per update.
		/// </summary>
		float[,] sord_timer = new float[MOD_MAX, ARM_MAX];
		float[,] sord_timer_speed = new float[MOD_MAX, ARM_MAX];
		float[,] sord_mode = new float[MOD_MAX, ARM_MAX];
		float[,] sord_K = new float[MOD_MAX, ARM_MAX];
		/// <summary>
		/// Copy of the jiki state taken at the start of each update, so every arm in that update
		/// uses the same pose.
		/// </summary>
		Vector3 arm_jiki_pos, arm_jiki_roll;
		/// <summary>
		/// add_color eases toward target_add_color and is handed to the shader as a tint.
		/// </summary>
		Vector4 add_color = Vector4.Zero, target_add_color = Vector4.Zero;
		/// <summary>
		/// Wave phase in degrees, sent to the shader in radians.
		/// </summary>
		float wave_timer;

		public boss_03_arm(int id, Game game, EYE_STATE E, All_effect AL, int Random_Seed)
            : base(game, E, AL, MOD_MAX, Random_Seed)
        {
			// ID_count cycles 0..29 in set_obj and tags each spawned object.
			ID = id;
			ID_count = 0;
			// Indices 0 and 1 are the two mirrored arms; the same index selects shoulder, arm and
			// sword state in update and draw.
			mod_name[0] = "MODEL/ENEMY/ST3/BOSS/arm/boss_03_arm_left";
			mod_name[1] = "MODEL/ENEMY/ST3/BOSS/arm/boss_03_arm_right";
			for(int o = 0 ; o < MOD_MAX ; o++){
			shol_pos[o] = Vector3.Zero;
			shol_roll[o] = Vector3.Zero;
			target_shol_pos[o] = Vector3.Zero;
			target_shol_roll[o] = Vector3.Zero;
				for (int p = 0; p < ARM_MAX; p++){
					arm_roll[o,p] = Vector3.Zero; 
					sord_roll[o,p] = Vector3.Zero;
					target_sord_roll[o,p] = Vector3.Zero;
					target_arm_roll[o,p] = Vector3.Zero; 
					sord_timer[o,p] = 0; 
					sord_timer_speed[o,p] = 0; 
					sord_mode[o,p] = 0; 
					sord_K[o,p] = 0; 
				}
			}
			jiki_roll = Vector3.Zero; jiki_pos = Vector3.Zero;
			arm_jiki_pos = Vector3.Zero; arm_jiki_roll = Vector3.Zero;
			damage = 100; atk_damage = 100;
			DrawOrder = 21;
			// 120 * 50 = 6000 ticks.
			limit_timer = 120 * 50;//制限時間
        
        }	//constractor

        //終了処理
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }


		
		/// <summary>
		/// Writes a degree vector into object i's RotateAxis as radians; roll_convert_deg reads it
		/// back as degrees.
		/// </summary>
		void roll_convert_set(int i, Vector3 R){
			gameObjects[i].RotateAxis.X = MathHelper.ToRadians(R.X);
			gameObjects[i].RotateAxis.Y = MathHelper.ToRadians(R.Y);		
			gameObjects[i].RotateAxis.Z = MathHelper.ToRadians(R.Z);

		}
		
		Vector3 roll_convert_deg(int i){
			Vector3 neo_r = Vector3.Zero;			
			neo_r.X = MathHelper.ToDegrees(gameObjects[i].RotateAxis.X);
			neo_r.Y = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Y);			
			neo_r.Z = MathHelper.ToDegrees(gameObjects[i].RotateAxis.Z);
			return neo_r;
		}
		
		/// <summary>
		/// Stores where shoulder i should settle; the update adds a mirrored offset to P before
		/// easing toward it, and copies R into shol_roll with no smoothing.
		/// </summary>
		public void set_target_shol_state(int i, Vector3 P, Vector3 R){
			target_shol_pos[i] = P;
			target_shol_roll[i] = R;		
		}		
		
		/// <summary>
		/// Pose to follow; the update reads its roll in degrees, both to rotate the shoulder
		/// offsets and as the base of every arm's target angle.
		/// </summary>
		public void set_jiki_state(Vector3 P, Vector3 R){
			jiki_pos = P; jiki_roll = R;
		}

		public Vector3 get_shol_pos(int ff){ return shol_pos[ff]; }
		/// <summary>
		/// Arm tip: a 20-unit vector pointing -X for arm 0 and +X for arm 1, rotated about Z by
		/// shol_roll.Z as radians, then by segment 0's arm Z as degrees, added to the shoulder.
		/// Example: ff = 1 with both rolls zero gives shol_pos[1] + (20, 0, 0).
		/// </summary>
		public Vector3 get_arm_top(int ff){ 
			Vector3 ans_vec = new Vector3(-20f, 0f, 0f);
			if(ff == 1){ ans_vec.X *= -1; }
			ans_vec = Vector3.Transform(ans_vec, Matrix.CreateRotationZ(shol_roll[ff].Z));	
			ans_vec = Vector3.Transform(ans_vec, Matrix.CreateRotationZ(MathHelper.ToRadians(arm_roll[ff,0].Z)));	

			return shol_pos[ff] + ans_vec;		
		}
		/// <summary>
		/// Built like get_arm_top with the same 20-unit length, but the second turn also adds the
		/// sword's Z, so the two tips differ only in angle around the shoulder.
		/// </summary>
		public Vector3 get_sord_top(int ff){ 
			Vector3 ans_vec = new Vector3(-20f, 0f, 0f);
			if(ff == 1){ ans_vec.X *= -1; }
			ans_vec = Vector3.Transform(ans_vec, Matrix.CreateRotationZ(shol_roll[ff].Z));	
			ans_vec = Vector3.Transform(ans_vec, Matrix.CreateRotationZ(MathHelper.ToRadians(arm_roll[ff,0].Z + sord_roll[ff,0].Z)));	

			return shol_pos[ff] + ans_vec;		
		}
		
		public Vector3 get_arm_roll(int ff, int n){ return arm_roll[ff, n]; }
		
		/// <summary>
		/// The *_all setters write one value into every segment of arm ff; ff must be 0 or 1.
		/// </summary>
		public void set_sord_roll_all(int ff, Vector3 R){	
			for(int p = 0 ; p < ARM_MAX ; p++){sord_roll[ff, p] = R; }		
		}
		
		public void set_target_sord_roll_all(int ff, Vector3 R){	
			for(int p = 0 ; p < ARM_MAX ; p++){target_sord_roll[ff, p] = R; }		
		}

		public void set_sord_timer_all(int ff, float t){		
			for(int p = 0 ; p < ARM_MAX ; p++){sord_timer[ff, p] = t;}		
		}
		
		public float get_sord_timer(int ff){			
			return sord_timer[ff, 0];	
		}

		public void set_sord_timer_speed_all(int ff, float t){		
			for(int p = 0 ; p < ARM_MAX ; p++){sord_timer_speed[ff, p] = t; }		
		}

		public void set_sord_mode_all(int ff, float t){		
			for(int p = 0 ; p < ARM_MAX ; p++){sord_mode[ff, p] = t; }		
		}
		
		public void set_sord_K_all(int ff, float K){
			for(int p = 0 ; p < ARM_MAX ; p++){sord_K[ff, p] = K; }		
		}
				
		public void set_target_arm_roll_all(int ff, Vector3 R){
			for(int p = 0 ; p < ARM_MAX ; p++){target_arm_roll[ff, p] = R;}
		}
		
		/// <summary>
		/// Runs each object's Update and sets dead_flg to 4 on those returning true; no arm easing,
		/// explosion or removal happens here.
		/// </summary>
		public void void_part(){
            
       		for (int i = 0; i < gameObjectCount; )
            {
                if (gameObjects[i].Update(lost_range, eye) == true)
                {
					gameObjects[i].dead_flg = 4;
                }
                i++;
            }
		
		}
		
		/// <summary>
		/// Sends one sword order to both arms; arm 0 gets -R and arm 1 gets R so they move
		/// mirrored, and T restarts the cosine-mode timer.
		/// </summary>
		public void set_order(int mode, float R, float S, float T, float K){
			set_sord_mode_all(0, mode);
			set_sord_mode_all(1, mode);
			set_target_sord_roll_all(0, new Vector3(0f, 0f, -R));
			set_target_sord_roll_all(1, new Vector3(0f, 0f, R));
			set_sord_timer_speed_all(0, S);
			set_sord_timer_speed_all(1, S);
			set_sord_timer_all(0, T);
			set_sord_timer_all(1, T);
			set_sord_K_all(0, K);
			set_sord_K_all(1, K);
		
		}
		/// <summary>
		/// Sends an order to arm i alone; its target Z is -R whichever arm is chosen.
		/// </summary>
		public void set_order_one(int i, int mode, float R, float S, float T, float K){
			set_sord_mode_all(i, mode);
			set_target_sord_roll_all(i, new Vector3(0f, 0f, -R));
			set_sord_timer_speed_all(i, S);
			set_sord_timer_all(i, T);
			set_sord_K_all(i, K);
		
		}
		/// <summary>
		/// Only the target changes; the drawn tint reaches it gradually in the update.
		/// </summary>
		public void set_add_color(Vector4 COL){			
			target_add_color = COL;		
		}
		
		protected override void UpdateGameObjects()
        {
			
			// Advances 4 degrees per update and wraps after 1440 degrees, four full cycles, so the
			// value stays within 0..1440.
			wave_timer += 2f * 2f;
			if(wave_timer > 720 * 2){ wave_timer -= 720 * 2; }

			arm_jiki_pos = jiki_pos;
			arm_jiki_roll = jiki_roll;
			
			// Moves to the target plus 97% of the remaining gap. Example: tint 1.0 with target 0
			// becomes 0.97, then 0.9409.
			add_color = add_color - target_add_color; 
			add_color = add_color * 0.97f;
			add_color = add_color + target_add_color;

            //更新
            for (int i = 0; i < gameObjectCount; )
            {
                // True keeps the object and advances the arm state; false sends it to the
                // explosion and removal branch.
                if (gameObjects[i].Update(lost_range, eye) == true)
                {
				
			        for(int o = 0 ; o < MOD_MAX ; o++){
			        	// Shoulder offset, mirrored in X for arm 1, then rotated by the followed
			        	// roll in degrees in Y, X, Z order.
			        	Vector3 neo_pos = new Vector3(-6.5f, -1f, -1f);
						if(o == 1){ neo_pos.X *= -1; }
						neo_pos = Vector3.Transform(neo_pos, Matrix.CreateRotationY(MathHelper.ToRadians(arm_jiki_roll.Y)));	
						neo_pos = Vector3.Transform(neo_pos, Matrix.CreateRotationX(MathHelper.ToRadians(arm_jiki_roll.X)));	
						neo_pos = Vector3.Transform(neo_pos, Matrix.CreateRotationZ(MathHelper.ToRadians(arm_jiki_roll.Z)));	
						// Keeps 80% of the gap each update, so the shoulder closes 20% of the
						// remaining distance per update.
						shol_pos[o] = shol_pos[o] - (target_shol_pos[o] + neo_pos);
						shol_pos[o] = shol_pos[o] * 0.8f;	
						shol_pos[o] = shol_pos[o] + (target_shol_pos[o] + neo_pos);	
						shol_roll[o] = target_shol_roll[o];
						for(int p = 0 ; p < ARM_MAX ; p++){
							// Per-segment easing factor, later segments lagging more, capped at
							// 0.98; with ARM_MAX at 1 it is always 0.935.
							float ss = 0.935f + 0.0125f * p;
							if(ss > 0.98f){ss = 0.98f;}
				//目標地点を計算
					Vector3 target_point = arm_jiki_roll + target_arm_roll[o,p];
					// A gap over 180 degrees on an axis shifts the current angle by 360 so the
					// easing takes the short way. Example: target 170, current -170 gives gap 340;
					// current becomes 190 and eases down to 170 instead of sweeping through 0.
					if(target_point.Z - arm_roll[o, p].Z > 180) { arm_roll[o, p].Z += 360; }
					if(target_point.Z - arm_roll[o, p].Z < -180) { arm_roll[o, p].Z -= 360; }
					if(target_point.Y - arm_roll[o, p].Y > 180) { arm_roll[o, p].Y += 360; }
					if(target_point.Y - arm_roll[o, p].Y < -180) { arm_roll[o, p].Y -= 360; }
					if(target_point.X - arm_roll[o, p].X > 180) { arm_roll[o, p].X += 360; }
					if(target_point.X - arm_roll[o, p].X < -180) { arm_roll[o, p].X -= 360; }
					arm_roll[o, p] = arm_roll[o, p] - target_point;		
					arm_roll[o, p] = arm_roll[o, p] * ss;					
					arm_roll[o, p] = arm_roll[o, p] + target_point;					
								
					// Mode 0 shrinks the sword angle by 3% per update toward zero.
					if(sord_mode[o, p] == 0){
						sord_roll[o, p] = sord_roll[o, p] * 0.97f;
						
					}else if(sord_mode[o, p] == 1){
					//振り下ろし
						sord_roll[o, p] = sord_roll[o, p] - target_sord_roll[o, p];
						// sord_K is the share of the gap kept each update: 0 jumps to the target,
						// values near 1 move slowly.
						sord_roll[o, p] = sord_roll[o, p] * sord_K[o, p];
						sord_roll[o, p] = sord_roll[o, p] + target_sord_roll[o, p];
					
					}else{
						// Swings from 0 at timer 0 to the full target at 180 and back to 0 at 360.
						// Example: timer 90 gives half the target angle.
						sord_roll[o, p] = target_sord_roll[o, p] * (0.5f - 0.5f * (float)Math.Cos(MathHelper.ToRadians(sord_timer[o, p])));
						sord_timer[o, p] += sord_timer_speed[o, p];
						// Subtracting 360 keeps the overshoot, so the swing keeps an even pace.
						if(sord_timer[o, p] > 360){ sord_timer[o, p] -= 360; }	
						
					}
					}

                    }
                    // The index advances only for kept objects; in the other branch the same index
                    // is checked again after void_obj.
                    i++;
                }else{
                    set_bom(i);
                    void_obj(i);
                }
            }
            // Lowers the live count if the allowed count has dropped below it.
            if (targetObjectCount < gameObjectCount)
            {
                gameObjectCount = targetObjectCount;
            }
        }//Update
        /// <summary>
        /// While stm is 1, shot_motion rises by 4 per call, otherwise it falls by 2; the clamp
        /// applies on the next call, so 98 becomes 102 and then 100.
        /// </summary>
        private void shot_motion_update(int i, float stm)
        {
            if (stm == 1)
            {
                if (gameObjects[i].shot_motion < 100)
                {
                    gameObjects[i].shot_motion += 2 * 2;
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
                    gameObjects[i].shot_motion -= 1 * 2;
                }
                else
                {
                    gameObjects[i].shot_motion = 0;
                }
            }
        }
        /// <summary>
        /// Same ramp as shot_motion_update, applied to back_motion.
        /// </summary>
        private void back_motion_update(int i, float stm)
        {
            if (stm == 1)
            {
                if (gameObjects[i].back_motion < 100)
                {
                    gameObjects[i].back_motion += 2 * 2;
                }
                else
                {
                    gameObjects[i].back_motion = 100;
                }
            }
            else
            {
                if (gameObjects[i].back_motion > 0)
                {
                    gameObjects[i].back_motion -= 1 * 2;
                }
                else
                {
                    gameObjects[i].back_motion = 0;
                }
            }
        }
        //爆発
        public override void set_bom(int i)
        {
            // Adds a further explosion effect at the object's position after the base explosion.
            base.set_bom(i);
            all_e.bom_ef_3.set_obj(gameObjects[i].Position,
                120, 4, 0.3f,
                new Vector4(1f, 0.4f, 0f, 1f));
        }


        //セット
        public override void set_obj(Vector3 P, int act)
        {
            // Spawns only while below the allowed count; otherwise the call does nothing.
            if (gameObjectCount < targetObjectCount)
            {
				Vector3 V = new Vector3(0f, 0.23f, 0f);
                // Rotation in degrees with Z at 180; the shoulder roll below stores it in radians.
                Vector4 R = new Vector4(0f, 0f, 180f, 0f);
                // Random Z spin in [-2.5, 2.5).
                Vector3 M = new Vector3(0f, 0f, ((float)rnd.NextDouble() - 0.5f) * 5f);
                gameObjects[gameObjectCount++].set_obj(
                        P, 6f, V, R, M, new Vector4(1f, 1f, 1f, 1f), ID_count);
                ID_count++;
                // Wraps the ID tag back to 0 after 29.
                if (ID_count >= 30)
                {
                    ID_count = 0;
                }
                gameObjects[gameObjectCount - 1].action_mode = act;
                gameObjects[gameObjectCount - 1].set_HP(HP_def);
                gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(2.0f, 0f, 0, 10520.7f));
                // Snaps both shoulders to the spawn point, so easing starts from there rather than
                // from the old position.
                for(int i = 0; i < MOD_MAX; i++){
                	shol_pos[i] = P;
                	shol_roll[i] = new Vector3(MathHelper.ToRadians(R.X), MathHelper.ToRadians(R.Y), MathHelper.ToRadians(R.Z));
                }	
                // Holds only until the next update overwrites it with the jiki state.
                arm_jiki_pos = P;
                arm_jiki_roll = new Vector3(MathHelper.ToRadians(R.X), MathHelper.ToRadians(R.Y), MathHelper.ToRadians(R.Z));

			}
        }
        //Hit処理
        public override void hit_damage(int i, float d)
        {
            // Damage counts only while dead_timer is 0.
            if (gameObjects[i].dead_timer == 0)
            {
                gameObjects[i].add_HP(-d);
            }
        }
		public override void hit_bom_damage(int i, float d)
        {
            if (gameObjects[i].dead_timer == 0)
            {
                // Explosion damage is quartered: 400 becomes 100.
                gameObjects[i].add_HP(-d * 0.25f);
            }
		}        
		
        public override int get_shot_type()
        {
            return 1;
        }
		
		
		/// <summary>
		/// m indexes shol_pos, shol_roll, arm_roll and sord_roll, so M_MAX must not exceed MOD_MAX.
		/// Every instance of model m gets the same shoulder and arm pose; only scale, rotation and
		/// alpha come from each object.
		/// </summary>
		protected override void DrawGameObjectsWithShaderInstancing()
        {
			//全てのモデルを描画
            for (int m = 0; m < M_MAX; m++)
            {
                // neo_k counts model parts in order; neo_add is 0 for part 1 and 1 for every other
                // part, and goes to both Begin_tec and End_tec.
                int neo_k = 0;
                int neo_add = 0;
                foreach (InstancedModelPart modelPart in instancedModel[m].ModelParts)
                {
                    //もしパーツの最大描画数よりオブジェクトが多い場合
                    //配列を広げる
                    if (instanceParam0.Length < modelPart.MaxInstances)
                    {
                        // Grows the instance arrays to fit the part's largest batch; they never
                        // shrink.
                        instanceParam0 = new Vector4[modelPart.MaxInstances];
                        instanceParam1 = new Vector4[modelPart.MaxInstances];
                        instanceParam2 = new Vector4[modelPart.MaxInstances];
                    }                    
                    Effect effect = modelPart.Effect;
                    float model_scale = 1.0f;

					if(neo_k == 1){
						neo_add = 0;
					}else{
						neo_add = 1;
					}
                                      

                    // Wave phase and eased tint are shared by every instance of this part.
                    effect.Parameters["timer"].SetValue(MathHelper.ToRadians(wave_timer));
                    effect.Parameters["add_color"].SetValue(add_color);

                    modelPart.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), neo_add);
                    for (int i = 0; i < gameObjectCount; )
                    {
                        //データ数
                        int batchSize = Math.Min(
                            gameObjectCount - i,
                            modelPart.MaxInstances);
                        int count = 0;
                        for (int k = 0; k < batchSize; k++)
                        {
                            instanceParam0[count].X = shol_pos[m].X;
                            instanceParam0[count].Y = shol_pos[m].Y;
                            instanceParam0[count].Z = shol_pos[m].Z;
                            instanceParam0[count].W = gameObjects[i].Scale * model_scale;

                            // W holds the object's rotation; XYZ are filled with the arm roll in
                            // the segment loop below.
                            instanceParam1[count].W = gameObjects[i].Rotation;

                            instanceParam2[count].X = shol_roll[m].X;
                            instanceParam2[count].Y = shol_roll[m].Y;
                            instanceParam2[count].Z = shol_roll[m].Z;
                            instanceParam2[count].W = gameObjects[i].color.W;
                            //配列を埋める
                            count++;
                            i++;
                        }
						// One pass per segment, and there is one segment.
						int ARM_MAX_neo = 1;
						if(neo_k == 0){ARM_MAX_neo = 1;}
						for(int J = 0 ; J < ARM_MAX_neo ; J++){
							float sord_turn_data = 0f;
							// Only the part at index 2 turns with the sword angle; the other parts
							// follow the arm roll alone.
							if(neo_k == 2){
								sord_turn_data = sord_roll[m,J].Z;
							}
							
                    		for (int k = 0; k < batchSize; k++)
                    		{
                    			// Each segment's Z is pulled back 0.5 per index; segment 0 stays
                    			// at the shoulder's Z.
                    			instanceParam0[k].Z = shol_pos[m].Z -  J * 0.5f;
                    			instanceParam1[k].X = MathHelper.ToRadians(arm_roll[m, J].X);
                    			instanceParam1[k].Y = MathHelper.ToRadians(arm_roll[m, J].Y);
                    			instanceParam1[k].Z = MathHelper.ToRadians(arm_roll[m, J].Z + sord_turn_data);
                    		}
                    		// All three arrays are uploaded and committed before Draw, so the
                    		// shader sees this batch's values.
                    		effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
                    		effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
                    		effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
                    		effect.CommitChanges();
                    		modelPart.Draw(batchSize);
                    	}
                    }
                    // Ends the pass with the same neo_add that began it.
                    modelPart.End_tec(neo_add);

                    neo_k++;


                }//foeachの終わり


            }       //All Model Draw
		}//Draw Shader
    }
}
