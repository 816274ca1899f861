using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Cydarex.Views.Controls.DataTypeInputControls
{
    /// <summary>
    /// The input of an amount (decimal) field of the values grid: the text input whose editor formats the amount in the
    /// retailer's culture as it is typed, two decimals entered as on a till ("120000" gives "1,200.00"). The reason
    /// selection for an amount out of tolerance belongs to the comment, so it is not offered here.
    /// </summary>
    public class DecimalInputControl : VarcharInputControl
    {
        public DecimalInputControl() : this(isDecimalEntry: true)
        {
        }

        protected DecimalInputControl(bool isDecimalEntry)
        {
            foreach (var view in Views(this))
            {
                if (view is EditorControl editor)
                {
                    editor.IsInputNumeric = true;
                    editor.IsDecimalEntry = isDecimalEntry;
                }
                else if (view.GetType() == typeof(Label) && view.GestureRecognizers.Any())
                {
                    view.RemoveBinding(IsVisibleProperty);
                    view.IsVisible = false;
                }
            }
        }

        private static IEnumerable<View> Views(View view)
        {
            var children = view is Layout<View> layout ? layout.Children
                : view is ContentView content && content.Content != null ? new[] { content.Content }
                : Enumerable.Empty<View>();
            return new[] { view }.Concat(children.SelectMany(Views));
        }
    }

    /// <summary>
    /// The input of a count (int) field of the values grid: the editor formats the whole number in the retailer's culture ("1,200").
    /// </summary>
    public class IntInputControl : DecimalInputControl
    {
        public IntInputControl() : base(isDecimalEntry: false)
        {
        }
    }
}
