/*
 * Animates a pooled debris particle whose position is kept as an offset from the camera rather
 * than fixed in the world. Reset seeds that offset, a grey tint and a random velocity. Update
 * subtracts velocity from the offset each frame. After a random delay, velocity also grows along
 * -Vector3.Forward, which shrinks the offset's Z and carries the particle back past the camera,
 * where it is retired.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace RainbowDriver
{
    class Debris : Component, Poolable
    {
        Vector3 delta;
        Vector3 randomDelta;
        Vector3 velocity;
        float timer;

        public void Initialize()
        {
            active = true;
            transform.render = true;
        }
        public void Reset(Vector3 position, Vector3 vel, float scale)
        {
            transform.render = true;
            float bonus = Rand.Float() * 0.5f + 0.5f;

            entity.transform.localScale = scale;
            entity.transform.position.world = position;
            // The offset is taken relative to the camera at spawn time and applied to the camera's
            // current position in Update.
            delta = position - Engine.Camera.Position;
            randomDelta = Vector3.Up + new Vector3(5 * (Rand.Float() - 0.5f), 5 * (Rand.Float() - 0.5f), -10f);

            float c = 0.25f + Rand.Float(0.5f);
            transform.color = new Color(c, c, c, 1f);

            // Sideways speed grows with the spawn offset from the camera, scaled by a random
            // factor, plus a random spread and some push along Forward.
            velocity = new Vector3(delta.X, delta.Y, 0f) * Rand.Float() + 0.7f*Rand.OnUnitSphere() + Vector3.Forward * Rand.Float();
            // A negative start delays the pull past 0.5 by a random extra time, so pieces in one
            // burst do not all turn at once.
            timer = -Rand.Float() * 0.5f;
        }
        public override void Update(float dt)
        {

            if( Engine.Camera.Behind(entity.transform.position.world) ) Kill();

            timer += dt;
            // A new random rotation each frame makes the piece jitter rather than spin smoothly.
            entity.transform.rotation = Rand.Float() * 360f;

            if( timer > 0.5f ) velocity += -Vector3.Forward * 120f * dt;

            // Position is rebuilt from the current camera position each frame. Because delta
            // changes afterwards, this frame's movement shows up in the next frame.
            entity.transform.position.world = Engine.Camera.Position + delta;
            delta -= velocity * dt;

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
