/*
 * Machine kinds PA (1) and Pan (2), plus All (-1) and NotSet (0).
 */
namespace BLUE.Global.Abstract
{
	public enum XrayMachineType
	{
        All = -1,
		NotSet = 0,
		PA = 1,
		Pan = 2
	}}
