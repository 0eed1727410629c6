// Stand-in for the RLM licence library (the native licence client and its wrapper), which no
// registry serves. It always refuses: it opens no handle, checks out no licence, lists no
// feature, activates no key and answers every status query with the refusal code.
using System;
using System.Runtime.InteropServices;

namespace Timeline
{
	public static class RlmNative
	{
		/// <summary>
		/// The status every call answers: no licence. Callers treat any nonzero status as refused.
		/// </summary>
		public const int NoLicence = -2;

		private static readonly IntPtr noLicenceText = Marshal.StringToHGlobalAnsi("No licence: the licence library is not available, so no licence can be granted.");

		public delegate void HeartbeatCallback(IntPtr handle, IntPtr license, int status, IntPtr data);

		// Opening and closing the library: no handle is ever opened.

		public static IntPtr A(string licenseDirectory, string version, string options) => IntPtr.Zero;

		public static int A(IntPtr handle) => NoLicence;

		public static void b(IntPtr handle) { }

		/// <summary>
		/// Sets ("NAME=value") or clears ("NAME=") a variable of the process environment.
		/// </summary>
		public static int A(string environmentSetting)
		{
			int separator = environmentSetting.IndexOf('=');
			if (separator <= 0)
				return -1;

			string value = environmentSetting.Substring(separator + 1);
			Environment.SetEnvironmentVariable(environmentSetting.Substring(0, separator), value.Length > 0 ? value : null);
			return 0;
		}

		public static int A(IntPtr handle, int intervalSeconds, int count, HeartbeatCallback callback) => NoLicence;

		// Checkout and checkin: no licence is ever checked out.

		public static IntPtr A(IntPtr handle, string feature, string version, int count) => IntPtr.Zero;

		public static int a(IntPtr license) => NoLicence;

		public static void B(IntPtr license) { }

		// Activation: every key is refused.

		public static int A(IntPtr handle, string activationUrl, string key, int count, byte[] response, IntPtr options) => NoLicence;

		// Error texts.

		public static IntPtr A(int status, byte[] buffer) => noLicenceText;

		public static IntPtr A(IntPtr license, IntPtr handle, byte[] buffer) => noLicenceText;

		public static string aY(IntPtr text) => text == IntPtr.Zero ? null : Marshal.PtrToStringAnsi(text);

		// Host properties: none.

		public static IntPtr A(IntPtr handle, int property, byte[] buffer) => IntPtr.Zero;

		// Properties of a checked-out licence: there is none, so no text and no count.

		public static IntPtr H(IntPtr license) => IntPtr.Zero;

		public static IntPtr K(IntPtr license) => IntPtr.Zero;

		public static IntPtr R(IntPtr license) => IntPtr.Zero;

		public static IntPtr S(IntPtr license) => IntPtr.Zero;

		public static IntPtr T(IntPtr license) => IntPtr.Zero;

		public static IntPtr V(IntPtr license) => IntPtr.Zero;

		public static IntPtr Y(IntPtr license) => IntPtr.Zero;

		public static IntPtr h(IntPtr license) => IntPtr.Zero;

		public static int m(IntPtr license) => 0;

		public static int s(IntPtr license) => 0;

		public static int t(IntPtr license) => 0;

		public static int x(IntPtr license) => 0;

		// The list of licensed features: always empty.

		public static IntPtr a(IntPtr handle, string feature, string version) => IntPtr.Zero;

		public static void Z(IntPtr products) { }

		public static int z(IntPtr products) => NoLicence;

		public static void y(IntPtr products) { }

		public static IntPtr aA(IntPtr products) => IntPtr.Zero;

		public static IntPtr aB(IntPtr products) => IntPtr.Zero;

		public static IntPtr aC(IntPtr products) => IntPtr.Zero;

		public static IntPtr aG(IntPtr products) => IntPtr.Zero;

		public static IntPtr aO(IntPtr products) => IntPtr.Zero;

		public static IntPtr ab(IntPtr products) => IntPtr.Zero;

		public static IntPtr ac(IntPtr products) => IntPtr.Zero;

		public static int aD(IntPtr products) => 0;

		public static int aE(IntPtr products) => 0;

		public static int aQ(IntPtr products) => 0;

		public static int aR(IntPtr products) => 0;

		public static int an(IntPtr products) => 0;

		public static int aq(IntPtr products) => 0;

		public static int ar(IntPtr products) => 0;
	}
}
