// Stand-in for XNA 4.0's keyboard input (Microsoft.Xna.Framework.Input), fed from the game form's
// key events.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Xna.Framework.Input
{
	/// <summary>
	/// Key codes; the values are the Windows virtual-key codes.
	/// </summary>
	public enum Keys
	{
		Space = 32,
		Escape = 27,
		V = 86
	}

	public static class Keyboard
	{
		private static readonly HashSet<Keys> pressed = new HashSet<Keys>();

		public static KeyboardState GetState()
		{
			lock (pressed)
				return new KeyboardState(pressed.ToArray());
		}

		internal static void SetKey(Keys key, bool down)
		{
			lock (pressed)
			{
				if (down)
					pressed.Add(key);
				else
					pressed.Remove(key);
			}
		}
	}

	public struct KeyboardState
	{
		private readonly Keys[] keys;

		internal KeyboardState(params Keys[] keys)
		{
			this.keys = keys;
		}

		public bool IsKeyDown(Keys key)
		{
			return keys != null && keys.Contains(key);
		}
	}
}
