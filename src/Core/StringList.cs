/*
 * A list of strings with a copy constructor and a join that can cap how many items it uses,
 * marking any cut with the separator and an ellipsis.
 */
using System;

namespace WelvaZo.Core
{
    /// <summary>
    /// Class for holding a list of strings
    /// </summary>
    public class StringList : ListEx<string>
    {
        public StringList() : base() { }

        public StringList(int aCapacity) : base(aCapacity) { }

        public StringList(StringList aOther)
        {
            // Capacity is set up front so the copy fills without regrowing. The strings themselves
            // are shared, since strings are immutable.
            Capacity = aOther.Count;
            foreach (var lString in aOther)
            {
                Add(lString);
            }
        }

        /// <summary>
        /// Combine all of the strings in the list into a single one.
        /// </summary>
        /// <param name="aSeparator">Seperator to put between strings when combined.</param>
        /// <param name="aMaxItems">Max items to combine. -1 for no limit.</param>
        /// <returns>The single combined string</returns>
        public string GetSingleString(string aSeparator, int aMaxItems = -1)
        {
            string lRetVal = "";

            // A negative aMaxItems uses every item. Example: ["a","b","c"] with ", " and a limit
            // of 2 gives "a, b, ...".
            int lNumItemsToUse = aMaxItems < 0 ? Count : Math.Min(aMaxItems, Count);

            for (int i = 0; i < lNumItemsToUse; ++i)
            {
                if (i > 0)
                {
                    lRetVal += aSeparator;
                }
                lRetVal += this[i];
            }

            // Marks that items were left out. With aMaxItems = 0 and a nonempty list, the result
            // is just the separator followed by "...".
            if (Count > lNumItemsToUse)
            {
                lRetVal += aSeparator;
                lRetVal += "...";
            }

            return lRetVal;
        }
    }
}
