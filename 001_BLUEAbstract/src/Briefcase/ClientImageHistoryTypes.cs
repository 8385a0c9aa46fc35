/*
 * Numbers the fields of a client image history entry, from Title at 0 to Archive at 7.
 */
namespace BLUE.Abstract.Briefcase
{
    public enum ClientImageHistoryTypes
    {
        Title = 0,
        Doctor = 1,
        DateTaken = 2,
        Category = 3,
        Note = 4,
        Machine = 5,
        Retaken = 6,
        Archive = 7

    } //ClientImageHistoryTypes

} // BLUE.Abstract.Briefcase
