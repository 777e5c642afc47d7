/*
 * Runs the first-play scene: a cross-fading background intro plays, then the player picks one of
 * four roles, the server is asked for that role's starter cards, and the cards are shown. Start
 * waits for the Play coroutine before wiring the role buttons, so role clicks have no handler
 * until the intro ends. ClickRole switches the highlight children held in mRole, and BtnChoose
 * uses the active highlight to start OnSelect, which polls Access.optionFlag after each Client
 * request. On success iTween slides the chosen role and calls RoleMoveEnd, which builds three
 * cards from Access.tiroCard; BtnStart then leaves the scene.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 首次游戏场景管理
/// </summary>
public class FirstManager : MonoBehaviour
{
	// animation parts
	public GameObject Backgroud;
	/// <summary>
	/// Background frames faded by Play, where each one fades out while the next one fades in.
	/// </summary>
	public GameObject[] bg_anim;
	// man parts
	public GameObject FirstPanel;
	/// <summary>
	/// Role buttons indexed 0 to 3; button i needs a child named role_i, which Start looks up.
	/// </summary>
	public GameObject[] role;
	public GameObject btn_choose;
	public GameObject btn_start;
	// end
	public GameObject show;
	public GameObject role_name;
	public GameObject show_go;
	/// <summary>
	/// Highlight child of each role button; after a click exactly one is active, and BtnChoose
	/// reads that as the selection.
	/// </summary>
	private GameObject[] mRole;
	
	/// <summary>
	/// Divides Play's timings; Click raises it from 1.0 to 1.25, and only when it is still 1.0.
	/// </summary>
	private float speed = 1.0f;

	private void Awake()
	{
	}

	private IEnumerator Start()
	{
		Messenger.Broadcast(MessageType.AppStatusBarExit);
		// The panel is shown and the buttons are wired only after the intro coroutine finishes.
		yield return StartCoroutine(Play());

		FirstPanel.SetActiveRecursively(true);
		role_name.SetActiveRecursively(false);
		show_go.SetActiveRecursively(false);

		mRole = new GameObject[ 4 ];
		for( int i = 0; i < 4; ++i)
		{
			role[ i ].GetComponent<UIEventListener>().onClick = ClickRole;
			mRole[ i ] = role[ i ].transform.FindChild("role_"+i).gameObject;
			mRole[ i ].SetActiveRecursively(false);
			// Removing the iTween stops any tween left on the highlight from animating it.
			Destroy( mRole[ i ].GetComponent<iTween>() );
		}
		btn_choose.GetComponent<UIEventListener >().onClick = BtnChoose;
		btn_start.GetComponent<UIEventListener>().onClick = BtnStart;
		// Choose stays disabled until ClickRole runs, so BtnChoose never starts with all
		// highlights hidden.
		btn_choose.GetComponent<UIButton>().isEnabled = false;
		
		UIWidget[] ws = FirstPanel.GetComponentsInChildren<UIWidget>();
		foreach(UIWidget w in ws)
		{
			// ColorFrom with alpha 0 fades every widget of the panel in from transparent over one
			// second.
			iTween.ColorFrom( w.gameObject , iTween.Hash( "a" , 0 , "time" , 1.0f ) );
		}
		
		
	}

	void ClickRole( GameObject go )
	{
		for( int a = 0; a < 4; ++a )
		{
			// Compares each button with go, so a click on role 2 activates mRole[2] and hides the
			// other three.
			mRole[ a ].SetActiveRecursively(role[ a ] == go ? true : false );
		}
		btn_choose.GetComponent<UIButton>().isEnabled = true;
	}

	void BtnChoose( GameObject go)
	{
		for( int a = 0; a < 4; ++a )
        {
            // Role colliders are switched off so the choice cannot change while the request runs;
            // ReClick turns them back on on failure.
            role[a].GetComponent<BoxCollider>().enabled = false;
            if (mRole[a].active)
            {
                btn_choose.GetComponent<BoxCollider>().enabled = false;
                
                StartCoroutine(OnSelect(a));
            }
        }
	}
    
    /// <summary>
    /// Zero in Access.optionFlag means no answer yet, a positive value means success and a negative
    /// value means refusal. The timer grows by 0.1 per 0.1 s wait, so about 300 polls (30 s or
    /// more) pass before ReClick restores input.
    /// </summary>
    IEnumerator OnSelect(int idx)
    {
        float timeout = 0;
        Access.optionFlag = 0;
        // The request takes the role index plus one, so role 0 is sent as 1.
        Client.SelectTiroCard(idx + 1);
        while (Access.optionFlag == 0)
        {
            timeout += 0.1f;
            if (timeout > 30.0f)
            {            
                ReClick();
                yield break;
            }
            yield return new WaitForSeconds(0.1f);
        }
        // On refusal the card group is fetched, and the main scene loads only if that succeeds and
        // the first group slot is non-zero.
        if (Access.optionFlag < 0)
        {
            timeout = 0;
            Access.optionFlag = 0;
            Client.GetCardGroup();
            while (Access.optionFlag == 0)
            {
                timeout += 0.1f;
                if (timeout > 30.0f)
                {                
                    ReClick();
                    yield break;
                }
                yield return new WaitForSeconds(0.1f);
            }
            if (Access.optionFlag > 0 && Access.group.cardDB[0] != 0)
            {
                Messenger.Broadcast<string>(MessageType.LoadScene,"main");
            }
            ReClick();
        }
        else if( Access.optionFlag > 0 )
		{
			
	
			show.SetActiveRecursively(false);
			
			for( int i = 0; i < 4; ++i )
			{
				if( !mRole[i].active )
				{
					// Unchosen roles fade out, while the chosen one slides to local x -335 after
					// 0.7 s and passes its index to RoleMoveEnd on completion.
					iTween.ColorTo(role[ i ] , iTween.Hash("a" , 0 , "time" , 1.0f ));
					
				}else 
					iTween.MoveTo(role[ i ] , iTween.Hash("delay" , 0.7f , "x" , -335 , "islocal" , true , "time" , 1.0f  , "easetype" , iTween.EaseType.easeInOutExpo , "oncomplete" , "RoleMoveEnd",  "oncompletetarget" , gameObject , "oncompleteparams" ,i ));
				
			}
			
			// The choose button moves to y -305 at 0.7 s, and the start button moves to y -216
			// half a second later.
			iTween.MoveTo(btn_choose , iTween.Hash( "delay" , 0.7f , "y" ,-305f , "islocal" , true , "time" , 0.5f ,"easetype" , iTween.EaseType.easeInOutExpo  ) );	
			iTween.MoveTo(btn_start , iTween.Hash( "delay" , 1.2f , "y" ,-216f , "islocal" , true , "time" , 0.5f ,"easetype" , iTween.EaseType.easeInOutExpo  ) );	
			
			
		}
    }

	/// <summary>
	/// Re-enables the choose button and every role collider so the player can choose again; the
	/// highlights are left as they were.
	/// </summary>
	void ReClick()
	{
		// 起手选牌失败
		btn_choose.GetComponent<BoxCollider>().enabled = true;
		for (int a = 0; a < 4; ++a)
		{
			role[a].GetComponent<BoxCollider>().enabled = true;
		}
	}

	void BtnStart( GameObject go)
	{
		// With an SDK session or a fast registration, the NewUser prefab is added at z -5 and the
		// panels are hidden one second later through Invoke.
		if (SDKComponent.HasLogin || Access.fastReg)
		{
			NGUITools.AddChild(gameObject, Resources.Load("Prefab/NewUser") as GameObject, string.Empty).transform.localPosition = new Vector3(0, 0, -5);
			Invoke("Disable", 1);
		}
		else
		{
			Messenger.Broadcast<string>(MessageType.LoadScene, "main");
		}
        // The collider is disabled in both branches, so a second tap does nothing.
        go.GetComponent<BoxCollider>().enabled = false;
	}

	private void Disable()
	{
		FirstPanel.SetActiveRecursively(false);
		Backgroud.SetActiveRecursively(false);
	}


	// 角色动画结束后 
	void RoleMoveEnd( int i) 
	{
		// Hides every role button except the chosen index i.
		for( int a = 0; a < 4; ++a )
		{
			if( i != a )
			{
				role[ a ].SetActiveRecursively( false );	
			}
		}
		
		Object cardPrefab = Resources.Load("Prefab/card");
		
		// 挂接3张牌
		
		Card[] cards = new Card[ 3];
		Texture2D[] curTextures = new Texture2D[3];
		// Target local x for the three cards, which all start at x -370 and slide in 0.1 s apart.
		int[] pos = {-96, 112 , 321 };
		
		for( int a = 0; a < 3; ++a )
		{
			GameObject go = (GameObject)Instantiate(cardPrefab);
			go.name = "card" + a;
			Card card = go.GetComponent<Card>();
            card.CacheTransform.parent = role[0].transform.parent;
            card.CacheTransform.localPosition = new Vector3(-370, -23, 0.0f);
		    card.CacheTransform.localScale = Vector3.one;
            // Cards use tiroCard entries 1 to 3; entry 0 is not read here.
            card.Init(Access.tiroCard.cardDB[a + 1], Access.tiroCard.attack[a + 1], Access.tiroCard.damage[a + 1], 0, 0, 0, 0);
		    curTextures[a] = GameData.LoadRole(card.DBSN);
		    cards[a] = card;
		    iTween.MoveTo(go, iTween.Hash("delay", 0.1f * a, "x", pos[a], "islocal", true, "time", 0.5f, "easetype", iTween.EaseType.easeInOutQuad));
		}
        Texture2D curTexture = new Texture2D(512, 512, TextureFormat.RGBA32, false);
		// The three role textures are packed into one 512x512 atlas with 1-pixel padding; the
		// returned rects follow input order, so cardUV[k] belongs to cards[k].
		Rect[] cardUV = curTexture.PackTextures(curTextures, 1);
		curTexture.wrapMode = TextureWrapMode.Clamp;
		curTexture.filterMode = FilterMode.Trilinear;
		curTexture.anisoLevel = 4;
		// One material on the atlas is shared by all three card portraits.
		Material curMaterial = new Material(Shader.Find("Unlit/Transparent Colored"));
		curMaterial.mainTexture = curTexture;
	    for (int k = 0; k < 3; ++k)
	    {
		    Card card = cards[k];
		    card.role.material = curMaterial;
		    card.role.uvRect = cardUV[k];
	    }



		// The name sprite follows the role index, e.g. role_2_name for i = 2.
		role_name.GetComponent<UISprite>().spriteName = "role_" + i + "_name";
		role_name.GetComponent<UISprite>().MakePixelPerfect();
		role_name.SetActiveRecursively( true ) ;
		show_go.SetActiveRecursively( true);
	}

	
	IEnumerator Play()
	{
		int i = 0;
		while( i < bg_anim.Length)
		{
			float delay = 1.0f / speed;
			float time = 3.0f / speed;
			// At speed 1 this gives delay 1, time 3 and a 4 s wait per frame; at 1.25 it gives
			// 0.8, 2.4 and 3.2 / 1.25 = 2.56 s.
			float wait = (delay + time) / speed;
			iTween.ColorTo(bg_anim[i], iTween.Hash("delay", delay, "a", 0, "time", time, "easetype", iTween.EaseType.linear));
			// The last frame only fades out because it has no successor.
			if (i + 1 < bg_anim.Length)
			{
				iTween.ColorTo(bg_anim[i + 1], iTween.Hash("delay", delay, "a", 1, "time", time, "easetype", iTween.EaseType.linear));
			}
			yield return new WaitForSeconds(wait);
			++i;
		}
	}

	private void Click()
	{
		if (speed == 1.0f)
		{
			speed = 1.25f;
		}
	}	
}
