/*
 * Two combinable flag bits; ePortfolio|eUserFile is 3.
 */
using System;

namespace BLUE.Global.Abstract
{
    [Flags]
    public enum ePF
    {
        None = 0,
        ePortfolio = 1,
        eUserFile = 2
    }
}
