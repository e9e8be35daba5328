/*
 * Holds the state of one pooled effect or shot. set_obj sets position, motion, spin, scale change,
 * lifetime and color, and Update advances one step and reports whether the object is still alive.
 * Because this is a struct, methods must be called on the array slot itself; calling them on a
 * copied local changes only the copy.
 */
#nullable disable
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace jalvaNex
{
	public struct GameObject
	{
		public Vector3 Position;
		public float Scale;
		public Vector3 RotateAxis;
		public float Rotation;
		public Vector4 color;

		public Vector3 Velocity;
		public Vector3 RollV;

		public float LifeTime;
		public float LifeTime_def;
		public float scall_vect;

		public float alfa_def;

		public void set_obj(Vector3 P,float LT,float SC,float SCV, Vector3 V, Vector4 R,Vector3 RS,Vector4 C)
		{		
			Position = P;
			Velocity = V;
			// The X, Y and Z of R and RS are taken in degrees and stored in radians, while R.W
			// goes into Rotation unchanged.
			RotateAxis = new Vector3(MathHelper.ToRadians(R.X), MathHelper.ToRadians(R.Y), MathHelper.ToRadians(R.Z));
			Rotation = R.W;
            RollV =new Vector3( MathHelper.ToRadians(RS.X),MathHelper.ToRadians(RS.Y),MathHelper.ToRadians(RS.Z));
			Scale = SC;
			scall_vect = SCV;
			LifeTime = LT;
			LifeTime_def = LifeTime;
			color = C;
			alfa_def = C.W;
		}

		public bool Update(float k, EYE_STATE eye)
		{
			// Alpha fades linearly with remaining life, measured before this step's decrement.
			// With LifeTime 10 and alfa_def 1, the first call gives alpha 1.0 and the sixth gives
			// 0.5.
			float timer = LifeTime / LifeTime_def;
		
			color.W = alfa_def * timer;

			Scale += scall_vect;
			// A shrinking object ends as soon as its scale reaches zero, before it moves or ages.
			if (Scale <= 0)
			{
				return false;
			}

			Position.X += Velocity.X;
			Position.Y += Velocity.Y;
			Position.Z += Velocity.Z;

			RotateAxis.X = FastMath.NormalizeRotation(RotateAxis.X + RollV.X);
			RotateAxis.Y = FastMath.NormalizeRotation(RotateAxis.Y + RollV.Y);
			RotateAxis.Z = FastMath.NormalizeRotation(RotateAxis.Z + RollV.Z);

			LifeTime--;

			// Indices 0 to 3 of get_sand_box are used as the upper and lower X limits, then the
			// upper and lower Y limits. Crossing any one of them ends the object.
			if (Position.X > eye.get_sand_box(0,k))
			{
				return false;
			}
			if (Position.X < eye.get_sand_box(1,k))
			{
				return false;
			}
			if (Position.Y > eye.get_sand_box(2,k))
			{
				return false;
			}
			if (Position.Y < eye.get_sand_box(3,k))
			{
				return false;
			}
			// Life is tested after the decrement, so LifeTime 10 gives nine true results and false
			// on the tenth call.
			return LifeTime > 0;
		}

		/// <summary>
		/// Checks bounds and lifetime only; nothing moves, fades or ages.
		/// </summary>
		public bool Update_mini(float k, EYE_STATE eye)
		{
			if (Position.X > eye.get_sand_box(0,k))
			{
				return false;
			}
			if (Position.X < eye.get_sand_box(1,k))
			{
				return false;
			}
			if (Position.Y > eye.get_sand_box(2,k))
			{
				return false;
			}
			if (Position.Y < eye.get_sand_box(3,k))
			{
				return false;
			}
			return LifeTime > 0;
		}


		public static int SizeInBytes
		{
			get { return Marshal.SizeOf(typeof(GameObject)); }
		}


		/// <summary>
		/// Vertex layout: a two-float position at byte 0, a packed color at byte 8 and a
		/// three-float texture coordinate at byte 12.
		/// </summary>
		public static VertexElement[] VertexElements = new VertexElement[]
		{
			new VertexElement(0, 0, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.Position, 0),
			new VertexElement(0, 2 * sizeof(float), VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
			new VertexElement(0, 3 * sizeof(float), VertexElementFormat.Vector3,VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
		};
	}
}
