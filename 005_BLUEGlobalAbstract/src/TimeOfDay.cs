/*
 * Serializable time-of-day choices numbered 0 to 5, with None as the default.
 */
using System;

namespace BLUE.Global.Abstract
{
    [Serializable]
    public enum TimeOfDay
    {
        None =0,
        Morning = 1, 
        Afternoon = 2,
        Evening = 3, 
        BetweenTime = 4,
        Around = 5,
    }
}
