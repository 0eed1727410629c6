/*
 * Receives trace output, runtime warnings and runtime errors; TraceFlag tells whether tracing is
 * on. Each method comes as an overload pair in which one form takes an extra double argument.
 */
using App.Elements;
using App.Tokens;
using App.Facility;
using App.Diagnostics;
using App.Model;

using AutoCompleteProviders;

namespace Engine
{
	interface ITraceSink
	{
		/// <summary>
		/// Callers can read this before building trace text, so they skip the formatting when
		/// tracing is off.
		/// </summary>
		bool TraceFlag { get; }
		void traceMethod(TokenRunSpace p0, ExperimentPhase p1, string p2);
		void traceMethod(double p0, TokenRunSpace p1, ExperimentPhase p2, string p3);
		void runtimeWarningHandler(ObjectRunSpace p0, RuntimeWarning p1, TokenRunSpace p2, string p3, string p4, string p5);
		void runtimeWarningHandler(ObjectRunSpace p0, RuntimeWarning p1, double p2, TokenRunSpace p3, string p4, string p5, string p6);
		void runtimeErrorHandler(IRunSpaceContext runSpaceContext, ObjectInstance p1, PropertyInstance p2, string message, ElementRunSpace p4);
		void runtimeErrorHandler(double p0, IRunSpaceContext p1, ObjectInstance p2, PropertyInstance p3, string p4, ElementRunSpace foreignElementRunSpace);
	}
}
