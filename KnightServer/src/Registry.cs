/*
 * Declares one static dictionary field mapping string keys to integers.
 */
using System;
using System.Collections.Generic;

internal class Registry
{
    internal static Dictionary<string, Int32> entries;
}
