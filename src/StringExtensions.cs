/*
 * Returns the last space-separated word that starts with a digit, or null when there is none.
 */
using System.Linq;

public static class StringExtensions
{
    public static string ExtractDigitSuffix(this string targetString)
    {
        return targetString.Split(' ').LastOrDefault(part => part.Length > 0 && char.IsDigit(part[0]));
    }
}
