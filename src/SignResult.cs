// JSON reply of up_get_sign_in: the sign-in day and the rewards of the days.
// ByteConvert.JsonToStruct fills the fields by position, so their order is the order of the reply's members.
public struct SignResult
{
    public int signSN;
    public SignReward[] signReward;
}
