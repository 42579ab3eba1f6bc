/*
 * Builds one measure from its XML element. It first takes divisions and beats from the previous
 * measure, then walks the direct children in order: attributes update the time values, playable
 * notes are collected, the first <backup> is remembered and barlines are read. Last, it searches
 * all nested <sound> and <words> elements for Fine and D.C. marks. Part creates the measures in
 * sequence, passing the previous one and a 1-based position.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using MusicXml.Domain;

namespace MusicXml
{
    /// <summary>
    /// 小节
    /// </summary>
    public class Measure
    {
        public string divisions = "1";          // 每四分音符的时值单位，未重新声明时沿用前一小节
        public int beats = 4;                   // 每小节拍数，未重新声明时沿用前一小节
        public int backupID;                    // <backup> 之前的音符数，0 表示没有 <backup>
        public string backupDuration = "0";     // 该 <backup> 的时值
        public BarlineInfo barlineInfo = new BarlineInfo();
        public int fineMeasure;                 // 本小节有 Fine 时为它在声部中的序号（从1开始），否则为0
        public bool dacapo;                     // 本小节有 D.C.
        private List<Note> _notes = new List<Note>();

        internal Measure(XElement measure, Measure previous, int position)
        {
            if (previous != null)
            {
                divisions = previous.divisions;
                beats = previous.beats;
            }
            bool hasBackup = false;
            foreach (XElement e in measure.Elements())
            {
                switch (e.Name.LocalName)
                {
                    case "attributes":
                        if (e.Element("divisions") != null) divisions = e.Element("divisions").Value.Trim();
                        XElement time = e.Element("time");
                        if (time != null && time.Element("beats") != null)
                        {
                            // Compound time signatures are summed: "3+2" gives beats 5. A part
                            // that is not a number makes int.Parse throw.
                            beats = 0;
                            foreach (string b in time.Element("beats").Value.Split('+')) beats += int.Parse(b);
                        }
                        break;
                    case "note":
                        // Grace and cue notes are left out, so they are not in the list and do not
                        // count toward backupID.
                        if (e.Element("grace") == null && e.Element("cue") == null) _notes.Add(new Note(e));
                        break;
                    case "backup":
                        // Only the first <backup> is kept. backupID is the number of notes
                        // collected before it, e.g. 4 after four notes of the first voice.
                        if (!hasBackup)
                        {
                            hasBackup = true;
                            backupID = _notes.Count;
                            backupDuration = e.Element("duration").Value.Trim();
                        }
                        break;
                    case "barline":
                        barlineInfo.Read(e);
                        break;
                }
            }
            foreach (XElement sound in measure.Descendants("sound"))
            {
                // Any fine attribute counts, whatever its value, but dacapo must be exactly "yes".
                if (sound.Attribute("fine") != null) fineMeasure = position;
                if ((string)sound.Attribute("dacapo") == "yes") dacapo = true;
            }
            foreach (XElement words in measure.Descendants("words"))
            {
                // The text must be exactly "Fine" after trimming, while D.C. matches any text that
                // starts with it, such as "D.C. al Fine".
                if (words.Value.Trim() == "Fine") fineMeasure = position;
                if (words.Value.Trim().StartsWith("D.C.")) dacapo = true;
            }
        }

        public List<Note> GetNoteList()
        {
            return _notes;
        }
    }
}
