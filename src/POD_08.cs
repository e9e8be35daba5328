/*
 * Runs a pod that sits at jiki_pos and fires a mirrored pair of jiki_pod_08_shot_01 shots on a
 * fresh press of key bit 4, if item_cost accepts 250. Each move pass places the pod and then hands
 * that position to the shot component, which is also what hit_check asks for damage. The model is
 * rendered from draw_sub through a manual effect-pass loop, while Draw stays empty.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace jalvaNex {

	#region POD_08
	class POD_08 : POD_BASE {
		private const int JIKI_MAX = 1;
		private const int MOD_MAX = 1;
		All_effect all_e;
		jiki_pod_08_shot_01 shot01;

		/// <summary>
		/// True while the fire bit is held, so one press fires once; cleared on the first frame the
		/// bit is up.
		/// </summary>
		bool pushed_key;
		Vector3[] scale_def = new Vector3[MOD_MAX];

		public POD_08(Game game, EYE_STATE E, All_effect AL,int Random_Seed) : base(game,E,JIKI_MAX,MOD_MAX,Random_Seed) {
			all_e = AL;
			
			mod_name[0] = "MODEL/jiki/body/jiki_pod_08";
			for (int idx = 0; idx < MAX; ++idx) {
				HP[idx] = 100f;
				pos[idx] = Vector3.Zero;
				roll[idx] = Vector3.Zero;
				scale[idx] = Vector3.One*2;
				scale_def[idx] = scale[idx];
				timer[idx] = 0;
				dead_timer[idx] = 0f;
				flg[idx] = false;
				hit_size[idx] = new Vector4(0.5f, 0f, 0f, 1.0f);
			}

			// Registered with Game.Components so the game loop drives the shots itself; Dispose
			// here disposes it too.
			shot01 = new jiki_pod_08_shot_01(game, E, AL, Random_Seed);
			Game.Components.Add(shot01);

			gage_k = 0.7f;
			DrawOrder = 50;
			UpdateOrder = 20;
		}

		protected override void Dispose(Boolean disposing) {
			shot01.Dispose();
			base.Dispose(disposing);
		}

		protected override void move() {
			for (int idx = 0; idx < MAX; ++idx) {
				timer[idx]++;

				if (all_e.get_jiki_flg()) {
					if (all_e.get_jiki_flg()) {
						if ((all_e.key.get_key_log(0) & 4) == 4) {
							// Because of &&, item_cost is only tried on the first frame of a
							// press, not on every held frame.
							if (!pushed_key && all_e.item_cost(250f)) {
								// lor takes -1 then 1, so hand.X is 3.5 then -3.5: one shot from
								// each side, both 3 units below the pod before rotation.
								for (float lor = -1.0f; lor < 2.0f; lor += 2) {
									Vector3 hand = new Vector3(-3.5f * lor, -3.0f, 0.0f);
									hand = Vector3.Transform(hand, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
									all_e.se.play_se_shot(1);
									// Each shot aims along jiki_roll plus a Z turn from
									// rnd.Next(-30, 31), which is -30 to 30 degrees inclusive.
									shot01.set_obj(pos[idx] + hand
											, jiki_roll + new Vector3(0f, 0f, rnd.Next(-30, 30 + 1))
												);
								}
							}
							pushed_key = true;
						}
						else {
							pushed_key = false;
						}
					}
					else {
						action_timer += 2.0f;
						if (action_timer > 100) { action_timer = 100; }
					}

					roll[idx] -= new Vector3(0f, 0f, 0f);
					// Decays roll toward zero by 20% a pass, e.g. 10, 8, 6.4.
					roll[idx] *= 0.8f;
					roll[idx] += new Vector3(0f, 0f, 0f);
				}
				Vector3 p = new Vector3(0.0f, 0.0f, 0.0f);
				// The offset is zero, so pos ends up equal to jiki_pos.
				p = Vector3.Transform(p, Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z)));
				pos[idx] = jiki_pos + p;

				shot01.set_jiki_pos(pos[idx]);
			}
		}

		public override float hit_check(Vector3 P, Vector4 H, float D) {
			float damage_get = 0;

			damage_get += shot01.hit_check_damage(P, H, D);

			// Only the shot component contributes damage, scaled by the X of get_resist.
			damage_get *= all_e.get_resist().X;
			return damage_get;
		}
		public override void Draw(GameTime gameTime) {
		}
		public override void draw_sub() {
			draw_ramber_EX();
		}

		protected void draw_ramber_EX() {
			for (int idx = 0; idx < MAX; ++idx) {
				if (flg[idx] == true) {
					foreach (ModelMesh mesh in mod[idx].Meshes) {
						foreach (ModelMeshPart part in mesh.MeshParts) {
							int pass_num = 1;
							// Parts whose EmissiveColor is longer than 1 use pass 0; all others
							// use pass 1.
							if (part.Effect.Parameters["EmissiveColor"].GetValueVector4().Length() > 1.0f) {
								pass_num = 0;
							}

							part.Effect.Begin();
							part.Effect.CurrentTechnique.Passes[pass_num].Begin();
							GraphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
							GraphicsDevice.VertexDeclaration = part.VertexDeclaration;
							GraphicsDevice.Indices = mesh.IndexBuffer;
							part.Effect.Parameters["Projection"].SetValue(eye.get_projection());
							part.Effect.Parameters["View"].SetValue(eye.get_view());
							part.Effect.Parameters["alfa"].SetValue(1.0f);
							Matrix worldMat = Matrix.Identity;
							Matrix rotationMAT = Matrix.Identity;
							// XNA uses row vectors, so scale applies first, then the pod's roll,
							// then jiki_roll, with translation last.
							worldMat *= Matrix.CreateScale(scale[idx]);
							worldMat *= Matrix.CreateRotationX(MathHelper.ToRadians(roll[idx].X));
							worldMat *= Matrix.CreateRotationY(MathHelper.ToRadians(roll[idx].Y));
							worldMat *= Matrix.CreateRotationZ(MathHelper.ToRadians(roll[idx].Z));
							worldMat *= Matrix.CreateRotationX(MathHelper.ToRadians(jiki_roll.X));
							worldMat *= Matrix.CreateRotationY(MathHelper.ToRadians(jiki_roll.Y));
							worldMat *= Matrix.CreateRotationZ(MathHelper.ToRadians(jiki_roll.Z));

							// Inverted before the translation is added, so it undoes only scale
							// and rotation for set_effect_paramater_Lumber_i.
							rotationMAT = Matrix.Invert(worldMat);

							worldMat *= Matrix.CreateTranslation(pos[idx]);
							part.Effect.Parameters["World"].SetValue(worldMat);
							set_effect_paramater_Lumber_i(part, rotationMAT);
							part.Effect.CommitChanges();
							GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList,
							part.BaseVertex, 0, part.NumVertices,
							part.StartIndex, part.PrimitiveCount);
							part.Effect.CurrentTechnique.Passes[pass_num].End();
							part.Effect.End();
						}
					}
				}
			}
		}
	}
	#endregion
}
