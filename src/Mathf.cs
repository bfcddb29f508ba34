/*
 * Single-precision π, avoiding repeated casts of System.Math.PI.
 */
using Microsoft.Xna.Framework;

namespace RainbowDriver
{
    class Mathf
    {
        public static float PI = (float)System.Math.PI;
    }
}
