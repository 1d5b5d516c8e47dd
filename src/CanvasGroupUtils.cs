using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Colours every graphic under this object at once.
/// </summary>
public class CanvasGroupUtils : MonoBehaviour
{
    private Color _overrideColor = Color.white;

    public Color overrideColor
    {
        get => _overrideColor;
        set
        {
            _overrideColor = value;
            foreach (var graphic in GetComponentsInChildren<Graphic>(true))
                graphic.color = value;
        }
    }
}
