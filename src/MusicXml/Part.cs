/*
 * Reads the <measure> elements of a part, in document order, into Measure objects. Each is built
 * with the one before it, so divisions and beats carry forward, and with its 1-based position.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace MusicXml
{
    /// <summary>
    /// 声部：小节列表
    /// </summary>
    public class Part
    {
        private List<Measure> _measures = new List<Measure>();

        internal Part(XElement part)
        {
            Measure previous = null;
            foreach (XElement measure in part.Elements("measure"))
            {
                previous = new Measure(measure, previous, _measures.Count + 1);
                _measures.Add(previous);
            }
        }

        public List<Measure> GetMeasureList()
        {
            return _measures;
        }
    }
}
