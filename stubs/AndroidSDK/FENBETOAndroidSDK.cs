// Stand-in for the Java SDK class com.fenbeto.FENBETOAndroidSDK (platform sign-in, billing, analytics).
using com.unity3d.player;

namespace com.fenbeto
{
    public static class FENBETOAndroidSDK
    {
        /// <summary>The platform account that a sign-in signs in; a run or a test sets it.</summary>
        public static string NickName = "player";
        public static string Uin = "10001";
        /// <summary>Billing answers unpaid unless a test's own call sets this.</summary>
        public static bool Pays = false;

        private static bool logined;

        public static void SDKMobclickAgentInit(object activity) { }
        public static void SDKMobclickAgentOnResume(object activity) { }
        public static void SDKMobclickAgentOnPause(object activity) { }
        public static void SDKFLStatistical(object activity, string goName, string callBack, string serverId, string level, string guid, string playerId, string nickname, string coopId) { }
        public static void InstallAPK(object activity, string path) { }

        public static void SDKDKInit(object activity, string goName, string callBack)
        {
            UnityPlayer.UnitySendMessage(goName, callBack, "0");
        }

        public static void SDKDKVersionCheck(object activity, string goName, string callBack)
        {
            UnityPlayer.UnitySendMessage(goName, callBack, "updateResult=0");
        }

        public static void SDKDKLogin(object activity, string goName, string callBack)
        {
            logined = !string.IsNullOrEmpty(Uin);
            UnityPlayer.UnitySendMessage(goName, callBack, logined ? "0" : "-1");
        }

        /// <summary>The platform's account centre, where the player may sign out: a run that cleared Uin has signed out there.</summary>
        public static void SDKDKAccountManager(object activity, string goName, string callBack)
        {
            logined = logined && !string.IsNullOrEmpty(Uin);
            UnityPlayer.UnitySendMessage(goName, callBack, string.Empty);
        }

        public static void SDKDKLogout(object activity, string goName, string callBack)
        {
            logined = false;
            UnityPlayer.UnitySendMessage(goName, callBack, "0");
        }

        public static void SDKDKUniPayForCoin(object activity, string goName, string callBack, string price, string desc)
        {
            UnityPlayer.UnitySendMessage(goName, callBack, Pays ? "0" : "-1");
        }

        public static bool SDKDKisLogined() { return logined; }
        public static string SDKDKGetLoginNickName() { return logined ? NickName : string.Empty; }
        public static string SDKDKGetLoginUin() { return logined ? Uin : string.Empty; }
    }
}
