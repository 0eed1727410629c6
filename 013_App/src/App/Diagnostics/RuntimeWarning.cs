using System;
using System.Collections.Generic;

namespace App.Diagnostics {
	/// <summary>
	/// Identifies one kind of warning raised during a run (e.g. "FloatingPointComparisonWarning"),
	/// together with the path of object instance names it was raised under. While a warning
	/// travels from the reporting object up to the root, each parent prepends the instance name of
	/// the child it came through, so the first name is always the instance as the current
	/// definition knows it. Two warnings are equal when id and path are equal, so a stored clone
	/// matches the warning it was copied from.
	/// </summary>
	internal class RuntimeWarning : ICloneable, IEquatable<RuntimeWarning> {
		public RuntimeWarning (string id) {
			_id = id ?? string.Empty;
			_objectNames = new List<string>();
		}

		private RuntimeWarning (RuntimeWarning other) {
			_id = other._id;
			_objectNames = new List<string>(other._objectNames);
		}

		public string Id => _id;

		/// <summary>
		/// The instance names from the outermost known object inwards, joined with ".".
		/// </summary>
		public string ObjectPath => string.Join(".", _objectNames);

		/// <summary>
		/// Prepends the instance name of the object the warning came through.
		/// </summary>
		public void A (string instanceName) {
			if (!string.IsNullOrEmpty(instanceName)) {
				_objectNames.Insert(0, instanceName);
			}
		}

		/// <summary>
		/// The outermost instance name, or null when the warning came from the definition itself.
		/// </summary>
		public string GetObjectName () => _objectNames.Count > 0 ? _objectNames[0] : null;

		public object Clone () => new RuntimeWarning(this);

		public bool Equals (RuntimeWarning other) {
			if (other is null) {
				return false;
			}
			if (ReferenceEquals(this, other)) {
				return true;
			}
			if (!string.Equals(_id, other._id, StringComparison.Ordinal) || _objectNames.Count != other._objectNames.Count) {
				return false;
			}
			for (int i = 0; i < _objectNames.Count; i++) {
				if (!string.Equals(_objectNames[i], other._objectNames[i], StringComparison.Ordinal)) {
					return false;
				}
			}
			return true;
		}

		public override bool Equals (object obj) => Equals(obj as RuntimeWarning);

		public override int GetHashCode () => StringComparer.Ordinal.GetHashCode(_id) ^ StringComparer.Ordinal.GetHashCode(ObjectPath);

		public override string ToString () => _objectNames.Count == 0 ? _id : ObjectPath + ":" + _id;

		private readonly string _id;
		private readonly List<string> _objectNames;
	}
}
