/*
 * A Xamarin.Forms Editor that rewrites its own text while focused: numeric mode turns whole
 * numbers into a culture-formatted form, and decimal mode treats typing as shifting digits into a
 * two-place amount. Focus attaches the TextChanged handler and unfocus removes it, so formatting
 * runs only while the user is editing. The handler detaches itself while it writes Text and
 * reattaches afterward, so its own writes don't re-enter it. GetDecimalInput picks the scale of
 * the parsed amount from the old and new text and the count of decimal digits.
 */
using System;
using System.Linq;
using Cydarex.Extensions;
using Xamarin.Forms;

namespace Cydarex.Views.Controls
{
    public class EditorControl : Editor
    {
        public static readonly BindableProperty IsDecimalEntryProperty =
            BindableProperty.Create(nameof(IsDecimalEntry), typeof(bool), typeof(EditorControl));

        public static readonly BindableProperty IsInputNumericProperty =
            BindableProperty.Create(nameof(IsInputNumeric), typeof(bool), typeof(EditorControl),
                propertyChanged: OnIsInputNumericChanged);

        private bool _initFlag;

        public EditorControl()
        {
            // Removing before adding keeps each handler attached at most once.
            Focused -= EditorControl_Focused;
            Unfocused -= EditorControl_Unfocused;
            Focused += EditorControl_Focused;
            Unfocused += EditorControl_Unfocused;
            _initFlag = true;
        }

        private void EditorControl_Unfocused(object sender, FocusEventArgs e)
        {
            var editor = (Editor) sender;
            editor.TextChanged -= EditorControl_TextChanged;
            _initFlag = false;
        }

        public bool IsDecimalEntry
        {
            get => (bool) GetValue(IsDecimalEntryProperty);
            set => SetValue(IsDecimalEntryProperty, value);
        }

        private static void OnIsInputNumericChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue is bool isInputNumeric)
            {
                var control = (Editor) bindable;
                control.Keyboard = isInputNumeric ? Keyboard.Numeric : Keyboard.Default;
            }
        }

        public bool IsInputNumeric
        {
            get => (bool) GetValue(IsInputNumericProperty);
            set => SetValue(IsInputNumericProperty, value);
        }

        private void EditorControl_Focused(object sender, FocusEventArgs e)
        {
            var editor = (Editor) sender;
            editor.TextChanged += EditorControl_TextChanged;
            _initFlag = false;
        }

        private void EditorControl_TextChanged(object sender, TextChangedEventArgs e)
        {
            var editorControl = (Editor) sender;

            if (e.NewTextValue == null)
                return;

            // A new text longer than MaxLength is replaced by the old text, e.g. with MaxLength 5
            // a sixth character is undone.
            if (e.NewTextValue.Length - 1 >= MaxLength)
                ((Editor) sender).Text = e.OldTextValue;

            editorControl.TextChanged -= EditorControl_TextChanged;

            var unformattedAmount = e.NewTextValue.UnformattedAmount();
            if (decimal.TryParse(unformattedAmount, out var amountDecimal) && IsDecimalEntry)
            {
                var updatedText = GetDecimalInput(e.NewTextValue, e.OldTextValue, amountDecimal);
                editorControl.Text = updatedText;
            }

            // Whole-number formatting applies only when decimal mode is off; text that doesn't
            // parse as an int stays as typed.
            if (IsInputNumeric && !IsDecimalEntry)
                if (int.TryParse(unformattedAmount, out var amountInt))
                    editorControl.Text = amountInt.CultureFormattedAmount();

            _initFlag = false;
            editorControl.TextChanged += EditorControl_TextChanged;
        }

        private string GetDecimalInput(string newText, string oldText, decimal amountDecimal)
        {
            // A first entry into an empty editor is read as cents, so typing 5 gives 0.05; focus
            // has already cleared _initFlag by the time this runs.
            if (string.IsNullOrEmpty(oldText) && !_initFlag)
            {
                amountDecimal /= 100;
            }
            else if (IsDecimalDigits(amountDecimal) > 2 && !IsDeletion(oldText, newText))
            {
                // A third decimal digit from typing shifts the point right: 0.05 followed by 5
                // parses as 0.055 and becomes 0.55.
                amountDecimal *= 10;
            }
            else if (IsDecimalDigits(amountDecimal) < 2 && IsDeletion(oldText, newText))
            {
                // A deletion that leaves one decimal digit shifts left: removing a digit from 0.55
                // gives 0.5, which becomes 0.05.
                amountDecimal /= 10;
            }

            return amountDecimal.CultureFormattedAmount();
        }

        /// <summary>
        /// Counts the characters after the first decimal separator in the retailer culture's string
        /// form, so 1.234 gives 3 and a number without a separator gives 0.
        /// </summary>
        private int IsDecimalDigits(decimal num)
        {
            var decSymbol = App.RetailerInfo.CultureInfo.NumberFormat.NumberDecimalSeparator.First();

            return num.ToString(App.RetailerInfo.CultureInfo)
                .SkipWhile(c => c != decSymbol)
                .Skip(1)
                .Count();
        }

        private bool IsDeletion(string oldText, string newText)
            => !string.IsNullOrEmpty(oldText) && oldText.Length > newText.Length;
    }
}
