public enum EnumTimeType
{
    Seconds,
    Minutes,
    Hours,
    Days
}
