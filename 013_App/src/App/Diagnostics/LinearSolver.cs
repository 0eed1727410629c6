namespace App.Diagnostics
{
	using MathNet.Numerics.LinearAlgebra;
	using MathNet.Numerics.LinearAlgebra.Double;
	using MathNet.Numerics.LinearAlgebra.Factorization;

	/// <summary>
	/// Least-squares fit of a response on the columns of a design matrix, solved through a thin QR
	/// as the experiment's input sensitivities are; the input uncertainty analysis fits the
	/// bootstrap means with it.
	/// </summary>
	internal static class LinearSolver
	{
		/// <summary>
		/// The fitted coefficients, one per design column, and the standard error of the fit (the
		/// residual spread, the square root of the residual sum of squares over the degrees of
		/// freedom left; not finite when there are no more observations than columns).
		/// </summary>
		internal struct LinearFitResult
		{
			public double[] Coefficients;

			public double StandardError;
		}

		/// <summary>
		/// Fits response ≈ design × coefficients. The design is stored column by column: column c
		/// holds cells c × n to c × n + n - 1, where n is the number of responses.
		/// </summary>
		public static void Fit(double[] response, double[] design, out LinearFitResult fit)
		{
			int rows = response.Length;
			int columns = design.Length / rows;
			Matrix<double> matrix = DenseMatrix.OfColumnMajor(rows, columns, design);
			Vector<double> observed = DenseVector.OfArray(response);
			Vector<double> coefficients = matrix.QR(QRMethod.Thin).Solve(observed);
			Vector<double> residuals = observed - matrix * coefficients;
			fit.Coefficients = coefficients.ToArray();
			fit.StandardError = System.Math.Sqrt(residuals.DotProduct(residuals) / (rows - columns));
		}
	}
}
