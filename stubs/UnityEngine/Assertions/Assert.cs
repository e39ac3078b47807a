// Stand-in for the Unity engine (not Unity's code): UnityEngine.Assertions (a failed assertion throws).
using System;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message) : base(message)
        {
        }
    }

    public static class Assert
    {
        public static void IsTrue(bool condition)
        {
            if (!condition)
            {
                throw new AssertionException("Assertion failure. Value was False\nExpected: True");
            }
        }

        // A destroyed UnityEngine.Object counts as null.
        public static void IsNotNull(object value)
        {
            if (value == null || (value is Object obj && obj == null))
            {
                throw new AssertionException("Assertion failure. Value was Null\nExpected: Value was not Null");
            }
        }
    }
}
