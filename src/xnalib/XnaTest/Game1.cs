/*
 * Sets up a small XNA game with a 480x800 back buffer that clears the screen and draws one texture
 * each frame. Public Call* wrappers expose its protected lifecycle steps, so an outside host can
 * drive the game instead of calling Run. Such a host would call InitializeGraphics first to create
 * the device, then CallInitialize and CallBeginRun, then CallUpdate once per frame, and finally
 * CallEndRun. The GraphicsDevice property finds the device through an injectable
 * GraphicsDeviceService and falls back to Services.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace XnaTest
{
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        Texture2D blueDot;

        public Game1()
            : base()
        {
            graphics = new GraphicsDeviceManager(this);
            this.Content.RootDirectory = "Content";

            // One tick is 100 ns, so 333333 ticks is about 33.3 ms per frame.
            this.TargetElapsedTime = TimeSpan.FromTicks(333333L); // 30 frames per second

            graphics.PreferredBackBufferWidth = 480;
            graphics.PreferredBackBufferHeight = 800;
        }

        public void CallInitialize()
        {
            this.Initialize();
        }
        public void CallBeginRun()
        {
            this.BeginRun();
        }
        public void CallEndRun()
        {
            this.EndRun();
        }
        public void CallUpdate(GameTime gameTime)
        {
            this.Update(gameTime);
        }

        /// <summary>
        /// InitializeGraphics fills this, and it stays null if no manager was registered in
        /// Services.
        /// </summary>
        protected IGraphicsDeviceManager GraphicsDeviceManager { get; set; }

        public void InitializeGraphics()
        {
            // The GraphicsDeviceManager built in the constructor registers itself in Services, so
            // this lookup normally finds it.
            this.GraphicsDeviceManager = this.Services.GetService(typeof(IGraphicsDeviceManager)) as IGraphicsDeviceManager;
            if (this.GraphicsDeviceManager != null)
                this.GraphicsDeviceManager.CreateDevice();
        }

        /// <summary>
        /// When set, this takes priority over the service looked up from Services.
        /// </summary>
        public IGraphicsDeviceService GraphicsDeviceService { get; set; }

        public GraphicsDevice GraphicsDevice
        {
            get
            {
                IGraphicsDeviceService service = this.GraphicsDeviceService;
                if (service == null)
                {
                    service = this.Services.GetService(typeof(IGraphicsDeviceService)) as IGraphicsDeviceService;
                    // Neither source supplied a service, for example before any device service
                    // exists.
                    if (service == null)
                        throw new InvalidOperationException();
                }
                return service.GraphicsDevice;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        protected override void LoadContent()
        {
            // This goes through the GraphicsDevice property above, so it throws if no device
            // service is available yet.
            spriteBatch = new SpriteBatch(this.GraphicsDevice);
            blueDot = this.Content.Load<Texture2D>("dot");
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            // handle our input
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                this.Exit();
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            this.GraphicsDevice.Reset();
            this.GraphicsDevice.Clear(Color.CornflowerBlue);

            // Begin a sprite batch
            spriteBatch.Begin();

            // The texture is stretched to an 18x18 square at (10,10), and White leaves its colours
            // unchanged.
            spriteBatch.Draw(blueDot, new Rectangle(10, 10, 18, 18), Color.White);

            // we're done drawing
            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
