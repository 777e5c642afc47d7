// Error numbers compared with Access.error.errCode and Access.jsonResult.
public static class ErrorCode
{
    /// <summary>Not enough gold: Client.ThrowError(data, 12); GameManager.OnError offers to recharge.</summary>
    public const int MoneyNotEnough = 12;

    /// <summary>up_shop_char_buy result when the card slots are full; WinBuyCard offers to take the card as an item.</summary>
    public const int CardSlotFull = 127;
}
