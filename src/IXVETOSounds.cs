/*
 * Plays clips from a Resources "Sounds" folder through one shared GameObject that is created on
 * first use and kept across scene loads. Each play adds a new AudioSource to that object, so
 * several clips, or one clip several times, can sound at once, and each source removes itself when
 * its delay and clip have run out. PlaySounds writes the static path that AddSoundAndPlay reads,
 * so the path must be set before each add.
 */
using UnityEngine;

public class IXVETOSounds : MonoBehaviour {

    private static bool isHaveSoundsManager = false;//判断是否创建声音管理器物体
    private static GameObject SoundManager;//声音管理器物体
    private static AudioClip clip;//播放的音效
    private static AudioSource source;//源组件
    private static string path;//音效路径

    //初始化声音管理器物体
    static void InitSoundManager() {
        // The flag, not a null check, guards creation, so the manager object is made only once per
        // run.
        if (!isHaveSoundsManager) {
            isHaveSoundsManager = true;
            SoundManager = new GameObject();
            SoundManager.name = "SoundManager";
            DontDestroyOnLoad(SoundManager);//不销毁声音管理器物体
        }
    }

    /// <summary>
    /// 开启声音
    /// </summary>
    /// <param name="soundsName">声音名称</param>
    /// <param name="isDestroyImmediately">如果存在是否销毁后重现创建</param>
    /// <param name="delayTime">播放声音的延时，单位是秒</param>
    public static void PlaySounds(string soundsName,bool isDestroyImmediately,float delayTime=0) {
        InitSoundManager();//初始化
        AudioSource[] audios = SoundManager.GetComponents<AudioSource>();
        path = "Sounds/" + soundsName;//声音文件路径
        if (audios.Length == 0) {//在声音管理器物体上添加语音组件并开始播放
            AddSoundAndPlay( delayTime);
            return;
        }
        // Every branch ends in a new play; the search only decides whether the first source
        // already holding this clip is removed first.
        for (int i = 0; i < audios.Length; i++) {
            if (audios[i].clip.name == soundsName) {
                if (isDestroyImmediately) {
                    Destroy(audios[i]);//销毁指定语音组件
                }
                AddSoundAndPlay( delayTime);
                return;
            }
        }
        AddSoundAndPlay( delayTime);//不存在的声音同样添加并播放
    }

    //停止声音
    public static void StopSpecifiedSound(string soundsName) {
        AudioSource[] audios = SoundManager.GetComponents<AudioSource>();
        for (int i = 0; i < audios.Length; i++) {
            if (audios[i].clip.name == soundsName) {
                audios[i].Stop();
                Destroy(audios[i]);
            }
        }
    }

    //新建语音组件设置。。。。。并播放
    static void AddSoundAndPlay(float delayTime) {
        source = SoundManager.AddComponent<AudioSource>();//添加组件
        clip = Resources.Load<AudioClip>(path);//加载音频文件
        source.clip = clip;//播放的音频文件
        source.PlayDelayed(delayTime);//延时播放
        // A 0.5 s delay on a 2 s clip removes the source after 2.5 s.
        Destroy(source, clip.length + delayTime);//当播放结束后销毁
    }
}
