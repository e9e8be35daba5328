/*
 * Pools boss bullets that fly to a target point, grow into a lattice by spawning children at fixed
 * offsets around themselves, and link nearby bullets with a second shot component. set_obj starts
 * a root bullet. UpdateGameObjects moves each bullet, calls set_obj_2 to add children to the same
 * array, aims links through the child shot, and removes dead bullets by swapping them to the end.
 * hit_check_damage combines this class's circle test with the child shot's blade test. LoadContent
 * must run before any spawn because it creates the pool, and Draw renders every live bullet in
 * instanced batches.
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

namespace jalvaNex
{
	/// <summary>
	/// 敵の弾です。
	/// </summary>
	class boss_05_shot_05 : Shot_base_enemy
	{
		public const int InitialGameObjectCount = 100;
		/// <summary>
		/// Spawn cap checked by both spawn methods; it stays below MAX, so the pool keeps ten spare
		/// slots.
		/// </summary>
		int targetObjectCount = InitialGameObjectCount;
		protected const int MAX = 110;
		/// <summary>
		/// Length of target_rist, the table of child offsets filled in the constructor.
		/// </summary>
		const int TR_MAX = 3;

		Vector4[] instanceParam0 = new Vector4[50];      // Effect側 ShaderInstanceParams0 に値をセットするために使用／ xyz：位置 w：サイズ
		Vector4[] instanceParam1 = new Vector4[50];      // Effect側 ShaderInstanceParams1 に値をセットするために使用／ xy：直交行列(XY)用回転角度 z：移動方向の回転値をdegreeからradianに変換して使用 w：回転値(degree)
		Vector4[] instanceParam2 = new Vector4[50];      // Effect側 ShaderInstanceParams2 に値をセットするために使用／ xyz：色

		private ObjectInstanceVertex[] objectInstances = new ObjectInstanceVertex[MAX];

		// ---
		EYE_STATE eye;
		Game this_game;
		//
		private jiki_shot_03_obj[] gameObjects;		// ゲームオブジェクトの配列
		private int gameObjectCount;				// 使用しているゲームオブジェクトの数
		private Random rnd;							// ランダマイザ
		private Model mod;							// 弾のモデル
		private InstancedModel instancedModel;  	// インスタンスモデル

		private jiki_shot_01_effect_enemy effect;
		/// <summary>
		/// Set from outside through set_limit_timer; a destroyed bullet drops an item and adds
		/// score only while this is zero or more.
		/// </summary>
		private float limit_timer;
		//
		private boss_05_shot_05_shot shot;
		//

		/// <summary>
		/// 敵の弾:コンストラクタ
		/// </summary>
		/// <param name="game"></param>
		public boss_05_shot_05(Game game, EYE_STATE E, All_effect AL, int Random_Seed) : base(game)
		{
			// The effect and shot components are created here and added to the game's components,
			// so they update and draw on their own; this class only feeds them.
			this_game = game;
			eye = E;
			all_e = AL;
			rnd = new Random(Random_Seed);

			effect = new jiki_shot_01_effect_enemy(game, E, AL, Random_Seed);
			game.Components.Add(effect);

			shot = new boss_05_shot_05_shot(game, E, AL, Random_Seed);
			game.Components.Add(shot);

			//---
			this.DrawOrder = 65;
			//---

			float rl = 20;
			// Child offsets 20 units from the parent: index 0 is straight down, 1 is right, 2 is
			// left.
			target_rist[0] = new Vector3(0, -rl, 0);
			target_rist[1] = new Vector3(rl, 0, 0);
			target_rist[2] = new Vector3(-rl, 0, 0);
		}
		protected override void Dispose(bool disposing)
		{
			// Both child components belong to this object and are disposed with it.
			effect.Dispose();
			shot.Dispose();
			base.Dispose(disposing);
		}

		protected override void LoadContent()
		{
			mod = this_game.Content.Load<Model>("MODEL/ENEMY/ST6/BOSS/s5/s/shot05_shot");
			instancedModel = this_game.Content.Load<InstancedModel>("MODEL/ENEMY/ST6/BOSS/s5/s/shot05_shot_in");
			instancedModel.SetInstancingTechnique(InstancingTechnique.ShaderInstancing, null);

			// Creates the pool, so set_obj and set_obj_2 work only after content has loaded.
			InitializeGameObjects();
		}

		/// <summary>
		/// 監的なゲームオブジェクトの初期化処理
		/// </summary>
		private void InitializeGameObjects()
		{
			gameObjects = new jiki_shot_03_obj[MAX];
			gameObjectCount = 0;
		}

		//-------------------------------------------
		//-------------------------------------------
		//-------------------------------------------

		public void set_obj(float side, Vector3 P, Vector3 TP, Vector3 R, float SCL, float act)
		{//弾を１発発射
			// Bullets stay on the Z = 0 plane because hits and distances are measured in XY.
			P.Z = 0;
			// When the pool is at targetObjectCount the call does nothing.
			if (gameObjectCount < targetObjectCount)
			{
				Vector3 Ve = new Vector3(0, 0, 0);
				Vector4 Ro;
				Vector3 Rl;
				Ro = new Vector4(R.X, R.Y, R.Z, 0);
				Rl = new Vector3(0, 0, 0);
				Rl.Y = ((float)rnd.NextDouble() - 0.5f) * 2;
				Rl.Z = ((float)rnd.NextDouble() - 0.5f) * 1;

				Vector4 Cl = new Vector4(1.2f, 0.35f, 0.1f, 1);
				Cl.W = 1;

				float sid = 0;

				// A side of -1 passes 2 and a side of 1 passes 1 as the fourth argument; any other
				// side passes 0.
				if (side == -1)
				{//左
					sid = 2;
				}
				else
					if (side == 1)
					{//右
						sid = 1;
					}

				gameObjects[gameObjectCount++].set_obj(P, 450, SCL, sid, Ve, Ro, Rl, Cl, 0);
				// A root bullet gets 25000 HP, while children from set_obj_2 get 1500.
				gameObjects[gameObjectCount - 1].set_HP(25000);
				gameObjects[gameObjectCount - 1].set_damage(0.5f);
				gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(2.5f, 0f, 0, 10550.5f));

				//---
				gameObjects[gameObjectCount - 1].target_pos = TP;
				gameObjects[gameObjectCount - 1].action_mode = act;
			}
		}

		/// <summary>
		/// Returns 1 when a child is added and 0 when the pool is full or the chosen spot is taken;
		/// the id argument is the parent's index.
		/// </summary>
		public int set_obj_2(int id, Vector3 P, Vector3 R, float SCL, float act)
		{//弾を周囲の位置に散らす
			P.Z = 0;
			if (gameObjectCount < targetObjectCount)
			{
				Vector3 Ve = new Vector3(0, 0, 0);
				Vector4 Ro;
				Vector3 Rl;
				Ro = new Vector4(R.X, R.Y, R.Z, 0);
				Rl = new Vector3(0, 0, 0);
				Rl.Y = ((float)rnd.NextDouble() - 0.5f) * 2;
				Rl.Z = ((float)rnd.NextDouble() - 0.5f) * 1;
				//---
				int ran = 0;
				// Half the time the offset is down (0); otherwise it is right (1) or left (2) with
				// equal chance.
				if (rnd.Next(0, 2) == 0)
				{
					ran = rnd.Next(1, 3);
				}

				Vector3 TR = target_rist[ran];
				// Depending on the parent's scall_vect, one sideways choice is rerolled to down or
				// to the other allowed side.
				if (gameObjects[id].scall_vect == 1f && ran == 2)
				{//縦並びを横に並べない１
					ran = 0;
					if (rnd.Next(0, 2) == 0) ran = 1;
					TR = target_rist[ran];
				}
				else
					if (gameObjects[id].scall_vect == 2f && ran == 1)
					{//横並びを縦に並べない２
						ran = 0;
						if (rnd.Next(0, 2) == 0) ran = 2;
						TR = target_rist[ran];
					}
				// A sideways choice gets a one-in-three chance of also moving down, for example
				// (20,0,0) becomes (20,-20,0).
				if (ran != 0 && rnd.Next(0, 3) == 0) TR += target_rist[0];

				//---
				for (int i = 0; i < gameObjectCount; i++)
				{
					// Rejects a spot within 15 units of any bullet's target; a parent at the
					// origin picking (20,0,0) fails if another target sits at (25,5,0), about 7.1
					// units away.
					Vector3 V3 = gameObjects[i].target_pos - (P + TR);
					if (V3.Length() < 30 * 0.5f)
					{
						return 0;
					}
				}

				Vector4 Cl = new Vector4(1.2f, 0.35f, 0.1f, 1);
				Cl.W = 1;
				//---
				gameObjects[gameObjectCount++].set_obj(P, 450, SCL, ran, Ve, Ro, Rl, Cl, 0);
				gameObjects[gameObjectCount - 1].set_HP(1500);
				gameObjects[gameObjectCount - 1].set_damage(0.5f);
				gameObjects[gameObjectCount - 1].set_hit_size(new Vector4(2.5f, 0f, 0, 10550.5f));

				// The child appears at the parent's position and slides out to P + TR through the
				// easing step in UpdateGameObjects.
				gameObjects[gameObjectCount - 1].target_pos = P + TR;
				gameObjects[gameObjectCount - 1].action_mode = act;
				return 1;
			}
			return 0;
		}

		Vector3 target_pos = Vector3.Zero;
		public void set_target_pos(Vector3 P)
		{
			target_pos = P;
		}

		//---
		Vector3[] target_rist = new Vector3[TR_MAX];
		//---

		protected override void UpdateGameObjects(float dt)
		{
			//--
			for (int i = 0; i < gameObjectCount; )
			{
				// The loop re-reads gameObjectCount, so children added by set_obj_2 in this pass
				// are also updated in the same pass; i advances only for survivors.
				if (gameObjects[i].Update(1.4f, eye))
				{
					// Emits a trail effect on even action_timer values.
					if (gameObjects[i].action_timer % 2 == 0)
					{
						effect.set_obj(4, gameObjects[i].Position, 1.2f, 0.05f,
									   new Vector4(1.5f, 0.5f, 0.1f, 1f));
					}

					// For the first 90 ticks the gap to target_pos shrinks by 5% per frame, so a
					// gap of 20 units becomes 19 after one frame.
					if (gameObjects[i].action_timer < 1.5f * 60)
					{//戻り
						gameObjects[i].Position =
							(gameObjects[i].Position - gameObjects[i].target_pos)
							* 0.95f +
							gameObjects[i].target_pos;
					}

					// After 60 ticks a bullet with a child quota spawns up to action_mode children
					// in at most 10 tries, then clears the quota so this runs once; children are
					// given a quota of 2 and continue the spread.
					if (gameObjects[i].action_timer > 1f*60 && gameObjects[i].action_mode > 0)
					{
						//---
						int cnt = 0;
						for (int j = 0; j < 5 * 2; j++)
						{
							if (set_obj_2(i, gameObjects[i].Position, gameObjects[i].move_roll,
								2.5f, 2) == 1)
							{
								cnt++;
							}
							// Setting j to 10 ends the loop early once the quota is met.
							if (cnt >= gameObjects[i].action_mode) j = 5 * 2;
						}
						gameObjects[i].action_mode = 0;
					}

					if (gameObjects[i].action_timer > 1f)
					{
						//---
						for (int j = 0; j < gameObjectCount; j++)
						{
							if (j != i)
							{
								// Only bullets past their first ticks that still have HP or
								// lifetime left are linked.
								if (gameObjects[j].action_timer >= 2f)
								{//出現中以外を対象に
									if (gameObjects[j].HP >= 5 || gameObjects[j].LifeTime >= 5)
									{
										float s = 10;//動きの速さ

										float st = gameObjects[i].action_timer;//時間上限
										float st2 = gameObjects[j].action_timer;
										if (st2 < st) st = st2;
										if (st > s) st = s;

										Vector3 V3B = gameObjects[j].target_pos - gameObjects[i].target_pos;
										Vector3 V3BE = gameObjects[j].Position - gameObjects[i].Position;
										// Targets between 5 and 35 units apart count as
										// neighbours; each pair turns this bullet toward its
										// neighbour and fires a link shot whose length is their
										// current distance.
										if (V3B.Length() < 35 && V3B.Length() > 5)
										{
											gameObjects[i].move_roll = all_e.homing_EX(gameObjects[i].Position, gameObjects[i].move_roll,
												gameObjects[j].Position, 0);
											float sz2 = V3BE.Length();
											shot.set_obj(gameObjects[i].Position, gameObjects[i].move_roll,
											sz2, 1);
										}
									}
								}
							}
						}


					}
					//---
					i++;
				}
				else
				{//死亡
					// The death branch removes every dead bullet, but only those whose HP or
					// LifeTime ran out explode; of those, only HP below zero while limit_timer is
					// non-negative gives an item and 20 score.
					if ((gameObjects[i].HP < 0 || gameObjects[i].LifeTime <= 0))
					{
						if (limit_timer >= 0)
						{
							if (gameObjects[i].HP < 0)
							{
								all_e.item.set_obj(gameObjects[i].Position, 10, new Vector4(1, 1, 1, 1) * 1.5f,
									1.1f * gameObjects[i].Scale, 0.6f, 2f * 60);
								//
								all_e.add_score(20);
							}
						}
						set_bom(i, 1);
						all_e.se.play_se_bom(3);
					}
					// Marks the object as spent before it moves to the free end of the array.
					gameObjects[i].HP = -999;
					gameObjects[i].LifeTime = -999;
					//
					void_obj(i);
				}
			}

			// Keeps the live count within the spawn cap.
			if (targetObjectCount < gameObjectCount)
			{
				gameObjectCount = targetObjectCount;
			}
		}

		/// <summary>
		/// Swap-remove: the last live bullet moves into slot i and the removed one moves just past
		/// the live range, so order is not kept.
		/// </summary>
		private void void_obj(int i)
		{
			jiki_shot_03_obj swp = gameObjects[i];
			gameObjects[i] = gameObjects[--gameObjectCount];
			gameObjects[gameObjectCount] = swp;
		}

		/// <summary>
		/// Setting HP to -1 makes UpdateGameObjects treat each bullet as destroyed once Update
		/// reports it gone; the link shots are cleared as well.
		/// </summary>
		public void void_shot()
		{//消す
			for (int i = 0; i < gameObjectCount; i++)
			{
				gameObjects[i].HP = -1;
			}
			shot.void_shot();
		}

		public void set_limit_timer(float lt)
		{
			limit_timer = lt;
			shot.set_limit_timer(lt);
		}


		/// <summary>
		/// Type 1 is the full explosion, type 2 a small hit spark, and any other type a faint
		/// half-alpha puff.
		/// </summary>
		private void set_bom(int i, int type)
		{
			Vector4 Cl;
			if (type == 1)
			{
				Cl = gameObjects[i].color;
				Cl.W = 1;
				all_e.bom_ef_2.set_obj_3(gameObjects[i].Position, 8, 1.1f,
				3, 1.8f, Cl);//爆発

				//---
				int max = 1;//爆発光
				float roll = (float)rnd.NextDouble() * 180f;
				// With max at 1 this runs once, so the flash angle is just the random roll from 0
				// to 180 and its time is between 7.5 and 11.25.
				for (float j = 0; j < max; j++)
				{
					float tm = (3 + (float)rnd.NextDouble() * 1.5f) * 2.5f;
					all_e.light_01.set_obj(gameObjects[i].Position, 15, new Vector3(0, 0.35f, 0),
					new Vector3(0, 0, 360f / max * j + roll), Vector3.Zero,
					tm, -tm * 0.05f, Cl);
				}

			}
			else
				if (type == 2)
				{//小ヒット
					Cl = gameObjects[i].color;
					Cl.W = 1;
					all_e.bom_ef_2.set_obj_3(gameObjects[i].Position, 2, 0.7f,
					2, 1, Cl);//爆発
					//---
					int max = 1;//爆発光
					float roll = (float)rnd.NextDouble() * 180f;
					for (float j = 0; j < max; j++)
					{
						// The small hit flash lasts between 3 and 4.5 and uses size 4 instead of
						// 15.
						float tm = (3 + (float)rnd.NextDouble() * 1.5f) * 1f;
						all_e.light_01.set_obj(gameObjects[i].Position, 4, new Vector3(0, 0.35f, 0),
						new Vector3(0, 0, 360f / max * j + roll), Vector3.Zero,
						tm, -tm * 0.05f, Cl);
					}

				}
				else
				{//当たり判定消去用やられ判定
					Cl = gameObjects[i].color;
					Cl.W = 0.5f;
					all_e.bom_ef.set_obj(gameObjects[i].Position, 2, 0, Cl);

				}

		}

		/// <summary>
		/// Returns the sum of damage from every bullet and link that touches the probe, or 0 when
		/// nothing touches it.
		/// </summary>
		public float hit_check_damage(Vector3 P, Vector4 H, float D)
		{//判定
			float re = 0;
			//---
			re+=shot.hit_check_damage_sord(P, H, D);


			for (int i = 0; i < gameObjectCount; i++)
			{
				Vector3 vect = gameObjects[i].Position - P;
				Vector2 V2 = new Vector2(vect.X, vect.Y);
				// Circle test in XY: squared distance against the bullet's hit range plus the
				// square of the probe radius H.X.
				if (V2.LengthSquared() < gameObjects[i].get_hit_range() + H.X * H.X)
				{
					// H.W is a kind tag compared with fixed values: one value skips effects, one
					// value drains HP by ten times D, and any other value only spawns a spark; all
					// of them still add damage.
					if (H.W != 999)
					{//弾消しレーザー
						if (H.W != 90550.5f)
						{//爆発
							set_bom(i, 2);
						}
						else
						{//半透明で判定
							gameObjects[i].add_HP(-D * 10);
						}
					}
					re += gameObjects[i].get_damage();
				}
			}
			if (targetObjectCount < gameObjectCount)
			{
				gameObjectCount = targetObjectCount;
			}

			if (re > 0) return re;
			return 0;
		}

		//---
		public int get_max()
		{
			return gameObjectCount;
		}
		public Vector3 get_pos(int i)
		{
			Vector3 re = Vector3.Zero;
			if (i <= gameObjectCount) re = gameObjects[i].Position;
			return re;
		}
		public Vector4 get_hit_size(int i)
		{
			if (i <= gameObjectCount) return gameObjects[i].get_hit_size();
			return Vector4.Zero;
		}
		public float get_damage(int i)
		{
			if (i <= gameObjectCount) return gameObjects[i].get_damage();
			return 0f;
		}
		public void set_damage(int i, float D)
		{
			if (i <= gameObjectCount) gameObjects[i].add_HP(-D);
		}
		/// <summary>
		/// 1枚のゲームスクリーンを描画する
		/// gameObject == null の場合、1 つも描画してはならない。
		/// </summary>
		/// <param name="gameTime">The time keeper.</param>
		public override void Draw(GameTime gameTime)
		{
			if (gameObjectCount < 1)
			{
				return;
			}
			DrawGameObjects();
		}
		private void DrawGameObjects()
		{
			DrawGameObjectsWithShaderInstancing(1);
		}

		/// <summary>
		/// Each model part is drawn in its own pass, and cnt counts those parts for the per-part
		/// rules below.
		/// </summary>
		private void DrawGameObjectsWithShaderInstancing(float scl)
		{
			// Counts model parts, not bullets.
			int cnt = 0;
			foreach (InstancedModelPart mep in instancedModel.ModelParts)
			{
				// インスタンス情報割り当て
				if (instanceParam0.Length < mep.MaxInstances)
				{
					// The parameter arrays only grow, to the largest MaxInstances seen, and are
					// reused across frames.
					instanceParam0 = new Vector4[mep.MaxInstances];     // 拡張することはあってもサイズダウンすることはないので、無駄のないようにMAXより若干小さめに8でも16でも毎回生成する必要はない
					instanceParam1 = new Vector4[mep.MaxInstances];
					instanceParam2 = new Vector4[mep.MaxInstances];
				}

				Effect myEffect = mep.Effect;

				//Effectを指定して描画開始する。引数には View Matrix、 Projection Matrix を指定する
				mep.Begin(eye.get_view(), eye.get_projection(), eye.get_eye_pos());

				//モデルを複数個表示する
				for (int i = 0; i < gameObjectCount; )
				{
					// 描画している数
					//
					// 一度に表示できる数（ MaxInstances ）を超えないようにする。
					// ４９個を超えた場合は、
					// ４９ほかした残りの数が表示される。
					int length = Math.Min(gameObjectCount - i, mep.MaxInstances);

					for (int j = 0; j < length; ++j)
					{
						// ゲームオブジェクトの数分だけ、
						// インスタンス情報を登録する

						//情報の格納と設定

						instanceParam0[j].X = gameObjects[i].Position.X;
						instanceParam0[j].Y = gameObjects[i].Position.Y;
						instanceParam0[j].Z = gameObjects[i].Position.Z;

						// Parts 2 and 3 are visible only on bullets larger than scale 3.5; a zero
						// size hides them on smaller bullets.
						if (cnt == 2 || cnt == 3)
						{//大きいのだけ出す
							if (gameObjects[i].Scale > 3.5f)
							{
								instanceParam0[j].W = gameObjects[i].Scale * scl * 2;
							}
							else
							{
								instanceParam0[j].W = 0;
							}
						}
						else
						{//デフォルト
							instanceParam0[j].W = gameObjects[i].Scale * scl * 2;
						}

						instanceParam1[j].X = 0;
						instanceParam1[j].Y = 0;
							// On large bullets, part 2 spins forward and part 3 spins backward by
							// action_timer degrees while the other parts stay still; small bullets
							// spin every part forward.
							if (gameObjects[i].Scale > 3.5f)
							{
								if (cnt == 2)
								{
									instanceParam1[j].Z = MathHelper.ToRadians(gameObjects[i].action_timer);
								}
								else if (cnt == 3)
								{
									instanceParam1[j].Z = MathHelper.ToRadians(-gameObjects[i].action_timer);
								}
								else
								{
									instanceParam1[j].Z = 0;
								}
							}
							else
							{
								instanceParam1[j].Z = MathHelper.ToRadians(gameObjects[i].action_timer);
							}

						instanceParam1[j].W = gameObjects[i].Rotation;

						// Instance colour is plain white; the model's own material supplies the
						// hue.
						instanceParam2[j].X = 1;
						instanceParam2[j].Y = 1;
						instanceParam2[j].Z = 1;
						instanceParam2[j].W = 1;//見え方　調整用変数

						//
						++i;

					}

					//指定したパラメータを格納して、Shader内で使用してもらう
					myEffect.Parameters["ShaderInstanceParams0"].SetValue(instanceParam0);
					myEffect.Parameters["ShaderInstanceParams1"].SetValue(instanceParam1);
					myEffect.Parameters["ShaderInstanceParams2"].SetValue(instanceParam2);

					// 格納したパラメータを反映したものに書き出す
					myEffect.CommitChanges();

					// 描画する
					mep.Draw(length);
				}

				//Effectを指定して描画終了する
				mep.End();
				//---
				cnt++;
			}

		}

		/// <summary>
		/// 当たり判定用
		/// x=点x
		/// y=点y
		/// z=反射半径
		/// w=自身の半径*2(これ引く距離) <0でヒット
		/// 戻り値が0以上でヒットしている
		/// </summary>
		/// <returns></returns>
		public virtual float hit_check(Vector3 P, Vector4 H)
		{
			return 0;
		}
	}
}
