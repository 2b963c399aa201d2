/*
 * Turns two bound values into a Visibility for a multi-binding. The first value is a bool or an
 * int and the second is a bool, and any true second value collapses the element.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Alririo.CareCenter.ACCUIElements
{
    public class TextInputToVisibilityConverter : IMultiValueConverter
    {
        /// <summary>
        /// Needs at least two values. For bool/bool, the result is Collapsed if values[1] is true
        /// or values[0] is false. For int/bool, it is Collapsed if values[1] is true or values[0]
        /// is nonzero, so (0, false) is Visible and (3, false) is Collapsed. Any other type pairing
        /// falls through to Visible.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {

            if (values[0] is bool && values[1] is bool)
            {
                //交换栏不是焦点，IsActive ==false
                var condition1 = !(bool)values[0];

                if ((bool)values[1] || condition1)
                {
                    return Visibility.Collapsed;
                }
            }
            else if(values[0] is int && values[1] is bool){
                bool condition2 = true;
                if ((int)values[0] == 0)
                {
                    condition2 = false;
                }
                if ((bool)values[1] || condition2)
                {
                    return Visibility.Collapsed;
                }
            }

            return Visibility.Visible;
        }

        /// <summary>
        /// One-way only; converting back throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }

}
