// Stand-in for XNA 4.0's Color and Rectangle (Microsoft.Xna.Framework).
namespace Microsoft.Xna.Framework
{
	public struct Color
	{
		public Color(int r, int g, int b, int a)
			: this()
		{
			R = (byte)r;
			G = (byte)g;
			B = (byte)b;
			A = (byte)a;
		}

		public byte R { get; private set; }

		public byte G { get; private set; }

		public byte B { get; private set; }

		public byte A { get; private set; }

		public static Color Black
		{
			get { return new Color(0, 0, 0, 255); }
		}

		public static Color White
		{
			get { return new Color(255, 255, 255, 255); }
		}

		internal System.Drawing.Color ToDrawing()
		{
			return System.Drawing.Color.FromArgb(A, R, G, B);
		}
	}

	public struct Rectangle
	{
		public int X;
		public int Y;
		public int Width;
		public int Height;

		public Rectangle(int x, int y, int width, int height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}
	}
}
