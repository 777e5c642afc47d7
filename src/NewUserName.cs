/*
 * Naming screen for a new player: a random name is filled in, the player picks one of twenty
 * avatars, may inspect four starter cards and then submits. Init packs the avatar icons and card
 * images into one atlas whose material the avatar and card widgets share. isOption blocks the dice
 * and submit while a request is pending. OnReName polls Access.optionFlag, and on success it
 * stores the avatar and the returned name and loads the main scene.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 首次进入游戏的命名界面
/// </summary>
public class NewUserName : MonoBehaviour
{
	public GameObject btnSure;
	public UITexture userAvatar;
	public UISprite dice;
	public UIInput iptName;
	public UITexture[] cards;
	public GameObject leftAvatar;
	public GameObject rightAvatar;
	/// <summary>
	/// True while a server request runs; ClickDice, ClickSure and GetRandomName return at once
	/// while it is set.
	/// </summary>
	private bool isOption = false;
	/// <summary>
	/// One-based avatar number sent with the rename; 0 until an avatar is clicked.
	/// </summary>
	private int avatar = 0;
	private UITexture[] avatars;

	private void Start()
	{
		iptName.label.font.ClearExpandChar(true);
		btnSure.GetComponent<MouseEventForward>().SetClick(ClickSure);
		dice.GetComponent<MouseEventForward>().SetClick(ClickDice);
		Init();
	}

	private void Init()
	{
		avatar = 0;
		GetRandomName();
		// Slots 0 to 19 hold avatar icons and slots 20 to 23 the four starter cards.
		Texture2D[] curTexs = new Texture2D[24];
		avatars = new UITexture[20];
		for (int a = 0; a < 20; ++a)
		{
			// The first ten avatars go into the left grid and the rest into the right grid.
			avatars[a] = NGUITools.AddWidget<UITexture>((a < 10) ? leftAvatar : rightAvatar, string.Empty);
			avatars[a].name = "avatar_" + (a).ToString("d2");
			curTexs[a] = GameData.LoadUserIcon(a + 1, 0, true);
		}
		for (int b = 0; b < 4; ++b)
		{
			curTexs[b + 20] = GameData.LoadRoleLite(Access.tiroCard.cardDB[b], true);
		}
		Texture2D tex = new Texture2D(512, 512, TextureFormat.ARGB32, false);
		tex.name = "merge_texture";
		// Rects follow input order, so curRect[i] belongs to curTexs[i].
		Rect[] curRect = tex.PackTextures(curTexs, 1);
		tex.wrapMode = TextureWrapMode.Clamp;
		tex.filterMode = FilterMode.Trilinear;
		tex.anisoLevel = 4;
		Material mat = new Material(Shader.Find("Unlit/Transparent Colored"));
		mat.name = "merge_material";
		mat.mainTexture = tex;
		foreach (Texture2D curTex in curTexs)
		{
			// The source textures are destroyed once their pixels are copied into the atlas.
			Destroy(curTex);
		}
		for (int c = 0; c < 20; ++c)
		{
			avatars[c].material = mat;
			avatars[c].uvRect = curRect[c];
			avatars[c].MakePixelPerfect();
			NGUITools.AddWidgetCollider(avatars[c].gameObject).center = Vector3.zero;
			// The param is c + 1, so avatar numbers match the icon ids 1 to 20 loaded above.
			avatars[c].gameObject.AddComponent<MouseEventForward>().SetClick(ClickAvatar, c + 1);
		}
		for (int d = 0; d < 4; ++d)
		{
			cards[d].material = mat;
			cards[d].uvRect = curRect[d + 20];
			cards[d].MakePixelPerfect();
			NGUITools.AddWidgetCollider(cards[d].gameObject).center = Vector3.zero;
			// The card param is the card number, not the slot index.
			cards[d].gameObject.AddComponent<MouseEventForward>().SetClick(ClickCard, Access.tiroCard.cardDB[d]);
		}
		// The preview shows icon 0 until an avatar is clicked.
		userAvatar.mainTexture = GameData.LoadUserIcon(0, 0, true, true);
		leftAvatar.GetComponent<UIGrid>().Reposition();
		rightAvatar.GetComponent<UIGrid>().Reposition();
	}

	private void GetRandomName()
	{
		if (isOption)
		{
			return;
		}
		// The name comes from GameData, not from the server.
		iptName.text = GameData.GetRandomName();
	}

	private IEnumerator OnGetRandomName()
	{
		// Server-side name request, where the name on success comes from Access.nickName.
		isOption = true;
		float timeout = 0;
		Access.optionFlag = 0;
		Client.GetRandomName();
		while (Access.optionFlag == 0)
		{
			timeout += 0.1f;
			if (timeout > 30.0f)
			{
				isOption = false;
				yield break;
			}
			yield return new WaitForSeconds(0.1f);
		}
		if (Access.optionFlag > 0)
		{
			iptName.text = Access.nickName;
		}
		isOption = false;
	}

	private void ClickDice()
	{
		if (isOption)
		{
			return;
		}
		GetRandomName();
		dice.GetComponent<FrameAnimation>().Play(0.4f, 0);
		iTween.MoveTo(dice.gameObject, iTween.Hash("y", 100, "islocal", true, "time", 0.2f, "easetype", iTween.EaseType.easeOutExpo));
		// The dice rises to y 100 in 0.2 s, then bounces back to y 41 over the next 0.2 s.
		iTween.MoveTo(dice.gameObject, iTween.Hash("y", 41, "islocal", true, "delay", 0.2f, "time", 0.2f, "easetype", iTween.EaseType.easeOutBounce));
	}

	private void ClickAvatar(MouseEventForward mef)
	{
		avatar = (int)mef.Param;
		// Param is one-based, so avatar 5 reads avatars[4].
		userAvatar.material = avatars[avatar - 1].material;
		userAvatar.uvRect = avatars[avatar - 1].uvRect;
	}

	private void ClickCard(MouseEventForward mef)
	{
		ushort cardSN = (ushort)mef.Param;
		GameData.Card card = GameData.GetCard(cardSN);
		GameData.Skill skill = GameData.GetSkill(card.skillSN);
		string title = GameData.GetRareColorString(card.rare) + card.name;
		// The skill text has its P1 token replaced by the skill value.
		string msg = "种族:" + GameData.GetClan(card.clan).name + "\n攻击:" + card.atk + "\n伤害:" + card.dmg + "\n战灵技:" + skill.name.Replace("P1", skill.value.ToString()) + "\n阵营技:" + GameData.GetClanSkill(card.clan);
		Messenger.Broadcast<string, string>(MessageType.TipTool, title, msg);
	}

	private void ClickSure()
	{
		if (isOption)
		{
			return;
		}
		StartCoroutine(OnReName());
	}

	private IEnumerator OnReName()
	{
		isOption = true;
		float timeout = 0;
		Access.optionFlag = 0;
		Client.ChangeUserName(avatar, iptName.text, string.Empty);
		while (Access.optionFlag == 0)
		{
			timeout += 0.1f;
			if (timeout > 30.0f)
			{
				isOption = false;
				yield break;
			}
			yield return new WaitForSeconds(0.1f);
		}
		if (Access.optionFlag > 0)
		{
			Access.user.userAvatar = avatar;
			// The name saved is the server's Access.nickName rather than the typed text; fast
			// users also get it stored as their account.
			Access.user.account = Access.nickName;
			if (GameData.User.fastUser == 1)
			{
				Access.account = Access.nickName;
				PlayerPrefs.SetString("Account", Access.account);
			}
			Messenger.Broadcast<string>(MessageType.LoadScene, "main");
		}
		isOption = false;
	}
}
