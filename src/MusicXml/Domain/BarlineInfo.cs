/*
 * Reads the <repeat> child of a <barline> into a direction and a jump count. Measure calls Read
 * for every barline in the measure, so these values carry over from one barline to the next.
 */
using System.Xml.Linq;

namespace MusicXml.Domain
{
    /// <summary>
    /// 小节线上的反复记号
    /// </summary>
    public class BarlineInfo
    {
        public string repeatString = string.Empty;  // "forward" | "backward" | ""（同一小节两者都有时取"backward"）
        public int repeatTimes;                     // "backward" 时跳回的次数（times 属性为演奏遍数，缺省为2遍）

        internal void Read(XElement barline)
        {
            XElement repeat = barline.Element("repeat");
            // Once "backward" is set, later barlines in the same measure are skipped, so it wins
            // over a "forward" that follows it.
            if (repeat == null || repeatString == "backward") return;
            repeatString = (string)repeat.Attribute("direction");
            if (repeatString == "backward")
            {
                // times="3" gives 2 jumps back; a missing attribute gives 1.
                repeatTimes = repeat.Attribute("times") == null ? 1 : int.Parse(repeat.Attribute("times").Value) - 1;
            }
        }
    }
}
