// Stands in for NGUI's UIImageButton (with this project's disableSprite): shows the normal sprite when enabled, the disabled one when not.
using UnityEngine;

public class UIImageButton : MonoBehaviour
{
    public UISprite target;
    public string normalSprite;
    public string hoverSprite;
    public string pressedSprite;
    public string disableSprite;

    void OnEnable()
    {
        if (target != null && !string.IsNullOrEmpty(normalSprite)) target.spriteName = normalSprite;
    }

    void OnDisable()
    {
        if (target != null && !string.IsNullOrEmpty(disableSprite)) target.spriteName = disableSprite;
    }
}
