/// <summary>
/// Shared value types: three practice modes, a clef record, and a show/hide state for course
/// content.
/// </summary>
public enum PRATICE_TYPE
{
    NORMAL = 0, HOMEWORK = 1, INTERACTION = 2
}
public struct CLEF_ST
{
    public int num;
    public string sign;
    public int line;
}
public enum CourseContentUIState
{
    Show = 1, Hide = 0
}
