/*
 * MonoGame/XNA game host that hands the frame loop to the static Engine. The constructor registers
 * the shared instance and sets the back buffer size before content loads. Each Update converts
 * elapsed time to seconds and runs Engine.Update, then Engine.LateUpdate. Draw delegates to
 * Engine.Render.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RainbowDriver
{
    public class RainbowRider : Game
    {
        public static RainbowRider instance;
        Texture2D headerTex;

        public RainbowRider()
        {
            // Set first, because other classes, such as Player, load textures through
            // RainbowRider.instance.Content.
            instance = this;
            Engine.Graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            Engine.Graphics.PreferredBackBufferWidth = Engine.ActualWidth;
            Engine.Graphics.PreferredBackBufferHeight = Engine.ActualHeight;
            Engine.Graphics.ApplyChanges();
        }

        protected override void Initialize()
        {
            Engine.Start(this);
            base.Initialize();
        }

        protected override void LoadContent()
        {
            headerTex = Content.Load<Texture2D>("rainbowrider");
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            Engine.Update(dt);
            Engine.LateUpdate();

            base.Update(gameTime);

        }

        protected override void Draw(GameTime gameTime)
        {
            Engine.Render();
            base.Draw(gameTime);
        }
    }
}
