/*
 * Pairs a world position with a screen position and a scale value.
 */
using Microsoft.Xna.Framework;

namespace RainbowDriver
{
    public struct Point
    {
        public Vector3 world;
        public Vector2 screen;
        public float scale;
    }
}
