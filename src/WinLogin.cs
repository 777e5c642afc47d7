/*
 * Login and register window whose two views share the same buttons: curView 0 is login and 1 is
 * register, and each view rebinds the left and right clicks and swaps the background. Login and
 * Register require an account of at least 2 characters and a password of at least 6, and send an
 * MD5 hash of the password. FastRegister sends a hash of a random 16-character string. On a Login
 * message, OnLoginSuccess saves the account and hash to Access and PlayerPrefs, and CheckSaveAcc
 * fills them back in.
 */
using UnityEngine;
/// <summary>
/// 登陆窗口
/// </summary>
public class WinLogin : WinForm
{
	public UITexture bg;

	public GameObject btnLeft;

	public GameObject btnCenter;

	public UILabel btnLeftLabel;

	public GameObject btnRight;

	public UILabel btnRightLabel;

	public UIInput account;

	public UIInput password;

	public Texture2D[] bgs;

	/// <summary>
	/// 0 for the login view and 1 for register; each submit handler acts only in its own view.
	/// </summary>
	private int curView = 0;

	private string acc = string.Empty;

	/// <summary>
	/// Last account and password hash sent, kept so OnLoginSuccess can save them.
	/// </summary>
	private string pwd = string.Empty;

	/// <summary>
	/// Decides whether OnLoginSuccess saves the typed account or the server's account name.
	/// </summary>
	private bool fastReg = false;

	// Use this for initialization
	void Start()
	{
		btnCenter.GetComponent<MouseEventForward>().SetClick(FastRegister);
	}

	public override void Initialization(int value)
	{
		initValue = value;
		// Any value other than 1 opens the login view.
		switch (value)
		{
			case 0:
			default:
				ToLogin();
				break;
			case 1:
				ToRegister();
				break;
		}
	}

	public override void Exit()
	{
		Active = false;
	}

	public override void Dispose()
	{
		Destroy(gameObject);
	}

	private void ToLogin()
	{
		curView = 0;
		bg.material.mainTexture = bgs[0];
		btnCenter.SetActiveRecursively(false);
		btnLeft.GetComponent<MouseEventForward>().SetClick(Login);
		btnRight.GetComponent<MouseEventForward>().SetClick(ToRegister);
		btnLeftLabel.text = "确 认";
		btnRightLabel.text = "注 册";
		account.ClearText();
		password.ClearText();
	}

	private void ToRegister()
	{
		curView = 1;
		bg.material.mainTexture = bgs[1];
		btnCenter.SetActiveRecursively(true);
		btnLeft.GetComponent<MouseEventForward>().SetClick(ToLogin);
		btnRight.GetComponent<MouseEventForward>().SetClick(Register);
		btnLeftLabel.GetComponentInChildren<UILabel>().text = "返 回";
		btnRightLabel.GetComponentInChildren<UILabel>().text = "确 认";
		account.ClearText();
		password.ClearText();
	}

	private void Login()
	{
		// Empty fields are ignored without a message.
		if (account.text.Length == 0 || password.text.Length == 0)
		{
			return;
		}
		if (account.text.Length < 2)
		{
			Messenger.Broadcast<string>(MessageType.SystemBoxEnter, "账号长度不足！");
		}
		else if (password.text.Length < 6)
		{
			Messenger.Broadcast<string>(MessageType.SystemBoxEnter, "密码长度不足！");
		}
		else
		{
			// The saved password is already a hash, so matching saved credentials are sent
			// unchanged instead of being hashed again.
			if (account.text == Access.account && password.text == Access.password)
			{
				acc = Access.account;
				pwd = Access.password;
			}
			else
			{
				print(account.text);
				acc = account.text;
				pwd = MD5Provider.GetMD5(password.text, true);
			}
			Client.Login(acc, pwd, 0, 0, string.Empty, string.Empty);
		}
	}

	private void Register()
	{
		if (string.IsNullOrEmpty(account.text) || string.IsNullOrEmpty(password.text))
		{
			return;
		}
		if (account.text.Length < 2)
		{
			Messenger.Broadcast<string>(MessageType.SystemBoxEnter, "账号长度不足！");
		}
		else if (password.text.Length < 6)
		{
			Messenger.Broadcast<string>(MessageType.SystemBoxEnter, "密码长度不足！");
		}
		else
		{
			acc = account.text;
			pwd = MD5Provider.GetMD5(password.text, true);
			fastReg = false;
			Client.Register(0, acc, pwd, string.Empty);
		}
	}

	private void FastRegister()
	{
		string chars = "01234567890abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
		int len = chars.Length;
		pwd = string.Empty;
		byte[] buf = new byte[4];
		using (System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
		{
			for (int a = 0; a < 16; ++a)
			{
				rng.GetBytes(buf);
				// Each character is a random 32-bit value modulo the 63-character set; for
				// example, 100 % 63 = 37 picks 'A'.
				pwd += chars[(int)(System.BitConverter.ToUInt32(buf, 0) % (uint)len)];
			}
		}
		// Only the hash is kept in pwd and sent.
		pwd = MD5Provider.GetMD5(pwd, true);
		fastReg = true;
		Client.FastRegister(pwd);
	}

	private void OnLoginSubmit()
	{
		if (curView == 0)
		{
			Login();
		}
	}

	private void OnRegisterSubmit()
	{
		if (curView == 1)
		{
			Register();
		}
	}

	private void OnLoginSuccess()
	{
		Access.fastReg = fastReg;
		// A fast registration has no typed account, so the name is taken from Access.user.
		Access.account = fastReg ? Access.user.account : acc;
		Access.password = pwd;
		PlayerPrefs.SetString("Account", Access.account);
		PlayerPrefs.SetString("Password", Access.password);
	}

	private void OnEnable()
	{
		if (curView == 0)
		{
			btnCenter.SetActiveRecursively(false);
		}
		Messenger.AddListener(MessageType.Login, OnLoginSuccess);
	}

	private void OnDisable()
	{
		Messenger.RemoveListener(MessageType.Login, OnLoginSuccess);
	}

	private void CheckSaveAcc()
	{
		if (curView == 0 && !string.IsNullOrEmpty(Access.account) && !string.IsNullOrEmpty(Access.password))
		{
			account.text = Access.account;
			password.text = Access.password;
			// Masks the prefilled password.
			password.label.password = true;
		}
	}

	public LoginManager Manager
	{
		get
		{
			// The cached manager is reused only when it is a LoginManager; otherwise the scene is
			// searched.
			if (manager == null || !(manager is LoginManager))
			{
				manager = FindObjectOfType(typeof(LoginManager)) as LoginManager;
			}
			return manager as LoginManager;
		}
	}
}
