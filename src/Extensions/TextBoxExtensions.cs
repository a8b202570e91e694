/*
 * Attached properties IsInteger and IsFloat hook a TextBox's TextChanged event. From then on the
 * box's text is rewritten so that it always holds a number that parses.
 */
using System.Text.RegularExpressions;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace Torrent.Extensions
{
    public static class TextBoxExtensions
    {
        public static readonly DependencyProperty IsIntegerProperty =
        	DependencyProperty.RegisterAttached(
        		"IsInteger",
        		typeof (bool),
        		typeof (TextBox),
        		new PropertyMetadata(false, (d, e) =>
                {
                    // The handler is added whenever the property value changes, even when it is
                    // set to false. Nothing here removes the handler.
                    var tb = (TextBox)d;
                    tb.TextChanged += tb_TextChanged;
                })
        	);

        /// <summary>
        /// regInt removes every non-digit, which also removes a minus sign. regFloat removes every
        /// character but digits and the decimal separators.
        /// </summary>
        private static Regex regInt = new Regex(@"\D");
        private static Regex regFloat = new Regex(@"[^\d\.,]");
        public static bool GetIsInteger(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsIntegerProperty);
        }
        public static void SetIsInteger(DependencyObject obj, bool value)
        {
            obj.SetValue(IsIntegerProperty, value);
        }
        private static void tb_TextChanged(object sender, TextChangedEventArgs e)
        {
            var tb = (TextBox)sender;
            // Only digits are kept, so "-5" becomes "5". An empty result, or one too large for
            // int, fails TryParse, and the box is set to "0".
            var val = regInt.Replace(tb.Text, string.Empty);

            int num;
            if (!int.TryParse(val, out num))
                tb.Text = "0";
            // The parsed number's own text is written back, so "007" becomes "7". Setting Text
            // raises TextChanged again, but the second pass finds the same text and changes
            // nothing, so the handler does not loop.
            if (tb.Text != num.ToString())
                tb.Text = num.ToString();
        }

        public static readonly DependencyProperty IsFloatProperty =
            DependencyProperty.RegisterAttached(
                "IsFloat",
                typeof(bool),
                typeof(TextBox),
                new PropertyMetadata(false, (d, e) =>
                {
                    var tb = (TextBox)d;
                    tb.TextChanged += tb_TextChangedFloat;
                })
            );

        public static bool GetIsFloat(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsFloatProperty);
        }
        public static void SetIsFloat(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFloatProperty, value);
        }
        private static void tb_TextChangedFloat(object sender, TextChangedEventArgs e)
        {
            var tb = (TextBox)sender;
            // Letters and signs are removed, while both '.' and ',' are kept. Which of these
            // parses depends on the current culture, since float.TryParse is called without one.
            // Empty text fails the parse and becomes "0".
            tb.Text = regFloat.Replace(tb.Text, string.Empty);
            float num;
            // A text that parses is left as typed, so "2." can still become "2.5".
            if (!float.TryParse(tb.Text, out num))
                tb.Text = "0";
        }
    }
}
