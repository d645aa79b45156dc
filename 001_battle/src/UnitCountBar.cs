/*
 * Shows a count against its maximum as a slider fill and an "n/max" label.
 */
using UnityEngine;

public class UnitCountBar : MonoBehaviour
{
    public UISlider slider;
    public UILabel label;

    private int _maxCount;
    private int _count;

    public void SetValue(int value, int max)
    {
        _maxCount = max;
        _count = value;

        // Float division: 3 of 4 gives 0.75, while a max of 0 gives Infinity or NaN instead of
        // throwing.
        slider.value = (float)_count / (float)_maxCount;
        label.text = string.Format("{0}/{1}", _count, _maxCount);
    }

    private void Awake()
    {
    }
}
