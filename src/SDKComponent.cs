/*
 * Bridges the game to a native Android plugin class, reached through a lazily cached
 * AndroidJavaClass; most calls also pass the current Unity activity. One hidden component, created
 * on demand by Instance, runs the init coroutine and supplies its GameObject name along with a
 * method name such as SDKInitResult. This lets the native side reply to those private methods by
 * name. Startup runs the plugin init, then an optional version check, and only after both succeed
 * the caller's callback. Every provider flag except two is hard-coded false, so all capability
 * checks reduce to the Open switch. Status text and dialogs are shown by broadcasting through
 * Messenger.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

#region Class SDKComponent
public class SDKComponent : MonoBehaviour
{
    #region field
    /// <summary>
    /// Init outcome polled by OnInit: 0 while waiting, 1 after a success reply, -1 after a failure
    /// reply.
    /// </summary>
    private int option = 0;
    /// <summary>
    /// Master switch read by HasDKSDK and HasUMSDK, and through them by every combined capability
    /// flag.
    /// </summary>
    private static bool open = true;

    /// <summary>
    /// True during the one-second cool-down of a throttled native call; see CallSDK.
    /// </summary>
    private bool calling = false;
    /// <summary>
    /// Stored by Init and cleared after its single call, so a second successful finish does not run
    /// it again.
    /// </summary>
    private Callback initCallback;

    private static SDKComponent instance = null;
    /// <summary>
    /// Created once by Instanse and reused for every native call.
    /// </summary>
    private static AndroidJavaClass ajc = null;
    private static Dictionary<string, int> hu;
    /// <summary>
    /// Guards the first creation of the cached plugin class.
    /// </summary>
    private static readonly object lockHelper = new object();
    #endregion

    #region public method
    /// <summary>
    /// More than two components means the GameObject holds something besides its Transform and this
    /// component, so only the component is removed. With exactly those two, the whole object is
    /// destroyed. DestroyImmediate removes it at once rather than at frame end.
    /// </summary>
    private static void DestroyComponent(Component cmp)
    {
        if (cmp != null)
        {
            if (cmp.GetComponents<Component>().Length > 2)
            {
                DestroyImmediate(cmp);
            }
            else
            {
                DestroyImmediate(cmp.gameObject);
            }
            cmp = null;
        }
    }

    /// <summary>
    /// 初始化SDK
    /// </summary>
    public static void Init(Callback callback)
    {
        // With the plugin off, the callback runs at once. Otherwise it waits until OnInit or
        // CheckVersionResult finishes successfully.
        if (HasSDK)
        {
            Instance.initCallback = callback;
            Instance.StartCoroutine(Instance.OnInit());
        }
        else if (callback != null)
        {
            callback();
        }
    }

    /// <summary>
    /// 快速登录
    /// </summary>
    public static void QuickLogin()
    {
        Messenger.Broadcast(MessageType.AppStatusBarEnter, "正在登录平台...", AppStatusBar.Method.Normal);
    }

    /// <summary>
    /// 登录
    /// </summary>
    public static void Login(ushort serverSN, bool newAcc = false)
    {
        // HasLogin equals Open, so this branch handles the plugin being off: it uses the stored
        // account and password, or sends the player to the login scene.
        if (!HasLogin)
        {
            if (!string.IsNullOrEmpty(Access.account) && !string.IsNullOrEmpty(Access.password))
            {
                Client.Login(Access.account, Access.password, serverSN, 0, string.Empty, string.Empty);
            }
            else
            {
                if (Application.loadedLevelName != "login")
                {
                    Messenger.Broadcast<string>(MessageType.LoadScene, "login");
                }
                else
                {
                    (FindObjectOfType(typeof(LoginManager)) as LoginManager).ShowLogin(true);
                }
            }
        }
        else
        {
            // A session is reused only when the game and the plugin both report a login and no new
            // account is wanted. Channel 8 is sent, and the plugin nickname fills both the account
            // and name fields.
            if (Access.isLogin && IsLoginedDK && !newAcc)
            {
                Client.Login(NickNameDK, string.Empty, serverSN, CurChannelID, NickNameDK, UserIDDK);
            }
            else
            {
                // CallSDK refuses a repeat request within one second, so rapid taps open the
                // native login once. The reply arrives later in SDKLoginResult.
                if (Instance.CallSDK)
                {
                    Messenger.Broadcast(MessageType.AppStatusBarEnter, "正在登录平台...", AppStatusBar.Method.Normal);
                    LoginDK(Instance.ReceiverName, "SDKLoginResult");
                }
            }
        }
    }

    /// <summary>
    /// 进入平台
    /// </summary>
    public static void EnterPlatform()
    {
        if (HasPlatform)
        {
            EnterDK(Instance.ReceiverName, "SDKLeavePlatform");
        }
    }

    /// <summary>
    /// 支付
    /// </summary>
    public static void Pay(int price, string retMsg = "")
    {
        if (HasPay)
        {
            // Price and user serial number reach the plugin as strings, and the reply is routed to
            // SDKPayResult.
            PayDK(Instance.ReceiverName, "SDKPayResult", price.ToString(), Access.user.userSN.ToString());
        }
    }

    /// <summary>
    /// 其他支付方式
    /// </summary>
    public static void OtherPay(int price)
    {
        string s = string.Empty;
        if (!string.IsNullOrEmpty(s))
        {
            s += "取消";
            Messenger.Broadcast(MessageType.SystemBoxEnter, "请选择支付方式", s, new Callback<string>((input) =>
            {
                OtherPay(price, input);
            }));
        }
    }

    private static void OtherPay(int price, string choose)
    {
    }

    /// <summary>
    /// 公告
    /// </summary>
    public static void Bulletin()
    {
    }

    /// <summary>
    /// 游戏助手
    /// </summary>
    public static void Assistant()
    {
    }

    public static void UpdateGameToSDK()
    {
        // An empty callback name is passed, so no reply method is named. Server, level, plugin
        // user id, user serial number and account are sent as strings.
        UpdateGameInfoDK(Instance.ReceiverName, string.Empty, Access.user.serverSN.ToString(), Access.user.level.ToString(), UserIDDK, Access.user.userSN.ToString(), Access.user.account, "duoku");
    }

    public static void AccountSys()
    {
    }
    #endregion

    #region public property
    /// <summary>
    /// With the plugin off, reading this destroys any live component. With it on, it creates the
    /// GameObject on first use or re-enables the existing one. Static methods reach coroutines and
    /// Invoke only through here.
    /// </summary>
    private static SDKComponent Instance
    {
        get
        {
            if (!HasSDK)
            {
                DestroyComponent(instance);
            }
            else
            {
                if (instance == null)
                {
                    instance = (new GameObject("SDKComponent")).AddComponent<SDKComponent>();
                }
                else
                {
                    instance.enabled = true;
                }
            }
            return instance;
        }
    }

    public static bool Open
    {
        get
        {
            return open;
        }
        set
        {
            open = value;
            // Switching off tears the live component down immediately. Switching on creates
            // nothing until Instance is next read.
            if (!open && instance != null)
            {
                DestroyComponent(instance);
            }
        }
    }

    public static bool Has91SDK
    {
        get
        {
            return false;
        }
    }

    public static bool HasUCSDK
    {
        get
        {
            return false;
        }
    }

    public static bool HasDJSDK
    {
        get
        {
            return false;
        }
    }

    public static bool HasFLSDK
    {
        get
        {
            return false;
        }
    }

    public static bool HasDKSDK
    {
        get
        {
            return Open;
        }
    }

    public static bool HasMISDK
    {
        get
        {
            return false;
        }
    }

    public static bool HasUMSDK
    {
        get
        {
            return Open;
        }
    }

    public static bool HasIAP
    {
        get
        {
            return false;
        }
    }

    public static bool HasYeePay
    {
        get
        {
            return false;
        }
    }

    public static bool HasAliPay
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Because the other flags are constant false, this and each combined flag below equal Open.
    /// </summary>
    public static bool HasSDK
    {
        get
        {
            return (HasUMSDK || HasAliPay || HasYeePay || Has91SDK || HasUCSDK || HasDJSDK || HasFLSDK || HasDKSDK || HasMISDK);
        }
    }

    public static bool HasLogin
    {
        get
        {
            return (Has91SDK || HasUCSDK || HasDJSDK || HasFLSDK || HasDKSDK || HasMISDK);
        }
    }

    public static bool HasPay
    {
        get
        {
            return (Has91SDK || HasUCSDK || HasDJSDK || HasDKSDK || HasFLSDK || HasMISDK);
        }
    }

    public static bool HasPlatform
    {
        get
        {
            return (Has91SDK || HasUCSDK || HasDJSDK || HasDKSDK);
        }
    }

    public static bool HasVersion
    {
        get
        {
            return (Has91SDK || HasDKSDK);
        }
    }

    public static bool HasDataStatistics
    {
        get
        {
            return (HasFLSDK || HasDKSDK || HasDJSDK || HasMISDK);
        }
    }

    public static int CurChannelID
    {
        get
        {
            return 8;
        }
    }

    public static string CurChannel
    {
        get
        {
            // Builds the channel label from the id, giving C8.
            return "C" + CurChannelID;
        }
    }

    private string ReceiverName
    {
        get
        {
            // Passed to the plugin as the receiver of its replies, so the replies target the
            // GameObject that Instance creates under this name.
            return gameObject.name;
        }
    }
    #endregion

    #region private method
    private void Awake()
    {
        // A component that wakes while the plugin is off destroys itself unless it is already the
        // registered instance. Otherwise the first one to wake becomes the instance.
        if (!HasSDK && instance != this)
        {
            DestroyComponent(this);
        }
        else if (instance == null)
        {
            instance = this;
        }
    }

    private void OnApplicationQuit()
    {
        // Pauses the native session on quit, pairing with the resume call made in OnInit.
        PauseUM();
    }

    private void CallInitBack()
    {
        if (initCallback != null)
        {
            initCallback();
            initCallback = null;
        }
    }

    private bool CallSDK
    {
        get
        {
            // Each refused call makes sure a restore is still scheduled. For requests at 0 s and
            // 0.5 s, the second is refused and the flag clears at about 1 s.
            if (calling)
            {
                if (!IsInvoking("RestoreSDK"))
                {
                    base.Invoke("RestoreSDK", 1.0f);
                }
                return false;
            }
            calling = true;
            base.Invoke("RestoreSDK", 1.0f);
            return true;
        }
    }

    private void RestoreSDK()
    {
        calling = false;
    }

    /// <summary>
    /// Polls option every 0.1 s. Once more than 30 s have accumulated (about 300 checks), or on a
    /// failure reply, it shows a retry dialog whose answer goes to Error.
    /// </summary>
    private IEnumerator OnInit()
    {
        Messenger.Broadcast(MessageType.AppStatusBarEnter, "正在初始化SDK组件...", AppStatusBar.Method.AlwaysWait);
        float timeout = 0;
        // Reset before the native init so a reply left from an earlier attempt is not taken as
        // this one's.
        option = 0;

        InitUM();
        ResumeUM();

        InitDK(ReceiverName, "SDKInitResult");

        while (option == 0)
        {
            timeout += 0.1f;
            if (timeout > 30)
            {
                Messenger.Broadcast(MessageType.SystemBoxEnter, "连接超时，请重新连接！若此错误发生多次，请检查您的网络环境。", SystemBoxStyle.Choose, new Callback<bool>(Error));
                yield break;
            }
            yield return new WaitForSeconds(0.1f);
        }

        if (option < 0)
        {
            Messenger.Broadcast(MessageType.SystemBoxEnter, "初始化失败，请重新连接！", SystemBoxStyle.Choose, new Callback<bool>(Error));
            yield break;
        }

        // When a version check runs, this coroutine ends here and CheckVersionResult decides
        // whether the init callback fires.
        if (HasVersion)
        {
            Messenger.Broadcast(MessageType.AppStatusBarEnter, "正在检查游戏版本...", AppStatusBar.Method.AlwaysWait);
            CheckVersionDK(ReceiverName, "CheckVersionResult");
            yield break;
        }

        CallInitBack();
    }

    private void Error(bool flag)
    {
        if (flag)
        {
            // Stopping coroutines first keeps any earlier run from polling alongside the restarted
            // one. A false answer quits the application instead.
            StopAllCoroutines();
            StartCoroutine(OnInit());
        }
        else
        {
            Application.Quit();
        }
    }

    private void SDKInitResult(string result)
    {
        // Only the exact reply "0" counts as success; any other text marks failure.
        option = result == "0" ? 1 : -1;
    }

    private void CheckVersionResult(string result)
    {
        // The updateResult= prefix is stripped. So updateResult=4 becomes 4 and quits, 1 or -1
        // show the retry dialog, and anything else completes initialization.
        result = result.Replace("updateResult=", string.Empty);
        switch (result)
        {
            case "4":
                Application.Quit();
                break;
            case "1":
            case "-1":
                Messenger.Broadcast(MessageType.SystemBoxEnter, "检查游戏版本发生错误！请重新检查。", SystemBoxStyle.Choose, new Callback<bool>(Error));
                break;
            default:
                CallInitBack();
                break;
        }
    }

    private void SDKLoginResult(string result)
    {
        // The status bar opened by Login is closed on every reply, including failures that stop
        // here.
        Messenger.Broadcast(MessageType.AppStatusBarExit);
        if (result != "0")
        {
            return;
        }
        //是否登录
        if (IsLoginedDK)
        {
            // Server number 0 is sent here, while Login passes the chosen server.
            Client.Login(NickNameDK, string.Empty, 0, CurChannelID, NickNameDK, UserIDDK);
        }
        else
        {
            // A success reply with no logged-in session quits the application.
            Application.Quit();
        }
    }

    private void SDKLeavePlatform()
    {
        // When the account screen closes and the plugin no longer reports a login, the game
        // session is dropped and the player returns to the login scene unless already there.
        if (!IsLoginedDK)
        {
            Access.isLogin = false;
            if (Application.loadedLevelName != "login")
            {
                Messenger.Broadcast(MessageType.LoadScene, "login");
            }
        }
    }

    /// <summary>
    /// Resets Access.optionFlag, sends the rename request and polls every 0.1 s for up to 30 s. A
    /// positive flag counts as success; a nonempty Access.nickName then becomes the account name
    /// and is pushed to any MainUserInfo and AccountManage labels found.
    /// </summary>
    private IEnumerator ChangeUserName(string newName)
    {
        Messenger.Broadcast(MessageType.AppStatusBarEnter, "正在更新用户信息...");
        float timeout = 0f;
        Access.optionFlag = 0;
        Client.ChangeUserName(Access.user.userAvatar, newName, string.Empty);
        while (Access.optionFlag == 0)
        {
            timeout += 0.1f;
            if (timeout > 30)
            {
                yield break;
            }
            yield return new WaitForSeconds(0.1f);
        }
        if (Access.optionFlag > 0)
        {
            if (!string.IsNullOrEmpty(Access.nickName))
            {
                Access.user.account = Access.nickName;
                MainUserInfo mu = FindObjectOfType(typeof(MainUserInfo)) as MainUserInfo;
                if (mu != null)
                {
                    mu.userName.text = Access.user.account;
                }
                AccountManage acm = FindObjectOfType(typeof(AccountManage)) as AccountManage;
                if (acm != null)
                {
                    acm.userName.text = Access.user.account;
                }
                Messenger.Broadcast(MessageType.TipTool, "你的昵称已经和账号同步！");
            }
        }
        Messenger.Broadcast(MessageType.AppStatusBarExit);
    }

    private void SDKPayResult(string result)
    {
    }

    private void SDKLogout(string code)
    {
        // Unlike SDKLeavePlatform, this clears the session and reloads the login scene without
        // asking the plugin.
        Access.isLogin = false;
        Messenger.Broadcast(MessageType.LoadScene, "login");
    }
    #endregion

    #region UM
    /// <summary>
    /// Double-checked locking: the outer test skips the lock once the class exists, and the inner
    /// test stops two threads from both creating it.
    /// </summary>
    private static AndroidJavaClass Instanse()
    {
        if (ajc == null)
        {
            lock (lockHelper)
            {
                if (ajc == null)
                {
                    ajc = new AndroidJavaClass("com.fenbeto.FENBETOAndroidSDK");
                }
            }
        }
        return ajc;
    }

    /// <summary>
    /// 安装APK文件
    /// </summary>
    public static void InstallAPK(string path)
    {
        // Each wrapper fetches the current activity fresh and disposes both Java references
        // afterwards. Only the cached plugin class outlives the call.
        using (AndroidJavaClass javaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject activity = javaClass.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                Instanse().CallStatic("InstallAPK", activity, path);
            }
        }
    }

    //友盟
    private static void InitUM()
    {
        using (AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                Instanse().CallStatic("SDKMobclickAgentInit", activity);
            }
        }
    }

    private static void ResumeUM()
    {
        using (AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                Instanse().CallStatic("SDKMobclickAgentOnResume", activity);
            }
        }
    }

    private static void PauseUM()
    {
        using (AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                Instanse().CallStatic("SDKMobclickAgentOnPause", activity);
            }
        }
    }
    #endregion UM

    #region DK
    public static void InitDK(string goName, string callBack)
    {
        using (AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                Instanse().CallStatic("SDKDKInit", activity, goName, callBack);
            }
        }
    }

    private static void CheckVersionDK(string goName, string callBack)
    {
        using (AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                Instanse().CallStatic("SDKDKVersionCheck", activity, goName,callBack);
            }
        }
    }

    public static void LoginDK(string goName,string callBack)
    {
        using (AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                Instanse().CallStatic("SDKDKLogin", activity, goName, callBack);
            }
        }
    }

    public static void EnterDK(string goName, string callBack)
    {
        using (AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                Instanse().CallStatic("SDKDKAccountManager", activity, goName, callBack);
            }
        }
    }

    public static void LogoutDK(string goName, string callBack)
    {
        using (AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                Instanse().CallStatic("SDKDKLogout", activity, goName, callBack);
            }
        }
    }

    public static void PayDK(string goName, string callBack, string price, string desc)
    {
        using (AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                Instanse().CallStatic("SDKDKUniPayForCoin", activity, goName, callBack, price, desc);
            }
        }
    }

    /// <summary>
    /// Each read of this and the next two properties is a separate synchronous plugin call, so
    /// Login queries the plugin several times in a row.
    /// </summary>
    public static bool IsLoginedDK
    {
        get
        {
            return Instanse().CallStatic<bool>("SDKDKisLogined");
        }
    }

    public static string NickNameDK
    {
        get
        {
            return Instanse().CallStatic<string>("SDKDKGetLoginNickName");
        }
    }

    public static string UserIDDK
    {
        get
        {
            return Instanse().CallStatic<string>("SDKDKGetLoginUin");
        }
    }


    private static void UpdateGameInfoDK(string goName, string callBack, string ServerId, string Level, string Guid, string PlayerId, string Nickname, string CoopId)
    {
        using (AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject activity = unity.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                Instanse().CallStatic("SDKFLStatistical", activity, goName, callBack, ServerId, Level, Guid, PlayerId, Nickname, CoopId);
            }
        }
    }
    #endregion DK
}
#endregion
