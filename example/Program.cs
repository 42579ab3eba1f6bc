// The start: the host's part for the app's first screen, the log-in. It builds the screen as its scene would
// (WelcomeSceneUIController with its input fields, button and update panel, and the requests it uses), types the
// user name and password given on the command line, clicks log-in, steps frames until the app has moved on to
// another scene or said why not in a toast, and prints the app's log and the scene it reached. The web backend's
// address comes from PIANO_SERVER_HOST and PIANO_SERVER_PORT.
// dotnet run --project example -- USERNAME PASSWORD
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.WriteLine("usage: dotnet run --project example -- USERNAME PASSWORD");
            return 2;
        }
        // The app's log goes to Host.Log and is printed at the end, not echoed as it runs.
        TextWriter console = Console.Out;
        Console.SetOut(TextWriter.Null);
        Host.PersistentDataPath = Directory.CreateTempSubdirectory().FullName;
        GameObject camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        new GameObject("Canvas").AddComponent<Canvas>();

        GameObject screen = new GameObject("Welcome");
        screen.SetActive(false);
        GameObject requests = Child("Requests", screen);
        requests.AddComponent<CheckVesionRequest>();
        requests.AddComponent<LKConfigRequest>();
        requests.AddComponent<LoginRequest>();
        WelcomeSceneUIController welcome = screen.AddComponent<WelcomeSceneUIController>();
        welcome.LoginBtn = Child("LoginBtn", screen);
        welcome.LoginBtn.AddComponent<Button>();
        welcome.NameInput = Child("NameInput", screen).AddComponent<InputField>();
        welcome.PasswordInput = Child("PasswordInput", screen).AddComponent<InputField>();
        welcome.CheckVesionPanl = Child("CheckVesionPanl", screen);
        welcome.CheckVesionPanl.SetActive(false);
        welcome.DescribeText = Child("DescribeText", welcome.CheckVesionPanl).AddComponent<Text>();
        welcome.ShowVesionText = Child("ShowVesionText", welcome.CheckVesionPanl).AddComponent<Text>();
        welcome.UpdateBtn = Child("UpdateBtn", welcome.CheckVesionPanl);
        welcome.UpdateBtn.AddComponent<Button>();
        welcome.CloseBtn = Child("CloseBtn", welcome.CheckVesionPanl);
        welcome.CloseBtn.AddComponent<Button>();
        screen.SetActive(true);
        Host.Step();

        welcome.NameInput.text = args[0];
        welcome.PasswordInput.text = args[1];
        Host.Click(welcome.LoginBtn);
        Host.StepUntil(() => Host.Scene != "" || (Toast() != null && Toast() != "正在登陆中..."), 10);

        Console.SetOut(console);
        foreach (string line in Host.Log)
            Console.WriteLine("log: " + line);
        if (Toast() != null)
            Console.WriteLine("toast: " + Toast());
        Console.WriteLine("scene: " + (Host.Scene == "" ? "(still the log-in screen)" : Host.Scene));
        return Host.Scene == "" ? 1 : 0;
    }

    static GameObject Child(string name, GameObject parent)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go;
    }

    static string Toast()
    {
        GameObject text = GameObject.Find("Canvas/ToastMessage(Clone)/Panel/Text");
        return text == null ? null : text.GetComponent<Text>().text;
    }
}
