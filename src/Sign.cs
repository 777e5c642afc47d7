/*
 * A sign-in reward board. Enter builds it from cached Access.signResult data when the user has
 * logged in more than once and a sign number exists. Otherwise it calls Client.SignIn and polls
 * Access.optionFlag. SetData places one cell per reward on the mPos grid, packs the reward icons
 * into one texture shared through mSignMat, and stamps a mark on each day before the current one.
 * The board slides in with TweenPosition. When a reverse play finishes, Exit frees the packed
 * texture and material and destroys the board.
 */
using UnityEngine;
using System.Collections;

public class Sign : MonoBehaviour {
	public GameObject btn_shut = null;
	public GameObject signAnim = null;
	
    public UIAtlas uiAtlas = null;
	public UIFont uiFont = null;
	
	bool entered = false;
	Material mSignMat = null;
	
	/// <summary>
	/// The 21 positions form 7 columns by 3 rows, and index i is day i+1. signSN must be 1 to 21,
	/// with no more than 21 rewards, for the lookups to stay in range.
	/// </summary>
	Vector3[] mPos = new Vector3[]{new Vector3(-261f,107,0),new Vector3(-175,107,0),new Vector3(-87,107,0),new Vector3(0,107,0),new Vector3(86,107,0),new Vector3(173.5f,107,0),new Vector3(260,107,0),
								   new Vector3(-261f,-3,0),new Vector3(-175,-3,0),new Vector3(-87,-3,0),new Vector3(0,-3,0),new Vector3(86,-3,0),new Vector3(173.5f,-3,0),new Vector3(260,-3,0),
								   new Vector3(-261f,-114,0),new Vector3(-175,-114,0),new Vector3(-87,-114,0),new Vector3(0,-114,0),new Vector3(86,-114,0),new Vector3(173.5f,-114,0),new Vector3(260,-114,0)};

	void Awake(){
		entered = false;
	}
	void Start () {
		btn_shut.GetComponent<MouseEventForward>().SetClick(new Callback(BtnShut));
		GetComponent<TweenPosition>().onFinished = Exit;
		transform.localPosition = new Vector3(0f,540,-10);
	}
	
	public void Enter(){
		// entered makes Enter run only once for each instance.
		if(entered) return;
		entered = true;
		transform.localPosition = new Vector3(0f,540,-10);
		if(Access.userUpdate.loginTimes>1 && Access.signResult.signReward!=null && Access.signResult.signSN>0){
			SetData();
			// The animated mark sits 20 units above today's cell; for example, signSN 3 puts it at
			// mPos[2] plus 20, which is (-87,127,0).
			signAnim.transform.localPosition = mPos[Access.signResult.signSN-1]+new Vector3(0,20,0);
			GetComponent<TweenPosition>().Play(true);
		}else{
			StartCoroutine(GetData());
		}
	}
	
	IEnumerator GetData(){
		//触发删除:1.角色引导时 2.显示签到超时
		Messenger.Broadcast<string>(MessageType.AppStatusBarEnter,"努力加载中...");
		// Each pass adds 0.1 and waits 0.1 seconds, so the board destroys itself after about 300
		// polls, roughly 30 seconds, if no result arrives.
		float timeout = 0;
		// The flag is cleared before the request so that a value left from an earlier request
		// cannot end the wait at once.
		Access.optionFlag=0;
		Client.SignIn();
		while(Access.optionFlag==0){
			timeout += 0.1f;
			if(timeout>=30f){
				Destroy(gameObject);
				yield break;
			}
			yield return new WaitForSeconds(0.1f);
		}
		Messenger.Broadcast(MessageType.AppStatusBarExit);
		
			
		// A positive flag means the data arrived; a negative one destroys the board without
		// showing it.
		if(Access.optionFlag>0){
			SetData();
			signAnim.transform.localPosition = mPos[Access.signResult.signSN-1]+new Vector3(0,20,0);
			GetComponent<TweenPosition>().Play(true);
			if(Access.userUpdate.loginTimes==1 && !Access.seeLoginAward){ //首次显示非“引导未完成期间”弹出的签到对话框
				// Hides the mark for 0.8 seconds and then plays its scale tween, so it pops in
				// after the board has begun to slide.
				signAnim.SetActiveRecursively(false);
				yield return new WaitForSeconds(0.8f);
				signAnim.SetActiveRecursively(true);
				signAnim.GetComponent<TweenScale>().Play(true);
			}
			// Setting this stops later boards from repeating the delayed pop.
			Access.seeLoginAward = true;
		}else{
			Destroy(gameObject);
		}
	}
	
	
	void SetData(){
		// Both arrays are indexed by reward slot; type 0 slots are skipped and stay null.
		Texture2D[] textures = new Texture2D[Access.signResult.signReward.Length];
		GameObject[] signGameObjects = new GameObject[Access.signResult.signReward.Length];
		for(int i=0;i<Access.signResult.signReward.Length;i++){
			if(Access.signResult.signReward[i].type==0) continue;
			
			signGameObjects[i] = new GameObject("reward_"+i);
			Transform signTransform = signGameObjects[i].GetComponent<Transform>();
			signTransform.parent = transform;
			signTransform.localPosition = mPos[i];
			signTransform.localRotation = Quaternion.identity;
			signTransform.localScale = Vector3.one ;
			signGameObjects[i].layer = gameObject.layer;
			
			
			// Types 1 and 2 load Sign/type_N; types 300 to 399 load Props/props_ with the type
			// modulo 100, so 305 loads props_5. Each non-4 reward also gets a count label 44.5
			// units below its cell.
			if(Access.signResult.signReward[i].type != 4){
				if(Access.signResult.signReward[i].type==1 || Access.signResult.signReward[i].type==2){
					textures[i] = Resources.Load("Sign/type_"+Access.signResult.signReward[i].type) as Texture2D;
				}else if(Access.signResult.signReward[i].type/100==3){
					textures[i] = Resources.Load("Props/props_"+(Access.signResult.signReward[i].type%100)) as Texture2D;
				}
				
				GameObject tmp_counter = new GameObject("reward_count_"+i);
				Transform counterTransform = tmp_counter.GetComponent<Transform>();
				counterTransform.parent = signTransform;
				counterTransform.localPosition = new Vector3(0,-44.5f,0);
				counterTransform.localRotation = Quaternion.identity;
				counterTransform.localScale = new Vector3(21,21,0);
				tmp_counter.layer = gameObject.layer;
				
				UILabel countLabel = tmp_counter.GetComponent< UILabel >() ?? tmp_counter.AddComponent< UILabel >() ;
	            countLabel.font = uiFont;
	            countLabel.text = Access.signResult.signReward[i].count.ToString();
				}else{
					// For type 4, count is a card id. The cell drops 10 units and gets its own
					// portrait texture, a collider and a click that carries the rarity-coloured
					// name and a description joined by '|'.
					signTransform.localPosition -= new Vector3(0,10,0);
					UITexture icon = NGUITools.AddWidget<UITexture>(signGameObjects[i],string.Empty);
					icon.material = new Material(Shader.Find("Unlit/Transparent Colored"));
					
					icon.mainTexture = GameData.LoadRoleLite((ushort)Access.signResult.signReward[i].count, true, true);
					icon.cachedTransform.localScale = new Vector3(70,70,1);
					icon.cachedTransform.localPosition = new Vector3(0,0,-0.5f);
					NGUITools.AddWidgetCollider(icon.gameObject);
					 
					GameData.Card tmp_card = GameData.GetCard((ushort)Access.signResult.signReward[i].count);
					string name = GameData.GetRareColorString(tmp_card.rare)+tmp_card.name;
					string desc = "阵营:"+GameData.GetClan(tmp_card.clan).name+"\n攻击:???\n伤害:???\n技能:????";
					icon.gameObject.AddComponent<MouseEventForward>().SetClick(new Callback<MouseEventForward>(ClickCard),name+"|"+desc);
					//类型4 头像签到
				}
		}
		
		Texture2D tmp_bigTex = new Texture2D(256,256, TextureFormat.ARGB32, false);
		// The returned rects follow the input order, so rectReturn[i] is the UV area of reward i
		// in the packed texture.
		Rect[] rectReturn = tmp_bigTex.PackTextures(textures, 1);
		tmp_bigTex.wrapMode = TextureWrapMode.Clamp;
		tmp_bigTex.filterMode = FilterMode.Trilinear;
		tmp_bigTex.anisoLevel = 4;
		
		mSignMat = new Material(Shader.Find("Unlit/Transparent Colored"));
		mSignMat.mainTexture = tmp_bigTex;
		for(int i=0;i<Access.signResult.signReward.Length;i++){
			if(Access.signResult.signReward[i].type==0){
				continue;
			}
			// Only non-4 rewards use the shared packed material; type 4 cells already got their
			// own UITexture in the first pass.
			if(Access.signResult.signReward[i].type != 4){
				UITexture icon = NGUITools.AddWidget<UITexture>(signGameObjects[i],string.Empty);
				icon.material = mSignMat;
				icon.uvRect = rectReturn[i];
				icon.MakePixelPerfect();
				icon.cachedTransform.localPosition = new Vector3(0,0,-0.25f);
			}
		}
		
		// Marks days 1 to signSN-1 as signed; signSN 4 stamps cells 0, 1 and 2.
		for(int i=0;i<Access.signResult.signSN-1;i++){
			GameObject tmp_go = new GameObject("sign"+i);
			Transform signTransform = tmp_go.GetComponent<Transform>();
			signTransform.parent = transform;
			signTransform.localPosition = mPos[i]+new Vector3(0,20,0);
			signTransform.localRotation = Quaternion.identity;
			signTransform.localScale = Vector3.one ;
			tmp_go.layer = gameObject.layer;
			
			UISprite signedMark = tmp_go.GetComponent< UISprite >() ?? tmp_go.AddComponent< UISprite >() ;
            signedMark.atlas = uiAtlas;
            signedMark.spriteName = "sign" ;
			signedMark.MakePixelPerfect();
		}
	}
	
	void BtnShut(){
		if(gameObject.active){
			// Closing switches the tween to linear over 0.3 seconds before reversing it, and Exit
			// then sees the reverse direction and destroys the board.
			gameObject.GetComponent<TweenPosition>().method = UITweener.Method.Linear;
			gameObject.GetComponent<TweenPosition>().duration = 0.3f;
			gameObject.GetComponent<TweenPosition>().Play(false);
		}
	}
	void ClickCard(MouseEventForward mef){
		// Param is the name and description string built in SetData, split back at '|'.
		string[] headAndDesc = ((string)mef.Param).Split(new char[]{'|'});
		Messenger.Broadcast<string,string>(MessageType.TipTool,headAndDesc[0],headAndDesc[1]);
	}
	
	void Exit(UITweener ut)
	{
		// onFinished also fires after the slide-in; only a finished reverse play tears the board
		// down.
		if(ut.direction == AnimationOrTween.Direction.Reverse)
		{
			if(mSignMat!=null){
				if(mSignMat.mainTexture!=null){
					// Textures and materials created at runtime are not released with the
					// GameObject, so they are destroyed first.
					Destroy(mSignMat.mainTexture);
				}
				Destroy(mSignMat);
			}
			Destroy(this.gameObject);
		}
	}
}
