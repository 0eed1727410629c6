using System;

namespace Containers {
    /// <summary>
    /// Segments are numbered in time order: 0 is the lead-in, odd indices are pulses, even indices
    /// between them are gaps, and 2 * PulseCount is the tail. With no pulses, the tail is segment
    /// 1.
    /// </summary>
    public struct PulseTrain : IEquatable<PulseTrain> {
        /// <summary>Initializes a new instance of the <see cref="PulseTrain"/> structure.</summary>
        /// <param name="pulseCount">The number of pulses.</param>
        /// <param name="pulseWidth">The duration of a single pulse.</param>
        /// <param name="leadIn">The time before the first pulse starts.</param>
        /// <param name="gapWidth">The time between the end of one pulse and the start of the next.</param>
        /// <param name="tailTime">The time after the last pulse ends.</param>
        public PulseTrain(int pulseCount, double pulseWidth, double leadIn, double gapWidth, double tailTime) {
            this.PulseCount = pulseCount;
            this.PulseWidth = pulseWidth;
            this.LeadIn = leadIn;
            this.GapWidth = gapWidth;
            this.TailTime = tailTime;
            // Math.Max keeps zero pulses from counting minus one gap. For example, 3 pulses of 2
            // with LeadIn 1, GapWidth 3 and TailTime 4 give 1 + 6 + 6 + 4 = 17.
            this.TotalDuration = this.LeadIn + this.PulseCount * this.PulseWidth + Math.Max(this.PulseCount - 1, 0) * this.GapWidth + this.TailTime;
        }

        public int PulseCount { get; }
        public double PulseWidth { get; }
        public double LeadIn { get; }
        public double GapWidth { get; }
        public double TailTime { get; }
        public double TotalDuration { get; }

        /// <summary>Calculates the pulse number that belongs to a segment index.</summary>
        /// <param name="segmentIndex">The segment index.</param>
        /// <returns>The one-based pulse number, or 0 when the segment is not a pulse.</returns>
        public int PulseNumberAt(long segmentIndex) {
            if (this.PulseCount == 0) {
                return 0;
            }

            long result = Math.DivRem(segmentIndex, 2L, out long rem);
            if (rem == 0) {
                return 0;
            }

            return (int)result + 1;
        }

        /// <summary>Calculates the segment index at the given time.  Times before the first pulse give 0;
        /// times at or after the end of the train give -1.</summary>
        /// <param name="validPosition">The time.</param>
        /// <returns>The segment index or -1.</returns>
        public long PulseIndexAtTime(double validPosition) {
            // Negative times fall in segment 0, and so does time 0 even when LeadIn is 0.
            if (validPosition == 0 || validPosition < this.LeadIn) {
                return 0;
            }

            if (validPosition < this.TotalDuration - this.TailTime) {
                // Each pulse and the gap after it form one period. The remainder within that
                // period separates pulse from gap. For example, with LeadIn 1, PulseWidth 2,
                // GapWidth 3 and time 4, the period is 0 and the remainder 3 is at least 2, so the
                // result is gap segment 2.
                long thePiece = (long)Math.Floor((validPosition - this.LeadIn) / (this.PulseWidth + this.GapWidth));
                double value = (validPosition - this.LeadIn) % (this.PulseWidth + this.GapWidth);
                return thePiece * 2 + 1 + (value >= this.PulseWidth ? 1 : 0);
            }

            // This covers the tail.
            if (validPosition < this.TotalDuration) {
                if (this.PulseCount == 0) {
                    return 1;
                }

                return this.PulseCount * 2;
            }

            return -1;
        }

        public double EdgeTime(long n) {
            long notches = this.PulseCount == 0 ? 1 : this.PulseCount * 2L;
            // Indices outside 0 to the tail index give NaN rather than an exception.
            if (n < 0 || n > notches) {
                return double.NaN;
            }

            if (n == 0) {
                return 0;
            }

            if (n < notches) {
                int pulses = (int)Math.DivRem(n, 2L, out long rem);
                if (rem == 0) {
                    // This is the start of a gap after pulse number "pulses". For n = 2 it gives
                    // LeadIn + PulseWidth.
                    return this.LeadIn + (pulses * this.PulseWidth) + ((pulses - 1) * this.GapWidth);
                }

                return this.LeadIn + pulses * (this.PulseWidth + this.GapWidth);
            }

            return this.TotalDuration - this.TailTime;
        }

        public double EdgeDuration(long n) {
            long notches = this.PulseCount == 0 ? 1 : this.PulseCount * 2L;
            if (n < 0 || n > notches) {
                return double.NaN;
            }

            if (n == 0) {
                return this.LeadIn;
            }

            if (n < notches) {
                if (n % 2 == 0) {
                    return this.GapWidth;
                }

                return this.PulseWidth;
            }

            return this.TailTime;
        }

        /// <summary>The object is equal if it is a pulse train with exactly the same parameters.</summary>
        /// <param name="obj">The object that we are testing for equality</param>
        /// <returns>True or False</returns>
        public override bool Equals(object obj) {
            if (obj is PulseTrain distribution) {
                return this.Equals(distribution);
            }

            return false;
        }

        /// <summary>A hash that is based on PulseCount, PulseWidth, LeadIn, GapWidth and TailTime</summary>
        /// <returns>int</returns>
        public override int GetHashCode() {
            return (((((unchecked((17 * 23) ^ this.PulseCount.GetHashCode()) * 23) ^ this.PulseWidth.GetHashCode()) * 23) ^
                     this.LeadIn.GetHashCode()) * 23 ^ this.GapWidth.GetHashCode()) * 23 ^ this.TailTime.GetHashCode();
        }

        /// <summary>Indicates whether the current pulse train is equal to another pulse train.</summary>
        /// <param name="other">A pulse train to compare with this object.</param>
        /// <returns>True if all parameters are equal.</returns>
        public bool Equals(PulseTrain other) {
            return
              this.PulseCount == other.PulseCount &&
              this.PulseWidth == other.PulseWidth &&
              this.LeadIn == other.LeadIn &&
              this.GapWidth == other.GapWidth &&
              this.TailTime == other.TailTime;
        }
    }
}
