/*
 * A singly linked chain entry that pairs a Type key with a string value.
 */
using System;

namespace SytaRen
{
    public class WordMeta
    {
        public Type Key;
        public string Value;

        public WordMeta Next;
    }
}
