namespace battle.Common
{
    /// <summary>
    /// Value type with float components, copied on assignment.
    /// </summary>
    public struct Vector3f
    {
        public float x;
        public float y;
        public float z;

        public Vector3f(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>
        /// Returns Dot product of vectors.
        /// </summary>
        public static float Dot(Vector3f a, Vector3f b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }

        /// <summary>
        /// Dot product with itself: (3, 0, 4) gives 25.
        /// </summary>
        public float MagnitudeSquared()
        {
            return Dot(this, this);
        }

        /// <summary>
        /// Point on the line from a to b at t, with t clamped to 0..1: 0.5 gives the midpoint and
        /// any t past 1 gives b.
        /// </summary>
        public static Vector3f Lerp(Vector3f a, Vector3f b, float t)
        {
            return a + (b - a) * System.Math.Max(0f, System.Math.Min(1f, t));
        }

        public UnityEngine.Vector3 ToVector3()
        {
            return new UnityEngine.Vector3(x, y, z);
        }

        public static Vector3f operator +(Vector3f a, Vector3f b)
        {
            Vector3f result;
            result.x = a.x + b.x;
            result.y = a.y + b.y;
            result.z = a.z + b.z;
            return result;
        }

        public static Vector3f operator -(Vector3f a, Vector3f b)
        {
            Vector3f result;
            result.x = a.x - b.x;
            result.y = a.y - b.y;
            result.z = a.z - b.z;
            return result;
        }

        public static Vector3f operator *(Vector3f a, float b)
        {
            Vector3f result;
            result.x = a.x * b;
            result.y = a.y * b;
            result.z = a.z * b;
            return result;
        }


        public static Vector3f operator /(Vector3f a, float b)
        {
            Vector3f result;
            // Float division by 0 does not throw. Nonzero components become +Infinity or
            // -Infinity, and zero components become NaN.
            result.x = a.x / b;
            result.y = a.y / b;
            result.z = a.z / b;
            return result;
        }
    }
}
