/*
 * Exercises the piano-connection code through a simulated host. Each test starts from
 * AppHost.NewScene and builds the objects the scripts look up by name. It delivers device
 * callbacks by SendMessage to the CommonInformation object, steps frames with Host, and reads the
 * recorded native calls, toasts and button sprites. The BluetoothPanel and ConnectButton helpers
 * are used together, and the button holds the panel it opens. GlobalDataHandle.ConnectType is
 * static state shared by all these scripts: tests set it directly and also check what callbacks
 * leave in it. AndroidHost.Calls accumulates within a test, so it is cleared before a check that a
 * step made no call or one particular call.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class PianoTests
{
    /// <summary>
    /// A search result of two devices, as a JSON list of mac and name pairs with its size; the
    /// search test sends it twice, once per opening of the panel.
    /// </summary>
    const string TwoPianos = "{\"list\":[{\"mac\":\"AA:01\",\"name\":\"Piano A\"},{\"mac\":\"AA:02\",\"name\":\"Piano B\"}],\"size\":2}";

    /// <summary>
    /// Looked up by name on every read, so it resolves to the CommonInformation object of whichever
    /// scene is current; it is null if none is found.
    /// </summary>
    static GameObject Common { get { return GameObject.Find("CommonInformation"); } }

    /// <summary>
    /// Matches a recorded native call by method name and by its arguments joined with commas,
    /// returning at the first match. For example, Asked("connected", "AA:02") matches a call whose
    /// arguments join to "AA:02". Asked with no arguments matches only a call whose arguments join
    /// to an empty string.
    /// </summary>
    static bool Asked(string method, params object[] args)
    {
        foreach ((string method, object[] args) call in AndroidHost.Calls)
            if (call.method == method && string.Join(",", call.args) == string.Join(",", args))
                return true;
        return false;
    }

    /// <summary>
    /// The button's current sprite name, which the connect controllers switch to show the state; it
    /// throws if the Image has no sprite yet.
    /// </summary>
    static string Icon(GameObject button)
    {
        return button.GetComponent<Image>().sprite.name;
    }

    // The Bluetooth panel as the scene holds it: its texts, buttons, list content and a row template.
    static BTConnectPanel BluetoothPanel(GameObject screen)
    {
        GameObject go = AppHost.Child(screen, "BTPanel");
        // The object is deactivated before the component is added, so its Awake and OnEnable wait
        // until a test activates it, by which time every field below is assigned. The panel also
        // starts hidden, which the connect-button clicks rely on.
        go.SetActive(false);
        BTConnectPanel panel = go.AddComponent<BTConnectPanel>();
        panel.panel = go;
        panel.btnRefresh = AppHost.Child<Button>(go, "Refresh");
        panel.btnClose = AppHost.Child<Button>(go, "Close");
        panel.txtWaitForDiscover = AppHost.Child<Text>(go, "Wait");
        panel.txtNodeviceFound = AppHost.Child<Text>(go, "NoDevice");
        // The row container; the search test counts its children and reads its RectTransform
        // height.
        panel.scrollContent = AppHost.Child<RectTransform>(go, "Content").gameObject;
        GameObject templates = AppHost.Screen("Templates");
        GameObject item = AppHost.Child(templates, "BlueToothItem");
        // The row template lives under a separate Templates screen, not inside the list content,
        // so the content's child count covers only rows built from search results.
        BlueToothItem row = item.AddComponent<BlueToothItem>();
        // The Button sits on the row's root, so clicking a row's object, as the tests do, reaches
        // its connect handler.
        row.btnConnect = item.AddComponent<Button>();
        row.txtDeviceName = AppHost.Child<Text>(item, "Name");
        panel.itemPrefab = item;
        return panel;
    }

    static GameObject ConnectButton(GameObject screen, BTConnectPanel panel)
    {
        // The Image holds the icon that Icon reads and the Button takes clicks; the controller
        // gets the panel's object, which it shows when clicked while unconnected.
        GameObject button = AppHost.Child(screen, "ConnectBtn");
        button.AddComponent<Image>();
        button.AddComponent<Button>();
        button.AddComponent<ConnectBtnController>().btPanel = panel.gameObject;
        return button;
    }

    // The connect button's icon follows the connection; a click while connected names the device,
    // otherwise it opens the Bluetooth panel and asks the device to scan.
    [Fact]
    public void ConnectButtonFollowsConnectionAndOpensSearch()
    {
        AppHost.NewScene();
        GameObject screen = AppHost.Screen("Main");
        BTConnectPanel panel = BluetoothPanel(screen);
        GameObject button = ConnectButton(screen, panel);
        screen.SetActive(true);
        // One frame lets the controller set its first icon while nothing is connected.
        Host.Step();
        Assert.Equal("未连接", Icon(button));

        // A click while unconnected both shows the panel and asks the device to scan.
        Host.Click(button);
        Assert.True(panel.gameObject.activeSelf);
        Assert.True(Asked("createbleConnection"));

        // The icon changes with no frame stepped, so the connect callback alone updates the
        // button.
        Common.SendMessage("BleConnectListener", "true");
        Assert.Equal("已连接", Icon(button));
        // Cleared so the empty check below shows that a click while connected asks the device
        // nothing.
        AndroidHost.Clear();
        Host.Click(button);
        Assert.Equal("已连接蓝牙设备", AppHost.Toast());
        Assert.Empty(AndroidHost.Calls);

        // Setting the type on the field changes which toast the next click shows, one text each
        // for Bluetooth, USB and MIDI.
        GlobalDataHandle.ConnectType = CommonInformation.ConnectType.USB;
        Host.Click(button);
        Assert.Equal("已连接USB设备", AppHost.Toast());
        GlobalDataHandle.ConnectType = CommonInformation.ConnectType.MIDI;
        Host.Click(button);
        Assert.Equal("已连接Midi设备", AppHost.Toast());

        // The type is cleared on the field itself, not through a callback, and a frame is stepped
        // before the icon is read back.
        GlobalDataHandle.ConnectType = CommonInformation.ConnectType.NONE;
        Host.Step();
        Assert.Equal("未连接", Icon(button));
    }

    // A search result of two devices gives two named rows 80 apart in content sized to fit, and the
    // refresh button works again; a row's click hides the panel and asks the device to connect to its mac.
    [Fact]
    public void SearchResultListsDevicesAndRowConnects()
    {
        AppHost.NewScene();
        GameObject screen = AppHost.Screen("Main");
        BTConnectPanel panel = BluetoothPanel(screen);
        screen.SetActive(true);
        // The helper leaves the panel inactive; activating it stands for the connect button's
        // click.
        panel.gameObject.SetActive(true);
        // A "false" Bluetooth status answer makes the panel scan, and refresh stays disabled until
        // a result arrives.
        panel.GetBlueStatus("false");
        Host.Step();
        Assert.True(Asked("createbleConnection"));
        Assert.False(panel.btnRefresh.enabled);

        Common.SendMessage("BleSearchResult", TwoPianos);
        Host.Step();
        Transform content = panel.scrollContent.transform;
        Assert.Equal(2, content.childCount);
        Assert.Equal("Piano A", content.GetChild(0).GetComponent<BlueToothItem>().txtDeviceName.text);
        Assert.Equal("Piano B", content.GetChild(1).GetComponent<BlueToothItem>().txtDeviceName.text);
        // Rows are placed 80 apart, the first above the second.
        Assert.Equal(80, content.GetChild(0).localPosition.y - content.GetChild(1).localPosition.y);
        Assert.Equal(220, panel.scrollContent.GetComponent<RectTransform>().sizeDelta.y);
        // The result re-enables refresh and hides both the waiting and the no-device texts.
        Assert.True(panel.btnRefresh.enabled);
        Assert.False(panel.txtWaitForDiscover.gameObject.activeSelf);
        Assert.False(panel.txtNodeviceFound.gameObject.activeSelf);

        // Cleared so the check below matches the call made by the row click, carrying the second
        // row's mac.
        AndroidHost.Clear();
        Host.Click(content.GetChild(1).gameObject);
        Assert.False(panel.gameObject.activeSelf);
        Assert.Equal("正在连接钢琴", AppHost.Toast());
        Assert.True(Asked("connected", "AA:02"));

        // Opened again (as the connect button does), the new search starts from an empty list.
        panel.gameObject.SetActive(true);
        panel.GetBlueStatus("false");
        Common.SendMessage("BleSearchResult", TwoPianos);
        Host.Step();
        Assert.Equal(2, content.childCount);
    }

    // A refresh removes the old rows and scans again; an empty result or a failure shows the no-device text.
    [Fact]
    public void RefreshClearsRowsAndNoDeviceShowsText()
    {
        AppHost.NewScene();
        GameObject screen = AppHost.Screen("Main");
        BTConnectPanel panel = BluetoothPanel(screen);
        screen.SetActive(true);
        panel.gameObject.SetActive(true);
        // No status answer is given here; a result still fills the list once the panel is active.
        Host.Step();
        Common.SendMessage("BleSearchResult", "{\"list\":[{\"mac\":\"AA:01\",\"name\":\"Piano A\"}],\"size\":1}");
        Host.Step();
        Assert.Equal(1, panel.scrollContent.transform.childCount);

        AndroidHost.Clear();
        // Refresh removes the old row by the next frame and requests a new scan.
        Host.Click(panel.btnRefresh.gameObject);
        Host.Step();
        Assert.Equal(0, panel.scrollContent.transform.childCount);
        Assert.True(Asked("createbleConnection"));
        Assert.False(panel.btnRefresh.enabled);
        // Host.Click returns false because refresh stays disabled while a scan runs, so a second
        // refresh is refused.
        Assert.False(Host.Click(panel.btnRefresh.gameObject));

        // An empty list shows the no-device text and re-enables refresh with no frame stepped.
        Common.SendMessage("BleSearchResult", "{\"list\":[],\"size\":0}");
        Assert.True(panel.txtNodeviceFound.gameObject.activeSelf);
        Assert.True(panel.btnRefresh.enabled);

        Host.Click(panel.btnRefresh.gameObject);
        Assert.False(panel.txtNodeviceFound.gameObject.activeSelf);
        // The failure callback goes to the panel's own object, not to CommonInformation, and ends
        // the wait the same way an empty result does.
        panel.gameObject.SendMessage("SearchFail", "");
        Assert.True(panel.txtNodeviceFound.gameObject.activeSelf);
        Assert.False(panel.txtWaitForDiscover.gameObject.activeSelf);
        Assert.True(panel.btnRefresh.enabled);
    }

    // Each device callback sets the connection type and toasts; a keyboard message while unconnected
    // counts as a Bluetooth connection.
    [Fact]
    public void DeviceCallbacksSetConnectionType()
    {
        AppHost.NewScene();
        int changes = 0;
        // Counts connection-change events; the final check expects one per step, including steps
        // that leave the type unchanged.
        CommonInformation.Instance.ConnectStateChange += () => changes++;
        // Each row gives the callback, its message, the type expected afterwards and the last
        // toast expected; a toast equal to the previous row's means the last toast is unchanged.
        // Traced: BleConnectListener "false" while on USB keeps USB and leaves the last toast as
        // it was. Each close callback clears only its own type: UsbConnectClose leaves Bluetooth
        // connected and BleCloseLitener leaves USB connected. The keyboard message "1,44," while
        // unconnected yields Bluetooth.
        var steps = new List<(string method, string msg, CommonInformation.ConnectType type, string toast)>
        {
            ("BleConnectListener", "true", CommonInformation.ConnectType.BLUETOOTH, "蓝牙设备连接成功"),
            ("UsbConnectClose", "USB已断开", CommonInformation.ConnectType.BLUETOOTH, "USB已断开"),
            ("BleCloseLitener", "蓝牙已断开", CommonInformation.ConnectType.NONE, "蓝牙已断开"),
            ("UsbConnectListener", "true", CommonInformation.ConnectType.USB, "USB设备连接成功"),
            ("BleConnectListener", "false", CommonInformation.ConnectType.USB, "USB设备连接成功"),
            ("BleCloseLitener", "蓝牙断开", CommonInformation.ConnectType.USB, "蓝牙断开"),
            ("UsbConnectListener", "false", CommonInformation.ConnectType.NONE, "蓝牙断开"),
            ("UsbConnectListener", "true", CommonInformation.ConnectType.USB, "USB设备连接成功"),
            ("UsbConnectClose", "USB拔出", CommonInformation.ConnectType.NONE, "USB拔出"),
            ("MidiConnnectListen", "true", CommonInformation.ConnectType.MIDI, "midi设备连接成功"),
            ("MidiConnnectListen", "false", CommonInformation.ConnectType.NONE, "断开midi连接"),
            ("GetKeyboardMessage", "1,44,", CommonInformation.ConnectType.BLUETOOTH, "蓝牙设备连接成功"),
        };
        foreach ((string method, string msg, CommonInformation.ConnectType type, string toast) step in steps)
        {
            Common.SendMessage(step.method, step.msg);
            Assert.Equal(step.type, GlobalDataHandle.ConnectType);
            Assert.Equal(step.toast, AppHost.Toast());
        }
        Assert.Equal(steps.Count, changes);
        // None of these callbacks asks the device for anything.
        Assert.Empty(AndroidHost.Calls);
    }

    // MIDI joining closes Bluetooth; a USB join closes Bluetooth first, connects USB when unconnected,
    // and leaves a USB or MIDI connection alone.
    [Fact]
    public void MidiAndUsbCloseBluetooth()
    {
        AppHost.NewScene();
        // With Bluetooth connected, a MIDI join closes it and becomes the type.
        GlobalDataHandle.ConnectType = CommonInformation.ConnectType.BLUETOOTH;
        Common.SendMessage("MidiConnnectListen", "true");
        Assert.True(Asked("CloseConnect"));
        Assert.Equal(CommonInformation.ConnectType.MIDI, GlobalDataHandle.ConnectType);

        AndroidHost.Clear();
        // UsbJoin while MIDI is connected makes no native call.
        Common.SendMessage("UsbJoin");
        Assert.Empty(AndroidHost.Calls);
        GlobalDataHandle.ConnectType = CommonInformation.ConnectType.BLUETOOTH;
        Common.SendMessage("UsbJoin");
        // Bluetooth is closed before the USB connection is requested, in that order.
        Assert.Equal(new[] { "CloseConnect", "createusbConnection" }, AndroidHost.Calls.ConvertAll(c => c.method));
        AndroidHost.Clear();
        GlobalDataHandle.ConnectType = CommonInformation.ConnectType.NONE;
        Common.SendMessage("UsbJoin");
        Assert.Equal(new[] { "createusbConnection" }, AndroidHost.Calls.ConvertAll(c => c.method));
    }

    // KbdReciver asks for the Bluetooth state and scans when it is off; its connect listener sets the
    // type and the connect button's icon, and a "false" answer leaves the piano unconnected.
    [Fact]
    public void KeyboardReceiverConnectListenerSetsTypeAndIcon()
    {
        AppHost.NewScene();
        GameObject screen = AppHost.Screen("Main");
        BTConnectPanel panel = BluetoothPanel(screen);
        GameObject button = ConnectButton(screen, panel);
        KbdReciver receiver = AppHost.Child(screen, "KbdReciver").AddComponent<KbdReciver>();
        screen.SetActive(true);
        Host.Step();

        // A Bluetooth connect first asks for the Bluetooth state; only the "false" answer below
        // leads to the scan request.
        receiver.connect("bluetooth");
        Assert.True(Asked("getblestatus"));
        receiver.gameObject.SendMessage("GetBlueStatus", "false");
        Assert.True(Asked("createbleConnection"));
        receiver.connect("usb");
        Assert.True(Asked("createusbConnection"));

        // The receiver's connect listener sets the type and the button's icon with no frame
        // stepped.
        receiver.gameObject.SendMessage("ConnectListener", "true");
        Assert.Equal(CommonInformation.ConnectType.BLUETOOTH, GlobalDataHandle.ConnectType);
        Assert.Equal("已连接", Icon(button));

        // A failed connect toasts and clears the type; the icon is checked after a frame, and a
        // click then opens the panel as in any unconnected state.
        receiver.gameObject.SendMessage("ConnectListener", "false");
        Assert.Equal("未找到可用钢琴", AppHost.Toast());
        Assert.Equal(CommonInformation.ConnectType.NONE, GlobalDataHandle.ConnectType);
        Host.Step();
        Assert.Equal("未连接", Icon(button));
        Host.Click(button);
        Assert.True(panel.gameObject.activeSelf);
    }

    // The classroom connect icon and its toast follow the connection.
    [Fact]
    public void ClassroomConnectIconFollowsConnection()
    {
        AppHost.NewScene();
        // Set before the screen first runs, so the first icon already shows the USB state.
        GlobalDataHandle.ConnectType = CommonInformation.ConnectType.USB;
        GameObject screen = AppHost.Screen("ChoiceClass");
        GameObject button = AppHost.Child(screen, "Connect");
        button.AddComponent<Image>();
        button.AddComponent<Button>();
        button.AddComponent<ConnectController>();
        screen.SetActive(true);
        Host.Step();
        Assert.Equal("usb已连接@2x", Icon(button));
        Host.Click(button);
        Assert.Equal("已连接设备", AppHost.Toast());

        // Unplugging USB switches both the icon and the click toast to their disconnected forms.
        Common.SendMessage("UsbConnectClose", "USB拔出");
        Assert.Equal("USB断开@2x", Icon(button));
        Host.Click(button);
        Assert.Equal("请确认USB连接状态", AppHost.Toast());
        // A MIDI connection shows the same connected sprite as USB.
        Common.SendMessage("MidiConnnectListen", "true");
        Assert.Equal("usb已连接@2x", Icon(button));

        // Once the scene is left, a connection change reaches the next screen's connect button, and nothing throws.
        SceneManager.LoadScene("MainScene");
        Host.Step();
        GameObject main = AppHost.Screen("Main");
        // The helpers rebuild the main screen's panel and connect button in the newly loaded
        // scene.
        GameObject connect = ConnectButton(main, BluetoothPanel(main));
        main.SetActive(true);
        Host.Step();
        Common.SendMessage("MidiConnnectListen", "false");
        Assert.Equal("未连接", Icon(connect));
        Assert.Empty(Host.Exceptions);
    }

    // Leaving or pausing the app drops every connection but MIDI; the disconnect notice drops it and toasts.
    [Fact]
    public void FocusLossAndDisconnectDropConnection()
    {
        AppHost.NewScene();
        // BackGame and BlueListen share one object, which receives the focus, pause and disconnect
        // messages.
        GameObject go = new GameObject("BackGame");
        go.AddComponent<BackGame>();
        go.AddComponent<BlueListen>();
        GlobalDataHandle.ConnectType = CommonInformation.ConnectType.BLUETOOTH;
        // Losing focus drops Bluetooth, and pausing drops USB the same way.
        Host.SetFocus(false);
        Assert.Equal(CommonInformation.ConnectType.NONE, GlobalDataHandle.ConnectType);
        GlobalDataHandle.ConnectType = CommonInformation.ConnectType.USB;
        Host.SetPause(true);
        Assert.Equal(CommonInformation.ConnectType.NONE, GlobalDataHandle.ConnectType);
        // A MIDI connection survives focus loss, pause and their reversal.
        GlobalDataHandle.ConnectType = CommonInformation.ConnectType.MIDI;
        Host.SetFocus(false);
        Host.SetPause(true);
        Host.SetPause(false);
        Host.SetFocus(true);
        Assert.Equal(CommonInformation.ConnectType.MIDI, GlobalDataHandle.ConnectType);

        // The disconnect notice clears even the MIDI type and toasts its message text.
        go.SendMessage("didDisconnectPeripheral", "钢琴已断开");
        Assert.Equal(CommonInformation.ConnectType.NONE, GlobalDataHandle.ConnectType);
        Assert.Equal("钢琴已断开", AppHost.Toast());
    }

    // A handler can consume the back key; two presses 300 ms apart raise the double press, 700 ms apart not.
    [Fact]
    public void BackKeySingleAndDoublePress()
    {
        AppHost.NewScene();
        int doubles = 0;
        AndroidReturnEvent.Instance.DoubleClickEvent += () => doubles++;
        // A single-press handler returning true consumes the press, so two presses in a row raise
        // no double press.
        AndroidReturnEvent.SingleClickDelegate consume = () => true;
        AndroidReturnEvent.Instance.SingleClickEvent += consume;
        Host.PressKey(KeyCode.Escape);
        Host.Step();
        Host.PressKey(KeyCode.Escape);
        Host.Step();
        Assert.Equal(0, doubles);

        AndroidReturnEvent.Instance.SingleClickEvent -= consume;
        Host.PressKey(KeyCode.Escape);
        Host.Step();
        // Presses 0.7 s apart are too far apart for a double press, but the second of them pairs
        // with the press 0.3 s later, which raises exactly one.
        Host.StepFor(0.7f);
        Host.PressKey(KeyCode.Escape);
        Host.Step();
        Assert.Equal(0, doubles);
        Host.StepFor(0.3f);
        Host.PressKey(KeyCode.Escape);
        Host.Step();
        Assert.Equal(1, doubles);
    }
}
