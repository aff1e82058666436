/*
 * Stand-in for the NetLoc localization library: marks a method that lists localizable texts.
 */
using System;

namespace NetLoc
{
    [AttributeUsage(AttributeTargets.Method)]
    public class LocalizeAttribute : Attribute
    {
    }
}
