// Stand-in for the Unity engine (plain, headless): the exception for a reference to a missing or destroyed object.
using System;

namespace UnityEngine
{
    public class MissingReferenceException : SystemException
    {
        public MissingReferenceException() { }

        public MissingReferenceException(string message) : base(message) { }
    }
}
