/*
 * Drives a pooled projectile that moves in screen space, spins, grows to a target scale, can trail
 * smoke, and retires when it leaves the screen or hits something it does not pass through. When
 * this bullet touches another bullet, a player bullet, or an enemy (if this bullet is tagged
 * Bullet), the hit goes to the base handler with no other effect. Any other hit pins the bullet to
 * the player's depth, spawns debris there and deactivates it. Initialize and Kill switch the
 * component, its rendering and its 2D collider together, which is how the pool reuses instances.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace RainbowDriver
{
    class Bullet : Component, Poolable
    {
        public Vector2 velocity;
        public bool trail;
        public float targetScale;

        public override void Collission2D(Collider2D e)
        {
            if( e.entity.tag == Tag.Bullet )
            { base.Collission2D(e); }
            else if( e.entity.tag == Tag.PlayerBullet )
            { base.Collission2D(e); }
            else if( entity.tag == Tag.Bullet && e.entity.tag == Tag.Enemy )
            { base.Collission2D(e);}
            else
            {

                // A Bullet-tagged shot reaching the player symbol damages the player and throws a
                // bigger burst of 55 pieces. Any other hit throws 15.
                if( entity.tag == Tag.Bullet && e.entity.tag == Tag.PlayerSymbol )
                {
                    Engine.Player.Damage();
                    // Unproject fixes the screen position at the player's depth, so the debris
                    // starts in world space where the hit appeared on screen.
                    Engine.Camera.Unproject(ref entity.transform.position, Engine.Player.Position.world.Z);
                    for( int i = 0 ; i < 55 ; ++i )
                        Engine.Level.IssueDebris(entity.transform.position.world + Vector3.Up * (Rand.Float()*0.2f) + Vector3.Right * Rand.Float()*0.2f, Vector3.Forward*-55 + Rand.OnUnitSphere()*2.0f);
                }
                else
                {
                    Engine.Camera.Unproject(ref entity.transform.position, Engine.Player.Position.world.Z);
                    for( int i = 0 ; i < 15 ; ++i )
                        Engine.Level.IssueDebris(entity.transform.position.world + Vector3.Up * (Rand.Float()*0.2f) + Vector3.Right * Rand.Float()*0.2f, Vector3.Forward*-55 + Rand.OnUnitSphere()*2.0f);
    
                }

                Kill();
                base.Collission2D(e);
            }
        }

        public override void Update(float dt)
        {
            // Movement is in screen coordinates, so velocity is in screen units per second.
            transform.position.screen += dt * velocity;
            transform.rotation += dt * Mathf.PI * 20f;
            // Grows 15 per second and stops at targetScale. From 0 with targetScale 1, it reaches
            // full size after about 0.067 s.
            transform.localScale = MathHelper.Clamp(transform.localScale + dt * 15f, 0f, targetScale);

            if( trail )
            {
                int divisions = 5;
                // Fills the gap covered this frame. With 5 divisions, i runs 1 to 4 and puts smoke
                // at 20%, 40%, 60% and 80% of the step back along velocity.
                for( int i = 1 ; i < divisions ; i++ )
                {
                    var c = Engine.Level.IssueSmoke2D(entity.transform.position.screen - velocity * dt * ((float)i / divisions), Rand.Float() * 1 + 2, 0.2f + Rand.Float());
                    c.velocity = new Vector2(Rand.Float() - 0.5f, Rand.Float() - 0.5f) * 50f;
                }
            }
            // ScreenClip is true once the position is outside 0..Width by 0..Height, and Kill
            // hands the bullet back to the pool.
            if( Engine.Camera.ScreenClip(entity.transform.position.screen) ) Kill();
    
            base.Update(dt);
        }

        public void Initialize()
        {
            active = true;
            transform.render = true;
            collider2D.active = true;
            targetScale = 1f;
        }

        public void Kill()
        {
            active = false;
            transform.render = false;
            collider2D.active = false;
        }

        public bool IsActive()
        {
            return active;
        }

    }
}
