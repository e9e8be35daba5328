/*
 * Drives two mirrored arms, index 0 and 1, that follow jiki_pos and jiki_roll, fire bursts of
 * shots on key input and, while selected, carry a sord segment used for contact damage. Each frame
 * move() reads the key, updates the burst countdown, then for each arm updates roll, scale, shots
 * and sord vectors, and finally its position. hit_check and hit_check_EX add sord damage, scaled
 * by resist Y, to shot damage, scaled by resist X. The sord vectors they test are the ones the
 * last move() left, and rendering goes through draw_sub.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using InstancePipeline;

using DirectX = Microsoft.DirectX;
using DirectInput = Microsoft.DirectX.DirectInput;

namespace jalvaNex{
	/// <summary>
	/// Arm d uses the sign c = 1 - 2d, so arm 0 gets +1 and arm 1 gets -1, and every offset and
	/// roll below is mirrored between the two.
	/// </summary>
	class ARM_04:ARM_BASE{
		const int JIKI_MAX =  2;
		const int MOD_MAX  =  2;
		/// <summary>
		/// Shared effect hub: key log, sound, resist, hit types, hit stop and the common particle
		/// emitters.
		/// </summary>
		private All_effect all_e;
		
		/// <summary>
		/// Offset of each arm from jiki_pos, rebuilt every move() and then rotated into place.
		/// </summary>
		private Vector3[] arm_set_pos = new Vector3[JIKI_MAX];
		private Vector3[] arm_set_roll = new Vector3[JIKI_MAX];
		
		/// <summary>
		/// Copy of the constructor scale; each scale easing below pulls toward a multiple of it.
		/// </summary>
		private Vector3[] scale_def = new Vector3[JIKI_MAX];
		
		/// <summary>
		/// One pori trail per arm, placed at the middle of that arm's sord segment.
		/// </summary>
		jiki_arm_01_pori_effect_01[] pori = new jiki_arm_01_pori_effect_01[JIKI_MAX];
		/// <summary>
		/// Length factor applied to scale.X when building the sord vectors, and to scale.Y in the
		/// hit radius.
		/// </summary>
		private float d_scl = 1.2f;
		
		
		/// <summary>
		/// Sord direction and length in world axes, measured from pos[d] + sord_pos[d].
		/// </summary>
		private Vector3[] sord_col_vect = new Vector3[JIKI_MAX];
		private Vector3[] sord_pos = new Vector3[JIKI_MAX];
		
		Chip_effect_01 chip;
		
			
		private float selected_timer;
		//射撃
		jiki_arm_04_shot_01 shot01;
		/// <summary>
		/// Frames the shot key has been held; reset to 0 on release or while not selected.
		/// </summary>
		float shot_flg_timer;
		/// <summary>
		/// Countdown of remaining burst frames; shots are emitted while it is above 0.
		/// </summary>
		float shot_flg;
		/// <summary>
		/// Key state seen on the previous move(), used to spot press and release edges.
		/// </summary>
		bool Z_flg;
		
		
		public ARM_04(
			Game game,
			EYE_STATE E,
			All_effect AL,
			int Random_Seed
		):base(
			game,
			E,
			JIKI_MAX,
			MOD_MAX,
			Random_Seed
		){
			int d;
			all_e = AL;
			// Index 0 loads the right model and index 1 the left, matching the sign c used in
			// move().
			mod_name[0] = "MODEL/jiki/body/jiki_arm_04_right";
			mod_name[1] = "MODEL/jiki/body/jiki_arm_04_left";
			for(d=0;d<MAX;d++){
				HP[d] = 100;
				pos[d]   = new Vector3(0,0,0);
				roll[d]  = new Vector3(0,0,0);
				scale[d] = new Vector3(2,2,2);
				scale_def[d] = scale[d];
				timer[d] = 0;
				dead_timer[d] = 0;
				flg[d] = false;
				
				arm_set_pos[d]  = new Vector3(0,0,0);
				arm_set_roll[d] = new Vector3(0,0,0);
				sord_col_vect[d] = new Vector3(0,0,0);
				sord_pos[d] = new Vector3(0,0,0);
				hit_size[d] = new Vector4(0.5f,0,0,1);
			}
			
			boost_roll_speed = 1;
			
			chip = new Chip_effect_01(game , E , Random_Seed);
			// The effects are added to game.Components so the framework updates them, and Dispose
			// releases them again.
			game.Components.Add(chip);
			
			
			pori[0] = new jiki_arm_01_pori_effect_01(game , E , AL , Random_Seed);
			game.Components.Add(pori[0]);
			pori[1] = new jiki_arm_01_pori_effect_01(game , E , AL , Random_Seed);
			game.Components.Add(pori[1]);
			
			//射撃
			shot01 = new jiki_arm_04_shot_01(game , E , AL , Random_Seed);
			game.Components.Add(shot01);
			
			DrawOrder   = 50;
			UpdateOrder = 20;
		}
		
		
		
		
		protected override void Dispose(bool disposing){
			chip.Dispose();
			pori[0].Dispose();
			pori[1].Dispose();
			shot01.Dispose();
			base.Dispose(disposing);
		}
		
		
		
		
		protected override void move(){
			
			//射撃入力処理
			if((((all_e.key.get_key_log(0)) & 1) == 1)){
				shot_flg_timer++;
				if(!Z_flg || shot_flg_timer > 60){
					shot_flg = 8;
				}
				Z_flg = true;
			}
			else{
				shot_flg_timer = 0;
				if(Z_flg){
					shot_flg = 8;
				}
				Z_flg = false;
			}
			
			// The decrement runs before any shot is emitted, so a single reload to 8 leaves 7
			// firing frames, which gives 2 or 3 shots per arm at one shot every third timer tick.
			if(shot_flg > 0){
				shot_flg--;
			}
			
			float c;
	
			// selected_timer and action_timer are single values stepped inside this per-arm loop,
			// so each moves twice per frame: selected_timer climbs 4 per frame, capped at 100.
			for(int d = 0; d < MAX; d++){
				
				
				c = ((-d)*2 + 1);
				
				timer[d]++;
				if(timer[d] >= 100){timer[d] = 0;}
				
				if(all_e.get_jiki_flg()){
					if(selected_flg){
						
						selected_timer += 2;
						if(selected_timer > 100){selected_timer = 100;}
						
						
						
						//動き方***********
						if((((all_e.key.get_key_log(0)) & 1) == 1)){
							
							// While held and outside a burst, the arms swing apart by 5.5 degrees
							// per frame, clamped to ±150.
							if(shot_flg == 0){
								action_timer -= 5;
								if(action_timer < 0){action_timer = 0;}
								arm_set_roll[d].Z +=  c * 5.5f;
								
								float z = 150;
								
								if(arm_set_roll[d].Z > z){arm_set_roll[d].Z =  z;}
								if(arm_set_roll[d].Z < -z){arm_set_roll[d].Z =  -z;}
							
							}
						}else{
							if(shot_flg == 0){
								action_timer += 2;
								if(action_timer > 100){action_timer = 100;}
								// Subtract, scale and add back eases the roll toward (0,0,-25c).
								// With Z at 0 and c = 1 it goes (0 + 25) * 0.94 - 25 = -1.5, while
								// X and Y decay toward 0.
								arm_set_roll[d] -= new Vector3(0,0,-(25*c));
								arm_set_roll[d] *= 0.94f;
								arm_set_roll[d] += new Vector3(0,0,-(25*c));
							}
						}
			
						// The same easing pulls scale toward 2.2 times scale_def, closing 30% of
						// the gap each frame.
						scale[d] -= scale_def[d]*2.2f;
						scale[d] *= 0.7f;
						scale[d] += scale_def[d]*2.2f;
						
						
						
						//射撃出力処理
						if(shot_flg > 0){
							if(timer[d] % 3 == 0){
								
								// Only arm 0 plays the sound, so a shot tick makes one sound for
								// both arms.
								if(d == 0){all_e.se.play_se_shot(2);}
								
								// Random spread of up to ±1.5 in X and ±1 in Y, turned by the
								// arm's firing angle before being added to the muzzle point.
								Vector3 vct = new Vector3(((rnd.Next(-10 , 11))*0.15f),((rnd.Next(-10 , 11))*0.1f),0);
								vct = Vector3.Transform(vct,Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.X + roll[d].X - (90*c))));
								shot01.set_obj(
									pos[d] + sord_pos[d] + sord_col_vect[d]*1.1f + vct,
									jiki_roll + roll[d] + new Vector3(0, 0, -(90*c)),
									new Vector4(1.5f ,0.25f , 0.10f , 1)
								);
							}
						}
						
						boost_roll_speed = 0.5f;
					
					}else{
						boost_roll_speed =1;
						// Losing selection cancels any burst in progress and clears the hold
						// count.
						shot_flg = 0;
						shot_flg_timer = 0;
						
						//選択されていない場合の動き方
						selected_timer -= 2;
						if(selected_timer < 0){selected_timer = 0;}
						action_timer += 2;
						if(action_timer > 100){action_timer = 100;}
						arm_set_roll[d] -= new Vector3(0,0,-(30*c));
						arm_set_roll[d] *= 0.95f;
						arm_set_roll[d] += new Vector3(0,0,-(30*c));
						scale[d] -= scale_def[d]*1.2f;
						scale[d] *= 0.8f;
						scale[d] += scale_def[d]*1.2f;
					}
					
					
					
					//攻撃判定の発行と、剣の表示関係
					if(selected_timer > 0){
						// The sord vector is built along X with length scale.X * d_scl * c, then
						// turned by the arm's roll and then by jiki_roll, in X, Y, Z order each
						// time.
						sord_col_vect[d] = new Vector3(scale[d].X*d_scl*c,0,0);
						sord_col_vect[d] = Vector3.Transform(sord_col_vect[d],Matrix.CreateRotationX(MathHelper.ToRadians(roll[d].X)));
						sord_col_vect[d] = Vector3.Transform(sord_col_vect[d],Matrix.CreateRotationY(MathHelper.ToRadians(roll[d].Y)));
						sord_col_vect[d] = Vector3.Transform(sord_col_vect[d],Matrix.CreateRotationZ(MathHelper.ToRadians(roll[d].Z)));
						sord_col_vect[d] = Vector3.Transform(sord_col_vect[d],Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
						sord_col_vect[d] = Vector3.Transform(sord_col_vect[d],Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
						sord_col_vect[d] = Vector3.Transform(sord_col_vect[d],Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
						
						
						// Base offset of the sord: a quarter of its length outward and a quarter
						// of scale.Y downward, turned by the same rotations.
						Vector3 sord_size_vct = new Vector3(scale[d].X*d_scl*c*0.25f,0,0);
						Vector3 sord_vct = new Vector3(0,-(scale[d].Y*0.25f),0) + sord_size_vct;
						
						sord_vct = Vector3.Transform(sord_vct,Matrix.CreateRotationX(MathHelper.ToRadians(roll[d].X)));
						sord_vct = Vector3.Transform(sord_vct,Matrix.CreateRotationY(MathHelper.ToRadians(roll[d].Y)));
						sord_vct = Vector3.Transform(sord_vct,Matrix.CreateRotationZ(MathHelper.ToRadians(roll[d].Z)));
						sord_vct = Vector3.Transform(sord_vct,Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
						sord_vct = Vector3.Transform(sord_vct,Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
						sord_vct = Vector3.Transform(sord_vct,Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
						sord_pos[d] = sord_vct;
						
						pori[d].set_obj(pos[d] + sord_pos[d] + sord_col_vect[d]*0.5f , 25 , arm_set_roll[d] , jiki_roll , new Vector3(0,-0.1f,0) , sord_col_vect[d].Length()*0.55f , new Vector4(1,0.2f,0,0.3f));
					}
				}else{
					//大きさの減衰
					scale[d] -= scale_def[d]*0.8f;
					scale[d] *= 0.95f;
					scale[d] += scale_def[d]*0.8f;
				}
				
				//相対座標と、絶対座標に保存
				arm_set_pos[d] = new Vector3((c + (c*action_timer/100)*0.5f),0,0);
				arm_set_pos[d].X -= c*0.7f*(100-action_timer)/100;
				arm_set_pos[d].X -= c*0.2f*(100-selected_timer)/100;
				arm_set_pos[d] = Vector3.Transform(arm_set_pos[d],Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
				
				// The offset is turned first by jiki_roll.Z and then by the arm's own Z roll, so
				// the arm spread also swings the mount point.
				arm_set_pos[d] = Vector3.Transform(arm_set_pos[d],Matrix.CreateRotationZ(MathHelper.ToRadians(arm_set_roll[d].Z)));
				
				pos[d] = jiki_pos + arm_set_pos[d];
				roll[d] = arm_set_roll[d];
			}
		}
		
		
		/// <summary>
		/// Sord damage counts only while selected and get_jiki_flg() holds; shot damage counts in
		/// every case.
		/// </summary>
		public override float hit_check(Vector3 P, Vector4 H, float D){
			float a = 0;
			
			if(selected_flg){
				if(all_e.get_jiki_flg()){
					a += hit_check_damage_sord(P , H , D , Vector3.Zero , 0) * all_e.get_resist().Y;
				}
			}
			
			a += hit_check_damage_sub(P , H , D) * all_e.get_resist().X;
			
			return a;
		}
		
		/// <summary>
		/// Same as hit_check, but passes EX_V and EX_N on so the sord path can apply knockback.
		/// </summary>
		public override float hit_check_EX(Vector3 P, Vector4 H, float D , Vector3 EX_V , int EX_N){
			float a = 0;
			
			if(selected_flg){
				if(all_e.get_jiki_flg()){
					a += hit_check_damage_sord(P , H , D , EX_V , EX_N) * all_e.get_resist().Y;
				}
			}
			
			a += hit_check_damage_sub(P , H , D) * all_e.get_resist().X;
			
			return a;
		}
		
		private float hit_check_damage_sub(Vector3 P, Vector4 H, float D){
			float a = 0;
			
			//シュートの当たり判定
			a += shot01.hit_check_damage(P,H,D);
			
			return a;
		}
		
		
		/// <summary>
		/// For each arm this tests P against a capsule along the sord, widened by H.X, and
		/// accumulates damage across both arms.
		/// </summary>
		private float hit_check_damage_sord(Vector3 P, Vector4 H, float D , Vector3 EX_V , int EX_N){
			float a = 0;
			
			for(int d = 0; d < MAX; d++){
				
				float c = (((-d)*2 + 1))*1;
				
				//H.Wは1桁目から、属性、腐食度の変更、ノックバック力の変更、HPの変化、攻撃力の変更
				Vector3 sord_size_vct = new Vector3(H.X*c,0,0);
				// sord_size_vct extends the sord by H.X, turned only about Z by jiki_roll.Z plus
				// the arm's Z roll.
				sord_size_vct = Vector3.Transform(sord_size_vct,Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z + roll[d].Z)));
				
				Vector3 s_vct = sord_col_vect[d] + sord_size_vct;
				Vector3 p_vct = P - (pos[d] + sord_pos[d]);
				
				// t is P's projection parameter along the widened sord and u its parameter along
				// the extension alone. If H.X is 0, u is 0/0, which is NaN, and its range test
				// fails, leaving only t.
				float t = (s_vct.X * p_vct.X + s_vct.Y * p_vct.Y + s_vct.Z * p_vct.Z) / (s_vct.X * s_vct.X + s_vct.Y * s_vct.Y + s_vct.Z *s_vct.Z);
				float u = (sord_size_vct.X * p_vct.X + sord_size_vct.Y * p_vct.Y + sord_size_vct.Z * p_vct.Z) / (sord_size_vct.X * sord_size_vct.X + sord_size_vct.Y * sord_size_vct.Y + sord_size_vct.Z *sord_size_vct.Z);
				
				if(((t > 0) && (t < 1)) || ((u > -1) && (u < 0))){
					Vector3 V;
					V.X = t * s_vct.X;
					V.Y = t * s_vct.Y;
					V.Z = t * s_vct.Z;
					
					// The squared distance from P to its projected point is compared against H.X
					// squared plus a quarter of scale.Y * d_scl.
					if((p_vct - V).LengthSquared() < H.X * H.X + (scale[d].Y*d_scl)*0.25f){
						

						eye.set_shake(0.4f , 0.9f);
						// The factors below multiply the running total, so when both arms hit, the
						// second arm's factors also scale the first arm's 55.
						a += 55;

						if(all_e.get_jiki_boost_roll_flg()){
							a *= 1.5f;
						}

						float Ht = H.W;
						// H.W is split by get_hit_type into h0, h1 and h2, removing h0 * 10000 and
						// then h1 and h2 times 100 each; the remainder becomes h3.
						float h0 = all_e.get_hit_type(0 , Ht);Ht -=  h0 * 10000;
						float h1 = all_e.get_hit_type(1 , Ht);Ht -=  h1 * 100;
						float h2 = all_e.get_hit_type(2 , Ht);Ht -=  h2 * 100;
						float h3 = Ht;
						

						if(h0 == 1){h3 = h3 * 1.2f;}
						else if(h0 >= 5 && h0 < 9){a = a * 1.5f;h3 = h3 * 0.5f;}

						all_e.set_hit_stop(new Vector4(h3 , h2 , h1 , 0));
						if(h0 == 6){a = a * 0.2f;}
						if(h0 == 7){a = 0;}
						

						if(EX_N == 1){
							
							// The knockback direction runs from P to the hit point on the sord,
							// flattened to XY. Under 0.5 apart it falls back to straight down,
							// which also avoids normalizing a near-zero vector.
							Vector3 v = pos[d] + sord_pos[d] + sord_col_vect[d]*t;
							v -= P;
							v.Z = 0;
							if(v.Length() < 0.5f){
								v = new Vector3(0,-1,0);
							}else{
								v.Normalize();
							}
							
							all_e.add_hit_back(v*EX_V.X , EX_V.Y);
							float r = (float)(((rnd.NextDouble()) - 0.5f)*360);
							// Runs for b = 1 and 2, so two particle and flash pairs are emitted,
							// with flashes sized by b + 1.
							for(float b = 1; b < 3; b++ ){
								r += (float)(((rnd.NextDouble()) - 0.5f)*30);
								float a_scl = (2 + (float)(rnd.NextDouble()*2))*2;
								//粒子
								all_e.light_01.set_obj(pos[d] + sord_pos[d] + sord_col_vect[d]*t , 15 , new Vector3(0 , 0.35f , 0) , roll[d] + new Vector3(0 , 0 , r) , Vector3.Zero , a_scl , -a_scl*0.08f , new Vector4(1f , 0.2f ,0.2f , 0.8f));
								
								//フラッシュ
								all_e.bom_ef_3.set_obj(pos[d] + sord_pos[d] + sord_col_vect[d]*t , 10*(b+1) , 1.5f*(b+1) , -0.4f , new Vector4(1f , 0.2f , 0.2f , 0.8f));
								
							}

							
							
							
							all_e.se.play_se_hit(4);
							
						}else{
							if(h0 == 1){
								all_e.se.play_se_hit(3);
							}
						}
						
						// Heavy spark chips go to h0 of 1 or 6 to 8; h0 = 5 gets the 1.5 damage
						// factor above but falls into the small-particle branch.
						if(h0 == 1 || (h0 > 5 && h0 < 9)){
							//ヒットエフェクト
							for(int x = 0; x< 4; x++){
								float rz = (float)(180 + ((rnd.NextDouble()) - 0.5f)*120);
								chip.set_obj(pos[d] + sord_pos[d]  + sord_col_vect[d]*t , 1 , 40 + rnd.Next(0 , 20) , 1.5f + (float)(rnd.NextDouble()) , -0.01f , new Vector3(0 , 0.2f + (float)(rnd.NextDouble())*0.2f , 0) , new Vector4(0 , 0 , rz * 1 , 0) , new Vector4(1f , 0.4f ,0 , 1));
							}
							for(int x = 0; x< 4; x++){
								float rz = (float)(180 + ((rnd.NextDouble()) - 0.5f)*240);
								chip.set_obj(pos[d] + sord_pos[d] + sord_col_vect[d]*t , 1 , 20 + rnd.Next(0 , 20) , 0.8f + (float)(rnd.NextDouble()) , -0.000f , new Vector3(0 , 0.4f + (float)(rnd.NextDouble())*0.4f , 0) , new Vector4(0 , 0 , rz * 1 , 0) , new Vector4(1f , 0.8f ,0 , 1));
							}
							
							float t_num = 1;
							float r = (((float)rnd.NextDouble()) - 0.5f)*(360/(8));
							
							r += 90*c;
							
							for(float b = 0; b < t_num; b++ ){
								float a_scl = (2 + (float)(rnd.NextDouble()*2))*3.2f;
								//粒子
								all_e.light_01.set_obj(pos[d] + sord_pos[d] + sord_col_vect[d]*t , 15 , new Vector3(0 , 0.35f , 0) , roll[d] + new Vector3(0 , 0 , r) , Vector3.Zero , a_scl , -a_scl*0.08f , new Vector4(1f , 0.4f ,0.15f , 0.2f));
							}
						}else{
							float t_num = 1;
							float r = ((float)rnd.NextDouble()) * 180;
							for(float b = 0; b < t_num; b++ ){
								float a_scl = (1 + (float)(rnd.NextDouble()*1.5f))*1.2f;
								//粒子
								all_e.light_01.set_obj(pos[d] + sord_pos[d] + sord_col_vect[d]*t , 10 , new Vector3(0 , 0.35f , 0) , new Vector3(0 , 0 , (360/t_num)*b + r) , Vector3.Zero , a_scl , -a_scl*0.05f , new Vector4(1f , 0.4f ,0.15f , 0.2f));
							}
						}
						
					}
				}
				
			}
			
			
			
			if(a > 0){
				return a;
			}
			return 0;
		}
		
		
		
		/// <summary>
		/// Picks a burst by ht: 0 gives a small one, 1 a larger one and 100 a general one; any
		/// other value spawns nothing.
		/// </summary>
		private void set_bom(Vector3 P , int ht , Vector3 TP){
			
			Vector4 bom_col = new Vector4(0 , 1 , 1 , 1);
			
			if(ht == 0){
				//爆発エフェクト
				all_e.bom_ef.set_obj(P , 2 , 1 , bom_col);
			}
			if(ht == 1){
				//爆発エフェクト
				all_e.bom_ef.set_obj(P , 8 , 4 , bom_col);
			}else if(ht == 100){
				//一般爆発エフェクト
				all_e.bom_ef_2.set_obj_2(P , 1 , 90 , new Vector2(1,1) , 0.1f , 0.1f , 0.8f , -0.005f , bom_col);
			}
		}
		
		
		
		
		/// <summary>
		/// Draws nothing; the arm meshes are drawn through draw_sub.
		/// </summary>
		public override void Draw(GameTime gameTime){
			
			
		}
		
		
		public override void draw_sub(){
			draw_ramber_EX(1 , 1);
		}
		
		/// <summary>
		/// Draws every mesh part of each arm whose flg is set, scaling its size by scl and its
		/// alpha by alfa.
		/// </summary>
		protected void draw_ramber_EX(float scl ,float alfa){
			
			
			for(int g = 0; g < MAX; g++){
				
				if(flg[g]){
					foreach (ModelMesh mesh in mod[g].Meshes){
						foreach (ModelMeshPart part in mesh.MeshParts){
							
							
							//2011.11.23：よくわからないが、Lumberの材質がハイライトすると、一部の関数と処理の並列化がおかしくなるので、とりあえず対策
							int pass_no = 1;
							if(part.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1){
								pass_no = 0;
							}
							
							part.Effect.Begin();
							part.Effect.CurrentTechnique.Passes[pass_no].Begin();
							
							base.GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer , part.StreamOffset , part.VertexStride);
							base.GraphicsDevice.VertexDeclaration = part.VertexDeclaration;
							base.GraphicsDevice.Indices = mesh.IndexBuffer;
							
							part.Effect.Parameters["Projection"].SetValue(eye.get_projection());
							part.Effect.Parameters["View"].SetValue(eye.get_view());
							part.Effect.Parameters["alfa"].SetValue(1 * alfa);
							
							//行列の初期化
							Matrix world      = Matrix.Identity;
							Matrix iworld     = Matrix.Identity;
							
							world *= Matrix.CreateScale(scale[g] * scl);
							world *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[g].X));
							world *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[g].Y));
							world *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[g].Z));
							
							world *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
							world *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
							world *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));
							
							// iworld is inverted before the translation is applied, so it holds
							// only the inverse of scale and rotation for
							// set_effect_paramater_Lumber_i.
							iworld = Matrix.Invert(world);
							
							world *= Matrix.CreateTranslation(pos[g]);
							part.Effect.Parameters["World"].SetValue(world);
							set_effect_paramater_Lumber_i(part , iworld);
							
							//行列を適用するのはこれで最後
							part.Effect.CommitChanges();
							
							base.GraphicsDevice.DrawIndexedPrimitives(
								PrimitiveType.TriangleList,
								part.BaseVertex,
								0,
								part.NumVertices,
								part.StartIndex,
								part.PrimitiveCount
							);
							
							
							
							
							// The pass and the effect end in the reverse order they began, for
							// each part.
							part.Effect.CurrentTechnique.Passes[pass_no].End();
							part.Effect.End();
						}
						
					}
				}
			}
			
		}
		
		
	}
}
