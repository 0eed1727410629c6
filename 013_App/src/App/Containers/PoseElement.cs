/*
 * Defines a pose grid object that adds six numeric parameters to the acceleration base: heading,
 * pitch, roll and an X, Y, Z start point. Each value lives in the shared numericValues array and
 * raises a change notice when set. Edits from the property grid, XML loading and code therefore
 * all pass through the same setters. The element shows the values in an Initial grid category,
 * writes and reads them as XML attributes, and creates PoseElementInstance objects.
 * MotionStateHandler reads the same values to build a starting MotionState.
 */
using AgentStatistics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using AddInContexts;
using AgentModel;
using App.Expressions3;
using App.Model;
using Engine;
using Parsing;
using PropertyGrid;
using Dorvetec.DorvetecEnums;
using ValueProviders;

namespace App.Containers
{
	internal class PoseElement : AccelerationGridObject
	{
		/// <summary>
		/// Parameters are added as heading, pitch, roll, X, Y, Z; the properties below read indices
		/// 3 through 8, and MotionStateHandler uses member numbers 3 through 8 in the same order.
		/// </summary>
		public PoseElement(string name, bool ab, bool ac) : base(name, ab, ac)
		{
			AddParameter("Heading", 0.0, ResourceStrings.PoseHeadingDescription());
			AddParameter("Pitch", 0.0, ResourceStrings.PosePitchDescription());
			AddParameter("Roll", 0.0, ResourceStrings.PoseRollDescription());
			AddParameter("X", 0.0, ResourceStrings.PoseXDescription());
			AddParameter("Y", 0.0, ResourceStrings.PoseYDescription());
			AddParameter("Z", 0.0, ResourceStrings.PoseZDescription());
		}
		#region Properties

		[Obfuscation(Exclude = true)]
		public double HeadingValue
		{
			// Reads by fixed index, so the order of parameters in the base class and this
			// constructor must stay as it is.
			get => numericValues[3];
			set
			{
				numericValues[3] = value;
				// Notifies under the property's own name, so listeners bound to HeadingValue
				// refresh.
				NotifyPropertyChanged(nameof(HeadingValue));
			}
		}
		// END PROPERTY HeadingValue

		[Obfuscation(Exclude = true)]
		public double PitchValue
		{
			get => numericValues[4];
			set
			{
				numericValues[4] = value;
				NotifyPropertyChanged(nameof(PitchValue));
			}
		}
		// END PROPERTY PitchValue

		[Obfuscation(Exclude = true)]
		public double RollValue
		{
			get => numericValues[5];
			set
			{
				numericValues[5] = value;
				NotifyPropertyChanged(nameof(RollValue));
			}
		}
		// END PROPERTY RollValue

		[Obfuscation(Exclude = true)]
		public double XValue
		{
			get => numericValues[6];
			set
			{
				numericValues[6] = value;
				NotifyPropertyChanged(nameof(XValue));
			}
		}
		// END PROPERTY XValue

		[Obfuscation(Exclude = true)]
		public double YValue
		{
			get => numericValues[7];
			set
			{
				numericValues[7] = value;
				NotifyPropertyChanged(nameof(YValue));
			}
		}
		// END PROPERTY YValue

		[Obfuscation(Exclude = true)]
		public double ZValue
		{
			get => numericValues[8];
			set
			{
				numericValues[8] = value;
				NotifyPropertyChanged(nameof(ZValue));
			}
		}
		// END PROPERTY ZValue

		[SpecialName]
		public Location2 GetPosition()
		{
			// Builds a new Location2 from the three coordinate properties; MotionStateHandler uses
			// it as the start location.
			return new Location2(XValue, YValue, ZValue);
		}

		#endregion

		#region Overrides

		public override StateValueProperty CreateInstance(StateValueList Context)
		{
			// Each call returns a new PoseElementInstance linked to this element and the given
			// list.
			return new PoseElementInstance(this, Context);
		}

		public override string GetGridObjectClassName()
		{
			return ResourceStrings.PoseElementClassName();
		}

		public override string GetGridObjectDescription()
		{
			return ResourceStrings.PoseElementDescription();
		}

		protected override int LastPropertyNumber
		{
			get
			{
				// Six less than the base value, the same count as the parameters the constructor
				// adds.
				return base.LastPropertyNumber - 6;
			}
		}

		public override GridItemList GetGridPropertyItemList(GridItemList propertyList, PropertyGridContext ExpressionContext)
		{
			// Base items come first. A new Initial category then gets one double entry per value,
			// bound to the property by a getter lambda and a setter delegate, so grid edits notify
			// like any other write.
			base.GetGridPropertyItemList(propertyList, ExpressionContext);

			PropertyGridItem category = propertyList.AddCategory(ResourceStrings.InitialCategory());

			propertyList.Add(new PropertyGridItem(ResourceStrings.InitialHeadingName(), category, HeadingValue, 0.0, Dorvetec.PropertyGridFeel.none, ResourceStrings.InitialHeadingDescription(), new GridPropertyBase<double>(() => HeadingValue,
														  delegate (double DValue) {
															  HeadingValue = DValue;
														  }, null, null, null, null, null, null, null)));

			propertyList.Add(new PropertyGridItem(ResourceStrings.InitialPitchName(), category, PitchValue, 0.0, Dorvetec.PropertyGridFeel.none, ResourceStrings.InitialPitchDescription(), new GridPropertyBase<double>(() => PitchValue,
			delegate (double DValue)
			{
				PitchValue = DValue;
			}, null, null, null, null, null, null, null)));

			propertyList.Add(new PropertyGridItem(ResourceStrings.InitialRollName(), category, RollValue, 0.0, Dorvetec.PropertyGridFeel.none, ResourceStrings.InitialRollDescription(), new GridPropertyBase<double>(() => RollValue,
			delegate (double DValue)
			{
				RollValue = DValue;
			}, null, null, null, null, null, null, null)));

			propertyList.Add(new PropertyGridItem(ResourceStrings.InitialXName(), category, XValue, 0.0, Dorvetec.PropertyGridFeel.none, ResourceStrings.InitialXDescription(), new GridPropertyBase<double>(() => XValue,
			delegate (double DValue)
			{
				XValue = DValue;
			}, null, null, null, null, null, null, null)));

			propertyList.Add(new PropertyGridItem(ResourceStrings.InitialYName(), category, YValue, 0.0, Dorvetec.PropertyGridFeel.none, ResourceStrings.InitialYDescription(), new GridPropertyBase<double>(() => YValue,
			delegate (double DValue)
			{
				YValue = DValue;
			}, null, null, null, null, null, null, null)));

			propertyList.Add(new PropertyGridItem(ResourceStrings.InitialZName(), category, ZValue, 0.0, Dorvetec.PropertyGridFeel.none, ResourceStrings.InitialZDescription(), new GridPropertyBase<double>(() => ZValue,
			delegate (double DValue)
			{
				ZValue = DValue;
			}, null, null, null, null, null, null, null)));

			return propertyList;
		}

		public override int IconIndex
		{
			get
			{
				return 3;
			}
		}

		public override UnitType GetUnitTypeForParameter(int index)
		{
			// For length, volume and weight elements, parameter 0 takes the matching rate unit and
			// coordinates 6 to 8 take the element's own unit; a volume element, for example, maps
			// index 7 to Volume. All other indices, the angles 3 to 5 among them, and all other
			// unit types go to the base.
			if (GetUnitType() == UnitType.Length)
			{
				switch (index)
				{
					case 0: return UnitType.TravelRate;
					case 6:
					case 7:
					case 8: return UnitType.Length;
				}
			}
			else if (GetUnitType() == UnitType.Volume)
			{
				switch (index)
				{
					case 0: return UnitType.VolumeFlowRate;
					case 6:
					case 7:
					case 8: return UnitType.Volume;
				}
			}
			else if (GetUnitType() == UnitType.Weight)
			{
				switch (index)
				{
					case 0: return UnitType.WeightFlowRate;
					case 6:
					case 7:
					case 8: return UnitType.Weight;
				}
			}
			return base.GetUnitTypeForParameter(index);
		}

		protected override void WriteXmlAttributes(XmlWriter writer, XmlWriteContext context)
		{
			base.WriteXmlAttributes(writer, context);
			// Each value is written under its Initial attribute name with 0.0 passed as the
			// default; ReadXmlAttributes uses the same names.
			XmlHelper.WriteAttribute(writer, "InitialHeading", HeadingValue, 0.0);
			XmlHelper.WriteAttribute(writer, "InitialPitch", PitchValue, 0.0);
			XmlHelper.WriteAttribute(writer, "InitialRoll", RollValue, 0.0);
			XmlHelper.WriteAttribute(writer, "InitialX", XValue, 0.0);
			XmlHelper.WriteAttribute(writer, "InitialY", YValue, 0.0);
			XmlHelper.WriteAttribute(writer, "InitialZ", ZValue, 0.0);
		}
		
		protected override void ReadXmlAttributes(XmlReader reader, LoadContext context)
		{
			// Base attributes are read first, and each value then goes through its property
			// setter, so loading raises the same change notices as editing.
			base.ReadXmlAttributes(reader, context);
			XmlHelper.ReadAttribute(reader, "InitialHeading", DValue => HeadingValue = DValue);
			XmlHelper.ReadAttribute(reader, "InitialPitch", DValue => PitchValue = DValue);
			XmlHelper.ReadAttribute(reader, "InitialRoll", DValue => RollValue = DValue);
			XmlHelper.ReadAttribute(reader, "InitialX", DValue => XValue = DValue);
			XmlHelper.ReadAttribute(reader, "InitialY", DValue => YValue = DValue);
			XmlHelper.ReadAttribute(reader, "InitialZ", DValue => ZValue = DValue);
		}

		#endregion
	}
}
