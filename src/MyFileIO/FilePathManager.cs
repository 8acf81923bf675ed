/*
 * Lets a Windows Forms control accept dropped files and tests file extensions. FileListDragEnter
 * checks a drag during drag-enter: it accepts only a file-drop payload in which every path exists,
 * and then shows the copy cursor. FileListDragDrop reads the same path array when the drop
 * happens. The CheckExtension overloads lower-case the extension, including its leading dot, and
 * compare it exactly with the given text, so callers must pass lower-case values such as ".csv".
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace MyFileIO
{
    class FilePathManager
    {
        public static bool FileListDragEnter(DragEventArgs e)
        {
            // Drags that carry no file list, such as dragged text, are rejected without touching
            // Effect.
            if (e.Data.GetDataPresent(DataFormats.FileDrop) == true)
            {
                //ドロップしたファイルの取得
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                //取得したファイルのいずれかが存在しないファイルならば終了
                foreach (string file in files)
                {
                    // One path that does not exist rejects the whole drop, and the method returns
                    // before Effect is set.
                    if (!File.Exists(file))
                        return false;
                }

                //ドロップマークをCopyにする
                e.Effect = DragDropEffects.Copy;
                return true;
            }
            else
                return false;

        }
        public static string[] FileListDragDrop(DragEventArgs e)
        {
            // Does no checking of its own and relies on the drag-enter test having accepted a
            // file-drop payload.
            return (string[])e.Data.GetData(DataFormats.FileDrop);
        }

        //拡張子が引数と一致するファイルがあるかどうか
        public static bool CheckExtension(string[] files, string ext)
        {
            foreach (string file in files)
            {
                // Example: "data.CSV" gives ".CSV", which becomes ".csv". A file with no extension
                // gives "", which matches only an empty ext.
                if (Path.GetExtension(file).ToLower() == ext)
                    return true;
            }
            return false;
        }

        //拡張子が引数のどれかと一致するファイルがあるかどうか
        public static bool CheckExtension(string[] files, string[] ext)
        {
            foreach (string file in files)
            {
                foreach (string ex in ext)
                {
                    if (Path.GetExtension(file).ToLower() == ex)
                        return true;
                }
            }
            return false;
        }

        //拡張子が引数と一致するファイルがあるかどうか
        public static bool CheckExtension(string file, string ext)
        {
            // Single-file form of the same case-insensitive test, so "a.TXT" matches ".txt" but
            // not "txt".
            if (Path.GetExtension(file).ToLower() == ext)
                return true;
            return false;
        }

        //拡張子が引数のどれかと一致するファイルがあるかどうか
        public static bool CheckExtension(string file, string[] ext)
        {
            foreach (string ex in ext)
            {
                if (Path.GetExtension(file).ToLower() == ex)
                    return true;
            }
            return false;
        }

        //絶対パスを生成
        public string CombinePath(string path1, string path2)
        {
            // FullName resolves relative parts such as ".." against the current directory. If
            // path2 is rooted, Path.Combine returns path2 alone. Unlike the other members, this is
            // an instance method.
            FileInfo fileInfo = new FileInfo(Path.Combine(path1, path2));
            return fileInfo.FullName;
        }
    }
}
