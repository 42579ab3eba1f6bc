/*
 * Reads one <note> element's pitch, duration, staff, and chord, rest and tie flags into strings
 * and booleans, keeping the defaults when an element is absent. DrawScrore later stores the object
 * drawn for the note in drawObj.
 */
using System.Xml.Linq;
using UnityEngine;

namespace MusicXml
{
    /// <summary>
    /// 音符（含休止符）
    /// </summary>
    public class Note
    {
        public string step = string.Empty;      // C D E F G A B，休止符为空
        public string alter = "0";              // 升降号，乐谱中没有时为"0"
        public string octave = string.Empty;
        public string duration = "0";
        public string staff = "1";              // 谱表序号，乐谱中没有时为"1"
        public bool isChord;
        public bool isRest;
        public bool isTieStop;
        public GameObject drawObj;              // 画谱时生成的音符对象

        internal Note(XElement note)
        {
            XElement pitch = note.Element("pitch");
            if (pitch != null)
            {
                // When <pitch> is present, step and octave are required; a missing one throws a
                // NullReferenceException.
                step = pitch.Element("step").Value.Trim();
                if (pitch.Element("alter") != null) alter = pitch.Element("alter").Value.Trim();
                octave = pitch.Element("octave").Value.Trim();
            }
            if (note.Element("duration") != null) duration = note.Element("duration").Value.Trim();
            if (note.Element("staff") != null) staff = note.Element("staff").Value.Trim();
            isChord = note.Element("chord") != null;
            isRest = note.Element("rest") != null;
            // All descendants are searched, so both a <tie> and a <tied> nested under <notations>
            // count, and one stop is enough.
            foreach (XElement tie in note.Descendants())
            {
                if ((tie.Name == "tie" || tie.Name == "tied") && (string)tie.Attribute("type") == "stop") isTieStop = true;
            }
        }
    }
}
