/*
 * Boots the app and keeps it running across scenes. Start loads settings, registers message
 * handlers and begins ConnectToServer. That coroutine first runs CheckClient, which compares the
 * client version and syncs XML and picture resources against the server's UpdateFile.xml before
 * the socket is opened. Network results arrive as changes to Access.optionFlag and as GameState
 * values queued in Client.gameStates; Update drains that queue one entry per frame and routes each
 * entry to a handler, a dialog or a scene load. Coroutines poll optionFlag every 0.1 seconds under
 * a timeout, so each one resets the flag to 0 before the call it waits on.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable
public class GameManager : MonoBehaviour {
    public UICamera cam;
    public GameObject mask;
    public AppStatusBar statusBar;
    public SystemMessage sysMsg;
    public ServerMessage serMsg;
    public ToolTip toolTip;
    public MusicPlayer musicPlayer;
    public ParticleSystem pressEffect;
    public Transform pressTrans;

    /// <summary>
    /// Set true only at the very end of CheckClient. Until then StartGame keeps launching
    /// connection attempts, and ConnectToServer reruns CheckClient on every attempt.
    /// </summary>
    bool isInit;
    /// <summary>
    /// True for the whole run of a ConnectToServer coroutine, and cleared on each of its exits.
    /// AutoConnect checks it so that a second connection coroutine is not started alongside a
    /// running one.
    /// </summary>
    bool isConnecting;
    /// <summary>
    /// Seconds since the last touch particle was emitted. It starts at 1.0, above the 0.03
    /// threshold in Update, so the first touched frame emits at once.
    /// </summary>
    float delta = 1.0f;
    /// <summary>
    /// Set after a token has been used and the battle resent, and cleared when a Battle state
    /// arrives. If error 129 then comes back, only the message is shown instead of using a token
    /// again.
    /// </summary>
    bool hasUseToken;

    /// <summary>
    /// The order of steps matters: language and parameters load before anything shows text, and
    /// events are registered before a connection can raise them. Client.server and Client.port must
    /// be set before StartGame, which the SDK calls back after its own init when one is present.
    /// </summary>
    void Start() {
        // 屏蔽系统界面
        SystemMask(true);
        // 设置不删除
        DontDestroyOnLoad(transform.parent);
        // 清理字符
        statusBar.message.font.ClearExpandChar(true);
        // 加载配置
        GameData.LoadAppParams();
        // 加载语言
        GameData.LoadLanguage();
        // 注册事件
        RegisterEvent();
        // 容差不够，填补空隙
        if (UIRoot.useFilled != 0) {
            cam.gameObject.AddComponent<DrawFilled>();
        }
        // 播放背景音乐
        musicPlayer.ChangeMusic(MusicType.Background);
        // 是否开启音效
        musicPlayer.HasMusic = Access.music;

        // 设置服务器
        Client.server = GameData.ServerAddress;
        Client.port = GameData.ServerPort;
        if (SDKComponent.HasSDK) {
            SDKComponent.Init(StartGame);
        }
        else {
            StartGame();
        }
    }

    /// <summary>
    /// Registers the fixed message types and the listeners of the status bar, system box and
    /// tooltip, then routes LoadScene messages with a scene name to LoadScene.
    /// </summary>
    void RegisterEvent() {
        Messenger.AddFixedMessage(MessageType.LoadScene | MessageType.SystemMask | MessageType.AppStatusBarEnter | MessageType.AppStatusBarExit | MessageType.SystemBoxEnter | MessageType.SystemBoxExit | MessageType.Help | MessageType.TipTool);
        statusBar.RegisterEvent();
        sysMsg.RegisterEvent();
        toolTip.RegisterEvent();

        // 场景事件初始化
        Messenger.AddListener<string>(MessageType.LoadScene, LoadScene);
    }

    /// <summary>
    /// Once isInit is true, this returns without doing anything. The SDK callback or a repeated
    /// call therefore cannot restart the resource check after it has finished.
    /// </summary>
    public void StartGame() {
        // 游戏已经启动
        if (isInit) {
            return;
        }

        StartCoroutine(ConnectToServer(false));
    }

    /// <summary>
    /// Callback of the Choose box shown on download or write errors. Accepting restarts
    /// ConnectToServer(false); because isInit is still false, the whole CheckClient pass runs
    /// again. Declining quits the app.
    /// </summary>
    void DownloadError(bool flag) {
        if (flag) {
            StartCoroutine(ConnectToServer(false));
        }
        else {
            Application.Quit();
        }
    }

    /// <summary>
    /// Connects in up to three attempts of ten seconds each. Access.optionFlag reads as pending at
    /// 0, success above 0 and failure below 0. With isReconnect it also replays the login;
    /// otherwise it makes sure the login scene is loaded. Every exit clears isConnecting.
    /// </summary>
    IEnumerator ConnectToServer(bool isReconnect) {
        isConnecting = true;
        // 防止重连中
        if (!isInit) {
            // 检查游戏版本
            yield return StartCoroutine(CheckClient());
        }
        // 版本校检未通过
        if (!isInit) {
            isConnecting = false;
            yield break;
        }

        statusBar.Enter("正在连接服务器...", AppStatusBar.Method.AlwaysWait, isReconnect, false);
        float timeout = 0;
        int i = 0;
        // Attempts 0 and 1 retry silently on either a timeout or a failure. Only the third attempt
        // (i == 2, where i > 1) shows a dialog, whose ConnectError callback retries or quits.
        while (i < 3) {
            timeout = 0;
            Access.optionFlag = 0;
            Client.Connect();
            // Polls every 0.1 seconds and adds 0.1 to timeout each time, so the 10-second limit is
            // passed after about 100 polls; a flag still at 0 then counts as a timeout.
            while (Access.optionFlag == 0) {
                yield return new WaitForSeconds(0.1f);
                timeout += 0.1f;
                // 10秒钟超时
                if (timeout > 10f) {
                    break;
                }
            }
            // 连接服务器成功，不需要重连
            if (Access.optionFlag > 0) {
                break;
            }
            else if (i > 1) {
                // 连接服务器超时
                if (Access.optionFlag == 0) {
                    sysMsg.Show("连接服务器超时，是否重新连接？若此错误发生多次，请检查您的网络环境。", SystemBoxStyle.Choose, ConnectError);
                    isConnecting = false;
                    yield break;
                }
                // 无法连接服务器
                else if (Access.optionFlag < 0) {
                    sysMsg.Show("无法连接服务器，请重新连接!若此错误发生多次，请检查您的网络环境。", SystemBoxStyle.Choose, ConnectError);
                    isConnecting = false;
                    yield break;
                }
            }
            i++;
        }

        // 连接服务器成功
        if (Access.optionFlag > 0) {
            // 启动心跳包检测时间
            Client.StartTimeOut();
            // 自动重连
            if (isReconnect) {
                // Resetting optionFlag before ReLogin lets the loop below tell the login reply
                // apart from the connect result. Here timeout is added before each wait, which
                // gives about 30 seconds.
                timeout = 0;
                Access.optionFlag = 0;
                Client.ReLogin();
                while (Access.optionFlag == 0) {
                    timeout += 0.1f;
                    // 30秒钟超时
                    if (timeout > 30f) {
                        sysMsg.Show("连接服务器超时，请重新连接！若此错误发生多次，请检查您的网络环境。", SystemBoxStyle.Choose, ConnectError);
                        isConnecting = false;
                        yield break;
                    }
                    yield return new WaitForSeconds(0.1f);
                }
                // 自动登录失败
                if (Access.optionFlag < 0) {
                    // A failed relogin clears isLogin, so the next AutoConnect connects without
                    // relogging. The Confirm box then hands off to LoginError, which sends the
                    // user to a login path.
                    Access.isLogin = false;
                    // 本地合法性检测
                    sysMsg.Show(Access.error.content, SystemBoxStyle.Confirm, LoginError);
                }
                else {
                    Client.GetColdTime();
                }
            }
            // 游戏首次登录
            else {
                // On a first connection the login scene is loaded unless it is already current.
                // That return happens before statusBar.Exit, and Loading shows its own status
                // text.
                if (Application.loadedLevelName != "login") {
                    isConnecting = false;
                    LoadScene("login");
                    yield break;
                }
            }
            statusBar.Exit();
        }
        else {
            sysMsg.Show("无法连接服务器，请重新连接!", SystemBoxStyle.Choose, ConnectError);
        }
        isConnecting = false;
    }

    /// <summary>
    /// Callback of the Choose boxes for connection failures: true reconnects through AutoConnect,
    /// false quits.
    /// </summary>
    void ConnectError(bool flag) {
        if (flag) {
            AutoConnect();
        }
        else {
            Application.Quit();
        }
    }

    /// <summary>
    /// Closes the socket first, so each attempt starts from a fresh connection. A relogin is
    /// attempted only when the user is logged in and has a nonzero userSN and a non-empty key;
    /// otherwise it does a plain connect.
    /// </summary>
    void AutoConnect() {
        if (!isConnecting) {
            // 关闭连接
            Client.Close();
            if (Access.isLogin && Access.user.userSN != 0 && !string.IsNullOrEmpty(Access.user.key)) {
                StartCoroutine(ConnectToServer(true));
            }
            else {
                StartCoroutine(ConnectToServer(false));
            }
        }
    }

    /// <summary>
    /// Resource sync that must finish before the socket is used. It reads the server's
    /// UpdateFile.xml; offers an APK update per channel; removes broken local files; downloads
    /// changed XML files, tracking their versions in ver.xml; then syncs pictures listed in a
    /// downloaded file.xml. isInit is set only when every step succeeds.
    /// </summary>
    IEnumerator CheckClient() {
        yield return new WaitForSeconds(0.1f);
        string serverUrl = "http://" + GameData.ServerAddress + "/" + GameData.ResName + "/";
        // 通过SDK获取版本号
        if (!SDKComponent.HasVersion) {
            // 正在检查游戏版本
            statusBar.Enter("正在检查游戏版本...", AppStatusBar.Method.AlwaysWait);
        }
        // 文档加载
        XmlDocument newVer = new XmlDocument();
        print(serverUrl);
        try {
            // XmlDocument.Load accepts a URL, so this fetches the server's update list
            // synchronously. Any failure shows a retry-or-quit box and ends the check.
            newVer.Load(serverUrl + "UpdateFile.xml");
        }
        catch {
            sysMsg.Show("亲，请检查网络环境，保持网络畅通，试试重新检查？", SystemBoxStyle.Choose, DownloadError);
            yield break;
        }

        // 通过SDK获取版本
        if (!SDKComponent.HasVersion) {
            // 获取渠道对应xml
            XmlNode xn = newVer.FirstChild.SelectSingleNode(string.Format("android[@c='{0}']", SDKComponent.CurChannel));
            // 没找到就设置成创建
            if (xn == null) {
                xn = newVer.FirstChild.SelectSingleNode("android[@c='C0']");
            }

            // 通过SDK获取版本
            XmlAttributeCollection xac = xn.Attributes;
            string ver = xac["v"].Value;
            string url = serverUrl + "dl/" + xac["n"].Value;
            string must = xac["m"].Value;
            // 比较版本号
            if (NeedUpdate(ver, "3.5.6.1")) {
                int option = 0;
                string content = must == "0" ? "客户端有新版本，是否更新？" : "客户端有新版本，必须更新才能继续游戏！";
                this.sysMsg.Show(content, SystemBoxStyle.Choose, delegate(bool flag) { option = flag ? 1 : -1; });
                while (option == 0) {
                    yield return new WaitForSeconds(0.1f);
                }
                // 同意选择更新
                if (option > 0) {
                    if (!string.IsNullOrEmpty(url)) {
                        OnUpdateClient(url);
                    }
                    statusBar.Exit();
                    yield break;
                }
                // 拒绝选择更新
                else if (must == "1") {
                    // 关闭应用程序
                    Application.Quit();
                    yield break;
                }
            }
        }

        statusBar.Enter("正在校检游戏资源...", AppStatusBar.Method.AlwaysWait);

        // 检测xml文件目录
        if (Directory.Exists(GameData.XmlPath)) {
            string[] xmls = Directory.GetFiles(GameData.XmlPath);
            if (xmls != null) {
                XmlDocument check = new XmlDocument();
                foreach (string file in xmls) {
                    FileInfo info = new FileInfo(file);
                    // 删除空文件
                    if (info.Length == 0) {
                        File.Delete(file);
                    }
                    else {
                        try {
                            check.Load(file);
                        }
                        catch { // 删除错误文件
                            File.Delete(file);
                        }
                    }
                }
                check = null;
            }
        }

        // 检测nsg文件目录
        if (Directory.Exists(GameData.PicPath)) {
            string[] pics = Directory.GetFiles(GameData.PicPath);
            if (pics != null) {
                foreach (string file in pics) {
                    FileInfo info = new FileInfo(file);
                    // 删除空文件
                    if (info.Length == 0) {
                        File.Delete(file);
                    }
                }
            }
        }

        // 读取本地xml文件
        XmlDocument oldVer = new XmlDocument();
        // ver.xml is the local record of downloaded versions. A missing, unreadable or rootless
        // file is replaced by an empty data root, so every resource then looks new and is
        // downloaded.
        try {
            oldVer.Load("file://" + GameData.XmlPath + "ver.xml");
            if (oldVer.FirstChild == null) {
                throw new System.Exception();
            }
        }
        catch {
            oldVer.LoadXml("<data></data>");
        }
        XmlNode oldDataNode = oldVer.FirstChild;

        // 校检更新xml文件
        XmlNodeList verList = newVer.GetElementsByTagName("xml");
        int totalXmlCount = verList.Count;


        // The anno entry is chosen per channel with the same C0 fallback as the version node. It
        // is always stored locally as anno.xml, whatever its server name is.
        XmlNode anno = newVer.FirstChild.SelectSingleNode(string.Format("anno[@c='{0}']", SDKComponent.CurChannel));
        if (anno == null) {
            anno = newVer.FirstChild.SelectSingleNode("anno[@c='C0']");
        }
        string anno_name = anno.Attributes["n"].Value + ".xml";
        string anno_ver = anno.Attributes["v"].Value;
        XmlNode oAnno = oldDataNode.SelectSingleNode("anno");
        // The file is downloaded again if it is missing locally, has no recorded version, or its
        // recorded v differs from the server's. Only after a successful write is the version
        // recorded and ver.xml saved.
        if (!File.Exists(GameData.XmlPath + "anno.xml") || oAnno == null || oAnno.Attributes["v"].Value != anno_ver) {
            WWW www = new WWW(serverUrl + "NewRes/xml/" + anno_name);
            yield return www;
            if (!string.IsNullOrEmpty(www.error)) {
                sysMsg.Show("下载资源发生错误！是否重新下载？若此错误发生多次，请检查您的网络环境。", SystemBoxStyle.Choose, DownloadError);
                yield break;
            }
            // 写文件
            if (!FileHelper.WriteFile(GameData.XmlPath + "anno.xml", www.bytes)) {
                sysMsg.Show("写入资源发生错误！请检查您手机的存储空间是否充足，或是否允许写入。", SystemBoxStyle.Choose, DownloadError);
                yield break;
            }
            // 保存版本
            if (oAnno == null) {
                oldDataNode.AppendChild(oldVer.ImportNode(anno, true));
            }
            else {
                oAnno.Attributes["v"].Value = anno_ver;
            }
            oldVer.Save(GameData.XmlPath + "ver.xml");
        }

        // 读取资源列表
        for (int i = 0; i < totalXmlCount; ++i) {
            XmlNode node = verList[i];
            string name = node.Attributes["n"].Value + ".xml";
            string folder = (name == "file.xml") ? GameData.TempPath : GameData.XmlPath;
            if (!IsInFolder(folder, name)) {
                continue;
            }
            string path = folder + name;
            string ver = node.Attributes["v"].Value;

            XmlNode oNode = oldDataNode.SelectSingleNode(string.Format("xml[@n='{0}']", node.Attributes["n"].Value));

            // A download happens when the file is missing, unrecorded or at a different version.
            // ver.xml is saved right after the request, before this entry's version changes. If
            // the download or write then fails, the versions of files finished earlier stay
            // recorded.
            if (!File.Exists(path) || oNode == null || oNode.Attributes["v"].Value != ver) {
                WWW www = new WWW(serverUrl + "NewRes/xml/" + name);
                yield return www;
                oldVer.Save(GameData.XmlPath + "ver.xml");
                if (!string.IsNullOrEmpty(www.error)) {
                    sysMsg.Show("下载资源发生错误！是否重新下载？若此错误发生多次，请检查您的网络环境。", SystemBoxStyle.Choose, DownloadError);
                    yield break;
                }
                // 写文件
                if (!FileHelper.WriteFile(path, www.bytes)) {
                    sysMsg.Show("写入资源发生错误！请检查您手机的存储空间是否充足，或是否允许写入。", SystemBoxStyle.Choose, DownloadError);
                    yield break;
                }
                // 保存版本
                if (oNode == null) {
                    oldDataNode.AppendChild(oldVer.ImportNode(node, true));
                }
                else {
                    oNode.Attributes["v"].Value = ver;
                }

            }
            // Integer progress: with totalXmlCount = 8 and i = 2, this gives 3 * 100 / 8 = 37,
            // shown as 37%. The loop only runs when the count is above zero, so the division is
            // never by zero.
            statusBar.Enter("正在校检游戏资源[" + ((i + 1) * 100 / totalXmlCount).ToString("f0") + "%]...", AppStatusBar.Method.WaitShow, true);
        }
        oldVer.Save(GameData.XmlPath + "ver.xml");
        yield return new WaitForSeconds(0.5f);
        // 检测是否需要更新图片
        bool needFile = false;
        // The picture pass runs only if file.xml was written to TempPath above. newVer is reused
        // to hold that list.
        try {
            newVer.Load("file://" + GameData.TempPath + "file.xml");
            needFile = true;
        }
        catch {
            needFile = false;
        }

        // The local file.xml in XmlPath records the picture versions already accepted. It is
        // loaded with the same empty-root fallback as ver.xml.
        if (needFile) {
            // 读取本地图片列表
            try {
                oldVer.Load("file://" + GameData.XmlPath + "file.xml");
                if (oldVer.FirstChild == null) {
                    throw new System.Exception();
                }
            }
            catch {
                oldVer.LoadXml("<data></data>");
            }
            oldDataNode = oldVer.FirstChild;

            // 准备下载或是否需要下载
            float totalSize = 0;
            // 图片
            XmlNodeList picList = newVer.GetElementsByTagName("p");
            // First pass: for each in-folder picture whose version changed or which is unrecorded,
            // it deletes the local copy and records the new version. It then sums the s sizes of
            // every picture still missing on disk.
            foreach (XmlNode node in picList) {
                XmlAttributeCollection xac = node.Attributes;
                string name = xac["n"].Value;
                if (!IsInFolder(GameData.PicPath, name)) {
                    continue;
                }
                // Sizes are read as kilobytes, matching the KB/MB formatting below. A non-numeric
                // s attribute makes float.Parse throw.
                float size = float.Parse(xac["s"].Value);
                string picVer = xac["v"].Value;

                XmlNode oNode = oldDataNode.SelectSingleNode(string.Format("p[@n='{0}']", name));
                if (oNode != null) {
                    XmlAttribute xa = oNode.Attributes["v"];
                    // 需要更新
                    if (xa.Value != picVer) {
                        // 删除旧文件
                        if (File.Exists(GameData.PicPath + name)) {
                            File.Delete(GameData.PicPath + name);
                        }
                        xa.Value = picVer;
                    }
                }
                else {
                    // 删除旧文件
                    if (File.Exists(GameData.PicPath + name)) {
                        File.Delete(GameData.PicPath + name);
                    }
                    oldDataNode.AppendChild(oldVer.ImportNode(node, true));
                }
                // 累加总大小
                if (!File.Exists(GameData.PicPath + name)) {
                    totalSize += size;
                }
            }

            // 写入xml文件
            oldVer.Save(GameData.XmlPath + "file.xml");

            // totalSize is in KB: 300 is shown as "300KB", and 1536 as 1536 / 1024 = "1.50MB".
            // Above 512 KB the user must agree; declining quits the app, so the wait loop only
            // ever ends with sure set to true.
            if (totalSize > 0) {
                // 确认下载
                bool sure = true;
                string format = (totalSize < 1024) ? ((int)totalSize) + "KB" : (totalSize / 1024.0f).ToString("f2") + "MB";
                if (totalSize > 512) {
                    sure = false;
                    sysMsg.Show("需要更新" + format + "游戏资源，是否同意更新？", SystemBoxStyle.Choose, delegate(bool flag) {
                        if (flag) {
                            sure = true;
                        }
                        else {
                            Application.Quit();
                        }
                    });
                    while (!sure) {
                        yield return new WaitForSeconds(0.1f);
                    }
                }
                float curSize = 0;
                // 下载图片
                foreach (XmlNode node in picList) {
                    XmlAttributeCollection xac = node.Attributes;
                    string name = xac["n"].Value;
                    if (!IsInFolder(GameData.PicPath, name)) {
                        continue;
                    }
                    float size = float.Parse(xac["s"].Value);
                    if (!File.Exists(GameData.PicPath + name)) {
                        WWW www = new WWW(serverUrl + "NewRes/pic/" + name);
                        yield return www;
                        if (!string.IsNullOrEmpty(www.error)) {
                            sysMsg.Show("下载资源发生错误，请重新连接！若此错误发生多次，请检查您的网络环境。", SystemBoxStyle.Choose, DownloadError);
                            yield break;
                        }
                        // 写文件
                        if (!FileHelper.WriteFile(GameData.PicPath + name, www.bytes)) {
                            sysMsg.Show("写入资源发生错误！请检查您手机的存储空间是否充足，或是否允许写入。", SystemBoxStyle.Choose, DownloadError);
                            yield break;
                        }
                    }

                    curSize += size;
                    string currentS = (curSize < 1024) ? ((int)curSize) + "KB" : (curSize / 1024.0f).ToString("f2") + "MB";
                    statusBar.Enter("正在更新游戏资源[" + currentS + "/" + format + "]...", AppStatusBar.Method.WaitShow, true);
                }
            }


            // The temporary list is removed once the picture pass ends. Any failure before this
            // point leaves it in place for the next check.
            if (File.Exists(GameData.TempPath + "file.xml")) {
                File.Delete(GameData.TempPath + "file.xml");
            }
        }

        // 装载数据
        GameData.LoadXmlData();

        isInit = true;
    }

    /// <summary>
    /// Resolves the folder (the current directory when it is empty) to an absolute root ending in a
    /// separator. It then requires folder + name to resolve strictly inside that root. For example,
    /// with the folder /data/pic/, "a.png" passes, while "../x.png" resolves to /data/x.png and
    /// fails. Empty names and any exception from path resolution return false.
    /// </summary>
    private static bool IsInFolder(string folder, string name) {
        if (string.IsNullOrEmpty(name)) {
            return false;
        }
        try {
            string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString())) {
                root += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(folder + name);
            return full.StartsWith(root, StringComparison.Ordinal) && full.Length > root.Length;
        }
        catch {
            return false;
        }
    }

    bool NeedUpdate(string serverVer, string clientVer) {
        int[] sInfo = ByteConvert.ConvertArrType<int>(serverVer.Split('.'));
        int[] cInfo = ByteConvert.ConvertArrType<int>(clientVer.Split('.'));
        int count = sInfo.Length;
        if (cInfo.Length != count) {
            Array.Resize<int>(ref cInfo, count);
        }

        for (int i = 0; i < count; ++i) {
            if (cInfo[i] == sInfo[i]) {
                continue;
            }
            if (cInfo[i] < sInfo[i]) {
                // 现在的版本低于新版本，需要更新
                return true;
            }
            if (cInfo[i] > sInfo[i]) {
                // 现在的版本高于新版本，不需要更新
               return false;
            }
        }
        // 版本相同，不需要更新
        return false;
    }

    /// <summary>
    /// Creates the DownloadCom prefab under this object and downloads the package into the apk
    /// folder of the temporary cache. The Substring keeps the final "/", so ".../dl/a.apk" gives
    /// "/a.apk".
    /// </summary>
    void OnUpdateClient(string url)
    {
        GameObject go = NGUITools.AddChild(gameObject, Resources.Load("Prefab/DownloadCom") as GameObject, string.Empty);
        go.name = "DownloadCom";
        DownloadCom com = go.GetComponent<DownloadCom>();
        string name = url.Substring(url.LastIndexOf("/"));
        com.Download(url, Application.temporaryCachePath + "/apk/" + name);
    }

    /// <summary>
    /// Runs every frame. It moves the touch effect, handles the Escape and Menu keys, then takes at
    /// most one queued server state and dispatches it.
    /// </summary>
    void Update() {

        if (Input.touchCount > 0) {
            Touch touch = Input.GetTouch(0);
            Vector3 pos = touch.position;
            // Converts screen pixels to UI coordinates relative to the screen center. For example,
            // with an 800-pixel width, zoomRatio 2 and a touch at x = 600, the result is (600 -
            // 400) / 2 = 100. z = -10 keeps the effect in front.
            pos.x = (pos.x - Screen.width * 0.5f) / UIRoot.zoomRatio;
            pos.y = (pos.y - Screen.height * 0.5f) / UIRoot.zoomRatio;
            pos.z = -10;
            pressTrans.localPosition = pos;
            if (touch.phase == TouchPhase.Began) {
                pressEffect.Emit(1);
            }
            // While a touch is held, a particle is emitted about every 0.03 seconds. A new touch
            // also emits one at once on its Began phase.
            if (delta > 0.03f) {
                pressEffect.Emit(1);
                delta = 0;
            }
            else {
                delta += Time.deltaTime;
            }
        }

        // Escape is ignored while a system box or the status bar is showing. In the system, login
        // and aisle scenes it asks to quit; elsewhere it is broadcast as ReturnKey, but only when
        // something listens for it.
        if (Input.GetKeyDown(KeyCode.Escape) && !NeedMask) {
            switch (Application.loadedLevelName) {
                case "system":
                case "login":
                case "aisle": {
                    sysMsg.Show("是否退出游戏？", SystemBoxStyle.Choose, delegate(bool b) {
                        if (b) {
                            // 关闭应用程序
                            Application.Quit();
                        }
                    });
                }
                break;

                default: {
                    if (Messenger.ContainsMessage(MessageType.ReturnKey)) {
                        Messenger.Broadcast(MessageType.ReturnKey);
                    }
                }
                break;
            }
        }
        else if (Input.GetKeyDown(KeyCode.Menu) && !SystemMessage.IsShow) {
            sysMsg.Show("是否退出游戏？", SystemBoxStyle.Choose, delegate(bool b) { if (b) { Application.Quit(); } });
        }

        // 检测服务器发来的消息
        if (Client.gameStates.Count < 1) {
            return;
        }

        GameState state = Client.gameStates.Dequeue();
        // 处理消息
        switch (state) {
            // 登录游戏
            case GameState.Login: {
                OnLoginSuccess();
            }
            break;

            // After a login on the server, the SDK statistics are updated if supported, and
            // GetExtendInfo loads user info and card groups before a scene is chosen.
            case GameState.LoginServer: {
                if (SDKComponent.HasDataStatistics) {
                    SDKComponent.UpdateGameToSDK();
                }
                StartCoroutine(GetExtendInfo());
            }
            break;

            case GameState.UserInfoUpdate: {
                if (Messenger.ContainsMessage(MessageType.UpadteUserInfo)) {
                    Messenger.Broadcast(MessageType.UpadteUserInfo);
                }
            }
            break;

            // 充值成功消息
            case GameState.Recharge: {
                if (Messenger.ContainsMessage(MessageType.Recharge)) {
                    Messenger.Broadcast(MessageType.Recharge);
                }
                sysMsg.Show("充值成功！\n获得" + Access.mRechargeResult.glod + "金币。");
            }
            break;

            case GameState.SetGroup: {
                WinForm winForm = WinForm.GetWinForm(WinFormStyle.WinGroup);
                if (winForm != null && winForm is WinGroup) {
                    (winForm as WinGroup).SaveSuccess();
                }
            }
            break;

            // A fresh battle result clears hasUseToken, so a later 129 error may use a token
            // again.
            case GameState.Battle: {
                hasUseToken = false;
                Messenger.Broadcast(MessageType.Battle);
            }
            break;

            case GameState.ServerMessage: {
                serMsg.Enter();
            }
            break;

            case GameState.ChatMessage: {
                if (Messenger.ContainsMessage(MessageType.ChatMessage)) {
                    Messenger.Broadcast(MessageType.ChatMessage);
                }
            }
            break;

            case GameState.Error: {
                statusBar.Exit();
                OnError();
            }
            break;
        }
    }

    /// <summary>
    /// Requests user info and waits for the UpadteUserInfo broadcast, then requests the card group
    /// and waits on optionFlag. Each wait gives up after about 30 seconds and falls back to the
    /// login scene. The temporary listener is removed on both the timeout and the success path.
    /// </summary>
    IEnumerator GetExtendInfo() {
        statusBar.Enter("正在更新用户信息...");
        yield return new WaitForSeconds(0.5f);
        float timeout = 0;
        bool option = true;
        Callback updated = delegate { option = false; };
        Messenger.AddListener(MessageType.UpadteUserInfo, updated);
        Client.UpdateUserInfo();
        while (option) {
            timeout += 0.1f;
            if (timeout > 30) {
                Messenger.RemoveListener(MessageType.UpadteUserInfo, updated);
                if (Application.loadedLevelName != "login") {
                    LoadScene("login");
                }
                yield break;
            }
            yield return new WaitForSeconds(0.1f);
        }
        Messenger.RemoveListener(MessageType.UpadteUserInfo, updated);

        timeout = 0;
        Access.optionFlag = 0;
        Client.GetCardGroup();
        while (Access.optionFlag == 0) {
            timeout += 0.1f;
            if (timeout > 30) {
                if (Application.loadedLevelName != "login") {
                    LoadScene("login");
                }
                yield break;
            }
            yield return new WaitForSeconds(0.1f);
        }
        statusBar.Exit();
        if (Access.optionFlag < 0) {
            if (Application.loadedLevelName != "login") {
                LoadScene("login");
            }
            yield break;
        }
        else if (Access.optionFlag > 0) {
            // If any of the first four cardDB slots is 0, the "first" scene is loaded. Otherwise
            // the main hall is refreshed when it is already loaded, or the main scene is loaded.
            if (Access.group.cardDB[0] == 0 || Access.group.cardDB[1] == 0 || Access.group.cardDB[2] == 0 || Access.group.cardDB[3] == 0) {
                LoadScene("first");
            }
            else if (Application.loadedLevelName == "main") {
                (FindObjectOfType(typeof(MainHallManager)) as MainHallManager).ChangeNewUserInfo();
            }
            else {
                LoadScene("main");
            }
        }
    }

    /// <summary>
    /// The Login broadcast counts as handled only when a listener exists and Broadcast returns
    /// true; otherwise the login scene is loaded.
    /// </summary>
    void OnLoginSuccess() {
        statusBar.Exit();
        if (Messenger.ContainsMessage(MessageType.Login) && Messenger.Broadcast(MessageType.Login)) {
            // 处理事件
        }
        else {
            if (Application.loadedLevelName != "login") {
                LoadScene("login");
            }
        }
    }

    /// <summary>
    /// Dispatches on Access.error.errCode. Code 1 reconnects and 2 leads through LoginError. Codes
    /// 11, 12 and 129 offer actions in the main hall or on the battle token. Code 13 shows nothing
    /// here, because BattleUseToken handles it. Any other code shows the message.
    /// </summary>
    void OnError() {
        switch (Access.error.errCode) {
            // 重连
            case 1: {
                AutoConnect();
            }
            break;

            // 合法性错误
            case 2: {
                sysMsg.Show(Access.error.content, SystemBoxStyle.Confirm, LoginError);
            }
            break;

            case 11: {
                sysMsg.Show(Access.error.content, "清除冷却|取消", delegate(string input) {
                    if (input == "清除冷却") {
                        MainHallManager mainHall = FindObjectOfType(typeof(MainHallManager)) as MainHallManager;
                        if (mainHall != null && mainHall.CurWinForm != null) {
                            // Unity's SendMessage does not reach inactive objects, so for a hidden
                            // form ClickColdTime is called through reflection, public or not. Any
                            // failure there is ignored.
                            if (mainHall.CurWinForm.gameObject.active) {
                                mainHall.CurWinForm.SendMessage("ClickColdTime");
                            }
                            else {
                                try {
                                    mainHall.CurWinForm.GetType().GetMethod("ClickColdTime", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(mainHall.CurWinForm, null);
                                }
                                catch {
                                    // do nothing
                                }
                            }
                        }
                    }
                });
            }
            break;

            case 12: {
                sysMsg.Show(Access.error.content, "充值|取消", delegate(string input) {
                    if (input == "充值") {
                        MainHallManager mainHall = FindObjectOfType(typeof(MainHallManager)) as MainHallManager;
                        if (mainHall != null) {
                            mainHall.SendMessage("OnRecharge");
                        }
                    }
                });
            }
            break;

            case 129: {
                // If a token was already used for this battle, another 129 only shows the message,
                // so no second token is used. Otherwise, with autoUseToken set, it uses one at
                // once; otherwise it asks, and a checked option (select not empty) turns on
                // autoUseToken.
                if (hasUseToken) { // 再次战斗还是没有战令
                    sysMsg.Show(Access.error.content, SystemBoxStyle.Confirm);
                }
                else if (Access.autoUseToken) {
                    StartCoroutine("BattleUseToken");
                }
                else {
                    sysMsg.Show(Access.error.content, "使用神魔令|取消,战令不足时自动使用神魔令", delegate(string input, string[] select) {
                        if (input == "使用神魔令") {
                            if (select.Length > 0) {
                                Access.autoUseToken = true;
                            }
                            StartCoroutine("BattleUseToken");
                        }
                    });
                }
            }
            break;

            case 13: {// 神魔令不足
            }
            break;

            default: {
                sysMsg.Show(Access.error.content, SystemBoxStyle.Confirm);
            }
            break;
        }

    }

    /// <summary>
    /// Uses item 11 and waits for the result. On success it adds usePropsResult.value to the token
    /// count, resends the battle and sets hasUseToken. On error 13 it buys one with gold and runs
    /// itself again, either automatically (autoBuyToken) or through the main hall's buy dialog
    /// after asking.
    /// </summary>
    IEnumerator BattleUseToken() {
        statusBar.Enter("请稍等...");
        float timeout = 0;
        Access.optionFlag = 0;
        Client.UseProp(11);
        // 等待使用道具的结果
        while (Access.optionFlag == 0) {
            timeout += 0.1f;
            if (timeout > 30) {
                // On a timeout it returns here without calling statusBar.Exit.
                yield break;
            }
            yield return new WaitForSeconds(0.1f);
        }
        // 上面都会发送错误信息给玩家

        if (Access.optionFlag > 0) {
            Access.user.token += Access.usePropsResult.value; // 设定神魔令
            Client.ReBattle();
            hasUseToken = true;
            yield break;
        }
        else if (Access.error.errCode == 13) { // 神魔令不足
            if (Access.autoBuyToken) {
                timeout = 0;
                Access.optionFlag = 0;
                Client.BuyGoods(11, 1, "gold");
                while (Access.optionFlag == 0) {
                    timeout += 0.1f;
                    if (timeout > 30) {
                        yield break;
                    }
                    yield return new WaitForSeconds(0.1f);
                }
                if (Access.optionFlag > 0) {
                    StartCoroutine("BattleUseToken");
                }
            }
            else {
                sysMsg.Show(Access.error.content, "购买|取消,神魔令不足时自动购买", delegate(string input, string[] select) {
                    if (input == "购买") {
                        if (select.Length > 0) {
                            Access.autoBuyToken = true;
                        }
                        MainHallManager mainHall = FindObjectOfType(typeof(MainHallManager)) as MainHallManager;
                        if (mainHall != null) {
                            mainHall.BuyOption.Init(11, "gold", delegate(bool success, string type, int sn) {
                                if (success) {
                                    StartCoroutine("BattleUseToken");
                                }
                            });
                        }
                    }
                });
            }
        }
        statusBar.Exit();
    }

    /// <summary>
    /// Always clears the stored password. A logged-in user on the main scene is left there;
    /// otherwise it uses the SDK login if there is one, or else the login scene, or shows the login
    /// panel when that scene is already loaded.
    /// </summary>
    void LoginError(bool flag) {
        Access.password = string.Empty;
        if (Access.isLogin && Access.user.userSN != 0 && Application.loadedLevelName == "main") {
            // 自动登录
        }
        else {
            if (SDKComponent.HasLogin) {
                SDKComponent.Login(0, false);
            }
            else {
                if (Application.loadedLevelName != "login") {
                    LoadScene("login");
                }
                else {
                    (FindObjectOfType(typeof(LoginManager)) as LoginManager).ShowLogin(true);
                }
            }
        }
    }

    /// <summary>
    /// Showing activates the mask and plays its alpha tween forward. Hiding only plays the tween
    /// back and does not deactivate the object here.
    /// </summary>
    void SystemMask(bool flag) {
        if (flag) {
            mask.SetActive(true);
            mask.GetComponent<TweenAlpha>().Play(true);
        }
        else {
            mask.GetComponent<TweenAlpha>().Play(false);
        }
    }

    /// <summary>
    /// A request for the scene that is already loaded is dropped, so repeated LoadScene messages do
    /// not reload it.
    /// </summary>
    void LoadScene(string name) {
        if (Application.loadedLevelName == name) {
            return;
        }
        StartCoroutine(Loading(name));
    }

    /// <summary>
    /// Goes through the "loading" scene first, then the target. Each async load is confirmed by
    /// polling loadedLevelName every 0.2 seconds. The mask and tip cover the switch and are removed
    /// only after the target scene is current.
    /// </summary>
    IEnumerator Loading(string name) {
        SystemMask(true);
        statusBar.Enter("场景加载中...", AppStatusBar.Method.Normal);
        // 显示TIP
        toolTip.ShowGameTip(true);
        yield return new WaitForSeconds(0.15f);
        Application.LoadLevelAsync("loading");
        while (Application.loadedLevelName != "loading") {
            yield return new WaitForSeconds(0.2f);
        }

        yield return new WaitForSeconds(0.3f);
        Application.LoadLevelAsync(name);
        while (Application.loadedLevelName != name) {
            yield return new WaitForSeconds(0.2f);
        }
        // 关闭游戏小提示
        toolTip.ShowGameTip(false);
        SystemMask(false);
        serMsg.Enter();
    }

    /// <summary>
    /// Closes the socket and saves app parameters and user data, in that order, when the app quits.
    /// </summary>
    void OnApplicationQuit() {
        // 关闭连接
        Client.Close();
        // 保存游戏数据
        GameData.SaveAppParams();
        // 保存玩家信息
        GameData.SaveUserData();
    }

    /// <summary>
    /// True while a system box or the status bar is showing; Update then ignores Escape.
    /// </summary>
    public static bool NeedMask {
        get {
            return SystemMessage.IsShow || AppStatusBar.IsShow;
        }
    }
}
