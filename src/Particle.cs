/*
 * Pooled streak that moves forward through world space at 150 units per second, points radially
 * away from the screen centre, and deactivates once the camera's ViewClip test reports it.
 */
using System;
using Microsoft.Xna.Framework;

namespace RainbowDriver
{
    class Particle : Component, Poolable
    {
        public float scale;

        public void Initialize()
        {
            active = true;
            transform.render = true;
            // Nearly transparent white, alpha 0.02.
            transform.color = new Color(1.0f, 1.0f, 1f, 0.02f);
        }

        public override void Update(float dt)
        {
            transform.localScale = scale * 0.6f;
            transform.position.world += Vector3.Forward * 150f * dt;
            // Angle of the vector from screen centre to the streak, so it lines up with its
            // outward motion.
            transform.rotation = (float)Math.Atan2(transform.position.screen.Y - Engine.HeightBy2, transform.position.screen.X - Engine.WidthBy2);
            if(Engine.Camera.ViewClip(transform.position.world))
                Kill();
            base.Update(dt);
        }

        public void Kill()
        {
            active = false;
            transform.render = false;
        }

        public bool IsActive()
        {
            return active;
        }
    }
}
