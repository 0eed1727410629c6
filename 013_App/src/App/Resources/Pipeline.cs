/*
 * Wraps a native session: PipelineBuilder collects optional callbacks, a threshold and three
 * coefficients, and Build hands them to the Pipeline constructor, which creates the session and
 * passes each configured item to it through Dispatch in a fixed order. Send forwards data with the
 * session, and Dispose shuts it down and clears the reference. MessageCodes only holds integer
 * constants.
 */
using System;
using Resources;
using App.Diagnostics;

namespace App.Resources
{
    /// <summary>
    /// Owns a native session and registers the callbacks with it.
    /// </summary>
    class Pipeline : IDisposable
    {
        private NativeSession session;

        /// <summary>
        /// create the session and register the callbacks
        /// </summary>
        internal Pipeline(ProgressCallback progress, ErrorCallback error, CompleteCallback complete, StatusCallback status, int threshold, double[] coefficients)
        {
            session = Dispatch.C();
            // Each callback is registered under its own code only when it is supplied, so a
            // callback the builder never set is left out entirely.
            if (progress != null)
            {
                Dispatch.A(session, 100100u, progress);
            }
            if (error != null)
            {
                Dispatch.A(session, 100105u, error);
            }
            if (complete != null)
            {
                Dispatch.A(session, 100104u, complete);
            }
            if (status != null)
            {
                Dispatch.A(session, 100101u, status);
            }
            // Coefficients are optional; when set through the builder the array always has exactly
            // three entries, so indices 0 to 2 are in range.
            if (coefficients != null)
            {
                Dispatch.A(session, coefficients[0], coefficients[1], coefficients[2]);
            }
            // The threshold is passed on every build, converted to double; a builder that never
            // called SetThreshold sends 0.
            Dispatch.A(session, 100140u, (double)threshold);
            Dispatch.A(session, (object)null);
            Dispatch.G(session);
        }

        /// <summary>
        /// Sends data to the session.
        /// </summary>
        public void Send(double[] values, object state)
        {
            Dispatch.B(session, values, state);
        }

        /// <summary>
        /// Called only from ReleaseResources, and only when disposing is true.
        /// </summary>
        private void Shutdown()
        {
            Dispatch.g(session);
            Dispatch.H(session);
            Dispatch.F(session);
            session = null;
        }

        private void RegisterHandler(uint code, Delegate handler)
        {
            if (handler != null)
            {
                Dispatch.A(session, code, handler);
            }
        }

        /// <summary>
        /// Subclasses can override this; the session is shut down only on the disposing path, and
        /// no finalizer is declared here.
        /// </summary>
        protected virtual void ReleaseResources(bool disposing)
        {
            if (disposing)
            {
                Shutdown();
            }
        }

        public void Dispose()
        {
            ReleaseResources(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// A builder for the pipeline
    /// </summary>
    internal class PipelineBuilder
    {
        private ProgressCallback progress;
        private ErrorCallback error;
        private CompleteCallback complete;
        private StatusCallback status;
        private double[] coefficients;
        /// <summary>
        /// Stays 0 unless SetThreshold is called, just as coefficients stays null unless
        /// SetCoefficients is called.
        /// </summary>
        private int threshold;

        /// <summary>
        /// Sets the progress callback
        /// </summary>
        public PipelineBuilder SetProgressCallback(ProgressCallback callback)
        {
            // Every setter stores its value and returns the same builder, so calls can chain, and
            // a later call for the same item replaces the earlier value.
            progress = callback;
            return this;
        }

        /// <summary>
        /// Sets the error callback
        /// </summary>
        public PipelineBuilder SetErrorCallback(ErrorCallback callback)
        {
            error = callback;
            return this;
        }

        /// <summary>
        /// Sets the completion callback
        /// </summary>
        public PipelineBuilder SetCompleteCallback(CompleteCallback callback)
        {
            complete = callback;
            return this;
        }

        /// <summary>
        /// Sets the status callback
        /// </summary>
        public PipelineBuilder SetStatusCallback(StatusCallback callback)
        {
            status = callback;
            return this;
        }

        /// <summary>
        /// Sets the three coefficients
        /// </summary>
        public PipelineBuilder SetCoefficients(double first, double second, double third)
        {
            coefficients = new double[]{first, second, third};
            return this;
        }

        /// <summary>
        /// Sets the threshold
        /// </summary>
        public PipelineBuilder SetThreshold(int value)
        {
            threshold = value;
            return this;
        }

        /// <summary>
        /// Build the pipeline
        /// </summary>
        public Pipeline Build()
        {
            // Each call builds a new Pipeline with its own session from the current settings, so
            // the builder can be reused.
            return new Pipeline(progress, error, complete, status, threshold, coefficients);
        }
    }


    /// <summary>
    /// Message codes
    /// </summary>
    internal class MessageCodes
    {
        public const int ReadCode = 100130;

        public const int WriteCode = 100131;

        public const int ErrorCode = 100132;

        public const int StatusCode = 100133;

        public const int CancelCode = 100134;
    }
}
