using UnityEngine;
using UnityEngine.UI;
using MusicXml;

/// <summary>
/// 画出的音符：按演奏状态给音符图片着色
/// </summary>
public class NoteControl : MonoBehaviour
{
    public static Color normalColor = Color.black;
    public static Color highLightColor = new Color(33f / 255, 210.0f / 255, 1, 1);
    public static Color faultColor = Color.red;

    private Image NoteImage
    {
        get { return GetComponent<Image>(); }
    }

    // 演奏到该音符(show)或该音符结束时的颜色
    public void SetCursor(Note note, bool show, Color color)
    {
        NoteImage.color = color;
    }

    public void SetNormalColor()
    {
        NoteImage.color = normalColor;
    }

    public void SetHighLightColor()
    {
        NoteImage.color = highLightColor;
    }

    public void SetFaultColor()
    {
        NoteImage.color = faultColor;
    }
}
