/*
 * Holds game-wide static state and runs each frame. Start derives screen values, loads content and
 * builds the shared objects; Graphics must be assigned first, because Start uses its device.
 * Update reads the keyboard, advances the level or the menu, bakes the track, runs pairwise
 * collisions and updates components, then handles screen shake and hotkeys. Render draws the
 * layers into two offscreen targets, then scales the result into the window through a shake
 * transform. LateUpdate must follow Update each frame, and PlayLevel empties the entity and
 * component lists.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System;
using System.Collections.Generic;

namespace RainbowDriver
{
    class Engine
    {
        /// <summary>
        /// Internal render resolution, while ActualWidth and ActualHeight are the window size the
        /// image is scaled into. Start derives the other size fields from these, so later changes
        /// leave those stale.
        /// </summary>
        public static int Width = 800;
        public static int Height = 600;
        public static int WidthBy2;
        public static int HeightBy2;
        public static int ActualWidth = 1600;
        public static int ActualHeight = 900;
        public static float AspectRatio;
        public static float ActualAspectRatio;
        /// <summary>
        /// Start sets this to 2/Height, so 600 rows give about 0.00333 per pixel.
        /// </summary>
        public static float SpriteToWorld;

        /// <summary>
        /// Start sets this to Width/800, which is 1 at the default width.
        /// </summary>
        public static float ResolutionScale;
        public static float TrackScaler = 1f;

        public static bool pause = false;
        public static SpriteBatch SpriteBatch;
        public static GraphicsDeviceManager Graphics;
        public static RenderTarget2D renderTarget;
        public static RenderTarget2D backbuffer;
        public static BasicEffect basicEffect;
        public static Game Game;
        public static MainMenu MainMenu;
        public static Track Track;
        public static Camera Camera;
        public static Level Level;
        public static Player Player;

        public static Texture2D background;
        public static Texture2D overlay;

        public static Random Random;
        public static SpriteFont Font;

        static List<Entity> entities;
        static List<Component> components;

        /// <summary>
        /// Update multiplies dt by this after the pause check; Start sets it to 1.
        /// </summary>
        public static float timeModifier;

        /// <summary>
        /// KeyDown compares these two snapshots, and LateUpdate copies the current one into the old
        /// one.
        /// </summary>
        static KeyboardState KbStateOld;
        static KeyboardState KbState;
        /// <summary>
        /// Update rerolls the offset and angle on a timer and zeroes them when shaking runs out;
        /// GetMatrix scales both by screenShakeMagnitude.
        /// </summary>
        static Vector2 currentShakeVector = Vector2.Zero;
        static float currentShakeAngle = 0f;
        static float screenZoom = 1.0f;
        static float screenShakeTimer;
        static float screenShakeMagnitude;
        static float shaking = 0f;
        static float screenRotationAngle = 0;
        public static void SetScreenRotationAngle(float v)
        {
            screenRotationAngle = v;
        }

        /// <summary>
        /// The returned index points into the list only until PlayLevel clears it.
        /// </summary>
        public static int AddEntity(Entity e)
        {
            entities.Add(e);
            return entities.Count - 1;
        }

        public static void AddComponent(Component c)
        {
            components.Add(c);
        }

        /// <summary>
        /// An empty name returns to the menu. Shake and zoom are reset and both lists are cleared
        /// before Level.Load or the new MainMenu runs, so those start from empty lists.
        /// </summary>
        public static void PlayLevel(string levelName)
        {
            currentShakeAngle = 0;
            currentShakeVector = Vector2.Zero;
            shaking = 0;
            screenZoom = 1;
            entities.Clear();
            components.Clear();

            if (levelName == "")
            {
                Level = null;
                MainMenu = new MainMenu();
            }
            else
            {
                Level = new Level();
                Level.Load(levelName);
            }
        }
        /// <summary>
        /// Example: 800x600 gives WidthBy2 400 and AspectRatio 1.333, and 1600x900 gives
        /// ActualAspectRatio 1.778.
        /// </summary>
        public static void Start(Game game)
        {
            timeModifier = 1.0f;
            WidthBy2 = Width / 2;
            HeightBy2 = Height / 2;
            AspectRatio = (float)Width / (float)Height;
            ActualAspectRatio = (float)ActualWidth / (float)ActualHeight;
            SpriteToWorld = 2.0f / Height;
            ResolutionScale = Width / 800f;
            Game = game;
            entities = new List<Entity>();
            components = new List<Component>();
            Font = Game.Content.Load<SpriteFont>("ArialFont");
            // The seed is the current second, a value from 0 to 59.
            Random = new System.Random(DateTime.Now.Second);
            Camera = new Camera();

            Track = new Track();

            SpriteBatch = new SpriteBatch(Graphics.GraphicsDevice);
            KbStateOld = Keyboard.GetState();

                MainMenu = new MainMenu();

            basicEffect = new BasicEffect(Graphics.GraphicsDevice);
            basicEffect.VertexColorEnabled = true;
            // The y range is flipped (top 0, bottom Height), so vertex positions are pixels
            // measured from the top-left corner.
            basicEffect.World = Matrix.CreateOrthographicOffCenter(0, Width, Height, 0, 0, 1);
            renderTarget = new RenderTarget2D(Graphics.GraphicsDevice, Width, Height, false,
                Graphics.GraphicsDevice.PresentationParameters.BackBufferFormat, DepthFormat.Depth24);
            backbuffer = new RenderTarget2D(Graphics.GraphicsDevice, Width, Height, false,
                Graphics.GraphicsDevice.PresentationParameters.BackBufferFormat, DepthFormat.Depth24);
            background = Game.Content.Load<Texture2D>("sunset");
            overlay = Game.Content.Load<Texture2D>("overlay");
        }
        
        /// <summary>
        /// True only on the frame a key goes from up to down; this relies on LateUpdate having
        /// stored the previous frame's state.
        /// </summary>
        public static bool KeyDown(Keys key)
        {
            return KbStateOld.IsKeyUp(key) && KbState.IsKeyDown(key);
        }

        public static bool Key(Keys key)
        {
            return KbState.IsKeyDown(key);
        }

        public static void Update(float dt){
            // Pausing zeroes dt, but input, collisions and rendering still run, so Escape, R and
            // Space keep working.
            if (pause)
                dt = 0;

            KbState = Keyboard.GetState();

            // Escape leaves a level for the menu, or quits when already in the menu.
            if (KeyDown(Keys.Escape))
            {
                if (Level != null)
                    PlayLevel("");
                else Game.Exit();
            }

          

            dt *= timeModifier;
            // The second test reads Level again, so if it is null after Level.Update the menu also
            // updates this frame.
            if (Level != null)
                Level.Update(dt);
            if (Level == null)
                MainMenu.Update(dt);

            Track.Bake();
            #region Collisions
            // Each unordered pair is tested once because j starts at i+1, and both entities are
            // told, the later one first. With three entities the pairs are (0,1), (0,2) and (1,2);
            // a missing or inactive collider skips the entity.
            for (int i = 0; i < entities.Count; i++)
            {
                if (entities[i].collider2D == null) continue;
                if (!entities[i].collider2D.active)
                    continue;

                for (int j = i + 1; j < entities.Count; j++)
                {
                    if (entities[j].collider2D == null) continue;
                    if (!entities[j].collider2D.active)
                        continue;
                    if (entities[i].collider2D.Collide2D(entities[j].collider2D))
                    {
                        entities[j].Collission2D(entities[i].collider2D);
                        entities[i].Collission2D(entities[j].collider2D);
                    }
                }
            }

            // The same pairwise pass for the other collider type, run after every 2D pair is done.
            for (int i = 0; i < entities.Count; i++)
            {
                if (entities[i].collider == null) continue;
                if (!entities[i].collider.active)
                    continue;

                for (int j = i + 1; j < entities.Count; j++)
                {
                    if (entities[j].collider == null) continue;
                    if (!entities[j].collider.active)
                        continue;
                    if (entities[i].collider.Collide(entities[j].collider))
                    {
                        entities[j].Collission(entities[i].collider);
                        entities[i].Collission(entities[j].collider);
                    }
                }
            }
            #endregion
            // The indexed loop rereads Count on each step, so components added during an update
            // also update in this frame.
            for (int i = 0; i < components.Count; i++)
                if (components[i].active)
                    components[i].Update(dt);

            // Resetting the timer to 0.001 rerolls the shake almost every frame. Before magnitude
            // scaling, the offset stays within about ±12.5 pixels and the angle within ±0.025
            // radians.
            screenShakeTimer -= dt;
            if (screenShakeTimer <= 0)
            {
                screenShakeTimer = .001f;
                currentShakeAngle = (Rand.Float() - 0.5f) * 0.05f;
                currentShakeVector = new Vector2(Rand.Float() - 0.5f, Rand.Float() - 0.5f) * 25f;
            }

            // ScreenShake sets this to 0.1. Once it reaches zero, the freshly rolled values are
            // cleared each frame, so no shake shows.
            if (shaking > 0)
            {
                shaking -= dt;
            }else
            {
                currentShakeAngle = 0;
                currentShakeVector = Vector2.Zero;
            }

            // R reloads the current level by its name.
            if (KeyDown(Keys.R))
            {
                if (Level != null)
                {
                    PlayLevel(Level.name);
                }
            }

            if (KeyDown(Keys.Space))
            {
                // Space toggles pause only while the level editor is enabled.
                if(LevelEditor.Enabled())
                {
                    pause = !pause;
                }
            }
        }

        public static void Render()
        {
            // First pass into renderTarget: sky colour, background image, Background-layer
            // sprites, then the track.
            Graphics.GraphicsDevice.SetRenderTarget(renderTarget);
            Graphics.GraphicsDevice.DepthStencilState = new DepthStencilState() { DepthBufferEnable = true };
            Graphics.GraphicsDevice.Clear(new Color(new Vector3(0.0f, 0.5803922f, 0.99607843f)));

            

            // Back-to-front sorting with the background at depth 0.999 keeps it behind any
            // Background-layer sprite with a smaller depth.
            SpriteBatch.Begin(SpriteSortMode.BackToFront, null, SamplerState.PointClamp, null, null, null, null);
            SpriteBatch.Draw(background, new Rectangle(0, 0, Width, Height), null, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.999f);

            foreach (Component c in components)
                if (c.active)
                    c.Render(Layer.Background);

            SpriteBatch.End();

            // The track is drawn after the sprite batch ends, with the effect applied, so it lands
            // over the background.
            basicEffect.CurrentTechnique.Passes[0].Apply();
            Track.Render(Graphics);

            // Second pass into backbuffer: the whole first image at depth 1.0, then road strips
            // and World sprites, all sorted by depth.
            Graphics.GraphicsDevice.SetRenderTarget(backbuffer);

            SpriteBatch.Begin(SpriteSortMode.BackToFront, null, SamplerState.PointClamp, null, null, null, null);
            SpriteBatch.Draw(renderTarget, new Rectangle(0, 0, Width, Height), null, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 1.0f);

            // Strips of the road picture are drawn again with the depth of their track slice, so
            // world sprites farther down the road are hidden behind nearer hills. The count is
            // capped at the size of the clip arrays.
            for (int i = 1; i < Track.ClipRects && i < Track.MAX_CLIP_RECTS; i++)
            {
                // A strip is drawn only when the previous slice lies lower on screen. For example,
                // Y[i-1]=400 and Y[i]=350 give a 50-pixel strip starting at y 350.
                if (Track.ClipRectY[i - 1] < Track.ClipRectY[i])
                    continue;

                Rectangle clipRect = new Rectangle(0, (int)Track.ClipRectY[i], Width, (int)(Track.ClipRectY[i - 1] - Track.ClipRectY[i]));
                // Depth is the slice's distance ahead of the camera as a fraction of DrawDistance;
                // 100 ahead with a draw distance of 1000 gives 0.1.
                SpriteBatch.Draw(renderTarget, clipRect, clipRect, Color.White, 0f, Vector2.Zero, SpriteEffects.None, (Track.ClipRectZ[i] - Camera.Position.Z) / Camera.DrawDistance);
            }

            foreach (Component c in components)
                if (c.active)
                    c.Render(Layer.World);

            SpriteBatch.End();

            // Immediate mode draws Screen-layer sprites in call order, and the overlay, drawn
            // last, covers them.
            SpriteBatch.Begin(SpriteSortMode.Immediate, null, SamplerState.PointClamp, null, null, null, null);

            foreach (Component c in components)
                if (c.active)
                    c.Render(Layer.Screen);


            SpriteBatch.Draw(overlay, new Rectangle(0, 0, Width, Height), null, Color.White, 0f, Vector2.Zero, SpriteEffects.None, 0.0f);
            SpriteBatch.End();

            // Final pass to the window; GetMatrix applies shake, rotation and zoom around the
            // window centre.
            Graphics.GraphicsDevice.SetRenderTarget(null);
            SpriteBatch.Begin(SpriteSortMode.BackToFront, null, SamplerState.PointClamp, null, null, null, GetMatrix());


            // A window wider than the game keeps full height and centres the image. For example,
            // 1600x900 with 4:3 gives width 1200 and x 200.
            if (ActualAspectRatio > AspectRatio)
            {
                int width = (int)(ActualHeight * AspectRatio);
                // we want to center it horizontally:
                int x = (ActualWidth - width) / 2;
                SpriteBatch.Draw(backbuffer, new Rectangle(x, 0, width, ActualHeight), Color.White);
            }
            else
            {
                // the window is tall and narrow, flatten it vertically
                int height = (int)(ActualWidth / AspectRatio);
                // For example, an 800x900 window with 4:3 gives height 600 and y 150.
                int y = (ActualHeight - height) / 2;
                SpriteBatch.Draw(backbuffer, new Rectangle(0, y, ActualWidth, height), Color.White);

            }

            SpriteBatch.End();
        }

        /// <summary>
        /// The magnitude scales the shake offset and angle in GetMatrix, and shaking lasts while
        /// the 0.1 counts down to zero.
        /// </summary>
        internal static void ScreenShake(float v = 1)
        {
            screenShakeMagnitude = v;
            shaking = .1f;
        }

        /// <summary>
        /// Moves the window centre to the origin, rotates, zooms, then moves back plus the shake
        /// offset. XNA matrices multiply left to right, so m applies first.
        /// </summary>
        static Matrix GetMatrix()
        {
            Matrix m = Matrix.CreateTranslation(-ActualWidth/2, -ActualHeight/2, 0);
            Matrix m2 = Matrix.CreateRotationZ(currentShakeAngle * screenShakeMagnitude + screenRotationAngle);
            Matrix m3 = Matrix.CreateScale(screenZoom);
            Matrix m4 = Matrix.CreateTranslation(currentShakeVector.X * screenShakeMagnitude + ActualWidth/2, currentShakeVector.Y * screenShakeMagnitude + ActualHeight/2, 0);
            return m * m2 * m3 * m4;
        }

        /// <summary>
        /// Call once per frame after Update so the next KeyDown compares against this frame.
        /// </summary>
        public static void LateUpdate()
        {
            KbStateOld = KbState;
        }



    }
}
