/*
 * Switches a note marker image between states: correct and wrong load a result sprite at full
 * white, the pre state only retints the current sprite, and normal restores the default sprite
 * fully transparent so nothing shows.
 */
using UnityEngine;
using UnityEngine.UI;

public class NoteMark : MonoBehaviour {

    public Image img;
    public void SetHighLightColor()
    {
        img.sprite = Resources.Load<Sprite>("Texture/弹奏/correct");
		img.color = new Color32 (255, 255, 255, 255);
    }
    public void SetFaultColor()
    {
		img.sprite = Resources.Load<Sprite>("Texture/弹奏/wrong");
		img.color = new Color32 (255, 255, 255, 255);
    }
    public void SetPreColor()
    {
        img.color = new Color32(36, 175, 244, 136);
    }

    public void SetNormalColor()
    {
        img.sprite = Resources.Load<Sprite>("Texture/Notes/noteMark");
        img.color = new Color32(0, 0, 0, 0);
    }
}
