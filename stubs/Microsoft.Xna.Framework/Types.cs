// Stand-in for XNA 4.0's Color and Rectangle (Microsoft.Xna.Framework).
namespace Microsoft.Xna.Framework
{
	public struct Color
	{
		private readonly System.Drawing.Color value;

		private Color(System.Drawing.Color value)
		{
			this.value = value;
		}

		public static Color Black
		{
			get { return new Color(System.Drawing.Color.Black); }
		}

		public static Color White
		{
			get { return new Color(System.Drawing.Color.White); }
		}

		internal System.Drawing.Color ToDrawing()
		{
			return value;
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
