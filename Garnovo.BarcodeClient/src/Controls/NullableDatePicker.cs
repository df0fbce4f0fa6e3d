/*
 * Extends the Xamarin date picker with a two-way bindable nullable date. All four bindable
 * properties call one handler on change. That handler swaps Format and TextColor to the empty-date
 * text and colour, saving the normal ones first, and swaps them back once a date is present. The
 * picker's own selection and focus events write the shown date back into NullableDate.
 */
using System;
using Xamarin.Forms;

namespace Garnovo.BarcodeClient.Controls
{
    /// <summary>
    /// A DatePicker whose date may be left empty: with no date it shows NullDateText, a date format
    /// such as "&lt;no\t \se\t&gt;", in NullDateTextColor.
    /// </summary>
    public class NullableDatePicker : DatePicker
    {
        public static readonly BindableProperty NullableDateProperty =
            BindableProperty.Create(nameof(NullableDate), typeof(DateTime?), typeof(NullableDatePicker), null, BindingMode.TwoWay, propertyChanged: OnNullStateChanged);

        public static readonly BindableProperty AllowNullDateProperty =
            BindableProperty.Create(nameof(AllowNullDate), typeof(bool), typeof(NullableDatePicker), false, propertyChanged: OnNullStateChanged);

        public static readonly BindableProperty NullDateTextProperty =
            BindableProperty.Create(nameof(NullDateText), typeof(string), typeof(NullableDatePicker), null, propertyChanged: OnNullStateChanged);

        public static readonly BindableProperty NullDateTextColorProperty =
            BindableProperty.Create(nameof(NullDateTextColor), typeof(Color), typeof(NullableDatePicker), Color.Default, propertyChanged: OnNullStateChanged);

        /// <summary>
        /// Format and TextColor that were in force before the empty-date look was applied; these
        /// are meaningful only while isShowingNullDate is true.
        /// </summary>
        private bool isShowingNullDate;
        private string dateFormat;
        private Color dateTextColor;

        public NullableDatePicker()
        {
            // A picked date changes NullableDate, and OnNullStateChanged then ends the empty look.
            DateSelected += (sender, e) => NullableDate = e.NewDate;
            // The date dialog closes with the picker unfocused: a chosen date equal to Date selects nothing.
            Unfocused += (sender, e) => NullableDate = Date;
        }

        public DateTime? NullableDate
        {
            get => (DateTime?) GetValue(NullableDateProperty);
            set => SetValue(NullableDateProperty, value);
        }

        public bool AllowNullDate
        {
            get => (bool) GetValue(AllowNullDateProperty);
            set => SetValue(AllowNullDateProperty, value);
        }

        public string NullDateText
        {
            get => (string) GetValue(NullDateTextProperty);
            set => SetValue(NullDateTextProperty, value);
        }

        public Color NullDateTextColor
        {
            get => (Color) GetValue(NullDateTextColorProperty);
            set => SetValue(NullDateTextColorProperty, value);
        }

        private static void OnNullStateChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var picker = (NullableDatePicker) bindable;
            // All three must hold. If AllowNullDate is false or NullDateText is null, a null date
            // keeps the normal format and shows whatever Date holds.
            bool showNullDate = picker.AllowNullDate && picker.NullableDate == null && picker.NullDateText != null;

            if (showNullDate)
            {
                // The normal look is saved only on the first switch. Later calls while still
                // empty, such as a change of NullDateText, would otherwise save the empty-date
                // format as the normal one.
                if (!picker.isShowingNullDate)
                {
                    picker.dateFormat = picker.Format;
                    picker.dateTextColor = picker.TextColor;
                    picker.isShowingNullDate = true;
                }
                picker.Format = picker.NullDateText;
                picker.TextColor = picker.NullDateTextColor;
            }
            else if (picker.isShowingNullDate)
            {
                picker.isShowingNullDate = false;
                picker.Format = picker.dateFormat;
                picker.TextColor = picker.dateTextColor;
            }

            // A null date leaves Date untouched. The Unfocused handler copies Date back into
            // NullableDate whenever the picker loses focus, so a null date lasts only until then.
            if (picker.NullableDate.HasValue)
            {
                picker.Date = picker.NullableDate.Value;
            }
        }
    }
}
