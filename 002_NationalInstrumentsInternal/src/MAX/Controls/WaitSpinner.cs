/*
 * A templated busy indicator that starts the template's SpinStoryBoard as soon as the template is
 * applied, and moves among the NotStarted, Spinning and Stopped states as IsSpinning changes.
 * _started records that the spinner was spinning after the template existed, which is what
 * separates Stopped from NotStarted.
 */
using System;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Diagnostics.CodeAnalysis;


namespace NationalInstruments.Internal.MAX.Controls
{
    /// <summary>
    /// WaitSpinner control.
    /// </summary>
    [TemplateVisualState(GroupName = SpinStatesGroupName, Name = NotStartedVisualStateName)]
    [TemplateVisualState(GroupName = SpinStatesGroupName, Name = SpinningVisualStateName)]
    [TemplateVisualState(GroupName = SpinStatesGroupName, Name = StoppedVisualStateName)]
    [TemplatePart(Name = "LayoutRoot", Type = typeof(FrameworkElement))]
    public class WaitSpinner : Control
    {
        public const string SpinStatesGroupName = "SpinStates";
        public const string NotStartedVisualStateName = "NotStarted";
        public const string SpinningVisualStateName = "Spinning";
        public const string StoppedVisualStateName = "Stopped";

        bool _templateApplied;
        bool _started;

        public WaitSpinner()
        {
            DefaultStyleKey = typeof(WaitSpinner);
        }

        /// <summary>
        /// Defaults to true, so a new spinner spins. The callback fires only on changes, so
        /// OnApplyTemplate applies the first state.
        /// </summary>
        public static readonly DependencyProperty IsSpinningProperty = DependencyProperty.Register("IsSpinning", typeof(bool), typeof(WaitSpinner), new PropertyMetadata(true, OnIsSpinningPropertyChanged));

        public bool IsSpinning
        {
            get { return (bool)GetValue(IsSpinningProperty); }
            set { SetValue(IsSpinningProperty, value); }
        }

        private static void OnIsSpinningPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            WaitSpinner target = (WaitSpinner)sender;
            target.UpdateState(true);
        }

        public override void OnApplyTemplate()
        {
            var layout = GetTemplateChild("LayoutRoot") as FrameworkElement;
            if (layout != null)
            {
                // The storyboard is found by key in LayoutRoot's resources and begins whatever the
                // value of IsSpinning. A missing root or resource is skipped without error.
                var storyBoard = layout.Resources["SpinStoryBoard"] as Storyboard;
                if (storyBoard != null)
                {
                    storyBoard.Begin();
                }
            }

            // The flag is set before UpdateState, so if IsSpinning is true at this point, spinning
            // counts as started.
            _templateApplied = true;
            UpdateState(false);
        }

        void UpdateState(bool useTransitions)
        {
            if (IsSpinning)
            {
                // have to delay this until we've applied the template
                if (_templateApplied)
                {
                    // For example, if IsSpinning turns false before the template exists, the state
                    // becomes NotStarted. If it is true when the template applies and later turns
                    // false, the state becomes Stopped.
                    _started = true;
                }
                VisualStateManager.GoToState(this, SpinningVisualStateName, useTransitions);
            }
            else
            {
                if (_started)
                {
                    VisualStateManager.GoToState(this, StoppedVisualStateName, useTransitions);
                }
                else
                {
                    VisualStateManager.GoToState(this, NotStartedVisualStateName, useTransitions);
                }
            }
        }
    }
}
