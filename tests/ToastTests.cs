/*
 * Each test starts a fresh scene through AppHost, acts, then advances with Host and checks the
 * result; the toast tests watch the panel's local y go to zero and then to fifty.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ToastTests
{
    // The toast slides in under the named canvas, stays, slides out and hides.
    [Fact]
    public void ToastSlidesInStaysAndSlidesOut()
    {
        AppHost.NewScene();
        ToastMessage.ShowMessage("你好", "Canvas", 300);
        Host.Step();
        Assert.Equal("你好", AppHost.Toast());
        GameObject panel = GameObject.Find("Canvas/ToastMessage(Clone)/Panel");
        Assert.True(Host.StepUntil(() => panel.transform.localPosition.y == 0, 2));
        Host.StepFor(0.2f);
        // Still zero after a further 0.2 of stepping, so the toast holds before sliding out.
        Assert.Equal(0, panel.transform.localPosition.y);
        Assert.True(Host.StepUntil(() => !panel.activeSelf, 2));
        // The hidden panel rests at y 50.
        Assert.Equal(50, panel.transform.localPosition.y);
    }

    [Fact]
    public void ToastWithoutItsCanvasShowsNothing()
    {
        AppHost.NewScene();
        ToastMessage.ShowMessage("你好", "Other");
        Host.Step();
        // The scene has no "Other" canvas, so no toast appears.
        Assert.Null(AppHost.Toast());
    }

    // The debug panel prepends what it is given.
    [Fact]
    public void DebugPanelPrependsOutput()
    {
        AppHost.NewScene();
        GameObject go = new GameObject("Debug");
        go.AddComponent<Text>().text = "c";
        go.AddComponent<DebugPanel>();
        DebugPanel.Instance.Output("b");
        DebugPanel.Instance.Output("a");
        // The text starts as "c"; "b" makes "bc", then "a" makes "abc".
        Assert.Equal("abc", go.GetComponent<Text>().text);
    }
}
