/*
 * Holds the state of one shot as a value type: set_obj loads its spawn values, Update or
 * Update_mini advance it by one frame and report whether it survives, and the hit-size, HP and
 * damage accessors serve collision code. The mutating methods only take effect when they are
 * called on the stored variable or array element, never on a copy. SizeInBytes and VertexElements
 * describe a vertex layout for the graphics device.
 */
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using InstancePipeline;

namespace jalvaNex {
	public struct A02_shot_02_obj {
		public Vector3 Position;		// 位置
		public float Scale;				// スケール
		public Vector3 RotateAxis;		// 回転軸
		public float Rotation;			// 回転角
		public Vector4 color;
		public Vector3 Velocity;		// 速度
		public Vector3 RollV;			// 回転速度
		public Vector3 move_roll;		// 移動回転
		public float LifeTime;			// 体力
		public float LifeTime_def;		// 体力
		public float scall_vect;		// 拡大速度
		public float alfa_def;
		public Vector4 hit_size;		// 範囲
		public float HP;				// HP
		public float damage;			// ダメージ
		public int target_id;			// ターゲット
		public Vector3 target_pos;		// ターゲット
		public float action_timer;		// 動作用タイマー

		//情報取り込み用
		public void set_obj(Vector3 P, float LT, float SC, float SCV, Vector3 V, Vector4 R, Vector3 RS, Vector4 C, float act) {
			Position		= P;
			Velocity		= V;
			// R.X..Z arrive in degrees and are stored in radians here, while move_roll keeps the
			// raw degrees and R.W goes to Rotation unconverted.
			RotateAxis			= new Vector3(MathHelper.ToRadians(R.X), MathHelper.ToRadians(R.Y), MathHelper.ToRadians(R.Z));
			move_roll			= new Vector3(R.X, R.Y, R.Z);
			Rotation		= R.W;
			// RollV is added once per Update call, so RS.X = 90 turns the axis by about 1.5708
			// radians every frame.
			RollV			= new Vector3(MathHelper.ToRadians(RS.X), MathHelper.ToRadians(RS.Y), MathHelper.ToRadians(RS.Z));
			Scale			= SC;
			scall_vect		= SCV;
			LifeTime		= LT;
			// LifeTime_def and alfa_def keep the starting life and alpha after LifeTime and color
			// change.
			LifeTime_def	= LifeTime;
			color			= C;
			alfa_def		= C.W;
			action_timer	= act;

		}
		public void set_HP(float h) { HP = h; }
		public void add_HP(float h) { HP += h; }
		public float get_HP() { return HP; }

		public void set_damage(float h) { damage = h; }
		public float get_damage() { return damage; }
		
		public void set_target(int id, Vector3 tp) { target_id = id; target_pos = tp; }
		public void set_target_pos(Vector3 tp) { target_pos = tp; }

		// アップデート用
		public bool Update(float k, EYE_STATE eye) {
			action_timer+=1.0f;
			RotateAxis.X = FastMath.NormalizeRotation(RotateAxis.X + RollV.X);
			RotateAxis.Y = FastMath.NormalizeRotation(RotateAxis.Y + RollV.Y);
			// Z is not accumulated: each call recomputes it from move_roll.Z, so it stays at the
			// spawn angle.
			RotateAxis.Z = FastMath.NormalizeRotation(MathHelper.ToRadians(move_roll.Z));
			LifeTime-=1.0f;

			// 画面より後ろにある場合も消滅
			if(HP < 0.0f) { return false; }
			if (Position.X > eye.get_sand_box(0,k)) { return false; }
			if (Position.X < eye.get_sand_box(1,k)) { return false; }
			if (Position.Y > eye.get_sand_box(2,k)) { return false; }
			if (Position.Y < eye.get_sand_box(3,k)) { return false; }
			 
			// With LT = 600 the first 599 calls return true and the 600th brings LifeTime to 0 and
			// returns false.
			return LifeTime > 0.0f;
		}
		// アップデート２用
		public bool Update_mini(float k, EYE_STATE eye) {
			action_timer+=1.0f;
			// Unlike Update, only the Y axis spins here.
			RotateAxis.Y = FastMath.NormalizeRotation(RotateAxis.Y + RollV.Y);
			RotateAxis.Z = FastMath.NormalizeRotation(MathHelper.ToRadians(move_roll.Z));
			LifeTime-=1.0f;

			// 画面より後ろにある場合も消滅
			if(HP < 0.0f) { return false; }
			if (Position.X > eye.get_sand_box(0,k)) { return false; }
			if (Position.X < eye.get_sand_box(1,k)) { return false; }
			if (Position.Y > eye.get_sand_box(2,k)) { return false; }
			if (Position.Y < eye.get_sand_box(3,k)) { return false; }
			 
			return LifeTime > 0.0f;
		}

		//当たり判定
		public void set_hit_size(Vector4 HS) { hit_size = HS; }
		public Vector4 get_hit_size(){ return hit_size; }
		/// <summary>
		/// Returns the squared radius so callers can compare squared distances without a square
		/// root, e.g. hit_size.X = 3 gives 9.
		/// </summary>
		public float get_hit_range() { return hit_size.X * hit_size.X; }

		public static int SizeInBytes {
			get {
				return Marshal.SizeOf(typeof(A02_shot_02_obj));
			}
		}
		/// <summary>
		/// Offsets follow element sizes: the Vector2 takes 8 bytes and the Color 4, so the texture
		/// coordinate starts at 12.
		/// </summary>
		public static VertexElement[] VertexElements = new VertexElement[]{
																			  new VertexElement(0, 0, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.Position, 0),
																			  new VertexElement(0, 8, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
																			  new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
																			  };
	}
}
