using System;
using IBM.XMS.Util;

namespace IBM.XMS.Client.WMQ
{
    /// <summary>
    /// An RFH2 format parser.
    /// </summary>
    public class WmqRFH2FolderParser
    {
        private static readonly TraceComponent tc =
            Tr.Register(
                typeof(WmqRFH2FolderParser),
                "XmsCommon",
                "IBM.XMS.WMQ.Common.XMSFMQ.MessageResourceBundle");

        /// <summary>
        ///The RFH2 folder.
        /// </summary>
        private string folder;

        /// <summary>
        /// Folder name.
        /// </summary>
        private string folderName;

        /// <summary>
        /// flag indicate whether or not is an end tag.
        /// </summary>
        private bool isEndTag;

        /// <summary>
        /// The start position of a start tag.
        /// </summary>
        private int startTag;

        /// <summary>
        /// The start position of a end tag.
        /// </summary>
        private int endTag;

        /// <summary>
        /// The start folder name start position.
        /// </summary>
        private int startFolderNameStartPosition;

        /// <summary>
        /// The start folder name end position.
        /// </summary>
        private int startFolderNameEndPosition;

        /// <summary>
        /// The attribute name start position.
        /// </summary>
        private int startAttrNameStartPosition;

        /// <summary>
        /// The attribute name end position.
        /// </summary>
        private int startAttrNameEndPosition;

        /// <summary>
        /// The end folder name start position.
        /// </summary>
        private int endFolderNameStartPosition;

        /// <summary>
        /// The end folder name end position.
        /// </summary>
        private int endFolderNameEndPosition;

        /// <summary>
        /// The end attribute start position.
        /// </summary>
        private int endAttrNameStartPosition;

        /// <summary>
        /// The end atrribute end position.
        /// </summary>
        private int endAttrNameEndPosition;

        /// <summary>
        /// Constructor.
        /// </summary>
        public WmqRFH2FolderParser()
        {
        }

        /// <summary>
        /// Sets the RFH2 folder.
        /// </summary>
        /// <param name="in1">The string the RFH2 folder</param>
        /// <param name="expectedFolderName">The expected folder name</param>
        public void SetFolder(
            string in1,
            string expectedFolderName)
        {
            // The first tag must be the folder's start tag, and its name must equal
            // expectedFolderName.
            folder = in1;
            isEndTag = NextTag(0);
            if (isEndTag)	// Should not be an end tag yet
            {
                ThrowBadRFH2Exception();
            }
            else
            {
                startFolderNameStartPosition = startTag;
                startFolderNameEndPosition = endTag;
            }
            folderName = GetTagName(startFolderNameStartPosition, startFolderNameEndPosition);
            if (!expectedFolderName.Equals(folderName))
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(
                        tc,
                        "throwBadRFH2Exception()",
                        "Unexpected folder name " + folderName + ", expected = ",
                        expectedFolderName);
                }
                ThrowBadRFH2Exception();
            }
            // Moves to the first tag inside the folder. For an empty folder such as "<mcd></mcd>",
            // this is already the end tag, so HasNext returns false.
            isEndTag = NextTag(startFolderNameEndPosition);
        }

        /// <summary>
        /// Does the current folder have any more element?
        /// </summary>
        /// <returns>True if the current folder has more elements, otherwise false</returns>
        public bool HasNext()
        {
            // A start tag means another element is pending. An end tag can only close the folder.
            if (!isEndTag)
            {
                return true;
            } // There are still tags to handle

            // This is an end tag, check that the end name matches the folder name

            endFolderNameStartPosition = startTag;
            endFolderNameEndPosition = endTag;

            string endName = GetEndTagName(endFolderNameStartPosition, endFolderNameEndPosition);

            // The closing tag must match the folder name, or the folder is rejected.
            if (!folderName.Equals(endName))
            {
                if (tc.DebugEnabled)
                {
                    Tr.Debug(
                        tc,
                        "throwBadRFH2Exception()",
                        "Unexpected end folder name " + endName + ", expected = ",
                        folderName);
                }
                ThrowBadRFH2Exception();
            }
            return false;
        }

        /// <summary>
        /// Gets the next element.
        /// </summary>
        /// <returns>The name of the next element</returns>
        public string GetNextElement()
        {
            // This relies on the current tag being an element's start tag. The next tag must be
            // its end tag, so an element that holds a nested tag is a parse error.
            startAttrNameStartPosition = startTag;
            startAttrNameEndPosition = endTag;

            isEndTag = NextTag(startAttrNameEndPosition);
            if (isEndTag)
            {
                endAttrNameStartPosition = startTag;
                endAttrNameEndPosition = endTag;
            }
            else
            {
                ThrowBadRFH2Exception();
            }

            string name = GetTagName(startAttrNameStartPosition, startAttrNameEndPosition);
            string endName = GetEndTagName(endAttrNameStartPosition, endAttrNameEndPosition);
            // The start and end tags must carry the same name.
            if (!name.Equals(endName))
            {
                ThrowBadRFH2Exception();
            }
            // Moves past the element so that HasNext sees the following tag.
            isEndTag = NextTag(endAttrNameEndPosition);
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "GetNextElement()", "Element = ", name);
            }
            return name;
        }

        /// <summary>
        /// Get the next value.
        /// </summary>
        /// <returns>The value of the current element</returns>
        public string GetElementValue()
        {
            // This must follow GetNextElement, since it reads the positions that call stored. The
            // rescan starts at the same point, so it finds the same next tag.
            string value = GetValueName(startAttrNameEndPosition, endAttrNameStartPosition);
            isEndTag = NextTag(endAttrNameEndPosition);
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "GetElementValue()", "Value = ", value);
            }
            return value;
        }

        /// <summary>
        /// Gets the next tag.
        /// </summary>
        /// <param name="position">The start position of the next tag</param>
        /// <returns>True if the next tag is an end tag, otherwise false</returns>
        private bool NextTag(int position)
        {
            // Scanning starts at position, which callers pass as the '>' of the previous tag, so
            // each call finds the tag after that one. A missing '<' or '>' is a parse error.
            startTag = folder.IndexOf('<', position);
            if (startTag < 0)
            {
                ThrowBadRFH2Exception();
            }
            endTag = folder.IndexOf('>', startTag);
            if (endTag < 0)
            {
                ThrowBadRFH2Exception();
            }
            // The character after '<' always exists here, because a '>' was found at or after
            // startTag, so folder[startTag + 1] cannot run past the end.
            return folder[startTag + 1] == '/';
        }

        /// <summary>
        /// Gets tag name.
        /// </summary>
        /// <param name="startpos">The start position of the tag</param>
        /// <param name="endpos">The end position of the tag</param>
        /// <returns>The tag name</returns>
        private string GetTagName(int startpos, int endpos)
        {
            int blank = folder.IndexOf(' ', startpos);
            // The first blank may lie beyond this tag, so the name ends at whichever of blank or
            // '>' comes first. For "<usr dt='i4'>" at 0, blank is 4 and '>' is 12, giving "usr".
            int newendpos = (blank < 0) ? endpos : Math.Min(endpos, blank);
            int length = newendpos - startpos;
            // Skips the '<'. For "<mcd>" at 0 with '>' at 4, the length is 4 and Substring(1, 3)
            // gives "mcd".
            return folder.Substring(startpos + 1, length - 1);
        }

        /// <summary>
        /// Gets end tag name.
        /// </summary>
        /// <param name="startpos">The start position of an end tag</param>
        /// <param name="endpos">THe end position of an end tag</param>
        /// <returns>The end tag name</returns>
        private string GetEndTagName(int startpos, int endpos)
        {
            int blank = folder.IndexOf(' ', startpos);
            int newendpos = (blank < 0) ? endpos : Math.Min(endpos, blank);
            int length = newendpos - startpos;
            // Skips "</". For "</usr>" at 0 with '>' at 5, the length is 5 and Substring(2, 3)
            // gives "usr".
            return folder.Substring(startpos + 2, length - 2);
        }

        /// <summary>
        /// Gets value name.
        /// </summary>
        /// <param name="startPosition">The value start position</param>
        /// <param name="endPosition">The value end position</param>
        /// <returns>The value name</returns>
        private string GetValueName(int startPosition, int endPosition)
        {
            // Takes the text between the start tag's '>' and the end tag's '<'. For "<a>12</a>",
            // the positions are 2 and 5, so Substring(3, 2) gives "12".
            return folder.Substring(startPosition + 1, endPosition - startPosition - 1);
        }

        /// <summary>
        /// Throws a bad RFH2 exception.
        /// </summary>
        public static void ThrowBadRFH2Exception()
        {
            if (tc.DebugEnabled)
            {
                Tr.Debug(tc, "ThrowBadRFH2Exception()");
            }

            // This always throws, so code in a branch that calls this method does not run after
            // it.
            XMSException exception = 
                (XMSException)XMSErrUtils.NewException(
                    typeof(XMSException),
                    "XMSWMQ1050",
                    null,
                    null,
                    null
                    );
            throw exception;
        }
    }
}
