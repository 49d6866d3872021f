// Stand-in for the Unity engine (UnityEngine.dll): its math types, with Unity's conventions,
// the arithmetic handed on to System.Numerics. It is not Unity.
using Numerics = System.Numerics;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);

        public static Vector3 one => new Vector3(1, 1, 1);

        public Vector3 normalized
        {
            get
            {
                var length = ToNumerics().Length();
                return length > 1e-5f ? FromNumerics(ToNumerics() / length) : zero;
            }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => FromNumerics(a.ToNumerics() + b.ToNumerics());

        public static Vector3 operator -(Vector3 a, Vector3 b) => FromNumerics(a.ToNumerics() - b.ToNumerics());

        // Unity compares within a small tolerance.
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).ToNumerics().LengthSquared() < 1e-10f;

        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        public override bool Equals(object other) => other is Vector3 v && this == v;

        public override int GetHashCode() => ToNumerics().GetHashCode();

        internal Numerics.Vector3 ToNumerics() => new Numerics.Vector3(x, y, z);

        internal static Vector3 FromNumerics(Numerics.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
    }

    public struct Vector4
    {
        public float x, y, z, w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static implicit operator Vector3(Vector4 v) => new Vector3(v.x, v.y, v.z);
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        // Rotates z degrees about z, then x about x, then y about y, as Unity does.
        public static Quaternion Euler(float x, float y, float z)
            => FromNumerics(Numerics.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad));

        /// <summary>
        /// Divides the conjugate by the squared length, so a quaternion of any length gets its true
        /// inverse; Unity returns the plain conjugate, which agrees only for unit-length
        /// quaternions.
        /// </summary>
        public static Quaternion Inverse(Quaternion q) => FromNumerics(Numerics.Quaternion.Inverse(q.ToNumerics()));

        public static Quaternion operator *(Quaternion a, Quaternion b) => FromNumerics(a.ToNumerics() * b.ToNumerics());

        public static bool operator ==(Quaternion a, Quaternion b) => Numerics.Quaternion.Dot(a.ToNumerics(), b.ToNumerics()) > 1 - 1e-6f;

        public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);

        public override bool Equals(object other) => other is Quaternion q && this == q;

        public override int GetHashCode() => ToNumerics().GetHashCode();

        internal Numerics.Quaternion ToNumerics() => new Numerics.Quaternion(x, y, z, w);

        internal static Quaternion FromNumerics(Numerics.Quaternion q) => new Quaternion(q.X, q.Y, q.Z, q.W);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color32(Color c) => new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));

        private static byte ToByte(float value) => (byte)System.MathF.Round(System.Math.Clamp(value, 0, 1) * 255);
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    // Unity's column-vector convention: m03 is the x translation. System.Numerics keeps the transpose.
    public struct Matrix4x4
    {
        public float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;

        public static Matrix4x4 identity => FromNumerics(Numerics.Matrix4x4.Identity);

        public float this[int row, int column]
        {
            get
            {
                var n = ToNumerics();
                return n[column, row];
            }
        }

        public Matrix4x4 inverse
        {
            get
            {
                Numerics.Matrix4x4.Invert(ToNumerics(), out var result);
                return FromNumerics(result);
            }
        }

        public Matrix4x4 transpose => FromNumerics(Numerics.Matrix4x4.Transpose(ToNumerics()));

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => FromNumerics(b.ToNumerics() * a.ToNumerics());

        public Vector3 MultiplyPoint(Vector3 point)
        {
            var v = Numerics.Vector4.Transform(new Numerics.Vector4(point.ToNumerics(), 1), ToNumerics());
            return new Vector3(v.X / v.W, v.Y / v.W, v.Z / v.W);
        }

        public Vector3 MultiplyVector(Vector3 vector) => Vector3.FromNumerics(Numerics.Vector3.TransformNormal(vector.ToNumerics(), ToNumerics()));

        public static Matrix4x4 Translate(Vector3 vector) => FromNumerics(Numerics.Matrix4x4.CreateTranslation(vector.ToNumerics()));

        public static Matrix4x4 TRS(Vector3 position, Quaternion rotation, Vector3 scale)
            => FromNumerics(Numerics.Matrix4x4.CreateScale(scale.ToNumerics()) * Numerics.Matrix4x4.CreateFromQuaternion(rotation.ToNumerics()) * Numerics.Matrix4x4.CreateTranslation(position.ToNumerics()));

        internal Numerics.Matrix4x4 ToNumerics()
            => new Numerics.Matrix4x4(m00, m10, m20, m30, m01, m11, m21, m31, m02, m12, m22, m32, m03, m13, m23, m33);

        internal static Matrix4x4 FromNumerics(Numerics.Matrix4x4 n) => new Matrix4x4
        {
            m00 = n.M11, m10 = n.M12, m20 = n.M13, m30 = n.M14,
            m01 = n.M21, m11 = n.M22, m21 = n.M23, m31 = n.M24,
            m02 = n.M31, m12 = n.M32, m22 = n.M33, m32 = n.M34,
            m03 = n.M41, m13 = n.M42, m23 = n.M43, m33 = n.M44,
        };
    }

    public struct Bounds
    {
        public Vector3 center, size;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public bool Intersects(Bounds other)
        {
            var below = Numerics.Vector3.Max(min - other.max, other.min - max);
            return below.X <= 0 && below.Y <= 0 && below.Z <= 0;
        }

        private Numerics.Vector3 min => center.ToNumerics() - size.ToNumerics() / 2;

        private Numerics.Vector3 max => center.ToNumerics() + size.ToNumerics() / 2;

        internal static Bounds FromPoints(System.Collections.Generic.IEnumerable<Numerics.Vector3> points)
        {
            Numerics.Vector3 min = new Numerics.Vector3(float.MaxValue), max = new Numerics.Vector3(float.MinValue);
            foreach (var point in points)
            {
                min = Numerics.Vector3.Min(min, point);
                max = Numerics.Vector3.Max(max, point);
            }
            return new Bounds(Vector3.FromNumerics((min + max) / 2), Vector3.FromNumerics(max - min));
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public static class Mathf
    {
        public const float Deg2Rad = System.MathF.PI / 180;

        public static float Max(float a, float b) => System.MathF.Max(a, b);
    }
}
