/*
 * Runs the title sequence and stage select. The constructor builds a splash logo over a black
 * cover on the screen layer, a header sprite placed in the world on the track, hidden help text, a
 * credit line, and seven stage labels scaled to zero. Update fades the splash during the first
 * five seconds while flying the camera along the track. When the camera reaches the header, the
 * header moves onto the screen layer, the help appears and the menu opens. In the menu, Left and
 * Right slide between stages and Z starts the chosen one. Outside the menu, Z skips the intro
 * timer ahead.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace RainbowDriver
{
    class MainMenu
    {
        float timer, z;
        Transform header;
        Transform company;
        Transform black;
        List<Transform> selections;
        int selection;
        bool inMenu;
        Color textCol;
        TextRenderer helpText;
        float anchor;

        public MainMenu()
        {
            Engine.timeModifier = 1f;

            selection = 0;
            timer = 0f;
            z = 200f;
            anchor = 0f;
            header = Entity.NewWithRenderer(Engine.Game.Content.Load<Texture2D>("rainbowrider"), Layer.World).transform;
            black = Entity.NewWithRenderer(Engine.Game.Content.Load<Texture2D>("black"), Layer.Screen).transform;
            company = Entity.NewWithRenderer(Engine.Game.Content.Load<Texture2D>("company"), Layer.Screen).transform;

            black.position.screen = new Vector2(Engine.WidthBy2, Engine.HeightBy2);
            company.position.screen = new Vector2(Engine.WidthBy2, Engine.HeightBy2);

            textCol = new Color(0.2f, 0.48235294f, 0.7254902f);
            helpText = Entity.NewWithTextRenderer(
                "        Z - Fire\n   X - Grab/Throw\nArrow Keys to Move\n\n      Hit Z to Begin", Layer.Screen)
                .GetComponent<TextRenderer>() as TextRenderer;
            helpText.color = textCol;
            helpText.transform.position.screen = new Vector2(Engine.WidthBy2, Engine.HeightBy2);
            helpText.transform.localScale = 0.75f;
            // Help stays hidden until the header reaches the camera.
            helpText.active = false;

            TextRenderer dev = Entity.NewWithTextRenderer("@_elnetec", Layer.Screen)
                .GetComponent<TextRenderer>() as TextRenderer;
            dev.color = textCol;
            dev.transform.position.screen = new Vector2(Engine.WidthBy2, Engine.Height - 25);
            dev.transform.localScale = 0.75f;
            
            selections = new List<Transform>();
            // Seven stage labels, each starting at scale 0 so it grows in once the menu opens.
            for( int i = 0 ; i < 7 ; ++i )
            {
                TextRenderer t = Entity.NewWithTextRenderer("Stage " + (i+1), Layer.Screen).GetComponent<TextRenderer>() as TextRenderer;
                t.color = textCol;
                t.transform.localScale = 0f;
                selections.Add(t.transform);
            }

            // The header sits 5 units above the track centre at depth 450. Moving at 35 units per
            // second from 200, the camera comes within 1.1 of it after about 7.1 s.
            header.position.world = Engine.Track.Center(450f, 0f) + Vector3.Up * 5f;
        }
        internal void Update(float dt)
        {
            timer += dt;

            if( timer < 5f )
            {
                // Logo brightness follows a sine over four seconds, in 64 steps of 4, clamped to
                // 0..255. At timer 2, sin(pi/2) = 1 gives 256, clamped to 255. Past timer 4 the
                // sine is negative, so the value clamps to 0.
                int b = (int)System.Math.Floor(System.Math.Sin(Math.PI * timer * 0.25) * 64) * 4;
                b = (int)MathHelper.Clamp(b, 0f, 255f);
                // The black cover stays fully opaque until timer 4 and fades out over the fifth
                // second. At 4.5 it is 127.
                int cover = (int)(255f * (5f - timer)); cover = (int)MathHelper.Clamp(cover, 0, 255);
                // All four channels get the same value, so colour and alpha fade together.
                company.transform.color = new Color(b, b, b, b);
                black.transform.color = new Color(cover, cover, cover, cover);
            }
            else
                company.transform.color = black.transform.color = Color.Transparent;

            // The camera advances 35 units per second from depth 200. It bobs by sin(z * 0.01)
            // around 5 units above the track.
            z = 200f + timer * 35f;
            Engine.Camera.Position = Engine.Track.Center(z, 0f);
            Engine.Camera.Position += new Vector3(0f, 5f + (float)Math.Sin(z * 0.01f), 0f);

            // This runs once, because the header leaves the world layer here and the layer check
            // then fails.
            if( header.position.world.Z - 1.1f < Engine.Camera.Position.Z && header.layer == Layer.World )
            {
                // Moving to the screen layer keeps the old screen position, so it is set
                // explicitly right after.
                header.ChangeLayer(Layer.Screen);
                header.position.screen.Y = 50f;
                header.position.screen.X = Engine.WidthBy2;
                header.localScale = 1f;

                helpText.active = true;

                inMenu = true;
            }

            if( inMenu )
            {
                // Anchor eases toward (selection - 1) × half width at rate 10, and label i sits at
                // i × half width minus anchor. At selection 2, anchor settles at WidthBy2 and
                // label 2 at 2 × WidthBy2 - WidthBy2, the screen centre.
                anchor += (-Engine.WidthBy2 + selection * Engine.WidthBy2 - anchor) * dt * 10f;
                for( int i = 0 ; i < selections.Count ; ++i )
                {
                    selections[i].position.screen = new Vector2( i*Engine.WidthBy2 - anchor, Engine.Height * 0.75f);
                    // Each label's scale eases toward 1 at rate 5.
                    selections[i].localScale += (1f - selections[i].localScale) * dt * 5;
                }
                if( Engine.KeyDown(Keys.Left) && selection > 0 ) selection--;
                if( Engine.KeyDown(Keys.Right) && selection < selections.Count - 1 ) selection++;
                // Level names are numbered from 1, so selection 0 loads mytrack1.
                if( Engine.KeyDown(Keys.Z) )
                    Engine.PlayLevel("mytrack" + (selection+1));
            }
            else
            {
                foreach( Transform t in selections )
                    t.localScale = 0f;
            }

            // Z skips to 4 s to end the logo fade, or to 7 s to bring the header near. The menu
            // only opens after about 7.1 s, so inside the menu this has no effect.
            if( Engine.KeyDown(Keys.Z) )
            {
                if( timer < 4f ) timer = 4f;
                else if( timer < 7f ) timer = 7f;
            }

        }
    }
}
