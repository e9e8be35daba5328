/*
 * Holds one enemy projectile as a value type: set_obj seeds its motion, spin, colour and lifetime,
 * and Update, called once per frame, moves and spins it and reports whether it should stay alive.
 * Update turns the velocity by a fixed heading before adding it, counts down the lifetime, and
 * returns false once HP is negative or the position leaves the view bounds.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace jalvaNex
{
	public struct enemy_01_shot_01_obj
	{
		public Vector3 Position;
		public float Scale;
		public Vector3 RotateAxis;
		public float Rotation;
		public Vector4 color;
		public Vector3 Velocity;
		public Vector3 RollV;
		public Vector3 move_roll;
		public float LifeTime;
		float LifeTime_def;
		public float scall_vect;
		float alfa_def;
		Vector4 hit_size;
		public float HP;
		float damage;

		/// <summary>
		/// Angles in R.XYZ and RS arrive in degrees and are kept in radians, while R.W is stored in
		/// Rotation unchanged; the heading move_roll copies the starting RotateAxis and stays fixed
		/// while RotateAxis keeps spinning.
		/// </summary>
		public void set_obj(Vector3 P, float LT, float SC, float SCV, Vector3 V, Vector4 R, Vector3 RS, Vector4 C)
		{
			Position = P;
			Velocity = V;
			RotateAxis = new Vector3(MathHelper.ToRadians(R.X), MathHelper.ToRadians(R.Y), MathHelper.ToRadians(R.Z));
			move_roll = RotateAxis;
			Rotation = R.W;
			RollV = new Vector3(MathHelper.ToRadians(RS.X), MathHelper.ToRadians(RS.Y), MathHelper.ToRadians(RS.Z));
			Scale = SC;
			scall_vect = SCV;
			LifeTime = LT;
			LifeTime_def = LifeTime;
			color = C;
			alfa_def = C.W;
		}

		public void set_HP(float h)
		{
			HP = h;
		}
		public void add_HP(float h)
		{
			HP = HP + h;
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
			Vector3 V = Velocity;
			// With velocity (0,1,0) and a heading of 90 degrees, the step goes along -X.
			V = Vector3.Transform(V, Matrix.CreateRotationZ(move_roll.Z));
			Position.X = Position.X + V.X;
			Position.Y = Position.Y + V.Y;
			Position.Z = Position.Z + V.Z;

			{
				RotateAxis.X = FastMath.NormalizeRotation(RotateAxis.X + RollV.X);
				RotateAxis.Y = FastMath.NormalizeRotation(RotateAxis.Y + RollV.Y);
				RotateAxis.Z = FastMath.NormalizeRotation(RotateAxis.Z + RollV.Z);
			}

			// LifeTime counts Update calls, so a starting value of 60 marks the projectile dead on
			// the 60th call.
			LifeTime--;
			if (LifeTime <= 0.0f)
			{
				HP = -1.0f;
			}

			if (HP < 0)
				return false;

			// Bounds 0 to 3 act as max X, min X, max Y and min Y, each queried with k; Z is never
			// checked.
			if (Position.X > eye.get_sand_box(0, k))
				return false;
			if (Position.X < eye.get_sand_box(1, k))
				return false;
			if (Position.Y > eye.get_sand_box(2, k))
				return false;
			if (Position.Y < eye.get_sand_box(3, k))
				return false;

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
			// Squared radius, for comparison with squared distances.
			return hit_size.X * hit_size.X;
		}

		public static int SizeInBytes
		{
			get { return System.Runtime.InteropServices.Marshal.SizeOf(typeof(enemy_01_shot_01_obj)); }
		}

		public static VertexElement[] VertexElements = new VertexElement[]
		{
			new VertexElement(0, 0, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.Position, 0),
			new VertexElement(0, sizeof(float) * 2, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
			new VertexElement(0, sizeof(float) * 3, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
        };
	}
}
