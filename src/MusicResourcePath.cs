/*
 * Builds the local file paths of one score under persistentDataPath and finds its PNG pages by
 * probing numbered files until the first missing one.
 */
using UnityEngine;
using System.Collections.Generic;

public class MusicResourcePath
{
	public string xmlPath;
    public string mp3Path;
    public string dbPath;
	public List<string> pngList = new List<string>();

	/// <summary>
	/// 获取曲谱对应的本地文件地址
	/// </summary>
	/// <param name="bookIndex">课本序号</param>
	/// <param name="courseIndex">课程序号</param>
	/// <param name="itemIndex">曲目序号</param>
	/// <returns>路径</returns>
	public static MusicResourcePath GetMusicResourcePath(int bookIndex, int courseIndex, int itemIndex){
		MusicResourcePath path = new MusicResourcePath ();
		// Example: book 1, course 2, item 3 gives "/Config0102/Book1Score0203"; book and course
		// are padded to two digits in the folder name, but the book is not padded in the file
		// name.
		string folderPath = Application.persistentDataPath + string.Format("/Config{0:d2}{1:d2}/Book{0}Score{1:d2}{2:d2}",bookIndex,courseIndex,itemIndex);
		path.xmlPath = folderPath + ".xml";
        path.mp3Path = folderPath + ".mp3";
        path.dbPath = folderPath + ".db";
		int pngindex = 1;
		while (true) {
			string pngNumber = string.Format ("{0:d2}", pngindex);
			string tempPath = folderPath + "_" + pngNumber + ".png";
			// Probing stops at the first gap, so if _02 is missing, _03 and later pages are not
			// listed.
			if (Tool.CheckFile (tempPath)) {
				path.pngList.Add (tempPath);
				pngindex++;
			} else {
				break;
			}
		}
		return path;
	}
}
