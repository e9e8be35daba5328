/*
 * Keeps a two-byte key log and 16 button state bytes. A button counts as pushed only when its byte
 * is exactly 0x80. Deci_push and Cancel_push also accept the Z or X keyboard key.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace jalvaNex
{
	class ALLKEY
	{
		private const int BUT_MAX = 16;
		/// <summary>
		/// Index 0 holds Bt and index 1 holds Tk; get_key_log reads either one.
		/// </summary>
		byte[] key_buffer = new byte[2];//2バイト
		byte[] button = new byte[BUT_MAX];

		public ALLKEY()
		{
			key_buffer[0] = 0x00;
			key_buffer[1] = 0x00;
		}

		public void set_key_log(byte Bt, byte Tk)
		{
			key_buffer[0] = Bt;
			key_buffer[1] = Tk;
		}

		public byte get_key_log(int i)
		{
			return key_buffer[i];
		}

		public int get_MAX()
		{
			return BUT_MAX;
		}

		public void set_button(int i, byte by)
		{
			button[i] = by;
		}

		public byte get_button(int i)
		{
			return button[i];
		}

		public bool but_push(int i)
		{
			if (button[i] == 0x80)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// The keyboard is read live on each call, and Z wins before button[i] is checked.
		/// </summary>
		public bool Deci_push(int i)
		{
			if (Keyboard.GetState().IsKeyDown(Keys.Z))
			{
				return true;
			}
			if (button[i] == 0x80)
			{
				return true;
			}
			return false;
		}

		public bool Cancel_push(int i)
		{
			if (Keyboard.GetState().IsKeyDown(Keys.X))
			{
				return true;
			}
			if (button[i] == 0x80)
			{
				return true;
			}
			return false;
		}
	}
}
