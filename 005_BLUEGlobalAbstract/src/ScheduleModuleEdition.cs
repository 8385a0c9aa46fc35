/*
 * Flag bits for edition features, which can be combined; for example, Scheduler|eConsult gives 3.
 */
using System;


namespace BLUE.Global.Abstract
{
    [Flags]
    public enum ScheduleModuleEdition
    { 
        None = 0,
        Scheduler = 1,
        eConsult = 2,
        Basic = 4,
           
    }
}
