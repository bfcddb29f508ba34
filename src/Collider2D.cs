/*
 * Tests whether two 2D colliders overlap, as axis-aligned rectangles in screen space.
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
    class Collider2D : Component
    {
        public float width; 
        public float height;

        /// <summary>
        /// Returns false when this collider is inactive. Half-extents are width and height times
        /// transform.Scale, which already includes perspective and resolution scale. For example,
        /// two 10-wide boxes at Scale 1 overlap when their centres are less than 10 apart on X.
        /// </summary>
        public bool Collide2D( Collider2D other )
        {
            if( !active ) return false;
            //AABB
            if( Math.Abs(entity.transform.position.screen.X - other.entity.transform.position.screen.X) < width * entity.transform.Scale * 0.5f + other.width * other.entity.transform.Scale * 0.5f )
            if( Math.Abs(entity.transform.position.screen.Y - other.entity.transform.position.screen.Y) < height * entity.transform.Scale * 0.5f + other.height * other.entity.transform.Scale * 0.5f )
                return true;
            return false;
        }
    }
}
