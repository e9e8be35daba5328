/*
 * Drives a pair of arm parts that follow the player ship and spray shots. Each frame move() eases
 * each arm's Z angle, scale and distance from the ship toward targets chosen by whether the ship
 * is alive, whether the arm set is selected, and whether bit 0 of key log 0 is set. While all
 * three hold, it also feeds shot01 on every other frame. The shot pool is a separate game
 * component created and disposed here, and hit_check reports only the pool's damage, scaled by the
 * resist X that the stage sets for each target. Draw does nothing; the arms render when draw_sub
 * is called.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace jalvaNex{
	/// <summary>
	/// Pair of spraying arms. While selected and the main button is held, both arms swing to the
	/// front and spray jiki_arm_05_shot_01 shots along their length.
	/// </summary>
	class ARM_05:ARM_BASE{
		/// <summary>
		/// Arm count: it sizes the per-arm arrays and is passed to the base as the object count;
		/// index 0 loads the right model and index 1 the left.
		/// </summary>
		const int JIKI_MAX =  2;
		const int MOD_MAX  =  2;
		private All_effect all_e;
		
		private Vector3[] arm_set_pos = new Vector3[JIKI_MAX];
		private Vector3[] arm_set_roll = new Vector3[JIKI_MAX];
		
		/// <summary>
		/// Resting scale (2,2,2); every scale target in move is a multiple of it.
		/// </summary>
		private Vector3[] scale_def = new Vector3[JIKI_MAX];
		
		/// <summary>
		/// Kept between 0 and 100 and shared by both arms: it changes by 2 once per arm, so by 4 a
		/// frame with two arms. At 0 each arm sits 0.2 nearer the ship.
		/// </summary>
		private float selected_timer;
		//射撃
		jiki_arm_05_shot_01 shot01;
		
		
		public ARM_05(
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
			mod_name[0] = "MODEL/jiki/body/jiki_arm_05_right";
			mod_name[1] = "MODEL/jiki/body/jiki_arm_05_left";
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
				hit_size[d] = new Vector4(0.5f,0,0,1);
			}
			
			boost_roll_speed = 1;
			
			//射撃
			shot01 = new jiki_arm_05_shot_01(game , E , AL , Random_Seed);
			// Added as its own component so it updates and draws on its own; Dispose releases it
			// with the arm.
			game.Components.Add(shot01);
			
			DrawOrder   = 50;
			UpdateOrder = 20;
		}
		
		
		
		
		/// <summary>
		/// The shot pool created in the constructor is disposed here along with the arm.
		/// </summary>
		protected override void Dispose(bool disposing){
			shot01.Dispose();
			base.Dispose(disposing);
		}
		
		
		
		
		/// <summary>
		/// Every eased value uses x = t + (x - t)*k, written as subtract, scale, add back, so each
		/// frame closes (1-k) of the gap. A roll of 0 easing to 75 with k 0.8 goes 15, then 27,
		/// then 36.6.
		/// </summary>
		protected override void move(){
			
			float c;
			
			for(int d = 0; d < MAX; d++){
				
				// Mirror sign per arm: +1 for arm 0 (right model), -1 for arm 1 (left model).
				c = ((-d)*2 + 1);
				
				// Wraps at 100, so timer[d] % 2 == 0 fires on every other frame.
				timer[d]++;
				if(timer[d] >= 100){timer[d] = 0;}
				
				// When the ship is gone only scale changes; angles, action_timer and
				// selected_timer keep their last values while scale decays slowly toward 0.8 times
				// default, (1.6,1.6,1.6).
				if(all_e.get_jiki_flg()){
					if(selected_flg){
						
						selected_timer += 2;
						if(selected_timer > 100){selected_timer = 100;}
						
						if((((all_e.key.get_key_log(0)) & 1) == 1)){
							// action_timer is a single field updated inside the per-arm loop, so
							// with two arms it falls 10 a frame while firing and rises 4
							// otherwise, clamped to 0..100.
							action_timer -= 5;
							if(action_timer < 0){action_timer = 0;}
							// Ease toward 75*c degrees: both arms reach over the front, each a
							// little to its own side.
							arm_set_roll[d] -= new Vector3(0,0,75*c);
							arm_set_roll[d] *= 0.8f;
							arm_set_roll[d] += new Vector3(0,0,75*c);
							
							//射撃出力処理
							if(timer[d] % 2 == 0){
								
								// The sound plays once per pair, not once per arm.
								if(d == 0){all_e.se.play_se_shot(1);}
								
								// Muzzle at the arm's tip, along its length (X*c) in the ship's
								// frame.
								Vector3 mv = new Vector3(scale[d].X*0.8f*c,0,0);
								// Rotated by both the ship's and the arm's Z, so the muzzle
								// follows both turns.
								mv = Vector3.Transform(mv,Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z + roll[d].Z)));
								// Heading along the arm, spread -12..12 degrees.
								float r = rnd.Next(-12 , 13);
								shot01.set_obj(
									pos[d] + mv,
									jiki_roll + roll[d] + new Vector3(0, 0, -(90*c) + r),
									new Vector4(1.5f ,0.6f , 0.1f , 1)
								);
							}
						}else{
							action_timer += 2;
							if(action_timer > 100){action_timer = 100;}
							// Selected but not firing: the angle eases to -25*c degrees, more
							// slowly (k 0.94) than the 0.8 used while firing.
							arm_set_roll[d] -= new Vector3(0,0,-(25*c));
							arm_set_roll[d] *= 0.94f;
							arm_set_roll[d] += new Vector3(0,0,-(25*c));
						}
						
						// Selected: scale eases to 1.8 times default, (3.6,3.6,3.6), closing 30%
						// of the gap each frame.
						scale[d] -= scale_def[d]*1.8f;
						scale[d] *= 0.7f;
						scale[d] += scale_def[d]*1.8f;
						
						boost_roll_speed = 0.6f;
					
					}else{
						boost_roll_speed =1;
						
						//選択されていない場合の動き方
						selected_timer -= 2;
						if(selected_timer < 0){selected_timer = 0;}
						action_timer += 2;
						if(action_timer > 100){action_timer = 100;}
						arm_set_roll[d] -= new Vector3(0,0,-(30*c));
						arm_set_roll[d] *= 0.95f;
						arm_set_roll[d] += new Vector3(0,0,-(30*c));
						// Unselected: the angle eases to -30*c and scale to 1.2 times default,
						// 2.4.
						scale[d] -= scale_def[d]*1.2f;
						scale[d] *= 0.8f;
						scale[d] += scale_def[d]*1.2f;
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
				
				// Both turns are about Z, so their order does not change the result.
				arm_set_pos[d] = Vector3.Transform(arm_set_pos[d],Matrix.CreateRotationZ(MathHelper.ToRadians(arm_set_roll[d].Z)));
				
				// pos is absolute, but roll stays relative to the ship; drawing and the shot
				// heading add jiki_roll back.
				pos[d] = jiki_pos + arm_set_pos[d];
				roll[d] = arm_set_roll[d];
			}
		}
		
		
		/// <summary>
		/// Only the shots hit; their damage is scaled by resist X.
		/// </summary>
		public override float hit_check(Vector3 P, Vector4 H, float D){
			return shot01.hit_check_damage(P,H,D) * all_e.get_resist().X;
		}
		
		/// <summary>
		/// EX_V and EX_N do not affect the result, which matches hit_check.
		/// </summary>
		public override float hit_check_EX(Vector3 P, Vector4 H, float D , Vector3 EX_V , int EX_N){
			return shot01.hit_check_damage(P,H,D) * all_e.get_resist().X;
		}
		
		
		public override void Draw(GameTime gameTime){
			
			
		}
		
		
		public override void draw_sub(){
			draw_ramber_EX(1 , 1);
		}
		
		/// <summary>
		/// scl multiplies each arm's scale, and alfa goes to the effect's alfa parameter.
		/// </summary>
		protected void draw_ramber_EX(float scl ,float alfa){
			
			
			for(int g = 0; g < MAX; g++){
				
				if(flg[g]){
					foreach (ModelMesh mesh in mod[g].Meshes){
						foreach (ModelMeshPart part in mesh.MeshParts){
							
							// Pass 1 normally; pass 0 when the part's EmissiveColor vector has a
							// length above 1.
							int einum = 1;
							if(part.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1){
								einum = 0;
							}
							
							part.Effect.Begin();
							part.Effect.CurrentTechnique.Passes[einum].Begin();
							
							base.GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer , part.StreamOffset , part.VertexStride);
							base.GraphicsDevice.VertexDeclaration = part.VertexDeclaration;
							base.GraphicsDevice.Indices = mesh.IndexBuffer;
							
							part.Effect.Parameters["Projection"].SetValue(eye.get_projection());
							part.Effect.Parameters["View"].SetValue(eye.get_view());
							part.Effect.Parameters["alfa"].SetValue(1 * alfa);
							
							//行列の初期化
							Matrix world      = Matrix.Identity;
							Matrix iworld     = Matrix.Identity;
							
							// XNA multiplies row vectors, so these apply left to right: scale, arm
							// roll, ship roll, then position. This turns the arm inside the ship's
							// frame.
							world *= Matrix.CreateScale(scale[g] * scl);
							world *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[g].X));
							world *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[g].Y));
							world *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[g].Z));
							
							world *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
							world *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
							world *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));
							
							// Inverted before the translation is added, so iworld undoes only
							// scale and rotation.
							iworld = Matrix.Invert(world);
							
							world *= Matrix.CreateTranslation(pos[g]);
							part.Effect.Parameters["World"].SetValue(world);
							set_effect_paramater_Lumber_i(part , iworld);
							
							// The parameters were set after the pass began, so they are committed
							// before the draw call.
							part.Effect.CommitChanges();
							
							base.GraphicsDevice.DrawIndexedPrimitives(
								PrimitiveType.TriangleList,
								part.BaseVertex,
								0,
								part.NumVertices,
								part.StartIndex,
								part.PrimitiveCount
							);
							
							part.Effect.CurrentTechnique.Passes[einum].End();
							part.Effect.End();
						}
						
					}
				}
			}
			
		}
		
		
	}
}
