/*
 * Provides WPF value converters that can be used directly as XAML markup extensions.
 * MarkupConverter<T> creates one static instance per concrete converter type and returns that
 * instance from ProvideValue, so every use in XAML shares it. Subclasses override only the
 * single-value Convert and, where needed, ConvertBack; any other direction throws. The converters
 * map nulls, booleans, collections, strings, localized dictionaries and versions to visibility,
 * bool, text, Version or list values for bindings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using _3S.ElreVia.Core.Messages;
using ELREVIA.PackageDesigner.Properties;
using ELREVIA.PackageDesigner.Utils;

namespace ELREVIA.PackageDesigner
{
    /// <summary>
    /// T must be the deriving converter itself and have a parameterless constructor, which lets the
    /// base create the shared instance.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public abstract class MarkupConverter<T>
        : MarkupExtension
        , IValueConverter
        , IMultiValueConverter
        where T : MarkupConverter<T>, new()
    {
        /// <summary>
        /// Because this single instance serves every binding, converters must not keep per-use
        /// state.
        /// </summary>
        private static readonly T _instance = new T();

        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _instance;
        }

        /// <summary>
        /// Converters that do not override these members throw NotImplementedException when WPF
        /// calls them, for example in a two-way binding or a MultiBinding.
        /// </summary>
        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public virtual object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public virtual object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public sealed class NullToVisibilityConverter : MarkupConverter<NullToVisibilityConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? Visibility.Collapsed : Visibility.Visible;
        }
    }

    public sealed class BoolToVisibilityConverter : MarkupConverter<BoolToVisibilityConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value other than true, including null and non-bool values, collapses the
            // element.
            if (value is bool v && v)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }
    }

    public sealed class BoolToVisibilityInvertedConverter : MarkupConverter<BoolToVisibilityInvertedConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only an actual false makes the element visible; null and non-bool values give
            // Collapsed, not Visible.
            if (value is bool v && !v)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }
    }

    public sealed class NotConverter : MarkupConverter<NotConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns true only for false; true, null and non-bool values all give false.
            return value is bool v && !v;
        }
    }

    public sealed class CollectionNotEmptyToVisibilityConverter : MarkupConverter<CollectionNotEmptyToVisibilityConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values that do not implement ICollection count as empty, even when they contain
            // items.
            if (value is ICollection collection && collection.Count > 0)
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }
    }

    public sealed class StringToBoolConverter : MarkupConverter<StringToBoolConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // bool.TryParse ignores case and surrounding whitespace, so " TRUE " gives true;
            // unparsable text or a non-string gives null.
            return bool.TryParse(value as string, out var b) ? (object)b : null;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Writes back "True" or "False", and null for anything that is not a bool.
            return value is bool b ? b.ToString() : null;
        }
    }

    public sealed class LocalizedFileNameConverter : MarkupConverter<LocalizedFileNameConverter>
    {
        /// <summary>
        /// A plain string is reduced to its file name only when FileUtils.IsValidPath accepts it.
        /// Otherwise a Dictionary&lt;string,string&gt; is looked up with the converter parameter as
        /// key, so "C:\docs\a.txt" under key "en" gives "a.txt". A missing key, a non-string
        /// parameter or any other value gives null.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // handle object of type string, which does not revert string-to-dictionary how our TextBox editor returns by default
            if (value is string v && FileUtils.IsValidPath(v))
            {
                return Path.GetFileName(v);
            }

            // handle Dictionary<string,string>
            if (value is Dictionary<string, string> coll
                && parameter is string key
                && coll.TryGetValue(key, out var localization))
            {
                return Path.GetFileName(localization);
            }

            return null;
        }
    }

    public sealed class LocalizedStringConverter : MarkupConverter<LocalizedStringConverter>
    {
        /// <summary>
        /// Strings are returned unchanged without any check; dictionaries are looked up with the
        /// converter parameter as key, and a failed lookup gives null.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // handle object of type string, which does not revert string-to-dictionary how our TextBox editor returns by default
            if (value is string v)
            {
                return v;
            }

            // handle Dictionary<string,string>
            if (value is Dictionary<string, string> coll
                    && parameter is string key
                    && coll.TryGetValue(key, out var localization))
            {
                return localization;
            }

            return null;
        }
    }

    [ValueConversion(typeof(Version), typeof(string))]
    public sealed class VersionConverter : MarkupConverter<VersionConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString();
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Empty or whitespace-only text becomes null, so clearing the field sets the version
            // to null.
            if (string.IsNullOrWhiteSpace(value as string))
            {
                return null;
            }

            // Surrounding whitespace is trimmed before parsing, so " 1.2.3 " becomes Version
            // 1.2.3.
            if (Version.TryParse((value as string)?.Trim(), out var result))
            {
                return result;
            }

            // Text that cannot be parsed, such as "abc", is returned unchanged as a string rather
            // than as a Version.
            return value;
        }
    }

    public sealed class SingleItemCollectionConverter : MarkupConverter<SingleItemCollectionConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // if the source item itself is null, return an empty collection
            if (value == null)
            {
                // Each call returns a new list, so no two bindings share a collection; a non-null
                // value gives a list with exactly that one item.
                return new List<object>();
            }

            // otherwise, return a collection containing the source item
            return new List<object> { value };
        }
    }
}
