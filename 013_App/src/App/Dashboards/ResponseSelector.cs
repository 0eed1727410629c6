/*
 * Shows a labelled drop-down of the elements of a bound list, and marks elements whose flag
 * property is true with an icon. Setting DataSource, DataMember, DisplayMember or ValueMember
 * calls RebindItems. RebindItems resolves the list with ListBindingHelper, looks up the display
 * and flag properties by name, fills the combo box and picks the starting selection. When the list
 * is an IBindingList, the control subscribes to ListChanged and patches items one at a time, while
 * an Application.Idle handler separately recomputes every item's icon. Callers get
 * PropertiesChanged after each successful rebind, can answer ValueLookup to decide which property
 * changes refresh an item, and get DataChanged when the items or the selection change.
 */
namespace App.Dashboards
{
    using App.Editors;
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Windows.Forms;
    using DevExpress.Utils;
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Controls;
    using App.Resources;

    internal class ResponseSelector : XtraUserControl
    {
        public class PropertiesChangedEventArgs : EventArgs
        {
            private readonly PropertyDescriptorCollection descriptors;

            public PropertiesChangedEventArgs(PropertyDescriptorCollection pdc)
            {
                descriptors = pdc;
            }

            /// <summary>
            /// Returns null for a null name; otherwise the lookup ignores letter case, so a name
            /// differing only in case still matches.
            /// </summary>
            public PropertyDescriptor FindDescriptor(string name)
            {
                if (name == null)
                {
                    return null;
                }
                return descriptors.Find(name, true);
            }
        }

        public class ValueLookupEventArgs : EventArgs
        {
            private readonly string name;
            /// <summary>
            /// Starts false; a ValueLookup handler sets it to true to have the changed item
            /// refreshed.
            /// </summary>
            private bool handled;

            public ValueLookupEventArgs(string valueMember)
            {
                name = valueMember;
            }

            public string GetName()
            {
                return name;
            }

            public bool IsHandled()
            {
                return handled;
            }

            public void SetHandled(bool value)
            {
                handled = value;
            }
        }

        private object dataSource;
        private string dataMember;
        private string displayMember;
        /// <summary>
        /// Set in RebindItems and used for item text; it is not reset when DataSource becomes null.
        /// </summary>
        private PropertyDescriptor displayDescriptor;
        private string valueMember;
        private PropertyDescriptor valueDescriptor;
        private IBindingList bindingList;
        /// <summary>
        /// Defaults to 0, so the first item is selected unless set otherwise.
        /// </summary>
        private int initialIndex;

        private IContainer components;

        private ImageComboBoxEdit responseComboBox;

        public LabelControl ResponseLabel;

        public ResponseSelector()
        {
            InitializeComponent();
            // InitializeComponent creates no container, so one is made here to hold the notifier
            // and have Dispose release it.
            if (components == null) components = new Container();

            // HandleApplicationIdle unhooks the Idle handler when passed true; the notifier is
            // added to components, which Dispose disposes.
            components.Add(new DisposeNotifier(new Action<bool>(HandleApplicationIdle)));

            // The single image sits at index 0, which is the ImageIndex given to primary items; -1
            // shows no image.
            ImageCollection imageCollection = new ImageCollection();
            imageCollection.AddImage(ImageResources.PrimaryResponseSmall);
            responseComboBox.Properties.SmallImages = imageCollection;

            // Application.Idle is a static event, so this subscription stays in place until
            // HandleApplicationIdle removes it.
            Application.Idle += ExperimentResponseSelector_Idle;
        }

        private void HandleApplicationIdle(bool removeThis)
        {
            if (removeThis) Application.Idle -= ExperimentResponseSelector_Idle;
        }

        void ExperimentResponseSelector_Idle(object sender, EventArgs e)
        {
            // Recomputing every icon on each idle pass makes a changed flag show even when no
            // ListChanged arrives or ValueLookup leaves the change unhandled.
            foreach (ImageComboBoxItem item in responseComboBox.Properties.Items)
            {
                item.ImageIndex = GetIsPrimary(item.Value) ? 0 : -1;
            }
        }

        /// <summary>
        /// Gets or sets the data source this instance is bound to.
        /// </summary>
        [
            DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)
        ]
        public object DataSource
        {
            get
            {
                return dataSource;
            }
            set
            {
                dataSource = value;
                // Each setter rebinds at once, so setting the four binding properties one after
                // another rebinds four times, each time with whatever values are set so far.
                RebindItems();
            }
        }

        /// <summary>
        /// Gets or sets the property on the DataSource from which to retrieve experiment responses.
        /// </summary>
        [
            DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)
        ]
        public string DataMember
        {
            get
            {
                return dataMember;
            }
            set
            {
                dataMember = value;
                RebindItems();
            }
        }

        /// <summary>
        /// Gets or sets the property on the DataSource element from which to retrieve item descriptions.
        /// </summary>
        [
            DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)
        ]
        public string DisplayMember
        {
            get
            {
                return displayMember;
            }
            set
            {
                displayMember = value;
                RebindItems();
            }
        }

        private string GetResponseDescription(object component)
        {
            // Returns null when DisplayMember is unset, unmatched or not exactly of type string,
            // which leaves the item with no text.
            if (displayDescriptor == null || displayDescriptor.PropertyType != typeof (string)) return null;
            return (string) displayDescriptor.GetValue(component);
        }

        /// <summary>
        /// Gets or sets the property on the element from which to retrieve a boolean indicating that an experiment element is a primary response.
        /// </summary>
        /// <remarks>
        ///   The property must be of type <see cref="System.Boolean"/>.
        /// </remarks>
        [
            DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)
        ]
        public string ValueMember
        {
            get { return valueMember; }
            set
            {
                valueMember = value;
                RebindItems();
            }
        }

        private bool GetIsPrimary(object component)
        {
            // Requires exactly bool, so a bool? property always counts as not primary.
            return valueDescriptor != null && valueDescriptor.PropertyType == typeof (bool) && (bool) valueDescriptor.GetValue(component);
        }

        public void RebindItems()
        {
            // Clearing first means every early return below leaves an empty combo box.
            ClearItems();

            IList newList = null;
            if (dataSource != null)
            {
                newList = ListBindingHelper.GetList(dataSource, dataMember) as IList;
            }
            // The old subscription is dropped only when the list changes; if the same list comes
            // back, the existing subscription is kept rather than adding a second, which would
            // handle each notification twice.
            if (bindingList != null && !ReferenceEquals(bindingList, newList))
            {
                bindingList.ListChanged -= HandleListChanged;
                bindingList = null;
            }
            // With no data source, the method returns with items cleared and no subscription, and
            // DataChanged is not raised.
            if (dataSource == null) return;
            if (newList == null || newList.Count < 0) return;

            if (bindingList == null)
            {
                // A list that is only an IList is filled once and its later changes are not
                // tracked.
                bindingList = newList as IBindingList;
                if (bindingList != null) bindingList.ListChanged += HandleListChanged;
            }

            PropertyDescriptorCollection pdc = ListBindingHelper.GetListItemProperties(newList);
            // Find ignores case; a name that matches nothing gives a null descriptor, which the
            // two getters treat as no text and not primary.
            displayDescriptor = displayMember == null ? null : pdc.Find(displayMember, true);
            valueDescriptor = valueMember == null ? null : pdc.Find(valueMember, true);

            // Raised before items are added, so handlers see the new properties while the combo
            // box is still empty.
            OnPropertiesChanged(pdc);

            // AddItem raises DataChanged once per element, and it is raised once more after the
            // selection below.
            AddItems();

            // InitialIndex -1 becomes 0 (the first item); InitialIndex 2 selects the third item.
            int index = InitialIndex;
            if (index == -1) index = 0;
            responseComboBox.SelectedIndex = index;

            OnDataChanged();
        }

        /// <summary>
        /// Occurs when the <see cref="DataSource"/> is successfully set and the underlying <see cref="DataMember"/> contains a list.
        /// </summary>
        public event EventHandler<PropertiesChangedEventArgs> PropertiesChanged;

        private void OnPropertiesChanged(PropertyDescriptorCollection pdc)
        {
            if (PropertiesChanged == null) return;
            PropertiesChanged(this, new PropertiesChangedEventArgs(pdc));
        }

        /// <summary>
        /// Gets or sets the index selected after binding; -1 selects the first item.
        /// </summary>
        [
            DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)
        ]
        public int InitialIndex
        {
            get { return initialIndex; }
            set { initialIndex = value; }
        }

        /// <summary>
        /// Occurs when a property of a bound item changes, to ask whether the item needs to be refreshed.
        /// </summary>
        public event EventHandler<ValueLookupEventArgs> ValueLookup;

        /// <summary>
        /// Returns false when nobody subscribes, so only DisplayMember changes then refresh items.
        /// </summary>
        private bool RaiseValueLookup(string newMember)
        {
            if (ValueLookup != null)
            {
                ValueLookupEventArgs e = new ValueLookupEventArgs(newMember);
                ValueLookup(this, e);
                return e.IsHandled();
            }
            return false;
        }

        private void HandleListChanged(object sender, ListChangedEventArgs e)
        {
            // This tests DataSource itself, not the list taken through DataMember, so changes to a
            // nested list are ignored when DataSource is not an IBindingList.
            if (!(DataSource is IBindingList)) return;

            switch (e.ListChangedType)
            {
                case ListChangedType.Reset:
                    RebindItems();
                    break;

                case ListChangedType.ItemAdded:
                    // Appends at the end whatever NewIndex is, so an item inserted mid-list shows
                    // last until the next Reset.
                    AddItem(bindingList[e.NewIndex]);
                    break;

                case ListChangedType.ItemChanged:
                    // DisplayMember is compared here with case-sensitive string equality, although
                    // the descriptor lookup ignored case.
                    if (e.PropertyDescriptor != null && (e.PropertyDescriptor.Name == DisplayMember || RaiseValueLookup(e.PropertyDescriptor.Name)))
                        UpdateItem(bindingList[e.NewIndex]);
                    break;

                case ListChangedType.ItemDeleted:
                    // Removes the first item whose element is gone from the list, then stops.
                    // Example: three items, the third deleted; count becomes 2 and Min(2, 1) = 1
                    // selects the new last item.
                    for (int i = 0; i < responseComboBox.Properties.Items.Count; i++)
                    {
                        ImageComboBoxItem item = responseComboBox.Properties.Items[i];
                        if (!bindingList.Contains(item.Value))
                        {
                            responseComboBox.Properties.Items.Remove(item);
                            if (responseComboBox.Properties.Items.Count > 0)
                                responseComboBox.SelectedIndex = Math.Min(i, responseComboBox.Properties.Items.Count - 1);
                            OnDataChanged();
                            return;
                        }
                    }
                    break;
                case ListChangedType.ItemMoved:
                    // Moves leave the combo order unchanged.
                    break;
            }
        }

        private void ClearItems()
        {
            responseComboBox.Properties.Items.Clear();
        }

        private void AddItems()
        {
            foreach (object entity in (IList) ListBindingHelper.GetList(dataSource, dataMember))
            {
                AddItem(entity);
            }
        }

        private void AddItem(object entity)
        {
            // New items take their description from the display property; UpdateItem refreshes it
            // when the display property changes.
            ImageComboBoxItem item = new ImageComboBoxItem(GetResponseDescription(entity), entity, GetIsPrimary(entity) ? 0 : -1);
            responseComboBox.Properties.Items.Add(item);
            OnDataChanged();
        }

        private void UpdateItem(object entity)
        {
            foreach (ImageComboBoxItem item in responseComboBox.Properties.Items)
            {
                // == on object compares references, so only items holding this exact instance get
                // the new text.
                if (item.Value == entity) item.Description = GetResponseDescription(entity);
            }
            // Forces a repaint so the changed text is drawn.
            responseComboBox.Invalidate();
            OnDataChanged();
        }

        private void RemoveItem(object entity)
        {
            responseComboBox.Properties.Items.Remove(entity);
        }

        private void OnValueChanged(object sender, EventArgs e)
        {
            OnDataChanged();
        }

        /// <summary>
        /// Occurs when the items or the selected item change.
        /// </summary>
        public event EventHandler DataChanged;

        private void OnDataChanged()
        {
            if (DataChanged != null)
                DataChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// This method indicates whether the bound list holds any responses.
        /// </summary>
        public bool HasItems()
        {
            // Counts through bindingList, so a list that is not an IBindingList reports false even
            // while the combo box shows items.
            return dataSource != null && bindingList != null && bindingList.Count != 0;
        }

        /// <summary>
        /// This method gets the value of the actively selected experiment response.
        /// </summary>
        public object GetSelectedValue()
        {
            // Null when nothing is selected; otherwise the bound list element itself, not its
            // description.
            object entity = null;
            if (responseComboBox.SelectedItem != null)
                entity = ((responseComboBox.SelectedItem as ImageComboBoxItem)).Value;
            return entity;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // Disposing components also disposes the notifier added in the constructor.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the label and combo box; wiring SelectedIndexChanged to OnValueChanged is what
        /// makes selection changes raise DataChanged.
        /// </summary>
        private void InitializeComponent()
        {
            this.responseComboBox = new ImageComboBoxEdit();
            this.ResponseLabel = new LabelControl();
            this.responseComboBox.Properties.BeginInit();
            this.SuspendLayout();
            // 
            // responseComboBox
            // 
            this.responseComboBox.Location = new System.Drawing.Point(62, 5);
            this.responseComboBox.Name = "responseComboBox";
            this.responseComboBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.responseComboBox.Size = new System.Drawing.Size(193, 20);
            this.responseComboBox.TabIndex = 3;
            this.responseComboBox.SelectedIndexChanged += new System.EventHandler(this.OnValueChanged);
            // 
            // ResponseLabel
            // 
            this.ResponseLabel.Appearance.Options.UseTextOptions = true;
            this.ResponseLabel.Appearance.TextOptions.HAlignment = HorzAlignment.Far;
            this.ResponseLabel.AutoSizeMode = LabelAutoSizeMode.Horizontal;
            this.ResponseLabel.Location = new System.Drawing.Point(5, 8);
            this.ResponseLabel.Name = "comboBoxLabel";
            this.ResponseLabel.Size = new System.Drawing.Size(51, 13);
            this.ResponseLabel.TabIndex = 2;
            this.ResponseLabel.Text = "Response:";
            // 
            // ResponseSelector
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.responseComboBox);
            this.Controls.Add(this.ResponseLabel);
            this.Name = "ExperimentResponseSelector";
            this.Size = new System.Drawing.Size(263, 30);
            this.responseComboBox.Properties.EndInit();
            this.ResumeLayout(false);
        }
    }
}
