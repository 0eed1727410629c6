/*
 * Base for named lists whose items are strings kept in column 0 of the rows of the first property
 * group, a RepeatGroup. Subclasses supply the list kind, labels, icon and XML element name.
 * Renames, edits, row inserts and row removals are reported to the parent FacilityModel. Before a
 * row is removed, the parent fills a dictionary that is returned as the removal handle. A handle
 * given with an inserted row is passed back to the parent as that dictionary type. The list also
 * writes and reads itself as XML and offers its items as auto-complete choices.
 */
#pragma warning disable 1591

namespace App.Properties
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Xml;
    using AddInContexts;
    using App.Expressions2;
    using App.Facility;
    using App.Memory;
    using App.Model;
    using Csv;
    using Parsing;
    using PropertyGrid;
    using ValueProviders;

    internal abstract class ListDefinition : ObjectInstance, Dorvetec.IItemDescriptor, Dorvetec.IHasListData, GalteZa.INamedList, Dorvetec.IMayBeANumberedList
    {
        public ListDefinition(ListPropertyBase aa, string ab) : base(aa, ab)
        {
        }

        protected abstract string ListTypeDescription
        {
            get;
        }

        public override string InstanceName
        {
            get
            {
                return base.InstanceName;
            }

            set
            {
                // The old name is captured before assignment so the parent receives it alongside
                // this list. The rename is skipped when no parent is attached.
                var ac = base.InstanceName;
                base.InstanceName = value;
                base.RaisePropertyChanged(nameof(Name));
                if (Parent != null)
                {
                    Parent.RenameFacilityItem(this, ac);
                }
            }
        }

        public void SetItemValues(string[] aa)
        {
            // Turns the flat array into an n×1 matrix, one row per item, e.g. {"a","b"} becomes
            // [["a"],["b"]], for the repeat group's A. A null array throws at Length.
            var ab = new string[aa.Length, 1];
            for (int ac = 0, ad = aa.Length; ac < ad; ac++)
            {
                ab[ac, 0] = aa[ac];
            }
            (propertyGroup[0] as RepeatGroup).A(ab);
        }

        // The item values under the names the matrix, binding and table views use.
        public void SetItems(string[] aa) => SetItemValues(aa);

        public string[] GetItems() => GetItemValues();

        public string[] bv() => GetItemValues();

        public string[] GetItemValues()
        {
            var aa = new string[GetDataSource().HXN.Count];
            for (int ab = 0, ac = GetDataSource().HXN.Count; ab < ac; ab++)
            {
                // Values are trimmed on read, so an item stored as "  x " comes back as "x". With
                // no rows the result is an empty array.
                aa[ab] = GetDataSource().HXN[ab][0].HXJ.Trim();
            }
            return aa;
        }

        public RepeatGroup GetDataSource()
        {
            return (propertyGroup[0] as RepeatGroup);
        }

        // The items' repeat group under the names the expression, edit and matrix code use.
        public RepeatGroup bW() => GetDataSource();

        public RepeatGroup GetInstance() => GetDataSource();

        /// <summary>The model that holds the list.</summary>
        public FacilityModel Owner
        {
            get => Parent;
            set => Parent = value;
        }

        /// <summary>
        /// Adds a name item validated by CanRenameTo and a multiline description item under one
        /// category, then lets the base append its own items.
        /// </summary>
        public override GridItemList GetGridPropertyItemList(GridItemList aa, PropertyGridContext ab)
        {
            var ac = aa.AddCategory(ResourceStrings.DE());
            aa.Add(new PropertyGridItem(ResourceStrings.Ri(), ac, Name, null, Dorvetec.PropertyGridFeel.none, ResourceStrings.RI(), new GridPropertyBase<string>(GetName, SetName, CanRenameTo)));
            aa.Add(new PropertyGridItem(ResourceStrings.Rh(), ac, Description, Description, Dorvetec.PropertyGridFeel.multilineedit, ResourceStrings.RH(), new GridPropertyBase<string>(GetDescription, SetDescription)));
            return base.GetGridPropertyItemList(aa, ab);
        }

        public override object PropertyUpdated(PropertyInstance aa, bool ab, object ac)
        {
            // The parent is told before the base handles the update. Parent is not null-checked
            // here.
            Parent.RemoveListItem(this, aa.BW());
            return base.PropertyUpdated(aa, ab, ac);
        }

        public override void NotifyRepeatGroupRowInserted(RepeatGroup aa, TableRow ab, int ac, object restoreHandle)
        {
            Parent.NotifyListItemRestored(this, ab, ac, restoreHandle as Dictionary<IListRestorer, object>);
            base.NotifyRepeatGroupRowInserted(aa, ab, ac, restoreHandle);
        }

        public override void NotifyRepeatGroupRowRemoved(RepeatGroup aa, TableRow ab)
        {
            Parent.NotifyListItemRemoved(this, ab);
            base.NotifyRepeatGroupRowRemoved(aa, ab);
        }

        public override object NotifyRepeatGroupRowRemoving(RepeatGroup aa, TableRow ab)
        {
            var restoreHandle = new Dictionary<IListRestorer, object>();
            // The parent fills the dictionary; it is returned without calling the base.
            Parent.RestoreListItem(this, ab, restoreHandle);
            return restoreHandle;
        }

        /// <summary>
        /// The descriptor's item is the list itself.
        /// </summary>
        public object Item => this;

        public string Name
        {
            get
            {
                return InstanceName;
            }

            private set
            {
                InstanceName = value;
            }
        }

        /// <summary>
        /// Both Group and ObjectType show the subclass label, e.g. "Strings".
        /// </summary>
        public string Group => ListTypeDescription;

        public int GroupImportance => 0;

        public string DisplayName => InstanceName;

        public string ObjectType => ListTypeDescription;

        public string Category => null;

        public int IconIndex => 0;

        public Image Icon => null;

        public int StateIconIndex => 0;

        public string Summary => null;

        public void Rename(string aa)
        {
            InstanceName = aa;
        }

        /// <summary>
        /// Delegates to IsValidInstanceName; any message comes back through ab.
        /// </summary>
        public bool CanRenameTo(string aa, ref string ab)
        {
            return IsValidInstanceName(aa, false, ref ab);
        }

        /// <summary>
        /// Binding-list view over the same rows that GetDataSource exposes.
        /// </summary>
        public System.ComponentModel.IBindingList ListData => (propertyGroup[0] as RepeatGroup).ListData;

        public bool IsReadOnly => false;

        GalteZa.IRows GalteZa.INamedList.Rows => GetDataSource().HXN;

        /// <summary>
        /// True when any row's untrimmed column-0 value equals aa under NameComparer.a, so it works
        /// as a contains check, which P and INamedList.Contains reuse. An empty list gives false.
        /// </summary>
        public bool SetId(string aa)
        {
            foreach (TableRow ac in (propertyGroup[0] as RepeatGroup).HXN)
            {
                if (NameComparer.a(ac[0].HXJ, aa))
                {
                    return true;
                }
            }
            return false;
        }

        public bool P(string aa) => SetId(aa);

        bool GalteZa.INamedList.Contains(string aa)
        {
            return SetId(aa);
        }

        public override void GetAutoCompleteChoices(List<AutoCompleteChoice> aa, AutoCompleteOptions ab, FacilityModel ac)
        {
            // With Member10 set no choices are added. Otherwise each item becomes an EnumConstant
            // choice whose description shows its zero-based row index, e.g. the third item shows
            // "= 2".
            if (!ab.HasFlag(AutoCompleteOptions.Member10))
            {
                for (int ad = 0, ae = GetDataSource().HXN.Count; ad < ae; ad++)
                {
                    var af = NameParser.A(GetDataSource().HXN[ad][0].HXJ);
                    var ag = new AutoCompleteChoice(af, Dorvetec.AutoCompleteChoiceType.EnumConstant, 35, String.Empty, "<b>" + af + "</b> = " + ad);
                    ag.A(true);
                    ag.B(true);
                    aa.Add(ag);
                }
            }
        }

        /// <summary>
        /// Name, Description and each item's Value are written with XmlHelper.a under the same
        /// names ReadFromXml reads back. An empty Description is left out, and items are the
        /// trimmed values from GetItemValues.
        /// </summary>
        public void WriteToXml(XmlWriter aa)
        {
            aa.WriteStartElement(XmlTypeName);
            XmlHelper.a(aa, "Name", InstanceName);
            if (!String.IsNullOrEmpty(Description))
            {
                XmlHelper.a(aa, "Description", Description);
            }
            aa.WriteStartElement("Items");
            foreach (var ac in GetItemValues())
            {
                aa.WriteStartElement("Item");
                XmlHelper.a(aa, "Value", ac);
                aa.WriteEndElement();
            }
            aa.WriteEndElement();
            aa.WriteEndElement();
        }

        public void ReadFromXml(XmlReader aa, LoadContext ab, FacilityModel ac)
        {
            XmlHelper.A(aa, XmlTypeName, ad =>
            {
                var ae = ad.GetAttribute("Name");
                // A missing name, or one equal to the current name under NameComparer, leaves the
                // name unchanged. For the DQw format with a model, the name is made unique through
                // GetUniqueName; otherwise it is taken as is.
                if (!String.IsNullOrEmpty(ae) && !NameComparer.a(InstanceName, ae))
                {
                    if (ab.d() == LoadContext.ExperimentFormat.DQw && ac != null)
                    {
                        InstanceName = ac.GetUniqueName(ae, false);
                    }
                    else
                    {
                        InstanceName = ae;
                    }
                }
                var af = ad.GetAttribute("Description");
                if (!String.IsNullOrEmpty(af))
                {
                    Description = af;
                }
            }, ad =>
            {
                return XmlHelper.A(aa, "Items", null, ae =>
                {
                    return XmlHelper.A(aa, "Item", af =>
                    {
                        var ag = af.GetAttribute("Value");
                        if (!String.IsNullOrEmpty(ag))
                        {
                            // Items are appended after any rows already present, and an empty
                            // Value is skipped.
                            GetDataSource().HXN.AddNew()[0].HXJ = ag;
                        }
                    }, null);
                });
            });
        }

        public virtual bool IsANumberedList => false;

        public virtual bool RowNumbersAreZeroBased => false;

        public abstract Dorvetec.ListType ListType
        {
            get;
        }

        protected internal abstract Dorvetec.AutoCompleteChoiceType AutoCompleteChoiceType
        {
            get;
        }

        protected internal abstract ColorIndex AutoCompleteChoiceIconIndex
        {
            get;
        }

        public abstract string XmlTypeName
        {
            get;
        }

        string GetName()
        {
            return Name;
        }

        void SetName(string aa)
        {
            // Goes through the private Name setter and so through the InstanceName rename path.
            Name = aa;
        }

        string GetDescription()
        {
            return Description;
        }

        void SetDescription(string aa)
        {
            Description = aa;
        }
    }
}

#pragma warning restore 1591
