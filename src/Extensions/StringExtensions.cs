using System.Globalization;
using System.Text;

namespace Privivan.Blazor.Components.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Returns the text without its accents, for example "Zoé" gives "Zoe": each character is
        /// decomposed and its combining marks are dropped.
        /// </summary>
        public static string RemoveDiacritics(this string text)
        {
            var builder = new StringBuilder(text.Length);
            foreach (var character in text.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(character) != UnicodeCategory.NonSpacingMark)
                    builder.Append(character);
            }

            return builder.ToString().Normalize(NormalizationForm.FormC);
        }
    }
}
