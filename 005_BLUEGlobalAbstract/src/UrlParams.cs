/*
 * Bundles a thumbnail flag, user, organisation and off ids, a file name and a resource type, with
 * ids of -1 and a user profile image resource by default.
 */
namespace BLUE.Global.Abstract
{
    public class UrlParams
    {
        public bool IsTumbNail;
        public int UserId = -1;
        public int OrgId = -1;
        public int OffId = - 1;
        public string FileName = "";
        public ResourceType ResourceType = ResourceType.UserProfileImage;

        public UrlParams()
        {
        }
    }
}
