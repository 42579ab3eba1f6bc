/*
 * Lays out every note of a Score as a copy of the first prefab, placed under parent, or under the
 * canvas when parent is null, and links each Note to its object. Measures sit in rows of four, or
 * all in one row for the horizontal layout, and each row is tall enough for all staves. Within a
 * measure, a note's x follows the duration already played on its staff, chord notes reuse the
 * previous x, and y follows the staff and the pitch.
 */
using System.Collections.Generic;
using UnityEngine;
using MusicXml;

namespace ScoreDrawing
{
    /// <summary>
    /// 画谱：每个音符由音符prefab生成一个对象放在画布上，每行四小节
    /// </summary>
    public class DrawScrore
    {
        public const float MEASURE_WIDTH = 200;
        public const float STAFF_HEIGHT = 140;      // 一行的高度（单谱表）
        public const float STAFF_SPACE = 110;       // 每多一个谱表增加的高度
        public const float STEP_HEIGHT = 5;         // 相邻音级的高度差

        private Score score;
        private Canvas canvas;
        private List<GameObject> notePrefabs;
        private GameObject parent;
        private bool isHorizontalLayout;

        public DrawScrore(Score score, Canvas canvas, List<GameObject> notePrefabs, GameObject parent, bool isHorizontalLayout)
        {
            this.score = score;
            this.canvas = canvas;
            this.notePrefabs = notePrefabs;
            this.parent = parent;
            this.isHorizontalLayout = isHorizontalLayout;
        }

        /// <summary>
        /// 从origin开始画谱，返回画出的高度
        /// </summary>
        public float Draw(Vector2 origin)
        {
            Transform root = parent != null ? parent.transform : canvas.transform;
            int staves = score.GetStaves();
            float rowHeight = STAFF_HEIGHT + (staves - 1) * STAFF_SPACE;
            int rows = 0;
            foreach (Part part in score.GetPartList())
            {
                List<Measure> measures = part.GetMeasureList();
                int perRow = isHorizontalLayout ? measures.Count : 4;
                for (int i = 0; i < measures.Count; i++)
                {
                    Measure measure = measures[i];
                    // Nominal measure length in divisions: divisions 2 and beats 3 give 6.
                    float measureLength = float.Parse(measure.divisions) * measure.beats;
                    float x0 = origin.x + (i % perRow) * MEASURE_WIDTH;
                    float y0 = origin.y - (i / perRow) * rowHeight;
                    // Indexed by staff number, so index 0 stays unused. A staff number above
                    // GetStaves() throws IndexOutOfRangeException.
                    float[] staffPos = new float[staves + 1];
                    float lastX = x0;
                    foreach (Note note in measure.GetNoteList())
                    {
                        int staff = int.Parse(note.staff);
                        float x = lastX;
                        if (!note.isChord)
                        {
                            // With measureLength 4 and 2 divisions already played on this staff, x
                            // = x0 + 20 + 2 / 4 × 160 = x0 + 100.
                            x = x0 + 20 + staffPos[staff] / measureLength * (MEASURE_WIDTH - 40);
                            staffPos[staff] += float.Parse(note.duration);
                        }
                        lastX = x;
                        GameObject drawObj = Object.Instantiate(notePrefabs[0]);
                        drawObj.transform.SetParent(root);
                        drawObj.transform.localScale = Vector3.one;
                        drawObj.transform.localPosition = new Vector3(x, y0 - (staff - 1) * STAFF_SPACE + StepOffset(note, staff), 0);
                        note.drawObj = drawObj;
                    }
                    // Every part starts at the same origin, so rows ends up as the most rows any
                    // single part needs.
                    rows = Mathf.Max(rows, i / perRow + 1);
                }
            }
            return rows * rowHeight - origin.y;
        }

        // 音符相对谱表中线（高音谱号B4，低音谱号D3）的高度
        private float StepOffset(Note note, int staff)
        {
            if (note.isRest)
            {
                return 0;
            }
            int step = "CDEFGAB".IndexOf(note.step) + int.Parse(note.octave) * 7;
            // The middle line as a diatonic index: B4 = 6 + 28 = 34 on staff 1, and D3 = 1 + 21 =
            // 22 on any other staff. For example, E5 on staff 1 gives (2 + 35 − 34) × 5 = 15.
            int middle = staff == 1 ? 6 + 4 * 7 : 1 + 3 * 7;
            return (step - middle) * STEP_HEIGHT;
        }
    }
}
