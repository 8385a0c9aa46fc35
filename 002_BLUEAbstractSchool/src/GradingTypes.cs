/*
 * Answer formats, where MultipleChoice is an alias that shares value 0 with Multiple_Choice.
 */
using System;

namespace BLUE.Abstract.School
{
    /// <summary>
    /// GradingTypes
    /// </summary>
    public enum GradingTypes
    {
        Multiple_Choice = 0,
        YesNo = 1,
        Text = 2,
        Range = 3,
        MultipleChoice = Multiple_Choice,
    }
}
