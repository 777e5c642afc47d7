/*
 * Drives the login screen: it picks an SDK panel, an SDK login call or the account window, then
 * lets the player choose a server and tap the screen to log in. The login and server windows are
 * loaded on first use and kept in loginWin and serverWin. LoginSuccess runs at start and on each
 * Login message while enabled; it hides the login window and shows the user's last server. A later
 * tap logs in to serverSN, and the mute button toggles both music and sound volume.
 */
using UnityEngine;

public class LoginManager : MonoBehaviour
{
    public UIFont loginFont;

    public UISprite mute;

    public GameObject btnServer;

    public UIWidget touch;

    private WinForm loginWin;

    private WinForm serverWin;

    /// <summary>
    /// Server set by ChangeServer; it stays 0 until then and is sent with the tap login.
    /// </summary>
    private ushort serverSN;

    private static Callback fr;

    private static Callback fs;

    // Use this for initialization
    void Start()
    {
        Messenger.Broadcast(MessageType.AppStatusBarExit);
        // With a login already recorded, the screen goes straight to the server view.
        if (Access.isLogin)
        {
            LoginSuccess();
        }
        else
        {
            if (SDKComponent.HasFLSDK)
            {
                // This SDK panel is destroyed by LoginSuccess, which finds it by the child name
                // FL_Login.
                GameObject loginUI = NGUITools.AddChild(gameObject, Resources.Load("Prefab/FL_Login") as GameObject, "FL_Login");

                Transform loginTran = loginUI.transform.FindChild("btn_login");
                loginTran.GetComponent<MouseEventForward>().SetClick(() => { SDKComponent.Login(0,false); });

                Transform quickTran = loginUI.transform.FindChild("btn_quicklogin");
                quickTran.GetComponent<MouseEventForward>().SetClick(() => { SDKComponent.QuickLogin();});

                // 隐藏触摸
                touch.gameObject.active = false;
            }
            else
            {
                if (SDKComponent.HasLogin)
                {
                    SDKComponent.Login(0,false);
                }
                else
                {
                    ShowLogin(true);
                    // SendMessage runs CheckSaveAcc on the window, which prefills saved
                    // credentials.
                    LoginWin.SendMessage("CheckSaveAcc");
                }
            }
        }

        touch.GetComponent<MouseEventForward>().SetClick(OnTouchScreen);
        btnServer.GetComponent<MouseEventForward>().SetClick(ShowServerList);
        // The icon starts as muted only when music is off and sound volume is zero or less.
        mute.spriteName = "btn_mute_" + ((!(FindObjectOfType(typeof(MusicPlayer)) as MusicPlayer).HasMusic && NGUITools.soundVolume <= 0) ? "true" : "false");
        mute.GetComponent<MouseEventForward>().SetClick(OnMute);        
    }
    
    /// <summary>
    /// The tap area and server button are visible only while the login window is hidden. Hiding
    /// uses the field, so a window never loaded is not created just to exit.
    /// </summary>
    public void ShowLogin(bool flag)
    {
        if (flag)
        {
            LoginWin.Enter();
        }
        else if (loginWin != null)
        {
            loginWin.Exit();
        }
        touch.gameObject.active = !flag;
        btnServer.SetActiveRecursively(!flag);
    }

    private void ShowServerList()
    {
        if (loginWin != null)
        {
            loginWin.Exit();
        }
        // The first call loads and initialises the list; later calls re-enter the same window
        // without rebuilding it.
        if (serverWin == null)
        {
            serverWin = WinForm.LoadWinForm(this, WinFormStyle.WinServerList);
            serverWin.Enter();
            serverWin.Initialization(0);
        }
        else
        {
            serverWin.Enter();
        }
        btnServer.SetActiveRecursively(false);
        touch.gameObject.active = false;
    }

    private void OnTouchScreen()
    {
        // Without a login it only asks for one; otherwise it uses the SDK with serverSN, then
        // stored credentials, then the login window if they are empty.
        if (!Access.isLogin)
        {
            if (SDKComponent.HasLogin)
            {
                SDKComponent.Login(0,false);
            }
            else
            {
                ShowLogin(true);
                LoginWin.SendMessage("CheckSaveAcc");
            }
            return;
        }
        if (loginWin != null)
        {
            loginWin.Exit();
        }
        if (SDKComponent.HasLogin)
        {
            SDKComponent.Login(serverSN,false);
        }        
        else if (!string.IsNullOrEmpty(Access.account) && !string.IsNullOrEmpty(Access.password))
        {
            Client.Login(Access.account, Access.password, serverSN, 0, string.Empty, string.Empty);
        }
        else
        {
            ShowLogin(true);
        }
    }

    /// <summary>
    /// Stores the choice, shows the tap area and server button, and labels the button with the
    /// server name.
    /// </summary>
    public void ChangeServer(ushort sn)
    {
        serverSN = sn;
        touch.gameObject.active = true;
        btnServer.SetActiveRecursively(true);
        btnServer.GetComponentInChildren<UILabel>().text = GameData.GetServerName(serverSN);
    }

    private void LoginSuccess()
    {
        // The Login message can arrive without a recorded login, so this guard stops it from
        // switching views.
        if (!Access.isLogin)
        {
            return;
        }

        if (SDKComponent.HasFLSDK)
        {
            Transform curPanel = transform.FindChild("FL_Login");
            if (curPanel != null)
            {
                Destroy(curPanel.gameObject);
            }
        }
        ShowLogin(false);
        ChangeServer(Access.user.serverSN);
    }

    private void OnMute()
    {
        // The sprite name holds the state: when muted, music and volume 1 are restored; otherwise
        // both are switched off.
        bool wasMuted = mute.spriteName == "btn_mute_true";
        (FindObjectOfType(typeof(MusicPlayer)) as MusicPlayer).HasMusic = wasMuted;
        NGUITools.soundVolume = wasMuted ? 1 : 0;
        mute.spriteName = "btn_mute_" + (wasMuted ? "false" : "true");
    }

    private void OnEnable()
    {
        loginFont.ClearExpandChar(true);
        // Subscribed only while enabled and removed in OnDisable, so a disabled manager gets no
        // Login messages.
        Messenger.AddListener(MessageType.Login, LoginSuccess);
    }

    private void OnDisable()
    {
        loginFont.ClearExpandChar(false);
        Messenger.RemoveListener(MessageType.Login, LoginSuccess);
    }

    /// <summary>
    /// 登录窗口
    /// </summary>
    public WinForm LoginWin
    {
        get
        {
            // Loaded on first access and reused afterwards.
            if (loginWin == null)
            {
                loginWin = WinForm.LoadWinForm(this, WinFormStyle.WinLogin, 0);
            }
            return loginWin;
        }
    }
}
