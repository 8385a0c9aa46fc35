/*
 * Three values 0 to 2; CLIENT and USER are uppercase aliases of Patient and User.
 */
namespace BLUE.Global.Abstract
{
    public enum SignatureTypes
    {
        Patient,
        User,
        Initial,
        CLIENT = Patient,
        USER = User,
    }
}
