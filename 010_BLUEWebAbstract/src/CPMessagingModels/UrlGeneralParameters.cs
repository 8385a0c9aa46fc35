/*
 * A property bag of general request values; with no initializers, the ints start at 0 and the
 * strings, Token included, start at null.
 */
namespace BLUE.Web.Abstract.CPMessagingModels
{
    public class UrlGeneralParameters
    {
        public int UserId { get; set; }
        public int PatientId { get; set; }
        public int OrgId { get; set; }
        public int OfficeId { get; set; }
        public string Token { get; set; }
        public int lastItemId { get; set; }
        public bool IncludeComplete { get; set; }
        public string FilterText { get; set; }
    }
}
