/*
 * Server kinds IMAP (1) and SMTP (2), plus All (-1); the value 0 has no name.
 */
namespace BLUE.Global.Abstract.Mail
{
    public enum EmailServerTypes
    {

        All = -1,
        IMAP = 1,
        SMTP = 2
    }
}
