using BLUE.Global.Abstract;

namespace BLUE.Global.DAO
{
    /// <summary>
    /// The request strings that the DAOs send to the application server over the socket, in the
    /// form the other requests use: a command code and the arguments in the "o" attribute.
    /// </summary>
    public static class VSocketString
    {
        public static string OfficeClearCache()
        {
            return "<r C='of.cc' o='' />";
        }

        public static class GetXml
        {
            public static string OfficeGetById(int iOfficeId, int iOrgId)
            {
                return "<r C='of.gbi' o='" + iOfficeId + "," + iOrgId + "' />";
            }

            public static string OfficeGetNameById(int iOfficeId)
            {
                return "<r C='of.gnbi' o='" + iOfficeId + "' />";
            }

            public static string OfficeUpdateLatLng(int iOfficeId, LatLng iLatLng)
            {
                return "<r C='of.ull' o='" + iOfficeId + "'>" + iLatLng.ToXmlString() + "</r>";
            }

            public static string OfficeObjectGetById(int iOfficeObjectId, int iOfficeId)
            {
                return "<r C='oo.gbi' o='" + iOfficeObjectId + "," + iOfficeId + "' />";
            }

            public static string ChairGetById(int iChairId, int iOfficeId)
            {
                return "<r C='ch.gbi' o='" + iChairId + "," + iOfficeId + "' />";
            }

            public static string ChairGetByOfId(int iOfficeId)
            {
                return "<r C='ch.gbo' o='" + iOfficeId + "' />";
            }

            public static string ChairGetByRoomId(int iOfficeRoomId, int iOfficeId)
            {
                return "<r C='ch.gbr' o='" + iOfficeRoomId + "," + iOfficeId + "' />";
            }
        }
    }
}
