/*
 * Runs a maze screen. It asks the server for the player's maze state, marks the six map entries as
 * passed, current or locked, and lays out the current map's route with obstacle sprites on a grid.
 * A dice tap requests a move from the server, animates the dice, then walks the figure square by
 * square along that map's route array, forward or back, before showing the landing square's result
 * or scheduling a battle. Each server wait polls Access.optionFlag: it is reset to 0 before the
 * request, and a positive value is read as success. The start flag and a pending ToBattle invoke
 * block new rolls and navigation while a move is running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 迷宫界面
/// </summary>
public class WinMaze : WinForm
{
    /// <summary>
    /// 每个障碍物的长度
    /// </summary>
    private const int length = 76;
    /// <summary>
    /// 所有障碍物用到的图集
    /// </summary>
    public UIAtlas atlas;
    /// <summary>
    /// 迷宫第一层
    /// </summary>
    private Vector3[] mMapOne = new Vector3[] {
        new Vector3(1,4,0), new Vector3(2,4,0), new Vector3(3,4,0), new Vector3(4,4,0), new Vector3(4,3,0),  new Vector3(4,2,0),  new Vector3(4,1,0),
        new Vector3(5,1,0), new Vector3(6,1,0), new Vector3(7,1,0), new Vector3(8,1,0), new Vector3(8,2,0),  new Vector3(8,3,0),  new Vector3(9,3,0),   new Vector3(10,3,0),
        new Vector3(10,2,0),new Vector3(10,1,0),}; 
    /// <summary>
    /// 迷宫第二层
    /// </summary>
    private Vector3[] mMapTwo = new Vector3[] {
        new Vector3(1,4,0), new Vector3(2,4,0), new Vector3(3,4,0), new Vector3(4,4,0), new Vector3(4,3,0),  new Vector3(4,2,0), new Vector3(5,2,0),
        new Vector3(6,2,0), new Vector3(6,3,0), new Vector3(6,4,0), new Vector3(7,4,0), new Vector3(8,4,0),  new Vector3(8,3,0),  new Vector3(8,2,0),
        new Vector3(8,1,0), new Vector3(7,1,0), new Vector3(7,0,0), new Vector3(8,0,0),new Vector3(9,0,0),}; 
    /// <summary>
    /// 迷宫第三层
    /// </summary>
    private Vector3[] mMapThree = new Vector3[] {
        new Vector3(1,4,0), new Vector3(2,4,0), new Vector3(3,4,0), new Vector3(4,4,0), new Vector3(4,3,0),  new Vector3(4,2,0), new Vector3(3,2,0),
        new Vector3(2,2,0), new Vector3(1,2,0), new Vector3(1,1,0), new Vector3(1,0,0), new Vector3(2,0,0),  new Vector3(3,0,0),  new Vector3(4,0,0),
        new Vector3(5,0,0), new Vector3(6,0,0), new Vector3(6,1,0), new Vector3(6,2,0), new Vector3(6,3,0), new Vector3(7,3,0),  new Vector3(8,3,0),
        new Vector3(8,4,0), new Vector3(9,4,0),new Vector3(10,4,0),new Vector3(10,3,0),new Vector3(10,2,0),new Vector3(9,2,0),  new Vector3 (8,2,0),
        new Vector3(8,1,0), new Vector3(8,0,0), new Vector3(9,0,0),}; 
    /// <summary>
    /// 迷宫第四层
    /// </summary>
    private Vector3[] mMapFour = new Vector3[] {
        new Vector3(1,4,0), new Vector3(2,4,0), new Vector3(2,3,0), new Vector3(2,2,0), new Vector3(2,1,0), new Vector3(2,0,0), new Vector3(3,0,0),
        new Vector3(4,0,0), new Vector3(5,0,0), new Vector3(5,1,0), new Vector3(5,2,0),  new Vector3(5,3,0),  new Vector3(5,4,0),  new Vector3(6,4,0),
        new Vector3(7,4,0), new Vector3(8,4,0), new Vector3(9,4,0), new Vector3(10,4,0), new Vector3(10,3,0), new Vector3(10,2,0), new Vector3(9,2,0),
        new Vector3(8,2,0), new Vector3(7,2,0), new Vector3(7,1,0), new Vector3(7,0,0), new Vector3(8,0,0), new Vector3(9,0,0), }; 
    /// <summary>
    ///迷宫第五层
    /// </summary>
    private Vector3[] mMapFive = new Vector3[] {
        new Vector3 (0,3,0), new Vector3(1,3,0), new Vector3 (2,3,0), new Vector3 (3,3,0), new Vector3 (3,2,0), new Vector3 (3,1,0), new Vector3(3,0,0), 
        new Vector3 (4,0,0), new Vector3(5,0,0), new Vector3(6,0,0), new Vector3(6,1,0), new Vector3(6,2,0), new Vector3(6,3,0), new Vector3(6,4,0), new Vector3(7,4,0), 
        new Vector3(8,4,0), new Vector3(9,4,0), new Vector3(9,3,0), new Vector3 (10,3,0), new Vector3(10,2,0), new Vector3 (10,1,0) }; 
    /// <summary>
    /// 迷宫第六层
    /// </summary>
    private Vector3[] mMapSix= new Vector3[] {
        new Vector3(1,4,0), new Vector3(2,4,0), new Vector3(2,3,0), new Vector3(2,2,0), new Vector3(1,2,0), new Vector3(0,2,0), new Vector3(0,1,0),
        new Vector3(0,0,0), new Vector3(1 ,0,0),new Vector3(2,0,0), new Vector3(3,0,0), new Vector3(3,1,0), new Vector3(4,1,0), new Vector3(5,1,0),
        new Vector3(6,1,0), new Vector3(6,0,0), new Vector3(7,0,0), new Vector3(8,0,0),  new Vector3(8,1,0), new Vector3(8,2,0), new Vector3(8,3,0),
        new Vector3(9,3,0), new Vector3(10,3,0), new Vector3(10,2,0), new Vector3 (10,1,0) }; 
    /// <summary>
    /// 起始位置
    /// </summary>
    private Vector3 mOriginPos = new Vector3(-380f, -152f, -1f);
    /// <summary>
    /// 小人起始位置
    /// </summary>
    private Vector3 mStartPos = new Vector3(-380f, 152f, -1f);
    /// <summary>
    /// 小人结尾位置
    /// </summary>
    private Vector3 mEndPos = new Vector3(380f, -152f, -1f);
    /// <summary>
    /// 当前地图编号
    /// </summary>
    private int mCurMapSN;
    /// <summary>
    /// 编号 = (index + 1) 
    /// </summary>
    private List<Vector3[]> mMaps;

    /// <summary>
    /// 地图底板
    /// </summary>
    public Material lockMat;
    /// <summary>
    /// 通关地图底板
    /// </summary>
    public Material passMat;
    /// <summary>
    /// 六个地图
    /// </summary>
    public GameObject[] maps;
    /// <summary>
    /// 地图状态
    /// </summary>
    private UITexture[] mapStatus;
    /// <summary>
    /// 列表
    /// </summary>
    public UIDraggablePanel panel;
    /// <summary>
    /// 帮助按钮
    /// </summary>
    public MouseEventForward btnHelp;
    /// <summary>
    /// 地图界面
    /// </summary>
    public GameObject map;
    /// <summary>
    /// 路线界面
    /// </summary>
    public GameObject detail;
    /// <summary>
    /// 骰子
    /// </summary>
    public GameObject dice;
    /// <summary>
    /// 地图背景
    /// </summary>
    public UITexture detailMap;
    /// <summary>
    /// 障碍物列表
    /// </summary>
    private List<GameObject> detailItems;
    /// <summary>
    /// 人物
    /// </summary>
    public GameObject user;
    /// <summary>
    /// 剩余迷宫次数
    /// </summary>
    public UILabel remainTimes;

    /// <summary>
    /// True from a dice tap until the walk ends or the request fails. PlayDice, Return and Home all
    /// refuse to act while it is set.
    /// </summary>
    private bool start;
    /// <summary>
    /// Move list parsed from the server's '|'-separated string. Positive entries advance that many
    /// squares and negative entries retreat. step[0] also picks the dice face sprite.
    /// </summary>
    private int[] step;

    /// <summary>
    /// Wires up the click handlers once. Each map button carries its array index as the click
    /// parameter, and ClickMap compares that index with the zero-based mCurMapSN.
    /// </summary>
    private void Awake()
    {
        for (int i = 0; i < maps.Length; i++)
        {
            maps[i].GetComponent<MouseEventForward>().SetClick(ClickMap, i);
        }
        dice.GetComponent<MouseEventForward>().SetClick(PlayDice);
        // When the detail panel's fade finishes, OnDetailTween deactivates whichever panel is now
        // hidden.
        detail.GetComponent<TweenAlpha>().onFinished = OnDetailTween;
        btnHelp.SetClick(Help);
    }

    /// <summary>
    /// Cancels any scheduled DestroySelf so a reopened screen is not torn down. It also clears the
    /// overlays and obstacles from the previous load before fetching fresh data.
    /// </summary>
    public override void Initialization(int value)
    {
        CancelInvoke("DestroySelf");
        Dispose();
        Manager.StartCoroutine(GetData());
    }

    protected override IEnumerator OnEnter()
    {
        // Waits briefly before registering this screen as the manager's current form.
        yield return new WaitForSeconds(0.1f);
        Manager.ChangeCurWinForm(this);
    }

    /// <summary>
    /// Destroys the status overlays and obstacle objects and nulls both collections, so the next
    /// ApplyMap and ApplyDetailMap rebuild them from scratch.
    /// </summary>
    public override void Dispose()
    {
        if (mapStatus != null)
        {
            foreach (var l in mapStatus)
            {
                if (l != null) Destroy(l.gameObject);
            }
            mapStatus = null;
        }

        if (detailItems != null)
        {
            foreach (var l in detailItems)
            {
                if (l != null) Destroy(l);
            }
            detailItems = null;
        }
    }

    /// <summary>
    /// 打开时获得底层地图
    /// </summary>
    /// <returns></returns>
    private IEnumerator GetData()
    {
        Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "努力加载中...");
        float timeout = 0f;
        // The flag must be zeroed before the request, because the loop below waits for it to
        // change.
        Access.optionFlag = 0;
        Client.GetMazeMap(0);
        while (Access.optionFlag == 0)
        {
            // Counts elapsed time in 0.1 s polls, so the wait gives up after about 300 polls (30
            // s).
            timeout += 0.1f;
            // The wait ends on timeout; only a screen that is not showing tears itself down.
            if (timeout >= 30f)
            {
                if (!Active) DestroySelf();
                yield break;
            }
            yield return new WaitForSeconds(0.1f);
        }
        if (Access.optionFlag > 0)
        {
            // Enters the screen only if it is not already showing and no battle is displayed.
            if (!Active && !Manager.battle.gameObject.active) Enter();
            // The server's mapSN is 1-based, while mCurMapSN matches the maps array index. For
            // example, mapSN 3 gives 2: maps 0 and 1 are passed, 2 is current, and 3 to 5 are
            // locked.
            mCurMapSN = Access.mMazeMap.mapSN - 1;
            remainTimes.text = "剩余次数:" + Access.mMazeMap.RemainCount;
            ApplyMap();
            ApplyDetailMap();
        }
        else
        {
            if (!Active) DestroySelf();
        }
        Messenger.Broadcast(MessageType.AppStatusBarExit);
    }

    private void ApplyMap()
    {
        if (mapStatus == null)
        {
            mapStatus = new UITexture[maps.Length];
        }
        
        for (int i = 0; i < maps.Length; i++)
        {
            if (i < mCurMapSN)
            {
                // Maps before the current one get the pass material as a bar across their lower
                // part.
                if (mapStatus[i] == null) mapStatus[i] = NGUITools.AddWidget<UITexture>(maps[i], "status");
                mapStatus[i].material = passMat;
                mapStatus[i].cachedTransform.localPosition = new Vector3(0, -70.5f, 0);
                mapStatus[i].cachedTransform.localScale = new Vector3(546, 81, 1);
            }
            else if (i > mCurMapSN)
            {
                // Maps after the current one get the lock material over their left side.
                if (mapStatus[i] == null) mapStatus[i] = NGUITools.AddWidget<UITexture>(maps[i], "status");
                mapStatus[i].material = lockMat;
                mapStatus[i].cachedTransform.localPosition = new Vector3(-149, 0, 0);
                mapStatus[i].cachedTransform.localScale = new Vector3(138, 281, 1);
            }
            else
            {
                // The current map shows no overlay, so any overlay left from an earlier load is
                // destroyed.
                if (mapStatus[i] != null) Destroy(mapStatus[i].gameObject);
            }
        }
        // Scrolls the list to the current map and highlights it against its neighbours.
        panel.ConstraintChild(mCurMapSN, true);
        OnAlignmentChildChange(mCurMapSN);
    }

    /// <summary>
    /// 应用地图
    /// </summary>
    private void ApplyDetailMap()
    {
        // The route arrays are listed once, in order, so mapSN N uses mMaps[N - 1].
        if (mMaps == null) 
        {
            mMaps = new List<Vector3[]>();
            mMaps.Add(mMapOne);
            mMaps.Add(mMapTwo);
            mMaps.Add(mMapThree);
            mMaps.Add(mMapFour);
            mMaps.Add(mMapFive);
            mMaps.Add(mMapSix);
        }
        // Clamps pos into 0 to route length − 1. For example, on the 17-square first map, a pos of
        // 20 becomes 16.
        Access.mMazeMap.pos = Mathf.Max(0, Access.mMazeMap.pos);
        Access.mMazeMap.pos = Mathf.Min(Access.mMazeMap.pos, mMaps[Access.mMazeMap.mapSN - 1 ].Length - 1);

        start = false;
        if (detailItems == null)
        {
            detailItems = new List<GameObject>();
        }

        // Loads the background by map number, e.g. "Maze/bg_3" for map 3.
        detailMap.mainTexture = Resources.Load("Maze/bg_" + Access.mMazeMap.mapSN ) as Texture;

        GameData.MazeObstacle[] obstacles = GameData.GetMazeObstacles(Access.mMazeMap.mapSN);
        // obstacleIndex[i] is the obstacle on route square i, positioned by GetObstaclePos(i).
        // Squares whose obstacle name is "nil" get no object. The child object is named from
        // obstacles[i], and its sprite comes from the server's index.
        for (int i = 0; i < Access.mMazeMap.obstacleIndex.Length; i++)
        {
            if (GameData.GetMazeObstacle(Access.mMazeMap.mapSN, Access.mMazeMap.obstacleIndex[i]).ObstacleName == "nil")
            {
                continue;
            }
            GameObject item = NGUITools.AddChild(detail, obstacles[i].ObstacleName);
            NGUITools.AddSprite(item, atlas, GameData.GetMazeObstacle(Access.mMazeMap.mapSN, Access.mMazeMap.obstacleIndex[i]).ObstacleName);
            item.transform.localPosition = GetObstaclePos(i);
            detailItems.Add(item);
        }

        // pos counts squares already passed, so the figure stands on square pos − 1. With pos 0 it
        // stands at mStartPos, which is grid cell (0,4): -380 + 0·76 = -380 and -152 + 4·76 = 152.
        if (Access.mMazeMap.pos > 0)
        {
            user.transform.localPosition = GetUserObstaclePos(GetObstaclePos(Access.mMazeMap.pos - 1));
        }
        else
        {
            user.transform.localPosition = GetUserObstaclePos(mStartPos);
        }
    }
    /// <summary>
    /// 开启地图或者开启路线
    /// </summary>
    private void SwitchDetail(bool show, bool instant)
    {
        // show = true reveals the route panel and show = false the map list. The instant path
        // snaps both tweens to their end state. The animated path first activates the panel being
        // revealed and leaves OnDetailTween to hide the other one.
        TweenScale scale = detail.GetComponent<TweenScale>();
        TweenAlpha tweenAlpha = detail.GetComponent<TweenAlpha>();

        if (instant)
        {
            tweenAlpha.InstantPlay(show);
            scale.InstantPlay(show);
        }
        else
        {
            if (show)
            {
                detail.SetActiveRecursively(true);
            }
            else
            {
                map.SetActiveRecursively(true);
            }
            tweenAlpha.Play(show);
            scale.Play(show);
        }
        
    }
    /// <summary>
    /// 切换完成
    /// </summary>
    /// <param name="ut"></param>
    private void OnDetailTween(UITweener ut)
    {
        // A forward tween means the route panel has just been shown, so the map list is hidden.
        // The reverse direction hides the route panel instead.
        if (ut.direction == AnimationOrTween.Direction.Forward)
            map.SetActiveRecursively(false);
        else
            detail.SetActiveRecursively(false);
    }
    /// <summary>
    /// 点击地图
    /// </summary>
    /// <param name="mef"></param>
    private void ClickMap(MouseEventForward mef)
    {
        // Only the current map opens its route; passed and locked maps ignore clicks.
        int mapSN = (int)mef.Param;
        if (mapSN != mCurMapSN)
            return;
        SwitchDetail(true, false);
    }
    /// <summary>
    /// 转骰子
    /// </summary>
    private void PlayDice()
    {
        // Ignores taps while a move is running or a battle is about to start.
        if (start || IsInvoking("ToBattle"))
            return;
        start = true;
        Manager.StartCoroutine(GetMazeGo());
    }
    /// <summary>
    /// 转动骰子
    /// </summary>
    /// <returns></returns>
    private IEnumerator GetMazeGo()
    {
        Messenger.Broadcast<string>(MessageType.AppStatusBarEnter, "努力加载中...");
        float timeout = 0f;
        Access.optionFlag = 0;
        // This request uses the same flag handshake as GetData.
        Client.GetMazeGo();
        while (Access.optionFlag == 0)
        {
            timeout += 0.1f;
            // On timeout start is cleared so the player can roll again.
            if (timeout > 30f)
            { start = false; yield break; }
            yield return new WaitForSeconds(0.1f);
        }
        if (Access.optionFlag > 0)
        {
            // The walk runs on this screen's own coroutine runner, not the manager's.
            StartCoroutine(UserWalk());
        }
        else
        {
            start = false;
        }
        Messenger.Broadcast(MessageType.AppStatusBarExit);
    }
    /// <summary>
    /// 人物走路
    /// </summary>
    /// <returns></returns>
    private IEnumerator UserWalk()
    {
        // For example, "4|-2" becomes [4, -2].
        step = ByteConvert.ConvertArrType<int>(Access.mMazeGo.step.Split('|'));

        dice.GetComponent<FrameAnimation>().Play(0.4f, 0f);
        // Tosses the dice to a random local spot within ±80 of (0, 34), then shows the face for
        // step[0].
        Vector3 pos = new Vector3(UnityEngine.Random.Range(-80, 80), 34 + UnityEngine.Random.Range(-80, 80), -3);
        iTween.MoveTo(dice, iTween.Hash("position", pos, "islocal", true, "time", 0.8f, "easetype", iTween.EaseType.easeOutExpo));
        yield return new WaitForSeconds(0.4f);
        dice.GetComponent<UISprite>().spriteName = "dice_" + step[0];
        yield return new WaitForSeconds(1f);
        
        // Sends the dice back to its resting spot while the figure walks.
        iTween.MoveTo(dice, iTween.Hash("position", new Vector3(424f, -148, -3), "islocal", true, "time", 0.8f, "easetype", iTween.EaseType.easeOutExpo));

        for (int i = 0; i < step.Length; i++)
        {
            for (int j = 0; j < Mathf.Abs(step[i]); j++)
            {
                if (step[i] > 0)
                {
                    // A pos equal to the route length means every square has been walked. The
                    // figure then goes to mEndPos, which is cell (10,0) = (-380 + 760, -152), the
                    // result is shown, and any remaining steps are dropped.
                    if (Access.mMazeMap.pos == mMaps[Access.mMazeMap.mapSN - 1].Length )
                    {
                        iTween.MoveTo(user, iTween.Hash("position", GetUserObstaclePos(mEndPos), "islocal", true, "time", 0.2f, "easetype", iTween.EaseType.easeInOutExpo));
                        ShowAward();
                        yield break;
                    }
                    // Since the figure stands on square pos − 1, index pos is the next square. The
                    // move happens first and pos is incremented after it.
                    iTween.MoveTo(user, iTween.Hash("position", GetUserObstaclePos(GetObstaclePos(Access.mMazeMap.pos)), "islocal", true, "time", 0.2f, "easetype", iTween.EaseType.easeInOutExpo));
                    Access.mMazeMap.pos++;
                    yield return new WaitForSeconds(0.3f);
                }
                else if (step[i] < 0)
                {
                    if (j == 0)
                    {
                        Access.mMazeMap.pos -= 2;
                    }
                    else
                    {
                        Access.mMazeMap.pos--;
                    }
                    // Falling below the first square sends the figure to the start point and ends
                    // the walk with no result shown.
                    if (Access.mMazeMap.pos < 0)
                    {
                        Access.mMazeMap.pos = 0;
                        iTween.MoveTo(user, iTween.Hash("position", GetUserObstaclePos(mStartPos), "islocal", true, "time", 0.2f, "easetype", iTween.EaseType.easeInOutExpo));
                        start = false;
                        yield break;
                    }
                    iTween.MoveTo(user, iTween.Hash("position", GetUserObstaclePos(GetObstaclePos(Access.mMazeMap.pos)), "islocal", true, "time", 0.2f, "easetype", iTween.EaseType.easeInOutExpo));
                    yield return new WaitForSeconds(0.3f);
                }
            }
            // Restores the one-past-the-current-square meaning of pos after a backward run.
            if (step[i] < 0 && Access.mMazeMap.pos >= 0)
                Access.mMazeMap.pos++;
            yield return new WaitForSeconds(0.5f);
        }
        ShowAward();
    }
    /// <summary>
    /// 显示奖励
    /// </summary>
    private void ShowAward()
    {
        // Landing on a "fight" square announces the encounter and starts the battle after 1 s. An
        // npcIndex of 3 is labelled as the boss.
        if (Access.mMazeGo.obstacleName == "fight")
        {
            Messenger.Broadcast<string>(MessageType.TipTool, "[FF0000]遇到秘境" + (Access.mMazeGo.npcIndex == 3?"BOSS":"守卫") + ",即将进入战斗...[-]");
            Invoke("ToBattle", 1f);
        }
        else
        {
            // Otherwise the landing obstacle's description is shown. A "nil" square is prefixed
            // with "这里". Any other description is coloured red when it contains "削弱" and green
            // when it does not.
            string desc = GameData.GetMazeObstacle( Access.mMazeMap.mapSN, Access.mMazeGo.endObstacleIndex).ObstacleDesc;
            Messenger.Broadcast<string>(MessageType.TipTool, (Access.mMazeGo.obstacleName == "nil"?"这里": (desc.Contains("削弱")?"[FF0000]":"[00FF00]")) + desc);
        }
        // The move counts as finished here. During the 1 s before ToBattle, IsInvoking still
        // blocks rolls and navigation.
        start = false;
    }
    /// <summary>
    /// 打开战斗界面
    /// </summary>
    private void ToBattle()
    {
        // Builds the battle parameter; for example, mapSN 2 and npcIndex 3 give "7|2|3".
        Client.ToBattle(0, 7 + "|" + Access.mMazeMap.mapSN + "|" + Access.mMazeGo.npcIndex);
    }
    /// <summary>
    /// 列表改变函数
    /// </summary>
    /// <param name="i"></param>
    private void OnAlignmentChildChange(int i)
    {
        // Highlights the given map and fades its direct neighbours. The bound of 6 matches the six
        // maps.
        maps[i].GetComponent<TweenColor>().Play(true);
        if (i - 1 > -1)
        {
            maps[i - 1].GetComponent<TweenColor>().Play(false);
        }
        if (i + 1 < 6)
        {
            maps[i + 1].GetComponent<TweenColor>().Play(false);
        }
    }
    /// <summary>
    /// 获取障碍物的位置
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    private Vector3 GetObstaclePos(int index)
    {
        // Grid cell times 76 plus the origin. For example, the first square of map one, (1,4,0),
        // gives (-380 + 76, -152 + 304, -1) = (-304, 152, -1).
        return mOriginPos + mMaps[Access.mMazeMap.mapSN  - 1][index] * length;
    }
    /// <summary>
    /// 人物位置
    /// </summary>
    /// <param name="pos"></param>
    /// <returns></returns>
    private Vector3 GetUserObstaclePos(Vector3 pos)
    {
        // Places the figure one unit lower in z than the square it stands on.
        return pos + new Vector3(0, 0, -1);
    }
    /// <summary>
    /// 获取MainHallManager
    /// </summary>
    private MainHallManager Manager
    {
        get
        {
            // Looks the manager up once and caches it in the manager field for later calls.
            if (manager == null && !(manager is MainHallManager))
                manager = FindObjectOfType(typeof(MainHallManager)) as MainHallManager;
            return manager as MainHallManager;
        }
    }
    private void Help()
    {
        Manager.Help.Enter("10|2");
    }
    private void Return()
    {
        // Blocked during a move or a pending battle. From the route panel it goes back to the map
        // list; from the list it goes home.
        if (IsInvoking("ToBattle") || start) return;
        if (detail.active)
        {
            SwitchDetail(false, false);
        }
        else
        {
            Manager.ToHome();
        }
    }
    private void Home()
    {
        if (IsInvoking("ToBattle") || start) return;
        Manager.ToHome();
    }
    private void OnEnable()
    {
        // On enabling, shows the map list if no squares have been walked. Otherwise it shows the
        // route panel without animation.
        if (Access.mMazeMap.pos <= 0)
        {
            SwitchDetail(false, true);
        }
        else
        {
            SwitchDetail(true, true);
        }
    }
}
