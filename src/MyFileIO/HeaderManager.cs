/*
 * Reads an encoding name written into the first line of a .csv or .txt file. The first field of
 * that line is split on comma or tab, chosen by the extension, and then at ':'. CheckHeader also
 * requires the left part to contain the header text, ignoring case. It returns the name exactly as
 * written, "UTF-8" when the header matches but the name is missing or unknown, and "" on any other
 * failure. GetEncoding skips the header test and returns an Encoding object, falling back to UTF8.
 */
using System;
using System.Text;
using System.IO;

namespace MyFileIO
{
    class HeaderManager
    {
        public static string CheckHeader(string path, string header)
        {
            try
            {
                // FileShare.ReadWrite lets the file be read while another process still has it
                // open for writing.
                using (FileStream f = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (StreamReader file = new StreamReader(f))
                    {
                        string line = file.ReadLine();
                        // The file must have at least two lines, so a file holding only the header
                        // line is rejected. The second ReadLine only tests that a second line
                        // exists.
                        if ((line == null) || (file.ReadLine() == null))
                            return "";
                        string[] items;
                        // The extension is compared in lower case by CheckExtension.
                        if (FilePathManager.CheckExtension(path, ".csv"))
                            items = line.Split(',');
                        else if (FilePathManager.CheckExtension(path, ".txt"))
                            items = line.Split('\t');
                        else
                            return "";

                        // Example: the line "Header:shift_jis,1,2" gives items[0]
                        // "Header:shift_jis" and item {"Header","shift_jis"}.
                        string[] item;
                        try
                        {
                            item = items[0].Split(':');
                        }
                        catch
                        {
                            return "";
                        }

                        try
                        {
                            // This is a substring match, so a left part of "MyHeader" matches
                            // header "header". It is not an exact comparison.
                            if (item[0].ToLower().IndexOf(header.ToLower()) == -1)
                                return "";
                        }
                        catch
                        {
                            return "";
                        }

                        try
                        {
                            // This call only validates the name; its result is discarded. A field
                            // with no ':' raises IndexOutOfRangeException, and an unknown name
                            // raises ArgumentException.
                            Encoding.GetEncoding(item[1]);
                        }
                        catch (IndexOutOfRangeException)
                        {
                            return "UTF-8";
                        }
                        catch (ArgumentException)
                        {
                            return "UTF-8";
                        }
                        catch (Exception)
                        {
                            return "UTF-8";
                        }
                        return item[1];
                    }
                }
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Unlike CheckHeader, it opens the file without FileShare.ReadWrite and does not check the
        /// header text, so any first field with a ':' counts.
        /// </summary>
        public static Encoding GetEncoding(string path)
        {
            try
            {
                using (StreamReader file = new StreamReader(path))
                {
                    string line = file.ReadLine();
                    // Files with fewer than two lines fall back to UTF8, matching the "" case in
                    // CheckHeader.
                    if ((line == null) || (file.ReadLine() == null))
                        return Encoding.UTF8;
                    string[] items;
                    if (FilePathManager.CheckExtension(path, ".csv"))
                        items = line.Split(',');
                    else if (FilePathManager.CheckExtension(path, ".txt"))
                        items = line.Split('\t');
                    else
                        return Encoding.UTF8;

                    string[] item;
                    try
                    {
                        item = items[0].Split(':');
                    }
                    catch
                    {
                        return Encoding.UTF8;
                    }

                    try
                    {
                        // Validates the name before the call below repeats it, so an unknown name
                        // ends in UTF8 rather than an exception.
                        Encoding.GetEncoding(item[1]);
                    }
                    catch (IndexOutOfRangeException)
                    {
                        return Encoding.UTF8;
                    }
                    catch (ArgumentException)
                    {
                        return Encoding.UTF8;
                    }
                    catch (Exception)
                    {
                        return Encoding.UTF8;
                    }
                    return Encoding.GetEncoding(item[1]);
                }
            }
            catch
            {
                return Encoding.UTF8;
            }
        }
    }
}
