/*
 * Plain data holders describing a laid-out music score. ScoreDbScoreInfo holds page size, counts,
 * tempo, divisions and its pages; each PageInfo lists its systems, and each SystemInfo points at a
 * run of measures by first measure and count. ScoreDbMeasure carries a measure's position, size,
 * page, system and tick timing. ScoreDbNote carries one note's pitch, timing, notation flags and
 * x/y position.
 */
using System.Collections.Generic;

public class ScoreDbMeasure
{
    public int number;
    public float left_x;
    public float top_y;
    public float width;
    public float height;
    public float staffDistance;
    public int page;
    public int system;
    public int startTick;
    public int duration;

    public string repeatString;
    public string soundString;

    public List<CLEF_ST> clefs;			//用于构造谱表的clef信息
}

public class ScoreDbNote
{
    public int number;      //#音符自增number
    public int numOfChord;
    public int measureNum;  //#小节序号
    public int staffNum;    //#谱表序号
    public int voiceNum;    //#声部序号
    public int tick;        //#起始时间
    public int duration;    //#持续时间
    public string tie;      //#是否有TIe start | end 
    public string step;     //#音符 C D E F G A B 
    public int octave;      //#八度
    public string stem;     //#up |down
    public int keyValue;
    public int keyAlert;
    public string type;     //#时值 1 | 2 | 4
    public bool bRest;      //#是否为休止符
    public bool bChord;     //#是否为和弦
    public bool bNoPrint;
    public string lyric;    //#音符对应的歌词
    public float x;
    public float y;
	public int  octaveShift;
	public int  isStaccato;
}

public class SystemInfo
{
    public int number;
    public int numberInpage;
    public int page;
    public int firstMeasure;
    public int measureCnt;
}

public class PageInfo
{
    public int number;
    public int firstMeasureNum;
    public int firstSystemNum;
    public List<SystemInfo> systems;
}

public class ScoreDbScoreInfo
{
    public float pageHeight;
    public float pageWidth;
    public int measureAmount;
    public int systemAmount;
    public int pageAmount;
    public int staffAmount;
    public float divisions;
    public float tempo;
    public List<PageInfo> pages;
    public int dbVesion;
    public int beatType;      //#每拍音符	4/4拍中的第几分音符为一拍

}
