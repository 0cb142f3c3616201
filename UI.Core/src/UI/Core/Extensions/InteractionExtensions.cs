/*
 * Adds attached Behaviors and Triggers properties that hold plain lists, so behaviors and triggers
 * can be supplied as one property value, for example from a setter. When either property changes,
 * its callback copies each item of the new list into the element's own Microsoft.Xaml.Behaviors
 * Interaction collection, which attaches the items.
 */
namespace UI.Core.Extensions
{
    using System.Windows;
    using Microsoft.Xaml.Behaviors;

    /// <summary>
    /// A non-generic List subclass, which XAML can create as an object element where a generic List
    /// cannot.
    /// </summary>
    public class Behaviors : System.Collections.Generic.List<Behavior>
    {
    }

    public class Triggers : System.Collections.Generic.List<Microsoft.Xaml.Behaviors.TriggerBase>
    {
    }

    public static class InteractionExtensions
    {
        public static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("Behaviors", typeof(Behaviors), typeof(InteractionExtensions),
                new UIPropertyMetadata(null, OnPropertyBehaviorsChanged));

        public static Behaviors GetBehaviors(DependencyObject obj)
        {
            return (Behaviors)obj.GetValue(BehaviorsProperty);
        }

        public static void SetBehaviors(DependencyObject obj, Behaviors value)
        {
            obj.SetValue(BehaviorsProperty, value);
        }

        private static void OnPropertyBehaviorsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Items are appended to whatever the element already holds, so items from an earlier
            // list stay attached.
            var behaviors = Interaction.GetBehaviors(d);
            foreach (var it in e.NewValue as Behaviors)
            {
                behaviors.Add(it);
            }
        }

        public static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("Triggers", typeof(Triggers), typeof(InteractionExtensions),
                new UIPropertyMetadata(null, OnPropertyTriggersChanged));

        public static Triggers GetTriggers(DependencyObject obj)
        {
            return (Triggers)obj.GetValue(TriggersProperty);
        }

        public static void SetTriggers(DependencyObject obj, Triggers value)
        {
            obj.SetValue(TriggersProperty, value);
        }

        private static void OnPropertyTriggersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Copies each item the same way as for behaviors, into the element's trigger
            // collection.
            var triggers = Interaction.GetTriggers(d);
            foreach (var it in e.NewValue as Triggers)
            {
                triggers.Add(it);
            }
        }
    }
}
