/*
 * Holds the tags read from the setup XML and finds one by constant name, ignoring case.
 */
using System;
using System.Collections.Generic;

namespace ABB.Robotics.AW.PowerSources.Torvavel
{
    public class USTTags: List<USTTag>
    {
        public USTTag Find(string constantName)
        {
            return Find(delegate(USTTag tag) { return tag.ConstantName.Equals(constantName, StringComparison.InvariantCultureIgnoreCase); });
        }

    }
}
