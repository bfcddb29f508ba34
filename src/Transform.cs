/*
 * Holds an entity's placement and sprite. The placement is a Point with world coordinates, screen
 * coordinates and perspective scale, together with the layer it belongs to. The sprite part is
 * scale, rotation, tint and texture. On the world layer, Update projects the world position
 * through the camera each frame, so Render and the 2D colliders see current screen coordinates.
 * Screen and background objects are positioned directly in screen coordinates. Scale combines
 * local, perspective and resolution scale, and ChangeLayer rebuilds world coordinates when an
 * object moves onto the world layer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace RainbowDriver
{
    class Transform : Component
    {
        public Point position;
        public Layer layer;
        public float localScale { get; set; }
        public bool render;
        public float rotation { get; set; }
        public Texture2D texture2D;
        public Color color;

        public Transform(Layer l)
        {
            color = Color.White;
            localScale = 1f;
            // Perspective scale starts at 1, so objects that are never projected draw at
            // localScale.
            position.scale = 1f;
            layer = l;
            render = true;
        }

        public void GroundDisplace()
        {
            // Lifts the object by half its world height, so the centred sprite's bottom edge sits
            // at the original position.
            transform.position.world += Vector3.Up * transform.localScale * texture2D.Height * 0.5f * Engine.SpriteToWorld * Engine.ResolutionScale;
        }
        public float GetWorldWidth()
        {
            return transform.localScale * texture2D.Width * Engine.SpriteToWorld * Engine.ResolutionScale;
        }
        public float GetWorldHeight()
        {
            return transform.localScale * texture2D.Height * Engine.SpriteToWorld * Engine.ResolutionScale;
        }
        public void ChangeLayer(Layer newLayer)
        {
            // Moving to Screen or Background keeps the last screen position as it is.
            if( newLayer == Layer.Screen || newLayer == Layer.Background )
            {
                layer = newLayer;
            }
            else if( (layer == Layer.Screen || layer == Layer.Background) && newLayer == Layer.World )
            {
                layer = Layer.World;
                // Rebuilds world coordinates from the current screen position and the scale left
                // from the last projection.
                Engine.Camera.Unproject(ref position);
            }
        }

        /// <summary>
        /// For example, localScale 2, perspective scale 0.1 and resolution scale 1.5 give 0.3.
        /// </summary>
        public float Scale { get { return localScale * position.scale * Engine.ResolutionScale; } }

        public override void Update(float dt)
        {
            if( layer == Layer.World )
            {
                // Only world-layer objects are projected.
                Engine.Camera.Project(ref position);
            }
        }
        public override void Render(Layer layer)
        {
            // Skips drawing when hidden, without a texture, in another layer's pass, inactive, or
            // outside the camera's depth range.
            if( !render || texture2D == null ) return;
            if( transform.layer != layer ) return;
            if( !active ) return;
            if( transform.layer == Layer.World )
                if( Engine.Camera.ViewClip(transform.position.world) ) return;

            // The origin is the texture centre, using integer division, so the position marks the
            // middle of the sprite.
            Engine.SpriteBatch.Draw(
                texture2D,
                transform.position.screen,
                null,
                color,
                transform.rotation,
                new Vector2(
                    texture2D.Width / 2,
                    texture2D.Height / 2),
                transform.Scale,
                SpriteEffects.None,
                (transform.layer == Layer.World)? ( transform.position.world.Z - Engine.Camera.Position.Z ) / Engine.Camera.DrawDistance : 0f );
        }
    }
}
