/*
 * Runs the four-slot card group window. Initialization either enters at once with cached
 * Access.group data or fetches it with Client.GetCardGroup, polling Access.optionFlag; ApplyCards
 * then fills each Card and its role texture. Slots change by dragging cards onto each other
 * (OnDragCard reorders the cards array), by clicking a slot while a card is selected (initValue
 * 125), or through ReplaceCard and the card window (AddMember). SaveGroup sends the slot order
 * when it differs from Access.group and no save is pending, and SaveSuccess copies the slots back
 * so both agree.
 */
using UnityEngine;
using System.Collections;

public class WinGroup : WinForm
{
	public enum OprationMode { ShowOn = 126, AddMember = 127 }
	public MouseEventForward btnHelp;
	public UIPanel panel;
	public Card[] cards;
	public GameObject btn_strengthen, btn_succinct, btn_synthesis, btn_altar;
	/// <summary>
	/// isSaving blocks overlapping saves; isReplace keeps the window alive while another window
	/// picks a replacement.
	/// </summary>
	bool isSaving = false, isReplace = false;
	Rect[] cardBounds;
	int selectIdx = -1;//当前上阵位置
	// Use this for initialization
	void Start ()
	{
		btnHelp.SetClick( Help );
		btn_strengthen.GetComponent<MouseEventForward>().SetClick( ToStrengthen );
		btn_succinct.GetComponent<MouseEventForward>().SetClick( ToSuccinct );
		btn_synthesis.GetComponent<MouseEventForward>().SetClick( ToSynthesis );
		btn_altar.GetComponent<MouseEventForward>().SetClick( ToAltar );
		cardBounds = new Rect[4];
		for( int i = 0; i < 4; ++i )
		{//记录上阵位置及范围
			// Each slot rect is 159 by 212 centred on the card: a card at (100, 0) gives
			// Rect(20.5, -106, 159, 212) with centre (100, 0).
			cardBounds[i] = new Rect( cards[i].CacheTransform.localPosition.x-79.5F, cards[i].CacheTransform.localPosition.y-106.0F, 159.0F, 212.0F );
			cards[i].GetComponent<UIDragObject>().onDragStatus = OnDragCard;
		}
	}
	
	public override void Initialization (int value)
	{
		base.CancelInvoke( "DestroySelf" );
		Dispose();
		initValue = value;
		// NeedGetGroupData is true only when cached data is complete (no zero SN or DB entry,
		// levels present), so only then is the fetch skipped.
		if( NeedGetGroupData && ( value == (int)OprationMode.ShowOn || value == (int)OprationMode.AddMember ) )
		{
			Enter ();
		}
		else
		{
			Manager.StartCoroutine( GetGroupInfo() );
		}
	}
	
	IEnumerator GetGroupInfo()
	{
		float timeout = 0.0F;
		Access.optionFlag = 0;
		Messenger.Broadcast<string>( MessageType.AppStatusBarEnter, "努力加载中..." );
		Client.GetCardGroup();
		while( Access.optionFlag == 0 )
		{
			timeout += 0.1F;
			// About 300 polls (30 s) without a reply give up; a window that never opened is
			// destroyed.
			if( timeout > 30.0F )
			{
				if( ! Active )
				{
					DestroySelf();
				}
				yield break;
			}
			yield return new WaitForSeconds( 0.1F );
		}
		Messenger.Broadcast( MessageType.AppStatusBarExit );
		if( Access.optionFlag > 0 )
		{
			ApplyCards();
			if( ! Active )
			{
				Enter();
			}
		}
		else if( Access.optionFlag < 0 )
		{
			if( ! Active )
			{
				DestroySelf();
			}
		}
	}
	
	void ApplyCards()
	{
		for( int i = 0, len = cards.Length; i < len; ++i )
		{
			// Group arrays shorter than cards throw IndexOutOfRange; such slots are reset to zeros
			// with role 0.
			try
			{
				cards[i].Init( Access.group.cardDB[i], //dbsn
				              Access.group.attack[i],
				              Access.group.damage[i],
				              Access.group.cardLv[i],	//level
				              Access.group.starLv[i],	//star
				              Access.group.skillValue[i], //skillLv
				              Access.group.cardSN[i]		//sn
				             );
				if( cards[i].role.material != null )
				{
					if( cards[i].role.material.mainTexture != null )
					{
						// Positive instance IDs are treated as loaded assets and unloaded, others
						// as runtime objects and destroyed.
						if( cards[i].role.material.mainTexture.GetInstanceID() > 0 )
						{
							Resources.UnloadAsset(cards[i].role.material.mainTexture);
						}
						else
						{
							Destroy( cards[i].role.material.mainTexture );
						}
					}
		            Destroy( cards[i].role.material );
				}
				// Each slot gets a fresh material so the old one and its texture can be released
				// above.
				cards[i].role.material = new Material( Shader.Find("Unlit/Transparent Colored") );
				cards[i].role.material.mainTexture = GameData.LoadRole( cards[i].DBSN );
				cards[i].Click = OnClickCard;
			}
			catch( System.IndexOutOfRangeException )
			{
				cards[i].Init( 0, 0,0,0,0,0,0 );
				cards[i].role.mainTexture = GameData.LoadRole( 0 );
			}
		}
	}
	
	void ApplyCard( Card card, CardData data )
	{
		// The same SN means nothing changed, so there is no reload and no save.
		if( card.SN == data.sn )
		{
			return;
		}
		card.Init( data );
		if( card.role.material != null )
		{
			if( card.role.material.mainTexture != null )
			{
				if( card.role.material.mainTexture.GetInstanceID() > 0 )
				{
					Resources.UnloadAsset(card.role.material.mainTexture);
				}
				else
				{
					Destroy( card.role.material.mainTexture );
				}
			}
            Destroy( card.role.material );
		}
		card.role.material = new Material( Shader.Find("Unlit/Transparent Colored") );
		card.role.material.mainTexture = GameData.LoadRole( card.DBSN );
		SaveGroup();
	}
	
	void ApplyCard( int index, CardData data )
	{
		// Rejects slots outside 0 to 3 and selections without an SN or a DB number.
		if( index < 0 || index > 3 || data.sn == 0 || data.dbsn == 0 )
		{
			Debug.LogWarning( "配置卡牌出现数据错误！" );
			return;
		}
		ApplyCard( cards[index], data );
	}
	
	protected override IEnumerator OnEnter ()
	{
		// selectIdx survives Dispose, so the slot chosen in ReplaceCard is filled when the card
		// window returns here in AddMember mode.
		if( initValue == (int)OprationMode.AddMember && selectIdx >= 0 && Access.selectData.sn > 0 && cards[selectIdx].SN != Access.selectData.sn )
		{
			ApplyCard( selectIdx, Access.selectData );
			selectIdx = -1;
			initValue = 0;
		}
		else if( NeedApplyCard )
		{
			// Any slot with a zero SN or DB number triggers a full refill from Access.group.
			ApplyCards();
		}
		yield return new WaitForSeconds(0.2F);
		Manager.ChangeCurWinForm( this );
		switch( GameData.User.tutorial )
		{
		case 15://点击第四张战灵
			StartCoroutine( Tutorial.PlayTutorial( gameObject, cards[3].transform ) );
			break;
		case 18://npc战斗之前的提示
			StartCoroutine( Tutorial.PlayTutorial( gameObject, GameData.GetTutorialNpc("npc"), cards[3].transform ) );
			break;
		case 30://灵之阵中的血之祭坛
			if( Access.user.level == 5 )
			{
				StartCoroutine( Tutorial.PlayTutorial( gameObject, cards[2].transform ) );
			}
			break;
		}
	}
	
	public override void Exit ()
	{
		// During a replacement the window is neither saved nor scheduled for destruction, so it
		// can still receive the chosen card.
		if( !isReplace || selectIdx < 0 )
		{
			Invoke( "DestroySelf", 10.0F );
			SaveGroup();
		}
		Active = false;
		Dispose();
		Resources.UnloadUnusedAssets();
	}
	
	public override void Dispose ()
	{
		initValue = 0;
		isSaving = false;
		isReplace = false;
		// Moves each card's widgets from its temporary drag panel back to the shared panel and
		// snaps the card to its slot centre; cardBounds is null until Start runs.
		for( int i = 0; i < 4; ++i )
		{
			UIPanel tp = cards[i].GetComponent<UIPanel>();
			if( tp != null )
			{
				UIWidget[] ws = cards[i].GetComponentsInChildren<UIWidget>();
				foreach( UIWidget w in ws )
				{
					tp.RemoveWidget( w );
					panel.AddWidget( w );
				}
				Destroy( tp );
			}
			if( cardBounds != null )
			{
				// Rect.center converts to a Vector3 with z 0, which also undoes the -1 z added
				// when dragging starts.
				cards[i].CacheTransform.localPosition = cardBounds[i].center;
			}
		}
	}
	
	void OnDragCard( UIDragObject cardDrag, int status )
	{
		switch( status )
		{
		case 0://开始拖动
			// The dragged card gets its own panel so its widgets draw apart from the shared panel,
			// and it moves 1 closer in z.
			UIPanel temp = cardDrag.GetComponent<UIPanel>();
			if( temp == null )
			{
				temp = cardDrag.gameObject.AddComponent<UIPanel>();
			}
			UIWidget[] widgets = cardDrag.GetComponentsInChildren<UIWidget>();
			foreach( UIWidget w in widgets )
			{
				panel.RemoveWidget( w );
				temp.AddWidget( w );
			}			
			cardDrag.target.localPosition += new Vector3(0, 0, -1);
			for( int i = 0; i < 4; ++i )
			{
				if( cardDrag.target == cards[i].CacheTransform )
				{
					selectIdx = i;
					break;
				}
			}
			break;
		case 1://拖动中
			for( int i = 0; i < 4; ++i )
			{
				if( i == selectIdx )
				{
					continue;
				}
				// Entering another slot's rect shifts the cards in between toward the vacated
				// slot. Dragging from slot 0 into slot 2: cards[0] becomes the old cards[1] and
				// springs to slot 0, cards[1] becomes the old cards[2] and springs to slot 1, and
				// the dragged card takes index 2.
				if( cardBounds[i].Contains(cardDrag.target.localPosition) )
				{
					if( i > selectIdx )
					{
						for( int j = selectIdx; j < i; ++j )
						{
							cards[j] = cards[j+1];
							SpringPosition.Begin( cards[j+1].gameObject, cardBounds[j].center, 13F ).onFinished = null;
						}
					}
					else
					{
						for( int j = selectIdx; j > i; --j )
						{
							cards[j] = cards[j-1];
							SpringPosition.Begin( cards[j-1].gameObject, cardBounds[j].center, 13F ).onFinished = null;
						}
					}
					cards[i] = cardDrag.GetComponent<Card>();
					selectIdx = i;
					break;
				}
			}
			break;
		case 2://拖动结束
			// BackPosition returns the widgets to the shared panel once the spring settles.
			SpringPosition.Begin( cardDrag.gameObject, cardBounds[selectIdx].center, 13F ).onFinished = BackPosition;
			selectIdx = -1;
			break;
		}
	}
	
	void BackPosition( SpringPosition sp )
	{
		UIPanel temp = sp.GetComponent<UIPanel>();
		if( temp != null )
		{
			UIWidget[] widgets = sp.GetComponentsInChildren<UIWidget>();
			foreach( UIWidget w in widgets )
			{
				temp.RemoveWidget( w );
				panel.AddWidget( w );
			}
			Destroy( temp );
		}
	}
	
	void OnClickCard( Card card )
	{
		if( initValue == 125 && Access.selectData.sn > 0 && Access.selectData.dbsn > 0 )
		{
			// A kind may not appear twice in the group, except when it replaces a card of the same
			// kind.
			if( CheckRepeat( Access.selectData.dbsn ) && card.DBSN != Access.selectData.dbsn )
			{
				Messenger.Broadcast( MessageType.SystemBoxEnter, "你的战组中已存在此类战灵！\n请重新选择。" );
				return;
			}
			// Applies only if the clicked card is one of the four slots.
			for( int i = 0; i < 4; ++i )
			{
				if( cards[i] == card )
				{
					ApplyCard( card, Access.selectData );
					break;
				}
			}
			initValue = 0;
		}
		else
		{
			Manager.CardOption.ShowCard( card );
		}
	}
	
	public bool CheckRepeat( ushort dbsn )
	{
		for( int i = 0; i < 4; ++i )
		{
			if( cards[i].DBSN == dbsn )
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// 卡牌替换
	/// </summary>
	/// <param name="cardSN"></param>
	public void ReplaceCard( uint cardSN )
	{
		selectIdx = -1;
		for( int i = 0; i < 4; ++i )
		{
			if( cards[i].SN == cardSN )
			{
				selectIdx = i;
				break;
			}
		}
		//待替换的战灵
		if( selectIdx < 0 )
		{
			return;
		}
		// Opens the card window in AddMember mode; OnEnter applies the pick to selectIdx on
		// return.
		isReplace = true;
		Manager.ShowWinForm( WinFormStyle.WinCard, (int)OprationMode.AddMember );
	}
	
	void SaveGroup()
	{
		// isSaving blocks a second request until the server's answer (SaveSuccess) or Dispose clears it.
		if( !isSaving && CheckChange )
		{
			// Sends slot SNs in the current order, including any reordering from dragging.
			uint[] newSN = new uint[4];
			for( int i = 0; i < 4; ++i )
			{
				newSN[i] = cards[i].SN;
			}
			isSaving = true;//正在保存中
			Client.SetCardGroup( newSN );
		}
	}
	
	public void SaveSuccess()
	{
		isSaving = false;
		// Copying the slots into Access.group makes CheckChange false until the next edit.
		for( int i = 0; i < 4; ++i )
		{
			Access.group.cardDB[i] = cards[i].DBSN;
			Access.group.cardLv[i] = cards[i].Level;
			Access.group.attack[i] = cards[i].Attack;
			Access.group.damage[i] = cards[i].Damage;
			Access.group.skillValue[i] = (ushort)cards[i].SkillValue;
			Access.group.starLv[i] = cards[i].StarLevel;
			Access.group.cardSN[i] = cards[i].SN;
		}
		foreach( Card c in cards )
		{
			c.FightFlag.ToString();
		}
	}
	
	void Help()
	{
		Manager.Help.Enter( "5|3" );//大厅主界面 战组
	}
	
	void Return()
	{
		SaveGroup();
		// In mode 125 the previously recorded window is restored unless it was Home.
		if( initValue == 125 && Access.winRecord != WinFormStyle.Home )
		{
			Manager.ShowRecordWin();
		}
		else
		{
			Manager.ToHome();
		}
	}
	
	void Home()
	{
		SaveGroup();
		Manager.ToHome();
	}
	
	void ToStrengthen()//强化
	{
		Manager.ShowWinForm( WinFormStyle.WinStrengthen, 1 );
	}
	
	void ToSuccinct()//60级强化
	{
		Manager.ShowWinForm( WinFormStyle.WinStrengthen, 2 );
	}
	
	void ToSynthesis()//升星
	{
		Manager.ShowWinForm( WinFormStyle.WinUpStar, 0 );
	}
	
	void ToAltar()//献祭
	{
		Manager.ShowWinForm( WinFormStyle.WinUpSoul, 0 );
	}
	
	bool NeedGetGroupData
	{
		get
		{
			// Null arrays pass these checks; any zero SN or DB entry means the cache is
			// incomplete.
			if( Access.group.cardSN != null )
			{
				foreach( uint sn in Access.group.cardSN )
				{
					if( sn == 0 )
					{
						return false;
					}
				}
			}		
			if( Access.group.cardDB != null )
			{
				foreach( ushort db in Access.group.cardDB )
				{
					if( db == 0 )
					{
						return false;					
					}
				}
			}
			
			return ( Access.group.cardLv != null );
		}
	}
	
	bool NeedApplyCard
	{
		get
		{
			for( int i = 0; i < 4; ++i )
			{
				if( cards[i].SN == 0 || cards[i].DBSN == 0 )
				{
					return true;
				}
			}
			return false;
		}
	}
	
	public MainHallManager Manager
	{
		get
		{
			// Finds the manager again when the cached one is missing or of another type.
			if( manager == null || !( manager is MainHallManager ) )
			{
				manager = FindObjectOfType( typeof(MainHallManager) ) as MainHallManager;
			}
			return manager as MainHallManager;
		}
	}

	public bool CheckChange
	{
		get
		{
			for( int i = 0; i < 4; ++i )
			{
				// A missing or short cardSN array counts as changed.
				try
				{
					if( cards[i].SN != Access.group.cardSN[i] )
					{
						return true;
					}
				}
				catch
				{
					return true;
				}
			}
			return false;
		}
	}
}
