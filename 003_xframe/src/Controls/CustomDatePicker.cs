/*
 * Extends the date picker with a bindable BorderColor, so the border color can be set from XAML,
 * styles or data bindings like any other property.
 */
using Xamarin.Forms;

namespace xframe.Controls
{
    public class CustomDatePicker : DatePicker
    {
        /// <summary>
        /// Defaults to Color.Default, so code reading BorderColor can tell an unset border from a
        /// chosen one.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(propertyName: "BorderColor",
                                   returnType: typeof(Color),
                                   declaringType: typeof(CustomDatePicker),
                                   defaultValue: Color.Default);

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }
    }
}
