// The kind of SystemMessage box.
public enum SystemBoxStyle
{
    Confirm,
    Choose,
    Wait
}
