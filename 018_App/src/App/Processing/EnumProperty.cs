/*
 * An enum-valued property with three pieces of state: the raw text dXG, the numeric result cwU and
 * the resolved EnumValue. CompileValue first matches dXC against the definition's display strings
 * (Bv). If that fails, it checks the enum member names and sets cwU and EnumValue, or returns an
 * error string. StringValue turns cwU back into a display string, falling back to the raw text.
 * GetDoubleValue resolves the value at run time and converts it to an int.
 */
namespace App.Processing
{
    using System;
    using Extensibility;
    using GridData;
    using Native.Interop;
    using Notifications;
    using Outflow;
    using ParameterGrid;
    using PooledBuffers;
    using ReplicationResolution;
    using Dorvetec;
    using GalteZa;
    using Attachment = App.Model.PropertyInstance;
    using AssociatedObject = App.Facility.ObjectRunSpace;

    public class EnumProperty : qU, IGridItemPropertyProvider
    {
        public Enum EnumValue;

        public EnumProperty(EnumPropertyDefinition propertyDefinition, OS owner) : base(propertyDefinition, owner)
        {
            EnumPropertyDefinition definition = (EnumPropertyDefinition) this.ax();
            // EnumValue starts from the definition's BV() so it is set before any compile.
            this.EnumValue = definition.BV();
        }

        public override GridItem GetGridItemProperties(Or A_0)
        {
            // The grid shows the property as a list, with getter and setter delegates over dXG and
            // list values from GetListValues.
            return new GridItem(this.ax().Name, this.ax().GetCategory(A_0), this.dXG, this.b(A_0), PropertyGridFeel.list, this.ax().GetDisplayName(A_0), this.ax().GetDescription(A_0, false), new Ob<string>(this, new Func<string>(this.GetRawValue), new Action<string>(this.SetRawValue), new Func<string[]>(this.GetListValueArray), new Func<ReferenceEntry[]>(this.GetCandidatePropertyReferences)));
        }

        public override ReferenceEntry[] GetCandidatePropertyReferences()
        {
            // Candidates are only EnumPropertyDefinition properties whose Bu() enum type equals
            // this one's.
            return this.A(typeof(EnumPropertyDefinition), new Predicate<BaseProperty>(this.HasSameEnumType));
        }

        public override object GetNativeObject() => 
            this.dXG;

        public override void SetCultureInvariantStringValue(string A_0, Attachment.fza A_1)
        {
            EnumPropertyDefinition definition = (EnumPropertyDefinition) this.ax();
            // The text is translated through definition.A with cxP only when cxo is fyz.cxn;
            // otherwise it is stored unchanged.
            if (A_1.cxo == Attachment.fyz.cxn)
            {
                A_0 = definition.A(A_0, A_1.cxP);
            }
            base.SetCultureInvariantStringValue(A_0, A_1);
        }

        internal override bool IsEquivalentForCopyTo(Attachment A_0) => 
            base.IsEquivalentForCopyTo(A_0) && ((this.ax() as EnumPropertyDefinition).Bu() == (A_0.ax() as EnumPropertyDefinition).Bu());

        public override void UpdateForNewPropertyDefinition()
        {
            // This resets only the raw text to the definition default; cwU and EnumValue are left
            // until the next compile.
            this.dXG = this.ax().DefaultString;
        }

        public Enum ResolveEnumValue(IObjectRunContext A_0, AssociatedObject A_1) => 
            this.ResolveEnumValue(A_0, A_1, -1);

        public Enum ResolveEnumValue(IObjectRunContext A_0, AssociatedObject A_1, int A_2)
        {
            return (Enum) base.A(A_0, A_1, A_2);
        }

        public override double GetDoubleValue(IExecutionContext pref)
        {
            IObjectRunContext runContext = null;
            AssociatedObject associated = null;
            int index = -1;
            // Only an aM context supplies a run context, object and index; any other context
            // resolves with nulls and -1.
            aM context = pref as aM;
            if (context != null)
            {
                context.e();
                runContext = context.a();
                associated = context.b();
                context.C();
                index = context.D();
            }
            Enum value = this.ResolveEnumValue(runContext, associated, index);
            try
            {
                // The result is always a whole number. Any conversion failure, such as a null
                // value, yields 0.0.
                return (int) Convert.ChangeType(value, typeof(int));
            }
            catch
            {
                return 0.0;
            }
        }

        public override string StringValue
        {
            get
            {
                // References and a negative cwU fall back to the raw text. A negative cwU includes
                // the -1 that CompileValue sets before matching.
                if (!this.IsAReference() && (this.cwU >= 0.0))
                {
                    EnumPropertyDefinition definition = (EnumPropertyDefinition) this.ax();
                    // cwU is used as a position in Bv(). For example, cwU 2 with three display
                    // strings returns Bv()[2], and an empty entry falls back to dXG.
                    if (this.cwU < definition.Bv().Length)
                    {
                        string str = definition.Bv()[(int) this.cwU];
                        if (!string.IsNullOrEmpty(str))
                        {
                            return str;
                        }
                    }
                }
                return base.dXG;
            }
            set
            {
                base.dXG = value;
            }
        }

        public override string CompileValue()
        {
            this.Be();
            // Reset so that a failed compile leaves StringValue showing the raw text.
            this.cwU = -1.0;
            EnumPropertyDefinition definition = (EnumPropertyDefinition) this.ax();
            int[] numArray = definition.Bw();
            int index = 0;
            // Bv() and Bw() are read in parallel. If Bv()[1] matches and Bw()[1] is 5, cwU becomes
            // 5 and EnumValue becomes Bu()'s value 5.
            foreach (string str in definition.Bv())
            {
                if (StringUtil.a(this.dXC, str))
                {
                    this.cwU = numArray[index];
                    this.EnumValue = (Enum) Enum.ToObject(definition.Bu(), (int) this.cwU);
                    return null;
                }
                index++;
            }
            // A null return means success; any other returned string is an error message.
            string name = this.n(this.dXC);
            if (name == "")
            {
                return StringResources.MC();
            }
            // When A reports a match for the name, the method returns success without setting cwU
            // or EnumValue.
            if (this.A<EnumPropertyDefinition>(name, Attachment.fze.cxr))
            {
                return null;
            }
            if (name.Contains("."))
            {
                return StringResources.nK();
            }
            // Enum.IsDefined and Enum.Parse compare names case-sensitively here.
            if (Enum.IsDefined(definition.Bu(), name))
            {
                this.EnumValue = (Enum) Enum.Parse(definition.Bu(), name);
            }
            else
            {
                return StringResources.nx();
            }
            // cwU takes the Bw() entry at the name's position in GetNames. If StringUtil.a matches
            // no name, cwU stays -1 even though EnumValue is set.
            string[] names = Enum.GetNames(definition.Bu());
            int num2 = 0;
            foreach (string str2 in names)
            {
                if (StringUtil.a(name, str2))
                {
                    this.cwU = numArray[num2];
                    break;
                }
                num2++;
            }
            return null;
        }

        public override object GetObjectValue => 
            this.EnumValue;

        public override bool ShouldRecompileWhenGivenNewDefinition =>
            true;

        public override bool CanChangeValueDueToDefaultChange =>
            true;

        private string GetRawValue() => 
            this.dXG;

        private void SetRawValue(string A_0)
        {
            this.dXG = A_0;
        }

        private string[] GetListValueArray() => 
            this.GetListValues();

        private bool HasSameEnumType(BaseProperty property)
        {
            // Two properties count as the same type when their definitions report the same Bu()
            // enum type.
            return (property as EnumPropertyDefinition).Bu() == (this.ax() as EnumPropertyDefinition).Bu();
        }
    }
}
