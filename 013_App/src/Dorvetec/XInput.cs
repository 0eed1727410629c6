/*
 * Reads gamepad state through the native XInputGetState call, with structs laid out byte for byte
 * to match the native layout. GetState returns whatever the call filled in, even on failure, and
 * traces an error code only when it differs from the previous call's code. IsConnected makes the
 * same call and only reports whether it succeeded.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Dorvetec
{
	public static class XInput
	{
		private const string DLL_NAME = "xinput1_4.dll";
		private const int ERROR_SUCCESS = 0;

		/// <summary>
		/// Result of the previous GetState call, shared by every slot; it only suppresses repeated
		/// trace messages, and IsConnected never updates it.
		/// </summary>
		private static int LastError;

		#region **Xinput.dll interop calls
		[DllImport(DLL_NAME, EntryPoint = "XInputGetState")]
		private static extern int GetState(int controllerIndex, ref XInputState state);
		#endregion

		public static XInputState GetState(int userIndex)
		{
			var state = new XInputState();
			var result = GetState(userIndex, ref state);

			// E.g. two failed polls with the same code in a row are traced once; a success stores
			// zero, so the next failure is traced again.
			if ((result != ERROR_SUCCESS) && LastError != result)
			{
				System.Diagnostics.Trace.WriteLine($"Failed to get xinput state. Error code: {result}");
			}
			LastError = result;
			return state;
		}

		public static bool IsConnected(int userIndex)
		{
			// The filled-in state is discarded here; only the return code matters.
			XInputState inputState = new XInputState();
			
			var result = GetState(userIndex, ref inputState);

			return result == ERROR_SUCCESS;
		}

		/// <summary>
		/// Packet number at offset 0 and the gamepad block at offset 4 mirror the native struct.
		/// </summary>
		[StructLayout(LayoutKind.Explicit)]
		public struct XInputState
		{
			[FieldOffset(0)]
			public int PacketNumber;

			[FieldOffset(4)]
			public XInputGamepad Gamepad;
		}

		[StructLayout(LayoutKind.Explicit)]
		public struct XInputGamepad
		{
			[FieldOffset(0)]
			[MarshalAs(UnmanagedType.I2)]
			public UInt16 Buttons;

			[FieldOffset(2)]
			[MarshalAs(UnmanagedType.I1)]
			public byte LeftTrigger;

			[FieldOffset(3)]
			[MarshalAs(UnmanagedType.I1)]
			public byte RightTrigger;

			[FieldOffset(4)]
			[MarshalAs(UnmanagedType.I2)]
			public short LeftThumbX;

			[FieldOffset(6)]
			[MarshalAs(UnmanagedType.I2)]
			public short LeftThumbY;

			[FieldOffset(8)]
			[MarshalAs(UnmanagedType.I2)]
			public short RightThumbX;

			[FieldOffset(10)]
			[MarshalAs(UnmanagedType.I2)]
			public short RightThumbY;


			public bool IsButtonPressed(GamepadButtonFlags buttonFlags)
			{
				// True only if every bit in buttonFlags is set; e.g. Buttons 0x3000 matches
				// ButtonA (0x1000) and ButtonA|ButtonB, but not ButtonX.
				return (Buttons & (int)buttonFlags) == (int)buttonFlags;
			}
		}



		[Flags]
		public enum GamepadButtonFlags
		{
			Up = 0x0001,
			Down = 0x0002,
			Left = 0x0004,
			Right = 0x0008,
			Start = 0x0010,
			Back = 0x0020,
			LeftThumb = 0x0040,
			RightThumb = 0x0080,
			LeftShoulder = 0x0100,
			RightShoulder = 0x0200,
			ButtonA = 0x1000,
			ButtonB = 0x2000,
			ButtonX = 0x4000,
			ButtonY = 0x8000,
		}
	}
}
