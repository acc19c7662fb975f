/*
 * A templated WPF content control with a caption, icon, tool box and a collapsible region, which
 * it moves between the Expanded and Collapsed visual states and between Normal, MouseOver and
 * Disabled. Expansion can change through the template's ExpanderButton, the arrow keys or a direct
 * set of IsExpanded; every path ends in the IsExpanded change callback. That callback checks or
 * unchecks the button, swaps ExpanderText for the expanded or collapsed variant, and enters the
 * matching state. ExpanderVisibility follows the visibility of CollapsibleContent through that
 * element's LayoutUpdated events. Because visual states need the template, OnApplyTemplate
 * reapplies both state groups without transitions.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using NationalInstruments.Internal.MAX.ObjectModel;
using System.Windows.Controls.Primitives;
using System.Diagnostics.CodeAnalysis;

namespace NationalInstruments.Internal.MAX.Controls
{


    [TemplateVisualState(Name = @"MouseOver", GroupName = @"CommonStates")]
    [TemplateVisualState(Name = @"Normal", GroupName = @"CommonStates")]
    [TemplateVisualState(Name = @"Disabled", GroupName = @"CommonStates")]
    [TemplateVisualState(Name = @"Expanded", GroupName = @"ExpansionStates")]
    [TemplateVisualState(Name = @"Collapsed", GroupName = @"ExpansionStates")]
    [TemplatePart(Name = "MainContentPresenter", Type = typeof(ContentControl))]
    [TemplatePart(Name = "ExpanderButton", Type = typeof(ToggleButton))]
    [TemplatePart(Name = "CollapsibleContentPresenter", Type = typeof(ContentControl))]
    public class Subsection : ContentControl
    {

        #region Caption

        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register(@"Caption", typeof(string), typeof(Subsection), new PropertyMetadata(null));
        /// <summary>
        /// Gets or sets the Caption for the Subsection.
        /// </summary>
        public string Caption
        {
            get
            {
                return (string)GetValue(CaptionProperty);
            }
            set
            {
                SetValue(CaptionProperty, value);
            }
        }
        #endregion

        #region Icon

        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(@"Icon", typeof(FrameworkElement), typeof(Subsection), new PropertyMetadata(null));
        /// <summary>
        /// Gets or sets the Icon for the Subsection. This icon will be displayed on the left border when collapsed.
        /// </summary>
        public FrameworkElement Icon
        {
            get
            {
                return (FrameworkElement)GetValue(IconProperty);
            }
            set
            {
                SetValue(IconProperty, value);
            }
        }
        #endregion

        #region ToolBox

        public static readonly DependencyProperty ToolBoxProperty = DependencyProperty.Register(@"ToolBox", typeof(FrameworkElement), typeof(Subsection), new PropertyMetadata(null));
        /// <summary>
        /// Gets or sets the ToolBox for the Subsection. This tool box will be displayed below the content.
        /// </summary>
        public FrameworkElement ToolBox
        {
            get
            {
                return (FrameworkElement)GetValue(ToolBoxProperty);
            }
            set
            {
                SetValue(ToolBoxProperty, value);
            }
        }
        #endregion

        #region ExpanderText

        public static readonly DependencyProperty ExpanderTextProperty = DependencyProperty.Register(@"ExpanderText", typeof(string), typeof(Subsection), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the ExpanderText for the Subsection.
        /// </summary>
        public string ExpanderText
        {
            get
            {
                return (string)GetValue(ExpanderTextProperty);
            }
            set
            {
                SetValue(ExpanderTextProperty, value);
            }
        }

        #region ExpanderTextWhenCollapsed

        /// <summary>
        /// The change callback lets an edit of the collapsed text show at once if the control is
        /// already collapsed.
        /// </summary>
        public static readonly DependencyProperty ExpanderTextWhenCollapsedProperty = DependencyProperty.Register(@"ExpanderTextWhenCollapsed", typeof(string), typeof(Subsection), new PropertyMetadata(null, ExpanderTextWhenCollapsedPropertyChanged));

        /// <summary>
        /// Gets or sets the text when the subsection is collapsed.
        /// </summary>
        public string ExpanderTextWhenCollapsed
        {
            get
            {
                return (string)GetValue(ExpanderTextWhenCollapsedProperty);
            }
            set
            {
                SetValue(ExpanderTextWhenCollapsedProperty, value);
            }
        }

        /// <summary>
        /// Copies the new text only while collapsed; while expanded, the value waits until the next
        /// collapse. Unlike the IsExpanded callback, a null or empty new value is copied here as
        /// well and clears ExpanderText.
        /// </summary>
        private static void ExpanderTextWhenCollapsedPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var subsection = sender as Subsection;
            if (subsection != null && !subsection.IsExpanded)
                subsection.ExpanderText = (string)e.NewValue;

        }
        #endregion

        #region ExpanderTextWhenExpanded

        public static readonly DependencyProperty ExpanderTextWhenExpandedProperty = DependencyProperty.Register(@"ExpanderTextWhenExpanded", typeof(string), typeof(Subsection), new PropertyMetadata(null, ExpanderTextWhenExpandedPropertyChanged));

        /// <summary>
        /// Gets or sets the text when the subsection is expanded.
        /// </summary>
        public string ExpanderTextWhenExpanded
        {
            get
            {
                return (string)GetValue(ExpanderTextWhenExpandedProperty);
            }
            set
            {
                SetValue(ExpanderTextWhenExpandedProperty, value);
            }
        }

        private static void ExpanderTextWhenExpandedPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var subsection = sender as Subsection;
            // Mirrors the collapsed case: the new text shows at once only while expanded.
            if (subsection != null && subsection.IsExpanded)
                subsection.ExpanderText = (string)e.NewValue;

        }
        #endregion
        #endregion

        #region IsExpanded

        /// <summary>
        /// Defaults to false, so a new Subsection starts collapsed. The callback runs only on a
        /// real change, so that initial state is entered by OnApplyTemplate, not here.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(@"IsExpanded", typeof(bool), typeof(Subsection), new PropertyMetadata(false, OnIsExpandedPropertyChanged));

        /// <summary>
        /// Gets or sets whether this Subsection is expanded or not.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return (bool)GetValue(IsExpandedProperty);
            }
            set
            {
                SetValue(IsExpandedProperty, value);
            }
        }

        /// <summary>
        /// The order matters: the button is synced first, then the text, then the visual state.
        /// </summary>
        private static void OnIsExpandedPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var subsection = sender as Subsection;
            var newValue = (bool)e.NewValue;

            // ExpanderButton is null until a template supplies one; when it arrives, its setter
            // copies IsExpanded into IsChecked.
            if (subsection.ExpanderButton != null)
                subsection.ExpanderButton.IsChecked = newValue;

            if (newValue)
            {
                // A null or empty variant leaves ExpanderText unchanged. For example, with only
                // ExpanderTextWhenExpanded set to "Hide", expanding shows "Hide" and collapsing
                // keeps "Hide".
                if (!string.IsNullOrEmpty(subsection.ExpanderTextWhenExpanded))
                    subsection.ExpanderText = subsection.ExpanderTextWhenExpanded;
                // Transitions are used here because this is a live change, not the initial setup
                // done in OnApplyTemplate.
                subsection.GoToState(true, @"Expanded");
            }
            else
            {
                if (!string.IsNullOrEmpty(subsection.ExpanderTextWhenCollapsed))
                    subsection.ExpanderText = subsection.ExpanderTextWhenCollapsed;
                subsection.GoToState(true, @"Collapsed");
            }
        }
        #endregion

        #region CollapsibleContent
        /// <summary>
        /// The Collapsible portion of the subsection
        /// </summary>
        public static readonly DependencyProperty CollapsibleContentProperty =
            DependencyProperty.Register(@"CollapsibleContent", typeof(object), typeof(Subsection), new PropertyMetadata(null, CollapsibleContentChanged));

        public object CollapsibleContent
        {
            get { return GetValue(CollapsibleContentProperty); }
            set { SetValue(CollapsibleContentProperty, value); }
        }

        /// <summary>
        /// A static callback that forwards to the instance, so the old and new values can be
        /// handled with instance event handlers.
        /// </summary>
        private static void CollapsibleContentChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            Subsection subsection = obj as Subsection;
            if (subsection != null)
                subsection.OnCollapsibleContentChanged(args);
        }

        /// <summary>
        /// Keeps ExpanderVisibility tied to whichever element is the current collapsible content.
        /// </summary>
        private void OnCollapsibleContentChanged(DependencyPropertyChangedEventArgs args)
        {
            // Detaches from the previous element, so its later layout passes no longer run this
            // control's handler.
            FrameworkElement elem = args.OldValue as FrameworkElement;
            if (elem != null)
                elem.LayoutUpdated -= CollapsibleContent_LayoutUpdated;

            // Content that is not a FrameworkElement, such as a plain string or null, is not
            // tracked, and ExpanderVisibility keeps whatever value it last had.
            elem = args.NewValue as FrameworkElement;
            if (elem != null)
            {
                // Copies the visibility at once rather than waiting for the next layout pass to
                // raise LayoutUpdated.
                ExpanderVisibility = elem.Visibility;
                elem.LayoutUpdated += CollapsibleContent_LayoutUpdated;
            }
        }


        /// <summary>
        /// Allows binding to the expander button's visibility.
        /// </summary>
        public static readonly DependencyProperty ExpanderVisibilityProperty =
            DependencyProperty.Register(@"ExpanderVisibility", typeof(Visibility), typeof(Subsection), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Defaults to Visible, which stays in effect until a FrameworkElement is assigned as
        /// CollapsibleContent.
        /// </summary>
        public Visibility ExpanderVisibility
        {
            get { return (Visibility)GetValue(ExpanderVisibilityProperty); }
            set { SetValue(ExpanderVisibilityProperty, value); }
        }

        /// <summary>
        /// Capture the visibility of the collapsible content and mimic the ExpanderVisibility.
        /// </summary>
        private void CollapsibleContent_LayoutUpdated(object sender, EventArgs e)
        {
            // Reads CollapsibleContent again rather than relying on the sender, so the value
            // always comes from the element that is current now.
            FrameworkElement elem = CollapsibleContent as FrameworkElement;
            if (elem != null)
                ExpanderVisibility = elem.Visibility;

        }
        #endregion

        #region ExpanderButtonTemplate
        /// <summary>
        /// Allows creating a template for the expand/contract button.
        /// </summary>
        public static readonly DependencyProperty ExpanderButtonTemplateProperty =
            DependencyProperty.Register(@"ExpanderButtonTemplate", typeof(ControlTemplate), typeof(Subsection), new PropertyMetadata(null));

        public ControlTemplate ExpanderButtonTemplate
        {
            get { return (ControlTemplate)GetValue(ExpanderButtonTemplateProperty); }
            set { SetValue(ExpanderButtonTemplateProperty, value); }
        }
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public Subsection()
        {
            // Makes the theme style keyed on Subsection supply the template that holds the named
            // parts.
            DefaultStyleKey = typeof(Subsection);
            // Watches IsEnabled so that enabling or disabling the control recomputes the common
            // visual state. Nothing else in the class reacts to IsEnabled changes.
            PropertyChangeNotifier isEnabledNotifier = new PropertyChangeNotifier(this, @"IsEnabled");
            isEnabledNotifier.ValueChanged += IsEnabledNotifier_ValueChanged;
        }

        protected void IsEnabledNotifier_ValueChanged(object sender, EventArgs e)
        {
            ChangeVisualState(true);
        }

        /// <summary>
        /// Entering or leaving with the mouse recomputes the state; ChangeVisualState reads
        /// IsMouseOver to choose between MouseOver and Normal.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            ChangeVisualState(true);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            ChangeVisualState(true);
        }

        /// <summary>
        /// Right or Down expands and Left or Up collapses, and each marks the key handled. The
        /// control ignores keys that are already handled, ignores all keys while disabled, and lets
        /// other keys pass through.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (!e.Handled && IsEnabled)
            {
                switch (e.Key)
                {
                    case Key.Right:
                    case Key.Down:
                        IsExpanded = true;
                        e.Handled = true;
                        break;

                    case Key.Left:
                    case Key.Up:
                        IsExpanded = false;
                        e.Handled = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Forwards to <see cref="VisualStateManager.GoToState(FrameworkElement, string, bool)"/>.
        /// </summary>
        protected bool GoToState(bool useTransitions, string stateName)
        {
            // This wrapper takes useTransitions first, while VisualStateManager.GoToState takes
            // the state name first, so the arguments are reordered here.
            return VisualStateManager.GoToState(this, stateName, useTransitions);
        }

        /// <summary>
        /// Protected because Derived-class authors should always call GoToState(..) instead of this method directly.
        /// </summary>
        protected virtual void ChangeVisualState(bool useTransitions)
        {
            // Disabled takes priority over MouseOver. For example, a disabled control under the
            // pointer still shows Disabled.
            if (!IsEnabled)
                GoToState(useTransitions, @"Disabled");
            else if (IsMouseOver)
                GoToState(useTransitions, @"MouseOver");
            else
                GoToState(useTransitions, @"Normal");

        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Assigning through the property detaches Click from any earlier button and attaches
            // it to the new one. If the template has no ToggleButton named ExpanderButton, this is
            // null and only the keys or a direct set of IsExpanded can expand the control.
            ExpanderButton = GetTemplateChild("ExpanderButton") as ToggleButton;
            // The states set before the template existed had nothing to apply to.
            ChangeVisualState(false);
            // Applied without transitions, so the initial expansion state appears immediately
            // rather than animating.
            GoToState(false, IsExpanded ? @"Expanded" : @"Collapsed");
        }

        private ToggleButton _expanderButton;

        /// <summary>
        /// Any change of button goes through this setter, so the Click subscription and IsChecked
        /// stay in step with the button that is current.
        /// </summary>
        private ToggleButton ExpanderButton
        {
            get { return _expanderButton; }
            set
            {
                if (_expanderButton != null)
                    _expanderButton.Click -= OnExpanderButtonClicked;

                _expanderButton = value;

                if (_expanderButton != null)
                {
                    // Syncs the new button with the current expansion before the user can click
                    // it.
                    _expanderButton.IsChecked = IsExpanded;
                    _expanderButton.Click += OnExpanderButtonClicked;
                }
            }
        }

        /// <summary>
        /// A click flips IsExpanded. Its change callback then sets IsChecked to the same new value,
        /// which keeps the button and the property in agreement.
        /// </summary>
        private void OnExpanderButtonClicked(object sender, RoutedEventArgs e)
        {
            IsExpanded = !IsExpanded;
        }
    }
}
