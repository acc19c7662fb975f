/*
 * PropertyRow keeps ActualValueTemplate and Visibility in step with its inputs by funnelling every
 * change into UpdateActualValueTemplate. That method runs from the change callback of each
 * property registered through Register, from the Owner setter, and from the owning stack's
 * IsWritableChanged event. The owner is assigned by PropertyRowCollection as rows are added to or
 * removed from a stack. The owner supplies the fallback templates when the row has none of its
 * own, and mouse-enter is forwarded to it with the row's PropertyID.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NationalInstruments.Internal.MAX.Controls
{
    /// <summary>
    /// A row of a <see cref="PropertyStack"/>: a caption and a value cell. The value cell shows
    /// <see cref="Data"/> through <see cref="ActualValueTemplate"/>: the row's own template when it
    /// has one, else the owning stack's default template for the row's value type; read-only
    /// templates when the row or its stack is not writable. The row is collapsed unless it is
    /// both present and to be displayed.
    /// </summary>
    public class PropertyRow : Control
    {
        /// <summary>
        /// Each of these is registered through Register below, so a change to any of them, even
        /// Caption or Data, reruns template selection and the visibility update; IsWritable,
        /// IsPresent and ShouldDisplay default to true.
        /// </summary>
        public static readonly DependencyProperty PropertyIDProperty = Register("PropertyID", typeof(string), null);
        public static readonly DependencyProperty CaptionProperty = Register("Caption", typeof(string), null);
        public static readonly DependencyProperty IsWritableProperty = Register("IsWritable", typeof(bool), true);
        public static readonly DependencyProperty IsPresentProperty = Register("IsPresent", typeof(bool), true);
        public static readonly DependencyProperty ShouldDisplayProperty = Register("ShouldDisplay", typeof(bool), true);
        public static readonly DependencyProperty ValueTypeProperty = Register("ValueType", typeof(PropertyValueType), PropertyValueType.None);
        public static readonly DependencyProperty DataProperty = Register("Data", typeof(object), null);
        public static readonly DependencyProperty ValueTemplateProperty = Register("ValueTemplate", typeof(DataTemplate), null);
        public static readonly DependencyProperty ReadonlyValueTemplateProperty = Register("ReadonlyValueTemplate", typeof(DataTemplate), null);

        /// <summary>
        /// The key stays private so only this class can set ActualValueTemplate, while the public
        /// property on the next field can still be bound to or read.
        /// </summary>
        private static readonly DependencyPropertyKey ActualValueTemplatePropertyKey = DependencyProperty.RegisterReadOnly(
            "ActualValueTemplate", typeof(DataTemplate), typeof(PropertyRow), new PropertyMetadata(null));

        public static readonly DependencyProperty ActualValueTemplateProperty = ActualValueTemplatePropertyKey.DependencyProperty;

        /// <summary>
        /// A plain field, not a dependency property, so only the Owner setter changes it and keeps
        /// the event subscription in step.
        /// </summary>
        private PropertyStack _owner;

        public PropertyRow()
        {
            // Makes the theme's default style keyed by PropertyRow apply to this control and to
            // subclasses that don't set their own key.
            DefaultStyleKey = typeof(PropertyRow);
        }

        public string PropertyID
        {
            get { return (string)GetValue(PropertyIDProperty); }
            set { SetValue(PropertyIDProperty, value); }
        }

        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        public bool IsWritable
        {
            get { return (bool)GetValue(IsWritableProperty); }
            set { SetValue(IsWritableProperty, value); }
        }

        public bool IsPresent
        {
            get { return (bool)GetValue(IsPresentProperty); }
            set { SetValue(IsPresentProperty, value); }
        }

        public bool ShouldDisplay
        {
            get { return (bool)GetValue(ShouldDisplayProperty); }
            set { SetValue(ShouldDisplayProperty, value); }
        }

        public PropertyValueType ValueType
        {
            get { return (PropertyValueType)GetValue(ValueTypeProperty); }
            set { SetValue(ValueTypeProperty, value); }
        }

        /// <summary>Gets or sets what the value cell shows.</summary>
        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        public DataTemplate ValueTemplate
        {
            get { return (DataTemplate)GetValue(ValueTemplateProperty); }
            set { SetValue(ValueTemplateProperty, value); }
        }

        public DataTemplate ReadonlyValueTemplate
        {
            get { return (DataTemplate)GetValue(ReadonlyValueTemplateProperty); }
            set { SetValue(ReadonlyValueTemplateProperty, value); }
        }

        /// <summary>Gets the template the value cell uses.</summary>
        public DataTemplate ActualValueTemplate
        {
            get { return (DataTemplate)GetValue(ActualValueTemplateProperty); }
        }

        /// <summary>Gets the stack the row is in; the row's collection sets it.</summary>
        public PropertyStack Owner
        {
            get { return _owner; }
            internal set
            {
                // Reassigning the same stack returns early, so the handler is never subscribed
                // twice.
                if (_owner != value)
                {
                    if (_owner != null)
                    {
                        // Unsubscribing means the old stack's IsWritableChanged no longer holds
                        // this row or recomputes its template after removal.
                        _owner.IsWritableChanged -= Owner_IsWritableChanged;
                    }
                    _owner = value;
                    if (_owner != null)
                    {
                        _owner.IsWritableChanged += Owner_IsWritableChanged;
                    }
                    // The virtual hook runs before the template update, so a subclass sees the new
                    // owner before the fallback templates are read from it.
                    OnOwnerChanged(_owner);
                    UpdateActualValueTemplate();
                }
            }
        }

        /// <summary>Called when the row joins or leaves a stack.</summary>
        internal virtual void OnOwnerChanged(PropertyStack owner)
        {
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // A row outside any stack raises no mouse-enter event.
            if (_owner != null)
            {
                _owner.RaiseMouseEnterPropertyEvent(PropertyID);
            }
        }

        private void Owner_IsWritableChanged(object sender, System.EventArgs e)
        {
            UpdateActualValueTemplate();
        }

        private void UpdateActualValueTemplate()
        {
            SetValue(ActualValueTemplatePropertyKey, SelectValueTemplate());
            // Visibility is recomputed here as well, so toggling IsPresent or ShouldDisplay, or
            // any other registered property, updates it.
            Visibility = IsPresent && ShouldDisplay ? Visibility.Visible : Visibility.Collapsed;
        }

        private DataTemplate SelectValueTemplate()
        {
            // The row is writable only if both it and its stack are; without a stack only its own
            // flag counts. For example, with IsWritable true and the owner's IsWritable false, the
            // read-only branch is taken.
            bool writable = IsWritable && (_owner == null || _owner.IsWritable);
            if (!writable)
            {
                // The row's own read-only template wins; with no stack there is no fallback, so a
                // null ReadonlyValueTemplate is returned as null.
                if (ReadonlyValueTemplate != null || _owner == null)
                {
                    return ReadonlyValueTemplate;
                }
                // A Boolean row gets the stack's read-only Boolean template; every other value
                // type shares the general read-only template.
                return ValueType == PropertyValueType.Boolean ? _owner.DefaultReadonlyBooleanTemplate : _owner.DefaultReadonlyTemplate;
            }
            // The same precedence holds for writable rows: the row's template first, otherwise
            // null when there is no stack, otherwise the stack's default for the value type.
            if (ValueTemplate != null || _owner == null)
            {
                return ValueTemplate;
            }
            switch (ValueType)
            {
                case PropertyValueType.String: return _owner.DefaultStringTemplate;
                case PropertyValueType.Boolean: return _owner.DefaultBooleanTemplate;
                case PropertyValueType.Double: return _owner.DefaultDoubleTemplate;
                case PropertyValueType.Int32: return _owner.DefaultInt32Template;
                case PropertyValueType.UInt32: return _owner.DefaultUInt32Template;
                case PropertyValueType.DoubleRange: return _owner.DefaultDoubleRangeTemplate;
                case PropertyValueType.Int32Range: return _owner.DefaultInt32RangeTemplate;
                case PropertyValueType.UInt32Range: return _owner.DefaultUInt32RangeTemplate;
                case PropertyValueType.Choice: return _owner.DefaultChoiceTemplate;
                // None and any type not listed fall back to the read-only template even when the
                // row is writable.
                default: return _owner.DefaultReadonlyTemplate;
            }
        }

        /// <summary>
        /// The change callback attached here is what ties every registered property to
        /// UpdateActualValueTemplate.
        /// </summary>
        private static DependencyProperty Register(string name, System.Type type, object defaultValue)
        {
            return DependencyProperty.Register(name, type, typeof(PropertyRow), new PropertyMetadata(defaultValue,
                (d, e) => ((PropertyRow)d).UpdateActualValueTemplate()));
        }
    }
}
