using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace PELRILOR.Client.Controls
{
   /// <summary>
   /// A text box for a number. The forms set it ReadOnly, so the control itself takes the keys:
   /// digits, one decimal separator ('.' or ',', shown as the culture's), Backspace and Delete
   /// (which clears); every change sets Value and raises ValueChanged. Setting Value shows the
   /// number; zero shows as "0" and the next digit replaces it.
   /// </summary>
   internal class NumericControl : TextBox
   {
      private double _value;
      // What the user has typed since the value was last set; empty shows "0".
      private string _typed = string.Empty;

      public NumericControl()
      {
         Text = "0";
      }

      [DefaultValue(0.0)]
      public double Value
      {
         get { return _value; }
         set
         {
            _typed = value == 0 ? string.Empty : value.ToString(CultureInfo.CurrentCulture);
            _SetValue(value);
         }
      }

      public event EventHandler ValueChanged;

      private static string DecimalSeparator
      {
         get { return CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator; }
      }

      private void _SetValue(double value)
      {
         bool changed = _value != value;
         _value = value;
         Text = _typed.Length == 0 ? "0" : _typed;
         SelectionStart = Text.Length;
         if (changed && ValueChanged != null)
            ValueChanged(this, EventArgs.Empty);
      }

      // Принимает введенный символ
      protected override void OnKeyPress(KeyPressEventArgs e)
      {
         base.OnKeyPress(e);
         if (e.Handled) return;
         e.Handled = true;

         string typed = _typed;
         if (char.IsDigit(e.KeyChar))
            typed += e.KeyChar;
         else if (e.KeyChar == '.' || e.KeyChar == ',')
         {
            // One separator only; a leading one gets its zero.
            if (typed.Contains(DecimalSeparator)) return;
            typed = (typed.Length == 0 ? "0" : typed) + DecimalSeparator;
         }
         else if (e.KeyChar == '\b')
         {
            if (typed.Length == 0) return;
            typed = typed.Substring(0, typed.Length - 1);
         }
         else
         {
            // Other keys (Enter, Escape) go on to the form.
            e.Handled = false;
            return;
         }

         double value = 0;
         if (typed.Length > 0 && !double.TryParse(typed, NumberStyles.AllowDecimalPoint, CultureInfo.CurrentCulture, out value))
            return;
         _typed = typed;
         _SetValue(value);
      }

      protected override void OnKeyDown(KeyEventArgs e)
      {
         base.OnKeyDown(e);
         if (!e.Handled && e.KeyCode == Keys.Delete)
         {
            e.Handled = true;
            Value = 0;
         }
      }
   }
}
