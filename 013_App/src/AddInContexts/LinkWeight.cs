namespace AddInContexts {
    using System;

	/// <summary>
	/// Represents an outbound connector element of an object.
	/// </summary>
	internal struct LinkWeight : System.IEquatable<global::AddInContexts.LinkWeight> {

		/// <summary>
		/// The object element for which this struct represents.
		/// </summary>
		public readonly global::App.Containers.LinkRuntime Link;

		/// <summary>
		/// This is a reflection of the <see cref="global::App.Containers.LinkRuntime.GetTravelDelay(global::App.Containers.TravelingEntity, bool)"/> method call.
		/// </summary>
		public readonly double Weight;

		public LinkWeight(global::App.Containers.LinkRuntime link, double weight) {
			this.Link = link;
			this.Weight = weight;
		}

		/// <summary>
		/// Uses the same fields as Equals, so equal values hash the same. Link must not be null.
		/// </summary>
		public override int GetHashCode() {
			return this.Link.GetHashCode() ^ this.Weight.GetHashCode();
		}

		public override bool Equals(object other) {
			if (!(other is global::AddInContexts.LinkWeight)) {
				return false;
			}
			global::AddInContexts.LinkWeight otherWeight = (global::AddInContexts.LinkWeight)other;
			// Links are compared by reference. A NaN weight never equals itself, so Equally
			// entries are never equal.
			return object.ReferenceEquals(otherWeight.Link, this.Link) 
                && otherWeight.Weight == this.Weight;
		}

		public bool Equals(global::AddInContexts.LinkWeight other) {
			return object.ReferenceEquals(other.Link, this.Link) 
                && other.Weight == this.Weight;
		}
	}
}
