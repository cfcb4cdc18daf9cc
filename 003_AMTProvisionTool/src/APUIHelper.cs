/*
 * Scans a text string for embedded inline tags (hyperlink, bold and font) and turns a found tag
 * span into a WPF Inline. A caller first uses FindAPUIStartIndex to get the earliest tag and its
 * type. It then passes that type to FindAPUIEndIndex to find the closing tag, and passes both
 * indexes to GenerateAPUIInline. GetAPUIEndLength gives the closing tag's length, so the caller
 * can step past the span. Only hyperlink and bold spans produce an Inline; any other type yields
 * null and an end length of 0.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Xml;
using System.IO;

namespace AMTProvisionTool
{
    class APUIHelper
    {
        /// <summary>
        /// Pairs a tag type with the position where its opening tag was found, or -1 when it is
        /// absent, so the three candidates can be sorted together.
        /// </summary>
        private class APUIIndex
        {
            public enumAPUIType type;
            public int index;

            public APUIIndex(enumAPUIType t, int i)
            {
                type = t;
                index = i;
            }
        }

        private class APUIIndexCompare : IComparer
        {

            /// <summary>
            /// Orders APUIIndex items by ascending index. Anything that is not an APUIIndex,
            /// including null, raises ArgumentException, so the list it sorts must hold only
            /// APUIIndex objects.
            /// </summary>
            public int Compare(object x, object y)
            {
                APUIIndex xx = x as APUIIndex;
                APUIIndex yy = y as APUIIndex;

                if (xx == null || yy == null)
                    throw new ArgumentException();

                if (xx.index < yy.index)
                    return -1;
                else if (xx.index == yy.index)
                    return 0;
                else
                    return 1;
            }
        }

        public enum enumAPUIType
        {
            none,
            hyperlink,
            bold,
            apFont
        }
        
        /// <summary>
        /// find the start index of UI component
        /// </summary>
        /// <param name="str"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public static int FindAPUIStartIndex(string str, ref enumAPUIType t)
        {
            int startIndex = -1;
            t = enumAPUIType.none;

            if (String.IsNullOrEmpty(str))
                return -1;

            // Each tag is searched from the start of the string, so only its first occurrence
            // counts.
            int hIndex = str.IndexOf("<Hyperlink");
            APUIIndex hui = new APUIIndex(enumAPUIType.hyperlink, hIndex);
            int bIndex = str.IndexOf("<ITD_Bold>");
            APUIIndex bui = new APUIIndex(enumAPUIType.bold, bIndex);
            int aIndex = str.IndexOf("<AP_FONT");
            APUIIndex aui = new APUIIndex(enumAPUIType.apFont, aIndex);

            if (hIndex == -1 && bIndex == -1 && aIndex == -1)
            {
                t = enumAPUIType.none;
            }
            else
            {
                ArrayList list = new ArrayList();
                list.Add(hui);
                list.Add(bui);
                list.Add(aui);

                APUIIndexCompare c = new APUIIndexCompare();
                // Sorting puts absent tags (-1) first, so the loop skips them and stops on the
                // smallest real position. Example: hyperlink at 20, bold absent and font at 5 sort
                // to -1, 5, 20, which returns 5 with type apFont. The three opening tags differ at
                // their second character, so two found tags never share a position.
                list.Sort(c);

                for (int i = 0; i < list.Count; i++)
                {
                    APUIIndex idx = list[i] as APUIIndex;
                    if (idx.index != -1)
                    {
                        t = idx.type;
                        startIndex = idx.index;
                        break;
                    }
                }
            }
            return startIndex;
        }

        /// <summary>
        /// find the end index of UI component
        /// </summary>
        /// <param name="t"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        public static int FindAPUIEndIndex(enumAPUIType t, string str)
        {
            if (String.IsNullOrEmpty(str))
                return -1;

            string endStr = string.Empty;
            switch (t)
            {
                case enumAPUIType.bold:
                    endStr = "</ITD_Bold>";
                    break;
                case enumAPUIType.hyperlink:
                    endStr = "</Hyperlink>";
                    break;
                case enumAPUIType.apFont:
                    endStr = "</AP_FONT>";
                    break;
            }

            if (String.IsNullOrEmpty(endStr))
                return -1;

            // Returns the first closing tag anywhere in the string, searching from index 0. It
            // returns -1 when the type has no closing tag or when none is found.
            int endIndex = str.IndexOf(endStr);
            return endIndex;
        }

        /// <summary>
        /// Extract and generate the UI component
        /// </summary>
        /// <param name="type"></param>
        /// <param name="str"></param>
        /// <param name="startIndex"></param>
        /// <param name="endIndex"></param>
        /// <returns></returns>
        public static Inline GenerateAPUIInline(enumAPUIType type, string str, int startIndex, int endIndex)
        {
            string uiString = string.Empty;
            Inline rtnInline = null;

            switch (type)
            {
                case enumAPUIType.hyperlink:
                    // The length adds 12, the length of "</Hyperlink>", so the substring runs from
                    // the opening tag through the closing tag. It is parsed as XAML, and markup
                    // that does not parse, or whose root is not a Hyperlink, throws.
                    uiString = str.Substring(startIndex, endIndex - startIndex + 12);
                    StringReader sr = new StringReader(uiString);
                    XmlReader xr = XmlReader.Create(sr);
                    Hyperlink link = (Hyperlink)XamlReader.Load(xr);
                    // Setting Focusable to false keeps the link from taking keyboard focus.
                    link.Focusable = false;
                    rtnInline = link;
                    break;
                case enumAPUIType.bold:
                    // Skips the 10-character "<ITD_Bold>" opening tag and stops at endIndex, so
                    // only the inner text becomes the bold Run. Example:
                    // "<ITD_Bold>abcd</ITD_Bold>" with startIndex 0 and endIndex 14 gives
                    // Substring(10, 4) = "abcd".
                    uiString = str.Substring(startIndex + 10, endIndex - startIndex - 10);
                    Bold b = new Bold(new Run(uiString));
                    rtnInline = b;
                    break;
            }
            return rtnInline;
        }

        /// <summary>
        /// Get the length of end node
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static int GetAPUIEndLength(enumAPUIType type)
        {
            // Returns the character count of the closing tag: 11 for "</ITD_Bold>", 12 for
            // "</Hyperlink>" and 0 for any other type. Adding this value to endIndex gives the
            // first character after the span.
            int len = 0;
            switch (type)
            {
                case enumAPUIType.bold:
                    len = 11;
                    break;
                case enumAPUIType.hyperlink:
                    len = 12;
                    break;
            }
            return len;
        }
    }
}
