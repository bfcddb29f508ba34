/*
 * Draws a text string with the engine's SpriteBatch, centred on the owning transform's screen
 * position, with an optional black drop shadow offset 3 pixels. The text setter measures the
 * string with Engine.Font, and the draw origin is half that size. Render draws only in the pass
 * for its own layer and skips world text outside the camera's depth range. For world text, the
 * draw depth comes from the distance to the camera.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace RainbowDriver
{
    class TextRenderer : Component
    {
        private string _text;
        public string text
        {
            get { return _text; }
            set
            {
                _text = value;
                // Measuring here, not in Render, lets each frame reuse the stored dimensions for
                // the origin.
                dimensions = Engine.Font.MeasureString(_text);
            }
        }
        public Color color;
        public bool dropShadow;
        Vector2 dimensions;

        public TextRenderer()
        {
            color = Color.White;
            dropShadow = true;
        }

        public override void Render(Layer layer)
        {
            // Draws only in the pass whose layer matches its transform.
            if( transform.layer != layer ) return;
            if( !active ) return;
            if( transform.layer == Layer.World )
                if( Engine.Camera.ViewClip(transform.position.world) ) return;

            // The shadow is drawn first, with a layer depth 0.01 units further from the camera
            // than the text. On the screen layer, both use depth 0.
            if( dropShadow )
                Engine.SpriteBatch.DrawString(
                    Engine.Font,
                    text,
                    transform.position.screen + Vector2.One * 3f,
                    Color.Black,
                    transform.rotation,
                    dimensions * 0.5f,
                    transform.Scale,
                    SpriteEffects.None,
                    (transform.layer == Layer.World) ? ( transform.position.world.Z + 0.01f - Engine.Camera.Position.Z ) / Engine.Camera.DrawDistance : 0f
                );
            // Layer depth is the distance ahead of the camera divided by DrawDistance, which stays
            // within 0..1 for anything ViewClip lets through. At 150 units ahead with DrawDistance
            // 300, it is 0.5.
            Engine.SpriteBatch.DrawString(
                Engine.Font,
                text,
                transform.position.screen,
                color,
                transform.rotation,
                dimensions * 0.5f,
                transform.Scale,
                SpriteEffects.None,
                (transform.layer == Layer.World)? ( transform.position.world.Z - Engine.Camera.Position.Z ) / Engine.Camera.DrawDistance : 0f
            );
        }
    }
}
