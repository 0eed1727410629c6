namespace App.Collections {
	internal static class MathHelper {
		public static float Tanh(float value) {
			return System.MathF.Tanh(value);
		}
	}
}
