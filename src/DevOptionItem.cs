/*
 * Runs one editable numeric option row, keeping the min, max and value fields in step with the
 * slider, and passes every slider change on to OnChanged.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DevOptionItem : MonoBehaviour
{
    public TMP_Text txtTitle;
    public TMP_InputField inputMin;
    public TMP_InputField inputMax;
    public TMP_InputField inputValue;
    public Slider slider;

    public UnityAction<float> OnChanged;
    
    private void Awake()
    {
        inputMin.onEndEdit.AddListener(OnEndEditMin);
        inputMax.onEndEdit.AddListener(OnEndEditMax);
        inputValue.onEndEdit.AddListener(OnEndEditValue);
        slider.onValueChanged.AddListener(OnValueChanged);
    }

    /// <summary>
    /// Setting slider.value here fires OnValueChanged, which reaches OnChanged only if a listener
    /// is already attached.
    /// </summary>
    public void Setup(string title, float min, float max, float value)
    {
        txtTitle.text = title;
        inputMin.text = min.ToString();
        inputMax.text = max.ToString();
        inputValue.text = value.ToString();
        slider.minValue = min;
        slider.maxValue = max;
        slider.value = value;
    }

    private void OnEndEditMin(string value)
    {
        // A failed parse leaves result at 0, so unparsable text sets the bound to 0.
        float.TryParse(value, out float result);
        slider.minValue = result;
    }

    private void OnEndEditMax(string value)
    {
        float.TryParse(value, out float result);
        slider.maxValue = result;
    }

    private void OnEndEditValue(string value)
    {
        // Unparsable text is ignored; a parsed value is clamped by the slider to its range and
        // comes back through OnValueChanged.
        if (float.TryParse(value, out float result))
        {
            slider.value = result;
        }
    }

    private void OnValueChanged(float value)
    {
        inputValue.text = value.ToString();
        OnChanged?.Invoke(value);
    }
}
