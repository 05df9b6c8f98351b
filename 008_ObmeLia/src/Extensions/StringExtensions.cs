namespace ObmeLia.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// "snake_case_name" becomes "SnakeCaseName".
        /// </summary>
        public static string SnakeCaseToPascalCase(this string value)
        {
            // Empty parts from leading, trailing or doubled underscores are dropped, so "_a__b_"
            // gives "AB". Later letters keep their case.
            return string.Concat(value.Split('_', StringSplitOptions.RemoveEmptyEntries)
                .Select(part => char.ToUpperInvariant(part[0]) + part.Substring(1)));
        }
    }
}
