/*
 * Pairs a text string with a list of colored ranges and turns them into an Android spannable
 * string for display. Each range is a start index and a length into that text.
 * AttributedStringList builds several such strings and merges them into one. It copies each string
 * first, so truncation never touches the originals, and shifts every range by the offset where its
 * text lands in the merged result. Ranges are plain public fields, so any code that edits mText
 * must also keep the ranges inside it.
 */
using System;

namespace WelvaZo.Core
{
    /// <summary>
    /// Class used to contain a string that os made up of multiple attributes
    /// (for now only colors are supported)
    /// </summary>
    public class AttributedString
    {
        public string mText;
        /// <summary>
        /// Ranges are not checked against mText when added, so each one must lie within the text by
        /// the time ToSpannableString uses it.
        /// </summary>
        public AttributeList mAttributes;

        public AttributedString()
        { 
            mText = "";
            mAttributes = new AttributeList();
        }

        public AttributedString(string aText)
        {
            mText = aText;
            mAttributes = new AttributeList();
        }

        public AttributedString(AttributedString aOther)
        {
            // Each attribute is copied rather than shared, so a later Truncate on this copy leaves
            // the ranges of aOther unchanged.
            mText = aOther.mText;
            mAttributes = new AttributeList();
            foreach (var lAttr in aOther.mAttributes)
            {
                mAttributes.Add(new Attribute(lAttr));
            }
        }

        public AttributedString(string aText, int aStart, int aLen, Color aColor)
        {
            mText = aText;
            mAttributes = new AttributeList();
            AddAttribute(aStart, aLen, aColor);
        }

        public void AddAttribute(int aStart, int aLen, Color aColor)
        {
            mAttributes.Add(new Attribute(aStart, aLen, aColor));
        }

        public void Truncate(int aLen, bool aAddEllipses)
        {
            // Cuts only when aLen is positive and shorter than the text; otherwise the text and
            // its ranges stay exactly as they are.
            if (aLen > 0 && aLen < mText.Length)
            {
                mText = mText.Substring(0, aLen);
                if (aAddEllipses)
                {
                    // The ellipsis is added after the cut, so the text ends up aLen + 3 characters
                    // long, and no range covers the dots.
                    mText += "...";
                }

                foreach (var lAttr in mAttributes)
                {
                    // A range that starts at or past the cut is emptied rather than removed, and
                    // GetSingleString later skips zero-length ranges. Example: ten characters cut
                    // to 5 turns a range with start 6 and len 2 into start 0 and len 0.
                    if (aLen <= lAttr.mStart)
                    {
                        lAttr.mStart = 0;
                        lAttr.mLen = 0;
                    }
                    else if(aLen <= lAttr.mStart + lAttr.mLen - 1)
                    {
                        // The range runs past the cut, so it is clipped to end there. Start 3 with
                        // len 4 covers indices 3 to 6; cut at 5, len becomes 2 and it covers
                        // indices 3 to 4.
                        lAttr.mLen = aLen - lAttr.mStart;
                    }
                }
            }
        }

        /// <summary>
        /// The span end is exclusive, so start+len is the first uncolored index. ExclusiveExclusive
        /// keeps spans from growing when text is inserted at their edges. Only red, green and blue
        /// are passed, so every span color is opaque.
        /// </summary>
        public static Android.Text.SpannableString ToSpannableString(AttributedString aAttrStr)
        {
            Android.Text.SpannableString lSpannableString = new Android.Text.SpannableString(aAttrStr.mText);
            foreach (var lAttr in aAttrStr.mAttributes)
            {
                lSpannableString.SetSpan(new Android.Text.Style.ForegroundColorSpan(Android.Graphics.Color.Rgb(lAttr.mColor.R, lAttr.mColor.G, lAttr.mColor.B)), lAttr.mStart, lAttr.mStart + lAttr.mLen, Android.Text.SpanTypes.ExclusiveExclusive);
            }

            return lSpannableString;
        }

        /// <summary>
        /// One colored range: mStart is the first character index in mText and mLen is the number
        /// of characters it covers.
        /// </summary>
        public class Attribute
        {
            public int mStart;
            public int mLen;
            public Color mColor;

            public Attribute()
            {
                mStart = 0;
                mLen = 0;
                mColor = Color.Black;
            }
            public Attribute(int aStart, int aLen, Color aColor)
            {
                mStart = aStart;
                mLen = aLen;
                mColor = aColor;
            }
            public Attribute(Attribute aOther)
            {
                mStart = aOther.mStart;
                mLen = aOther.mLen;
                mColor = aOther.mColor;
            }
        }

        public class AttributeList : ListEx<Attribute>
        {
            public AttributeList() : base() { }
            public AttributeList(int aCapacity) : base(aCapacity) { }
        }
    }

    /// <summary>
    /// Class for holding a list of AttributedString objects.
    /// </summary>
    public class AttributedStringList : ListEx<AttributedString>
    {
        public AttributedStringList() : base() { }
        public AttributedStringList(int aCapacity) : base(aCapacity) { }

        public void Add(string aText)
        {
            AttributedString lNewAttrStr = new AttributedString(aText);
            Add(lNewAttrStr);
        }

        public void Add(string aText, int aStart, int aLen, Color aColor)
        {
            AttributedString lNewAttrStr = new AttributedString(aText, aStart, aLen, aColor);
            Add(lNewAttrStr);
        }

        /// <summary>
        /// Every string added this way starts with no colored ranges.
        /// </summary>
        public void AddRange(StringList aStrings)
        {
            foreach (string lNewString in aStrings)
            {
                Add(lNewString);
            }
        }

        /// <summary>
        /// Combine all of the strings in the list into a single one.
        /// </summary>
        /// <param name="aAddLineBreaks">If line breaks should be added.</param>
        /// <param name="aMaxLineLen">Max line len.  -1 if no max.</param>
        /// <param name="aAddEllipses">If strings are truncated, add ellipses.</param>
        /// <returns>The single combined string</returns>
        public AttributedString GetSingleString(bool aAddLineBreaks, int aMaxLineLen, bool aAddEllipses)
        {
            AttributedString lRetVal = new AttributedString();

            foreach (var lOrigAttrStr in this)
            {
                // Works on a copy so that truncating it does not change the strings stored in this
                // list.
                AttributedString lAttrStr = new AttributedString(lOrigAttrStr);
                if (aMaxLineLen > 0)
                {
                    lAttrStr.Truncate(aMaxLineLen, aAddEllipses);
                }

                // The break goes only between pieces, never before the first piece or after the
                // last.
                if (aAddLineBreaks && lRetVal.mText.Length > 0)
                {
                    lRetVal.mText += "\n";
                }

                // Offset where this piece lands in the merged text. After "ab" and a break, the
                // next piece starts at 3, so its range start 0 becomes 3.
                int lStartIdx = lRetVal.mText.Length;
                lRetVal.mText += lAttrStr.mText;

                foreach (var lAttr in lAttrStr.mAttributes)
                {
                    // Skips the ranges that Truncate emptied.
                    if (lAttr.mLen > 0)
                    {
                        lRetVal.AddAttribute(lAttr.mStart + lStartIdx, lAttr.mLen, lAttr.mColor);
                    }
                }
            }

            return lRetVal;
        }
    }
}
