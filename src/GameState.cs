// What the network threads queue for GameManager.
public enum GameState
{
    Error,
    Login,
    LoginServer,
    ServerMessage,
    ChatMessage,
    UserInfoUpdate,
    Battle,
    SetGroup,
    Recharge
}
