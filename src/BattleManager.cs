/*
 * Sets up and plays a card battle whose outcome is already decided in `Access.battle`, then hands
 * off to the result screen or back to the main hall. `Begin` resets state and reads the battle
 * mode from `Access.reBattleData`. It then loads both players' names, life values, treasures and
 * cards, packing their images into two shared atlas materials. Finally it starts a coroutine
 * chain: `AdditionShow` plays the soul and treasure bonuses, then `BeginFight`, `Fight` and
 * `OnDamageDone` repeat once per entry in `Access.battle.round` before `ViewResult` is called.
 * `Dispose` stops that chain and clears per-battle fields, and `Exit` followed by `OnExit`
 * restores the layout and frees the atlases.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class BattleManager : MonoBehaviour
{
    #region  Property

    public UIFont font;

    /// <summary>
    /// Index 0 supplies the treasure reveal frames and the attack-add effect; index 1 supplies the
    /// damage-add and life-add effects chosen in `AdditionShow`.
    /// </summary>
    public UIAtlas[] treasureAtlas;

    public UIAtlas battleAnim;

    // 技能Anima

    public UIAtlas skillBanAnim;

    public UIAtlas attackSkillAnim;

    public UIAtlas damageAddSkillAnim;

    public UIAtlas damageReduceSkillAnim;

    public UIAtlas lifeSkillAnim;

    public UIAtlas soulAnim;

    public UIAtlas clanAttackAnim;



    public AudioClip hitSound;

    public GameObject cam;

    public GameObject mask;

    public Transform fightPanel;

    public SkillAnimation skill;

    public GameObject btnViewResult;



    public GameObject selfControl;

    public GameObject rivalControl;

    public UILabel selfName;

    public UILabel selfLifeLabel;

    public UITexture selfLifeBar;
    
    public UILabel rivalName;

    public UILabel rivalLifeLabel;

    public UITexture rivalLifeBar;

    /// <summary>
    /// Four cards, each indexed by round number in `BeginFight`, so round n always pits
    /// `selfCards[n]` against `rivalCards[n]`.
    /// </summary>
    public Card[] selfCards;

    public Card[] rivalCards;

    /// <summary>
    /// Six treasure slots: indices 0 to 2 belong to the self player and 3 to 5 to the rival,
    /// matching `userInfo[0]` and `userInfo[1]` treasure arrays.
    /// </summary>
    public UITexture[] treasures;



    public BattleResult result;
    
    /// <summary>
    /// Material built by `LoadCardData` whose texture is the packed atlas of all eight role images;
    /// `ClearMergeMat` owns its destruction.
    /// </summary>
    private Material mergeMat;

    /// <summary>
    /// Material built by `LoadUserInfo` over the packed treasure atlas; destroyed together with its
    /// texture by `ClearTreaMat`.
    /// </summary>
    private Material treaMat;


    /// <summary>
    /// Cards fighting in the current round, set by `BeginFight` and read by `Fight` and
    /// `ShowSkill`; `Dispose` nulls them.
    /// </summary>
    private Card selfCard;

    private Card rivalCard;

    /// <summary>
    /// Displayed life totals used as the target of the life tweens; `LifeChange` updates them
    /// immediately, clamped at zero, before the animation catches up.
    /// </summary>
    private int selfLife;

    private int rivalLife;

	/// <summary>
	/// Index into `Access.battle.round` and into both card arrays; advanced only by `OnDamageDone`
	/// and reset to 0 by `Dispose`.
	/// </summary>
	private int	curRound;

    /// <summary>
    /// True when the self card wins the current round; decides which card is darkened and which
    /// side loses life in `Fight`.
    /// </summary>
    private bool isRoundWin;

    #endregion  Property


    #region  ResultDetail
    /// <summary>
    /// Set only by battle mode "1"; together with `subLevel` it drives `IsMap` and indexes
    /// `Access.levelRecord.record` as `subLevel - 1`.
    /// </summary>
    private int mainLevel;
    private int subLevel;
    
    /// <summary>
    /// True when the record entry for this stage was zero before the battle; it hides the
    /// view-result button and can route `ViewResult` to the plot prefab.
    /// </summary>
    private bool isFirst;
    #endregion
    
    #region  BabelPara

    /// <summary>
    /// Stays -1 unless mode "5" parses a value, and `IsBabel` only tests for a positive number, so
    /// a failed parse behaves as a non-babel battle.
    /// </summary>
    private int babelSN = -1;
    #endregion
    
    #region  BossPara

    private bool isBoss;
    
    #endregion
    
    #region  MazePara

    private bool isMaze;
    
    #endregion

    #region  GrabPara

    private bool isGrab;
    #endregion

    #region 升级
    public GameObject levelUpgradePerfab;
	/// <summary>
	/// Instance of the level-up prefab shown by `ViewResult`, destroyed by `ResultInit` four
	/// seconds later.
	/// </summary>
	private GameObject levelUpgrade;
    #endregion

    void Start()
    {
		// The button can be pressed mid-battle; `ViewResult` then calls `Dispose`, whose
		// `StopAllCoroutines` halts the remaining round animations.
		btnViewResult.GetComponent<MouseEventForward>().SetClick(ViewResult);
        // Each slot passes its index as the click parameter, which `ClickTreasure` casts back to
        // an int to find the owning player and slot.
        for (int i = 0; i < 6; i++)
        {
            treasures[i].GetComponent<MouseEventForward>().SetClick<MouseEventForward>(ClickTreasure, i);
        }
        // The bool parameter tells `ClickLifeLabel` which side's tooltip to show.
        selfLifeLabel.GetComponent<MouseEventForward>().SetClick<MouseEventForward>(ClickLifeLabel, true);
        rivalLifeLabel.GetComponent<MouseEventForward>().SetClick<MouseEventForward>(ClickLifeLabel, false);
        
        // Battle positions are filled before any battle starts because `AdditionShow` reads
        // `card.battlePos` to place treasure animations.
        InitCardBattlePos();
    }
    
    private void InitCardBattlePos()
    {
        // Self cards sit at y -13.5 and rival cards at y 13.5 on the same four x columns; `OnExit`
        // later restores these x and y values with z set to 0.
        selfCards[0].battlePos = new Vector3(-184, -13.5f, - 5);
        selfCards[1].battlePos = new Vector3(6.5f, -13.5f, - 5);
        selfCards[2].battlePos = new Vector3(195f, -13.5f, - 5);
        selfCards[3].battlePos = new Vector3(385.3f, -13.5f, - 5);
        
        rivalCards[0].battlePos = new Vector3(-184, 13.5f, - 5);
        rivalCards[1].battlePos = new Vector3(6.5f, 13.5f, - 5);
        rivalCards[2].battlePos = new Vector3(195f, 13.5f, - 5);
        rivalCards[3].battlePos = new Vector3(385.3f, 13.5f, - 5);
    }

    public void Begin(bool playback = false)
    {
        // Resetting first means a second call to `Begin` does not leave the previous battle's
        // coroutines, pending invoke or glows running.
        Dispose();
        // Must run before `LoadCardData`, because the rival card source depends on `IsMap`,
        // `IsBabel`, `IsBoss` and `IsMaze`, which this call sets.
        CheckBattleInfo();
        (FindObjectOfType(typeof(MusicPlayer)) as MusicPlayer).ChangeMusic(MusicType.Battle);


        foreach (Card card in selfCards)
        {
            card.DarkMask(false);
            card.WinOrLost(true, true);
            card.ClearLabelColor();
        }

        foreach (Card card in rivalCards)
        {
            card.DarkMask(false);
            card.WinOrLost(true, true);
            card.ClearLabelColor();
        }
        // User info is loaded before cards so the life fields are valid when `AdditionShow` later
        // calls `LifeChange`.
        LoadUserInfo();
        LoadCardData();

        // 打开右侧列表
        if (!selfControl.active || !rivalControl.active)
        {
            // The controls are slid in only when one of them is inactive, and the bonus coroutine
            // then waits one second; otherwise it starts at once with no delay.
            selfControl.SetActiveRecursively(true);
            rivalControl.SetActiveRecursively(true);
            iTween.MoveTo(selfControl, iTween.Hash("y", -135.5f, "time", 0.3f, "islocal", true, "easetype", iTween.EaseType.easeInOutSine));
            iTween.MoveTo(rivalControl, iTween.Hash("y", 135.5f, "time", 0.3f, "islocal", true, "easetype", iTween.EaseType.easeInOutSine));

            fightPanel.gameObject.active = true;
            StartCoroutine(AdditionShow(1));
        }
        else
        {
            StartCoroutine(AdditionShow());
        }

		// The button shows only when the stage is not a first clear, the battle is not a maze, and
		// either it is not babel or the user's vip is at least 5. With vip 3 in a babel battle it
		// starts hidden.
		btnViewResult.SetActiveRecursively(!isFirst && (!IsBabel || Access.user.vip >= 5) && !IsMaze);
        // Those same babel and maze cases get the button back after 15 seconds through
        // `EnableViewResult`; a hidden button caused by `isFirst` is not re-enabled here.
        if ((IsBabel && Access.user.vip < 5) || IsMaze)
        {
			Invoke("EnableViewResult",15f);
        }
    }
    
	void EnableViewResult()
	{
		btnViewResult.SetActiveRecursively(true);
	}

    /// <summary>
    /// Clears every mode flag before parsing, so only the mode read from the current battle data
    /// stays set.
    /// </summary>
    private void CheckBattleInfo()
    {
        mainLevel = 0;
        subLevel = 0;
        isFirst = false;
        
        babelSN = -1;
        
        isBoss = false;

        isMaze = false;

        isGrab = false;
        // The third comma-separated field carries the mode. For example, `'1|3|2'` loses its
        // quotes and splits into mode "1", main level 3 and sub level 2.
        string[] parameters = Access.reBattleData.Split(',');
        string[] modeDetail = parameters[2].Replace("'", string.Empty).Split('|');
        switch (modeDetail[0])
        {
            case "1":
                {
                    // `TryParse` leaves 0 on bad input, and a zero `mainLevel` skips the record
                    // update entirely.
                    int.TryParse(modeDetail[1], out mainLevel);
                    int.TryParse(modeDetail[2], out subLevel);
                    if (mainLevel != 0)
                    {
                        // The try also absorbs an out-of-range index, such as `subLevel` 0 giving
                        // index -1 or `subLevel` past the record length, logging it instead of
                        // aborting the battle.
                        try
                        {
                            isFirst = Access.levelRecord.record[subLevel - 1] == 0;
                            // When the stage is won for the first time and is the last one the
                            // record array holds, highLevel is advanced here because there is no
                            // further entry to unlock.
                            if (isFirst && Access.battle.result > 0 && subLevel >= Access.levelRecord.record.Length)//无数据库，后面关卡为零
                            {
                                Access.levelRecord.highLevel += 1;
                            }
                            // The stored record only ever rises. If the record holds 1 and the
                            // result is 3, the entry becomes 3; a result of 0 leaves it unchanged.
                            if (Access.battle.result > Access.levelRecord.record[subLevel - 1])
                            {
                                Access.levelRecord.record[subLevel - 1] = Access.battle.result;
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Debug.LogError(ex);
                        }
                    }
                    break;
                }
            case "3":
                {
                    isGrab = true;
                    break;
                }
            case "5":
                {
                    // The second comma-separated field is converted with `ByteConvert`; any
                    // failure is swallowed and leaves `babelSN` at -1.
                    try
                    {
                        //databaceSN
						babelSN = ByteConvert.ConvertType<int>(Access.reBattleData.Split(',')[1]);
                    }
                    catch
                    {

                    }

                    break;
                }
            case "6":
                {
                    isBoss = true;
                    break;
                }
            case "7":
                {
                    isMaze = true;
                    // The win form shows when the result is not positive, or when a positive
                    // result has a third mode value of at least 3, or when that value fails to
                    // parse. For example, a result of 1 with "2" hides it.
                    bool showWin = true;
					if (Access.battle.result > 0)
                    {
                        try
                        {
                            showWin = int.Parse(modeDetail[2]) >= 3;
                        }
                        catch
                        {
                        }
                    }
                    if (showWin)
                    {
						WinForm winForm = WinForm.GetWinForm(WinFormStyle.WinMaze);
						if (winForm != null)
							winForm.Initialization(0);
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Each life bar starts full at the starting life stored in `userInfo`, which is also the
    /// divisor used by the life bar callbacks.
    /// </summary>
    private void LoadUserInfo()
    {
        selfName.text = Access.battle.userInfo[0].userName;
        selfLife = Access.battle.userInfo[0].life;
        selfLifeLabel.text = selfLife.ToString();
        selfLifeBar.uvRect = new Rect(0, 0, 1, 1);
        rivalName.text = Access.battle.userInfo[1].userName;
        rivalLife = Access.battle.userInfo[1].life;
        rivalLifeLabel.text = rivalLife.ToString();
        rivalLifeBar.uvRect = new Rect(0, 0, 1, 1);

        // 合并Treasure贴图
        Texture2D[] treasures = new Texture2D[6];

        // Slot i maps to player `i > 2 ? 1 : 0` and treasure index `i > 2 ? i - 3 : i`. For
        // example, slot 4 reads `userInfo[1].treasure[1]`; empty slots stay null.
        for (int i = 0; i < 6; i++)
        {
            int treaSN = Access.battle.userInfo[i > 2 ? 1 : 0].treasure[i > 2 ? i - 3 : i];
            if (treaSN > 0)
            {
                treasures[i] = GameData.LoadTreasure(treaSN, "f");
            }
        }

        // `PackTextures` with padding 1 returns one rect per input entry in input order, so
        // `rectTeas[i]` lines up with slot i.
        Texture2D texTea = new Texture2D(256, 256, TextureFormat.ARGB32, false);
        Rect[] rectTeas = texTea.PackTextures(treasures, 1);
        texTea.wrapMode = TextureWrapMode.Clamp;
        texTea.filterMode = FilterMode.Trilinear;
        texTea.anisoLevel = 4;

        // After packing, the source textures are no longer needed. The code unloads those with a
        // positive instance ID as assets and destroys the rest as runtime objects.
        for (int i = 0; i < treasures.Length; i++)
        {
            if (treasures[i] != null)
            {
                if (treasures[i].GetInstanceID() > 0)
                {
                    Resources.UnloadAsset(treasures[i]);
                }
                else
                {
                    Destroy(treasures[i]);
                }
                treasures[i] = null;
            }
        }

        // The previous battle's treasure atlas and material are destroyed before being replaced,
        // so repeated battles do not keep old textures alive.
        ClearTreaMat();
        treaMat = new Material(Shader.Find("Unlit/Transparent Colored"));
        treaMat.mainTexture = texTea;

        // Only occupied slots receive the atlas material and rect; empty slot widgets keep
        // whatever material they already had.
        for (int i = 0; i < 6; i++)
        {
            int treaSN = Access.battle.userInfo[i > 2 ? 1 : 0].treasure[i > 2 ? i - 3 : i];
            if (treaSN > 0)
            {
                this.treasures[i].material = treaMat;
                this.treasures[i].uvRect = rectTeas[i];
            }
        }
    }

    private void LoadCardData()
    {
        // Role images are interleaved: card i of the self player goes to index `i * 2` and the
        // rival's to `i * 2 + 1`. For example, card 2 uses entries 4 and 5, which `rects` later
        // mirrors.
        Texture2D[] roles = new Texture2D[8];
        // Self cards are always built from `userInfo[0]` data, with the card array fields passed
        // in the order 0, 3, 4, 1, 5, 2 and a final argument of 1.
        for (int i = 0; i < 4; i++)
        {
            // 固定等级
            selfCards[i].Init((ushort)Access.battle.userInfo[0].cards[i][0],
							  Access.battle.userInfo[0].cards[i][3],
							  Access.battle.userInfo[0].cards[i][4],
							  Access.battle.userInfo[0].cards[i][1],
                              Access.battle.userInfo[0].cards[i][5],
							  Access.battle.userInfo[0].cards[i][2],
                              1);
            roles[i * 2] = GameData.LoadRole(selfCards[i].DBSN);
            
            // The rival source is chosen by precedence: map stage data first, then babel, boss and
            // maze NPC tables, and otherwise the rival's own `userInfo[1]` cards.
            if (IsMap)
            {
                rivalCards[i].InitNpc(GameData.GetGameLevel(mainLevel, subLevel).cards[i]);
            }
            else if(IsBabel)
            {
                rivalCards[i].InitNpc(GameData.GetBabel(BabelSN).cards[i]);
            }
            else if(IsBoss)
            {
                rivalCards[i].InitNpc(GameData.GetBoss(Access.mFightBossInfo.bossInfo.bossSN).cards[i]);
            }
            else if(IsMaze)
            {
                rivalCards[i].InitNpc(GameData.GetMazeNpc(Access.mMazeMap.mapSN, Access.mMazeGo.npcIndex).cards[i]);
            }
            else
            {
                rivalCards[i].Init((ushort)Access.battle.userInfo[1].cards[i][0],
								   Access.battle.userInfo[1].cards[i][3],
								   Access.battle.userInfo[1].cards[i][4],
								   Access.battle.userInfo[1].cards[i][1],
                                   Access.battle.userInfo[1].cards[i][5],
								   Access.battle.userInfo[1].cards[i][2],
								   1);
            }
            // `DBSN` is read after `Init` or `InitNpc`, so the role image always matches the card
            // that was just set up.
            roles[i * 2 + 1] = GameData.LoadRole(rivalCards[i].DBSN);
        }
        
        // This runs in a second loop because the clan check scans all four cards of a side, which
        // must all be initialised first.
        for (int i = 0; i < 4; i++)
        {
            if (selfCards[i].Level < GameData.SkillActiveLevel)
            {
                selfCards[i].clanIcon.spriteName = "clan_" + selfCards[i].Clan + "_gray";
            }
            else
            {
                // Status 0 marks an active clan skill and 1 an inactive one; `ShowSkill` later
                // sets 2 when a clan skill is banned.
                selfCards[i].ClanSkillStatus = CheckSelfClanSkill(selfCards[i].Clan) ? 0 : 1;
            }

            if (rivalCards[i].Level < GameData.SkillActiveLevel)
            {
                rivalCards[i].clanIcon.spriteName = "clan_" + rivalCards[i].Clan + "_gray";
            }
            else
            {
                rivalCards[i].ClanSkillStatus = CheckRivalClanSkill(rivalCards[i].Clan) ? 0 : 1;
            }
        }

        // Same atlas scheme as the treasures, but 512 square in RGBA32 for eight role images.
        Texture2D tex = new Texture2D(512, 512, TextureFormat.RGBA32, false);
        Rect[] rects = tex.PackTextures(roles, 1);
        tex.wrapMode = TextureWrapMode.Clamp;
        tex.filterMode = FilterMode.Trilinear;
        tex.anisoLevel = 4;

        foreach (Texture2D role in roles)
        {
            if (role != null)
            {
                if (role.GetInstanceID() > 0)
                {
                    Resources.UnloadAsset(role);
                }
                else
                {
                    Destroy(role);
                }
            }
        }

        ClearMergeMat();
        mergeMat = new Material(Shader.Find("Unlit/Transparent Colored"));
        mergeMat.mainTexture = tex;

        // Every card shares the one atlas material and differs only by its `uvRect`, taken from
        // the interleaved rect list.
        for (int i = 0; i < 4; i++)
        {
            selfCards[i].role.material = mergeMat;
            selfCards[i].role.uvRect = rects[i * 2];
            rivalCards[i].role.material = mergeMat;
            rivalCards[i].role.uvRect = rects[i * 2 + 1];
        }
    }

    /// <summary>
    /// Counts eligible self cards of the given clan, the asking card included, and returns as soon
    /// as two are found. With eligible clans 2, 2, 5, 1, clan 2 returns true at i = 1 and clan 5
    /// returns false.
    /// </summary>
    private bool CheckSelfClanSkill(byte clan)
    {
        int count = 0;
        for (int i = 0; i < 4; i++)
        {
            if (selfCards[i].Level >= GameData.SkillActiveLevel && selfCards[i].Clan == clan)
            {
                count++;
            }
            if (count >= 2)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Same rule as `CheckSelfClanSkill`, applied to the rival cards.
    /// </summary>
    private bool CheckRivalClanSkill(byte clan)
    {
        int count = 0;
        for (int i = 0; i < 4; i++)
        {
            if (rivalCards[i].Level >= GameData.SkillActiveLevel && rivalCards[i].Clan == clan)
            {
                count++;
            }
            if (count >= 2)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The material owns its atlas texture, so both are destroyed and the field is nulled, which
    /// makes a repeated call do nothing.
    /// </summary>
    private void ClearMergeMat()
    {
        if (mergeMat != null)
        {
            if (mergeMat.mainTexture != null)
            {
                Destroy(mergeMat.mainTexture);
            }
            Destroy(mergeMat);
            mergeMat = null;
        }
    }

    private void ClearTreaMat()
    {
        if (treaMat != null)
        {
            if (treaMat.mainTexture != null)
            {
                Destroy(treaMat.mainTexture);
            }
            Destroy(treaMat);
            treaMat = null;
        }
    }

    /// <summary>
    /// Called from `OnExit` to free both atlases once the battle view is hidden.
    /// </summary>
    private void ClearMat()
    {
        ClearMergeMat();
        ClearTreaMat();
    }

    /// <summary>
    /// Runs the pre-fight bonuses in a fixed order, first souls and then treasure slots 0 to 2,
    /// before chaining into `BeginFight`. Its waits are tuned to the animation lengths.
    /// </summary>
    private IEnumerator AdditionShow(float delay = 0)
    {
        yield return new WaitForSeconds(delay);

        // 魂效果
        bool[] hasSoul = new bool[2];
        // A side counts as having soul when any of its three soul values is non-zero.
        hasSoul[0] = Access.battle.userInfo[0].soul[0] != 0 || Access.battle.userInfo[0].soul[1] != 0 || Access.battle.userInfo[0].soul[2] != 0;
        hasSoul[1] = Access.battle.userInfo[1].soul[0] != 0 || Access.battle.userInfo[1].soul[1] != 0 || Access.battle.userInfo[1].soul[2] != 0;
        if (hasSoul[0] || hasSoul[1])
        {
            GameObject soulGO = NGUITools.AddChild(fightPanel.gameObject, "soul_anim");
            FrameAnimation soulFA = soulGO.AddComponent<FrameAnimation>();
            soulFA.ApplySingleAtlas(soulAnim, "trigger_soul_", 15, FrameAnimation.Style.Once);
            soulFA.Play();
            // The waits let the trigger animation play out before any numbers appear.
            yield return new WaitForSeconds(1.2f);

            Card card;
            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    // Soul index 0 adds attack and index 1 adds damage to all four of that side's
                    // cards, while index 2 adds life to the player.
                    int soulValue = Access.battle.userInfo[i].soul[j];
                    if (soulValue != 0)
                    {
                        if (j < 2) // 攻击|伤害
                        {
                            for (int m = 0; m < 4; m++)
                            {
                                card = i == 0 ? selfCards[m] : rivalCards[m];
                                if (j == 0)
                                {
                                    FiguresShow.Begin(fightPanel, font, Color.green, GetRightPos(card.CacheTransform.localPosition, i == 0) + new Vector3(-30, -42, -1), 32, "攻+" + soulValue, 1.5f, 0, FiguresShow.ShowStyle.Bomb);
                                    card.AddAttackTween(soulValue, 0.5f, 0);
                                }
                                else if (j == 1)
                                {
                                    FiguresShow.Begin(fightPanel, font, Color.green, GetRightPos(card.CacheTransform.localPosition, i == 0) + new Vector3(30, -42, -1), 32, "伤+" + soulValue, 1.5f, 0, FiguresShow.ShowStyle.Bomb);
                                    card.AddDamageTween(soulValue, 0.5f, 0);
                                }
                            }
                        }
                        else // 生命
                        {
                            FiguresShow.Begin(fightPanel, font, Color.green, new Vector3(-377.5f, i == 0 ? -191 : 191, 0), 32, "魂+" + soulValue, 1.5f, 0, FiguresShow.ShowStyle.Bomb);
                            LifeChange(i == 0, soulValue, 0.5f);
                        }
                    }
                }
            }
            yield return new WaitForSeconds(0.6f);
        }

        bool hasTre;
        GameObject treaGO;
        Transform treaTF;
        // Treasures are revealed slot by slot, with both players' treasure in the same slot
        // animating together, and the 1.47 second wait happens only if at least one side has one.
        for (int i = 0; i < 3; i++)
        {
            hasTre = false;
            for (int j = 0; j < 2; j++)
            {
                if (Access.battle.userInfo[j].treasure[i] > 0)
                {
                    treaGO = new GameObject("treasure_anim_" + j);
                    treaTF = treaGO.transform;
                    // Parenting to the slot's parent and setting the local position, then
                    // reparenting to `fightPanel`, converts the slot position into panel space,
                    // because changing `Transform.parent` keeps world position. The next line then
                    // zeroes z.
                    treaTF.parent = treasures[j * 3 + i].cachedTransform.parent;
                    treaTF.localPosition = treasures[j * 3 + i].cachedTransform.localPosition;
                    treaTF.parent = fightPanel;
                    treaTF.localPosition = new Vector3(treaTF.localPosition.x, treaTF.localPosition.y);

                    FrameAnimation treaFA = treaGO.AddComponent<FrameAnimation>();
                    treaFA.ApplySingleAtlas(treasureAtlas[0], "treasure_show_", 15, FrameAnimation.Style.Once);
                    treaFA.Play();

                    hasTre = true;
                }
            }
            if (hasTre)
            {
                yield return new WaitForSeconds(1.47f);
            }

            for (int j = 0; j < 2; j++)
            {
                if (Access.battle.userInfo[j].treasure[i] > 0)
                {
                    GameData.Treasure treasure = GameData.GetTreasure(Access.battle.userInfo[j].treasure[i]);
                    string prefix = string.Empty;
                    int atlasIdx = 0;
                    float fps = 12;
                    float frameNum = 1;

                    // Treasure type 1 plays attack frames, while types 2 and 3 share atlas 1 with
                    // 13 frames. Any other type leaves the prefix empty and is skipped by the
                    // `continue` below.
                    switch (treasure.attribute[2])
                    {
                        case 1: // 增攻
                            prefix = "treasure_attack_add_";
                            atlasIdx = 0;
                            fps = 15;
                            frameNum = 11;
                            break;
                        case 2: // 增伤
                            prefix = "treasure_damage_add_";
                            atlasIdx = 1;
                            fps = 15;
                            frameNum = 13;
                            break;
                        case 3: // 回魂
                            prefix = "treasure_life_add_";
                            atlasIdx = 1;
                            fps = 15;
                            frameNum = 13;
                            break;
                    }

                    if (string.IsNullOrEmpty(prefix))
                    {
                        continue;
                    }

                    // Frame count over fps gives the animation length, used as the delay for
                    // numbers and tweens. For example, 11 / 15 is about 0.73 seconds for attack
                    // and 13 / 15 is about 0.87 seconds otherwise.
                    float time = frameNum / fps;

                    if (treasure.attribute[2] == 3) // 回魂
                    {
                        // A life treasure animates at the player's life bar position and adds
                        // `effect[2]` to that side's life.
                        if (treasure.effect[2] > 0)
                        {
                            Vector3 pos = new Vector3(-377.5f, j == 0 ? -191 : 191, 0);
                            treaGO = new GameObject("treasure_anim_" + j);
                            treaTF = treaGO.transform;
                            treaTF.parent = fightPanel;
                            treaTF.localPosition = pos;

                            FrameAnimation treaFA = treaGO.AddComponent<FrameAnimation>();
                            treaFA.ApplySingleAtlas(treasureAtlas[atlasIdx], prefix, fps, FrameAnimation.Style.Once);
                            treaFA.Play();

                            FiguresShow.Begin(fightPanel, font, Color.green, pos, 32, "魂+" + treasure.effect[2], 1.5f, time, FiguresShow.ShowStyle.Bomb);
                            LifeChange(j == 0, treasure.effect[2], 0.5f, time);
                        }
                    }
                    else
                    {
                        // Non-life treasures animate over all four of the owner's cards. Each card
                        // then gains attack if `effect[0]` is positive, and otherwise damage if
                        // `effect[1]` is positive.
                        for (int m = 0; m < 4; m++)
                        {
                            Transform localTF;
                            Card card = j == 0 ? selfCards[m] : rivalCards[m];

                            treaGO = new GameObject("treasure_anim_" + j + "_" + m);
                            treaTF = treaGO.transform;
                            localTF = card.transform;
                            treaTF.parent = localTF.parent;
                            treaTF.localPosition = card.battlePos;
                            treaTF.parent = fightPanel;
                            treaTF.localPosition = new Vector3(treaTF.localPosition.x, treaTF.localPosition.y);

                            FrameAnimation treaFA = treaGO.AddComponent<FrameAnimation>();
                            treaFA.ApplySingleAtlas(treasureAtlas[atlasIdx], prefix, fps, FrameAnimation.Style.Once);
                            treaFA.Play();

                            if (treasure.effect[0] > 0)  // 攻击
                            {
                                FiguresShow.Begin(fightPanel, font, Color.green, GetRightPos(card.CacheTransform.localPosition, j == 0) + new Vector3(-30, -42, -1), 32, "攻+" + treasure.effect[0], 1.5f, time, FiguresShow.ShowStyle.Bomb);
                                card.AddAttackTween(treasure.effect[0], 0.5f, time);
                            }
                            else if (treasure.effect[1] > 0) // 伤害
                            {
                                FiguresShow.Begin(fightPanel, font, Color.green, GetRightPos(card.CacheTransform.localPosition, j == 0) + new Vector3(30, -42, -1), 32, "伤+" + treasure.effect[1], 1.5f, time, FiguresShow.ShowStyle.Bomb);
                                card.AddDamageTween(treasure.effect[1], 0.5f, time);
                            }
                        }
                    }
                }
            }
            if (hasTre)
            {
                yield return new WaitForSeconds(1.5f);
            }
        }

        // The fight starts as a separate coroutine, so this one ends here.
        StartCoroutine(BeginFight());
    }

    /// <summary>
    /// Decides the round winner, then plays the skills in a fixed order before starting `Fight`.
    /// Negative-value skills are checked against `CheckOver` because they can drop a player's life
    /// to zero.
    /// </summary>
    private IEnumerator BeginFight()
    {
        BattleRound round = Access.battle.round[curRound];
        selfCard = selfCards[curRound];
        rivalCard = rivalCards[curRound];

        // Negative attack and damage values in the round data are clamped to zero in place, which
        // changes the shared `Access.battle` entry.
        round.selfCard[0] = Mathf.Max(0, round.selfCard[0]);
        round.selfCard[1] = Mathf.Max(0, round.selfCard[1]);
        round.rivalCard[0] = Mathf.Max(0, round.rivalCard[0]);
        round.rivalCard[1] = Mathf.Max(0, round.rivalCard[1]);

        if (round.selfCard[0] > round.rivalCard[0])
        {
            isRoundWin = true;
        }
        else if (round.selfCard[0] < round.rivalCard[0])
        {
            isRoundWin = false;
        }
        else
        {
            // A tie on the first field goes to the self card on even rounds and to the rival on
            // odd rounds. For example, round 0 ties favour self and round 1 ties favour the rival.
            isRoundWin = curRound % 2 == 0;
        }

        selfCard.Glow(true, true);
        rivalCard.Glow(true, false);

        yield return new WaitForSeconds(1.0f);


        // 技能处理 (消除>=>保护  攻击|伤害(计算|递增|递减)  生命/生命+ / 生命-)
        if (round.rivalCard[2] == 2)
        {
            yield return StartCoroutine(ShowSkill(1, true));
        }
        if (round.rivalCard[3] == 2)
        {
            yield return StartCoroutine(ShowSkill(1, true));
        }
        if (round.selfCard[2] == 2)
        {
            yield return StartCoroutine(ShowSkill(1, false));
        }
        if (round.selfCard[3] == 2)
        {
            yield return StartCoroutine(ShowSkill(1, false));
        }

        // Positive effects play before negative ones, with self before rival and clan before
        // personal skill within each side.
        if (round.selfCard[3] == 1 && selfCard.ClanSkillValue > 0)
        {
            yield return StartCoroutine(ShowSkill(1, true));
        }
        if (round.selfCard[2] == 1 && selfCard.SkillValue > 0)
        {
            yield return StartCoroutine(ShowSkill(0, true));
        }
        if (round.rivalCard[3] == 1 && rivalCard.ClanSkillValue > 0)
        {
            yield return StartCoroutine(ShowSkill(1, false));
        }
        if (round.rivalCard[2] == 1 && rivalCard.SkillValue > 0)
        {
            yield return StartCoroutine(ShowSkill(0, false));
        }
        // Each negative skill can lower life, so the battle may stop here when it is the final
        // round and a side has reached zero.
        if (round.selfCard[3] == 1 && selfCard.ClanSkillValue < 0)
        {
            yield return StartCoroutine(ShowSkill(1, true));
            if (CheckOver())
            {
                yield break;
            }
        }
        if (round.selfCard[2] == 1 && selfCard.SkillValue < 0)
        {
            yield return StartCoroutine(ShowSkill(0, true));
            if (CheckOver())
            {
                yield break;
            }
        }
        if (round.rivalCard[3] == 1 && rivalCard.ClanSkillValue < 0)
        {
            yield return StartCoroutine(ShowSkill(1, false));
            if (CheckOver())
            {
                yield break;
            }
        }
        if (round.rivalCard[2] == 1 && rivalCard.SkillValue < 0)
        {
            yield return StartCoroutine(ShowSkill(0, false));
            if (CheckOver())
            {
                yield break;
            }
        }

        StartCoroutine(Fight(1.0f));
    }

    /// <summary>
    /// Ends the battle early only on the final round. A zero life in an earlier round does not stop
    /// play, and `ViewResult` is called before returning true so the caller just exits.
    /// </summary>
    private bool CheckOver()
    {
        if (curRound + 1 >= Access.battle.round.Length)
        {
            if (selfLife <= 0 || rivalLife <= 0)
            {
                ViewResult();
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// The ±135.5 offset matches the y positions the two controls are moved to in `Begin`, mapping
    /// card positions into `fightPanel` space.
    /// </summary>
    private Vector3 GetRightPos(Vector3 pos, bool me)
    {
        if(me)
        {
            return pos + new Vector3(0, -135.5f, 0);
        }
        else
        {
            return pos + new Vector3(0, 135.5f, 0);
        }
    }

    /// <summary>
    /// Plays a pop on a clone so the original label stays untouched: it scales to 64 over 0.5
    /// seconds, then to 128 while fading out. The fade's oncomplete calls `CloneCompleteAnim` by
    /// name on this object to destroy the clone.
    /// </summary>
    private void ShowAttackAnim(GameObject original)
    {
        GameObject fgo = Instantiate(original) as GameObject;
        Transform ftf = fgo.transform;
        ftf.parent = original.transform.parent;
        ftf.localPosition = original.transform.localPosition;
        ftf.localRotation = original.transform.localRotation;
        ftf.localScale = original.transform.localScale;
        UILabel label = fgo.GetComponent<UILabel>();
        if (label != null)
        {
            label.depth = 100;
            label.pivot = UIWidget.Pivot.Center;
            label.color = Color.red;
        }
        iTween.ScaleTo(fgo, iTween.Hash("scale", new Vector3(64, 64, 1), "time", 0.5f, "easetype", iTween.EaseType.easeOutExpo));
        iTween.ScaleTo(fgo, iTween.Hash("scale", new Vector3(128, 128, 1), "delay", 0.5f, "time", 0.5f, "easetype", iTween.EaseType.easeInExpo));
        iTween.ColorTo(fgo, iTween.Hash("a", 0, "delay", 0.5f, "time", 0.5f, "easetype", iTween.EaseType.easeInExpo, "oncomplete", "CloneCompleteAnim", "oncompletetarget", gameObject, "oncompleteparams", fgo));
    }
    
    /// <summary>
    /// Invoked only by name from the iTween completion in `ShowAttackAnim`, so renaming it breaks
    /// the cleanup of cloned labels.
    /// </summary>
    private void CloneCompleteAnim(GameObject go)
    {
        Destroy(go);
    }

    /// <summary>
    /// Plays one round's outcome as a timed sequence. Both attacks pop, the loser's card is hit,
    /// darkened and marked, then the winner's damage strikes the loser's life bar and is subtracted
    /// from that side's life.
    /// </summary>
    private IEnumerator Fight(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

		ShowAttackAnim(rivalCard.atkLabel.gameObject);
		ShowAttackAnim(selfCard.atkLabel.gameObject);
        
        yield return new WaitForSeconds(1.2f);

        // The clan attack lands on the losing card, using the winning card's clan for its look.
        BuildSkillAnima("ClanAttack").Play(SkillAnimation.Style.ClanAttack, 27, clanAttackAnim,
										   isRoundWin ? GetRightPos(rivalCard.transform.localPosition, false) : GetRightPos(selfCard.transform.localPosition, true), 0, hitSound, false, isRoundWin ? selfCard.Clan : rivalCard.Clan);
        
        yield return new WaitForSeconds(0.4f);

		iTween.ShakePosition(isRoundWin ? rivalCard.gameObject : selfCard.gameObject, new Vector3(0.03f, 0.03f), 0.2f);

        yield return new WaitForSeconds(0.3f);

        if (isRoundWin)
        {
            rivalCard.DarkMask(true);
        }
        else
        {
            selfCard.DarkMask(true);
        }

        yield return new WaitForSeconds(0.3f);

        if (isRoundWin)
        {
            rivalCard.WinOrLost(false);
            selfCard.WinOrLost(true);
        }
        else
        {
            rivalCard.WinOrLost(true);
            selfCard.WinOrLost(false);
        }

        yield return new WaitForSeconds(0.8f);

        if (isRoundWin)
        {
            rivalCard.Glow(false, false);
        }
        else
        {
            selfCard.Glow(false, true);
        }

        yield return new WaitForSeconds(1.0f);

        if (isRoundWin)
        {
            ShowAttackAnim(selfCard.dmgLabel.gameObject);
        }
        else
        {
            ShowAttackAnim(rivalCard.dmgLabel.gameObject);
        }

        yield return new WaitForSeconds(1.2f);

        // The second strike targets the loser's life bar rather than the card.
        BuildSkillAnima("ClanAttack").Play(SkillAnimation.Style.ClanAttack, 27, clanAttackAnim,
										   isRoundWin ? GetRightPos(rivalLifeBar.cachedTransform.localPosition, false) : GetRightPos(selfLifeBar.cachedTransform.localPosition, true), 0, hitSound, false, isRoundWin ? selfCard.Clan : rivalCard.Clan);
        
        yield return new WaitForSeconds(0.4f);

        iTween.ShakePosition(cam, new Vector3(0.03f, 0.03f), 0.2f);

        // Damage comes from the winning card. For example, if self wins with `FinalDamage` 120,
        // the rival's life drops by 120.
        int dmg = isRoundWin ? selfCard.FinalDamage : rivalCard.FinalDamage;
        FiguresShow.Begin(fightPanel, selfLifeLabel.font, Color.red,
			isRoundWin ? GetRightPos(rivalLifeBar.transform.localPosition, false) : GetRightPos(selfLifeBar.transform.localPosition, true), 32, "-" + (dmg)
            , 2.0f, 0.0f, FiguresShow.ShowStyle.Bomb, 1);
       
        yield return new WaitForSeconds(0.5f);

        // `!isRoundWin` selects the losing side: a self win passes false, so the rival's life
        // changes.
        LifeChange(!isRoundWin, -dmg, 0.5f);

        yield return new WaitForSeconds(1.0f);

        if (isRoundWin)
        {
            selfCard.Glow(false, true);
        }
        else
        {
            rivalCard.Glow(false, false);
        }


        StartCoroutine(OnDamageDone());
    }

    /// <summary>
    /// After a pause, advances to the next round or shows the result once every round in
    /// `Access.battle.round` has played.
    /// </summary>
    private IEnumerator OnDamageDone()
    {
        yield return new WaitForSeconds(1.35f);

        curRound++;

		if (curRound < Access.battle.round.Length)
		{
			StartCoroutine(BeginFight());
		}
		else
		{
			ViewResult();
		}
    }
    
	/// <summary>
	/// Snaps both bars to the last round's stored life, overriding any animated value. For example,
	/// 300 of a starting 1200 gives a bar width of 0.25.
	/// </summary>
	private void ViewResult()
	{
        int lastRound = Access.battle.round.Length - 1;
        selfLifeLabel.text = Access.battle.round[lastRound].selfLife.ToString();
        selfLifeBar.uvRect = new Rect(0, 0, (float)Access.battle.round[lastRound].selfLife / Access.battle.userInfo[0].life, 1);
        rivalLifeLabel.text = Access.battle.round[lastRound].rivalLife.ToString();
        rivalLifeBar.uvRect = new Rect(0, 0, (float)Access.battle.round[lastRound].rivalLife / Access.battle.userInfo[1].life, 1);
        
        // `Dispose` stops every coroutine, including the one that may have called this through
        // `CheckOver`, and resets the round state.
        Dispose();
        ShowMask(true);
        // A first win on a map stage whose sub level is at or past the record length plays the
        // plot prefab and returns early, skipping both the level-up and the result screen.
        if (Access.battle.result > 0 && IsMap && isFirst)
        {
            isFirst = false;
            if (subLevel >= Access.levelRecord.record.Length)//无数据库，后面关卡为零
            {
                GameObject go = NGUITools.AddChild(gameObject, Resources.Load("Prefab/Plot") as GameObject, string.Empty);
                go.name = "plot";
                go.transform.localPosition = new Vector3(0, 0, -15);
                go.GetComponent<BattlePlot>().Begin(mainLevel);
                return;
            }
        }

		// A level gain is applied locally: the level is capped at `GameData.MaxLevel`, life and
		// copper rewards are added, and the upgrade prefab is shown for four seconds before
		// `ResultInit` opens the result.
		if(Access.battle.level > Access.user.level) {
			Access.user.level = (uint)Access.battle.level;
			if(Access.user.level > GameData.MaxLevel) Access.user.level = GameData.MaxLevel;
			Access.user.life += Access.battle.levelLife;
			Access.user.copper += Access.battle.levelCopper;
			levelUpgrade = (GameObject)Instantiate(levelUpgradePerfab);
			Transform t = levelUpgrade.transform;
			t.parent = this.transform;
			t.localPosition = new Vector3(0f, 0f, -12f);
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			Invoke("ResultInit" , 4f);
		}else{
			result.Init();
		}
	}
	/// <summary>
	/// Runs through `Invoke` four seconds after the level-up prefab is created; it removes the
	/// prefab if present and then opens the result.
	/// </summary>
	private void ResultInit(){
		if(levelUpgrade != null) {
			Destroy(levelUpgrade);
		}
		result.Init();
	}
    
    /// <summary>
    /// Occupied slots show the treasure's name, rarity colour, type and intro. An empty slot shows
    /// its slot type from `index + 1`; for example, slot 4 gives index 1 and type 2.
    /// </summary>
    private void ClickTreasure(MouseEventForward mef)
    {
        int slot = (int)mef.Param;
        int index = slot > 2 ? slot - 3 : slot;
        int treasureSN = Access.battle.userInfo[slot > 2 ? 1 : 0].treasure[index];
        if (treasureSN > 0)
        {
            GameData.Treasure treasure = GameData.GetTreasure(treasureSN);
            string title = GameData.GetRareColorString(treasure.attribute[0]) + treasure.name;
            string intro = "类型:" + GameData.GetTreasueType(treasure.attribute[2]);
            intro += "\n效果:" + treasure.intro;
            Messenger.Broadcast<string, string>(MessageType.TipTool, title, intro);
        }
        else
        {
            Messenger.Broadcast<string>(MessageType.TipTool, "[@]" + GameData.GetTreasueType(index + 1) + "槽");
        }
    }

    /// <summary>
    /// The parameter set in `Start` picks the self or rival wording of the life tooltip.
    /// </summary>
    private void ClickLifeLabel(MouseEventForward mef)
    {
        bool isMine = (bool)mef.Param;
        Messenger.Broadcast<string>(MessageType.TipTool, "[@]" + (isMine ? "您" : "对手") + "的魂值，战斗结束后，魂值多的一方获胜。");
    }

    /// <summary>
    /// Skill type 0 uses the card's personal skill and 1 its clan skill. Clan values are
    /// percentages converted against a base value, while personal values are applied as given.
    /// </summary>
    private IEnumerator ShowSkill(int skillType, bool isMine)
    {
        Card card = isMine ? selfCard : rivalCard;
        Card reCard = isMine ? rivalCard : selfCard;
        string code = skillType == 0 ? card.SkillCode : card.ClanSkillCode;
        int value = skillType == 0 ? card.SkillValue : card.ClanSkillValue;

        // 技能发动
        if (skillType == 0)
        {
            // The personal trigger plays below the card, while the clan trigger plays at the clan
            // icon. They use different waits of 1.7 and 1 second before the effect.
            skill.Play(SkillAnimation.Style.Trigger, 18, battleAnim, GetRightPos(card.CacheTransform.localPosition, isMine) + new Vector3(0, -90, -1), 0f, null, true, 1);
            yield return new WaitForSeconds(1.7f);
        }
        else
        {
            skill.Play(SkillAnimation.Style.ClanTrigger, 15, battleAnim, GetRightPos(card.CacheTransform.localPosition + card.clanIcon.cachedTransform.localPosition, isMine) + new Vector3(0, 0, -1), 0f, null, true, 1);
            yield return new WaitForSeconds(1f);
        }

        // Unrecognised codes play only the trigger animation and change nothing.
        switch (code)
        {
            case "soa": // 禁Skill
            case "sob": // 禁种族
                skill.Play(SkillAnimation.Style.BanSkill, 15, skillBanAnim, GetRightPos(reCard.CacheTransform.localPosition, !isMine) + new Vector3(0, 0, -1), 0f, null, true, 1);
                yield return new WaitForSeconds(1.46f);
                // One ban code greys the opposing card's skill label, and the other sets the
                // opponent's clan status to 2.
                if (code == "soa")
                {
                    reCard.skillLabel.color = Color.grey;
                }
                if (code == "sob")
                {
                    reCard.ClanSkillStatus = 2;
                }
                break;
            case "attack": //攻擊
                if (value > 0) // 增加
                {
                    if (skillType == 1)
                    {
                        // For example, a clan value of 15 on attack 200 gives RoundToInt(30) = 30
                        // added to the card's own attack.
                        value = Mathf.RoundToInt(card.Attack * value * 0.01f);
                    }
                    skill.Play(SkillAnimation.Style.AttackAdd, 15, attackSkillAnim, GetRightPos(card.CacheTransform.localPosition, isMine) + new Vector3(0, 0, -1), 0f, null, true, 1);
                    FiguresShow.Begin(fightPanel, font, Color.green, GetRightPos(card.CacheTransform.localPosition, isMine) + new Vector3(-30, -42, -1), 32, "攻+" + value, 0.75f, 1.2f, FiguresShow.ShowStyle.Bomb);
                    card.AddAttackTween(value, 0.5f, 1.2f);
                    yield return new WaitForSeconds(1.51f);
                }
                else if (value < 0) // 衰弱
                {
                    if (skillType == 1)
                    {
                        // Reductions scale against the opposing card. For example, -20 on an
                        // attack of 150 gives -30, applied to that card.
                        value = Mathf.RoundToInt(reCard.Attack * value * 0.01f);
                    }
                    skill.Play(SkillAnimation.Style.AttackReduce, 15, attackSkillAnim, GetRightPos(reCard.CacheTransform.localPosition, !isMine) + new Vector3(0, 0, -1), 0f, null, true, 1);
                    FiguresShow.Begin(fightPanel, font, Color.red, GetRightPos(reCard.CacheTransform.localPosition, !isMine) + new Vector3(-30, -42, -1), 32, "攻" + value, 1.5f, 0.73f, FiguresShow.ShowStyle.Bomb);
                    reCard.AddAttackTween(value, 0.5f, 0.73f);
                    yield return new WaitForSeconds(1.04f);
                }
                break;
            case "damage": // 伤害
                if (value > 0) // 增加
                {
                    if (skillType == 1)
                    {
                        value = Mathf.RoundToInt(card.Damage * value * 0.01f);
                    }
                    skill.Play(SkillAnimation.Style.DamageAdd, 16, damageAddSkillAnim, GetRightPos(card.CacheTransform.localPosition, isMine) + new Vector3(0, 0, -1), 0f, null, true, 1);
                    FiguresShow.Begin(fightPanel, font, Color.green, GetRightPos(card.CacheTransform.localPosition, isMine) + new Vector3(30, -42, -1), 32, "伤+" + value, 1.5f, 1f, FiguresShow.ShowStyle.Bomb);
                    card.AddDamageTween(value, 0.5f, 1f);
                    yield return new WaitForSeconds(1.31f);
                }
                else if (value < 0) // 削弱
                {
                    if (skillType == 1)
                    {
                        value = Mathf.RoundToInt(reCard.Damage * value * 0.01f);
                    }
                    skill.Play(SkillAnimation.Style.DamageReduce, 14, damageReduceSkillAnim, GetRightPos(reCard.CacheTransform.localPosition, !isMine) + new Vector3(0, 0, -1), 0f, null, true, 1);
                    FiguresShow.Begin(fightPanel, font, Color.red, GetRightPos(reCard.CacheTransform.localPosition, !isMine) + new Vector3(30, -42, -1), 32, "伤" + value, 1.5f, 1f, FiguresShow.ShowStyle.Bomb);
                    reCard.AddDamageTween(value, 0.5f, 1f);
                    yield return new WaitForSeconds(1.31f);
                }
                break;
            case "life":  // 生命
                // 基础
                if (value > 0)// 增加
                {
                    if (skillType == 1)
                    {
                        // Clan life gains are a percentage of the caster side's starting life. For
                        // example, 10 on 1200 adds 120.
                        value = Mathf.RoundToInt((isMine ? Access.battle.userInfo[0].life : Access.battle.userInfo[1].life) * value * 0.01f);
                    }
                    Vector3 pos = new Vector3(-377.5f, isMine ? -191 : 191, 0);
                    skill.Play(SkillAnimation.Style.LifeAdd, 14, lifeSkillAnim, pos, 0f, null, true, 1);
                    FiguresShow.Begin(fightPanel, font, Color.green, pos + new Vector3(0, isMine ? 30 : -30, 0), 32, "魂+" + value, 1.5f, 1f, FiguresShow.ShowStyle.Bomb);
                    LifeChange(isMine, value, 0.5f, 1f);
                    yield return new WaitForSeconds(1.45f);
                }
                else if (value < 0) // 削弱
                {
                    if (skillType == 1)
                    {
                        // Clan life losses use the opponent's starting life and apply to the
                        // opponent, shown at the opponent's bar position.
                        value = Mathf.RoundToInt((isMine ? Access.battle.userInfo[1].life : Access.battle.userInfo[0].life) * value * 0.01f);
                    }
                    Vector3 pos = new Vector3(-377.5f, isMine ? 191 : -191, 0);
                    skill.Play(SkillAnimation.Style.LifeReduce, 5, lifeSkillAnim, pos, 0f, null, true, 1);
                    FiguresShow.Begin(fightPanel, font, Color.red, pos + new Vector3(0, isMine ? -30 : 30, 0), 32, "魂" + value, 1.5f, 0.6f, FiguresShow.ShowStyle.Bomb);
                    LifeChange(!isMine, value, 0.5f, 0.6f);
                    yield return new WaitForSeconds(0.91f);
                }
                break;
        }
    }

    /// <summary>
    /// Updates the life field at once and animates the label from the old value to the new one,
    /// clamped so life never goes below zero. For example, 500 with a delta of -700 ends at 0.
    /// </summary>
    private void LifeChange(bool isMine, int lifeDelta, float time, float delay = 0)
    {
        if (isMine)
        {
            int from = selfLife;
            int to = selfLife + lifeDelta;
            if (to < 0)
            {
                to = 0;
            }
            selfLife = to;
            iTween itn = selfLifeLabel.GetComponent<iTween>();
            // If a value tween is already running on the label, it is retargeted and lengthened
            // instead of stacking a second tween that would fight over the label.
            if (itn != null && itn.IsValueTo && itn.isRunning)
            {
                itn.ValueToVal = to;
                itn.time = itn.time + time;
            }
            else
            {
                iTween.ValueTo(selfLifeLabel.gameObject, iTween.Hash("from", from, "to", to, "delay", delay, "time", time, "easetype", iTween.EaseType.easeInOutSine, "onupdate", "OnSelfLifeChange", "onupdatetarget", gameObject));
            }
        }
        else
        {
            int from = rivalLife;
            int to = rivalLife + lifeDelta;
            if (to < 0)
            {
                to = 0;
            }
            rivalLife = to;
            iTween itn = rivalLifeLabel.GetComponent<iTween>();
            if (itn != null && itn.IsValueTo && itn.isRunning)
            {
                itn.ValueToVal = to;
                itn.time = itn.time + time;
            }
            else
            {
                iTween.ValueTo(rivalLifeLabel.gameObject, iTween.Hash("from", from, "to", to, "delay", delay, "time", time, "easetype", iTween.EaseType.easeInOutSine, "onupdate", "OnRivalLifeChange", "onupdatetarget", gameObject));
            }
        }
    }

    /// <summary>
    /// Life can exceed the starting value after soul or treasure gains, so the bar fraction is
    /// capped at 1. For example, 1500 of 1200 gives 1.25, capped to 1.
    /// </summary>
    void OnSelfLifeChange(float val)
    {
        float uv = val / Access.battle.userInfo[0].life;
        if (uv > 1)
        {
            uv = 1;
        }
        selfLifeBar.uvRect = new Rect(0, 0, uv, 1);
        // The label shows the truncated tween value, so it ends on the exact integer target once
        // the tween completes.
        selfLifeLabel.text = ((int)val).ToString();
    }

    void OnRivalLifeChange(float val)
    {
        float uv = val / Access.battle.userInfo[1].life;
        if (uv > 1)
        {
            uv = 1;
        }
        rivalLifeBar.uvRect = new Rect(0, 0, uv, 1);
        rivalLifeLabel.text = ((int)val).ToString();
    }
    
    /// <summary>
    /// Activation happens only when showing. Hiding just plays the alpha tween in the other
    /// direction and leaves the object active.
    /// </summary>
    public void ShowMask(bool flag)
    {
        if(flag)
        {
            mask.SetActiveRecursively(flag);
        }
        mask.GetComponent<TweenAlpha>().Play(flag);
    }
        
    /// <summary>
    /// Applies one colour to every `UIWidget` in the object's children and does nothing when none
    /// are found.
    /// </summary>
    private void SetColor(GameObject go, Color color)
    {
        UIWidget[] uiWidgets = go.GetComponentsInChildren<UIWidget>();
        if (uiWidgets == null || uiWidgets.Length == 0)
        {
            return;
        }
        foreach (UIWidget uiWidget in uiWidgets)
        {
            uiWidget.color = color;
        }
    }

    /// <summary>
    /// Each call creates a new `SkillAnimation` object under `fightPanel`, with its completion
    /// callback cleared.
    /// </summary>
    private SkillAnimation BuildSkillAnima(string name)
    {
        GameObject go = new GameObject(name);
        Transform tf = go.transform;
		tf.parent = fightPanel;
        tf.localScale = Vector3.one;
        SkillAnimation skillAnim = go.AddComponent<SkillAnimation>();
        skillAnim.OnSkillDone = null;
        return skillAnim;
    }

    /// <summary>
    /// Undoes per-battle runtime state so `Begin` or `OnExit` starts from a known baseline. The
    /// loaded atlases stay alive until `ClearMat`.
    /// </summary>
    private void Dispose()
    {
		CancelInvoke("EnableViewResult");
        StopAllCoroutines();
        ShowMask(false);
        if (result.gameObject.active)
        {
            result.Exit();
        }
        skill.gameObject.active = false;
        if (selfCard != null)
        {
            selfCard.Glow(false, true);
        }
        if (rivalCard != null)
        {
            rivalCard.Glow(false, false);
        }
        selfCard = null;
        rivalCard = null;
        selfLife = 0;
        rivalLife = 0;
        curRound = 0;
        isRoundWin = false;
    }

    public void Exit()
    {
        // The controls slide out over 0.3 seconds, the same delay used for `OnExit`.
        iTween.MoveTo(selfControl, iTween.Hash("y", -450, "time", 0.3f, "islocal", true, "easetype", iTween.EaseType.easeInOutSine));
        iTween.MoveTo(rivalControl, iTween.Hash("y", 450, "time", 0.3f, "islocal", true, "easetype", iTween.EaseType.easeInOutSine));
        (FindObjectOfType(typeof(MusicPlayer)) as MusicPlayer).ChangeMusic(MusicType.Background);
        Invoke("OnExit", 0.3f);
    }

    /// <summary>
    /// Cards are put back on their battle x columns at their base y with z 0, the view is hidden,
    /// and the atlases are freed before `Resources.UnloadUnusedAssets` releases anything left
    /// unreferenced.
    /// </summary>
    private void OnExit()
    {
        Dispose();
        for (int i = 0; i < 4; ++i)
        {
            selfCards[i].CacheTransform.localPosition = new Vector3(selfCards[i].battlePos.x, -13.5f, 0);
            selfCards[i].WinOrLost(true, true);
            rivalCards[i].CacheTransform.localPosition = new Vector3(rivalCards[i].battlePos.x, 13.5f, 0);
            rivalCards[i].WinOrLost(true, true);
        }
        gameObject.SetActiveRecursively(false);

        ClearMat();
        Resources.UnloadUnusedAssets();
        (FindObjectOfType(typeof(MainHallManager)) as MainHallManager).BattleReturn();
    }

    public bool IsGrab
    {
        get
        {
            return isGrab;
        }
    }
    public bool IsMaze
    {
        get
        {
            return isMaze;
        }
    }
    public bool IsBoss
    {
        get
        {
            return isBoss;
        }
    }

    /// <summary>
    /// True only for a positive serial, so the default -1 and a zero value both count as not babel.
    /// </summary>
    public bool IsBabel
    {
        get
        {
            return babelSN > 0;
        }
    }
    public int BabelSN
    {
        get
        {
            return babelSN;
        }
    }

    /// <summary>
    /// Requires both levels to be positive; mode "1" with an unparsable sub level therefore does
    /// not load map rival cards.
    /// </summary>
    public bool IsMap
    {
        get
        {
            return mainLevel > 0 && subLevel > 0;
        }
    }

    public int MainLevel
    {
        get
        {
            return mainLevel;
        }
    }

    public int SubLevel
    {
        get
        {
            return subLevel;
        }
    }
}
