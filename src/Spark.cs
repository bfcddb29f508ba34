/*
 * Pooled screen-space streak that points along its direction, shrinks to zero and then
 * deactivates. Reset sets its position, heading and size, and gives it a lifetime of 0.01 s plus a
 * random part scaled by 0.2.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace RainbowDriver
{
    class Spark : Component, Poolable
    {
        Vector2 direction;
        float scale;
        float timer;
        float timerMax;
        Vector2 startPos;

        public void Initialize()
        {
            active = true;
            transform.render = true;
        }

        public void Reset(Vector2 position, Vector2 dir, float defaultScale)
        {
            transform.render = true;
            // Rotates the sprite to face its direction of travel.
            entity.transform.rotation = (float)Math.Atan2(dir.Y, dir.X);
            direction = dir;
            scale = 10.0f * defaultScale;
            startPos = entity.transform.position.screen = position;
            timerMax = timer = 0.01f + Rand.Float() * 0.2f;
        }

        public override void Update(float dt)
        {
            timer -= dt;
            if (timer < 0)
                Kill();
            // Size falls linearly with the remaining fraction of the lifetime.
            transform.localScale = scale * (timer / timerMax);
            // Speed is divided by the lifetime, so total travel is about 0.5 × texture width ×
            // scale × |dir| however long the spark lives; short sparks move faster.
            transform.position.screen += direction * dt * 0.5f * transform.texture2D.Width * scale / timerMax;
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
