// Tutorial steps (GameData.User.tutorial) at which the backpack page points at its first item.
// Each target handed to Tutorial.PlayTutorial is one step. WinMap shows the bag button at steps 5, 25 and 37,
// so the backpack opens at the step after each of them.
public static class UserTutorial
{
    public const byte Page05 = 6;
    public const byte Page25 = 26;
    public const byte Page37 = 38;
}
