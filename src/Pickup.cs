/*
 * A collectible that rests on the track in world space until the player car touches it. On contact
 * it is pinned to the player, popped off screen, or thrown, and from then on it moves in screen
 * space. Update branches on that mode every frame: gravity for popped, easing toward pinPosition
 * for pinned, a straight flight for thrown. Kill hides the pickup and Initialize returns it to the
 * on-track mode. SetType must run after creation so the colliders match the texture.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace RainbowDriver
{
    /// <summary>
    /// popped, pinned and thrown are all false while the pickup rests on the track; Update checks
    /// them in that order.
    /// </summary>
    class Pickup : Component, Poolable
    {
        PickupType type;
        Vector2 velocity;
        /// <summary>
        /// Screen target that a pinned pickup eases toward; it is public so it can be set from
        /// outside, and Initialize zeroes it.
        /// </summary>
        public Vector2 pinPosition;
        Vector2 pinLiftPosition;
        bool popped;
        bool pinned;
        bool thrown;

        /// <summary>
        /// Each of the six listed types loads its own texture, and any other type keeps the current
        /// one. Both colliders are then sized to the texture's pixel size, so the entity needs
        /// both, as IssuePickup provides.
        /// </summary>
        public void SetType(PickupType type)
        {
            this.type = type;
            if (type == PickupType.Health)
                transform.texture2D = Engine.Game.Content.Load<Texture2D>("wrench");
            else if (type == PickupType.Ammo)
                transform.texture2D = Engine.Game.Content.Load<Texture2D>("bullet");
            else if (type == PickupType.Star)
                transform.texture2D = Engine.Game.Content.Load<Texture2D>("star");
            else if (type == PickupType.Apple)
                transform.texture2D = Engine.Game.Content.Load<Texture2D>("apple");
            else if (type == PickupType.Banana)
                transform.texture2D = Engine.Game.Content.Load<Texture2D>("banana");
            else if (type == PickupType.Watermelon)
                transform.texture2D = Engine.Game.Content.Load<Texture2D>("watermelon");

            transform.collider.width = transform.collider2D.width = transform.texture2D.Width;
            transform.collider.height = transform.collider2D.height = transform.texture2D.Height;
        }

        /// <summary>
        /// Ignored once the pickup is thrown. The launch is 500 up (screen Y grows downward) and
        /// 200 sideways; if |dir| is above 0.5 its sign picks the side, otherwise the pickup heads
        /// toward screen center, e.g. at X 900 on a 1280-wide screen it gets -200.
        /// </summary>
        public void Pop(float dir = 0)
        {
            if (thrown)
                return;
            popped = true;
            collider.active = false;
            transform.ChangeLayer(Layer.Screen);
            if (Math.Abs(dir) > 0.5f)
                velocity = new Vector2(200 * dir, -500);
            else
                velocity = new Vector2(200 * (transform.position.screen.X > Engine.Width * 0.5f ? -1 : 1), -500);
        }

        /// <summary>
        /// After a throw the pickup no longer counts as pinned, and Pop has no effect on it.
        /// </summary>
        public void Throw(Vector2 vec)
        {
            pinned = false;
            thrown = true;
            collider2D.active = true;
            collider.active = false;
            if (transform.layer != Layer.Screen)
                transform.ChangeLayer(Layer.Screen);
            velocity = vec;
        }

        /// <summary>
        /// Returns false when the pickup stays loose. Ammo and health depend on PinAmmo and
        /// PinWrench; apple and watermelon pin only while the player is picking and otherwise
        /// damage the player. A banana that is not picked is thrown away from the player, 800
        /// sideways and 1000 up. Star has no check and always pins.
        /// </summary>
        bool Pin()
        {
            if (type == PickupType.Ammo)
            {
                if (!Engine.Player.PinAmmo(this))
                    return false;
            }
            if (type == PickupType.Health)
            {
                if (!Engine.Player.PinWrench(this))
                    return false;
            }
            if (type == PickupType.Apple || type == PickupType.Watermelon)
            {
                if (Engine.Player.IsPicking())
                {
                    if (!Engine.Player.PinThrowable(this))
                        return false;
                }
                else
                {
                    Engine.Player.Damage();
                    return false;
                }
            }
            if (type == PickupType.Banana)
            {
                if (Engine.Player.IsPicking())
                {
                    System.Diagnostics.Debug.WriteLine("PICKING!");
                    if (!Engine.Player.PinThrowable(this))
                        return false;
                }
                else
                {
                    if (Engine.Player.Position.screen.X > transform.position.screen.X)
                        Throw(new Vector2(-800, -1000));
                    else
                        Throw(new Vector2(800, -1000));
                    return false;
                }
            }
            // When pinned, the pickup leaves the world collider, moves to screen space and jumps
            // 50 pixels right, and Update then eases it toward pinPosition.
            collider.active = false;
            pinLiftPosition = transform.position.screen;
            transform.position.screen += Vector2.UnitX * 50;
            pinned = true;
            collider2D.active = true;
            transform.ChangeLayer(Layer.Screen);
            return true;
        }

        public override void Collission(Collider e)
        {
            // Only the player car triggers this; a failed pin pops the pickup to a random side,
            // except after a banana throw, where Pop returns at once.
            if (e.entity.tag == Tag.PlayerCar)
                if (false == Pin())
                    Pop(Rand.Float() > 0.5f ? -1 : 1);
            base.Collission(e);
        }
        public override void Update(float dt)
        {
            if (popped)
            {
                // Gravity of 2500 pixels/s² while spinning 2.5 turns a second, until the pickup is
                // 100 pixels below the screen.
                velocity += Vector2.UnitY * 2500 * dt;
                transform.position.screen += velocity * dt;
                transform.rotation += dt * Mathf.PI * 5;
                if (transform.position.screen.Y > Engine.Height + 100)
                    Kill();
            }
            else if (pinned)
            {
                // Exponential easing: each frame closes 6*dt of the gap to pinPosition, e.g. 10 of
                // 100 pixels at dt 1/60, while rotation moves toward -1.5π and scale toward 12.
                transform.position.screen += (pinPosition - transform.position.screen) * 6 * dt;
                transform.rotation += (-Mathf.PI * 1.5f - transform.rotation) * 5 * dt;
                transform.localScale += (12f - transform.localScale) * 5 * dt;
            }
            else if (thrown)
            {
                // A thrown pickup flies in a straight line without gravity until it is 100 pixels
                // above the screen.
                transform.position.screen += velocity * dt;
                transform.rotation += dt * Mathf.PI * 5;
                if (transform.position.screen.Y < -100)
                    Kill();
            }
            else
            {
                // A pickup still on the track is removed once the camera passes its Z.
                if (transform.position.world.Z < Engine.Camera.Position.Z)
                    Kill();
            }
            base.Update(dt);
        }
        public bool IsActive()
        {
            return active;
        }
        /// <summary>
        /// Kill hides the pickup and disables both colliders; Initialize undoes this and restores
        /// scale 16 on the world layer.
        /// </summary>
        public void Kill()
        {
            active = false;
            transform.render = false;
            collider.active = false;
            collider2D.active = false;
        }

        public void Initialize()
        {
            active = true;
            transform.render = true;
            collider.active = true;
            collider2D.active = false;
            transform.ChangeLayer(Layer.World);
            pinPosition = Vector2.Zero;
            velocity = Vector2.Zero;
            popped = pinned = thrown = false;
            transform.localScale = 16;
            transform.rotation = 0;
        }
    }
}
