/*
 * A XAML markup extension that parses the string Value into the target property's type and scales
 * sizes by the app's UI scale. ProvideValue first finds the property type, then picks a parser for
 * that type. The parsed value goes through the matching AdjustValue overload, and every number
 * ends up in GetAdjustedValue. Types without a parser get the raw string back.
 */
using System;
using System.Reflection;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExponentialIdle.View
{
    [ContentProperty(nameof(Value))]
    public class OnIdiom : IMarkupExtension
    {
        public object Value { get; set; }

        public double Offset { get; set; }

        public bool UseFontScale { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // Throws ArgumentException when there is no service provider or it offers no
            // IProvideValueTarget.
            IProvideValueTarget target = serviceProvider?.GetService<IProvideValueTarget>() ?? throw new ArgumentException();

            BindableProperty property;
            PropertyInfo propertyInfo = null;

            // Inside a Style the target object is the Setter, so the property to fill comes from
            // Setter.Property rather than from TargetProperty.
            if (target.TargetObject is Setter setter)
            {
                property = setter.Property;
            }
            else
            {
                property = target.TargetProperty as BindableProperty;
                propertyInfo = target.TargetProperty as PropertyInfo;
            }

            // A BindableProperty wins over a plain CLR property; with neither, no type can be
            // chosen.
            Type propertyType = property?.ReturnType ?? propertyInfo?.PropertyType ?? throw new InvalidOperationException("Cannot determine property to provide the value for.");

            // Value must be a string or null; any other object makes this cast throw.
            string val = (string)Value;
            var typeInfo = propertyType.GetTypeInfo();

            // A missing value for a struct type yields its default, such as 0 or an all-zero
            // Thickness.
            if (val == null && typeInfo.IsValueType)
            {
                return Activator.CreateInstance(propertyType);
            }

            if (propertyType == typeof(short))
            {
                // Invariant culture makes "1.5" parse the same under every device locale.
                return AdjustValue(short.Parse(val, System.Globalization.CultureInfo.InvariantCulture));
            }

            if (propertyType == typeof(float))
            {
                return AdjustValue(float.Parse(val, System.Globalization.CultureInfo.InvariantCulture));
            }

            if (propertyType == typeof(double))
            {
                return AdjustValue(double.Parse(val, System.Globalization.CultureInfo.InvariantCulture));
            }

            if (propertyType == typeof(Thickness))
            {
                return AdjustValue((Thickness)new ThicknessTypeConverter().ConvertFromInvariantString(val));
            }

            if (propertyType == typeof(GridLength))
            {
                return AdjustValue((GridLength)new GridLengthTypeConverter().ConvertFromInvariantString(val));
            }

            if (propertyType == typeof(RowDefinitionCollection))
            {
                return AdjustValue((RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString(val));
            }

            if (propertyType == typeof(ColumnDefinitionCollection))
            {
                return AdjustValue((ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString(val));
            }

            return val;
        }

        object AdjustValue(short value)
        {
            // The cast drops the fraction: 5 at scale 1.5 gives 7.5, returned as 7.
            return (short)GetAdjustedValue(value);
        }

        object AdjustValue(float value)
        {
            return (float)GetAdjustedValue(value);
        }

        object AdjustValue(double value)
        {
            return GetAdjustedValue(value);
        }

        object AdjustValue(Thickness value)
        {
            // Thickness is a struct, so these edits change only the local copy, which is then
            // boxed and returned.
            value.Left = GetAdjustedValue(value.Left);
            value.Top = GetAdjustedValue(value.Top);
            value.Right = GetAdjustedValue(value.Right);
            value.Bottom = GetAdjustedValue(value.Bottom);
            return value;
        }

        object AdjustValue(GridLength value)
        {
            // Only absolute lengths are scaled; Star and Auto lengths pass through unchanged.
            if (value.IsAbsolute)
                value = new GridLength(GetAdjustedValue(value.Value));
            return value;
        }

        object AdjustValue(RowDefinitionCollection collection)
        {
            // A new collection is built instead of editing the parsed one. Each row keeps only its
            // adjusted Height.
            var copy = new RowDefinitionCollection();
            foreach (RowDefinition row in collection)
            {
                copy.Add(new RowDefinition { Height = (GridLength)AdjustValue(row.Height) });
            }
            return copy;
        }

        object AdjustValue(ColumnDefinitionCollection collection)
        {
            var copy = new ColumnDefinitionCollection();
            foreach (ColumnDefinition column in collection)
            {
                copy.Add(new ColumnDefinition { Width = (GridLength)AdjustValue(column.Width) });
            }
            return copy;
        }

        double GetAdjustedValue(double value)
        {
            double scale = AppServices.Instance.UI.Scale;
            // Fonts can follow a scale setting of their own, chosen per use with UseFontScale.
            if (UseFontScale)
                scale = AppServices.Instance.UI.FontScale;
            // The offset grows with the scale and is zero at scale 1. For example, value 10,
            // Offset 4 and scale 1.5 give 15 + 2 = 17.
            double offset = Offset * (scale - 1);
            return (value * scale) + offset;
        }
    }
}
