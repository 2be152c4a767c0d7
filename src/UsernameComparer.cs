/*
 * Orders user names without regard to case, for the sorted user list.
 */
using System;
using System.Collections.Generic;

public class UsernameComparer : IComparer<string>
{
    public int Compare(string x, string y)
    {
        return string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
    }
}
