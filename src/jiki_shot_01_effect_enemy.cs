/*
 * Keeps a pool of short-lived particles capped at 1200 active, spawns at most one per set_obj call
 * with random drift, color shift and rotation, and draws the active set with shader instancing.
 * Update ticks each active particle and compacts the pool by swapping out those whose Update
 * returns false. Draw renders the set twice: a smaller, fainter pass with Reversing -1 and an
 * additive pass with Reversing 1. LoadContent creates the pool and instanced model, so it must run
 * before set_obj or drawing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using InstancePipeline;

namespace jalvaNex {
#region JIKI_SHOT_EFFECT_ENEMY
	internal class jiki_shot_01_effect_enemy : DrawableGameComponent {
		public const int InitialGameObjectCount = 1200;
		/// <summary>
		/// Pool length is 10 above the cap on active objects.
		/// </summary>
		protected const int MAX = 10 + InitialGameObjectCount;
		EYE_STATE eye;
		Game this_game;
		protected int drop_count = 1;

		#region GameObject Related Fields

		int targetObjectCount = InitialGameObjectCount;
		GameObject[] gameObjects;
		/// <summary>
		/// Entries 0 to gameObjectCount-1 are active; the rest are spares kept for reuse.
		/// </summary>
		int gameObjectCount;
		#endregion

		#region Common

		/// <summary>
		/// Per-batch shader arrays, starting at 50 entries and grown when a part's MaxInstances is
		/// larger.
		/// </summary>
		Vector4[] instanceParam0 = new Vector4[50];
		Vector4[] instanceParam1 = new Vector4[50];
		ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

		Random rnd;
		Model mod;
		InstancedModel instancedModel;

		All_effect all_e;

		#endregion

		public jiki_shot_01_effect_enemy(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
			: base(game) {
			this_game = game;
			eye = E;
			all_e = AL;
			rnd = new Random(Random_Seed);
			this.DrawOrder = 40;
		}

		protected override void Dispose(Boolean disposing) {
			base.Dispose(disposing);
		}

		protected override void LoadContent() {
			mod = this_game.Content.Load<
Model>("MODEL/jiki/jikishot01ef/jiki_shot_01_ef2");
			instancedModel = this_game.Content.Load<
			InstancedModel>("MODEL/jiki/jikishot01ef/jiki_shot_01_ef2_in");
			instancedModel.SetInstancingTechnique(
				InstancingTechnique.ShaderInstancing,
				null);

			InitializeGameObjects();
		}

		#region GameObject Methods

		void InitializeGameObjects() {
			gameObjects = new GameObject[MAX];
		}
		#endregion

		public override void Update(GameTime gameTime) {
			// While get_slow(0) is true, particles are frozen but still drawn.
			if (all_e.get_slow(0)) { return; }

			UpdateGameObjects(0f);
		}

		#region GameObject Methods

		void UpdateGameObjects(float dt) {
			int i = 0;
			while (i < gameObjectCount) {
				if (!gameObjects[i].Update(1f,eye)) {
					// is Destroyed so remove from the list
					GameObject obj = gameObjects[i];
					// The last active object moves into slot i and i is not advanced, so it is
					// checked in the same sweep; active order is not kept.
					gameObjects[i] = gameObjects[--gameObjectCount]; // remove object from array
					gameObjects[gameObjectCount] = obj;    // Put the inactive element at the end of the array for reuse
				} else
					i++;
			}
			if (targetObjectCount < gameObjectCount) {
				gameObjectCount = targetObjectCount;
			}
		}

		public void set_obj(float LT, Vector3 P
			, float SCL, float SCL_V, Vector4 COL) {
			int safty_timer = 0;
			while (gameObjectCount < targetObjectCount) {
				++safty_timer;
				// Limits each call to one spawn, and to none once the cap is reached.
				if (safty_timer > 1) { return; }

				Vector3 add_v = new Vector3((float)rnd.NextDouble() - 0.5f
					, (float)rnd.NextDouble() - 0.5f
					, (float)rnd.NextDouble() - 0.5f);
				// Random direction scaled to length 0.02.
				add_v.Normalize();
				add_v *= 0.02f;
				// Only Z is random, in [-45, 45) after the times 90; add_r's Z lies in [-5, 5).
				Vector4 add_c = new Vector4(0.0f, 0.0f, (float)rnd.NextDouble() - 0.5f, 0.0f);
				add_c *= 90f;
				Vector3 add_r = new Vector3(0.0f, 0.0f,(float)rnd.NextDouble() - 0.5f);
				add_r *= 10f;

				gameObjects[gameObjectCount++].set_obj(P, LT, SCL, SCL_V,add_v, add_c,add_r,COL);
			}
		}

		#endregion

		public override void Draw(GameTime gameTime) {
			if (gameObjectCount < 1) { return; }

			DrawGameObjects();
		}

		#region GameObject Methods

		void DrawGameObjects() {
			DrawGameObjectsWithShaderInstancing(-1.0f,0.7f, 0.5f);
			// DestinationBlend One makes the second pass additive; afterwards it is set back to
			// InverseSourceAlpha for later draws.
			GraphicsDevice.RenderState.DestinationBlend = Blend.One;
			DrawGameObjectsWithShaderInstancing(1.0f,1f,0.9f);
			GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
		}

		void DrawGameObjectsWithShaderInstancing(float rev, float sc, float al) {
			foreach (InstancedModelPart part in instancedModel.ModelParts) {
				if (instanceParam0.Length < part.MaxInstances) {
					instanceParam0 = new Vector4[part.MaxInstances];
					instanceParam1 = new Vector4[part.MaxInstances];
				}

				Effect effect = part.Effect;
				part.Begin(eye.get_view(), eye.get_projection()
					, eye.get_eye_pos());

				effect.Parameters["Reversing"].SetValue(rev);

				int i = 0;
				while (i < gameObjectCount) {
					// Objects go out in batches of at most MaxInstances, e.g. 120 objects with
					// MaxInstances 50 give 50, 50 and 20.
					int batchInstanceCount = Math.Min(
					gameObjectCount - i, part.MaxInstances);

					for (int j = 0; j < batchInstanceCount; ++j) {
						instanceParam0[j].X = gameObjects[i].Position.X;
						instanceParam0[j].Y = gameObjects[i].Position.Y;
						// Only X and Y of Position are sent; Z carries RotateAxis.Z and W the
						// scale times sc.
						instanceParam0[j].Z = gameObjects[i].RotateAxis.Z;
						instanceParam0[j].W = gameObjects[i].Scale*sc;
						
						instanceParam1[j].X = gameObjects[i].color.X;
						instanceParam1[j].Y = gameObjects[i].color.Y;
						instanceParam1[j].Z = gameObjects[i].color.Z;
						// Alpha is scaled by al, so the first pass uses half and the second 0.9 of
						// each object's alpha.
						instanceParam1[j].W = gameObjects[i].color.W*al;
						++i;
					}

					effect.Parameters["ShaderInstanceParams0"]
						.SetValue(instanceParam0);
					effect.Parameters["ShaderInstanceParams1"]
						.SetValue(instanceParam1);
					effect.CommitChanges();

					// Entries past batchInstanceCount may hold an earlier batch's values, but only
					// batchInstanceCount instances are drawn.
					part.Draw(batchInstanceCount);
				}

				part.End();
			}
		}

		#endregion

	}
#endregion
}
