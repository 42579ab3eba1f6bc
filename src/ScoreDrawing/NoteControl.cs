/*
 * Colours the Image of a drawn note. The Set…Color methods record a judgement colour and show it.
 * SetCursor shows a cursor colour while the note is current, and afterwards returns to the
 * recorded colour.
 */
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

    private Color statusColor = normalColor;

    // 演奏到该音符时(show)以光标颜色显示，光标离开后恢复音符的判定颜色
    public void SetCursor(Note note, bool show, Color color)
    {
        NoteImage.color = show ? color : statusColor;
    }

    public void SetNormalColor()
    {
        NoteImage.color = statusColor = normalColor;
    }

    public void SetHighLightColor()
    {
        NoteImage.color = statusColor = highLightColor;
    }

    public void SetFaultColor()
    {
        NoteImage.color = statusColor = faultColor;
    }
}
