/*
 * Lets a FlexLayout be filled from a bound collection and report taps. The two bindable properties
 * pass their values on to BindableLayout, which makes one child per item. Each child that is added
 * gets a tap recognizer, which raises ItemTapped with that child's binding context and its
 * position.
 */
using System;
using System.Collections;
using Xamarin.Forms;

namespace FentaVex.Mobile.Views.Controls
{
    /// <summary>
    /// A FlexLayout that makes one child per item of ItemsSource from ItemTemplate and raises
    /// ItemTapped with the item when a child is tapped.
    /// </summary>
    public class CustomFlexLayout : FlexLayout
    {
        /// <summary>
        /// Only the change handler hands the value to BindableLayout; the stored value itself is
        /// just what the getter reads back.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable),
            typeof(CustomFlexLayout), propertyChanged: (bindable, _, value) => BindableLayout.SetItemsSource(bindable, (IEnumerable)value));

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate),
            typeof(CustomFlexLayout), propertyChanged: (bindable, _, value) => BindableLayout.SetItemTemplate(bindable, (DataTemplate)value));

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        /// <summary>
        /// Children made by BindableLayout arrive here, so each item's view is given its own tap
        /// handler as it appears.
        /// </summary>
        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            if (child is View view)
            {
                var tap = new TapGestureRecognizer();
                // The index is looked up when the tap happens, not when the child is added, so it
                // follows the child's current place among Children. The group argument is null.
                tap.Tapped += (sender, e) => ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, view.BindingContext, Children.IndexOf(view)));
                view.GestureRecognizers.Add(tap);
            }
        }
    }
}
