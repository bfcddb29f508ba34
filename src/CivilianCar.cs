/*
 * Drives a pooled car that travels along the track centreline at its own speed. It is offset
 * sideways by X and lifted so its sprite sits on the road. It is retired once the camera passes
 * it, and it hides after colliding with anything other than the player's car or symbol. Initialize
 * and Kill switch the component, its rendering and its 3D collider together for the pool.
 */
using System.Diagnostics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace RainbowDriver
{
    class CivilianCar : Component, Poolable
    {
        public float X;
        public float Speed;

        public override void Collission(Collider e)
        {

            // Contact with the player's car or symbol is ignored here.
            if( e.entity.tag == Tag.PlayerCar || e.entity.tag == Tag.PlayerSymbol ) return;
            
            Debug.WriteLine("Civvi collide - " + e.entity.handle + " tagged " + e.entity.tag);

            // Only the collider and rendering are turned off. The component stays active and keeps
            // moving until the camera passes it.
            entity.collider.active = false;
            transform.render = false;
            base.Collission(e);
        }

        public override void Update(float dt)
        {
            entity.transform.position.world.Z += Speed * dt;

            // Track.Center replaces the whole position, so the lift and the sideways offset must
            // be applied again after it every frame.
            entity.transform.position.world = Engine.Track.Center(entity.transform.position.world.Z , 0f);
            // Raises the car by half its scaled texture height.
            entity.transform.position.world += Vector3.Up * entity.transform.Scale * transform.texture2D.Height / 2f;
            entity.transform.position.world.X += X;

            if( Engine.Camera.Behind(entity.transform.position.world) ) Kill();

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
            collider.active = false;
        }

        public void Initialize()
        {
            active = true;
            transform.render = true;
            collider.active = true;
        }
    }
}
