// JSON reply of up_char_up: a strengthening attempt.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct UpgradeCard
{
    public int status;
    public int cardLv;
    public int copper;
    public int gold;
    public int coldTime;
    public int canUpgrade;
}
