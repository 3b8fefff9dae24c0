namespace Alsaren.DataManager.Infrastructure
{
    /// <summary>
    /// Names of the imaging modes.
    /// </summary>
    public static class N
    {
        public const string CFI = "CFI";
    }
}
