/*
 * Keeps a pool of up to 100 live boss shots in a fixed array and moves, ages, collides and draws
 * them once per frame. set_obj adds shots to the end of the live range, UpdateGameObjects advances
 * them and compacts dead ones out by swapping, and hit_check_damage_sord tests a point against
 * each shot's segment, which runs from its position along sord_vector. Drawing is two
 * shader-instanced passes over the same live range, passing timer and strength values set by
 * callers into the effect. A companion effect component is created with this one and disposed with
 * it.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using InstancePipeline;

namespace jalvaNex {
	class boss_06_shot_06 : Shot_base_enemy {
		public  const int    InitialGameObjectCount = 100;   // Minimum instance
		protected const int MAX             = 110;           // Total number of instances
		private EYE_STATE eye;
		private Game this_game;

		private enemy_02_shot_01_obj[] gameObjects;
		private int gameObjectCount;
		private int targetObjectCount = InitialGameObjectCount;           // Targeted instance numbers

		private System.Random rnd;

		private Model mod;
		private InstancedModel instancedModel;		   // Used to instantiate a model

		private Vector4[] instanceParam0 = new Vector4[50];
		private Vector4[] instanceParam1 = new Vector4[50];
		private Vector4[] instanceParam2 = new Vector4[50];

		private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];
		private int ef_timer;

		private enemy_02_shot_01_effect effect;
		private float limit_timer;

		private float laser_wave_timer = 0f;
		private float laser_wave_pow = 0f;

		/// <summary>
		/// Adds the companion effect to the game's components so it updates and draws alongside
		/// this pool; DrawOrder 65 places these shots among other drawable components.
		/// </summary>
		public boss_06_shot_06(Game game, EYE_STATE E, All_effect AL, int Random_Seed) : base(game) {
			this_game = game;
			eye = E;
			all_e = AL;
			rnd = new System.Random(Random_Seed);
			effect = new enemy_02_shot_01_effect(game, E, AL, Random_Seed);
			game.Components.Add(effect);
			this.DrawOrder = 65;
		}

		protected override void Dispose(bool disposing) {
			effect.Dispose();
			base.Dispose(disposing);
		}

		protected override void LoadContent() {
			mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST6/BOSS/s6/boss_shot_04");
			instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST6/BOSS/s6/boss_shot_04_in");
			instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);
			// The pool must exist before set_obj or Update run, so it is built only once content
			// has loaded.
			InitializeGameObjects();
		}

		private void InitializeGameObjects() {
			gameObjects = new enemy_02_shot_01_obj[MAX];
			gameObjectCount = 0;
		}

		/// <summary>
		/// Each call spawns at most one shot, because both loops run once; once the count reaches
		/// targetObjectCount (100), calls do nothing even though the array holds 110.
		/// </summary>
		public void set_obj(Vector3 P, Vector3 r, float d, float s, Vector4 COL) {
			float n = 1f;

			for (float f = 0; f < n; f++) {
				if (gameObjectCount >= targetObjectCount) break;

				Vector3 V = new Vector3(0, 0f, 0);
				// Random yaw offset is -180..179 degrees, since the upper bound of Next is
				// exclusive.
				Vector4 RL = new Vector4(r.X, r.Y + rnd.Next(-180, 180), r.Z, 0);
				// Spin per update around Y, an integer in -5..5.
				Vector3 R = new Vector3(0f, rnd.Next(-5, 6), 0);

				for (float i = 0; i < 1; i++) {
					if (gameObjectCount >= targetObjectCount) break;
					gameObjects[gameObjectCount++].set_obj(P, 12f, s*3f, 0, V * s, RL, R, COL);
					gameObjects[gameObjectCount-1].set_HP(300f);
					// Shots deal a fifth of the given damage, e.g. d = 50 gives 10.
					float dx = d * 0.2f;
					gameObjects[gameObjectCount-1].set_damage(dx);
					float sc = gameObjects[gameObjectCount-1].Scale;
					sc *= 2.5f;
					// Hit width is 2.5 times the shot's current Scale and height half that; Z
					// carries the roll and is refreshed every update.
					gameObjects[gameObjectCount-1].set_hit_size(new Vector4(sc, sc * 0.5f, RL.Z, 50150.5f));
				}
			}
		}

		protected override void UpdateGameObjects(float dt) {
			// ef_timer cycles 0..100.
			ef_timer++;
			if (ef_timer > 100) {
				ef_timer = 0;
			}
			laser_wave_timer += 1.0f;
			// Wraps at 1440 degrees; Draw converts it to radians for the shader's wave_timer.
			if (laser_wave_timer > 360 * 4) laser_wave_timer -= (360f * 4f);
			// Update each GameObject
			for (int i = 0; i < gameObjectCount; ) {
				// i is not advanced after a removal, because void_obj swaps the last live shot
				// into slot i and that shot still needs updating.
				if (gameObjects[i].Update(5f, eye)== false) {
					// A reward drops only while limit_timer is positive, and never for a shot
					// whose HP is exactly -999.
					if (gameObjects[i].HP < 0 && limit_timer > 0f && gameObjects[i].HP != -999f) {
						all_e.item.set_obj(gameObjects[i].Position, 20, gameObjects[i].color, 1f, 0.6f, 120);
						all_e.add_score(5000f);
					}
					void_obj(i);
					continue;
				}

				Vector3 M = gameObjects[i].Velocity;
				M = Vector3.Transform(M, Matrix.CreateRotationZ(gameObjects[i].move_roll.Z));
				gameObjects[i].Position += M;

				gameObjects[i].RotateAxis.Y = FastMath.NormalizeRotation(gameObjects[i].RotateAxis.Y + gameObjects[i].RollV.Y);
				gameObjects[i].RotateAxis.Z = FastMath.NormalizeRotation(gameObjects[i].move_roll.Z);
				gameObjects[i].hit_size.Z = gameObjects[i].RotateAxis.Z;

				// The segment is 150 units along Y, tilted by the X axis and then rolled by Z;
				// hit_check_damage_sord tests against it.
				Vector3 zv = new Vector3(0f, 150f, 0f);
				zv = Vector3.Transform(zv, Matrix.CreateRotationX(gameObjects[i].RotateAxis.X));
				zv = Vector3.Transform(zv, Matrix.CreateRotationZ(gameObjects[i].hit_size.Z));
				gameObjects[i].sord_vector = zv;

				// Grows by 2.5 per update while below 15, so it can overshoot to at most 17.5.
				if (gameObjects[i].Scale < 15f) {
					gameObjects[i].Scale += 2.5f;
				}
				gameObjects[i].LifeTime -= 1f;

				i++;
			}
			// Reconcile the GameObject
			if (targetObjectCount < gameObjectCount) {
				gameObjectCount = targetObjectCount;
			}
		}

		/// <summary>
		/// Swap-removal keeps live shots packed in [0, gameObjectCount) and parks the removed
		/// object just past that range for reuse.
		/// </summary>
		private void void_obj(int i) {
			enemy_02_shot_01_obj x = gameObjects[i];
			gameObjects[i] = gameObjects[--gameObjectCount];
			gameObjects[gameObjectCount] = x;
		}

		public void void_shot() {
			for (int i = 0; i < gameObjectCount; i++) {
				// Marks every live shot dead by HP; removal happens during the next update.
				gameObjects[i].HP = -1;
			}
		}

		public void set_limit_timer(float lt) {
			limit_timer = lt;
		}

		private void set_bom(int i, int ht, Vector3 TP) {
		}

		public void set_laser_wave_pow(float pow) {
			laser_wave_pow = pow;
		}

		public float hit_check_damage_sord(Vector3 P, Vector4 H, float D) {
			float damage = 0;
			for (int i = 0; i < gameObjectCount; i++) {
				
				// Only shots still in the first 20% of their lifetime can hit.
				if (gameObjects[i].LifeTime <= gameObjects[i].LifeTime_def * 0.8f) {
					continue;
				}

				Vector3 A = gameObjects[i].sord_vector;
				Vector3 B = P - gameObjects[i].Position;

				float top = (A.X * B.X + A.Y * B.Y + A.Z * B.Z);
				float bottom = (A.X * A.X + A.Y * A.Y + A.Z * A.Z);
				// t is B's projection onto the segment as a fraction of its length; points
				// projecting onto or beyond either end are skipped.
				float t = top/bottom;

				if (t <= 0f || t >= 1f) continue;

				Vector3 C;
				C.X = t * A.X;
				C.Y = t * A.Y;
				C.Z = t * A.Z;

				Vector3 D3 = B - C;

				// Hit when the perpendicular distance squared is below H.X² + 0.1·Scale²; e.g. H.X
				// = 10, Scale = 15 gives 122.5, a radius of about 11.07.
				if ((D3).LengthSquared() < H.X * H.X + (gameObjects[i].Scale * gameObjects[i].Scale) * 0.1f) {
					// Damage from every overlapping shot is summed, so several shots can hit in
					// one call.
					damage += gameObjects[i].damage;
					float ht = H.W;
					all_e.get_hit_type(0, ht);
					if (H.W < 100) {
						all_e.set_hit_stop(new Vector4(0.5f, 0.5f, 2f, 0));
						eye.set_shake(2f, 0.8f);
					}

					// The spark sits halfway between P and the nearest point on the segment.
					Vector3 EP = P - (gameObjects[i].Position + A * t);
					EP *= 0.5f;

					float rz = ((float)rnd.NextDouble() - 0.5f) * 45f;
					for (float j = 0; j < 1; j++) {
						float wav = ((float)rnd.NextDouble() * 2f + 2f) * 2f;
						all_e.light_01.set_obj(gameObjects[i].Position + A * t + EP, 1f, new Vector3(0, 0.35f, 0), new Vector3(0, 0, rz + MathHelper.ToDegrees(gameObjects[i].move_roll.Z)), Vector3.Zero, wav, -wav * 0.08f, new Vector4(1, 0.4f, 0.15f, 0.2f));
					}
				}

			}
			if (damage > 0) return damage;
			return 0f;
		}

		public int get_max() {
			return gameObjectCount;
		}

		public Vector3 get_pos(int i) {
			Vector3 v = Vector3.Zero;
			if (i <= gameObjectCount) v = gameObjects[i].Position;
			return v;
		}

		public Vector4 get_hit_size(int i) {
			if (i <= gameObjectCount) return gameObjects[i].get_hit_size();
			return Vector4.Zero;
		}

		public float get_damage(int i) {
			if (i <= gameObjectCount) return gameObjects[i].get_damage();
			return 0f;
		}

		public void set_damage(int i, float D) {
			if (i <= gameObjectCount) gameObjects[i].add_HP(-D);
		}

		public override void Draw(GameTime gameTime) {
			if (gameObjectCount < 1) return;
			DrawGameObjects();
		}

		private void DrawGameObjects() {
			DrawGameObjectsWithShaderInstancing(1.7f, 0, 0.4f);
			// The second pass is additive, larger and at full alpha; blending is set back
			// afterwards so later draws get normal alpha blending.
			this.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
			DrawGameObjectsWithShaderInstancing(2.0f, 1, 1);
			this.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
		}

		private void DrawGameObjectsWithShaderInstancing(float scl, int tec, float alf) {
			foreach (var part in instancedModel.ModelParts) {
				// Ensure the arrays we have allocated are large enough to contain all data.
				if (instanceParam0.Length < part.MaxInstances) {
					instanceParam0 = new Vector4[part.MaxInstances];
					instanceParam1 = new Vector4[part.MaxInstances];
					instanceParam2 = new Vector4[part.MaxInstances];
				}

				Effect effect = part.Effect;
				effect.Parameters["wave_timer"].SetValue(MathHelper.ToRadians(laser_wave_timer));
				effect.Parameters["wave_pow"].SetValue(laser_wave_pow);

				part.Begin_tec(eye.get_view(), eye.get_projection(), eye.get_eye_pos(), tec);

				// In case we have more instances than will fit in just one cycle
				// support breaking into multiple draw calls.
				int numLeft = gameObjectCount;
				for (int i = 0; i < gameObjectCount; ) {
					int numToDraw = System.Math.Min(numLeft, part.MaxInstances);

					// Collect the instance data from all relevant game objects
					for (int j = 0; j < numToDraw; ++j, ++i) {
						instanceParam0[j].X = gameObjects[i].Position.X;
						instanceParam0[j].Y = gameObjects[i].Position.Y;
						instanceParam0[j].Z = gameObjects[i].Position.Z;
						instanceParam0[j].W = gameObjects[i].Scale*scl;
						instanceParam1[j].X = gameObjects[i].RotateAxis.X;
						instanceParam1[j].Y = gameObjects[i].RotateAxis.Y;
						instanceParam1[j].Z = gameObjects[i].RotateAxis.Z;
						instanceParam1[j].W = gameObjects[i].Rotation;
						instanceParam2[j].X = gameObjects[i].color.X;
						instanceParam2[j].Y = gameObjects[i].color.Y;
						instanceParam2[j].Z = gameObjects[i].color.Z;
						// Alpha fades with remaining life; half-life, color W 1 and alf 0.4 give
						// 0.2.
						instanceParam2[j].W = gameObjects[i].color.W * gameObjects[i].LifeTime / gameObjects[i].LifeTime_def * alf;
					}

					// Transfer the instance data we have just collected into the
					// effect.
					effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
					effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
					effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
					effect.CommitChanges();

					// Issue the draw call for numToDraw instances of this part.
					part.Draw(numToDraw);

					numLeft -= numToDraw;
				}

				part.End_tec(tec);
			}
		}
		/// <summary>
		/// Reports no damage for this shot type; the segment test in hit_check_damage_sord is what
		/// sums damage.
		/// </summary>
		public virtual float hit_check(Vector3 P, Vector4 H) {
			return 0f;
		}
	}
}
