// Forwards the NGUI click on its object to the callback set last.
using UnityEngine;

public class MouseEventForward : MonoBehaviour
{
    private Callback click;

    /// <summary>
    /// The value given with the callback; the handlers cast it back (an index, a serial, a string, ...).
    /// </summary>
    public object Param { get; private set; }

    /// <summary>
    /// Calls click with no argument.
    /// </summary>
    public void SetClick(Callback click)
    {
        Param = null;
        this.click = click;
    }

    /// <summary>
    /// Calls click with this component, so the handler can read Param.
    /// </summary>
    public void SetClick(Callback<MouseEventForward> click, object param)
    {
        Param = param;
        this.click = click == null ? null : (Callback)delegate { click(this); };
    }

    /// <summary>
    /// Calls click with this component when it is a T (as with T = MouseEventForward), otherwise with Param as a T.
    /// </summary>
    public void SetClick<T>(Callback<T> click, object param)
    {
        Param = param;
        this.click = click == null ? null : (Callback)delegate
        {
            object self = this;
            click(self is T ? (T)self : (T)Param);
        };
    }

    public void ClearEvent()
    {
        click = null;
        Param = null;
    }

    /// <summary>
    /// The click message NGUI sends to the object under the touch.
    /// </summary>
    void OnClick()
    {
        if (click != null)
            click();
    }
}
