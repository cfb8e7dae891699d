// Stand-in for XNA 4.0's Game, GameWindow, GameTime and GraphicsDeviceManager (Microsoft.Xna.Framework):
// a WinForms window and a frame loop paced at the display refresh rate, drawn with GDI+.
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace Microsoft.Xna.Framework
{
	/// <summary>
	/// Owns the window and runs Initialize (which loads content), then Draw and EndDraw once per
	/// refresh period until Exit is called from any thread or the window is closed.
	/// </summary>
	public class Game
	{
		internal GraphicsDeviceManager graphicsManager;
		private readonly Form form;
		private volatile bool exitRequested;
		private readonly Stopwatch clock = new Stopwatch();

		public Game()
		{
			form = new Form { Text = GetType().Name, BackColor = System.Drawing.Color.Black, KeyPreview = true };
			form.KeyDown += (s, e) => Keyboard.SetKey((Keys)(int)e.KeyCode, true);
			form.KeyUp += (s, e) => Keyboard.SetKey((Keys)(int)e.KeyCode, false);
			form.FormClosed += (s, e) => exitRequested = true;
			Window = new GameWindow(form);
		}

		public GameWindow Window { get; private set; }

		public GraphicsDevice GraphicsDevice
		{
			get { return graphicsManager == null ? null : graphicsManager.GraphicsDevice; }
		}

		public TimeSpan InactiveSleepTime { get; set; }

		public bool IsFixedTimeStep { get; set; }

		public void Run()
		{
			graphicsManager.CreateDevice(form);
			form.Show();
			Initialize();
			clock.Start();
			while (!exitRequested)
			{
				Application.DoEvents();
				if (exitRequested)
					break;
				Draw(new GameTime(clock.Elapsed));
				EndDraw();
			}
			form.Close();
		}

		/// <summary>
		/// Asks the loop to end after the current frame; safe from any thread.
		/// </summary>
		public void Exit()
		{
			exitRequested = true;
		}

		protected virtual void Initialize()
		{
			LoadContent();
		}

		protected virtual void LoadContent()
		{
		}

		protected virtual void Draw(GameTime gameTime)
		{
		}

		/// <summary>
		/// Presents the back buffer.
		/// </summary>
		protected virtual void EndDraw()
		{
			WaitForRetrace();
			GraphicsDevice.Present();
		}

		/// <summary>
		/// With vertical sync the frame is shown at the next refresh boundary, as a real present
		/// would block until the retrace; a frame that overran waits for the following boundary.
		/// </summary>
		private void WaitForRetrace()
		{
			if (!graphicsManager.SynchronizeWithVerticalRetrace)
				return;
			long period = Stopwatch.Frequency / DisplayMode.RefreshRate;
			long next = (clock.ElapsedTicks / period + 1) * period;
			long left;
			while ((left = next - clock.ElapsedTicks) > 0)
			{
				if (left * 1000 / Stopwatch.Frequency > 2)
					Thread.Sleep(1);
				else
					Thread.Yield();
			}
		}
	}

	/// <summary>
	/// The window a game draws into; Handle is the WinForms form's handle.
	/// </summary>
	public class GameWindow
	{
		private readonly Form form;

		internal GameWindow(Form form)
		{
			this.form = form;
		}

		public IntPtr Handle
		{
			get { return form.Handle; }
		}
	}

	public class GameTime
	{
		public GameTime(TimeSpan totalGameTime)
		{
			TotalGameTime = totalGameTime;
		}

		public TimeSpan TotalGameTime { get; private set; }
	}

	/// <summary>
	/// Creates the game's graphics device when the game runs: raises PreparingDeviceSettings, then
	/// sizes the window to the back buffer, or to the adapter's screen when full screen.
	/// </summary>
	public class GraphicsDeviceManager
	{
		public GraphicsDeviceManager(Game game)
		{
			game.graphicsManager = this;
			SynchronizeWithVerticalRetrace = true;
			PreferredBackBufferWidth = 800;
			PreferredBackBufferHeight = 600;
		}

		public bool SynchronizeWithVerticalRetrace { get; set; }

		public GraphicsProfile GraphicsProfile { get; set; }

		public bool IsFullScreen { get; set; }

		public int PreferredBackBufferWidth { get; set; }

		public int PreferredBackBufferHeight { get; set; }

		public event EventHandler<PreparingDeviceSettingsEventArgs> PreparingDeviceSettings;

		internal GraphicsDevice GraphicsDevice { get; private set; }

		internal void CreateDevice(Form form)
		{
			var info = new GraphicsDeviceInformation
			{
				Adapter = GraphicsAdapter.Adapters[0],
				PresentationParameters = new PresentationParameters
				{
					BackBufferWidth = PreferredBackBufferWidth,
					BackBufferHeight = PreferredBackBufferHeight,
					IsFullScreen = IsFullScreen
				}
			};
			if (PreparingDeviceSettings != null)
				PreparingDeviceSettings(this, new PreparingDeviceSettingsEventArgs(info));

			System.Drawing.Rectangle screen = info.Adapter.Screen.Bounds;
			form.StartPosition = FormStartPosition.Manual;
			if (IsFullScreen)
			{
				form.FormBorderStyle = FormBorderStyle.None;
				form.Bounds = screen;
			}
			else
			{
				form.Location = screen.Location;
				form.ClientSize = new System.Drawing.Size(PreferredBackBufferWidth, PreferredBackBufferHeight);
			}
			GraphicsDevice = new GraphicsDevice(info.Adapter, info.PresentationParameters, form);
		}
	}

	public class PreparingDeviceSettingsEventArgs : EventArgs
	{
		public PreparingDeviceSettingsEventArgs(GraphicsDeviceInformation graphicsDeviceInformation)
		{
			GraphicsDeviceInformation = graphicsDeviceInformation;
		}

		public GraphicsDeviceInformation GraphicsDeviceInformation { get; private set; }
	}

	public class GraphicsDeviceInformation
	{
		public GraphicsAdapter Adapter { get; set; }

		public PresentationParameters PresentationParameters { get; set; }
	}
}
