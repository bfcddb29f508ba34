/*
 * Pooled world-space prop that deactivates and hides itself once the camera has moved past it in
 * depth, freeing it for reuse by the pool.
 */
using Microsoft.Xna.Framework;

namespace RainbowDriver
{
    class Scenery : Component, Poolable
    {
        public void Initialize()
        {
            active = true;
            transform.render = true;
        }

        public override void Update(float dt)
        {
            if(entity.transform.position.world.Z < Engine.Camera.Position.Z)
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
