/*
 * Moves the attached element to a visual state whenever StateName changes. The static change
 * callback calls VisualStateManager.GoToElementState, so the states must be defined on the element
 * itself rather than in a control template. UseTransitions decides whether the switch animates.
 * Null, empty or whitespace names are ignored, and so are changes that arrive while no element is
 * attached.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;

namespace Jpk.Desktop.Client.Behaviors
{
  /// <summary>
    /// Apply this behavior to a FrameworkElement to invoke GoToState method every time
    /// <see cref="StateName"/> property gets changed.
    /// </summary>
    public class VisualStateBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// <see cref="StateName"/> dependency property
        /// </summary>
        public static readonly DependencyProperty StateNameProperty =
            DependencyProperty.Register(
                nameof(StateName),
                typeof(String),
                typeof(VisualStateBehavior),
                new PropertyMetadata(null, OnStateNamePropertyChanged));

        /// <summary>
        /// <see cref="UseTransitions"/> dependency property
        /// </summary>
        public static readonly DependencyProperty UseTransitionsProperty =
            DependencyProperty.Register(
                nameof(UseTransitions),
                typeof(bool),
                typeof(VisualStateBehavior),
                new PropertyMetadata(true));

        public string StateName
        {
            get { return (string)GetValue(StateNameProperty); }
            set { SetValue(StateNameProperty, value); }
        }

        /// <summary>
        /// Defaults to true. It is read only when StateName changes, so setting it alone never
        /// triggers a state switch.
        /// </summary>
        public bool UseTransitions
        {
            get { return (bool)GetValue(UseTransitionsProperty); }
            set { SetValue(UseTransitionsProperty, value); }
        }

        private static void OnStateNamePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = (VisualStateBehavior)d;
            var stateName = (String)e.NewValue;

            // A cleared or blank state name does nothing, so the element stays in whatever state
            // it last entered.
            if (String.IsNullOrWhiteSpace(stateName))
                return;

            // A change made while no element is attached has nothing to move and is dropped.
            if (behavior.AssociatedObject == null)
                return;

            // The bool result of GoToElementState is ignored, so a state name that does not exist
            // fails silently.
            VisualStateManager.GoToElementState(behavior.AssociatedObject, stateName, behavior.UseTransitions);
        }
    }
}
