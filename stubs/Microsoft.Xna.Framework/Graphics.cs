// Stand-in for XNA 4.0's graphics types (Microsoft.Xna.Framework.Graphics): adapters from the
// WinForms screens, a GDI+ back buffer presented onto the game's form, bitmap textures and a
// sprite batch that draws them.
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Graphics
{
	public enum GraphicsProfile
	{
		Reach
	}

	public enum PresentInterval
	{
		Default
	}

	public enum RenderTargetUsage
	{
		PlatformContents
	}

	public enum SurfaceFormat
	{
		Color
	}

	public class PresentationParameters
	{
		public int BackBufferWidth { get; set; }

		public int BackBufferHeight { get; set; }

		public bool IsFullScreen { get; set; }

		public PresentInterval PresentationInterval { get; set; }

		public RenderTargetUsage RenderTargetUsage { get; set; }
	}

	public class DisplayMode
	{
		internal DisplayMode(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public int Width { get; private set; }

		public int Height { get; private set; }

		/// <summary>
		/// Frames per second the game loop is paced at: Xvfb has no refresh of its own, and 60 Hz
		/// is the rate the program is told for a screen off Windows.
		/// </summary>
		internal const int RefreshRate = 60;
	}

	/// <summary>
	/// One adapter per screen, named like the screen.
	/// </summary>
	public class GraphicsAdapter
	{
		private static ReadOnlyCollection<GraphicsAdapter> adapters;

		private GraphicsAdapter(Screen screen)
		{
			Screen = screen;
		}

		public static ReadOnlyCollection<GraphicsAdapter> Adapters
		{
			get
			{
				return adapters ?? (adapters = new ReadOnlyCollection<GraphicsAdapter>(
					Screen.AllScreens.OrderBy(s => !s.Primary).Select(s => new GraphicsAdapter(s)).ToList()));
			}
		}

		internal Screen Screen { get; private set; }

		public string DeviceName
		{
			get { return Screen.DeviceName; }
		}

		public DisplayMode CurrentDisplayMode
		{
			get { return new DisplayMode(Screen.Bounds.Width, Screen.Bounds.Height); }
		}
	}

	/// <summary>
	/// Draws into a back buffer bitmap; Present copies it onto the form.
	/// </summary>
	public class GraphicsDevice
	{
		private readonly Form form;
		private readonly Bitmap backBuffer;
		internal readonly System.Drawing.Graphics Target;

		internal GraphicsDevice(GraphicsAdapter adapter, PresentationParameters presentationParameters, Form form)
		{
			Adapter = adapter;
			PresentationParameters = presentationParameters;
			this.form = form;
			backBuffer = new Bitmap(presentationParameters.BackBufferWidth, presentationParameters.BackBufferHeight, PixelFormat.Format32bppArgb);
			Target = System.Drawing.Graphics.FromImage(backBuffer);
			Target.PixelOffsetMode = PixelOffsetMode.Half;
			form.Paint += (s, e) => e.Graphics.DrawImage(backBuffer, form.ClientRectangle);
		}

		public GraphicsAdapter Adapter { get; private set; }

		public PresentationParameters PresentationParameters { get; private set; }

		public void Clear(Color color)
		{
			Target.Clear(color.ToDrawing());
		}

		internal void Present()
		{
			using (var g = form.CreateGraphics())
				g.DrawImage(backBuffer, form.ClientRectangle);
		}
	}

	/// <summary>
	/// A texture held as a 32-bit ARGB bitmap.
	/// </summary>
	public class Texture2D
	{
		internal readonly Bitmap Bitmap;

		private Texture2D(Bitmap bitmap)
		{
			Bitmap = bitmap;
		}

		public Texture2D(GraphicsDevice graphicsDevice, int width, int height, bool mipMap, SurfaceFormat format)
			: this(new Bitmap(width, height, PixelFormat.Format32bppArgb))
		{
		}

		public int Width
		{
			get { return Bitmap.Width; }
		}

		public int Height
		{
			get { return Bitmap.Height; }
		}

		/// <summary>
		/// Decodes a PNG, JPEG, GIF or BMP image.
		/// </summary>
		public static Texture2D FromStream(GraphicsDevice graphicsDevice, Stream stream)
		{
			using (var image = Image.FromStream(stream))
				return new Texture2D(new Bitmap(image));
		}

		/// <summary>
		/// Sets the pixels from R, G, B, A bytes, row after row.
		/// </summary>
		public void SetData(byte[] data)
		{
			var bgra = (byte[])data.Clone();
			for (int i = 0; i + 3 < bgra.Length; i += 4)
			{
				bgra[i] = data[i + 2];
				bgra[i + 2] = data[i];
			}
			BitmapData bits = Bitmap.LockBits(new System.Drawing.Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
			for (int y = 0; y < Height; y++)
				Marshal.Copy(bgra, y * Width * 4, bits.Scan0 + y * bits.Stride, Width * 4);
			Bitmap.UnlockBits(bits);
		}

		public void SaveAsPng(Stream stream, int width, int height)
		{
			using (var scaled = new Bitmap(Bitmap, width, height))
				scaled.Save(stream, ImageFormat.Png);
		}
	}

	/// <summary>
	/// Draws textures onto the device's back buffer, alpha-blended and stretched to the target
	/// rectangle; the game draws untinted (white) only. Stretching uses the nearest texel: GDI+
	/// filters with what lies outside a texture, which would fade a small texture stretched large.
	/// </summary>
	public class SpriteBatch
	{
		private readonly GraphicsDevice device;

		public SpriteBatch(GraphicsDevice graphicsDevice)
		{
			device = graphicsDevice;
			device.Target.InterpolationMode = InterpolationMode.NearestNeighbor;
		}

		public void Begin()
		{
		}

		public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
		{
			var dest = new System.Drawing.Rectangle(destinationRectangle.X, destinationRectangle.Y, destinationRectangle.Width, destinationRectangle.Height);
			device.Target.DrawImage(texture.Bitmap, dest);
		}

		public void End()
		{
		}
	}
}
