/*
 * Runs Game1 under xunit in three ways: driving its steps by hand, reading back a drawn frame, and
 * exiting through a virtual gamepad. FrameGame copies each back buffer into an array so a test can
 * check pixel colours. Imported SDL2 calls create a virtual joystick with a held button that
 * should end Run. The exit test first empties a private static list on GraphicsDevice that earlier
 * games leave filled.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace XnaTest
{
    // One class, so that xunit runs the games one after another.
    public class GameTests
    {
        /// <summary>
        /// These imports bind to SDL2 by its Linux library name, so they load only where that
        /// shared object exists.
        /// </summary>
        [DllImport("libSDL2-2.0.so.0")]
        static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);

        [DllImport("libSDL2-2.0.so.0")]
        static extern IntPtr SDL_JoystickOpen(int deviceIndex);

        [DllImport("libSDL2-2.0.so.0")]
        static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);

        class FrameGame : Game1
        {
            /// <summary>
            /// The array is sized for a 480-wide, 800-tall back buffer, the size the first test
            /// asserts. Pixel (x, y) sits at y * 480 + x.
            /// </summary>
            public Color[] Frame = new Color[480 * 800];

            protected override void EndDraw()
            {
                // The copy is taken before base.EndDraw presents, so the array holds the frame
                // just drawn.
                this.GraphicsDevice.GetBackBufferData(this.Frame);
                base.EndDraw();
            }
        }

        [Fact]
        public void CallerDrivesTheGameStepByStep()
        {
            using (Game1 game = new Game1())
            {
                object manager = game.Services.GetService(typeof(IGraphicsDeviceManager));
                // With the manager removed, the next InitializeGraphics leaves no device behind.
                game.Services.RemoveService(typeof(IGraphicsDeviceManager));
                game.InitializeGraphics();
                Assert.Null(game.GraphicsDevice);

                game.Services.AddService(typeof(IGraphicsDeviceManager), manager);
                game.InitializeGraphics();
                // Graphics come up before Initialize. Then one update runs with zero total time
                // and a target-length step.
                game.CallInitialize();
                game.CallBeginRun();
                game.CallUpdate(new GameTime(TimeSpan.Zero, game.TargetElapsedTime));
                game.CallEndRun();
                GraphicsDevice device = game.GraphicsDevice;
                Assert.Equal(480, device.PresentationParameters.BackBufferWidth);
                Assert.Equal(800, device.PresentationParameters.BackBufferHeight);

                // Without the service in Services, only the one the caller sets serves.
                game.Services.RemoveService(typeof(IGraphicsDeviceService));
                Assert.Throws<InvalidOperationException>(() => game.GraphicsDevice);
                game.GraphicsDeviceService = (IGraphicsDeviceService)manager;
                Assert.Same(device, game.GraphicsDevice);
            }
        }

        [Fact]
        public void FrameIsCornflowerBlueWithTheDotAtTenTen()
        {
            using (FrameGame game = new FrameGame())
            {
                // The first frame reads back empty; the second holds the picture.
                game.RunOneFrame();
                game.RunOneFrame();
                // For example, (10, 10) maps to 10 * 480 + 10 = 4810. Blue spans (10,10) to
                // (27,27) on the diagonal, with background at (9,9) and (28,28).
                Assert.Equal(Color.CornflowerBlue, game.Frame[9 * 480 + 9]);
                Assert.Equal(Color.Blue, game.Frame[10 * 480 + 10]);
                Assert.Equal(Color.Blue, game.Frame[27 * 480 + 27]);
                Assert.Equal(Color.CornflowerBlue, game.Frame[28 * 480 + 28]);
            }
        }

        [Fact]
        public void BackButtonOfPlayerOneExits()
        {
            // Run() deletes the GL contexts of games disposed before it, and that crashes in Mesa.
            FieldInfo contexts = typeof(GraphicsDevice).GetField("_disposeContexts", BindingFlags.NonPublic | BindingFlags.Static);
            ((List<IntPtr>)contexts.GetValue(null)).Clear();

            using (Game1 game = new Game1())
            {
                // The index returned by the attach call opens the new virtual device.
                IntPtr joystick = SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, 15, 0));
                SDL_JoystickSetVirtualButton(joystick, 4, 1); // Back held

                // Returns only when Back exits; else the hang timeout fails the run.
                game.Run();
            }
        }
    }
}
