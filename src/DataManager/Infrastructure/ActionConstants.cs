namespace Alsaren.DataManager.Infrastructure
{
    /// <summary>
    /// Constants of the user actions.
    /// </summary>
    public static class ActionConstants
    {
        /// <summary>
        /// Flow imaging modes that have their own override sections.
        /// </summary>
        public enum UIType
        {
            MPDIFIM,
            TOTALPDIFIM,
            MCFIFIM
        }
    }
}
