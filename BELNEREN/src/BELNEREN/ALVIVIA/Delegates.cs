namespace BELNEREN.ALVIVIA
{
    /// <summary>
    /// Builds a grouping key for the given record.
    /// </summary>
    public delegate string DCreateGroupKey(string tsRecord);

    /// <summary>
    /// Tells whether the given record ends a batch.
    /// </summary>
    public delegate bool DEndOfBatchDelegate(string tsRecord);

    /// <summary>
    /// Compares two strings for sorting.
    /// </summary>
    public delegate int DSortCompare(string tsFirstString, string tsSecondString);
}
