namespace App.Tokens
{
	/// <summary>
	/// Common base class for parentable rectangles.
	/// </summary>
	internal abstract class RotationAwareShape : App.Drawing.Shape, App.Model2.IRotationBehavior
	{
		/// <summary> Value of the <see cref="ParentRotationChangesLocation" /> property. </summary>
		private bool parentRotationChangesLocation = true;

		/// <summary> Value of the <see cref="ParentRotationChangesOrientation" /> property. </summary>
		private bool parentRotationChangesOrientation = true;

		/// <summary>
		/// Gets a value indicating whether the parent's rotation place this object relative to the
		/// parent.
		/// </summary>
		/// <value>
		/// <c>true</c>if the parent's rotation changes the model object's location;<c>false</c>
		/// otherwise.
		/// </value>
		public bool SupportsRotationChangesLocation
		{
			get
			{
				// The location option applies only when the shape is attached or the context is
				// ExternalInfo.
				return ((this as App.Model2.IAttachable)?.IsAttached ?? false) || this.context is ExternalInfo;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the parent's rotation place this object relative to the
		/// parent.
		/// </summary>
		/// <value>
		/// <c>true</c>if the parent's rotation changes the model object's location;<c>false</c> otherwise.
		/// </value>
		public bool ParentRotationChangesLocation
		{
			get
			{
				return this.parentRotationChangesLocation;
			}
			set
			{
				this.parentRotationChangesLocation = value;
				this.context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
			}
		}

		/// <summary>
		/// Gets a value indicating whether the parent's rotation can change this object's orientation.
		/// </summary>
		/// <value>
		/// <c>true</c>if the parent's rotation changes the model object's orientation;<c>false</c>
		/// otherwise.
		/// </value>
		public bool SupportsRotationChangesOrientation
		{
			get
			{
				return ((this as App.Model2.IAttachable)?.IsAttached ?? false) || this.context is ExternalInfo;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the parent's rotation changes this object's orientation.
		/// </summary>
		/// <value>
		/// <c>true</c>if the parent's rotation changes the model object's orientation;<c>false</c> otherwise.
		/// </value>
		public bool ParentRotationChangesOrientation
		{
			get
			{
				return this.parentRotationChangesOrientation;
			}
			set
			{
				this.parentRotationChangesOrientation = value;
				this.context.NotifyChanged(this, AgentPopulations.ChangeKind.ObjectChangeKind.EfD, true);
			}
		}

		/// <summary>
		/// Writes the attributes to XML.
		/// </summary>
		/// <param name="writer">The XmlWriter to use.</param>
		/// <param name="modelWriter">The ModelEntity context.</param>
		protected override void WriteAttributesToXml(System.Xml.XmlWriter writer, Displays.ModelWriter modelWriter)
		{
			base.WriteAttributesToXml(writer, modelWriter);
			// Only a false value is written, and only where the option applies. A missing
			// attribute reads back as true.
			if (this.SupportsRotationChangesLocation && !this.ParentRotationChangesLocation)
			{
				Parsing.XmlHelper.a(writer, "RotationChangesLocation", this.ParentRotationChangesLocation);
			}
			if (this.SupportsRotationChangesOrientation && !this.ParentRotationChangesOrientation)
			{
				Parsing.XmlHelper.a(writer, "RotationChangesOrientation", this.ParentRotationChangesOrientation);
			}
		}

		/// <summary>
		/// Reads the attributes from XML.
		/// </summary>
		/// <param name="reader">The XmlReader.</param>
		/// <param name="modelReader">The context to use when reading.</param>
		protected override void ReadAttributesFromXml(System.Xml.XmlReader reader, Displays.ModelReader modelReader)
		{
			base.ReadAttributesFromXml(reader, modelReader);
			// Files reporting L() below 229 carry no such attribute, so both options are forced to
			// false instead of the true default.
			if (modelReader.L() < 229)
			{
				this.ParentRotationChangesLocation = false;
			}
			else
			{
				Parsing.XmlHelper.A(reader, "RotationChangesLocation", new System.Action<bool>(this.ReadRotationChangesLocation));
			}
			if (modelReader.L() < 229)
			{
				this.ParentRotationChangesOrientation = false;
			}
			else
			{
				Parsing.XmlHelper.A(reader, "RotationChangesOrientation", new System.Action<bool>(this.ReadRotationChangesOrientation));
			}
		}

		/// <summary>
		/// Copies common data to copy.
		/// </summary>
		/// <param name="copy">The copy.</param>
		protected void CopyRotationSettingsTo(RotationAwareShape copy)
		{
			// Uses the setters, so the copy's context is notified. The copy must therefore have a
			// context.
			copy.ParentRotationChangesLocation = this.ParentRotationChangesLocation;
			copy.ParentRotationChangesOrientation = this.ParentRotationChangesOrientation;
		}

		/// <summary> Callback for reading XML. </summary>
		/// <param name="value"> The value. </param>
		private void ReadRotationChangesLocation(bool value)
		{
			this.ParentRotationChangesLocation = value;
		}

		/// <summary> Callback for reading XML. </summary>
		/// <param name="value"> The value. </param>
		private void ReadRotationChangesOrientation(bool value)
		{
			this.ParentRotationChangesOrientation = value;
		}

		/// <summary> Initializes a new instance of the <see cref="RotationAwareShape"/> class. </summary>
		protected RotationAwareShape(AldaLix.Vector3 point0, AldaLix.Vector3 point1, Displays.GraphicsContainer context) : base(point0, point1, context)
		{
		}
	}
}
