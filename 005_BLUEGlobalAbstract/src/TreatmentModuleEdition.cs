/*
 * Flag bits that are powers of two, so editions combine; for example, Charting|Treatment is 5.
 */
using System;

namespace BLUE.Global.Abstract
{
    [Flags]
    public enum TreatmentModuleEdition
    { 
     None = 0,
     Charting = 1,
     TreatmentPlan = 2, 
     Treatment = 4,
     Unknown = 8,
     Basic = 16,
    }
}
