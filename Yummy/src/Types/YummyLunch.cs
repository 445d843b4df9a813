/*
 * Represents a break length stored as hours in a float. Text is parsed into hours, with larger
 * numbers read as minutes, and validated on construction. The value converts to whole minutes or
 * to hours. It also offers a median helper for float sequences.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Yummy.Types
{
    public class YummyLunch
    {
        private readonly float value;

        public YummyLunch(float value)
        {
            if (!IsValid(value))
            {
                throw new ArgumentException("Invalid lunch value.", nameof(value));
            }
            this.value = value;
        }

        /// <summary>
        /// Negative values return false, and 336 hours (14 days) or more throw rather than return
        /// false.
        /// </summary>
        public static bool IsValid(float candidate)
        {
            if (candidate < 0)
            {
                return false;
            }
            if (candidate >= 14 * 24)
            {
                throw new ArgumentOutOfRangeException("what are you doing? take smaller breaks");
            }
            return true;
        }

        /// <summary>
        /// A parsed value of 336 hours or more throws from the constructor instead of returning
        /// false.
        /// </summary>
        public static bool TryParse(string candidate, out YummyLunch lunch)
        {
            lunch = null;
            if (!TryParse(candidate, out float value))
            {
                return false;
            }
            lunch = new YummyLunch(value);
            return true;
        }

        public static bool TryParse(string candidate, out float lunch)
        {
            lunch = 0f;
            if (!float.TryParse(candidate, out var value))
            {
                return false;
            }
            if (value < 0)
            {
                return false;
            }
            // Numbers of 5 or more are taken as minutes, so "30" gives 0.5 hours while "4.5" stays
            // 4.5 hours.
            if (value >= 5)
            {
                value /= 60f;
            }
            lunch = value;

            return true;
        }

        /// <summary>
        /// Truncates toward zero, so 1.26 hours is 75.6 minutes and gives 75.
        /// </summary>
        public int Minutes => (int)(this.value * 60);
        public float Hours => this.value;

        /// <summary>
        /// Median minute 
        /// </summary>
        public static float GetMedian(IEnumerable<float> values)
        {
            if (values == null || !values.Any())
            {
                return 0;
            }
            var ordered = values.OrderBy(a => a);
            var half = ordered.Count() / 2;
            var last = ordered.Skip(half).First();

            return last;
        }

        /// <summary>
        /// The int conversion yields minutes and the float conversion yields hours.
        /// </summary>
        public static implicit operator int(YummyLunch arg) => arg.Minutes;
        public static implicit operator float(YummyLunch arg) => arg.Hours;


        public override string ToString()
        {
            return value.ToString();
        }

        public override bool Equals(object obj)
        {
            if (obj is not YummyLunch other)
            {
                return base.Equals(obj);
            }
            return Equals(value, other.value);
        }

        public override int GetHashCode()
        {
            return value.GetHashCode();
        }
    }

}
