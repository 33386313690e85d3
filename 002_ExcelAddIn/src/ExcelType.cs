/// <summary>
/// Values are not contiguous: 5, 6 and 7 are unused, so casts from other numbers give unnamed
/// members.
/// </summary>
public enum ExcelType
{
    TEXT_TYPE = 0,
    NUM_TYPE = 1,
    SPECIAL_TYPE = 2,
    GENERAL_TYPE = 3,
    DATE_NORMAL = 4,
    DATE_WITHOUT_DAY = 8,
    DATE_WITHOUT_MONTH = 9,
    RANGE_TYPE = 10
}
