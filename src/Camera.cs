/*
 * Maps between world positions and screen pixels with a perspective camera whose depth factor
 * comes from the field of view. Project fills a Point's scale and screen coordinates from its
 * world coordinates. The Unproject overloads invert that mapping, either from a given world depth
 * or from a scale already stored on the Point. The clip tests compare Z against the camera and its
 * draw distance, or a screen point against the window bounds. The constructor stores itself in the
 * static instance field, so the most recently built camera is the one held there.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace RainbowDriver
{
    class Camera
    {
        public static Camera instance;
        public float Depth;
        public int DrawDistance;
        public float FOV;
        public Vector3 Position;

        public Camera()
        {
            instance = this;
            DrawDistance = 300;
            SetFOV(75f);
        }

        public void SetFOV(float fov)
        {
            FOV = fov;
            // Depth is the cotangent of half the FOV in degrees. At 75 degrees the half angle is
            // 37.5 and Depth is about 1.30.
            Depth = (float)(1d / Math.Tan(FOV / 2f * Math.PI / 180.0));
        }

        public void Unproject(ref Point p, float z)
        {
            p.world.Z = z;
            // Scale shrinks with distance. With Depth 1.30 and the point 13 units ahead, scale is
            // 0.1.
            p.scale = Depth / (z - Position.Z);

            p.world.Z = Position.Z + Depth / p.scale;
            // The screen offset from the centre is normalised by half the width or height, then
            // divided by scale. Screen Y grows downward, so it is negated.
            p.world.X = Position.X + (p.screen.X - Engine.Width / 2f) / (p.scale * (Engine.Width / 2f));
            p.world.Y = Position.Y + (-p.screen.Y + Engine.Height / 2f) / (p.scale * (Engine.Height / 2f));
        }

        public void Unproject(ref Point p)
        {
            p.world.Z = Position.Z + Depth / p.scale;
            p.world.X = Position.X + (p.screen.X - Engine.Width / 2f) / (p.scale * (Engine.Width / 2f));
            p.world.Y = Position.Y + (-p.screen.Y + Engine.Height / 2f) / (p.scale * (Engine.Height / 2f));
        }

        public void Project(ref Point p)
        {
            p.scale = Depth / (p.world.Z - Position.Z);
            // Results are rounded to whole pixels.
            p.screen.X = (float)Math.Round(Engine.Width / 2f + p.scale * (p.world.X - Position.X) * Engine.Width / 2f);
            p.screen.Y = (float)Math.Round(Engine.Height / 2f - p.scale * (p.world.Y - Position.Y) * Engine.Height / 2f);
        }
        public bool ViewClip(Vector3 worldPos)
        {
            // True when the point is behind the camera or beyond DrawDistance, which is 300 by
            // default.
            return worldPos.Z < Position.Z || worldPos.Z > Position.Z + DrawDistance;
        }

        public bool Behind(Vector3 worldPos)
        {
            return worldPos.Z < Position.Z;
        }
        public bool Horizon(Vector3 worldPos)
        {
            return worldPos.Z > Position.Z + DrawDistance;
        }

        /// <summary>
        /// The edges themselves count as on screen. Only coordinates strictly outside 0..Width and
        /// 0..Height clip.
        /// </summary>
        public bool ScreenClip(Vector2 screenPos)
        {
            if( screenPos.X < 0 || screenPos.Y < 0 ) return true;
            else if( screenPos.X > Engine.Width || screenPos.Y > Engine.Height ) return true;
            else return false;
        }
    }
}
