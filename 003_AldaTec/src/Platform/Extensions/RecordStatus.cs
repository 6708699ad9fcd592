namespace AldaTec.Platform.Extensions
{
    /// <summary>
    /// Record status of a list item, as held in its "_vti_ItemHoldRecordStatus" property (a
    /// declared record is 272, an in-place record 273); Undefined when the property is missing.
    /// </summary>
    [System.Flags]
    public enum RecordStatus
    {
        None = 0,
        Record = 0x110,
        InPlaceRecord = 0x111,
        Undefined = 0x1000
    }
}
