// The windows MainHallManager opens, each loaded from "Prefab/<name>".
// Null must be 0: a WinForm that was never loaded keeps the default style and removes itself (WinForm.Start).
// The numbers are what announcement buttons ("win", "form[,index]") cast to this type (WinAnnouncement).
public enum WinFormStyle
{
    Null = 0,
    Non = 1,
    Home = 2,
    WinLogin = 3,
    WinServerList = 4,
    WinMap = 5,
    WinCard = 6,
    WinGroup = 7,
    WinStrengthen = 8,
    WinUpStar = 9,
    WinUpSoul = 10,
    WinTreasure = 11,
    WinBackpack = 12,
    WinShop = 13,
    WinBuyCard = 14,
    WinSocial = 15,
    WinRank = 16,
    WinPVP = 17,
    WinBoss = 18,
    WinBabel = 19,
    WinMaze = 20,
    WinGrab = 21,
    WinLiveness = 22,
    WinBillboard = 23,
    WinRecharge = 24,
    WinRechargeType = 25
}
