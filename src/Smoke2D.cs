/*
 * Pooled screen-space puff that drifts by its velocity, spins slowly, and shrinks linearly to
 * nothing over its lifetime. It deactivates early if it leaves the screen. Reset must be called on
 * each reuse to set position, size and lifetime; callers set velocity afterwards.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace RainbowDriver
{
    class Smoke2D : Component, Poolable
    {
        float life;
        float startLife;
        float startScale;
        Color startColor;
        public Vector2 velocity;

        public void Initialize()
        {
            active = true;
            transform.render = true;
        }

        public void Reset(Vector2 position, float scale, float lifetime)
        {
            transform.render = true;
            float c = Rand.Float() * 0.5f + 0.5f;
            startColor = new Color(c, c, c, c);
            // Starting size is twice the requested scale.
            startScale = scale * 2f;
            startLife = life = lifetime;
            entity.transform.position.screen = position;
            // Velocity is cleared here, so it has to be set after Reset.
            velocity = Vector2.Zero;
            // Adds a random rotation offset so puffs do not all look alike.
            entity.transform.rotation += Rand.Float() * 125f;
        }

        public override void Update(float dt)
        {
            if (Engine.Camera.ScreenClip(entity.transform.position.screen))
                Kill();
            
            life -= dt;
            entity.transform.position.screen += velocity * dt;
            // Linear shrink: at half the remaining life the puff is half its starting size.
            entity.transform.localScale = startScale * (life / startLife);
            entity.transform.rotation += dt;

            if (life <= 0)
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
