/*
 * Clamps integers, whether given directly or parsed from text, into an inclusive range, and steps
 * them by one without leaving that range.
 */
using System;
namespace Nokia.PCFramework.UI.Helper
{
    internal static class MathUtil
    {
        public static int IncrementDecrementNumber(string num, int minValue, int maxVal, bool increment)
        {
            int newNum = ValidateNumber(num, minValue, maxVal);
            // Example: "5" in 1..5 with increment stays 5, and "abc" in 1..5 decrementing becomes
            // max(-1, 1) = 1.
            if (increment)
                newNum = Math.Min(newNum + 1, maxVal);
            else
                newNum = Math.Max(newNum - 1, minValue);

            return newNum;
        }

        public static int ValidateNumber(string newNum, int minValue, int maxValue)
        {
            int ret;
            // Unparsable text returns 0 without clamping, so the result can fall outside the
            // range.
            if (!int.TryParse(newNum, out ret))
                return 0;

            return ValidateNumber(ret, minValue, maxValue);
        }

        public static int ValidateNumber(int newNum, int minValue, int maxValue)
        {
            newNum = Math.Max(newNum, minValue);
            newNum = Math.Min(newNum, maxValue);
            return newNum;
        }
    }
}
