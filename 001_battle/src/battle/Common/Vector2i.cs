/*
 * An integer 2D value type with a dot product and component-wise +, -, scalar * and scalar /.
 */
namespace battle.Common
{
    public struct Vector2i
    {
        public int x;
        public int y;
        
        public Vector2i(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Returns Dot product of vectors.
        /// </summary>
        public static int Dot(Vector2i a, Vector2i b)
        {
            return a.x * b.x + a.y * b.y;
        }

        public static Vector2i operator +(Vector2i a, Vector2i b)
        {
            Vector2i result;
            result.x = a.x + b.x;            
            result.y = a.y + b.y;
            return result;
        }
                


        public static Vector2i operator -(Vector2i a, Vector2i b)
        {
            Vector2i result;
            result.x = a.x - b.x;
            result.y = a.y - b.y;
            return result;
        }

        public static Vector2i operator *(Vector2i a, int b)
        {
            Vector2i result;
            result.x = a.x * b;
            result.y = a.y * b;
            return result;
        }
        

        /// <summary>
        /// Integer division truncates toward zero in each component: (-3,5) / 2 gives (-1,2). A
        /// divisor of 0 throws a DivideByZeroException.
        /// </summary>
        public static Vector2i operator /(Vector2i a, int b)
        {
            Vector2i result;
            result.x = a.x / b;
            result.y = a.y / b;
            return result;
        }
    }
}
