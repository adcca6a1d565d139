/*
 * SDK name and version strings. As const values, they are compiled into every assembly that reads
 * them.
 */
using System;

namespace Calrora.Internal
{
    public static class Constants
    {
        public static class Sdk
        {
            public const string Name = "Unity";
            public const string Version = "10.2.2";
            public const string DocumentationVersion = "10.2";
        }
    }
}
