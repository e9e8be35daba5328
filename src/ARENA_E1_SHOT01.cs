/*
 * Manages a pool of enemy shots in an array of 210 slots, with at most 200 live at once. set_obj
 * spawns a shot with a light and a burst effect, UpdateGameObjects advances every live shot and
 * removes finished ones by swapping each with the last live slot, hit_check_damage tests shots
 * against a circle and sums their damage, and Draw renders them through hardware instancing in two
 * passes. LoadContent allocates the array, so it must run before set_obj or any update. The
 * Chip_effect_01 created here is added to the game's components and disposed with this component.
 */
using System;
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
	class ARENA_E1_SHOT01 : Shot_base_enemy {
		public const int InitialGameObjectCount = 200;

		protected const int MAX = 210;//(200+10);
		private EYE_STATE eye;
		private Game this_game;

		private jiki_shot_01_obj[] gameObjects;	//// GameObject用
		private int gameObjectCount;				//// GameObject用
		private System.Random rnd;					// 乱数

		private Model mod;
		private InstancedModel instancedModel;

		private Chip_effect_01 chip;

		private float limit_timer;

		/// <summary>
		/// Spawning stops at this cap, and UpdateGameObjects and hit_check_damage clamp
		/// gameObjectCount back to it.
		/// </summary>
		private int targetObjectCount = InitialGameObjectCount;
		/// <summary>
		/// These start at 50 entries, grow to a part's MaxInstances when drawing, and are reused
		/// for every batch.
		/// </summary>
		private Vector4[] instanceParam0 = new Vector4[50];
		private Vector4[] instanceParam1 = new Vector4[50];
		private Vector4[] instanceParam2 = new Vector4[50];
		private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];
		private Vector3 jiki_pos = new Vector3(0, 0, 0);

		public ARENA_E1_SHOT01(Game game, EYE_STATE E, All_effect AL, int Random_Seed)
			: base(game) {
			this_game = game;
			eye = E;
			all_e = AL;

			rnd = new System.Random(Random_Seed);

			// The chip effect gets the same seed, so a given seed reproduces its random sequence
			// as well.
			chip = new Chip_effect_01(game, E, Random_Seed);
			game.Components.Add(chip);
			DrawOrder = 65;
		}

		protected override void Dispose(bool disposing) {
			chip.Dispose();
			base.Dispose(disposing);
		}
		// モデル.テクスチャ読み込み系
		protected override void LoadContent() {
			mod = this_game.Content.Load<Model>("MODEL/jiki/jiki_shot_01");
			instancedModel = this_game.Content.Load<InstancedModel>("MODEL/jiki/jiki_shot_01_in");
			instancedModel.SetInstancingTechnique(InstancingTechnique.HardwareInstancing, null);

			InitializeGameObjects();
		}
		////// ここから独自

		// 弾管理システム初期化 管理オブジェクト作成
		private void InitializeGameObjects() {
			gameObjects = new jiki_shot_01_obj[MAX];
			gameObjectCount = 0;
		}

		// 弾セット １発毎 初弾用
		public void set_obj(Vector3 P, Vector3 r) {
			// Z is forced to 0 so every shot sits on one plane; the hit test uses only X and Y.
			P.Z = 0f;
			P.Y = P.Y + 0.0f;
			Vector3 V;
			
			// When the cap is reached the call does nothing at all, not even the light or burst
			// effect.
			if (gameObjectCount < targetObjectCount) {
				Vector4 R;
				V = new Vector3(0, 0.8f, 0);
				R = Vector4.Zero;
				R.Z = R.Z + r.Z;
				Vector3 RS;

				RS = new Vector3(0, 0, 0);

				if (gameObjectCount < targetObjectCount) {
					// gameObjectCount++ claims the next free slot, so the new shot is addressed
					// afterwards as gameObjectCount - 1.
					gameObjects[gameObjectCount++].set_obj(P, 600f, 1.5f, 0.0f, V, R, RS,
								new Vector4(0.15f, 1.40f, 0.9f, 1.0f));

					// パラメータ初期化
					gameObjects[gameObjectCount - 1].set_HP(1.0f);
					gameObjects[gameObjectCount - 1].set_damage(4);

					gameObjects[gameObjectCount-1].set_hit_size(new Vector4(1.0f, 0, 0, 50350.1f));

					float max_bom = 1f;
					// With max_bom = 1 the loop runs once, and the light angle is just bom_roll, from 0 up
					// to 180 degrees.
					float bom_roll = (float)rnd.NextDouble() * 180.0f;
					for(float f1=0;f1<max_bom;f1+=1.0f){
						// f2 falls between 0.2 and 2.6; for f2 = 1.0 the next argument is -0.1.
						float f2 = (0.5f + (float)rnd.NextDouble() * 6.0f) * 0.4f;
						all_e.light_01.set_obj(gameObjects[gameObjectCount-1].Position, 3.0f, new Vector3(0,0,0), new Vector3(0,0, 360.0f/max_bom * f1 + bom_roll), 
									Vector3.Zero, f2, -f2*0.1f, new Vector4(0.4f, 0.4f, 0.6f, 0.4f)); 
					}
					all_e.bom_ef_2.set_obj_3(gameObjects[gameObjectCount-1].Position, 1, 
						0.3f, 1.5f, -0.1f, new Vector4(0.6f,0.8f,1.0f, 0.5f));
				}
			}
		}

		public void set_jiki_pos(Vector3 P) {
			jiki_pos = P;
		}

		// アップデート
		protected override void UpdateGameObjects(float dt) {
			// i is advanced only when a shot survives, because void_obj moves the last live shot
			// into slot i and that shot still has to be updated.
			int i=0;
			while (i < gameObjectCount) {
				if (gameObjects[i].Update(1.0f, eye) == false) {
					// Only shots whose HP fell below zero burst; those that ran out of life or
					// left the screen vanish silently. Items and 20 points come only while
					// limit_timer >= 0.
					if(gameObjects[i].HP < 0.0f){
						if(limit_timer >= 0.0f){
							all_e.item.set_obj(gameObjects[i].Position, 5, gameObjects[i].color * 1.2f ,0.85f*gameObjects[i].Scale, 0.60f, 120f);
							all_e.add_score(20f);
						}
						set_bom(i);
					}
					void_obj(i);
				} else {
					i++;
				}

			}

			if(targetObjectCount < gameObjectCount){
				gameObjectCount = targetObjectCount;
			}
		}

		// 終了近くなったら消滅        物理的に消滅
		//   本物               停止時処理
		private void void_obj(int i) {
			// Swapping keeps live shots packed in [0, gameObjectCount) but does not keep their
			// order. With 5 live shots, removing slot 1 moves slot 4 into it and leaves a count of
			// 4.
			jiki_shot_01_obj he = gameObjects[i];
			gameObjects[i] = gameObjects[--gameObjectCount];
			gameObjects[gameObjectCount] = he;
		}
		private void set_bom(int i){
			Vector4 c = gameObjects[i].color;
			c.W = 0.8f;
				for(int j=0;j<2;j+=1){
					// rad falls between 120 and 240 degrees, i.e. 180 plus or minus 60, for each
					// of the two chips.
					float rad = 180.0f + (((float)rnd.NextDouble()-0.5f)*120);
					chip.set_obj(gameObjects[i].Position, 1, 15 + rnd.Next(0, 15), 1.5f + (float)rnd.NextDouble() ,
						-0.01f, new Vector3(0, 0.35f + (float)rnd.NextDouble() * 0.3f, 0), 
						new Vector4(0, 0, rad, 0), c);
				}
		}
		///////////任意の距離にあるショットをすべて消滅、ダメージ計算付
		public float hit_check_damage(Vector3 P, Vector4 H, float D) {

			if (gameObjectCount == 0) { return 0f; }
			float damage = 0f;
			for (int i = 0; i < gameObjectCount; i++) {

				Vector3 A = gameObjects[i].Position-P;	//相対ベクトル計算
				Vector2 AA = new Vector2(A.X,A.Y);
				// Squared XY distance is compared with the shot's get_hit_range plus H.X squared,
				// a sum of squares rather than the squared sum of radii. If get_hit_range returns
				// 1 and H.X = 2, a hit needs d² < 5, about 2.24 apart instead of 3.
				if (AA.LengthSquared() < (gameObjects[i].get_hit_range() + (H.X) * (H.X))) {
					// An H.W of 999 only counts damage. Any other value bursts the shot and drops
					// its HP by 100, so UpdateGameObjects later treats it as destroyed.
					if(H.W != 999.0f){
						set_bom(i);
						gameObjects[i].add_HP(-100.0f);
					}
					damage += gameObjects[i].get_damage();
				}
			}
			if(targetObjectCount < gameObjectCount){
				gameObjectCount = targetObjectCount;
			}
					
			// A total of zero or below comes back as 0.
			if (damage > 0.0f) { return damage; } else {
				return 0f;
			}
		}

		public void void_shot() {
			for (int i = 0; i < gameObjectCount; i++) {
				// Negative HP makes UpdateGameObjects take the destroyed branch when it removes
				// these shots, bursting them and granting items and score if limit_timer >= 0.
				gameObjects[i].HP = -1.0f;
			}
		}

		public void set_limit_timer(float lt){
			limit_timer = lt;
		}

		// 情報取得
		public int get_max() {
			// Returns the number of live shots, not the array capacity; valid indices run from 0
			// to this value minus 1.
			return gameObjectCount;
		}
		public Vector3 get_pos(int i) {
			Vector3 t=Vector3.Zero;
			if (i <= gameObjectCount) {
				t = gameObjects[i].Position;
			}
			return t;
		}
		public Vector4 get_hit_size(int i){
			if(i <= gameObjectCount){
				return gameObjects[i].get_hit_size();
			}
			return Vector4.Zero;

		}
		public float get_damage(int i) {
			if (i <= gameObjectCount) {
				return gameObjects[i].get_damage();
			}
			return 0.0f;
		}
		public void set_damage(int i, float D) {
			if (i <= gameObjectCount) {
				// Damage is subtracted from HP, so HP below zero leads to destruction on a later
				// update.
				gameObjects[i].add_HP(-D);
			}
		}

		// ドロー用
		public override void Draw(GameTime gameTime) {
			if (gameObjectCount < 1) { return; }

			this.DrawGameObjects();
		}
		private void DrawGameObjects() {

			// The first pass draws shots at 0.6 scale with SourceColor destination blending and
			// the second at full scale with One. Afterwards InverseSourceAlpha is restored for
			// whatever draws next.
			this.GraphicsDevice.RenderState.DestinationBlend = Blend.SourceColor;
			this.DrawGameObjectsWithShaderInstancing(0.6f);

			this.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
			this.DrawGameObjectsWithShaderInstancing(1.0f);

			this.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

		}


		private void DrawGameObjectsWithShaderInstancing(float scl) {
			foreach (InstancedModelPart InstancedModelPart in instancedModel.ModelParts) {

				if (instanceParam0.Length < InstancedModelPart.MaxInstances) {
					instanceParam0 = new Vector4[InstancedModelPart.MaxInstances];
					instanceParam1 = new Vector4[InstancedModelPart.MaxInstances];
					instanceParam2 = new Vector4[InstancedModelPart.MaxInstances];
				}

				Effect effect = InstancedModelPart.Effect;
				// Begin and End bracket each part, taking the camera view, projection and eye
				// position from eye.
				InstancedModelPart.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

				// Bullets go in batches of at most MaxInstances. For example, 120 bullets with 50
				// per batch draw as 50, 50 and 20. The inner loop advances
				// objectIndex.
				for (int objectIndex = 0; objectIndex < gameObjectCount;) {
					int instanceCount = Math.Min(gameObjectCount - objectIndex, InstancedModelPart.MaxInstances);
					for (int i = 0; i < instanceCount; i++) {

						// Each instance packs position with pass-scaled size, rotation axis with
						// angle, and RGBA color into the three arrays the shader reads.
						instanceParam0[i].X = gameObjects[objectIndex].Position.X;
						instanceParam0[i].Y = gameObjects[objectIndex].Position.Y;
						instanceParam0[i].Z = gameObjects[objectIndex].Position.Z;
						instanceParam0[i].W = gameObjects[objectIndex].Scale * scl;

						instanceParam1[i].X = gameObjects[objectIndex].RotateAxis.X;
						instanceParam1[i].Y = gameObjects[objectIndex].RotateAxis.Y;
						instanceParam1[i].Z = gameObjects[objectIndex].RotateAxis.Z;
						instanceParam1[i].W = gameObjects[objectIndex].Rotation;

						instanceParam2[i].X = gameObjects[objectIndex].color.X;
						instanceParam2[i].Y = gameObjects[objectIndex].color.Y;
						instanceParam2[i].Z = gameObjects[objectIndex].color.Z;
						instanceParam2[i].W = gameObjects[objectIndex].color.W;

						objectIndex++;
					}


					effect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
					effect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
					effect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);
					// CommitChanges pushes the new arrays to the effect before Draw, since they
					// change inside an active Begin/End block.
					effect.CommitChanges();
					InstancedModelPart.Draw(instanceCount);
				}
				InstancedModelPart.End();
			}
		}



		///// 共通関数系ファンクション
		// あたり判定 ダメージ計算のみ関数
		public virtual float hit_check(Vector3 P, Vector4 H){//pos, size{,danmakuka}
			return 0;
		}
	}
}
