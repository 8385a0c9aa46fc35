using System;
using System.IO;
using BLUE.Global.Abstract;

namespace BLUE.Global.DAO
{
    /// <summary>
    /// The local store of resource files (images, documents, attachments, updates) under
    /// FilePaths.Res: one folder per organization, office (when there is one) and resource type,
    /// and within it one folder per profile (patient or user, when there is one). A thumbnail is
    /// kept beside its file with the prefix "th_".
    /// </summary>
    public static class FileDAO
    {
        public static string GetResourceDir(ResourceType iResourceType, int iOrgId, int iOffId)
        {
            return FilePaths.Res + iOrgId + "\\" + (iOffId > 0 ? iOffId + "\\" : string.Empty) + iResourceType + "\\";
        }

        public static string GetResourcePath(ResourceType iResourceType, int iOrgId, int iOffId, int iProfileId, string iFilename, bool iThumbnail = false)
        {
            return GetResourceDir(iResourceType, iOrgId, iOffId) + (iProfileId > 0 ? iProfileId + "\\" : string.Empty) + (iThumbnail ? "th_" : string.Empty) + iFilename;
        }

        /// <summary>
        /// A file name no other resource of the type has, ending in the extension given.
        /// </summary>
        public static string NewFileName(ResourceType iResourceType, string iExtension = "")
        {
            return iResourceType + "_" + Guid.NewGuid().ToString("N") + iExtension;
        }

        /// <summary>
        /// Writes the bytes under the name given and returns that name.
        /// </summary>
        public static string SaveBytesLocal(ResourceType iResourceType, int iOrgId, int iOffId, int iProfileId, string iFilename, byte[] iBytes)
        {
            return SaveImageBytesLocal(iResourceType, iOrgId, iOffId, iProfileId, iFilename, false, iBytes, true);
        }

        /// <summary>
        /// Writes the bytes, as the thumbnail when iThumbnail is set. Unless iForceName is set, a
        /// file already there keeps its bytes and the new ones get a new name, which comes back.
        /// </summary>
        public static string SaveImageBytesLocal(ResourceType iResourceType, int iOrgId, int iOffId, int iProfileId, string iFilename, bool iThumbnail, byte[] iBytes, bool iForceName)
        {
            string path = GetResourcePath(iResourceType, iOrgId, iOffId, iProfileId, iFilename, iThumbnail);
            if (!iForceName && File.Exists(path))
            {
                iFilename = NewFileName(iResourceType, Path.GetExtension(iFilename));
                path = GetResourcePath(iResourceType, iOrgId, iOffId, iProfileId, iFilename, iThumbnail);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, iBytes);
            return iFilename;
        }

        /// <summary>
        /// The file's bytes, or null when it is not there.
        /// </summary>
        public static byte[] GetBytesLocal(ResourceType iResourceType, int iOrgId, int iOffId, int iProfileId, string iFilename)
        {
            string path = GetResourcePath(iResourceType, iOrgId, iOffId, iProfileId, iFilename);
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        /// <summary>
        /// The file's bytes; a missing or unreadable file leaves the error in ioErr.
        /// </summary>
        public static byte[] GetBytes(ResourceType iResourceType, int iOrgId, int iOffId, int iProfileId, string iFilename, bool iThumbnail, ref Exception ioErr)
        {
            try
            {
                return File.ReadAllBytes(GetResourcePath(iResourceType, iOrgId, iOffId, iProfileId, iFilename, iThumbnail));
            }
            catch (Exception ex)
            {
                ioErr = ex;
                return null;
            }
        }

        /// <summary>
        /// The path of the file and, in ioBytes, its bytes (null when it is not there).
        /// </summary>
        public static string GetFile(ResourceType iResourceType, int iOrgId, int iOffId, int iProfileId, string iFilename, bool iThumbnail, ref byte[] ioBytes)
        {
            string path = GetResourcePath(iResourceType, iOrgId, iOffId, iProfileId, iFilename, iThumbnail);
            ioBytes = File.Exists(path) ? File.ReadAllBytes(path) : null;
            return path;
        }

        /// <summary>
        /// The path of the requested file, or null when it is not kept here.
        /// </summary>
        public static string GetFile(ResourceRequest iResourceRequest)
        {
            string path = GetResourcePath(iResourceRequest.ResType, iResourceRequest.OrgId, iResourceRequest.OffId, iResourceRequest.ProfileId, iResourceRequest.Filename, iResourceRequest.Thumbnail);
            return File.Exists(path) ? path : null;
        }

        /// <summary>
        /// Sends the bytes to the server through the media connection given, or keeps them here
        /// when there is none.
        /// </summary>
        public static bool SaveFile(SocketBase iSocket, ResourceType iResourceType, int iOrgId, int iOffId, int iProfileId, string iFilename, byte[] iBytes, bool iForceName)
        {
            MediaManager media = iSocket as MediaManager;
            if (media != null)
            {
                return media.SendBytesAsync(iResourceType, iOrgId, iOffId, iProfileId, iFilename, false, false, iBytes, iForceName);
            }
            SaveImageBytesLocal(iResourceType, iOrgId, iOffId, iProfileId, iFilename, false, iBytes, iForceName);
            return true;
        }
    }
}
