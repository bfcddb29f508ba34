/*
 * Pooled shadow sprite tied to a parent component; it deactivates when the camera reports it
 * behind, or when the parent is no longer active.
 */
using Microsoft.Xna.Framework;

namespace RainbowDriver
{
    class Shadow : Component, Poolable
    {
        public float defaultScale;
        public Component parent;

        public override void Update(float dt)
        {
            if (Engine.Camera.Behind(transform.position.world))
                Kill();

            // parent must be assigned before the first Update.
            if (!parent.active)
                Kill();

            base.Update(dt);
        }

        public bool IsActive()
        {
            return active;
        }

        public void Kill()
        {
            active = false;
            transform.render = false;
        }

        public void Initialize()
        {
            active = true;
            transform.render = true;
        }
    }
}
