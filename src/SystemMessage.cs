/*
 * Shows one modal message box at a time and reports which button was pressed. Events registered by
 * RegisterEvent reach the Show overloads. While a box is up (the static show flag), each overload
 * queues itself. Otherwise it stores its callback through SetDelegate and passes a label spec to
 * ShowBox, which sizes the background, builds buttons, checkboxes and inputs under win, and plays
 * the open tweens. A click gathers the checked labels and input texts, calls the one stored
 * callback, and closes the box unless verify was set; when the mask finishes closing, OnDisappear
 * tears the controls down and runs the next queued Show.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class SystemMessage : MonoBehaviour
{
       /// <summary>
       /// Start sets its onFinished to OnDisappear, so the end of this tween's reverse is what
       /// completes a close and releases the next queued box.
       /// </summary>
       public TweenAlpha mask;
       public TweenAlpha winA;
       public TweenScale winS;
       public GameObject win;
       public UISprite msgBg;
       public UILabel message;

       /// <summary>
       /// Controls built by the current ShowBox. ClearControl destroys them and sets these arrays
       /// back to null.
       /// </summary>
       GameObject[] buttons;
       /// <summary>
       /// Null when the current box has no checkboxes, and also when it has no buttons, because
       /// ShowBox builds checkboxes and inputs only alongside buttons.
       /// </summary>
       UICheckbox[] checkboxs;
       UIInput[] inputs;

       /// <summary>
       /// At most one of these six is non-null at a time. SetDelegate clears all of them and sets
       /// only the one matching the callback's type, and OnClickButton calls the first non-null
       /// one, checking from callBack_5 down.
       /// </summary>
       Callback<bool> callBack_0;
       Callback<string> callBack_1;
       Callback<string, string> callBack_2;
       Callback<string, string[]> callBack_3;
       Callback<string, string, string[]> callBack_4;
       Callback<string, string[], string[]> callBack_5;

       /// <summary>
       /// Static, so every SystemMessage shares it. It is true from ShowBox until Exit, and any
       /// Show call made in between is queued instead of shown.
       /// </summary>
       static bool show = false;

       /// <summary>
       /// Show calls deferred while a box was up. OnDisappear runs one of them, in arrival order,
       /// each time a close finishes.
       /// </summary>
       Queue<Task> tasks = new Queue<Task>();

       /// <summary>
       /// If a callback sets this to true, OnClickButton leaves the box open after the callback.
       /// Every Exit call resets it to false.
       /// </summary>
       public static bool verify = false;

       void Start()
       {
              // The hook is set once here rather than per box, so both the opening and the closing
              // finish of the mask reach OnDisappear, which acts only on the closing one.
              mask.onFinished = OnDisappear;
       }

       public void RegisterEvent()
       {
              // Returns early when Messenger.ContainsMessage already reports SystemBoxEnter, so
              // calling RegisterEvent again does not add each handler a second time.
              if (Messenger.ContainsMessage(MessageType.SystemBoxEnter)) return;

              // Exit answers SystemBoxExit, while all the Show overloads share SystemBoxEnter and
              // differ only in their argument types.
              Messenger.AddListener(MessageType.SystemBoxExit, Exit);
              Messenger.AddListener<string>(MessageType.SystemBoxEnter, Show);
              Messenger.AddListener<string, SystemBoxStyle>(MessageType.SystemBoxEnter, Show);
              Messenger.AddListener<string, SystemBoxStyle, Callback<bool>>(MessageType.SystemBoxEnter, Show);
              Messenger.AddListener<string, string, Callback<string>>(MessageType.SystemBoxEnter, Show);
              Messenger.AddListener<string, string, Callback<string, string>>(MessageType.SystemBoxEnter, Show);
              Messenger.AddListener<string, string, Callback<string, string[]>>(MessageType.SystemBoxEnter, Show);
              Messenger.AddListener<string, string, Callback<string, string, string[]>>(MessageType.SystemBoxEnter, Show);
              Messenger.AddListener<string, string, Callback<string, string[], string[]>>(MessageType.SystemBoxEnter, Show);
       }

       #region Show

       /// <summary>
       /// Queues the same one-argument call while a box is up. Otherwise it shows a Confirm box
       /// with no callback, so its button only closes the box.
       /// </summary>
       public void Show(string msg)
       {
              if (show)
                     tasks.Enqueue(Task.NewTask<string>(Show, msg));
              else
                     Show(msg, SystemBoxStyle.Confirm, null);
       }
       /// <summary>
       /// Same queue-or-show rule, with the style chosen by the caller and no callback.
       /// </summary>
       public void Show(string msg, SystemBoxStyle style)
       {
              if (show)
                     tasks.Enqueue(Task.NewTask<string, SystemBoxStyle>(Show, msg, style));
              else
                     Show(msg, style, null);
       }
       public void Show(string msg, SystemBoxStyle style, Callback<bool> cb)
       {
              // The return after the enqueue matters: falling through would let SetDelegate
              // overwrite the callback of the box already on screen.
              if (show)
              {
                     tasks.Enqueue(Task.NewTask<string, SystemBoxStyle, Callback<bool>>(Show, msg, style, cb));
                     return;
              }

              SetDelegate(cb);

              // Wait builds no buttons, so that box stays until a SystemBoxExit event calls Exit.
              // Choose builds two buttons and Confirm builds one. Choose's first label and
              // Confirm's label are the ones that make callBack_0 receive true.
              switch (style)
              {
                     case SystemBoxStyle.Wait:
                            ShowBox(msg, string.Empty);
                            break;
                     case SystemBoxStyle.Choose:
                            ShowBox(msg, "确定|取消");
                            break;
                     case SystemBoxStyle.Confirm:
                            ShowBox(msg, "确定");
                            break;
              }
       }


       /// <summary>
       /// The caller supplies the full label spec (see ShowBox), and this callback receives only
       /// the pressed button's label.
       /// </summary>
       public void Show(string msg, string label, Callback<string> callBack)
       {
              if (show)
              {
                     tasks.Enqueue(Task.NewTask<string, string, Callback<string>>(Show, msg, label, callBack));
                     return;
              }

              SetDelegate(callBack);

              ShowBox(msg, label);
       }
       /// <summary>
       /// The only overload that passes multipleChoice false, so its checkboxes form one radio
       /// group. Its callback gets the button label plus the first checked label, or an empty
       /// string when none is checked.
       /// </summary>
       public void Show(string msg, string label, Callback<string, string> callBack)
       {
              if (show)
              {
                     tasks.Enqueue(Task.NewTask<string, string, Callback<string, string>>(Show, msg, label, callBack));
                     return;
              }

              SetDelegate(callBack);

              ShowBox(msg, label, false);
       }
       /// <summary>
       /// The callback receives the button label and every checked checkbox label.
       /// </summary>
       public void Show(string msg, string label, Callback<string, string[]> callBack)
       {
              if (show)
              {
                     tasks.Enqueue(Task.NewTask<string, string, Callback<string, string[]>>(Show, msg, label, callBack));
                     return;
              }

              SetDelegate(callBack);

              ShowBox(msg, label);
       }
       /// <summary>
       /// The callback receives the button label, the first checked label (or an empty string) and
       /// all input texts in input order.
       /// </summary>
       public void Show(string msg, string label, Callback<string, string, string[]> callBack)
       {
              if (show)
              {
                     tasks.Enqueue(Task.NewTask<string, string, Callback<string, string, string[]>>(Show, msg, label, callBack));
                     return;
              }

              SetDelegate(callBack);

              ShowBox(msg, label);
       }
       /// <summary>
       /// The callback receives the button label, all checked labels and all input texts.
       /// </summary>
       public void Show(string msg, string label, Callback<string, string[], string[]> callBack)
       {
              if (show)
              {
                     tasks.Enqueue(Task.NewTask<string, string, Callback<string, string[], string[]>>(Show, msg, label, callBack));
                     return;
              }

              SetDelegate(callBack);

              ShowBox(msg, label);
       }

       #endregion

       #region Color

       /// <summary>
       /// The label spec has up to three comma-separated groups (buttons, checkboxes, inputs), each
       /// split on '|', so no label can contain a comma or '|'. For example,
       /// "OK|Cancel,A|B,Name[8]" gives two buttons, two checkboxes and one input. An empty or
       /// missing group gives no controls of that kind, and a null or empty spec gives a box with
       /// no buttons. When multipleChoice is false, the checkboxes become a radio group.
       /// </summary>
       private void ShowBox(string msg, string label,bool multipleChoice=true)
       {
              // Marks a box as up; until Exit clears this flag, every Show call is queued.
              show = true;

              string[] buttonLabels = null;
              string[] checkboxLabels = null;
              string[] inputLabels = null;
              if (!string.IsNullOrEmpty(label))
              {
                     string[] strs = label.Split(',');
                     if (!string.IsNullOrEmpty(strs[0])) buttonLabels = strs[0].Split('|');
                     if (strs.Length > 1 && !string.IsNullOrEmpty(strs[1])) checkboxLabels = strs[1].Split('|');
                     if (strs.Length > 2 && !string.IsNullOrEmpty(strs[2])) inputLabels = strs[2].Split('|');
              }

              int buttonLength = buttonLabels == null ? 0 : buttonLabels.Length;
              int checkboxLength = checkboxLabels == null ? 0 : checkboxLabels.Length;
              int inputLength = inputLabels == null ? 0 : inputLabels.Length;
              
              #region set width

              // Buttons are 150 wide with 30 between them, so two buttons need 150*2+30 = 330. A
              // checkbox needs its text width at size 32 plus 35 for the box sprite and gap. An
              // input row needs a fixed 513.
              int buttonWidth = 0;
              int checkboxWidth = 0;
              int inputWidth = 0;
              // Checkbox and input widths are measured only when there are buttons, matching the
              // build step below, which creates those controls only together with buttons.
              if(buttonLength>0)
              {
                     buttonWidth = Mathf.Max(150 * buttonLength + 30 * (buttonLength - 1), 0);
                     if (checkboxLength > 0)
                     {
                            foreach (string s in checkboxLabels)
                                   checkboxWidth = Mathf.Max(checkboxWidth, Mathf.CeilToInt(message.font.GetStrWidth(s, 32, 0))+35);
                     }
                     if (inputLength > 0)
                     {
                            inputWidth = 513;
                     }
              }

              // The message wraps at the widest control width but never narrower than 513. Once
              // the text is set, its measured RealWidth can still be smaller than that wrap width.
              message.lineWidth = Mathf.Max(buttonWidth, checkboxWidth, 513);
              message.text = msg;

              float padding = 30;
              float msgYScaler=message.cachedTransform.localScale.y;
              float msgWidth = message.RealWidth;
              // width is the inner width shared by the background, the button slots and the
              // checkbox row wrapping.
              float width = Mathf.Max(msgWidth, buttonWidth, checkboxWidth, inputWidth);

              // count ends as the number of checkbox rows. Each label takes l plus a 30 gap, and a
              // label that would push the running row width wd past width starts a new row. With
              // width 513 and three labels of l = 200, wd goes 230, then 460; 460+200 > 513 starts
              // row two with wd 230, giving count 2 and checkboxWidth max(430, 200) = 430.
              int count = 0;
              if (checkboxLength > 0)
              {
                     count = 1;
                     int wd = 0;

                     foreach (string s in checkboxLabels)
                     {
                            int l = Mathf.CeilToInt(message.font.GetStrWidth(s, 32, 0)) + 35;
                            if (wd + l > width)
                            {
                                   checkboxWidth = Mathf.Max(wd-30, checkboxWidth);
                                   wd = l+30;
                                   count++;
                            }
                            else
                            {
                                   wd += l + 30;
                            }
                     }
                     // The last row counts too, so a single row is centred on its own width.
                     checkboxWidth = Mathf.Max(wd-30, checkboxWidth);
              }

              // The background is width plus one padding on each side. Its height is the message
              // height (relativeSize times its y scale) plus two paddings. With buttons it adds
              // another padding, 60 for the button row, 40 per checkbox row and, for n inputs,
              // 40*n + padding*(n/2 + 1/2); one input adds 40 + 30 = 70.
              msgBg.cachedTransform.localScale = new Vector3(width + padding * 2
                     , message.relativeSize.y * msgYScaler + padding * 2
                     + (buttonLength > 0 ? padding + 60 + (checkboxLength > 0 ? 40 * count : 0) + (inputLength > 0 ? 40 * inputLength + padding * (inputLength * 0.5f + 0.5f) : 0) : 0), 0f);
              // Shifts the message left by half its measured width and sets its y to half the
              // background height minus one padding.
              message.transform.localPosition = new Vector3(-msgWidth * 0.5f, msgBg.cachedTransform.localScale.y * 0.5f - padding, 0);

              #endregion

              #region set controls position

              // Destroys any controls left from an earlier box before building new ones.
              ClearControl();

              if (buttonLength > 0)
              {
                            buttons = new GameObject[buttonLength];
                            // Buttons split width into equal slots and sit at the slot centres:
                            // width 330 with two buttons gives unit 165 and x at -82.5 and 82.5. y
                            // raises the 60-high button by half its height above one padding from
                            // the bottom.
                            float unit = width / buttonLength;
                            float x = (unit - width) * 0.5f;
                            float y = -msgBg.cachedTransform.localScale.y * 0.5f + padding+30;
                            for (int i = 0; i < buttonLength; i++)
                            {
                                   buttons[i] = BuildButton(i, buttonLabels[i]);
                                   buttons[i].transform.localPosition = new Vector3(x + unit * i, y, 0f);
                            }


                     #region set check boxs position
                     if (checkboxLength > 0)
                     {
                            int wd = 0;
                            // wtimes counts rows down from count, so the first row is the highest
                            // and each wrap moves the next checkbox 40 lower.
                            int wtimes = count;
                            checkboxs = new UICheckbox[checkboxLength];
                            // A single row is centred on its own width, while several rows start
                            // at the left edge of width.
                            x = wtimes < 2 ? -checkboxWidth * 0.5f : -width * 0.5f;
                            y = -msgBg.cachedTransform.localScale.y * 0.5f + padding * 1.5f + 60;
                            for (int i = 0; i < checkboxLength; i++)
                            {
                                   checkboxs[i] = BuildCheckBox(i, checkboxLabels[i]);
                                   // Sharing win as radioButtonRoot makes these checkboxes one
                                   // NGUI radio group.
                                   if(!multipleChoice)
                                          checkboxs[i].radioButtonRoot = win.transform;
                                   // Repeats the wrapping of the counting loop, so each checkbox
                                   // lands in the row that loop counted.
                                   int l = Mathf.CeilToInt(message.font.GetStrWidth(checkboxLabels[i], 32, 0)) + 35;
                                   if (wd + l > width)
                                   {
                                          wd = l + 30;
                                          wtimes--;
                                   }
                                   else
                                   {
                                          wd += l + 30;
                                   }
                                   // wd already includes this label and its gap, so wd - l - 30 is
                                   // the label's left offset in its row. With l = 200, the first
                                   // checkbox sits at 0 and the second at 230.
                                   checkboxs[i].transform.localPosition = new Vector3(x + (wd - l - 30), y + wtimes * 40 - 20f, 0f);
                            }
                     }
                     #endregion

                     #region set input 
                     if (inputLength > 0)
                     {
                            inputs = new UIInput[inputLength];
                            // Inputs sit above the checkbox rows (count is 0 without checkboxes),
                            // 55 apart, with the first input highest.
                            y = -msgBg.cachedTransform.localScale.y * 0.5f + padding * 2 + 60 + count * 40;
                            for (int i = 0; i < inputLength; i++)
                            {
                                   inputs[i] = BuildInput(i, inputLabels[i]);
                                   inputs[i].transform.localPosition = new Vector3(0, y + (inputLength - i) * 55 - 35, 0f);
                            }
                     }
                     #endregion
              }

              #endregion

              #region run box
              // Activates the box and plays the three open tweens forward. Exit plays the same
              // tweens in reverse to close it.
              gameObject.SetActiveRecursively(true);

              mask.Play(true);
              winA.Play(true);
              winS.Play(true);
              #endregion
       }

       /// <summary>
       /// Clears every callback, so a click on a button of the fading box runs none again.
       /// </summary>
       void Exit()
       {
              // Only an open box is closed, by reversing the open tweens; OnDisappear completes
              // the close when the mask's reverse ends.
              if (show)
              {
                     show = false;
                     SetDelegate(null);
                     mask.Play(false);
                     winA.Play(false);
                     winS.Play(false);
              }
              // Runs even when no box is up, so verify is reset on every Exit call.
              verify = false;
       }

       #endregion

       #region Events

       /// <summary>
       /// Param is the label originally given to SetClick, not the spaced-out text the button may
       /// display.
       /// </summary>
       void OnClickButton(MouseEventForward mef)
       {
              string label = (string)mef.Param;

              List<string> cks = new List<string>();
              List<string> inps = new List<string>();

              // Collects the label text of each checked checkbox and the text of every input, in
              // build order.
              if (checkboxs != null) foreach (UICheckbox cb in checkboxs) if (cb != null && cb.isChecked) cks.Add(cb.GetComponentInChildren<UILabel>().text);
              if (inputs != null) foreach (UIInput inp in inputs) if (inp != null) inps.Add(inp.text);

              #region call back
              // Calls only the set callback, passing whatever data its type can hold. callBack_0
              // gets true only for a button labelled exactly 确定 and false for any other. With no
              // callback, the click just closes the box.
              if (callBack_5 != null) callBack_5(label, cks.ToArray(), inps.ToArray());
              else if (callBack_4 != null) callBack_4(label, cks.Count > 0 ? cks[0] : string.Empty, inps.ToArray());
              else if (callBack_3 != null) callBack_3(label, cks.ToArray());
              else if (callBack_2 != null) callBack_2(label, cks.Count > 0 ? cks[0] : string.Empty);
              else if (callBack_1 != null) callBack_1(label);
              else if (callBack_0 != null) { if (label == "确定") callBack_0(true); else callBack_0(false); }
              else Exit();
              #endregion

              // Callbacks run while show is still true, so a Show called from inside a callback is
              // queued and appears after this box closes.
              if (!verify) Exit();
       }

       #endregion

       void OnDisappear(UITweener ta)
       {
              // Only the closing direction acts: it deactivates the box, destroys the controls and
              // starts at most one queued Show. That Show sets show again, so the rest of the
              // queue waits for the next close.
              if (ta.direction == AnimationOrTween.Direction.Reverse)
              {
                     gameObject.SetActiveRecursively(false);
                     ClearControl();
                     if (tasks.Count > 0)
                            tasks.Dequeue().Execution();
              }
       }

       /// <summary>
       /// Keeps the delegate only when its type is one of the six callback types. Null, or any
       /// other type, leaves all six cleared, and a click then just closes the box.
       /// </summary>
       void SetDelegate(Delegate callBack)
       {
              callBack_0 = null;
              callBack_1 = null;
              callBack_2 = null;
              callBack_3 = null;
              callBack_4 = null;
              callBack_5 = null;

              if (callBack is Callback<bool>) callBack_0 = callBack as Callback<bool>;
              else if (callBack is Callback<bool>) callBack_0 = callBack as Callback<bool>;
              else if (callBack is Callback<string>) callBack_1 = callBack as Callback<string>;
              else if (callBack is Callback<string, string>) callBack_2 = callBack as Callback<string, string>;
              else if (callBack is Callback<string, string[]>) callBack_3 = callBack as Callback<string, string[]>;
              else if (callBack is Callback<string, string, string[]>) callBack_4 = callBack as Callback<string, string, string[]>;
              else if (callBack is Callback<string, string[], string[]>) callBack_5 = callBack as Callback<string, string[], string[]>;
       }

       #region Controls

       /// <summary>
       /// Builds one button under win: a label at depth 12 over a 150x60 sliced sprite at depth 11,
       /// a collider, a click forwarder carrying label, and image swapping between the normal and
       /// press sprites. Every widget starts with zero alpha.
       /// </summary>
       GameObject BuildButton(int index, string label)
       {
              GameObject go = NGUITools.AddChild(win, "btn_" + index);

              if (!string.IsNullOrEmpty(label))
              {
                     UILabel lb = NGUITools.AddWidget<UILabel>(go);
                     lb.font = message.font;
                     lb.cachedTransform.localScale = new Vector3(36, 36, 0);
                     lb.text = label;
                     lb.color = new Color(0, 0, 0, 0);
                     lb.depth = 12;

                     // A label wider than 108 at size 36 is scaled down to fit 108; a width of 144
                     // gives 108*36/144 = 27.
                     float width = lb.RealWidth;
                     if (width > 108)
                     {
                            lb.cachedTransform.localScale = new Vector3(108 * 36 / width, 108 * 36 / width, 0);
                     }
                     else
                     {
                            // Shorter two- or three-character labels are spaced out instead: two
                            // spaces between two characters, and one between each of three, so
                            // "ABC" shows as "A B C".
                            if (label.Length == 2)
                                   lb.text = label.Insert(1, "  ");
                            else if (label.Length == 3)
                                   lb.text = label.Insert(1, " ").Insert(3, " ");
                     }
              }

              UISlicedSprite spir = NGUITools.AddWidget<UISlicedSprite>(go);
              spir.atlas = msgBg.atlas;
              spir.spriteName = "btn_system_normal";
              spir.cachedTransform.localScale = new Vector3(150, 60, 0);
              spir.depth = 11;
              spir.color = new Color(1, 1, 1, 0);

              NGUITools.AddWidgetCollider(go);
              go.AddComponent<MouseEventForward>().SetClick(OnClickButton, label);
              UIImageButton imb = go.AddComponent<UIImageButton>();
              imb.target = spir;
              imb.hoverSprite = imb.normalSprite = "btn_system_normal";
              imb.disableSprite = imb.pressedSprite = "btn_system_press";

              return go;
       }

       /// <summary>
       /// The box and check sprites share the centre x 17.5, so the 32-wide box spans 1.5 to 33.5
       /// and the left-pivoted label starts at 35. That is the +35 ShowBox adds to each checkbox
       /// width.
       /// </summary>
       UICheckbox BuildCheckBox(int index, string label)
       {
              GameObject go = NGUITools.AddChild(win, "CheckBox_" + index);

              UISlicedSprite box = NGUITools.AddWidget<UISlicedSprite>(go);
              box.atlas = msgBg.atlas;
              box.spriteName = "check_false";
              box.cachedTransform.localScale = new Vector3(32, 32, 0);
              box.cachedTransform.localPosition = new Vector3(17.5f, 0, 0);
              box.depth = 11;
              box.color = new Color(1, 1, 1, 0);

              UISprite check = NGUITools.AddWidget<UISprite>(go);
              check.atlas = msgBg.atlas;
              check.spriteName = "check_true";
              check.MakePixelPerfect();
              check.cachedTransform.localPosition = new Vector3(17.5f, 0, 0);
              check.depth = 12;
              check.color = box.color;

              if (!string.IsNullOrEmpty(label))
              {
                     UILabel lb = NGUITools.AddWidget<UILabel>(go);
                     lb.font = message.font;
                     lb.cachedTransform.localScale = new Vector3(32, 32, 0);
                     lb.cachedTransform.localPosition = new Vector3(35, 1, 0);
                     lb.text = label;
                     lb.depth = 12;
                     lb.pivot = UIWidget.Pivot.Left;
                     lb.color = box.color;
              }

              NGUITools.AddWidgetCollider(go);
              // Press feedback scales only the box sprite, to 0.95.
              UIButtonScale ibs = go.AddComponent<UIButtonScale>();
              ibs.hover = Vector3.one;
              ibs.pressed = new Vector3(0.95f, 0.95f, 1);
              ibs.duration = 0.05f;
              ibs.tweenTarget = box.cachedTransform;

              // checkSprite is shown while the checkbox is checked, and every checkbox starts
              // checked.
              UICheckbox chk = go.AddComponent<UICheckbox>();
              chk.checkSprite = check;
              chk.startsChecked = true;

              return chk;
       }

       /// <summary>
       /// Builds a 300x40 input field whose label can carry bracket tags: [*] makes it a password
       /// field, [N] limits it to N characters, and [Nb] or [NB] limits it to N counted as bytes.
       /// Each tag that is read is removed, leaving des as the shown description.
       /// </summary>
       UIInput BuildInput(int index, string label)
       {
              GameObject go = NGUITools.AddChild(win, "Input_" + index);

              UISlicedSprite box = NGUITools.AddWidget<UISlicedSprite>(go);
              box.atlas = msgBg.atlas;
              box.spriteName = "check_false";
              box.pivot = UIWidget.Pivot.Left;
              box.cachedTransform.localScale = new Vector3(300, 40, 0);
              box.cachedTransform.localPosition = new Vector3(-75, 0, 0);
              box.depth = 11;
              box.color = new Color(1, 1, 1, 0);

              NGUITools.AddWidgetCollider(go);

              char[] cs = label.ToCharArray();
              string des = label;
              bool isPwd = false;
              bool bytes = false;
              int maxChars = 0;
              // Trace for "Name[8b][*]": the '[' at index 4 finds ']' at 7; num "8b" sets bytes
              // and maxChars 8 and removes "[8b]"; i jumps to 7, then "[*]" sets isPwd, leaving
              // des as "Name".
              for (int i = 0; i < cs.Length; i++)
              {
                     if (cs[i] == '[')
                     {
                            if (cs[i + 1] == '*' && cs[i + 2] == ']')
                            {
                                   isPwd = true;
                                   des = des.Replace("[*]", string.Empty);
                                   i += 2;
                            }
                            else
                            {
                                   int j = label.IndexOf(']', i);
                                   if (j > i)
                                   {
                                          string num = label.Substring(i + 1, j - i - 1);
                                          // An empty [] stays in the description, and scanning
                                          // moves on to the next character.
                                          if (string.IsNullOrEmpty(num)) continue;
                                          bytes = num.EndsWith("b") || num.EndsWith("B");
                                          if (bytes) num = num.Remove(num.Length - 1);
                                          try
                                          {
                                                 // A non-numeric value leaves no limit, and the tag
                                                 // stays in the label. Scanning goes on after the
                                                 // tag, so a "[*]" behind it is still read.
                                                 maxChars = (int)Convert.ChangeType(num, typeof(int));
                                                 des = des.Replace(label.Substring(i, j - i + 1), string.Empty);
                                          }
                                          catch
                                          {
                                                 // A failed number also clears the byte flag set just
                                                 // above.
                                                 bytes = false;
                                                 maxChars = 0;
                                          }
                                          // Skips past the closing bracket whether or not the
                                          // number parsed.
                                          i = j;
                                   }
                            }
                     }
              }



              UILabel[] lbs = new UILabel[2];
              for (int n = 0; n < 2; n++)
              {
                     UILabel lb = NGUITools.AddWidget<UILabel>(go);
                     lb.font = message.font;
                     lb.cachedTransform.localScale = new Vector3(32, 32, 0);
                     lb.maxLineCount = 1;
                     lb.depth = 12;
                     lbs[n] = lb;
              }

              // lbs[0] becomes the input's own text label: grey at first, a fixed prefix before
              // des, left-pivoted just inside the box, whose left edge is at -75.
              lbs[0].cachedTransform.localPosition = new Vector3(-70, 1, 0);
              lbs[0].lineWidth = 290;
              lbs[0].text = "请输入" + des;
              lbs[0].pivot = UIWidget.Pivot.Left;
              lbs[0].color = new Color(0.5f, 0.5f, 0.5f, 0);

              // lbs[1] is a caption showing des, right-pivoted at -105 so that it ends 30 left of
              // the box.
              lbs[1].cachedTransform.localPosition = new Vector3(-105, 2, 0);
              lbs[1].lineWidth = 120;
              lbs[1].text = des;
              lbs[1].pivot = UIWidget.Pivot.Right;
              lbs[1].color = box.color;

              UIInput inp = go.AddComponent<UIInput>();
              inp.label = lbs[0];
              inp.activeColor = Color.black;
              inp.isPassword = isPwd;
              inp.disChinese = isPwd;
              inp.maxChars = maxChars;
              inp.maxCharsIsByte = bytes;

              return inp;
       }

       /// <summary>
       /// Destroys every control ShowBox built and drops the arrays. It runs before each build and
       /// after each close, and null slots are skipped.
       /// </summary>
       void ClearControl()
       {
              if (buttons != null)
              {
                     foreach (GameObject go in buttons)
                            NGUITools.Destroy(go);
                     buttons = null;
              }
              if (checkboxs != null)
              {
                     foreach (UICheckbox cb in checkboxs)
                            if (cb != null) NGUITools.Destroy(cb.gameObject);
                     checkboxs = null;
              }
              if (inputs != null)
              {
                     foreach (UIInput inp in inputs)
                            if (inp != null) NGUITools.Destroy(inp.gameObject);
                     inputs = null;
              }
       }

       #endregion

       /// <summary>
       /// Lets other code check whether a box is up, and so whether a Show call would be queued.
       /// </summary>
       public static bool IsShow { get { return show; } }
}
