/*
 * Holds one shot's state as a plain struct: position, spin, color, velocity, lifetime, hit points,
 * damage and hit size. set_obj fills it at spawn time, converting degree angles to radians, and
 * Update advances it one step and reports whether it should stay alive, so an owner can keep these
 * in an array and swap out the ones that return false. HP, damage and hit size are set through
 * their own setters after set_obj.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Runtime.InteropServices;
using InstancePipeline;

namespace jalvaNex
{
    /// <summary>
    /// As a value type, copying an array element gives a separate copy, so owners must change
    /// entries in place through the array index.
    /// </summary>
    public struct jiki_shot_02_obj
    {
        public Vector3 Position;
        public float Scale;

        public Vector3 RotateAxis;
        public float Rotation;

        public Vector4 color;
        public Vector3 Velocity;
        public Vector3 RollV;

        /// <summary>
        /// Heading fixed at spawn; Update rotates Velocity by its Z part, while RotateAxis keeps
        /// spinning on its own.
        /// </summary>
        public Vector3 move_roll;

        public float LifeTime;
        public float LifeTime_def;
        public float scall_vect;

        public float alfa_def;
        public Vector4 hit_size;
        public float HP;

        public float damage;

        public void set_obj(Vector3 P, float LT, float SC, float SCV, Vector3 V, Vector4 R, Vector3 RS, Vector4 C)
        {
            Position = P;
            Velocity = V;

            // R.X, R.Y and R.Z are degrees; R.W is stored as Rotation without conversion.
            RotateAxis = new Vector3(MathHelper.ToRadians(R.X), MathHelper.ToRadians(R.Y), MathHelper.ToRadians(R.Z));
            move_roll = RotateAxis;
            Rotation = R.W;

            RollV = new Vector3(MathHelper.ToRadians(RS.X), MathHelper.ToRadians(RS.Y), MathHelper.ToRadians(RS.Z));

            Scale = SC;
            scall_vect = SCV;
            LifeTime = LT;

            // Keeps the starting lifetime and alpha so callers can work out the fraction
            // remaining.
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
        public bool Update(float k,EYE_STATE eye)
        {
            Vector3 velo = Velocity;

            // Velocity is in the shot's own frame: Velocity (0, 1, 0) with a 90 degree heading
            // moves the shot by (-1, 0, 0) each step.
            velo = Vector3.Transform(velo, Matrix.CreateRotationZ(move_roll.Z));

            Position.X += velo.X;
            Position.Y += velo.Y;
            Position.Z += velo.Z;

            RotateAxis.X = FastMath.NormalizeRotation(RotateAxis.X + RollV.X);
            RotateAxis.Y = FastMath.NormalizeRotation(RotateAxis.Y + RollV.Y);
            RotateAxis.Z = FastMath.NormalizeRotation(RotateAxis.Z + RollV.Z);

            // Counts down one per call regardless of k; the shot ends when it reaches 0.
            LifeTime--;
            // Strictly below zero, so a shot with exactly 0 HP survives.
            if (HP < 0)
            {
                return false;
            }

            // Indices 0 to 3 give the upper X, lower X, upper Y and lower Y limits, each taken
            // with factor k; crossing any of them ends the shot.
            if (Position.X > eye.get_sand_box(0,k))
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

            return (LifeTime > 0);
        }
        public void set_hit_size(Vector4 HS)
        {
            hit_size = HS;
        }
        public Vector4 get_hit_size()
        {
            return hit_size;
        }
        /// <summary>
        /// Squared radius, so callers can compare it with squared distances without a square root.
        /// </summary>
        public float get_hit_range()
        {
            return hit_size.X * hit_size.X;
        }


        public static int SizeInBytes { get { return Marshal.SizeOf(typeof(jiki_shot_02_obj)); } }
        /// <summary>
        /// Offsets follow the element sizes: a Vector2 is 8 bytes, so Color starts at 8, and Color
        /// is 4 bytes, so the Vector3 starts at 12.
        /// </summary>
        public static VertexElement[] VertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.Position, 0),     // World position
            new VertexElement(0, 8, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)

        };
    }
}
