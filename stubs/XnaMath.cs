// Stand-in for XNA Game Studio 3.1's math types (Microsoft.Xna.Framework, and Color in .Graphics).
// They work as XNA's do (row vectors, right-handed views), since the game logic moves, aims and
// collides with them. Matrix work is handed on to System.Numerics, which has XNA's layout and
// conventions. Only the members the game uses.
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using N = System.Numerics;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Vectors, rectangles and boxes are plain value types compared field by field with exact float
    /// equality. Matrix converts to and from System.Numerics.Matrix4x4 by reinterpreting its
    /// sixteen floats in place, so its fields must stay declared in order from M11 through M44.
    /// Color keeps one packed uint, and R, G, B and A are read back by shifting it, so its equality
    /// and hashing look only at that single value. Every float-to-byte conversion for Color goes
    /// through one clamping and rounding helper.
    /// </summary>
    public static class MathHelper
    {
        // XNA's own constants, kept for identical results.
        public static float ToRadians(float degrees) { return degrees * 0.01745329f; }
        public static float ToDegrees(float radians) { return radians * 57.29578f; }
    }

    [Serializable]
    public struct Vector2 : IEquatable<Vector2>
    {
        public float X;
        public float Y;

        public static Vector2 Zero { get { return new Vector2(); } }

        public Vector2(float x, float y) { X = x; Y = y; }
        public Vector2(float value) { X = value; Y = value; }

        public float LengthSquared() { return X * X + Y * Y; }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
        public static Vector2 operator *(Vector2 v, float s) { return new Vector2(v.X * s, v.Y * s); }
        public static bool operator ==(Vector2 a, Vector2 b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }

        public bool Equals(Vector2 other) { return this == other; }
        public override bool Equals(object obj) { return obj is Vector2 && this == (Vector2)obj; }
        public override int GetHashCode() { return X.GetHashCode() + Y.GetHashCode(); }
        public override string ToString()
        {
            CultureInfo c = CultureInfo.CurrentCulture;
            return string.Format(c, "{{X:{0} Y:{1}}}", X.ToString(c), Y.ToString(c));
        }
    }

    [Serializable]
    public struct Vector3 : IEquatable<Vector3>
    {
        public float X;
        public float Y;
        public float Z;

        public static Vector3 Zero { get { return new Vector3(); } }
        public static Vector3 One { get { return new Vector3(1f, 1f, 1f); } }

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
        public Vector3(float value) { X = value; Y = value; Z = value; }

        public float Length() { return (float)Math.Sqrt(X * X + Y * Y + Z * Z); }
        public float LengthSquared() { return X * X + Y * Y + Z * Z; }
        public void Normalize()
        {
            float n = 1f / (float)Math.Sqrt(X * X + Y * Y + Z * Z);
            X *= n; Y *= n; Z *= n;
        }

        public static float Dot(Vector3 a, Vector3 b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }

        /// <summary>v * m, as a row vector with w = 1.</summary>
        public static Vector3 Transform(Vector3 v, Matrix m)
        {
            return new Vector3(
                v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41,
                v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42,
                v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43);
        }

        public static Vector3 operator -(Vector3 v) { return new Vector3(-v.X, -v.Y, -v.Z); }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3 operator *(Vector3 a, Vector3 b) { return new Vector3(a.X * b.X, a.Y * b.Y, a.Z * b.Z); }
        public static Vector3 operator *(Vector3 v, float s) { return new Vector3(v.X * s, v.Y * s, v.Z * s); }
        public static Vector3 operator *(float s, Vector3 v) { return new Vector3(v.X * s, v.Y * s, v.Z * s); }
        public static Vector3 operator /(Vector3 v, float d) { float n = 1f / d; return new Vector3(v.X * n, v.Y * n, v.Z * n); }
        public static bool operator ==(Vector3 a, Vector3 b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

        public bool Equals(Vector3 other) { return this == other; }
        public override bool Equals(object obj) { return obj is Vector3 && this == (Vector3)obj; }
        public override int GetHashCode() { return X.GetHashCode() + Y.GetHashCode() + Z.GetHashCode(); }
        public override string ToString()
        {
            CultureInfo c = CultureInfo.CurrentCulture;
            return string.Format(c, "{{X:{0} Y:{1} Z:{2}}}", X.ToString(c), Y.ToString(c), Z.ToString(c));
        }
    }

    [Serializable]
    public struct Vector4 : IEquatable<Vector4>
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public static Vector4 Zero { get { return new Vector4(); } }
        public static Vector4 One { get { return new Vector4(1f, 1f, 1f, 1f); } }

        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
        public Vector4(Vector3 value, float w) { X = value.X; Y = value.Y; Z = value.Z; W = w; }

        public float Length() { return (float)Math.Sqrt(X * X + Y * Y + Z * Z + W * W); }
        public void Normalize()
        {
            float n = 1f / (float)Math.Sqrt(X * X + Y * Y + Z * Z + W * W);
            X *= n; Y *= n; Z *= n; W *= n;
        }

        public static Vector4 operator +(Vector4 a, Vector4 b) { return new Vector4(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W); }
        public static Vector4 operator -(Vector4 a, Vector4 b) { return new Vector4(a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.W - b.W); }
        public static Vector4 operator *(Vector4 a, Vector4 b) { return new Vector4(a.X * b.X, a.Y * b.Y, a.Z * b.Z, a.W * b.W); }
        public static Vector4 operator *(Vector4 v, float s) { return new Vector4(v.X * s, v.Y * s, v.Z * s, v.W * s); }
        public static Vector4 operator /(Vector4 v, float d) { float n = 1f / d; return new Vector4(v.X * n, v.Y * n, v.Z * n, v.W * n); }
        public static bool operator ==(Vector4 a, Vector4 b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W; }
        public static bool operator !=(Vector4 a, Vector4 b) { return !(a == b); }

        public bool Equals(Vector4 other) { return this == other; }
        public override bool Equals(object obj) { return obj is Vector4 && this == (Vector4)obj; }
        public override int GetHashCode() { return X.GetHashCode() + Y.GetHashCode() + Z.GetHashCode() + W.GetHashCode(); }
        public override string ToString()
        {
            CultureInfo c = CultureInfo.CurrentCulture;
            return string.Format(c, "{{X:{0} Y:{1} Z:{2} W:{3}}}", X.ToString(c), Y.ToString(c), Z.ToString(c), W.ToString(c));
        }
    }

    /// <summary>Row-major 4x4 matrix for row vectors, laid out as System.Numerics.Matrix4x4.</summary>
    [Serializable]
    public struct Matrix : IEquatable<Matrix>
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        static Matrix FromN(N.Matrix4x4 m) { return Unsafe.As<N.Matrix4x4, Matrix>(ref m); }
        static N.Matrix4x4 N4(Matrix m) { return Unsafe.As<Matrix, N.Matrix4x4>(ref m); }
        static N.Vector3 N3(Vector3 v) { return new N.Vector3(v.X, v.Y, v.Z); }

        public static Matrix Identity { get { return FromN(N.Matrix4x4.Identity); } }

        public static Matrix CreateRotationX(float radians) { return FromN(N.Matrix4x4.CreateRotationX(radians)); }
        public static Matrix CreateRotationY(float radians) { return FromN(N.Matrix4x4.CreateRotationY(radians)); }
        public static Matrix CreateRotationZ(float radians) { return FromN(N.Matrix4x4.CreateRotationZ(radians)); }
        public static Matrix CreateScale(Vector3 scales) { return FromN(N.Matrix4x4.CreateScale(N3(scales))); }
        public static Matrix CreateTranslation(Vector3 position) { return FromN(N.Matrix4x4.CreateTranslation(N3(position))); }

        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            return FromN(N.Matrix4x4.CreateLookAt(N3(cameraPosition), N3(cameraTarget), N3(cameraUpVector)));
        }

        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
        {
            return FromN(N.Matrix4x4.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlaneDistance, farPlaneDistance));
        }

        /// <summary>As XNA, a singular matrix gives no error (here: all NaN).</summary>
        public static Matrix Invert(Matrix matrix)
        {
            N.Matrix4x4 r;
            N.Matrix4x4.Invert(N4(matrix), out r);
            return FromN(r);
        }

        public static Matrix operator *(Matrix a, Matrix b) { return FromN(N4(a) * N4(b)); }
        public static bool operator ==(Matrix a, Matrix b) { return N4(a) == N4(b); }
        public static bool operator !=(Matrix a, Matrix b) { return !(a == b); }

        public bool Equals(Matrix other) { return this == other; }
        public override bool Equals(object obj) { return obj is Matrix && this == (Matrix)obj; }
        public override int GetHashCode()
        {
            return M11.GetHashCode() + M12.GetHashCode() + M13.GetHashCode() + M14.GetHashCode()
                 + M21.GetHashCode() + M22.GetHashCode() + M23.GetHashCode() + M24.GetHashCode()
                 + M31.GetHashCode() + M32.GetHashCode() + M33.GetHashCode() + M34.GetHashCode()
                 + M41.GetHashCode() + M42.GetHashCode() + M43.GetHashCode() + M44.GetHashCode();
        }
        public override string ToString()
        {
            CultureInfo c = CultureInfo.CurrentCulture;
            return "{ "
                + string.Format(c, "{{M11:{0} M12:{1} M13:{2} M14:{3}}} ", M11.ToString(c), M12.ToString(c), M13.ToString(c), M14.ToString(c))
                + string.Format(c, "{{M21:{0} M22:{1} M23:{2} M24:{3}}} ", M21.ToString(c), M22.ToString(c), M23.ToString(c), M24.ToString(c))
                + string.Format(c, "{{M31:{0} M32:{1} M33:{2} M34:{3}}} ", M31.ToString(c), M32.ToString(c), M33.ToString(c), M34.ToString(c))
                + string.Format(c, "{{M41:{0} M42:{1} M43:{2} M44:{3}}} ", M41.ToString(c), M42.ToString(c), M43.ToString(c), M44.ToString(c))
                + "}";
        }
    }

    [Serializable]
    public struct Rectangle : IEquatable<Rectangle>
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }

        public static bool operator ==(Rectangle a, Rectangle b)
        {
            return a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
        }
        public static bool operator !=(Rectangle a, Rectangle b) { return !(a == b); }

        public bool Equals(Rectangle other) { return this == other; }
        public override bool Equals(object obj) { return obj is Rectangle && this == (Rectangle)obj; }
        public override int GetHashCode() { return X.GetHashCode() + Y.GetHashCode() + Width.GetHashCode() + Height.GetHashCode(); }
        public override string ToString()
        {
            CultureInfo c = CultureInfo.CurrentCulture;
            return string.Format(c, "{{X:{0} Y:{1} Width:{2} Height:{3}}}", X, Y, Width, Height);
        }
    }

    [Serializable]
    public struct BoundingBox : IEquatable<BoundingBox>
    {
        public Vector3 Min;
        public Vector3 Max;

        public static bool operator ==(BoundingBox a, BoundingBox b) { return a.Min == b.Min && a.Max == b.Max; }
        public static bool operator !=(BoundingBox a, BoundingBox b) { return !(a == b); }

        public bool Equals(BoundingBox other) { return this == other; }
        public override bool Equals(object obj) { return obj is BoundingBox && this == (BoundingBox)obj; }
        public override int GetHashCode() { return Min.GetHashCode() + Max.GetHashCode(); }
        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{{Min:{0} Max:{1}}}", Min, Max);
        }
    }
}

namespace Microsoft.Xna.Framework.Graphics.PackedVector
{
    /// <summary>XNA's packed-vector interface; the game only imports this namespace.</summary>
    public interface IPackedVector
    {
    }
}

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>XNA 3.1's Color: one packed A8R8G8B8 value (4 bytes, so vertex structs keep their size).</summary>
    [Serializable]
    public struct Color : IEquatable<Color>
    {
        uint packedValue;

        public byte R { get { return (byte)(packedValue >> 16); } }
        public byte G { get { return (byte)(packedValue >> 8); } }
        public byte B { get { return (byte)packedValue; } }
        public byte A { get { return (byte)(packedValue >> 24); } }

        public static Color White { get { return new Color(255, 255, 255, 255); } }
        public static Color Black { get { return new Color(0, 0, 0, 255); } }
        public static Color Blue { get { return new Color(0, 0, 255, 255); } }

        public Color(byte r, byte g, byte b, byte a) { packedValue = ((uint)a << 24) | ((uint)r << 16) | ((uint)g << 8) | b; }
        public Color(float r, float g, float b, float a) : this(Unit(r), Unit(g), Unit(b), Unit(a)) { }
        /// <summary>Each component is clamped to 0..1 and scaled to a byte.</summary>
        public Color(Vector4 vector) : this(vector.X, vector.Y, vector.Z, vector.W) { }

        // XNA's packing: clamp to 0..255 after scaling, round half to even, NaN gives 0.
        static byte Unit(float v)
        {
            v *= 255f;
            if (float.IsNaN(v)) return 0;
            if (v < 0f) return 0;
            if (v > 255f) return 255;
            return (byte)Math.Round((double)v);
        }

        public static bool operator ==(Color a, Color b) { return a.packedValue == b.packedValue; }
        public static bool operator !=(Color a, Color b) { return a.packedValue != b.packedValue; }

        public bool Equals(Color other) { return packedValue == other.packedValue; }
        public override bool Equals(object obj) { return obj is Color && Equals((Color)obj); }
        public override int GetHashCode() { return packedValue.GetHashCode(); }
        public override string ToString()
        {
            return string.Format(CultureInfo.CurrentCulture, "{{R:{0} G:{1} B:{2} A:{3}}}", R, G, B, A);
        }
    }
}
