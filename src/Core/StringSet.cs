/*
 * Holds distinct strings in a HashSet with the default comparer, so string matching is
 * case-sensitive.
 */
using System.Collections.Generic;

namespace WelvaZo.Core
{
    public class StringSet : HashSet<string>
    {
        public StringSet()
            : base()
        {
        }
    }
}
