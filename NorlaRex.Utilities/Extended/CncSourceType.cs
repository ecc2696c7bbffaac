namespace NorlaRex.Utilities.Extended
{

    /// <summary>
    /// Enum with the types that can have a source and destination in a report
    /// </summary>
    public enum CncSourceType
    {
        /// <summary>
        /// Connection element
        /// </summary>
        DataSource = 0,
        /// <summary>
        /// Values are set explicitly, so reordering members leaves each stored number unchanged.
        /// </summary>
        SourceDb = 1,
        /// <summary>
        /// DataDirectory element
        /// </summary>
        DataDirectory = 2,
        /// <summary>
        /// DBQ element
        /// </summary>
        DBQ = 3
    };

}
