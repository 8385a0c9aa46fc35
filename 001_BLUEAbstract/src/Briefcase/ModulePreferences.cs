using System;
using BLUE.Global.Abstract;

namespace BLUE.Abstract.Briefcase
{
    /// <summary>
    /// The preferences of one module, kept in the database as the text of ValueDB under the
    /// module's AppType.
    /// </summary>
    public abstract class ModulePreferences : ClassBase
    {
        public abstract AppType AppType { get; }

        public abstract string ValueDB { get; set; }
    }

    /// <summary>
    /// Names the module whose preferences a ModulePreferences class holds, so that PreferenceDAO
    /// can create the class for an AppType.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ModulePreferencesAttribute : Attribute
    {
        public AppType AppType;

        public ModulePreferencesAttribute(AppType iAppType)
        {
            AppType = iAppType;
        }
    }
}
