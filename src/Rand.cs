/*
 * Static random helpers built on Engine.Random, so Engine.Start must run before any of them.
 */
using Microsoft.Xna.Framework;
using System;

namespace RainbowDriver
{
    class Rand
    {
        public static int Int()
        {
            return Engine.Random.Next();
        }

        public static int Int(int i)
        {
            return Engine.Random.Next(i);
        }

        public static float Float()
        {
            // Returns thousandths from 0 to 0.999, never reaching 1.
            return (Engine.Random.Next(1000) % 1000) / 1000f;
        }

        public static float Float(float f)
        {
            return f * ((Engine.Random.Next(1000) % 1000) / 1000f);
        }

        public static Vector3 OnUnitSphere()
        {
            Vector3 v = new Vector3(Float() - 0.5f, Float() - 0.5f, Float() - 0.5f);
            v.Normalize();
            return v;
        }
    }
}
