/// <summary>
/// Two-valued detection result: the thing checked is either absent or present.
/// </summary>
public enum DetectionState
{
    Absent,
    Present
}
