/*
 * Data containers for course content, tunes, practice settings, analysis games and the course
 * configuration. CourseData's getters read through to its nested objects. LKConfig maps 1-based
 * book and course numbers to CourseCell entries, which hold the id and version used for update
 * requests.
 */
using System.Collections.Generic;

/// <summary>
/// 课程目录数据
/// </summary>
public class CourseInfo
{
    /// <summary>
    /// 课程的册目
    /// </summary>
    public int book;
    /// <summary>
    /// 课程的第几课
    /// </summary>
    public int courseIndex;
    /// <summary>
    /// The title returned by CourseData.getcourseTitle.
    /// </summary>
    public string course;
    public string name;
    public string introduced;
}

/// <summary>
/// 乐曲分析的解题方式
/// </summary>
public class MusicResolution
{
    public int rhythmGameType; // 节奏分析的解题方式
    public int listenGameType; // 听觉分析的解题方式
}

/// <summary>
/// 推荐练习的信息
/// </summary>
public class MusicPracticeInfo
{
    public bool hasPractice; // 是否有正常练习
    public bool hasDificult; // 是否有专项练习
}
public class ContentInfo
{
    public MusicPracticeInfo practice;
    public MusicResolution musicResolution;

    /// <summary>
    /// 折线类型
    /// </summary>
    public int challengeType;
    /// <summary>
    /// 步骤1的游戏类型
    /// </summary>
    public int gameType;
}

/// <summary>
/// 曲子信息
/// </summary>
public class MusicInfo
{
    public string name; // 曲名
    public string xml; // xml路径
    public string midi; // midi路径
    public string backgroudImg; // 背景图路径
    public int preludeCount; // 前奏数
    /// <summary>
    /// Defaults to 2 unless set otherwise.
    /// </summary>
    public int staffCount = 2;// 五线谱数
    public double speed; // 曲子速度
    public int[] teacherMeasureList; // 老师演奏的小节列表
}


public class MusicTheoryItem
{
    public string name;
    public string sceneName;
}
/// <summary>
/// 节拍器配置信息
/// </summary>
public class MetronomeConfig
{
    public int max; //最大值
    public int min; //最小值
    public int step; // 步长
    public int standard; // 标准的值
}

/// <summary>
/// 难度练习列表
/// </summary>
public class DifficultyItem
{
    public int begin; // 开始小节
    public int end; // 结束小节
}

/// <summary>
/// 曲子音乐练习
/// </summary>
public class MusicPractice
{
    public bool accompaniment; // 是否有伴奏部分
    public bool leftHand; // 是否有左右手选项
    public bool rightHand; // 是否有右手手选项
    public MetronomeConfig metronomeConfig; // 节拍器配置信息
    public List<int[]> inputMeasureList; // 输入小节列表数组
    public List<int[]> muteMeasureList; // 静音小节列表数组
    public List<DifficultyItem> difficultyList; // 难度练习列表
    public int idxDiffcultPratice; // 上一次难度练习进度
}

/// <summary>
/// 节奏游戏的配置
/// </summary>
public class RhythmGameConfig
{
    public MusicInfo musicInfo;
    public MetronomeConfig metronomeConfig; //节拍器配置信息
}

/// <summary>
/// 听力游戏的配置
/// </summary>
public class ListenGameConfig
{
    public string title;
    public int type;
    public List<string> imageList;
    public int rightIndex; // 正确的选项下标
    public string musicName;// 音频文件名
}

/// <summary>
/// 乐曲分析的游戏配置
/// </summary>
public class MusicResolutionGame
{
    public int rhythmGameType; // 节奏分析的解题类型
    public int listenGameType; // 听力解题的类型
    public List<RhythmGameConfig> rhythmGameList;
    public List<ListenGameConfig> listenGameList;
}

public class CourseData
{
    /// <summary>
    /// 课程信息
    /// </summary>
    public CourseInfo courseInfo;
    /// <summary>
    /// 课程内容
    /// </summary>
    public ContentInfo contentInfo;
    /// <summary>
    /// 课时
    /// </summary>
    public List<MusicInfo> musicInfo;
    /// <summary>
    /// 乐理知识配置数组
    /// </summary>
    public List<MusicTheoryItem> musicTheoryList;
    /// <summary>
    /// 曲子音乐练习
    /// </summary>
    public MusicPractice musicPractice;
    /// <summary>
    /// 乐谱分析的游戏配置
    /// </summary>
    public MusicResolutionGame musicResolutionGame;

    // 课程的版本号，对应课程的ID
    public int version;

    /// <summary>
    /// Throws if courseInfo is null.
    /// </summary>
    public string getcourseTitle()
    {
        return courseInfo.course;
    }

    public MusicTheoryItem getMusicTheoryItem(int index)
    {
        // Any index at or past the count returns null; for example, index 3 of a 3-item list.
        if (index < musicTheoryList.Count)
        {
            return musicTheoryList[index];
        }
        return null;
    }

    public int getRhythmGameType()
    {
        // Reads musicResolutionGame, not contentInfo.musicResolution, which has fields with the
        // same names.
        return musicResolutionGame.rhythmGameType;
    }

    public int getListenGameType()
    {
        return musicResolutionGame.listenGameType;
    }
}

public class CourseDataList
{
    public List<CourseData> courseInfoList;
}

/// <summary>
/// 课的课程配置数据
/// </summary>
public class CourseCell
{
    /// <summary>
    /// Sent with version in the course update request.
    /// </summary>
    public int id;
    public string name = string.Empty;
    /// <summary>
    /// Filled from local CourseData by LKConfig.setVersion. A value above 0 makes the update panel
    /// show "更新".
    /// </summary>
    public int version;
}

/// <summary>
/// 本的课程情况
/// </summary>
public class BookConfig
{
    public List<CourseCell> courseList;
}

/// <summary>
/// 全部课程配置数据
/// </summary>
public class LKConfig
{
    public List<BookConfig> bookConfigList;
    /// <summary>
    /// Returns 0 when no cell matches.
    /// </summary>
    public int GetCourseID(int book,int courseIndex)
    {
        CourseCell courseCell = GetCourseCell(book,courseIndex);
        if (courseCell != null)
        {
            return courseCell.id;
        }
        return 0;
    }

    /// <summary>
    /// Returns an empty string when no cell matches, which CourseItemController treats as "hide
    /// this item".
    /// </summary>
    public string GetCourseName(int book, int courseIndex)
    {
        CourseCell courseCell = GetCourseCell(book, courseIndex);
        if (courseCell != null)
        {
            return courseCell.name;
        }
        return string.Empty;
    }

    /// <summary>
    /// Does nothing when the cell is missing.
    /// </summary>
    public void setVersion(int book,int courseIndex,int version)
    {
        CourseCell courseCell = GetCourseCell(book, courseIndex);
        if (courseCell != null)
        {
            courseCell.version = version;
        }
    }

    public CourseCell GetCourseCell(int book, int courseIndex)
    {
        // Book and course are 1-based: book 2, course 3 reads bookConfigList[1].courseList[2].
        // Values past the counts return null.
        if (book <= bookConfigList.Count)
        {
            BookConfig bookCell = bookConfigList[book - 1];
            if (courseIndex <= bookCell.courseList.Count)
            {
                CourseCell courseCell = bookCell.courseList[courseIndex - 1];
                return courseCell;
            }
        }
        return null;
    }
}

public class MusicNotice
{
    public PRATICE_TYPE type;
    public int book;
    public int course;
    public int index;
    public int homeworkID;
    public string name = string.Empty;
    public int progress;
    public int times;
    public string beginTime = string.Empty;
    public string endTime = string.Empty;
}
