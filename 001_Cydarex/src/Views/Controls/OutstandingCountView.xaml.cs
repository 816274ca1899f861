/*
 * Shows a count followed by a unit word (days, weeks or months) that depends on a sale collection
 * type. Changing either Count or CollectionType runs one shared handler, which rebuilds CountText
 * from both current values, e.g. "3 weeks" or "1 week". Option is a plain holder of display text,
 * a value and a selection flag.
 */
using Cydarex.Enums;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Cydarex.Views.Controls
{
    public class Option
    {
        public string Text { get; set; }
        public object Value { get; set; }
        public bool IsSelected { get; set; }
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OutstandingCountView : ContentView
    {
        public static readonly BindableProperty CountProperty = BindableProperty.Create(
            nameof(Count), typeof(int), typeof(OutstandingCountView), null, BindingMode.TwoWay, propertyChanged: OnCountChanged);

        /// <summary>
        /// Has no change handler of its own; OnCountChanged writes it, and it reads "0" until then.
        /// </summary>
        public static readonly BindableProperty CountTextProperty = BindableProperty.Create(
            nameof(CountText), typeof(string), typeof(OutstandingCountView), "0", BindingMode.TwoWay);

        public static readonly BindableProperty CollectionTypeProperty = BindableProperty.Create(
            nameof(CollectionType), typeof(SaleCollectionType), typeof(OutstandingCountView), null, BindingMode.TwoWay, propertyChanged: OnCountChanged);

        /// <summary>
        /// Reads both properties from the view, so the result is the same whichever one changed.
        /// Example: Count 1 with MonthlyInput picks "months", trims it to "month" and gives "1
        /// month".
        /// </summary>
        static void OnCountChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var obj = (OutstandingCountView)bindable;

            string text = string.Empty;
            switch (obj.CollectionType)
            {
                case SaleCollectionType.DailyInput:
                    text = "days";
                    break;
                case SaleCollectionType.MonthlyInput:
                    text = "months";
                    break;
                case SaleCollectionType.WeeklyInput:
                    text = "weeks";
                    break;
            }

            // Builds the singular by dropping the trailing "s". Because the test is below 2, zero
            // and negative counts also get it, so 0 with DailyInput gives "0 day".
            if (obj.Count < 2)
                text = text.Substring(0, text.Length - 1);

            obj.CountText = $"{obj.Count} {text}";
        }

        public int Count
        {
            get { return (int)GetValue(CountProperty); }
            set { SetValue(CountProperty, value); }
        }

        public string CountText
        {
            get { return (string)GetValue(CountTextProperty); }
            set { SetValue(CountTextProperty, value); }
        }
        public SaleCollectionType CollectionType
        {
            get { return (SaleCollectionType)GetValue(CollectionTypeProperty); }
            set { SetValue(CollectionTypeProperty, value); }
        }
        public OutstandingCountView()
        {
            InitializeComponent();
        }
    }
}
