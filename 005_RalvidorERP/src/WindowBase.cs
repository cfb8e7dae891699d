/*
 * Shows stimulus images in an XNA game window on a chosen display and marks each stimulus frame
 * with a small photo-sensor patch. The constructor picks the adapter and the back-buffer size.
 * Initialize converts the sensor's millimetre size and offset into pixels and measures the refresh
 * period. Each Draw paints the images that the controller's ERP state calls for, then the patch:
 * white while ShowServiceSignal is set, otherwise black. EndDraw clears that flag after presenting
 * and then calls the PreRealUpdate, RealUpdate and PostUpdate hooks in that order, so subclasses
 * act once per presented frame.
 */
namespace Ralvidor.ERP
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Windows.Forms;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Audio;
	using Microsoft.Xna.Framework.Content;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Input;
	using Ralvidor.CommonData;
	using Ralvidor.CommonData.ERP;
	using Ralvidor.CommonData.Info;
	using Color = Microsoft.Xna.Framework.Color;
	using Rectangle = Microsoft.Xna.Framework.Rectangle;
	using GraphicsDevice = Microsoft.Xna.Framework.Graphics.GraphicsDevice;
	using Win32 = Ralvidor.Win32API.Win32;

	public abstract class WindowBase : Game
	{
		#region Variables and properties

		#region Textures

		protected Texture2D Background;
		protected Texture2D CalibrationTexture;
		protected Texture2D NonZeroExposition;
		protected Texture2D serviceAreaBlackTexture;
		protected Texture2D serviceAreaWhiteTexture;
		protected Texture2D Task;
		protected Texture2D ZeroExposition;

		#endregion

		/// <summary>
		/// Size of the drawing area used to centre and scale images: the configured window size, or
		/// the adapter's current display mode when either configured dimension is zero.
		/// </summary>
		private readonly int dh;
		private readonly int dw;
		private bool calibrationDraw;
		protected bool canStart;
		private GraphicsDeviceManager graphics;

		#endregion

		#region Contructors and destructors

		internal WindowBase(ErpModuleController _controller)
		{
			controller = _controller;

			graphics = new GraphicsDeviceManager(this);

			#region Graphics setup

			graphics.SynchronizeWithVerticalRetrace = true;
			graphics.GraphicsProfile = GraphicsProfile.Reach;

			#endregion Graphics setup

			// With no inactive sleep and a variable time step, Draw and the EndDraw hooks keep
			// running once per frame, paced by vertical sync, even when the window loses focus.
			InactiveSleepTime = TimeSpan.Zero;
			IsFixedTimeStep = false;

			// On a separate PC the primary screen's adapter is used, otherwise the one named in
			// Params; First throws if no adapter has that device name.
			GraphicsAdapter adapter = GraphicsAdapter.Adapters.First(x => (x.DeviceName == (controller.SeparatePC ? //
				(Screen.PrimaryScreen.DeviceName) : controller.Params.DisplayName)));
			// Binds the device to the chosen adapter each time device settings are prepared, so
			// the window cannot land on another monitor.
			graphics.PreparingDeviceSettings += (sender, e) =>
			{
				e.GraphicsDeviceInformation.Adapter = adapter;
				e.GraphicsDeviceInformation.PresentationParameters.IsFullScreen = false;
				e.GraphicsDeviceInformation.PresentationParameters.PresentationInterval = PresentInterval.Default;
				e.GraphicsDeviceInformation.PresentationParameters.RenderTargetUsage = RenderTargetUsage.PlatformContents;
			};

			// A zero width or height in Params switches to full screen at the adapter's current
			// resolution.
			bool validResolutions = controller.Params.WindowWidth != 0 && controller.Params.WindowHeight != 0;
			graphics.IsFullScreen = !validResolutions;
			graphics.PreferredBackBufferWidth = validResolutions ? controller.Params.WindowWidth
				                                    : adapter.CurrentDisplayMode.Width;
			graphics.PreferredBackBufferHeight = validResolutions ? controller.Params.WindowHeight
				                                     : adapter.CurrentDisplayMode.Height;
			dw = validResolutions ? controller.Params.WindowWidth : adapter.CurrentDisplayMode.Width;
			dh = validResolutions ? controller.Params.WindowHeight : adapter.CurrentDisplayMode.Height;
		}

		#endregion

		/// <summary>
		/// Polls every 5 ms while the controller is still reporting, giving up once the 180000
		/// countdown is ready, so reporting can finish before the game loop stops.
		/// </summary>
		public void Exit()
		{
			var cd = new CountdownTimer(180000);
			while (ErpModuleController.Instance.InReporting && !cd.Ready) System.Threading.Thread.Sleep(5);
			base.Exit();
		}

		#region Properties

		protected bool FirstTime = true;
		protected long halfRefreshRateInTicks;
		internal ErpModuleController controller;
		protected bool Scale = true;

		protected int refreshRate;
		protected long refreshRateInTicks;
		private double PixelInMmX;
		private double PixelInMmY;
		protected bool ShowServiceSignal = true;
		private SpriteBatch sb;
		private Form self = null;
		private int sensorAreaHeight;
		private int sensorAreaWidth;
		private int sensorIndentX;
		private int sensorIndentY;

		#endregion

		#region Methods

		/// <summary>
		/// Exposition textures are drawn only in the TestEnding and PreCalibration states, and the
		/// task only in Init and OnPause; other states show just black plus the service patch.
		/// </summary>
		protected override void Draw(GameTime gameTime)
		{
			GraphicsDevice.Clear(Color.Black);

			if (controller.State.ERPState == ERPState.TestEnding || controller.State.ERPState == ERPState.PreCalibration)
			{
				// background
				if (Background != null)
					DrawImage(Background, Scale);

				// zero exposition
				if (ZeroExposition != null)
					DrawImage(ZeroExposition, Scale);

				// random exposition
				if (NonZeroExposition != null)
					DrawImage(NonZeroExposition, Scale);
			}
			else if (controller.State.ERPState == ERPState.Init || controller.State.ERPState == ERPState.OnPause)
			{
				// background		
				if (Background != null)
					DrawImage(Background, Scale);

				// task
				if (Task != null)
					DrawImage(Task, Scale);
			}

			// service signal
			DrawService(ShowServiceSignal);

			base.Draw(gameTime);
		}

		/// <summary>
		/// The flag is cleared only after base.EndDraw has presented the frame, so a white patch
		/// appears in exactly the frame drawn while ShowServiceSignal was true.
		/// </summary>
		protected override void EndDraw()
		{
			// IMPORTANT!
			base.EndDraw();
			ShowServiceSignal = false;

			// check
			canStart = NonZeroExposition == null;

			// presize update
			PreRealUpdate();

			// real update
			RealUpdate();

			// post update
			PostUpdate();
		}

		protected override void Initialize()
		{
			// init dependencies
			sb = new SpriteBatch(GraphicsDevice);
			self = (Form)(Control.FromHandle(Window.Handle));
			self.ControlBox = false;
			self.TopMost = true;
			refreshRate = Win32.GetDisplayRefreshRate(GraphicsDevice.Adapter.DeviceName);
			// Ticks are 100 ns, so 10000 ticks make a millisecond; at 60 Hz this gives 166666
			// ticks per frame and 83333 for half a frame.
			refreshRateInTicks = (long)(10000 * (1000.0 / refreshRate));
			halfRefreshRateInTicks = refreshRateInTicks / 2;

			double dpiX = 96.0;
			double dpiY = 96.0;
			Win32.RetrieveSystemDpi(ref dpiX, ref dpiY);
			// Falls back to system DPI when the display's physical size is unknown; 96 dpi / 25.4
			// gives about 3.78 px per mm, so a 10 mm sensor becomes round(37.8) = 38 px.
			if (!DisplayDevicesInfo.GetPixelsInMillimeter(GraphicsDevice.Adapter.DeviceName, out PixelInMmX, out PixelInMmY))
			{
				PixelInMmX = dpiX/25.4; //дюймы 
				PixelInMmY = dpiY/25.4;
			}
			sensorAreaWidth = (int)(Math.Round(PixelInMmX*controller.Params.PhotoSensorSettings.SensorSize.Width));
			sensorAreaHeight = (int)(Math.Round(PixelInMmY*controller.Params.PhotoSensorSettings.SensorSize.Height));
			sensorIndentX = (int)(Math.Round(PixelInMmX*controller.Params.PhotoSensorSettings.IndentX));
			sensorIndentY = (int)(Math.Round(PixelInMmY*controller.Params.PhotoSensorSettings.IndentY));

			CreateServiceAreaTexture();
			base.Initialize();
		}

		protected virtual void PostUpdate()
		{
		}

		protected virtual void PreRealUpdate()
		{
		}

		protected virtual void RealUpdate()
		{
		}

		private void CreateServiceAreaTexture()
		{
			CalibrationTexture = TestBuilder.Convert(GraphicsDevice, new Bitmap(1, 1));
			serviceAreaWhiteTexture = TestBuilder.BuildInnerImage(GraphicsDevice, "White");
			serviceAreaBlackTexture = TestBuilder.BuildInnerImage(GraphicsDevice, "Black");
		}

		private void DrawImage(Texture2D img, bool scale)
		{
			int w = img.Width, h = img.Height;
			// With Scale on and ImageScaling 1, an 800x600 image on 1920x1080 gets ratio min(2.4,
			// 1.8) = 1.8, so it is drawn 1440x1080 at (240, 0); ImageScaling 0 keeps the image at
			// its native size.
			var ratio = controller.Params.ImageScaling == 0 || !scale ? 1d //
				        : controller.Params.ImageScaling*Math.Min((double)dw/w, (double)dh/h);
			var x = (int)(dw-w*ratio)/2;
			var y = (int)(dh-h*ratio)/2;

			var rect = new Rectangle(x, y, (int)(w*ratio), (int)(h*ratio));
			DrawImage(img, rect);
		}

		private void DrawImage(Texture2D img, Rectangle rect)
		{
			sb.Begin();
			sb.Draw(img, rect, Color.White);
			sb.End();
		}

		/// <summary>
		/// The patch is drawn on every frame in either colour, so the sensor sees a bright area
		/// only on marked frames.
		/// </summary>
		private void DrawService(bool draw_service_field = false)
		{
			sb.Begin();
			if (draw_service_field == true)
			{
				sb.Draw(serviceAreaWhiteTexture, new Rectangle(sensorIndentX, sensorIndentY, sensorAreaWidth, sensorAreaHeight) /* SERV_RECT */, Color.White);
			}
			else
			{
				sb.Draw(serviceAreaBlackTexture, new Rectangle(sensorIndentX, sensorIndentY, sensorAreaWidth, sensorAreaHeight) /* SERV_RECT */, Color.White);
			}
			sb.End();
		}

		/// <summary>
		/// Writes the texture as PNG into an errors folder on the desktop, which is created if
		/// missing. The file is named by the current tick count and sized to the back buffer, not
		/// to the texture.
		/// </summary>
		private void SaveImgToFile(Texture2D img)
		{
			string folder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\errors\\";
			if (!Directory.Exists(folder))
				Directory.CreateDirectory(folder);

			string file = DateTime.Now.Ticks.ToString();
			Stream screenshotStream = File.Create(folder + file + ".png");
			int sizeX = GraphicsDevice.PresentationParameters.BackBufferWidth;
			int sizeY = GraphicsDevice.PresentationParameters.BackBufferHeight;
			img.SaveAsPng(screenshotStream, sizeX, sizeY);
			screenshotStream.Dispose();
		}

		#endregion
	}
}
