/*
 * Extends the time picker with a bindable BorderColor, so the border color can be set from XAML,
 * styles or data bindings like any other property.
 */
using Xamarin.Forms;

namespace xframe.Controls
{
    public class CustomTimePicker : TimePicker
    {
        /// <summary>
        /// Defaults to Color.Default, so code reading BorderColor can tell an unset border from a
        /// chosen one.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(propertyName: "BorderColor",
                                   returnType: typeof(Color),
                                   declaringType: typeof(CustomTimePicker),
                                   defaultValue: Color.Default);

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }
    }
}
