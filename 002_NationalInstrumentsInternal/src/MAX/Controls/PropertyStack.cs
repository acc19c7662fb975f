using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NationalInstruments.Internal.MAX.Data;
using NationalInstruments.Internal.MAX.ObjectModel;
using System.Collections;

namespace NationalInstruments.Internal.MAX.Controls
{
    #region PropertySourceChangedEventArgs class

    /// <summary>
    /// Args for the PropertySourceChanged event
    /// </summary>
    public class PropertySourceChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="oldSource"></param>
        /// <param name="newSource"></param>
        public PropertySourceChangedEventArgs(object oldSource, object newSource)
        {
            OldSource = oldSource;
            NewSource = newSource;
        }

        /// <summary>
        /// The source that has been changed from
        /// </summary>
        public object OldSource { get; private set; }

        /// <summary>
        /// The source that has been changed to
        /// </summary>
        public object NewSource { get; private set; }
    }

    #endregion

    #region PropertyHoverEventArgs class

    /// <summary>
    /// Args for the MouseEnterProperty event
    /// </summary>
    public class PropertyHoverEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="propertyName"></param>
        public PropertyHoverEventArgs(string propertyName)
        {
            PropertyName = propertyName;
        }

        /// <summary>
        /// The name of the hover-ed property
        /// </summary>
        public string PropertyName { get; private set; }
    }

	#endregion

	#region PropertyStack class

    /// <summary>
    /// A WPF control for displaying a stack of arbitrary properties
    /// </summary>
    [TemplatePart(Name = "OuterContainer", Type = typeof(Panel))]
	[System.Windows.Markup.ContentProperty("Properties")]
	public class PropertyStack : Control
	{
        /// <summary>
        /// DependencyProperty for the Properties property
        /// </summary>
		public static readonly DependencyProperty PropertiesProperty = DependencyProperty.Register(
			"Properties",
			typeof(PropertyRowCollection),
            typeof(PropertyStack),
			new PropertyMetadata(null, OnPropertiesPropertyChanged));

        /// <summary>
        /// DependencyProperty for the PropertySource property
        /// </summary>
        public static DependencyProperty PropertySourceProperty = DependencyProperty.Register(
            "PropertySource",
            typeof(object),
            typeof(PropertyStack),
            new PropertyMetadata(null, OnPropertySourceChanged));

        /// <summary>
        /// DependencyProperty for the RowTemplateSelector property
        /// </summary>
        public static readonly DependencyProperty RowTemplateSelectorProperty = DependencyProperty.Register(
            "RowTemplateSelector",
            typeof (DataTemplateSelector),
            typeof (PropertyStack),
            new PropertyMetadata(null));

        /// <summary>
        /// DependencyProperty for the CaptionWidth property
        /// </summary>
        public static DependencyProperty CaptionWidthProperty = DependencyProperty.Register(
            "CaptionWidth",
            typeof(double),
            typeof(PropertyStack),
            new PropertyMetadata(150.0));

        /// <summary>
        /// DependencyProperty for the MinValueWidth property
        /// </summary>
        public static readonly DependencyProperty MinValueWidthProperty = DependencyProperty.Register(
            "MinValueWidth",
            typeof(double),
            typeof(PropertyStack),
            new PropertyMetadata(180.0));

        /// <summary>
        /// DependencyProperty for the DefaultStringTemplate property
        /// </summary>
        public static DependencyProperty DefaultStringTemplateProperty = DependencyProperty.Register(
            "DefaultStringTemplate",
            typeof (DataTemplate),
            typeof (PropertyStack),
            new PropertyMetadata(null));

        /// <summary>
        /// DependencyProperty for the DefaultBooleanTemplate property
        /// </summary>
        public static DependencyProperty DefaultBooleanTemplateProperty = DependencyProperty.Register(
            "DefaultBooleanTemplate",
            typeof(DataTemplate),
            typeof(PropertyStack),
            new PropertyMetadata(null));

        /// <summary>
        /// DependencyProperty for the DefaultDoubleTemplate property
        /// </summary>
        public static DependencyProperty DefaultDoubleTemplateProperty = DependencyProperty.Register(
            "DefaultDoubleTemplate",
            typeof(DataTemplate),
            typeof(PropertyStack),
            new PropertyMetadata(null));

        /// <summary>
        /// DependencyProperty for the DefaultInt32Template property
        /// </summary>
        public static DependencyProperty DefaultInt32TemplateProperty = DependencyProperty.Register(
            "DefaultInt32Template",
            typeof(DataTemplate),
            typeof(PropertyStack),
            new PropertyMetadata(null));

        /// <summary>
        /// DependencyProperty for the DefaultUInt32Template property
        /// </summary>
        public static DependencyProperty DefaultUInt32TemplateProperty = DependencyProperty.Register(
            "DefaultUInt32Template",
            typeof(DataTemplate),
            typeof(PropertyStack),
            new PropertyMetadata(null));

        /// <summary>
        /// DependencyProperty for the DefaultDoubleRangeTemplate property
        /// </summary>
        public static DependencyProperty DefaultDoubleRangeTemplateProperty = DependencyProperty.Register(
            "DefaultDoubleRangeTemplate",
            typeof(DataTemplate),
            typeof(PropertyStack),
            new PropertyMetadata(null));

        /// <summary>
        /// DependencyProperty for the DefaultInt32RangeTemplate property
        /// </summary>
        public static DependencyProperty DefaultInt32RangeTemplateProperty = DependencyProperty.Register(
            "DefaultInt32RangeTemplate",
            typeof(DataTemplate),
            typeof(PropertyStack),
            new PropertyMetadata(null));

        /// <summary>
        /// DependencyProperty for the DefaultUInt32RangeTemplate property
        /// </summary>
        public static DependencyProperty DefaultUInt32RangeTemplateProperty = DependencyProperty.Register(
            "DefaultUInt32RangeTemplate",
            typeof(DataTemplate),
            typeof(PropertyStack),
            new PropertyMetadata(null));

        /// <summary>
        /// DependencyProperty for the DefaultChoiceTemplate property
        /// </summary>
        public static DependencyProperty DefaultChoiceTemplateProperty = DependencyProperty.Register(
            "DefaultChoiceTemplate",
            typeof(DataTemplate),
            typeof(PropertyStack),
            new PropertyMetadata(null));

        /// <summary>
        /// DependencyProperty for the DefaultReadonlyBooleanTemplate property
        /// </summary>
        public static DependencyProperty DefaultReadonlyBooleanTemplateProperty = DependencyProperty.Register(
            "DefaultReadonlyBooleanTemplate",
            typeof(DataTemplate),
            typeof(PropertyStack),
            new PropertyMetadata(null));

        /// <summary>
        /// DependencyProperty for the DefaultReadonlyTemplate property
        /// </summary>
        public static DependencyProperty DefaultReadonlyTemplateProperty = DependencyProperty.Register(
            "DefaultReadonlyTemplate",
            typeof(DataTemplate),
            typeof(PropertyStack),
            new PropertyMetadata(null));

        /// <summary>
        /// DependencyProperty for the IsWritable property
        /// </summary>
        public static readonly DependencyProperty IsWritableProperty = DependencyProperty.Register(
            "IsWritable",
            typeof(bool),
            typeof(PropertyStack),
            new PropertyMetadata(true, OnIsWritablePropertyChanged));

        /// <summary>
        /// Constructor
        /// </summary>
        public PropertyStack()
        {
            // The default style is keyed to this type, so its theme template must supply a Panel
            // named OuterContainer to show rows.
            DefaultStyleKey = typeof(PropertyStack);
            // Each instance gets its own collection instead of a shared default value. The
            // assignment also wires the collection change handler.
            Properties = new PropertyRowCollection(this);
        }

        private Panel _outerContainer;

        /// <summary>
        /// The rows of properties being displayed
        /// </summary>
        public PropertyRowCollection Properties
		{
			get { return (PropertyRowCollection)GetValue(PropertiesProperty); }
			set { SetValue(PropertiesProperty, value); }
		}

        /// <summary>
        /// Handles changes to the Properties property
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public static void OnPropertiesPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			PropertyStack control = sender as PropertyStack;
			if (control != null)
			{
				control.OnPropertiesPropertyChanged(args);
			}
		}

        /// <summary>
        /// Handles changes to the Properties property
        /// </summary>
        /// <param name="args"></param>
        public void OnPropertiesPropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            PropertyRowCollection oldValue = (PropertyRowCollection)args.OldValue;
            PropertyRowCollection newValue = (PropertyRowCollection)args.NewValue;

            if (oldValue != null)
            {
                // The old collection is emptied before it is detached. The Reset it raises still
                // reaches this handler and clears the panel's children.
                oldValue.Clear();
                oldValue.CollectionChanged -= Properties_CollectionChanged;
            }

            if (newValue != null)
            {
                // Rows already in the new collection are added before subscribing, so each row
                // enters the panel exactly once.
                AddChildren(newValue);
                newValue.CollectionChanged += Properties_CollectionChanged;
            }
        }

        private void AddChildren(PropertyRowCollection newChildren)
        {
            if (_outerContainer != null)
            {
                foreach (PropertyRow newItem in newChildren)
                {
                    _outerContainer.Children.Add(newItem);
                }
            }
        }

        private void ClearChildren()
        {
            if (_outerContainer != null)
            {
                _outerContainer.Children.Clear();
            }
        }

        /// <summary>
        /// Called when a value is changed on the Properties collection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Properties_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Ignore all changes until the OuterContainer is loaded
            if (_outerContainer == null)
                return;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Only the first item of a multi-item change is mirrored. This assumes the
                    // collection raises one event per row.
                    _outerContainer.Children.Insert(e.NewStartingIndex, (PropertyRow)e.NewItems[0]);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    _outerContainer.Children.RemoveAt(e.OldStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    _outerContainer.Children[e.NewStartingIndex] = (PropertyRow)e.NewItems[0];
                    break;
                case NotifyCollectionChangedAction.Reset:
                    _outerContainer.Children.Clear();
                    break;
            }                
        }

        /// <summary>
        /// Applies the template
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Children are cleared before the template container changes, so rows never sit in two
            // panels. Rows added before the template existed are added here.
            ClearChildren();
            _outerContainer = (GetTemplateChild("OuterContainer") as Panel);
            AddChildren(Properties);
        }

        /// <summary>
        /// The source of properties being displayed
        /// 
        /// Can be either an IEnumerable of IBindableProperty or an object with the [VisibleProperties] attribute
        /// </summary>
        public object PropertySource
        {
            get { return GetValue(PropertySourceProperty); }
            set { SetValue(PropertySourceProperty, value); }
        }

        /// <summary>
        /// Handles changes to the PropertySource property
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private static void OnPropertySourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            PropertyStack control = sender as PropertyStack;
            if (control != null)
            {
                control.OnPropertySourceChanged(args);
            }
        }

        /// <summary>
        /// Handles changes to the PropertySource property
        /// </summary>
        /// <param name="args"></param>
        private void OnPropertySourceChanged(DependencyPropertyChangedEventArgs args)
        {
            if (args.OldValue != null)
            {
                var value = args.OldValue as INotifyCollectionChanged;
                // Any old source that raises collection changes is unsubscribed, as it was
                // subscribed. Its rows are cleared in every case.
                if (value != null)
                {
                    value.CollectionChanged -= PropertySource_CollectionChanged;
                }
                Properties.Clear();
            }
            if (args.NewValue != null)
            {
                INotifyCollectionChanged collectionChanged = null;
                // Any IEnumerable is tried before the attribute check. A string source would
                // therefore yield one row per character.
                if (args.NewValue is IEnumerable)
                {
                    var newSource = (IEnumerable)args.NewValue;
                    foreach (object newChild in newSource)
                    {
                        Properties.Add(CreatePropertyRowForSource(newChild));
                    }
                    // The subscription is made only after the initial rows exist, so no change
                    // events arrive during the fill.
                    collectionChanged = newSource as INotifyCollectionChanged;
                }
                else if (args.NewValue.GetType().GetCustomAttributes(typeof(VisiblePropertiesAttribute), true).Length > 0)
                {
                    // Attribute-marked objects get a fixed snapshot of rows. No change
                    // notification is wired for them.
                    var propertiesCollection = new ObjectPropertyCollection(args.NewValue);
                    foreach (IBindableProperty property in propertiesCollection)
                    {
                        Properties.Add(new BindablePropertyRow(property));
                    }
                }
                else
                {
                    // Any other non-null source throws after the old rows have already been
                    // cleared. PropertySourceChanged is then not raised.
                    throw new ArgumentException("The value of PropertyStack.PropertySource must either be an IEnumerable or have the [VisibleProperties] attribute");
                }

                if (collectionChanged != null)
                {
                    collectionChanged.CollectionChanged += PropertySource_CollectionChanged;
                }
            }

            OnPropertySourceChanged(args.OldValue, args.NewValue);
        }

        /// <summary>
        /// Fires when the contents of the source collection change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PropertySource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Only a null row is skipped. CreatePropertyRowForSource never returns null,
                    // so an unusable item becomes an invalid-template placeholder row.
                    var row = CreatePropertyRowForSource(e.NewItems[0]);
                    if (row != null)
                        Properties.Insert(e.NewStartingIndex, row);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // Rows are found by identity rather than index. Only the first matching row is
                    // removed.
                    RemoveRowForSource(e.OldItems[0]);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // The index is assumed to line up with the source, so rows must map one-to-one
                    // to source items.
                    UpdatePropertyContent(e.NewStartingIndex, e.OldItems[0], e.NewItems[0]);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // An unknown change happened in the source collection
                    // Just reset from scratch
                    Properties.Clear();
                    break;
            }
        }

        /// <summary>
        /// Creates a PropertyRow for one item in the source collection
        /// </summary>
        /// <param name="sourceObject"></param>
        /// <returns></returns>
        private PropertyRow CreatePropertyRowForSource(object sourceObject)
        {
            if (sourceObject is IBindableProperty)
            {
                return new BindablePropertyRow((IBindableProperty)sourceObject);
            }
            PropertyRow row = null;
            // Items that are not IBindableProperty require RowTemplateSelector to be set,
            // otherwise this line throws.
            DataTemplate template = RowTemplateSelector.SelectTemplate(sourceObject, this);
            if (template != null)
            {
                row = template.LoadContent() as PropertyRow;
            }
            if (row != null)
            {
                row.DataContext = sourceObject;
            }
            else
            {
                // When the template is missing or does not produce a PropertyRow, a read-only
                // placeholder is shown instead of throwing.
                row = new PropertyRow
                {
                    PropertyID = Guid.Empty.ToString(),
                    IsWritable = false,
                    Caption = "[Invalid Row Template]",
                    ValueType = PropertyValueType.String,
                    IsPresent = false
                };
            }
            return row;
        }

        /// <summary>
        /// Removes a row for a given source item from the collection
        /// </summary>
        /// <param name="sourceObject"></param>
        private void RemoveRowForSource(object sourceObject)
        {
            if (sourceObject == null)
                return;

            foreach (PropertyRow row in Properties)
            {
                BindablePropertyRow bindableRow = row as BindablePropertyRow;
                if ((bindableRow != null && bindableRow.BindableProperty == sourceObject) || row.DataContext == sourceObject)
                {
                    Properties.Remove(row);
                    return;
                }
            }
        }

        /// <summary>
        /// Given that the source collection has changed at some index and now 
        /// points to another object, decide how to update the PropertyRow at that index.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="oldProperty"></param>
        /// <param name="newProperty"></param>
        private void UpdatePropertyContent(int index, object oldProperty, object newProperty)
        {
            // The old property was null, so nothing to replace
            if (oldProperty == null || newProperty == null)
                return;

            if (oldProperty is IBindableProperty && newProperty is IBindableProperty)
            {
                // We're replacing an IBindableProperty with another IBindableProperty.
                // This may have come from a converter returning a different result.
                // In this case, make sure that the row is updated rather than thrown away if possible.
                BindablePropertyRow row = Properties[index] as BindablePropertyRow;
                // The row is reused only if it still shows the old property. Otherwise nothing
                // changes.
                if (row != null && row.BindableProperty == oldProperty)
                {
                    row.BindableProperty = (IBindableProperty)newProperty;
                }
            }
            else if (oldProperty is IPropertyModel && newProperty is IPropertyModel)
            {
                // We're replacing a PropertyModel with another PropertyModel.
                // This requires that the control map the new PropertyModel to row control.
                Properties[index] = CreatePropertyRowForSource(newProperty);
            }
            else
            {
                // Mixed or unknown item kinds in a Replace action are rejected.
                throw new InvalidOperationException("Invalid property content change");
            }
        }

        /// <summary>
        /// Looks up a resource by key in this control, its visual ancestors and finally the application
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        private T FindResource<T>(string propertyName) where T : class
        {
            // A null or empty key returns null without searching.
            if (string.IsNullOrEmpty(propertyName))
                return null;

            T result = null;
            FrameworkElement element = this;
            // The search walks the visual parents and stops at the first ancestor whose resources
            // hold the key as a T. The application resources are a last resort, and they require
            // Application.Current to exist.
            while (element != null && result == null)
            {
                result = element.Resources[propertyName] as T;
                element = VisualTreeHelper.GetParent(element) as FrameworkElement;
            }
            if (result == null)
            {
                result = Application.Current.Resources[propertyName] as T;
            }
            return result;
        }

        #region IsWritable property

        /// <summary>
        /// Whether all of the properties in this stack should be writable
        /// 
        /// Defaults to true to remain compatable with older code.
        /// </summary>
        public bool IsWritable
        {
            get { return (bool)GetValue(IsWritableProperty); }
            set { SetValue(IsWritableProperty, value); }
        }

        /// <summary>
        /// Handles changes to the IsWritable property
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private static void OnIsWritablePropertyChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            PropertyStack stack = sender as PropertyStack;
            if (stack != null)
                stack.OnIsWritableChanged();
        }

        #endregion

        #region MouseEnterProperty event

        /// <summary>
        /// Event raised when the user moves the mouse over one of the properties
        /// </summary>
        public event EventHandler<PropertyHoverEventArgs> MouseEnterProperty;

        /// <summary>
        /// Raises the MouseEnterProperty event
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void OnMouseEnterProperty(string propertyName)
        {
            if (MouseEnterProperty != null)
            {
                var args = new PropertyHoverEventArgs(propertyName);
                MouseEnterProperty(this, args);
            }
        }

        internal void RaiseMouseEnterPropertyEvent(string propertyName)
        {
            OnMouseEnterProperty(propertyName);
        }

        #endregion

        #region IsWritableChanged event

        /// <summary>
        /// Event raised when the entire control is set to read-only / read-write
        /// </summary>
        public event EventHandler IsWritableChanged;

        /// <summary>
        /// Raises the IsWritableChanged event
        /// </summary>
        protected virtual void OnIsWritableChanged()
        {
            if (IsWritableChanged != null)
            {
                IsWritableChanged(this, new EventArgs());
            }
        }

        #endregion

        #region PropertySourceChanged event

        /// <summary>
        /// Event raised when the value of PropertySource changes
        /// </summary>
        public event EventHandler<PropertySourceChangedEventArgs> PropertySourceChanged;

        /// <summary>
        /// Raises the PropertySourceChanged event
        /// </summary>
        /// <param name="oldSource">The old value of PropertySource</param>
        /// <param name="newSource">The new value of PropertySource</param>
        protected virtual void OnPropertySourceChanged(object oldSource, object newSource)
        {
            if (PropertySourceChanged != null)
            {
                PropertySourceChanged(this, new PropertySourceChangedEventArgs(oldSource, newSource));
            }
        }

        #endregion

        #region RowTemplateSelector property

        /// <summary>
        /// A template selector to use for choosing row templates from the source collection
        /// </summary>
        public DataTemplateSelector RowTemplateSelector
        {
            get { return (DataTemplateSelector)GetValue(RowTemplateSelectorProperty); }
            set { SetValue(RowTemplateSelectorProperty, value); }
        }

        #endregion

        #region CaptionWidth property

        /// <summary>
        /// The minimum width for captions in the stack
        /// </summary>
        public double CaptionWidth
        {
            get { return (double)GetValue(CaptionWidthProperty); }
            set { SetValue(CaptionWidthProperty, value); }
        }

        #endregion

        #region MinValueWidthProperty

        /// <summary>
        /// The minimum width for value cells in the stack
        /// </summary>
        public double MinValueWidth
        {
            get { return (double)GetValue(MinValueWidthProperty); }
            set { SetValue(MinValueWidthProperty, value); }
        }

        #endregion

        #region DefaultStringTemplate property

        /// <summary>
        /// Gets or sets the template used to show/edit a string property that is
        /// missing an application-specific template.
        /// </summary>
        public DataTemplate DefaultStringTemplate
        {
            get { return (DataTemplate)GetValue(DefaultStringTemplateProperty); }
            set { SetValue(DefaultStringTemplateProperty, value); }
        }

        #endregion

        #region DefaultBooleanTemplate property

        /// <summary>
        /// Gets or sets the template used to show/edit a boolean property that is
        /// missing an application-specific template.
        /// </summary>
        public DataTemplate DefaultBooleanTemplate
        {
            get { return (DataTemplate)GetValue(DefaultBooleanTemplateProperty); }
            set { SetValue(DefaultBooleanTemplateProperty, value); }
        }

        #endregion

        #region DefaultDoubleTemplate property

        /// <summary>
        /// Gets or sets the template used to show a double property that is
        /// missing an application-specific template.
        /// </summary>
        public DataTemplate DefaultDoubleTemplate
        {
            get { return (DataTemplate)GetValue(DefaultDoubleTemplateProperty); }
            set { SetValue(DefaultDoubleTemplateProperty, value); }
        }

        #endregion

        #region DefaultInt32Template property

        /// <summary>
        /// Gets or sets the template used to show/edit an instance of an 
        /// enum property that is missing an application-specific 
        /// template (int).
        /// </summary>
        public DataTemplate DefaultInt32Template
        {
            get { return (DataTemplate)GetValue(DefaultInt32TemplateProperty); }
            set { SetValue(DefaultInt32TemplateProperty, value); }
        }

        #endregion

        #region DefaultUInt32Template property

        /// <summary>
        /// Gets or sets the template used to show/edit an instance of an 
        /// enum property that is missing an application-specific 
        /// template (uint).
        /// </summary>
        public DataTemplate DefaultUInt32Template
        {
            get { return (DataTemplate)GetValue(DefaultUInt32TemplateProperty); }
            set { SetValue(DefaultUInt32TemplateProperty, value); }
        }
        #endregion

        #region DefaultDoubleRangeTemplate property

        /// <summary>
        /// Gets or sets the template used to show/edit a range property that is
        /// missing an application-specific template ().
        /// </summary>
        public DataTemplate DefaultDoubleRangeTemplate
        {
            get { return (DataTemplate)GetValue(DefaultDoubleRangeTemplateProperty); }
            set { SetValue(DefaultDoubleRangeTemplateProperty, value); }
        }
        #endregion

        #region DefaultInt32RangeTemplate property

        /// <summary>
        /// Gets or sets the template used to show/edit a range property that is
        /// missing an application-specific template (Int32).
        /// </summary>
        public DataTemplate DefaultInt32RangeTemplate
        {
            get { return (DataTemplate)GetValue(DefaultInt32RangeTemplateProperty); }
            set { SetValue(DefaultInt32RangeTemplateProperty, value); }
        }

        #endregion

        #region DefaultUInt32RangeTemplate property

        /// <summary>
        /// Gets or sets the template used to show/edit a range property that is
        /// missing an application-specific template (UInt32).
        /// </summary>
        public DataTemplate DefaultUInt32RangeTemplate
        {
            get { return (DataTemplate)GetValue(DefaultUInt32RangeTemplateProperty); }
            set { SetValue(DefaultUInt32RangeTemplateProperty, value); }
        }

        #endregion

        #region DefaultChoiceTemplate property

        /// <summary>
        /// Gets or sets the template used to show/edit a choice property that is
        /// missing an application-specific template ().
        /// </summary>
        public DataTemplate DefaultChoiceTemplate
        {
            get { return (DataTemplate)GetValue(DefaultChoiceTemplateProperty); }
            set { SetValue(DefaultChoiceTemplateProperty, value); }
        }

        #endregion

        #region DefaultReadonlyBooleanTemplate property

        /// <summary>
        /// Gets or sets the template used to show a readonly boolean property that is
        /// missing an application-specific template.
        /// </summary>
        public DataTemplate DefaultReadonlyBooleanTemplate
        {
            get { return (DataTemplate)GetValue(DefaultReadonlyBooleanTemplateProperty); }
            set { SetValue(DefaultReadonlyBooleanTemplateProperty, value); }
        }

        #endregion

        #region DefaultReadonlyTemplate property

        /// <summary>
        /// Gets or sets the template used to show a read-only property that is
        /// missing an application-specific template.
        /// </summary>
        public DataTemplate DefaultReadonlyTemplate
        {
            get { return (DataTemplate)GetValue(DefaultReadonlyTemplateProperty); }
            set { SetValue(DefaultReadonlyTemplateProperty, value); }
        }

        #endregion

        /// <summary>
        /// A row that contains a single bindable property
        /// </summary>
        public class BindablePropertyRow : PropertyRow
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="property"></param>
            internal BindablePropertyRow(IBindableProperty property)
            {
                BindableProperty = property;
                ShouldDisplay = true;
                IsPresent = true;
            }

            private IBindableProperty _property;

            /// <summary>
            /// The IBindableProperty this row will represent
            /// </summary>
            internal IBindableProperty BindableProperty
            {
                get { return _property; }
                set
                {
                    // Identity only changes on a different instance. Only then is the ID reset, a
                    // new content source built and the resources searched again.
                    if (_property != value)
                    {
                        _property = value;
                        PropertyID = _property.Name;
                        Data = new PropertyContentSource(_property);
                        SearchForComponents();
                    }
                    // This runs even when the same property is assigned again, so a reassignment
                    // refreshes IsWritable after IsReadonly changes. A null value throws here.
                    IsWritable = !_property.IsReadonly;
                }
            }

            /// <summary>
            /// When the stack changes, find new resources
            /// </summary>
            /// <param name="owner"></param>
            internal override void OnOwnerChanged(PropertyStack owner)
            {
                SearchForComponents();
            }

            /// <summary>
            /// Looks for a caption and control related to this property
            /// </summary>
            private void SearchForComponents()
            {
                // Rows not yet attached to a stack cannot look up resources. OnOwnerChanged
                // repeats the search once an owner is set.
                if (Owner == null)
                    return;

                // Get the display model
                Caption = Owner.FindResource<string>(PropertyID + ".Caption");
                // When no resource named "<PropertyID>.Caption" is found, the bracketed ID is
                // shown instead. For example, "Gain" becomes "[Gain]".
                if (string.IsNullOrEmpty(Caption))
                {
                    Caption = "[" + PropertyID + "]";
                }

                DataTemplate template;

                // Get the edit model
                template = Owner.FindResource<DataTemplate>(_property.Name + ".Template");
                if (template != null)
                {
                    ValueTemplate = template;

                    // The readonly template is looked up only when a custom edit template exists.
                    // Without one, the row relies on ValueType and the stack's default templates.
                    template = Owner.FindResource<DataTemplate>(_property.Name + ".Template;readonly");
                    if (template != null)
                    {
                        ReadonlyValueTemplate = template;
                    }
                }
                else
                {
                    // Setup some defaults
                    ValueType = MapTypeToPropertyValueType(_property.Type);
                }
            }

            /// <summary>
            /// Helper function to determine PropertyValueType from the type of a property
            /// </summary>
            /// <param name="type"></param>
            /// <returns></returns>
            private PropertyValueType MapTypeToPropertyValueType(Type type)
            {
                PropertyValueType result = PropertyValueType.None;
                if (type == typeof(bool))
                    result = PropertyValueType.Boolean;
                else if (type == typeof(string))
                    result = PropertyValueType.String;
                else if (type == typeof(double))
                    result = PropertyValueType.Double;
                else if (type == typeof(int))
                    result = PropertyValueType.Int32;
                else if (type == typeof(uint))
                    result = PropertyValueType.UInt32;
                return result;
            }
        }

        /// <summary>
        /// Provides a two-way source for PropertyContentControls
        /// </summary>
        public class PropertyContentSource : DependencyObject, IUpdatable
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="property"></param>
            internal PropertyContentSource(IBindableProperty property)
            {
                Source = property;
            }

            public static DependencyProperty ValueProperty = DependencyProperty.Register(
                "Value", typeof(object), typeof(PropertyContentSource), new PropertyMetadata(null, OnValueChanged));
            /// <summary>
            /// Value to set the corresponding control to, or the value of that
            /// control set by the user
            /// </summary>
            public object Value
            {
                get { return GetValue(ValueProperty); }
                set { SetValue(ValueProperty, value); }
            }

            /// <summary>
            /// IUpdatable implementation, forces a refresh of bindable data
            /// </summary>
            public void Update()
            {
                if (_property != null)
                    Value = _property.Value;
            }

            private bool _skipValidateAndSet;
            private static void OnValueChanged(object sender, DependencyPropertyChangedEventArgs e)
            {
                PropertyContentSource pcs = (PropertyContentSource)sender;
                // This is set while Value is pushed from the source, so a value read from the
                // source is not validated and written straight back to it.
                if (pcs._skipValidateAndSet)
                    return;

                // HACK: Catch all exceptions here, since there is no way to tell from a control when
                // an invalid value is set, and attempting to do so would be pointless
                object newValue = e.NewValue;
                try
                {
                    // Conversion uses the current UI culture, so "1,5" becomes 1.5 where comma is
                    // the decimal separator. A failed conversion leaves the raw value, and
                    // ValidateAndThrow then decides whether it is acceptable.
                    newValue = Convert.ChangeType(e.NewValue, pcs.Source.Type, System.Globalization.CultureInfo.CurrentCulture);
                }
                catch (FormatException) { }
                catch (InvalidCastException) { }
                catch (OverflowException) { }

                // Validate the change
                pcs.Source.ValidateAndThrow(newValue);

                // Set the internal property
                pcs.Source.Value = newValue;
            }

            public static DependencyProperty MinimumProperty = DependencyProperty.Register(
                "Minimum", typeof(object), typeof(PropertyContentSource), new PropertyMetadata(null));
            /// <summary>
            /// The minimum value this control will accept
            /// </summary>
            public object Minimum
            {
                get { return GetValue(MinimumProperty); }
                set { SetValue(MinimumProperty, value); }
            }

            public static DependencyProperty MaximumProperty = DependencyProperty.Register(
                "Maximum", typeof(object), typeof(PropertyContentSource), new PropertyMetadata(null));
            /// <summary>
            /// The maximum value this control will accept
            /// </summary>
            public object Maximum
            {
                get { return GetValue(MaximumProperty); }
                set { SetValue(MaximumProperty, value); }
            }

            public static DependencyProperty ChoicesProperty = DependencyProperty.Register(
                "Choices", typeof(IEnumerable), typeof(PropertyContentSource), new PropertyMetadata(null));
            /// <summary>
            /// The set of choices that should be available to the user when editing
            /// </summary>
            public IEnumerable Choices
            {
                get { return (IEnumerable)GetValue(ChoicesProperty); }
                set { SetValue(ChoicesProperty, value); }
            }

            /// <summary>
            /// Gets a string version of Value
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                object currentValue = Value;
                if (currentValue != null)
                {
                    return currentValue.ToString();
                }
                return string.Empty;
            }

            /// <summary>
            /// The internal property that this content source is representing
            /// </summary>
            internal IBindableProperty Source
            {
                get { return _property; }
                private set
                {
                    if (_property != value)
                    {
                        // Deregister from the old one
                        if (_property != null)
                        {
                            _property.ValueChanged -= Source_ValueChanged;
                        }

                        // Change source
                        _property = value;

                        // Register with the new one
                        if (_property != null)
                        {
                            // The guard must be raised before Value is assigned, or OnValueChanged
                            // would write the initial value back into the new source.
                            _skipValidateAndSet = true;
                            Value = _property.Value;
                            _skipValidateAndSet = false;
                            // Minimum, Maximum and Choices are copied once per source. Later
                            // changes to them on the property are not observed, only ValueChanged
                            // is.
                            Minimum = _property.Minimum;
                            Maximum = _property.Maximum;
                            Choices = _property.Choices;
                            _property.ValueChanged += Source_ValueChanged;
                        }
                    }
                }
            }
            private IBindableProperty _property;

            /// <summary>
            /// Propagates the internal property's value changed event to its public equivalent
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private void Source_ValueChanged(object sender, EventArgs e)
            {
                // Same guard as in Source: a change coming from the source only refreshes Value
                // and must not loop back through validation.
                _skipValidateAndSet = true;
                Value = Source.Value;
                _skipValidateAndSet = false;
            }
        }
	}

	#endregion
}
