namespace Alsaren.Models.Base.Utilities
{
    /// <summary>
    /// Helpers for the tokens of a parameter line.
    /// </summary>
    public static class TokenHelper
    {
        private const char Comment = '#';

        /// <summary>
        /// The value without a trailing '#' comment.
        /// </summary>
        public static string DeleteComment(string value)
        {
            int index = value.IndexOf(Comment);
            return index < 0 ? value : value.Substring(0, index);
        }
    }
}
