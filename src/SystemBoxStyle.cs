// The project's own SystemBoxStyle, rebuilt from its callers: the kind of SystemMessage box.
public enum SystemBoxStyle
{
    Confirm,
    Choose,
    Wait
}
