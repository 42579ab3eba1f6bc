/*
 * Parses a partwise MusicXML string into parts, a title, the largest stave count and a tempo. The
 * constructor strips a leading byte order mark and ignores the DTD. It then takes the title from
 * work-title, or else movement-title, builds one Part per <part> element and works out the tempo
 * last. The getters only return what the constructor stored, and SetBeatsPerMinute replaces the
 * tempo afterwards.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace MusicXml
{
    /// <summary>
    /// 乐谱（partwise MusicXML）
    /// </summary>
    public class Score
    {
        private List<Part> _parts = new List<Part>();
        private string _title = string.Empty;
        private int _staves = 1;
        private float _beatsPerMinute = 120;

        public Score(string xmlText)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            // The default, Prohibit, throws on a DOCTYPE, so files that declare the MusicXML DTD
            // would fail to load without this.
            settings.DtdProcessing = DtdProcessing.Ignore;
            XElement root;
            using (XmlReader reader = XmlReader.Create(new StringReader(xmlText.TrimStart('\uFEFF')), settings))
            {
                root = XDocument.Load(reader).Root;
            }

            XElement work = root.Element("work");
            if (work != null && work.Element("work-title") != null)
                _title = work.Element("work-title").Value.Trim();
            else if (root.Element("movement-title") != null)
                _title = root.Element("movement-title").Value.Trim();

            foreach (XElement part in root.Elements("part"))
            {
                _parts.Add(new Part(part));
            }
            // Takes the maximum over every <staves> element anywhere in the score, so a piano part
            // with 2 gives 2 even if other parts have 1. Values below 1 leave the default of 1,
            // and text that is not a number makes int.Parse throw.
            foreach (XElement staves in root.Descendants("staves"))
            {
                if (int.Parse(staves.Value) > _staves) _staves = int.Parse(staves.Value);
            }
            ReadTempo(root);
        }

        // 速度：<sound tempo> 优先（按四分音符计），否则 <metronome>
        private void ReadTempo(XElement root)
        {
            foreach (XElement sound in root.Descendants("sound"))
            {
                if (sound.Attribute("tempo") != null)
                {
                    // The first tempo attribute in document order wins, even if a metronome mark
                    // comes earlier.
                    _beatsPerMinute = float.Parse(sound.Attribute("tempo").Value, CultureInfo.InvariantCulture);
                    return;
                }
            }
            foreach (XElement metronome in root.Descendants("metronome"))
            {
                XElement perMinute = metronome.Element("per-minute");
                if (perMinute == null) continue;
                float quarters = 1;
                // Converts to quarter notes per minute: a dotted half at 40 gives 40 × 2 × 1.5 =
                // 120. A beat-unit that is unknown or missing counts as a quarter.
                switch ((string)metronome.Element("beat-unit"))
                {
                    case "whole": quarters = 4; break;
                    case "half": quarters = 2; break;
                    case "eighth": quarters = 0.5f; break;
                    case "16th": quarters = 0.25f; break;
                }
                if (metronome.Element("beat-unit-dot") != null) quarters *= 1.5f;
                _beatsPerMinute = float.Parse(perMinute.Value, CultureInfo.InvariantCulture) * quarters;
                return;
            }
        }

        public int Divisions
        {
            // Reads the first measure of the first part. It throws if there are no parts or
            // measures, or if divisions is not an integer.
            get { return int.Parse(GetPart(1).GetMeasureList()[0].divisions); }
        }

        /// <summary>
        /// 取声部，index从1开始
        /// </summary>
        public Part GetPart(int index)
        {
            return _parts[index - 1];
        }

        public List<Part> GetPartList()
        {
            return _parts;
        }

        public int GetStaves()
        {
            return _staves;
        }

        public float GetBeatsPerMinute()
        {
            return _beatsPerMinute;
        }

        public void SetBeatsPerMinute(float beatsPerMinute)
        {
            _beatsPerMinute = beatsPerMinute;
        }

        public string GetTitle()
        {
            return _title;
        }

        public int GetFirstMeasureBeats()
        {
            return GetPart(1).GetMeasureList()[0].beats;
        }
    }
}
