using System;
using System.Windows;

namespace OpenSesameApp
{
    public static class MathUtils
    {
        public static T clamp<T>(T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0)
            {
                return min;
            }
            if (value.CompareTo(max) > 0)
            {
                return max;
            }
            return value;
        }

        /// <summary>
        /// ratio * a + (1 - ratio) * b
        /// </summary>
        public static Point averageTwoPoints(Point a, Point b, double ratio)
        {
            return new Point(ratio * a.X + (1 - ratio) * b.X, ratio * a.Y + (1 - ratio) * b.Y);
        }
    }
}
