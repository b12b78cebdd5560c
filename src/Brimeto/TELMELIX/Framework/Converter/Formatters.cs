/*
 * Formatters is a single shared instance whose constructor builds one DoubleFormatter for each
 * DoubleFormatTypes value. The date and time getters ignore their type argument and return one
 * fixed formatter each. All text is written and parsed with the invariant culture and returned
 * through NLSmartString.FromFixedText. Angle formatters turn radians into degrees when writing and
 * back into radians when reading, so values keep radian units outside this class.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Brimeto.Notelib;

namespace Brimeto.TELMELIX.Framework.Converter
{
    public enum DoubleFormatTypes
    {
        Height,
        HorizontalAngle,
        VerticalAngle,
        SlopeDistance,
        Station,
        Distance3
    }

    public enum DateFormatTypes
    {
        MmddyyyySlash
    }

    public enum TimeFormatTypes
    {
        HhmmssA
    }

    public interface IDoubleFormatter
    {
        NLSmartString ToString(double value, bool fixedDecimals, bool withSymbol);
        NLSmartString ToString(double value, int precision);
        double FromString(string text);
    }

    public interface IDateFormatter
    {
        NLSmartString ToString(DateTime value);
    }

    public interface ITimeFormatter
    {
        NLSmartString ToString(DateTime value);
    }

    /// <summary>
    /// The formatters of each value type; all of them write and read US English text.
    /// </summary>
    public class Formatters
    {
        /// <summary>
        /// The initializer runs the private constructor once, on first use of the type.
        /// </summary>
        public static Formatters Instance { get; } = new Formatters();

        private readonly Dictionary<DoubleFormatTypes, IDoubleFormatter> doubleFormatters = new Dictionary<DoubleFormatTypes, IDoubleFormatter>();
        /// <summary>
        /// Two-digit month and day and a four-digit year; with the invariant culture the separator
        /// is always '/'.
        /// </summary>
        private readonly IDateFormatter dateFormatter = new DateTimeFormatter("MM/dd/yyyy");
        /// <summary>
        /// A 12-hour clock with an AM or PM designator.
        /// </summary>
        private readonly ITimeFormatter timeFormatter = new DateTimeFormatter("hh:mm:ss tt");

        private Formatters()
        {
            // Enum.GetValues covers every member, so a member added to DoubleFormatTypes gets a
            // formatter with no further change here.
            foreach (DoubleFormatTypes type in Enum.GetValues(typeof(DoubleFormatTypes)))
            {
                doubleFormatters[type] = new DoubleFormatter(type);
            }
        }

        public IDoubleFormatter GetDoubleFormatter(DoubleFormatTypes type)
        {
            // The dictionary indexer throws KeyNotFoundException for an integer cast to
            // DoubleFormatTypes that is not a declared member.
            return doubleFormatters[type];
        }

        public IDateFormatter GetDateFormatter(DateFormatTypes type)
        {
            return dateFormatter;
        }

        public ITimeFormatter GetTimeFormatter(TimeFormatTypes type)
        {
            return timeFormatter;
        }

        /// <summary>
        /// Distances, heights and stations are written to 3 decimals; angles, held in radians, as
        /// decimal degrees to 6 decimals.
        /// </summary>
        private class DoubleFormatter : IDoubleFormatter
        {
            private readonly DoubleFormatTypes type;
            private readonly bool isAngle;
            private readonly int decimals;

            public DoubleFormatter(DoubleFormatTypes type)
            {
                this.type = type;
                // Only the two angle types are taken as radians; every other type, SlopeDistance
                // and Distance3 included, gets 3 decimals.
                isAngle = type == DoubleFormatTypes.HorizontalAngle || type == DoubleFormatTypes.VerticalAngle;
                decimals = isAngle ? 6 : 3;
            }

            private double ToDisplay(double value)
            {
                return isAngle ? value * 180.0 / Math.PI : value;
            }

            /// <summary>
            /// fixedDecimals keeps trailing zeros; withSymbol writes stations as 12+34.567 and angles
            /// with a degree sign. FromString reads every form back.
            /// </summary>
            public NLSmartString ToString(double value, bool fixedDecimals, bool withSymbol)
            {
                // Rounding comes before the station split, so 99.9996 becomes 100.000 and is
                // written "1+00.000" rather than "0+100.000". In the same way 1234.5678 becomes
                // 1234.568 and is written "12+34.568".
                double display = Math.Round(ToDisplay(value), decimals);
                // With fixedDecimals a value of 5 is written "5.000"; without it the '#' digits
                // drop, giving "5".
                string digits = "." + new string(fixedDecimals ? '0' : '#', decimals);
                string text;
                if (withSymbol && type == DoubleFormatTypes.Station)
                {
                    double abs = Math.Abs(display);
                    double hundreds = Math.Floor(abs / 100.0);
                    text = (display < 0 ? "-" : "") + hundreds.ToString("0", CultureInfo.InvariantCulture) + "+"
                        + (abs - hundreds * 100.0).ToString("00" + digits, CultureInfo.InvariantCulture);
                }
                else
                {
                    // One radian is 57.2957795 degrees, which rounds to "57.295780" with
                    // fixedDecimals or "57.29578" without, and gets a degree sign when withSymbol
                    // is set.
                    text = display.ToString("0" + digits, CultureInfo.InvariantCulture) + (withSymbol && isAngle ? "°" : "");
                }
                return NLSmartString.FromFixedText(text);
            }

            public NLSmartString ToString(double value, int precision)
            {
                // No rounding step and no symbol: the "F" format rounds to the given precision by
                // itself.
                return NLSmartString.FromFixedText(ToDisplay(value).ToString("F" + precision, CultureInfo.InvariantCulture));
            }

            public double FromString(string text)
            {
                // Stripping '+' rejoins "12+34.568" into "1234.568". This works only because the
                // part after '+' is padded to two integer digits.
                double value = double.Parse(text.Replace("°", "").Replace("+", ""), NumberStyles.Float, CultureInfo.InvariantCulture);
                // A round trip through ToString returns the radian value to within the rounding
                // applied when writing.
                return isAngle ? value * Math.PI / 180.0 : value;
            }
        }

        private class DateTimeFormatter : IDateFormatter, ITimeFormatter
        {
            private readonly string format;

            public DateTimeFormatter(string format)
            {
                this.format = format;
            }

            /// <summary>
            /// The invariant culture keeps the ':' and '/' separators and the AM/PM designator the
            /// same on every machine.
            /// </summary>
            public NLSmartString ToString(DateTime value)
            {
                return NLSmartString.FromFixedText(value.ToString(format, CultureInfo.InvariantCulture));
            }
        }
    }
}
