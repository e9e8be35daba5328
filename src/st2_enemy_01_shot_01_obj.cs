/*
 * Holds one shot's state and advances it one step per Update call. set_obj fills position,
 * velocity, rotation, scale, lifetime and colour. Update moves the shot along its velocity turned
 * by its Z heading, spins it and shrinks it as its lifetime runs down. It returns false once the
 * shot is spent or outside the EYE_STATE sandbox. HP, damage and hit size are set through their
 * own methods, and set_obj leaves them as they were.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Runtime.InteropServices;

namespace jalvaNex
{
	public struct st2_enemy_01_shot_01_obj
	{
		//------------------------ Vertex data ---------------------------
		public Vector3 Position;

		public float Scale;
		public Vector3 RotateAxis;
        public float Rotation;

		public Vector4 color;

		//--------------------- Per-instance data ------------------------

		public Vector3 Velocity; // translation speed
		public Vector3 RollV;
		public Vector3 move_roll;
		public float LifeTime;
		public float LifeTime_def;
		public float scall_def;
		float alfa_def;

        private Vector4 hit_size; //　ｘがサイズ

		public float HP;
		private float damage;

		public float action_timer;

		public void set_obj(
			Vector3 P,
			float LT,
			float SC,
			float SCV,
			Vector3 V,
			Vector4 R,
			Vector3 RS,
			Vector4 C)
		{
			Position = P;
			Velocity = V;

			// Angles arrive in degrees. RotateAxis and RollV are stored in radians, move_roll
			// keeps degrees for the heading, and R.W goes to Rotation unchanged.
			RotateAxis = new Vector3(MathHelper.ToRadians(R.X), MathHelper.ToRadians(R.Y), MathHelper.ToRadians(R.Z));
			move_roll.X = R.X;
			move_roll.Y = R.Y;
			move_roll.Z = R.Z;

			Rotation = R.W;
			RollV = new Vector3(MathHelper.ToRadians(RS.X), MathHelper.ToRadians(RS.Y), MathHelper.ToRadians(RS.Z));

			Scale = SC;
			scall_def = SC;

			LifeTime = LT;
			LifeTime_def = LifeTime;

			color = C;
			alfa_def = C.W;

			action_timer = 0;
		}


		public void set_HP(float h)
		{
			HP = h;
		}

		public void add_HP(float h)
		{
			HP += h;
		}

		public float get_HP()
		{
			return HP;
		}

		public void set_damage(float h)
		{
			damage = h;
		}

		public float get_damage()
		{
			return damage;
		}


		public bool Update(float k, EYE_STATE eye)
		{
			action_timer++;
			// --------------------移動------------------------

			Vector3 T_V = Velocity;
			// The velocity is turned by the heading on each call, not per second: V (1,0,0) with
			// move_roll.Z of 90 moves the shot by about (0,1,0).
			T_V = Vector3.Transform(T_V, Matrix.CreateRotationZ(MathHelper.ToRadians(move_roll.Z)));
            
			Position.X += T_V.X;
			Position.Y += T_V.Y;
			Position.Z += T_V.Z;

			// --------------------回転------------------------
			RotateAxis.X = FastMath.NormalizeRotation(RotateAxis.X + RollV.X);
			RotateAxis.Y = FastMath.NormalizeRotation(RotateAxis.Y + RollV.Y);
			// Z always follows the heading, so RollV.Z has no effect.
			RotateAxis.Z = FastMath.NormalizeRotation(MathHelper.ToRadians(move_roll.Z));

			// --------------------大きさ-----------
			if (LifeTime < LifeTime_def * 0.95f)
			{
				LifeTime -= 10 * 1;
			}
			if (LifeTime <= LifeTime_def * 0.25f)
			{
				HP = -1;
			}
			else
			{
				Scale = scall_def * (LifeTime / LifeTime_def);
			}


			// 時間切れ
			if (HP < 0)
			{
				return false;
			}


			// 画面外
			if (Position.X > eye.get_sand_box(0, k))
			{
				return false;
			}
			if (Position.X < eye.get_sand_box(1, k))
			{
				return false;
			}
			if (Position.Y > eye.get_sand_box(2, k))
			{
				return false;
			}
			if (Position.Y < eye.get_sand_box(3, k))
			{
				return false;
			}

			return true;
		}

        public void set_hit_size(Vector4 HS)
        {

            hit_size = HS;
        }

        public Vector4 get_hit_size()
        {

            return hit_size;
        }

        public float get_hit_range()
        {

            // Returns the squared radius, e.g. a hit_size.X of 3 gives 9.
            return hit_size.X * hit_size.X;
        }
        
        public static int SizeInBytes { get { return Marshal.SizeOf(typeof(st2_enemy_01_shot_01_obj)); } }
        public static VertexElement[] VertexElements = new VertexElement[]
		{
									// 座標
			new VertexElement(0, 0,		VertexElementFormat.Single,		VertexElementMethod.Default,	VertexElementUsage.Position,	 0),
									// 色
			new VertexElement(0, 8,		VertexElementFormat.Vector4,	VertexElementMethod.Default,	VertexElementUsage.Color,		 0),
									// テクスチャ座標
			new VertexElement(0, 12,	VertexElementFormat.Vector2,	VertexElementMethod.Default,	VertexElementUsage.TextureCoordinate, 0)
		};
	}
}
