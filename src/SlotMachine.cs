/*
 * Runs a slot-machine prize panel in two modes: type 1 opens a treasure, and any other type spends
 * a remaining spin count. BtnStart, or OnGlodPlay from the confirm dialog, starts OnPlay. OnPlay
 * sends the request and polls Access.optionFlag until the result supplies prizeSlot. Update then
 * moves a highlight around the 24 ScrollPos slots, accelerating, holding top speed and braking so
 * it lands on prizeSlot. WriteTexture then shows the prize and its particle effects and calls
 * OnPlayOver, while IsStart keeps the start and close buttons locked for the whole spin.
 */
using UnityEngine;
using System.Collections;

public class SlotMachine : MonoBehaviour
{
        public UITexture backGround = null;
        public Transform tranScroll = null;
        public GameObject btn_start = null;
        public UILabel surplusCount = null;
        public GameObject treasure = null;
		public GameObject award = null;
	    public UITexture texture = null;
	    public UILabel info = null;
        public GameObject btn_shut = null;
        public GameObject tipDialog = null;
        public GameObject btn_ok = null;
        public GameObject btn_cancel = null;
        public Card card = null;
        public GameObject particle = null;
        public ParticleSystem[] effects = null;
	
	    private float acceleration = 0.0f;
	    private float speed = 0.0f;
        /// <summary>
        /// Top speed in slots per second; index advances by speed × deltaTime each frame.
        /// </summary>
        private float vt = 40.0f;
	    private float extraSlots = 0.0f;
        /// <summary>
        /// Seconds to hold top speed before braking; Update counts it down.
        /// </summary>
        private float time = 3.0f;
        /// <summary>
        /// Position along the 24-slot loop as a float; the highlighted slot is RoundToInt(index) %
        /// 24.
        /// </summary>
        private float index = 0.0f;
        private const float z = -0.25f;
        private bool mStart = false;
        private bool isPlay = false;
        private int prizeSlot = 0;
        private bool bCheckBox = false;
        /// <summary>
        /// Start and end points for the effect tweens on an ordinary prize. Entry i drives
        /// effects[i], so effects may hold at most eight systems.
        /// </summary>
        private Vector3[] pAwardFrom = new Vector3[] {new Vector3(-241.0f, 52.0f, 0.0f), new Vector3(-241.0f, 52.0f, 0.0f),
            new Vector3(-83.0f, 52.0f, 0.0f), new Vector3(-83.0f, 52.0f, 0.0f), new Vector3(-83.0f, -102.0f, 0.0f),
            new Vector3(-83.0f, -102.0f, 0.0f), new Vector3(-241.0f, -102.0f, 0.0f), new Vector3(-241.0f, -102.0f, 0.0f)};
        private Vector3[] pAwardTo = new Vector3[] {new Vector3(-241.0f, -25.0f, 0.0f), new Vector3(-162.0f, 52.0f, 0.0f),
            new Vector3(-83.0f, -25.0f, 0.0f), new Vector3(-162.0f, 52.0f, 0.0f), new Vector3(-83.0f, -25.0f, 0.0f),
            new Vector3(-162.0f, -102.0f, 0.0f), new Vector3(-241.0f, -25.0f, 0.0f), new Vector3(-162.0f, -102.0f, 0.0f)};
        /// <summary>
        /// Matching paths used when the prize is a card (slots 2, 10, 14, 22).
        /// </summary>
        private Vector3[] pCardFrom = new Vector3[] {new Vector3(-241.0f, 73.0f, 0.0f), new Vector3(-241.0f, 73.0f, 0.0f),
		    new Vector3(-83.0f, 73.0f, 0.0f), new Vector3(-83.0f, 73.0f, 0.0f), new Vector3(-83.0f, -136.0f, 0.0f),
            new Vector3(-83.0f, -136.0f, 0.0f), new Vector3(-241.0f, -136.0f, 0.0f), new Vector3(-241.0f, -136.0f, 0.0f)};
		private Vector3[] pCardTo = new Vector3[] {new Vector3(-241.0f, 31.5f, 0.0f), new Vector3(-162.0f, 73.0f, 0.0f),
			new Vector3(-83.0f,  31.5f, 0.0f), new Vector3(-162.0f, 73.0f, 0.0f), new Vector3(-83.0f, 31.5f, 0.0f),
            new Vector3(-162.0f,  -136.0f, 0.0f), new Vector3(-241.0f, 31.5f, 0.0f), new Vector3(-162.0f,  -136.0f, 0.0f)};
        /// <summary>
        /// The 24 highlight positions in loop order around the edge of the board; index maps onto
        /// this ring modulo 24.
        /// </summary>
        private Vector3[] ScrollPos = new Vector3[] {new Vector3(-324.5f, -25.5f, z), new Vector3(-324.5f, 55.5f, z),
            new Vector3(-324.5f, 136.5f, z), new Vector3(-244.0f, 136.5f, z), new Vector3(-163.0f, 136.5f, z),
            new Vector3(-82.0f, 136.5f, z), new Vector3(-1.0f, 136.5f, z), new Vector3(80.0f, 136.5f, z),
            new Vector3(161.0f, 136.5f, z), new Vector3(242.0f, 136.5f, z), new Vector3(323.0f, 136.5f, z),
            new Vector3(323.0f, 55.5f, z), new Vector3(323.0f, -25.5f, z), new Vector3(323.0f, -106.5f, z), 
            new Vector3(323.0f, -187.5f, z), new Vector3(242.0f, -187.5f, z), new Vector3(161.0f, -187.5f, z), 
            new Vector3(80.0f, -187.5f, z), new Vector3(-1.0f, -187.5f, z), new Vector3(-82.0f, -187.5f, z),
            new Vector3(-163.0f, -187.5f, z), new Vector3(-244.0f, -187.5f, z), new Vector3(-324.5f, -187.5f, z), 
            new Vector3(-324.5f, -106.5f, z)};
        private int type = 0;
        public Callback OnPlayOver = null;
	
	    void Start ()
	    {
            btn_shut.GetComponent<MouseEventForward>().SetClick(OnClick);
            btn_ok.GetComponent<MouseEventForward>().SetClick(OnGlodPlay);
            btn_cancel.GetComponent<MouseEventForward>().SetClick(DisTipDialog);
            effects[0].GetComponent<TweenPosition>().onFinished = OnEffectFinish;
            btn_start.GetComponent<MouseEventForward>().SetClick(BtnStart);
        }

        /// <summary>
        /// Type 1 selects treasure mode, and any other value is stored as 0. The panel is reset
        /// with the award, dialog, card and effects hidden.
        /// </summary>
        public void Enter(int type, Callback onPlayOver = null)
        {
            this.type = type == 1 ? 1 : 0;
            OnPlayOver = onPlayOver;

            gameObject.SetActiveRecursively(true);
            award.SetActiveRecursively(false);
            tipDialog.SetActiveRecursively(false);
            card.gameObject.SetActiveRecursively(false);
            
            foreach (ParticleSystem p in effects)
            {
                p.gameObject.active = false;
            }

            if (type == 1)
            {
                backGround.mainTexture = Resources.Load("SlotMachine/bg_2") as Texture;
                btn_start.transform.GetChild(0).GetComponent<UISprite>().spriteName = "btn_open";              
                surplusCount.gameObject.SetActiveRecursively(false);
                treasure.SetActiveRecursively(true);
            }
            else
            {
                backGround.mainTexture = Resources.Load("SlotMachine/bg_1") as Texture;
                btn_start.transform.GetChild(0).GetComponent<UISprite>().spriteName = "btn_start";
                surplusCount.text = Access.coldTime.surplusSlotMachineCount.ToString();
                surplusCount.gameObject.SetActiveRecursively(true);
                treasure.SetActiveRecursively(false);
            }
            
            texture.mainTexture = backGround.mainTexture;

            // Clearing IsStart re-enables the start and close buttons before the panel tweens in.
            IsStart = false;
            GetComponent<TweenPosition>().Play(true);
        }
	    
	    void OnClick ()
        {
            if (IsStart)
            {
                return;
            }

            // Plays the entrance tween backwards and destroys the panel after 0.3 s, once it has
            // slid out.
            GetComponent<TweenPosition>().Play(false);
            Destroy(gameObject, 0.3f);
        }

        void BtnStart ()
        {
            if (IsStart)
            {
                return;
            }
			
            // Treasure mode always spins. Otherwise a counted spin is used while the count is
            // above zero. After that the confirm dialog appears only while
            // GameData.User.soltMachine is 0, and a non-zero value spins directly.
            if (type == 1)
            {
                StartCoroutine(OnPlay());
            }
            else if (Access.coldTime.surplusSlotMachineCount > 0) 
            {
                StartCoroutine(OnPlay());
            }
            else if (GameData.User.soltMachine == 0)
            {
                ShowTipDialog();
            }
            else
            {
                StartCoroutine(OnPlay());
            }
        }
	    
	    IEnumerator OnPlay()
	    {
            IsStart = true;

            // Access.optionFlag is cleared first so that an earlier result is not read. A positive
            // value means a result arrived and a negative one a failure. At 0.1 s per check, the
            // 30-second limit is about 300 polls, after which the buttons unlock.
            float timeout = 0.0f;
            Access.optionFlag = 0;

            if (type == 1)
            {
                Client.PlaySlotMachine("boss");
            }
            else
            {
                Client.PlaySlotMachine("acti");
            }
            
			while (Access.optionFlag == 0)
			{
                timeout += 0.1f;
				if (timeout > 30.0f)
				{
					IsStart = false;
					yield break;
				}
                yield return new WaitForSeconds(0.1f);
            }

	        if (Access.optionFlag > 0)
	        {
                prizeSlot = Access.playResult.index;
                // tan of 0.61–0.95 rad is about 0.70–1.40, so acceleration is about 5.6–11.2
                // slots/s², reaching vt = 40 after roughly 3.6–7.2 s. extraSlots is 96, 120 or
                // 144, that is 4 to 6 extra laps, because the integer Range excludes 7.
                acceleration = 8.0f * Mathf.Tan(Random.Range(0.61f, 0.95f));
                extraSlots = 24 * Random.Range(4, 7);
            award.SetActiveRecursively(false);
            card.gameObject.SetActiveRecursively(false);
            if (treasure.active)
            {
                treasure.SetActiveRecursively(false);
            }

            DisTipDialog();

            // Rewinds and stops the effects from a previous spin so WriteTexture can replay them.
            if (Access.effect)
            {
                foreach (ParticleSystem eft in effects)
                {
                    UITweener tw = eft.GetComponent<TweenPosition>();
                    tw.Reset();
                    tw.enabled = false;
                    eft.Stop();
                }
            }
            
				// Setting isPlay hands the spin over to Update.
				isPlay = true;
			}
			else
			{
				IsStart = false;
			}
        }

        /// <summary>
        /// Cuts the 74×74 patch around the prize slot out of the background. ScrollPos is centred
        /// on the board, so adding half the board size and subtracting half the patch (37) gives
        /// the patch's lower-left corner. Dividing by the size turns that corner into 0–1 UV
        /// coordinates.
        /// </summary>
        void WriteTexture()
        {
            float width = backGround.cachedTransform.localScale.x;
            float height = backGround.cachedTransform.localScale.y;
            float u = (width / 2.0f + ScrollPos[prizeSlot].x - 37.0f) / width;
            float v = (height / 2.0f + ScrollPos[prizeSlot].y - 37.0f) / height;
            texture.uvRect = new Rect(u, v, 74.0f / width, 74.0f / height);
            info.text = "恭喜你抽到了" + Access.playResult.desc;
            surplusCount.text = Access.coldTime.surplusSlotMachineCount + string.Empty;
            award.SetActiveRecursively(true);

            // Slots 2, 10, 14 and 22 hold a card prize, and card[0..2] from the result initialise
            // the displayed card.
            if (prizeSlot == 2 || prizeSlot == 10 || prizeSlot == 14 || prizeSlot == 22)
            {
                card.Init((ushort)Access.playResult.card[0], Access.playResult.card[1], Access.playResult.card[2], 
                    0, 0, 0, 0);
                card.role.mainTexture = GameData.LoadRole((ushort)Access.playResult.card[0]);
                card.gameObject.SetActiveRecursively(true);
                award.transform.Find("bg").gameObject.SetActiveRecursively(false);
            }

            if (Access.effect)
	        {
                int i = 0;
	            // i walks the path arrays in step with effects, taking the card or award paths to
	            // match the prize.
	            foreach (ParticleSystem eft in effects)
                {
                    eft.gameObject.active = true;

                    if (prizeSlot == 2 || prizeSlot == 10 || prizeSlot == 14 || prizeSlot == 22)
                    {
                        eft.GetComponent<TweenPosition>().from = pCardFrom[i];
                        eft.GetComponent<TweenPosition>().to = pCardTo[i];
                    }
                    else
                    {
                        eft.GetComponent<TweenPosition>().from = pAwardFrom[i];
                        eft.GetComponent<TweenPosition>().to = pAwardTo[i];
                    }
                    
                    eft.GetComponent<TweenPosition>().Play(true);
                    eft.Play();
                    i++;
                }
            }

                // Runs once per finished spin, because Update only schedules WriteTexture on the
                // frame the spin stops.
                if (OnPlayOver != null)
                {
                OnPlayOver();
                }
            }
	    
	    void OnCheckBox (bool value)
        {
            bCheckBox = value;
        }
        
        void ShowTipDialog ()
        {
            if (tipDialog.active)
            {
                return;
            }
            
            tipDialog.SetActiveRecursively(true);
            tipDialog.GetComponent<TweenAlpha>().Play(true);
            tipDialog.GetComponent<TweenPosition>().Play(true);
        }
        
        void DisTipDialog ()
        {
            if (!tipDialog.active)
            {
                return;
            }
            
            tipDialog.GetComponent<TweenAlpha>().Play(false);
            tipDialog.GetComponent<TweenPosition>().Play(false);
        }

        /// <summary>
        /// The dialog's confirm button spins anyway. When the checkbox was ticked, it also sets
        /// soltMachine so BtnStart skips the dialog, and sets a tip time 48 hours past
        /// GameData.NowHour.
        /// </summary>
        void OnGlodPlay ()
        {
            if (IsStart)
            {
                return;
            }

            StartCoroutine(OnPlay());

            if (bCheckBox)
            {
                GameData.UserData user = GameData.User;
                user.soltMachine = 1;
                user.soltMachineTipTime = GameData.NowHour + 48;
                GameData.User = user;
            }
        }

        /// <summary>
        /// Bound only to the tween of effects[0] in Start, so its forward finish stops every
        /// particle system.
        /// </summary>
        void OnEffectFinish(UITweener tp)
        {
            if (tp.direction == AnimationOrTween.Direction.Forward)
            {
                foreach (ParticleSystem p in effects)
                {
                    p.Stop();
                }
            }
        }
	   	
	    void Update ()
	    {
	        if (!isPlay)
	        {
	            return;
            }
	        
	        // The spin has three phases: accelerate until speed reaches vt, hold for time seconds,
	        // then brake.
	        if (speed >= vt)
            {
                if (time > 0.0f)
                {
                    time -= Time.deltaTime;
                }
                else
                {
                    // From v² = 2ad the braking rate is -vt²/(2d), where d is built from prizeSlot
                    // minus the current lap position plus extraSlots. This runs only on the first
                    // braking frame, because speed then falls below vt and the else branch keeps
                    // applying the same value. Example: d = 120 gives -1600/240 ≈ -6.67 slots/s²,
                    // which stops the highlight in about 6 s.
                    acceleration = -1.0f * vt * vt / (prizeSlot - (index - (int)index + index % 24.0f) + extraSlots) * 0.5f;
                    speed += Time.deltaTime * acceleration;
                }
            }
	        else
	        {
                speed += Time.deltaTime * acceleration;
	        }
	        
	        // When speed turns negative the spin ends, and index snaps to prizeSlot so the final
	        // highlight is the prize slot.
	        if (speed < 0.0f)
	        {
	            isPlay = false;
                IsStart = false;
                index = prizeSlot;
                speed = 0.0f;
	        }
	        else
	        {
                if (speed >= vt)
                {
                    speed = vt;
                }
                
                index += speed * Time.deltaTime;
	        }
	        
	        // Rounds before wrapping; for example, index 47.6 rounds to 48 and shows slot 0.
	        tranScroll.localPosition = ScrollPos[Mathf.RoundToInt(index) % 24];

	        // True only on the frame the spin stops, since later frames return early with isPlay
	        // false. WriteTexture then runs 0.1 s later.
	        if (!IsStart && index == prizeSlot && speed == 0.0f)
	        {
                Invoke("WriteTexture", 0.1f);
            }
	    }
	
	    /// <summary>
	    /// Setting it also toggles the start and close colliders, so neither can be clicked while
	    /// waiting for a result or spinning.
	    /// </summary>
	    bool IsStart
        {
            get
            {
                return mStart;
            }
            set
            {
                mStart = value;
                btn_start.GetComponent<BoxCollider>().enabled = !mStart;
                btn_shut.GetComponent<BoxCollider>().enabled = !mStart;
            }
        }
	  
}
