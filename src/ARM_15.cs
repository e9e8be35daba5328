using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace jalvaNex
{
#if WINDOWS || XBOX
	class ARM_15 : ARM_BASE
	{
		const int JIKI_MAX = 1;
		const int MOD_MAX = 1;				//モデル列の種類数
		//--------------------------------------------

		Vector3[] arm_set_pos = new Vector3[JIKI_MAX];
		Vector3[] arm_set_roll = new Vector3[JIKI_MAX];
		Vector3[] arm_set_roll_d = new Vector3[JIKI_MAX];

		Vector3[] scale_def = new Vector3[JIKI_MAX];

		All_effect all_e;

		Chip_effect_01 chip;

		jiki_arm_01_pori_effect_01[] pori = new jiki_arm_01_pori_effect_01[JIKI_MAX];

		jiki_arm_15_ef ef;

		Vector3[] sord_col_vect = new Vector3[JIKI_MAX];
		Vector3[] sord_pos = new Vector3[JIKI_MAX];

		float selected_timer;

		ARM_15_SHOT01 shot;
		//--------------------------------------------
		float d_scl = 2.4f;

		public ARM_15(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
			: base(game, E, MOD_MAX, JIKI_MAX, Random_Seed)
		{
			all_e = AL;


			mod_name[0] = "MODEL/jiki/body/jiki_arm_15";

			for (int i = 0; i < MAX; i++)
			{
				HP[i] = 100.0f;
				pos[i] = Vector3.Zero;
				roll[i] = Vector3.Zero;
				scale[i] = Vector3.One * 2.0f;
				scale_def[i] = scale[i];


				timer[i] = 0;
				dead_timer[i] = 0.0f;

				flg[i] = false;


				arm_set_pos[i] = Vector3.Zero;
				arm_set_roll[i] = Vector3.Zero;

				sord_col_vect[i] = Vector3.Zero;
				sord_pos[i] = Vector3.Zero;

				hit_size[i] = new Vector4(0.5f, 0, 0, 1);
			}


			boost_roll_speed = 0.5f;



			chip = new Chip_effect_01(game, E, Random_Seed);
			Game.Components.Add(chip);


			pori[0] = new jiki_arm_01_pori_effect_01(game, E, AL, Random_Seed);
			Game.Components.Add(pori[0]);

			ef = new jiki_arm_15_ef(game, E, Random_Seed);
			Game.Components.Add(ef);

			shot = new ARM_15_SHOT01(game, E, AL, Random_Seed);
			Game.Components.Add(shot);

			DrawOrder = 50;
			UpdateOrder = 20;
		}

//---------------------------------------------------------------
		protected override void Dispose(bool disposing)
		{
			//ベース

			//コンポネット
			chip.Dispose();
			ef.Dispose();
			pori[0].Dispose();
			shot.Dispose();

			base.Dispose(disposing);
		}


		protected void set_ring(int i)
		{
			all_e.bom_ef.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i],
				1, 2, new Vector4(1.0f, 0.2f, 0.3f, 1.0f));
			ef.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i],
				25.0f,
				Vector3.Zero,
				roll[i],
				Vector3.Zero,
				0.2f,
				0.15f,
				new Vector4(1.0f, 0.15f, 0.3f, 0.7f));
		}


//---------------------------------
		protected override void move()	
		{

			
			for (int i = 0; i < MAX; i++)
			{
				float yaji = -i * 2 + 1;

				timer[i]++;
				if (timer[i] >= 100)
				{
					timer[i] = 0;
				}

				



				if (all_e.get_jiki_flg() == true)
				{
					if (selected_flg == true)
					{
						selected_timer += 2.0f;
						if (selected_timer > 100.0f)
						{
							selected_timer = 100.0f;
						}

						
						//-----
						if (arm_set_roll_d[i].Length() > 1.0f &&
							selected_timer>70.0f &&
							action_timer%2 == 0.0f)
						{
							if ((all_e.key.get_key_log(0) & 1) == 1)
							{
								shot.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i], roll[i]);
							}
							else
							{
								shot.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i], roll[i] + new Vector3(0.0f, 0.0f, 180.0f));
							}
						}


						if ((all_e.key.get_key_log(0) & 1) == 1)
						{
							selected_timer = 100.0f;

							//押し込んでいる時
							action_timer -= 2.0f;
							if (action_timer < 0.0f)
							{
								action_timer = 0.0f;
							}


							arm_set_roll[i].Z += yaji * 12.0f * (0.05f + 0.95f * all_e.get_hit_stop());
							if (arm_set_roll[i].Z > 240.0f)
							{
								arm_set_roll[i].Z = 240.0f;
							}


							if (action_timer > 0.0f)
							{
								set_ring(i);
							}
						}
						else
						{
							action_timer += 2.0f;
							if (action_timer > 100.0f)
							{
								action_timer = 100.0f;
							}



							arm_set_roll[i].Z -= yaji * 12.0f * (0.05f + 0.95f * all_e.get_hit_stop());

							if (arm_set_roll[i].Z < -60.0f && yaji > 0)
							{
								arm_set_roll[i].Z = -60.0f;
							}
							if (arm_set_roll[i].Z > 60.0f && yaji < 0)
							{
								arm_set_roll[i].Z = 60.0f;
							}

							if (action_timer < 100.0f)
							{
								set_ring(i);
							}
						}





						//--
						float scl_t = 1.0f;
						scale[i] -= scale_def[i] * 3.0f * scl_t * 0.5f;
						scale[i] *= 0.9f;
						scale[i] += scale_def[i] * 3.0f * scl_t * 0.5f;


						arm_set_roll[i].X *= 0.9f;


						boost_roll_speed = 0.45f;
					}
					else
					{
						boost_roll_speed = 1.0f;

						selected_timer -= 5.0f;
						if (selected_timer < 0.0f)
						{
							selected_timer = 0.0f;
						}

						action_timer -= 5.0f;
						if (action_timer < 0.0f)
						{
							action_timer = 0.0f;
						}



						arm_set_roll[i] -= new Vector3(-90.0f, 0.0f, -90.0f * yaji);
						arm_set_roll[i] *= 0.9f;
						arm_set_roll[i] += new Vector3(-90.0f, 0.0f, -90.0f * yaji);

						scale[i].X -= scale_def[i].X * 1.5f * 0.5f;
						scale[i].X *= 0.8f;
						scale[i].X += scale_def[i].X * 1.5f * 0.5f;

						scale[i].Y -= scale_def[i].Y * 0.5f;
						scale[i].Y *= 0.95f;
						scale[i].Y += scale_def[i].Y * 0.5f;

						scale[i].Z -= scale_def[i].Z * 2.5f * 0.5f;
						scale[i].Z *= 0.95f;
						scale[i].Z += scale_def[i].Z * 2.5f * 0.5f;



					}

					//------------

					if (selected_timer > 0.0f)
					{
						sord_col_vect[i] = new Vector3(scale[i].X * d_scl * yaji, 0.0f, 0.0f);
						sord_col_vect[i] = Vector3.Transform(sord_col_vect[i],
							Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X)));
						sord_col_vect[i] = Vector3.Transform(sord_col_vect[i],
							Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y)));
						sord_col_vect[i] = Vector3.Transform(sord_col_vect[i],
							Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z)));




						sord_col_vect[i] = Vector3.Transform(sord_col_vect[i],
							Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
						sord_col_vect[i] = Vector3.Transform(sord_col_vect[i],
							Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
						sord_col_vect[i] = Vector3.Transform(sord_col_vect[i],
							Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));




						//--
						Vector3 temp = new Vector3(scale[i].X * d_scl * yaji * 0.2f, 0.0f, 0.0f);
						Vector3 temp2 = temp;
						temp2 = Vector3.Transform(temp2,
							Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X)));
						temp2 = Vector3.Transform(temp2,
							Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y)));
						temp2 = Vector3.Transform(temp2,
							Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z)));

						temp2 = Vector3.Transform(temp2,
							Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X)));
						temp2 = Vector3.Transform(temp2,
							Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y)));
						temp2 = Vector3.Transform(temp2,
							Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

						sord_pos[i] = temp2;

						pori[i].set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * 0.5f, 25.0f, arm_set_roll[i], jiki_roll,
							new Vector3(0.0f, -0.1f, 0.0f),
							sord_col_vect[i].Length() * 0.55f, new Vector4(1.0f, 0.25f, 0.1f, 0.5f));
					}
				}
				else
				{
					scale[i] -= scale_def[i] * 0.5f;
					scale[i] *= 0.95f;
					scale[i] += scale_def[i] * 0.5f;
				}



				arm_set_pos[i] = new Vector3(yaji +
					yaji * action_timer / 100.0f * 0.7f -
					3.0f * (100.0f - selected_timer) / 100.0f
					, 0.0f, 0.0f);
				Vector3 temp0 = arm_set_pos[i];
				temp0 = Vector3.Transform(temp0, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
				temp0 = Vector3.Transform(temp0, Matrix.CreateRotationZ(MathHelper.ToRadians(arm_set_roll[i].Z)));


				Vector3 tempo = new Vector3(-1.0f, -0.25f, 0.0f);
				tempo *= (100.0f - selected_timer) / 100.0f;
				tempo = Vector3.Transform(tempo, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));

				pos[i] = jiki_pos + temp0 + tempo;
				arm_set_roll_d[i] = arm_set_roll[i] - roll[i];
				roll[i] = arm_set_roll[i];


			}
		}

//--------------------------------
		public override float hit_check(Vector3 P, Vector4 H, float D)
		{
			float ret = 0;


			if (selected_flg == true && all_e.get_jiki_flg() == true)
			{
				ret += hit_check_damage_sord(P, H, D, Vector3.Zero, 0);
			}
			ret *= all_e.get_resist().Y;




			float s = shot.hit_check_damage(P, H, D);
			s *= all_e.get_resist().X;
			


			return ret + s;
		}
		public override float hit_check_EX(Vector3 P, Vector4 H, float D,
			Vector3 EX_V, int EX_N)
		{
			float ret = 0;


			if (selected_flg==true && all_e.get_jiki_flg()==true)
			{
				ret += hit_check_damage_sord(P, H, D, EX_V, EX_N);
			}
			ret *= all_e.get_resist().Y;



			float s = shot.hit_check_damage(P, H, D);
			s *= all_e.get_resist().X;



			return ret + s;
		}


		float hit_check_damage_sord(Vector3 P, Vector4 H, float D, 
			Vector3 EX_V, int EX_N)
		{
			float ret = 0.0f;

			for (float k_t = -1.5f; k_t <= 1.5f; k_t += 0.5f)
			{
				for (int i = 0; i < MAX; i++)
				{
					float yaji = -i * 2 + 1;

					Vector3 sord_pos_k = new Vector3(H.X * yaji, 0.0f, 0.0f);
					sord_pos_k = Vector3.Transform(sord_pos_k,
							Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z + roll[i].Z)));

					Vector3 col_vect_k = sord_col_vect[i];
					col_vect_k = Vector3.Transform(col_vect_k,
						Matrix.CreateRotationZ(MathHelper.ToRadians(-arm_set_roll_d[i].Z * k_t)));

					Vector3 col_vect_all = col_vect_k + sord_pos_k;

					
					//--
					Vector3 V = col_vect_all;
					Vector3 P0 = P - (pos[i] + sord_pos[i]);

					float t = ((V.X * P0.X + V.Y * P0.Y + V.Z * P0.Z) / (V.X * V.X + V.Y * V.Y + V.Z * V.Z));
					float t_s = ((sord_pos_k.X * P0.X + sord_pos_k.Y * P0.Y + sord_pos_k.Z * P0.Z)/
						(sord_pos_k.X * sord_pos_k.X + sord_pos_k.Y * sord_pos_k.Y + sord_pos_k.Z * sord_pos_k.Z));
					//--

					if ((t > 0.0f && t < 1.0f) || (t_s > -1.0f && t_s < 0.0f))
					{
						Vector3 N;	//t=0 のときのP
						
						N = t * V;




						if ((P0 - N).LengthSquared() < H.X * H.X + scale[i].Y * d_scl * 0.4f)
						{
							eye.set_shake(0.3f, 0.8f);

							ret += 15;
							if (all_e.get_jiki_boost_roll_flg() == true)
							{
								ret *= 1.5f;
							}


							float val = H.W;


							float type = all_e.get_hit_type(0, val);
							val -= (type) * 10000;
							float stop_frames = all_e.get_hit_type(1, val);
							val -= (stop_frames) * 100;
							float stop_decay = all_e.get_hit_type(2, val);
							val -= (stop_decay) * 100;

							float hit_time = val;
							if (type == 1.0f)
							{
								hit_time *= 1.25f;
							}
							else if (type >= 5.0f && type < 9.0f)
							{
								ret *= 2.0f;
								hit_time *= 0.10f;
							}

							all_e.set_hit_stop(new Vector4(hit_time, stop_decay, stop_frames, 0.0f));


							if (type == 6.0f)
							{
								ret *= 0.2f;
							}
							if (type == 7.0f)
							{
								ret = 0.0f;
							}

							//---
							if (EX_N == 1)
							{
								//ふっとばし
								Vector3 vect = pos[i] + sord_pos[i] + sord_col_vect[i] * t - P;
								
								vect.Z = 0.0f;

								if(vect.Length()<0.5f)
								{
									vect = new Vector3(0.0f, -1.0f, 0.0f);
								}
								else
								{
									vect.Normalize();
								}
								
								all_e.add_hit_back(vect * EX_V.X * 0.5f, EX_V.Y);


								//熱居残り
								float data_4 = (float)(rnd.NextDouble() - 0.5f) * 360.0f;
								for (float q0 = 1; q0 < 3; q0++)
								{
									data_4 += ((float)(rnd.NextDouble() - 0.5f) * 30.0f);
									float data_3 = (2.0f + (float)rnd.NextDouble() * 2.0f) * 2.0f;
									all_e.light_01.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * t,
											20.0f,
											new Vector3(0.0f, 0.35f, 0.0f),
											roll[i] + new Vector3(0.0f, 0.0f, data_4),
											Vector3.Zero,
											data_3,
											-data_3 * 0.08f,
											new Vector4(1.0f, 0.20f, 0.20f, 0.6f));
									all_e.bom_ef_3.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * t,
										10.0f * (q0 + 1),
										1.5f*(q0+1),
										-0.4f,
										new Vector4(1.0f, 0.2f, 0.2f, 0.8f));
								}
								all_e.se.play_se_hit(4);
							}
							else
							{
								if (type == 1.0f)
								{
									all_e.se.play_se_hit(3);
								}
							}

							if (type == 1.0f || (type > 5.0f && type < 9.0f))
							{
								//破片
								for (int q0 = 0; q0 < 4; q0++)
								{
									float data_2 = (180.0f + ((float)(rnd.NextDouble() - 0.5f) * 120.0f));
									chip.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * t,
											1,
											40 + rnd.Next(0, 20),
											1.50f + (float)rnd.NextDouble() * 1.00f,
											-0.01f,
											new Vector3(0.0f,
												0.20f + (float)rnd.NextDouble() * 0.20f, 0.0f),
											new Vector4(0.0f, 0.0f, data_2, 0.0f),
											new Vector4(1.0f, 0.4f, 0.0f, 1.0f));
								}
								for (int q0 = 0; q0 < 4; q0++)
								{
									float data_2 = (180.0f + ((float)(rnd.NextDouble() - 0.5f) * 240.0f));
									chip.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * t,
											1,
											20 + rnd.Next(0, 20),
											0.80f + (float)rnd.NextDouble() * 1.00f,
											-0.00f,
											new Vector3(0.0f,
												0.40f + (float)rnd.NextDouble() * 0.400f, 0.0f),
											new Vector4(0.0f, 0.0f, data_2, 0.0f),
											new Vector4(0.2f, 0.5f, 1.0f, 1.0f));
								}

								float s = 1.0f;
								float data0 = ((float)(rnd.NextDouble() - 0.5f) * 45.0f);
								data0 += 90.0f * yaji;
								for (float q0 = 0; q0 < s; q0++)
								{
									float data_3 = (2.0f + (float)rnd.NextDouble()*2.0f)*3.2f;

									
									all_e.light_01.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * t,
										15.0f,
										new Vector3(0.0f, 0.35f, 0.0f),
										roll[i] + new Vector3(0.0f, 0.0f,data0),
										Vector3.Zero,
										data_3,
										-data_3 * 0.08f,
										new Vector4(0.15f, 0.5f, 1.0f, 0.2f));
								}

							}
							else
							{
								float s = 1.0f;
								float data0 = (float)rnd.NextDouble() * 180.0f;
								for (float q0 = 0; q0 < s; q0++)
								{
									float data_3 = (1.0f + (float)rnd.NextDouble() * 1.5f) * 1.2f;
									all_e.light_01.set_obj(pos[i] + sord_pos[i] + sord_col_vect[i] * t,
										10.0f,
										new Vector3(0.0f, 0.35f, 0.0f),
										new Vector3(0.0f, 0.0f, (360.0f / s) * q0 + data0),
										Vector3.Zero,
										data_3,
										-data_3 * 0.05f,
										new Vector4(1.0f, 0.40f, 0.15f, 0.2f));
								}
							}
						}
					}
				}

				if (ret > 0.0f)
				{
					return ret;
				}
			}

			if (ret > 0.0f)
			{
				return ret;
			}
			return 0.0f;
		}


		void set_bom(Vector3 P, int ht, Vector3 TP)
		{
			Vector4 col;
			col = new Vector4(0.0f, 1.0f, 1, 1);

			if (ht == 0)
			{
				all_e.bom_ef.set_obj(P, 2, 1, col);
			}
			if (ht == 1)
			{
				all_e.bom_ef.set_obj(P, 8, 4, col);
			}
			if (ht == 100)
			{
				all_e.bom_ef_2.set_obj_2(P, 1, 90.0f, new Vector2(1.0f, 1.0f), 0.10f, 0.10f, 0.8f, -0.005f, col);
			}
		}
//--------------------------------
		public override void Draw(GameTime gameTime)
		{
		}

		public override void draw_sub()
		{
			draw_ramber_EX(1.0f, 1.0f);
		}

		protected void draw_ramber_EX(float scl, float alfa)
		{
			for (int i = 0; i < MAX; i++)
			{
				if (flg[i] == true)
				{
					foreach (ModelMesh mesh in mod[i].Meshes)
					{
						int num_flg = 0;
						foreach (ModelMeshPart part in mesh.MeshParts)
						{
							int ram_flg_0 = 1;
							if (part.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1.0f)
							{
								ram_flg_0 = 0;
							}



							//----------

							part.Effect.Begin();

							part.Effect.CurrentTechnique.Passes[ram_flg_0].Begin();


							//--
							GraphicsDevice.Vertices[0].SetSource(
								mesh.VertexBuffer,
								part.StreamOffset,
								part.VertexStride);
							GraphicsDevice.VertexDeclaration = part.VertexDeclaration;
							GraphicsDevice.Indices = mesh.IndexBuffer;


							//--
							part.Effect.Parameters["Projection"].SetValue(
								eye.get_projection());

							part.Effect.Parameters["View"].SetValue(
								eye.get_view());

							part.Effect.Parameters["alfa"].SetValue(1.0f*alfa);

							//--
							Matrix w = Matrix.Identity;
							Matrix w_s = Matrix.Identity;
							if (num_flg < 2)
							{
								w *= Matrix.CreateScale(scale[i]*scl);
							}
							else
							{
								Vector3 sc = scale[i];


								if (sc.X < scale_def[i].X * 1.0f)
								{
									sc.X = scale_def[i].X * 1.0f;
								}
								if (sc.Y < scale_def[i].Y * 1.0f)
								{
									sc.Y = scale_def[i].Y * 1.0f;
								}
								if (sc.Z < scale_def[i].Z * 1.0f)
								{
									sc.Z = scale_def[i].Z * 1.0f;
								}

								

								

								w *= Matrix.CreateScale(sc);
							}

							if (num_flg < 2)
							{
								w *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[i].X));
								w *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[i].Y));
								w *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[i].Z));
							}
							
							w *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
							w *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
							w *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));

							w_s = Matrix.Invert(w);


							if (num_flg < 2)
							{
								w *= Matrix.CreateTranslation(pos[i]);
							}
							else
							{
								w *= Matrix.CreateTranslation(jiki_pos);
							}

							part.Effect.Parameters["World"].SetValue(w);

							
							set_effect_paramater_Lumber_i(part, w_s);

							//---
							part.Effect.CommitChanges();

							GraphicsDevice.DrawIndexedPrimitives(
								PrimitiveType.TriangleList,
								part.BaseVertex,
								0,
								part.NumVertices,
								part.StartIndex,
								part.PrimitiveCount);

							part.Effect.CurrentTechnique.Passes[ram_flg_0].End();

							part.Effect.End();
							num_flg++;
						}
					}
				}
			}
		}
	}
#endif
}
