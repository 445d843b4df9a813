/*
 * Value converters for WPF bindings. They turn booleans into negated booleans, radio-button states
 * or Visibility values, dates into formatted or relative text, doubles into star GridLengths, and
 * enum values into radio-button states. The classes are independent and share no state; each one
 * reads only its value and its parameter. The date converters read DateTime.Today and DateTime.Now
 * on every call, so their relative labels change as the clock moves. Where a ConvertBack exists,
 * it reads the parameter the same way its Convert does, so a two-way binding round-trips.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;

namespace Yummy.WpfShell.Converters
{
    /// <summary>
    /// Negates a bound boolean in one direction only; ConvertBack always throws, so bindings that
    /// use it must be one-way.
    /// </summary>
    public class BooleanNotConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The target type must be exactly bool, so binding to a bool? property also throws
            // here.
            if (targetType != typeof(bool))
                throw new InvalidOperationException("The target must be a boolean");

            // Unboxing means a null or non-bool value throws instead of producing a result.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }



    /// <summary>
    /// Lets several radio buttons share one bool property: each button's ConverterParameter names
    /// the bool value it stands for, and the button is checked when the property equals that value.
    /// </summary>
    public class BooleanToRadioConverter : IValueConverter
    {
        // Used for boolean
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A missing value or parameter shows the button as unchecked.
            if (value == null || parameter == null) return false;
            var toSeeBool = (bool)value;
            var targetBool = readTargetParameter(parameter);
            // Example: a property value of false with parameter "False" gives true, so the "False"
            // button is checked and the "True" button is not.
            return toSeeBool.Equals(targetBool);
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null) return null;

            // A checked button writes its own parameter value back; an unchecked one returns null,
            // so only the button that became checked supplies the new bool.
            var boolChecked = (bool)value;

            var targetBool = readTargetParameter(parameter);
            if (boolChecked)
            {
                return targetBool;
            }
            else
            {
                return null;
            }
        }

        // Target parameter is a string, i.e. default parameter is a string  
        // https://github.com/dotnet/runtime/blob/main/src/libraries/System.Private.CoreLib/src/System/Boolean.cs#L344C2-L344C2
        // it can also be any old boolean
        // valid strings are true/false/t/f/1/0
        private bool readTargetParameter(object parameter)
        {
            // A null parameter reads as false, the same as an unrecognised string.
            if (parameter == null)
            {
                return false;
            }

            // A parameter given as a real bool in XAML (x:Static or a bool resource) is used
            // directly without parsing.
            if (parameter is bool)
            {
                return (bool)parameter;
            }


            bool b;
            if (!bool.TryParse(parameter.ToString(), out b)) // should work for "False" or "tRue" except "1" which it wont parse
            {
                // Prefix fallbacks, tried in this order: "1" → true, "0" → false, "T…"/"t…" →
                // true, "F…"/"f…" → false. Digits are checked before letters, so "10" reads as
                // true and "yes" falls through to false.
                if (parameter.ToString().StartsWith("1"))
                    b = true;
                else if (parameter.ToString().StartsWith("0"))
                    b = false;
                else if (parameter.ToString().ToLower().StartsWith("t"))
                    b = true;
                else if (parameter.ToString().ToLower().StartsWith("f"))
                    b = false;
                else
                    b = false; // unknown defaulting to false
            }
            return b;
        }
    }


    /// <summary>
    /// Maps a bool or bool? to Visible or Collapsed, never Hidden. A string parameter of "False"
    /// inverts the mapping in both directions.
    /// </summary>
    public sealed class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return InternalConvert(value, targetType, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return InternalConvertBack(value, targetType, parameter);
        }

        private object InternalConvert(object value, Type targetType, object parameter)
        {
            try
            {
                // Starts at false, so any value that is not a bool shows as Collapsed unless the
                // parameter inverts it.
                bool flag = false;
                if (value is bool)
                {
                    flag = (bool)value;
                }
                else if (value is bool?)
                {
                    bool? flag2 = (bool?)value;
                    flag = flag2.GetValueOrDefault();
                }
                // The parameter must be a string that bool.Parse accepts. "True" keeps the mapping
                // and "False" inverts it, so true with "False" gives Collapsed. A non-string or
                // unparsable parameter throws, and the catch below turns that into Collapsed.
                if (parameter != null && !bool.Parse((string)parameter))
                {
                    flag = !flag;
                }
                if (flag)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
            catch (Exception)
            {

            }
            // Reached only after an exception in the try block; any error yields Collapsed.
            return Visibility.Collapsed;
        }

        public object InternalConvertBack(object value, Type targetType, object parameter)
        {
            // Only Visible maps back to true; Hidden and Collapsed both map to false.
            bool flag = value is Visibility && (Visibility)value == Visibility.Visible;
            // The parameter is read as in the forward direction, so a "False" parameter inverts
            // here too.
            if (parameter != null && bool.TryParse(parameter.ToString(), out bool keep) && !keep)
            {
                flag = !flag;
            }
            return flag;
        }
    }
    /// <summary>
    /// Same as BooleanToVisibilityConverter, except that a null value returns Collapsed before the
    /// parameter is applied. A "False" parameter therefore never makes a null value Visible.
    /// </summary>
    public sealed class BooleanToVisibilityNullableCollapsedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return InternalConvert(value, targetType, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return InternalConvertBack(value, targetType, parameter);
        }

        private object InternalConvert(object value, Type targetType, object parameter)
        {
            try
            {
                bool flag = false;
                // Null is handled before the type checks, so the inversion further down cannot
                // apply to it.
                if (value == null)
                {
                    return Visibility.Collapsed;
                }
                else if (value is bool?)
                {
                    bool? flag2 = (bool?)value;
                    if (!flag2.HasValue)
                    {
                        return Visibility.Collapsed;
                    }
                    flag = flag2.GetValueOrDefault();
                }
                else if (value is bool)
                {
                    flag = (bool)value;
                }

                // Same parameter rule as the plain visibility converter: "False" inverts, and a
                // bad parameter throws into the catch and gives Collapsed.
                if (parameter != null && !bool.Parse((string)parameter))
                {
                    flag = !flag;
                }

                if (flag)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
            catch (Exception)
            {

            }
            return Visibility.Collapsed;
        }

        public object InternalConvertBack(object value, Type targetType, object parameter)
        {
            // Reverse mapping is the same as the plain converter's: only Visible is true, and
            // "False" flips the result.
            bool flag = value is Visibility && (Visibility)value == Visibility.Visible;
            if (parameter != null && bool.TryParse(parameter.ToString(), out bool keep) && !keep)
            {
                flag = !flag;
            }
            return flag;
        }
    }

    /// <summary>
    /// Formats a DateTime for display. The parameter selects the style: "easylong" and "easy" give
    /// day-relative words plus the time, "week" gives week-relative words, and any other string is
    /// used as a .NET format string.
    /// </summary>
    public class DateTimeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null shows a placeholder; any other value that is not a DateTime throws when unboxed
            // below.
            if (value == null) return "-/-/-";

            DateTime date = (DateTime)value;

            // A missing or non-string parameter falls back to a numeric day-first format with a
            // 12-hour clock.
            if (parameter is not string) parameter = "dd/MM/yyyy hh:mm tt";

            if (parameter is string maskparam)
            {
                // Long style: two-digit 12-hour times and full month or day names.
                if (maskparam == "easylong")
                {

                    // Each day range includes its own midnight, so a date-only value still matches.
                    if (date >= DateTime.Today && date < DateTime.Today.AddDays(1))
                    {
                        return "Today " + date.ToString("hh:mm tt");
                    }
                    else if (date >= DateTime.Today.AddDays(-1) && date < DateTime.Today)
                    {
                        return "Yesterday " + date.ToString("hh:mm tt");
                    }
                    else if (date >= DateTime.Today.AddDays(1) && date < DateTime.Today.AddDays(2))
                    {
                        return "Tomorrow " + date.ToString("hh:mm tt");
                    }
                    else if (date > DateTime.Today.AddDays(6) && date < DateTime.Today.AddDays(6))
                    {
                        return date.ToString("dddd dd hh:mm tt");
                    }
                    // Jump back
                    else if (date.Year == DateTime.Now.Year)
                    {
                        return date.ToString("MMMM dd hh:mm tt");
                    }

                    // Dates in other years fall through to the full numeric date.
                    return date.ToString("dd/MM/yyyy hh:mm tt");
                }
                // Short style: same day ranges as "easylong", but with single-digit hours,
                // abbreviated names and a two-digit year.
                if (maskparam == "easy")
                {

                    if (date >= DateTime.Today && date < DateTime.Today.AddDays(1))
                    {
                        return "Today " + date.ToString("h:mm tt");
                    }
                    else if (date >= DateTime.Today.AddDays(-1) && date < DateTime.Today)
                    {
                        return "Yesterday " + date.ToString("h:mm tt");
                    }
                    else if (date >= DateTime.Today.AddDays(1) && date < DateTime.Today.AddDays(2))
                    {
                        return "Tomorrow " + date.ToString("h:mm tt");
                    }
                    else if (date > DateTime.Today.AddDays(6) && date < DateTime.Today.AddDays(6))
                    {
                        return date.ToString("ddd d h:mm tt");
                    }
                    // Jump back
                    else if (date.Year == DateTime.Now.Year)
                    {
                        return date.ToString("MMM d h:mm tt");
                    }

                    return date.ToString("dd/MM/yy h:mm tt");
                }

                if (maskparam == "week")
                {
                    // Walks back one day at a time to the Monday of the current week; on a
                    // Wednesday this steps back two days, and on a Monday the loop does not run.
                    // Weeks therefore run Monday to Sunday.
                    DateTime mondayDate = DateTime.Today;
                    while (mondayDate.DayOfWeek != DayOfWeek.Monday)
                        mondayDate = mondayDate.AddDays(-1);


                    // Half-open ranges from midnight Monday: [Monday, Monday+7) is this week, the
                    // seven days before it are last week, and the seven after are next week.
                    if (date >= mondayDate && date < mondayDate.AddDays(7))
                    {
                        return "This week";
                    }
                    else if (date >= mondayDate.AddDays(-7) && date < mondayDate)
                    {
                        return "Last week";
                    }
                    else if (date >= mondayDate.AddDays(7) && date < mondayDate.AddDays(14))
                    {
                        return "Next week";
                    }
                    // Jump back
                    else if (date.Year == DateTime.Now.Year)
                    {
                        // Dates outside those three weeks show only the month and day within the
                        // current year, or a numeric date otherwise; no time is shown.
                        return date.ToString("MMM d");
                    }

                    return date.ToString("dd/MM/yy");
                }
            }


            // Any other string mask is passed straight to DateTime.ToString, e.g. "yyyy-MM-dd"
            // gives "2020-01-31".
            return date.ToString(parameter as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            DateTime d;

            // Parses with the current culture; on failure TryParse leaves d at default(DateTime),
            // and that value is returned rather than an error. A null value throws on ToString.
            DateTime.TryParse(value.ToString(), out d);
            Console.WriteLine("loading date string: {0}", value);
            Console.WriteLine("got date: {0}", d.ToString());
            return d;
        }
    }

    /// <summary>
    /// Date-only counterpart of DateTimeToStringConverter: same masks and day and week ranges, but
    /// the relative styles return just the word ("Today") and no time is shown.
    /// </summary>
    public class DateToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return "-/-/-";

            DateTime d = (DateTime)value;


            // Default mask is a numeric day-first date with no time.
            if (parameter is not string) parameter = "dd/MM/yyyy";

            if (parameter is string maskparam)
            {
                if (maskparam == "easylong")
                {

                    if (d >= DateTime.Today && d < DateTime.Today.AddDays(1))
                    {
                        return "Today";
                    }
                    else if (d >= DateTime.Today.AddDays(-1) && d < DateTime.Today)
                    {
                        return "Yesterday";
                    }
                    else if (d >= DateTime.Today.AddDays(1) && d < DateTime.Today.AddDays(2))
                    {
                        return "Tomorrow";
                    }
                    else if (d > DateTime.Today.AddDays(6) && d < DateTime.Today.AddDays(6))
                    {
                        return d.ToString("dddd dd");
                    }
                    // Jump back
                    else if (d.Year == DateTime.Now.Year)
                    {
                        return d.ToString("MMMM dd");
                    }

                    return d.ToString("dd/MM/yyyy");
                }
                if (maskparam == "easy")
                {

                    if (d >= DateTime.Today && d < DateTime.Today.AddDays(1))
                    {
                        return "Today";
                    }
                    else if (d >= DateTime.Today.AddDays(-1) && d < DateTime.Today)
                    {
                        return "Yesterday";
                    }
                    else if (d >= DateTime.Today.AddDays(1) && d < DateTime.Today.AddDays(2))
                    {
                        return "Tomorrow";
                    }
                    else if (d > DateTime.Today.AddDays(6) && d < DateTime.Today.AddDays(6))
                    {
                        return d.ToString("ddd d");
                    }
                    // Jump back
                    else if (d.Year == DateTime.Now.Year)
                    {
                        return d.ToString("MMM d");
                    }

                    return d.ToString("dd/MM/yy");
                }

                if (maskparam == "week")
                {
                    DateTime mondayDate = DateTime.Today;
                    while (mondayDate.DayOfWeek != DayOfWeek.Monday)
                        mondayDate = mondayDate.AddDays(-1);


                    if (d >= mondayDate && d < mondayDate.AddDays(7))
                    {
                        return "This week";
                    }
                    else if (d >= mondayDate.AddDays(-7) && d < mondayDate)
                    {
                        return "Last week";
                    }
                    else if (d >= mondayDate.AddDays(7) && d < mondayDate.AddDays(14))
                    {
                        return "Next week";
                    }
                    // Jump back
                    else if (d.Year == DateTime.Now.Year)
                    {
                        return d.ToString("MMM d");
                    }

                    return d.ToString("dd/MM/yy");
                }


            }


            // Unrecognised string masks are used as a .NET date format.
            return d.ToString(parameter as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            DateTime d;

            // As in the DateTime variant, unparsable text yields default(DateTime).
            DateTime.TryParse(value.ToString(), out d);
            return d;
        }
    }

    /// <summary>
    /// Turns a double into a star GridLength. With any non-null parameter it returns the complement
    /// instead, so two columns bound to the same value split the space between them.
    /// </summary>
    public class DoubleToGridLengthPercent : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return InternalConvert(value, targetType, parameter);

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private object InternalConvert(object value, Type targetType, object parameter)
        {
            // The value must be a boxed double; null or an int throws here.
            var width = (double)value;
            if (parameter != null)
            {
                // Values up to 1 are treated as fractions and larger values as percentages: 0.3
                // gives 0.7*, and 30 gives 70*.
                if (width <= 1) return new GridLength(1 - width, GridUnitType.Star);
                return new GridLength(100 - width, GridUnitType.Star);
            }
            return new GridLength(width, GridUnitType.Star);
        }
    }

    public class EnumMatchToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
                return false;

            // Compares the text forms ignoring case, so enum values and strings both work: an enum
            // value Active against parameter "active" gives true.
            string checkValue = value.ToString();
            string targetValue = parameter.ToString();
            return checkValue.Equals(targetValue,
                     StringComparison.InvariantCultureIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || parameter == null)
                return null;

            // A checked button converts its parameter back to targetType. That type must be an
            // enum that has a member with that name, or Enum.Parse throws.
            bool useValue = (bool)value;
            string targetValue = parameter.ToString();
            if (useValue)
                return Enum.Parse(targetType, targetValue);

            // Unchecking returns null rather than an enum value, so only the newly checked button
            // supplies a value.
            return null;
        }
    }

}
