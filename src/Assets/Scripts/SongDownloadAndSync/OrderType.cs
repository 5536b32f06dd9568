/// <summary>
/// Names four sort orders: release date in either direction, and alphabetical A to Z or Z to A.
/// </summary>
public enum OrderType
{
    ReleaseDateLast,
    ReleaseDateFirst,
    AlphabeticalAZ,
    AlphabeticalZA
}
