// Stand-in for Unity (UnityEngine.Quaternion): rotations as Unity computes them; Euler angles in
// Unity's order (z first, then x, then y), eulerAngles back in [0, 360), approximate ==.
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Quaternion : IEquatable<Quaternion>
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        public static Quaternion Euler(float x, float y, float z)
        {
            float aHalf = Mathf.Deg2Rad * 0.5f;
            float aSinX = (float)Math.Sin(x * aHalf), aCosX = (float)Math.Cos(x * aHalf);
            float aSinY = (float)Math.Sin(y * aHalf), aCosY = (float)Math.Cos(y * aHalf);
            float aSinZ = (float)Math.Sin(z * aHalf), aCosZ = (float)Math.Cos(z * aHalf);
            Quaternion aX = new Quaternion(aSinX, 0f, 0f, aCosX);
            Quaternion aY = new Quaternion(0f, aSinY, 0f, aCosY);
            Quaternion aZ = new Quaternion(0f, 0f, aSinZ, aCosZ);
            return aY * aX * aZ;
        }

        public static Quaternion Euler(Vector3 euler) { return Euler(euler.x, euler.y, euler.z); }

        public Vector3 eulerAngles
        {
            get
            {
                // rotation matrix elements of R = Ry * Rx * Rz
                float m00 = 1f - 2f * (y * y + z * z);
                float m02 = 2f * (x * z + w * y);
                float m10 = 2f * (x * y + w * z);
                float m11 = 1f - 2f * (x * x + z * z);
                float m12 = 2f * (y * z - w * x);
                float m20 = 2f * (x * z - w * y);
                float m22 = 1f - 2f * (x * x + y * y);
                float aSinX = Mathf.Clamp(-m12, -1f, 1f);
                float anX = (float)Math.Asin(aSinX);
                float anY, aZ;
                if (Math.Abs(aSinX) < 0.99999f)
                {
                    anY = (float)Math.Atan2(m02, m22);
                    aZ = (float)Math.Atan2(m10, m11);
                }
                else
                {
                    anX = aSinX > 0f ? Mathf.PI / 2f : -Mathf.PI / 2f;
                    anY = (float)Math.Atan2(-m20, m00);
                    aZ = 0f;
                }
                return new Vector3(WrapDegrees(anX * Mathf.Rad2Deg), WrapDegrees(anY * Mathf.Rad2Deg), WrapDegrees(aZ * Mathf.Rad2Deg));
            }
            set { this = Euler(value); }
        }

        private static float WrapDegrees(float theAngle)
        {
            float aResult = theAngle % 360f;
            if (aResult < 0f) aResult += 360f;
            return aResult >= 360f ? 0f : aResult;
        }

        public static float Dot(Quaternion a, Quaternion b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }

        public static Quaternion Normalize(Quaternion q)
        {
            float aLength = (float)Math.Sqrt(Dot(q, q));
            if (aLength < Mathf.Epsilon) return identity;
            return new Quaternion(q.x / aLength, q.y / aLength, q.z / aLength, q.w / aLength);
        }

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp01(t);
            float aSign = Dot(a, b) < 0f ? -1f : 1f;
            return Normalize(new Quaternion(a.x + (aSign * b.x - a.x) * t, a.y + (aSign * b.y - a.y) * t,
                a.z + (aSign * b.z - a.z) * t, a.w + (aSign * b.w - a.w) * t));
        }

        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            Vector3 aFrom = fromDirection.normalized;
            Vector3 aTo = toDirection.normalized;
            float aDot = Vector3.Dot(aFrom, aTo);
            if (aDot < -0.999999f)
            {
                // opposite: turn half round any axis perpendicular to aFrom
                Vector3 anAxis = Vector3.Cross(Vector3.right, aFrom);
                if (anAxis.sqrMagnitude < 1E-06f) anAxis = Vector3.Cross(Vector3.up, aFrom);
                anAxis.Normalize();
                return new Quaternion(anAxis.x, anAxis.y, anAxis.z, 0f);
            }
            Vector3 aCross = Vector3.Cross(aFrom, aTo);
            return Normalize(new Quaternion(aCross.x, aCross.y, aCross.z, 1f + aDot));
        }

        public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
        {
            return new Quaternion(
                lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
                lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
                lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
                lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
        }

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            float x2 = rotation.x * 2f, y2 = rotation.y * 2f, z2 = rotation.z * 2f;
            float xx = rotation.x * x2, yy = rotation.y * y2, zz = rotation.z * z2;
            float xy = rotation.x * y2, xz = rotation.x * z2, yz = rotation.y * z2;
            float wx = rotation.w * x2, wy = rotation.w * y2, wz = rotation.w * z2;
            return new Vector3(
                (1f - (yy + zz)) * point.x + (xy - wz) * point.y + (xz + wy) * point.z,
                (xy + wz) * point.x + (1f - (xx + zz)) * point.y + (yz - wx) * point.z,
                (xz - wy) * point.x + (yz + wx) * point.y + (1f - (xx + yy)) * point.z);
        }

        public static bool operator ==(Quaternion lhs, Quaternion rhs) { return Dot(lhs, rhs) > 0.999999f; }
        public static bool operator !=(Quaternion lhs, Quaternion rhs) { return !(lhs == rhs); }

        public bool Equals(Quaternion other) { return x == other.x && y == other.y && z == other.z && w == other.w; }
        public override bool Equals(object other) { return other is Quaternion && Equals((Quaternion)other); }
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1); }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w);
        }
    }
}
