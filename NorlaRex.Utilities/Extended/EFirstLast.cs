namespace NorlaRex.Utilities.Extended
{
    /// <summary>
    /// Used to indicate the first, the last or both in String.EllipsisPath etc.
    /// </summary>
    public enum EFirstLast
    {
        First = 0,
        Last = 1,
        /// <summary>
        /// Both is its own value, not First combined with Last.
        /// </summary>
        Both = 2
    }
}
