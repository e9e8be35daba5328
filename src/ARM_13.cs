/*
 * Drives a three-piece blade arm attached to the player body, shown as three copies of one model,
 * each at index i with side = i - 1 (-1, 0, 1). move advances shared selection and action timers
 * and eases each piece's roll and scale toward targets chosen by key input and boost state. It
 * then derives each piece's blade vector and base offset, which drive a trail effect. hit_check
 * and hit_check_EX test a point against those same vectors, apply damage multipliers, and spawn
 * spark, light and knockback effects through the shared All_effect object. draw_ramber_EX renders
 * the pieces with the matching rotation order.
 */
namespace jalvaNex
{
	internal class ARM_13: jalvaNex.ARM_BASE
	{
		/// <summary>
		/// Number of arm pieces; it sizes every per-piece array here and is passed to the base as
		/// the piece count.
		/// </summary>
		private const int JIKI_MAX = 3;

		private const int MOD_MAX = 3;

		/// <summary>
		/// Shared effect and state object; it supplies player flags, key log, resist, hit-type
		/// decoding and the spark, light and sound emitters.
		/// </summary>
		private jalvaNex.All_effect all_e;

		/// <summary>
		/// Chip particle emitter owned by this arm: created and added to game components in the
		/// constructor, disposed in Dispose.
		/// </summary>
		private jalvaNex.Chip_effect_01 chip;

		/// <summary>
		/// Ramps 0 to 100 while the arm is selected and back down when it is not; it drives blade
		/// length, spread and whether the blade vectors are rebuilt.
		/// </summary>
		private float selected_timer;

		/// <summary>
		/// Per-piece local offset rebuilt each move from action_timer; X runs 0 to 0.8.
		/// </summary>
		private Microsoft.Xna.Framework.Vector3[] arm_set_pos = new Microsoft.Xna.Framework.Vector3[JIKI_MAX];

		/// <summary>
		/// Per-piece swing angle in degrees; only Z is changed, and it becomes the piece's roll.
		/// </summary>
		private Microsoft.Xna.Framework.Vector3[] arm_set_roll = new Microsoft.Xna.Framework.Vector3[JIKI_MAX];

		/// <summary>
		/// Rest scale copied from the initial scale (2, 2, 2); every scale target is a multiple of
		/// it.
		/// </summary>
		private Microsoft.Xna.Framework.Vector3[] scale_def = new Microsoft.Xna.Framework.Vector3[JIKI_MAX];

		/// <summary>
		/// One trail effect per piece, positioned along that piece's blade while selected_timer is
		/// above zero.
		/// </summary>
		private jalvaNex.jiki_arm_01_pori_effect_01[] pori = new jalvaNex.jiki_arm_01_pori_effect_01[JIKI_MAX];

		/// <summary>
		/// Blade direction and length in world orientation, scale.X * d_scl long; the hit test and
		/// effects measure along it.
		/// </summary>
		private Microsoft.Xna.Framework.Vector3[] sord_col_vect = new Microsoft.Xna.Framework.Vector3[JIKI_MAX];

		/// <summary>
		/// Offset from the piece position to the blade root, rotated like sord_col_vect.
		/// </summary>
		private Microsoft.Xna.Framework.Vector3[] sord_pos = new Microsoft.Xna.Framework.Vector3[JIKI_MAX];

		/// <summary>
		/// Blade length factor against scale.X; e.g. scale.X 4.4 gives a blade 6.16 long.
		/// </summary>
		private float d_scl = 1.4f;

		public ARM_13(Microsoft.Xna.Framework.Game game, jalvaNex.EYE_STATE E, jalvaNex.All_effect AL, int Random_Seed) : base(game, E, JIKI_MAX, MOD_MAX, Random_Seed)
		{
			this.all_e = AL;
			this.mod_name[0] = "MODEL/jiki/body/jiki_arm_13";
			this.mod_name[1] = "MODEL/jiki/body/jiki_arm_13";
			this.mod_name[2] = "MODEL/jiki/body/jiki_arm_13";
			{
				// Every piece starts at the origin with scale 2, zero timers and flg false, so
				// nothing is drawn until flg is set.
				for (int i = 0; i < this.MAX; i++)
				{
					{
						this.HP[i] = 100f;
						this.pos[i] = Microsoft.Xna.Framework.Vector3.Zero;
						this.roll[i] = Microsoft.Xna.Framework.Vector3.Zero;
						this.scale[i] = Microsoft.Xna.Framework.Vector3.One * 2f;
						this.scale_def[i] = this.scale[i];
						this.timer[i] = 0;
						this.dead_timer[i] = 0f;
						this.flg[i] = false;
						this.arm_set_pos[i] = Microsoft.Xna.Framework.Vector3.Zero;
						this.arm_set_roll[i] = Microsoft.Xna.Framework.Vector3.Zero;
						this.sord_col_vect[i] = Microsoft.Xna.Framework.Vector3.Zero;
						this.sord_pos[i] = Microsoft.Xna.Framework.Vector3.Zero;
						this.hit_size[i] = new Microsoft.Xna.Framework.Vector4(0.5f, 0f, 0f, 1f);
					}
				}
			}
			this.boost_roll_speed = 1f;
			{
				// Each effect is added to game.Components so the game updates and draws it;
				// Dispose must release these objects.
				this.chip = new jalvaNex.Chip_effect_01(game, E, Random_Seed);
				game.Components.Add(this.chip);
			}
			{
				for (int i = 0; i < JIKI_MAX; i = i + 1)
				{
					{
						this.pori[i] = new jalvaNex.jiki_arm_01_pori_effect_01(game, E, AL, Random_Seed);
						game.Components.Add(this.pori[i]);
					}
				}
			}
			{
				// These orders set where this component's draw and update run among the other
				// components.
				this.DrawOrder = 50;
				this.UpdateOrder = 20;
			}
		}

		protected override void Dispose(bool disposing)
		{
			// The owned chip and trail effects are released before the base so none stays in the
			// component list.
			this.chip.Dispose();
			{
				for (int i = 0; i < JIKI_MAX; i = i + 1)
				{
					{
						this.pori[i].Dispose();
					}
				}
			}
			base.Dispose(disposing);
		}

		protected override void move()
		{
			{
				for (int i = 0; i < this.MAX; i = i + 1)
				{
					// side is -1, 0 or 1, mirroring the outer pieces and leaving the middle one
					// unmirrored.
					float side = i - 1;
					{
						// Per-piece frame counter that wraps 99 back to 0.
						this.timer[i] = this.timer[i] + 1;
						if (this.timer[i] >= 100)
						{
							this.timer[i] = 0;
						}
						if (this.all_e.get_jiki_flg())
						{
							// selected_timer and action_timer are shared, but they are updated
							// inside this per-piece loop, so one move call changes them three
							// times.
							if (this.selected_flg)
							{
								this.selected_timer = this.selected_timer + 2f;
								if (this.selected_timer > 100f)
								{
									this.selected_timer = 100f;
								}
								// Bit 1 of the latest key log holds the swing: the arm retracts
								// and the pieces fan out.
								if ((this.all_e.key.get_key_log(0) & 1) == 1)
								{
									this.action_timer = this.action_timer - 5f;
									if (this.action_timer < 0f)
									{
										this.action_timer = 0f;
									}
									// Middle piece tilts down by 10 per step and stops at -30.
									if (side == 0f)
									{
										this.arm_set_roll[i].Z = this.arm_set_roll[i].Z + -10f;
										if (this.arm_set_roll[i].Z < -30f)
										{
											this.arm_set_roll[i].Z = -30f;
										}
									}
									else
									{
										// Outer pieces swing opposite ways, side -1 toward -150
										// and side +1 toward 90, both clamped to [-150, 90].
										this.arm_set_roll[i].Z = this.arm_set_roll[i].Z + side * 10f;
										if (this.arm_set_roll[i].Z > 90f)
										{
											this.arm_set_roll[i].Z = 90f;
										}
										if (this.arm_set_roll[i].Z < -150f)
										{
											this.arm_set_roll[i].Z = -150f;
										}
									}
								}
								else
								{
									this.action_timer = this.action_timer + 2f;
									if (this.action_timer > 100f)
									{
										this.action_timer = 100f;
									}
									// Subtract target, scale by 0.9, add target: each step closes
									// 10% of the gap to -25*side; e.g. side 1 at Z=90 goes to
									// (90+25)*0.9-25 = 78.5.
									this.arm_set_roll[i] = this.arm_set_roll[i] - new Microsoft.Xna.Framework.Vector3(0f, 0f, -25f * side);
									this.arm_set_roll[i] = this.arm_set_roll[i] * 0.9f;
									this.arm_set_roll[i] = this.arm_set_roll[i] + new Microsoft.Xna.Framework.Vector3(0f, 0f, -25f * side);
								}
								float boost_rate = 1f;
								// Boost rolling lengthens the blade: rate = 1 + |roll speed| *
								// 0.03, so speed -10 gives 1.3.
								if (this.all_e.get_jiki_boost_roll_flg())
								{
									float roll_speed = this.all_e.get_jiki_boost_roll_speed();
									if (roll_speed < 0f)
									{
										roll_speed = roll_speed * -1f;
									}
									boost_rate = boost_rate + roll_speed * 0.03f;
								}
								// Same easing, closing 30% of the gap to scale_def*2.2*rate per
								// step; at rate 1 the target is 4.4 per axis.
								this.scale[i] = this.scale[i] - this.scale_def[i] * 2.2f * boost_rate;
								this.scale[i] = this.scale[i] * 0.7f;
								this.scale[i] = this.scale[i] + this.scale_def[i] * 2.2f * boost_rate;
							}
							else
							{
								this.selected_timer = this.selected_timer - 2f;
								if (this.selected_timer < 0f)
								{
									this.selected_timer = 0f;
								}
								this.action_timer = this.action_timer + 2f;
								if (this.action_timer > 100f)
								{
									this.action_timer = 100f;
								}
								// When not selected, pieces settle more slowly (5% per step)
								// toward -30*side and shrink toward scale_def*0.8 = 1.6.
								this.arm_set_roll[i] = this.arm_set_roll[i] - new Microsoft.Xna.Framework.Vector3(0f, 0f, -30f * side);
								this.arm_set_roll[i] = this.arm_set_roll[i] * 0.95f;
								this.arm_set_roll[i] = this.arm_set_roll[i] + new Microsoft.Xna.Framework.Vector3(0f, 0f, -30f * side);
								this.scale[i] = this.scale[i] - this.scale_def[i] * 0.8f;
								this.scale[i] = this.scale[i] * 0.8f;
								this.scale[i] = this.scale[i] + this.scale_def[i] * 0.8f;
							}
							// Blade vectors are rebuilt only while selection is partly or fully
							// on; otherwise the last values stay and the hit test still reads
							// them.
							if (this.selected_timer > 0f)
							{
								this.sord_col_vect[i] = new Microsoft.Xna.Framework.Vector3(this.scale[i].X * this.d_scl, 0f, 0f);
								// Rotation order is piece roll X, Y, Z, then body roll X, Y, Z,
								// matching the world matrix in draw_ramber_EX so the hit line
								// follows the drawn blade.
								this.sord_col_vect[i] = Microsoft.Xna.Framework.Vector3.Transform(this.sord_col_vect[i], Microsoft.Xna.Framework.Matrix.CreateRotationX(Microsoft.Xna.Framework.MathHelper.ToRadians(this.roll[i].X)));
								this.sord_col_vect[i] = Microsoft.Xna.Framework.Vector3.Transform(this.sord_col_vect[i], Microsoft.Xna.Framework.Matrix.CreateRotationY(Microsoft.Xna.Framework.MathHelper.ToRadians(this.roll[i].Y)));
								this.sord_col_vect[i] = Microsoft.Xna.Framework.Vector3.Transform(this.sord_col_vect[i], Microsoft.Xna.Framework.Matrix.CreateRotationZ(Microsoft.Xna.Framework.MathHelper.ToRadians(this.roll[i].Z)));
								this.sord_col_vect[i] = Microsoft.Xna.Framework.Vector3.Transform(this.sord_col_vect[i], Microsoft.Xna.Framework.Matrix.CreateRotationX(Microsoft.Xna.Framework.MathHelper.ToRadians(this.jiki_roll.X)));
								this.sord_col_vect[i] = Microsoft.Xna.Framework.Vector3.Transform(this.sord_col_vect[i], Microsoft.Xna.Framework.Matrix.CreateRotationY(Microsoft.Xna.Framework.MathHelper.ToRadians(this.jiki_roll.Y)));
								this.sord_col_vect[i] = Microsoft.Xna.Framework.Vector3.Transform(this.sord_col_vect[i], Microsoft.Xna.Framework.Matrix.CreateRotationZ(Microsoft.Xna.Framework.MathHelper.ToRadians(this.jiki_roll.Z)));
								// Blade root sits 20% of blade length out along X and a quarter of
								// scale.Y below the pivot, before rotation.
								Microsoft.Xna.Framework.Vector3 tip_offset = new Microsoft.Xna.Framework.Vector3(this.scale[i].X * this.d_scl * 0.2f, 0f, 0f);
								Microsoft.Xna.Framework.Vector3 sord_base = new Microsoft.Xna.Framework.Vector3(0f, -this.scale[i].Y * 0.25f, 0f) + tip_offset;
								sord_base = Microsoft.Xna.Framework.Vector3.Transform(sord_base, Microsoft.Xna.Framework.Matrix.CreateRotationX(Microsoft.Xna.Framework.MathHelper.ToRadians(this.roll[i].X)));
								sord_base = Microsoft.Xna.Framework.Vector3.Transform(sord_base, Microsoft.Xna.Framework.Matrix.CreateRotationY(Microsoft.Xna.Framework.MathHelper.ToRadians(this.roll[i].Y)));
								sord_base = Microsoft.Xna.Framework.Vector3.Transform(sord_base, Microsoft.Xna.Framework.Matrix.CreateRotationZ(Microsoft.Xna.Framework.MathHelper.ToRadians(this.roll[i].Z)));
								sord_base = Microsoft.Xna.Framework.Vector3.Transform(sord_base, Microsoft.Xna.Framework.Matrix.CreateRotationX(Microsoft.Xna.Framework.MathHelper.ToRadians(this.jiki_roll.X)));
								sord_base = Microsoft.Xna.Framework.Vector3.Transform(sord_base, Microsoft.Xna.Framework.Matrix.CreateRotationY(Microsoft.Xna.Framework.MathHelper.ToRadians(this.jiki_roll.Y)));
								sord_base = Microsoft.Xna.Framework.Vector3.Transform(sord_base, Microsoft.Xna.Framework.Matrix.CreateRotationZ(Microsoft.Xna.Framework.MathHelper.ToRadians(this.jiki_roll.Z)));
								this.sord_pos[i] = sord_base;
								// The trail is centred at mid-blade and sized to 55% of blade
								// length; pos[i] is still last call's value, since it is
								// reassigned below.
								this.pori[i].set_obj(this.pos[i] + this.sord_pos[i] + this.sord_col_vect[i] * 0.5f, 25f, this.arm_set_roll[i], this.jiki_roll, new Microsoft.Xna.Framework.Vector3(0f, -0.1f, 0f), this.sord_col_vect[i].Length() * 0.55f, new Microsoft.Xna.Framework.Vector4(1f, 0.2f, 0f, 0.3f));
							}
						}
						else
						{
							// With the player flag off, pieces shrink slowly toward 1.6 and keep
							// their roll.
							this.scale[i] = this.scale[i] - this.scale_def[i] * 0.8f;
							this.scale[i] = this.scale[i] * 0.95f;
							this.scale[i] = this.scale[i] + this.scale_def[i] * 0.8f;
						}
						// Subtracting the negative constants adds reach as the timers fall: action
						// 100 and selected 100 give X=0.8; both at 0 give 0 + 0.7 + 0.2 = 0.9.
						this.arm_set_pos[i] = new Microsoft.Xna.Framework.Vector3(this.action_timer / 100f * 0.8f, 0f, 0f);
						Microsoft.Xna.Framework.Vector3 arm_offset = this.arm_set_pos[i];
						arm_offset.X = arm_offset.X - -0.7f * (100f - this.action_timer) / 100f;
						arm_offset.X = arm_offset.X - -0.2f * (100f - this.selected_timer) / 100f;
						// The offset is turned by body Z roll, then by the piece's own Z swing,
						// before being added to the body position.
						arm_offset = Microsoft.Xna.Framework.Vector3.Transform(arm_offset, Microsoft.Xna.Framework.Matrix.CreateRotationZ(Microsoft.Xna.Framework.MathHelper.ToRadians(this.jiki_roll.Z)));
						arm_offset = Microsoft.Xna.Framework.Vector3.Transform(arm_offset, Microsoft.Xna.Framework.Matrix.CreateRotationZ(Microsoft.Xna.Framework.MathHelper.ToRadians(this.arm_set_roll[i].Z)));
						this.pos[i] = this.jiki_pos + arm_offset;
						this.roll[i] = this.arm_set_roll[i];
					}
				}
			}
		}

		/// <summary>
		/// Scores a hit against point P with hit shape H and value D; nothing can land unless the
		/// arm is selected and the player flag is on.
		/// </summary>
		public override float hit_check(Microsoft.Xna.Framework.Vector3 P, Microsoft.Xna.Framework.Vector4 H, float D)
		{
			float damage = 0f;
			if (this.selected_flg && this.all_e.get_jiki_flg())
			{
				damage = damage + this.hit_check_damage_sord(P, H, D, Microsoft.Xna.Framework.Vector3.Zero, 0);
			}
			// The summed damage is scaled by the resist vector's Y component.
			damage = damage * this.all_e.get_resist().Y;
			return damage;
		}

		/// <summary>
		/// Same as hit_check but forwards EX_V and EX_N, where EX_N 1 turns on knockback along
		/// EX_V.
		/// </summary>
		public override float hit_check_EX(Microsoft.Xna.Framework.Vector3 P, Microsoft.Xna.Framework.Vector4 H, float D, Microsoft.Xna.Framework.Vector3 EX_V, int EX_N)
		{
			float damage = 0f;
			if (this.selected_flg && this.all_e.get_jiki_flg())
			{
				damage = damage + this.hit_check_damage_sord(P, H, D, EX_V, EX_N);
			}
			damage = damage * this.all_e.get_resist().Y;
			return damage;
		}

		/// <summary>
		/// Tests each piece as a segment from its blade root along sord_col_vect extended by H.X,
		/// and returns the summed damage of every piece that touches P.
		/// </summary>
		private float hit_check_damage_sord(Microsoft.Xna.Framework.Vector3 P, Microsoft.Xna.Framework.Vector4 H, float D, Microsoft.Xna.Framework.Vector3 EX_V, int EX_N)
		{
			float damage = 0f;
			{
				for (int i = 0; i < this.MAX; i = i + 1)
				{
					float side = i - 1;
					Microsoft.Xna.Framework.Vector3 hit_vect = new Microsoft.Xna.Framework.Vector3(H.X, 0f, 0f);
					// hit_vect is the target radius H.X turned by the combined body and piece Z
					// roll, lengthening the segment by the target's size.
					hit_vect = Microsoft.Xna.Framework.Vector3.Transform(hit_vect, Microsoft.Xna.Framework.Matrix.CreateRotationZ(Microsoft.Xna.Framework.MathHelper.ToRadians(this.jiki_roll.Z + this.roll[i].Z)));
					Microsoft.Xna.Framework.Vector3 reach_vect = this.sord_col_vect[i] + hit_vect;
					Microsoft.Xna.Framework.Vector3 line_vect = reach_vect;
					Microsoft.Xna.Framework.Vector3 rel_pos = P - (this.pos[i] + this.sord_pos[i]);
					// t_sord and t_hit are projection parameters of P onto the segment and onto
					// hit_vect; if H.X is 0, t_hit's zero denominator gives NaN or infinity, so
					// its range test fails.
					float t_sord = (line_vect.X * rel_pos.X + line_vect.Y * rel_pos.Y + line_vect.Z * rel_pos.Z) / (line_vect.X * line_vect.X + line_vect.Y * line_vect.Y + line_vect.Z * line_vect.Z);
					float t_hit = (hit_vect.X * rel_pos.X + hit_vect.Y * rel_pos.Y + hit_vect.Z * rel_pos.Z) / (hit_vect.X * hit_vect.X + hit_vect.Y * hit_vect.Y + hit_vect.Z * hit_vect.Z);
					if (t_sord > 0f && t_sord < 1f || t_hit > -1f && t_hit < 0f)
					{
						Microsoft.Xna.Framework.Vector3 nearest;
						nearest.X = t_sord * line_vect.X;
						nearest.Y = t_sord * line_vect.Y;
						nearest.Z = t_sord * line_vect.Z;
						// Accepts when the squared distance to the nearest segment point is below
						// H.X² + scale.Y * d_scl * 0.25; nearest is taken from t_sord even when
						// only t_hit passed.
						if ((rel_pos - nearest).LengthSquared() < H.X * H.X + this.scale[i].Y * this.d_scl * 0.25f)
						{
							this.eye.set_shake(0.4f, 0.9f);
							// Each hitting piece adds 80; the boost 1.5 multiplier applies to the
							// total so far, so with two hits it is applied to 160 after the
							// second.
							damage = damage + 80f;
							if (this.all_e.get_jiki_boost_roll_flg())
							{
								damage = damage * 1.5f;
							}
							// H.W packs three hit-type fields; get_hit_type reads each in turn,
							// its scaled part is removed, and the remainder is the hit-stop time.
							float hit_value = H.W;
							float type_0 = this.all_e.get_hit_type(0, hit_value);
							hit_value = hit_value - type_0 * 10000f;
							float type_1 = this.all_e.get_hit_type(1, hit_value);
							hit_value = hit_value - type_1 * 100f;
							float type_2 = this.all_e.get_hit_type(2, hit_value);
							hit_value = hit_value - type_2 * 100f;
							float stop_time = hit_value;
							if (type_0 == 1f)
							{
								stop_time = stop_time * 1.2f;
							}
							else
							{
								// Types 5 to 8 get damage x2.5 and hit-stop x0.4; afterwards 6
								// cuts it to x0.2, 7 to zero, 8 to x4, so one type-8 hit gives
								// 80*2.5*4 = 800.
								if (type_0 >= 5f && type_0 < 9f)
								{
									damage = damage * 2.5f;
									stop_time = stop_time * 0.4f;
								}
							}
							this.all_e.set_hit_stop(new Microsoft.Xna.Framework.Vector4(stop_time, type_2, type_1, 0f));
							if (type_0 == 6f)
							{
								damage = damage * 0.2f;
							}
							if (type_0 == 7f)
							{
								damage = 0f;
							}
							if (type_0 == 8f)
							{
								damage = damage * 4f;
							}
							// Knockback runs from P toward the contact point in the XY plane,
							// defaulting to straight down when they are under 0.5 apart, avoiding
							// normalising a near-zero vector.
							if (EX_N == 1)
							{
								Microsoft.Xna.Framework.Vector3 back_vect = this.pos[i] + this.sord_pos[i] + this.sord_col_vect[i] * t_sord;
								back_vect = back_vect - P;
								back_vect.Z = 0f;
								if (back_vect.Length() < 0.5f)
								{
									back_vect = new Microsoft.Xna.Framework.Vector3(0f, -1f, 0f);
								}
								else
								{
									back_vect.Normalize();
								}
								this.all_e.add_hit_back(back_vect * EX_V.X, EX_V.Y);
								float light_angle = ((float)(this.rnd.NextDouble()) - 0.5f) * 360f;
								{
									// Loop runs for n = 1 and 2: two light streaks and two bursts,
									// the second burst larger.
									for (float n = 1f; n < 3f; n = n + 1f)
									{
										light_angle = light_angle + ((float)(this.rnd.NextDouble()) - 0.5f) * 30f;
										float light_len = (2f + (float)(this.rnd.NextDouble()) * 2f) * 2f;
										this.all_e.light_01.set_obj(this.pos[i] + this.sord_pos[i] + this.sord_col_vect[i] * t_sord, 15f, new Microsoft.Xna.Framework.Vector3(0f, 0.35f, 0f), this.roll[i] + new Microsoft.Xna.Framework.Vector3(0f, 0f, light_angle), Microsoft.Xna.Framework.Vector3.Zero, light_len, -light_len * 0.08f, new Microsoft.Xna.Framework.Vector4(1f, 0.2f, 0.2f, 0.8f));
										this.all_e.bom_ef_3.set_obj(this.pos[i] + this.sord_pos[i] + this.sord_col_vect[i] * t_sord, 10f * (n + 1f), 1.5f * (n + 1f), -0.4f, new Microsoft.Xna.Framework.Vector4(1f, 0.2f, 0.2f, 0.8f));
									}
								}
								this.all_e.se.play_se_hit(4);
							}
							else
							{
								if (type_0 == 1f)
								{
									this.all_e.se.play_se_hit(3);
								}
							}
							// Type 5 falls to the else branch here, despite its multiplier above,
							// so it gets only the small light.
							if (type_0 == 1f || type_0 > 5f && type_0 < 9f)
							{
								{
									for (int n = 0; n < 4; n = n + 1)
									{
										// Two sets of four chips: orange ones aimed within ±60° of
										// 180°, yellow ones within ±120°.
										float chip_angle = 180f + ((float)(this.rnd.NextDouble()) - 0.5f) * 120f;
										this.chip.set_obj(this.pos[i] + this.sord_pos[i] + this.sord_col_vect[i] * t_sord, 1, 40 + this.rnd.Next(0, 20), 1.5f + (float)(this.rnd.NextDouble()), -0.01f, new Microsoft.Xna.Framework.Vector3(0f, 0.2f + (float)(this.rnd.NextDouble()) * 0.2f, 0f), new Microsoft.Xna.Framework.Vector4(0f, 0f, chip_angle, 0f), new Microsoft.Xna.Framework.Vector4(1f, 0.4f, 0f, 1f));
									}
								}
								{
									for (int n = 0; n < 4; n = n + 1)
									{
										float chip_angle = 180f + ((float)(this.rnd.NextDouble()) - 0.5f) * 240f;
										this.chip.set_obj(this.pos[i] + this.sord_pos[i] + this.sord_col_vect[i] * t_sord, 1, 20 + this.rnd.Next(0, 20), 0.8f + (float)(this.rnd.NextDouble()), -0f, new Microsoft.Xna.Framework.Vector3(0f, 0.4f + (float)(this.rnd.NextDouble()) * 0.4f, 0f), new Microsoft.Xna.Framework.Vector4(0f, 0f, chip_angle, 0f), new Microsoft.Xna.Framework.Vector4(1f, 0.8f, 0f, 1f));
									}
								}
								{
									float light_count = 1f;
									float light_angle = ((float)(this.rnd.NextDouble()) - 0.5f) * 45f;
									// The light streak leans 90° toward the piece's side, with up
									// to ±22.5° jitter.
									light_angle = light_angle + 90f * side;
									{
										for (float n = 0f; n < light_count; n = n + 1f)
										{
											float light_len = (2f + (float)(this.rnd.NextDouble()) * 2f) * 3.2f;
											this.all_e.light_01.set_obj(this.pos[i] + this.sord_pos[i] + this.sord_col_vect[i] * t_sord, 15f, new Microsoft.Xna.Framework.Vector3(0f, 0.35f, 0f), this.roll[i] + new Microsoft.Xna.Framework.Vector3(0f, 0f, light_angle), Microsoft.Xna.Framework.Vector3.Zero, light_len, -light_len * 0.08f, new Microsoft.Xna.Framework.Vector4(1f, 0.4f, 0.15f, 0.2f));
										}
									}
								}
							}
							else
							{
								{
									float light_count = 1f;
									float light_angle = (float)(this.rnd.NextDouble()) * 180f;
									{
										for (float n = 0f; n < light_count; n = n + 1f)
										{
											float light_len = (1f + (float)(this.rnd.NextDouble()) * 1.5f) * 1.2f;
											this.all_e.light_01.set_obj(this.pos[i] + this.sord_pos[i] + this.sord_col_vect[i] * t_sord, 10f, new Microsoft.Xna.Framework.Vector3(0f, 0.35f, 0f), new Microsoft.Xna.Framework.Vector3(0f, 0f, 360f / light_count * n + light_angle), Microsoft.Xna.Framework.Vector3.Zero, light_len, -light_len * 0.05f, new Microsoft.Xna.Framework.Vector4(1f, 0.4f, 0.15f, 0.2f));
										}
									}
								}
							}
						}
					}
				}
			}
			// Only positive totals are returned; anything else returns 0.
			if (damage > 0f)
			{
				return damage;
			}
			return 0f;
		}

		/// <summary>
		/// Spawns a burst at P chosen by ht: 0 small, 1 larger, 100 the alternate effect; other
		/// values spawn nothing.
		/// </summary>
		private void set_bom(Microsoft.Xna.Framework.Vector3 P, int ht, Microsoft.Xna.Framework.Vector3 TP)
		{
			Microsoft.Xna.Framework.Vector4 color = new Microsoft.Xna.Framework.Vector4(0f, 1f, 1f, 1f);
			if (ht == 0)
			{
				this.all_e.bom_ef.set_obj(P, 2, 1, color);
			}
			if (ht == 1)
			{
				this.all_e.bom_ef.set_obj(P, 8, 4, color);
			}
			if (ht == 100)
			{
				this.all_e.bom_ef_2.set_obj_2(P, 1, 90f, new Microsoft.Xna.Framework.Vector2(1f, 1f), 0.1f, 0.1f, 0.8f, -0.005f, color);
			}
		}

		/// <summary>
		/// Empty on purpose; this arm's model is drawn in draw_sub.
		/// </summary>
		public override void Draw(Microsoft.Xna.Framework.GameTime gameTime)
		{
		}

		public override void draw_sub()
		{
			this.draw_ramber_EX(1f, 1f);
		}

		/// <summary>
		/// Draws every piece with flg set, scaling each by scl and passing alfa to the shader.
		/// </summary>
		protected void draw_ramber_EX(float scl, float alfa)
		{
			for (int i = 0; i < this.MAX; i = i + 1)
			{
				if (this.flg[i])
				{
					foreach (Microsoft.Xna.Framework.Graphics.ModelMesh mesh in this.mod[i].Meshes)
					{
						foreach (Microsoft.Xna.Framework.Graphics.ModelMeshPart meshpart in mesh.MeshParts)
						{
							int tec_num = 1;
							// Parts whose EmissiveColor length is over 1 use pass 0, others pass
							// 1.
							if (meshpart.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1f)
							{
								tec_num = 0;
							}
							// Effect Begin must come before the pass Begin, and the pass End
							// before the effect End; parameters set in between need CommitChanges
							// before drawing.
							meshpart.Effect.Begin();
							meshpart.Effect.CurrentTechnique.Passes[tec_num].Begin();
							this.GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, meshpart.StreamOffset, meshpart.VertexStride);
							this.GraphicsDevice.VertexDeclaration = meshpart.VertexDeclaration;
							this.GraphicsDevice.Indices = mesh.IndexBuffer;
							meshpart.Effect.Parameters["Projection"].SetValue(this.eye.get_projection());
							meshpart.Effect.Parameters["View"].SetValue(this.eye.get_view());
							meshpart.Effect.Parameters["alfa"].SetValue(1f * alfa);
							Microsoft.Xna.Framework.Matrix world = Microsoft.Xna.Framework.Matrix.Identity;
							Microsoft.Xna.Framework.Matrix invert_world_base = Microsoft.Xna.Framework.Matrix.Identity;
							world = world * Microsoft.Xna.Framework.Matrix.CreateScale(this.scale[i] * scl);
							// Pieces are stacked along Z at 0.6, 0.4 and 0.2; the next term adds
							// (0.2+0.2i) times the unselected fraction, so at selected_timer 0 all
							// three sit at 0.8.
							world = world * Microsoft.Xna.Framework.Matrix.CreateTranslation(new Microsoft.Xna.Framework.Vector3(0f, 0f, 0.6f - 0.2f * i));
							if (this.selected_timer != 100f)
							{
								world = world * Microsoft.Xna.Framework.Matrix.CreateTranslation(new Microsoft.Xna.Framework.Vector3(0f, 0f, (0.2f + 0.2f * i) * (100f - this.selected_timer) / 100f));
							}
							world = world * Microsoft.Xna.Framework.Matrix.CreateRotationX(Microsoft.Xna.Framework.MathHelper.ToRadians(this.roll[i].X));
							world = world * Microsoft.Xna.Framework.Matrix.CreateRotationY(Microsoft.Xna.Framework.MathHelper.ToRadians(this.roll[i].Y));
							world = world * Microsoft.Xna.Framework.Matrix.CreateRotationZ(Microsoft.Xna.Framework.MathHelper.ToRadians(this.roll[i].Z));
							world = world * Microsoft.Xna.Framework.Matrix.CreateRotationX(Microsoft.Xna.Framework.MathHelper.ToRadians(this.jiki_roll.X));
							world = world * Microsoft.Xna.Framework.Matrix.CreateRotationY(Microsoft.Xna.Framework.MathHelper.ToRadians(this.jiki_roll.Y));
							world = world * Microsoft.Xna.Framework.Matrix.CreateRotationZ(Microsoft.Xna.Framework.MathHelper.ToRadians(this.jiki_roll.Z));
							// The inverse is taken before translation, so it holds scale and
							// rotation but not position.
							invert_world_base = Microsoft.Xna.Framework.Matrix.Invert(world);
							world = world * Microsoft.Xna.Framework.Matrix.CreateTranslation(this.pos[i]);
							meshpart.Effect.Parameters["World"].SetValue(world);
							this.set_effect_paramater_Lumber_i(meshpart, invert_world_base);
							meshpart.Effect.CommitChanges();
							this.GraphicsDevice.DrawIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList, meshpart.BaseVertex, 0, meshpart.NumVertices, meshpart.StartIndex, meshpart.PrimitiveCount);
							meshpart.Effect.CurrentTechnique.Passes[tec_num].End();
							meshpart.Effect.End();
						}
					}
				}
			}
		}
	}
}
