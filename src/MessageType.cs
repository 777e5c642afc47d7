// The Messenger event keys, one bit each so they can be OR-ed into the fixed mask.
[System.Flags]
public enum MessageType
{
    LoadScene = 1 << 0,
    SystemMask = 1 << 1,
    AppStatusBarEnter = 1 << 2,
    AppStatusBarExit = 1 << 3,
    SystemBoxEnter = 1 << 4,
    SystemBoxExit = 1 << 5,
    Help = 1 << 6,
    TipTool = 1 << 7,
    Login = 1 << 8,
    Battle = 1 << 9,
    ChatMessage = 1 << 10,
    Recharge = 1 << 11,
    ReturnKey = 1 << 12,
    UpadteUserInfo = 1 << 13
}
