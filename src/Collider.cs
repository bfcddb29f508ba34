/*
 * Tests whether two 3D colliders overlap, as axis-aligned boxes in world space.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace RainbowDriver
{
    class Collider : Component
    {
        public float width; 
        public float height;

        /// <summary>
        /// Only this collider's active flag is checked. Depth overlap uses a fixed window of 1.15
        /// world units. X and Y compare the distance between centres with the sum of half-extents,
        /// where width and height are sprite pixels converted by localScale and
        /// Engine.SpriteToWorld. For example, two 100-pixel-wide colliders at scale 1 overlap on X
        /// when their centres are closer than 100 × SpriteToWorld.
        /// </summary>
        public bool Collide( Collider other )
        {
            if( !active ) return false;
            //AABB
            if( Math.Abs(entity.transform.position.world.Z - other.entity.transform.position.world.Z) < 1.15f  )
            if( Math.Abs(entity.transform.position.world.X - other.entity.transform.position.world.X) < width * entity.transform.localScale * Engine.SpriteToWorld * 0.5f + other.width * other.entity.transform.localScale * Engine.SpriteToWorld * 0.5f )
            if( Math.Abs(entity.transform.position.world.Y - other.entity.transform.position.world.Y) < height * entity.transform.localScale * Engine.SpriteToWorld * 0.5f + other.height * other.entity.transform.localScale * Engine.SpriteToWorld * 0.5f )
                return true;
            return false;
        }
    }
}
