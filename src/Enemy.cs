/*
 * Enemy moves in world space until the camera comes within 25 units in front of it, then switches
 * to the screen layer and follows a drifting screen anchor, firing bullets and reacting to hits.
 * Update and the collision handler share the anchor, a push vector and a timer. The timer counts
 * seconds since the last shot and must be positive for hits to register. Initialize returns a
 * pooled instance to a world-layer, one-hit, straight-firing state with its 2D collider off.
 */
using System;
using Microsoft.Xna.Framework;

namespace RainbowDriver
{
    class Enemy : Component, Poolable
    {
        public int hp;
        public bool shootStraight;
        public bool dodges;

        public float xSpeed;
        public float ySpeed;
        public float fireRate;
        /// <summary>
        /// True once the enemy has been pinned in front of the camera and moved to the screen
        /// layer.
        /// </summary>
        bool hooked;
        /// <summary>
        /// Screen-space point the enemy eases toward; it drifts by xSpeed and ySpeed and wraps
        /// across the screen width.
        /// </summary>
        Vector2 hookpoint;
        /// <summary>
        /// Separation from the last enemy touched; applied once by the next Update and then
        /// cleared.
        /// </summary>
        Vector2 pushVector;
        float timer;

        public Enemy()
        {
        }

        public override void Collission2D(Collider2D e)
        {
            // A player bullet costs one hit point, throws the enemy 50 units toward negative
            // screen Y and spins it; timer > 0 holds only after hooking.
            if (e.entity.tag == Tag.PlayerBullet && timer > 0)
            {
                for (int i = 0; i < 15; i++)
                {
                    // The horizontal part is offset by -0.5 before normalizing, so the 15 sparks
                    // spread to both sides; each starts 50 units out along its direction.
                    Vector2 dir = Vector2.Normalize(new Vector2(-0.5f + Rand.Float(), Rand.Float()));
                    Engine.Level.IssueSpark(transform.position.screen + dir * 50, dir);
                }
                entity.transform.position.screen += -Vector2.UnitY * 50;
                // Spins by 0.4π, positive when the enemy is right of the bullet; Update then eases
                // rotation back toward its lean target.
                entity.transform.rotation += (entity.transform.position.screen.X - e.entity.transform.position.screen.X) > 0 ? (0.4f * Mathf.PI) : -(0.4f * Mathf.PI);
                hp--;
                Engine.ScreenShake(1.0f);
                // With the default hp of 1, a single bullet kills.
                if (hp <= 0)
                    Kill();
                // Dodgers mirror their anchor across the screen, e.g. width 1280 and X 300 gives
                // 980.
                if (dodges)
                    hookpoint.X = Engine.Width - hookpoint.X;
            }
            else if (e.entity.tag == Tag.Throwable && timer > 0)
            {
                // A thrown object kills outright, whatever the remaining hp.
                hp = -1;
                Engine.ScreenShake(1.0f);
                for (int i = 0; i < 15; i++)
                {
                    Vector2 dir = Vector2.Normalize(new Vector2(-0.5f + Rand.Float(), Rand.Float()));
                    Engine.Level.IssueSpark(transform.position.screen + dir * 50, dir);
                }
                Kill();
            }
            else if(e.entity.tag == Tag.Enemy)
            {
                // Only the last contacting enemy in a frame sets the push.
                pushVector = transform.position.screen - e.transform.position.screen;
            }
            base.Collission2D(e);
        }

        public override void Update(float dt)
        {
            if (!hooked)
            {
                // Hooks when the enemy's depth lies within 25 units ahead of the camera, then pins
                // it exactly 25 units ahead.
                if (transform.position.world.Z > Engine.Camera.Position.Z && transform.position.world.Z < Engine.Camera.Position.Z + 25)
                {
                    transform.position.world.Z = Engine.Camera.Position.Z + 25;
                    hooked = true;
                    transform.ChangeLayer(Layer.Screen);
                    // The anchor starts at the current screen position, so the switch causes no
                    // jump.
                    hookpoint = transform.position.screen;
                    collider2D.active = true;
                    // 10 exceeds the default fireRate of 0.5, so the first shot comes on the next
                    // update.
                    timer = 10f;
                }
            }
            else
            {
                timer += dt;
                // A fireRate of zero or less disables firing.
                if (fireRate > 0 && timer > fireRate)
                {
                    // Aimed shots head for the player's symbol at 600 units per second; straight
                    // shots travel along positive screen Y.
                    if (!shootStraight)
                        Engine.Level.IssueBullet(Tag.Bullet, transform.position.screen, 600f * Vector2.Normalize(Engine.Player.GetSymbolPosition() - transform.position.screen), 0.75f);
                    else
                        Engine.Level.IssueBullet(Tag.Bullet, transform.position.screen, 600f * Vector2.UnitY, 0.75f);
                    // Reset to a small positive value rather than zero so the timer > 0 hit checks
                    // stay true.
                    timer = 0.01f;
                }
                hookpoint += Vector2.UnitY * dt * ySpeed;
                hookpoint += Vector2.UnitX * dt * xSpeed;
                // Closes 5·dt of the gap each frame; at 60 frames per second about 8%.
                transform.position.screen += (hookpoint - transform.position.screen) * dt * 5;
                // Lean target is the horizontal gap times π/1000, clamped to ±1 radian; a 200-unit
                // gap gives about 0.63.
                float r = MathHelper.Clamp((hookpoint.X - transform.position.screen.X) * (Mathf.PI / 1000f), -1, 1);
                transform.rotation += (r - transform.rotation) * dt * 10;
                // Wraps the anchor so an enemy leaving one side re-enters from the other.
                if(hookpoint.X  > Engine.Width)
                    hookpoint.X = 0;
                if (hookpoint.X < -1)
                    hookpoint.X = Engine.Width;

                // The push is added after wrapping, so it can leave the anchor past an edge until
                // the next frame.
                hookpoint += pushVector * dt * 5;
                pushVector = Vector2.Zero;
            }
            base.Update(dt);
        }

        public bool IsActive()
        {
            return active;
        }

        /// <summary>
        /// Deactivates, hides and disables collisions; IsActive then reports false.
        /// </summary>
        public void Kill()
        {
            active = false;
            transform.render = false;
            collider2D.active = false;
        }

        public void Initialize()
        {
            hooked = false;
            ySpeed = xSpeed = 0;
            pushVector = Vector2.Zero;
            fireRate = 0.5f;
            dodges = false;
            shootStraight = true;
            hp = 1;
            transform.rotation = 0;
            transform.localScale = 20f;
            transform.ChangeLayer(Layer.World);
            active = true;
            transform.render = true;
            collider2D.active = false;
        }
    }
}
