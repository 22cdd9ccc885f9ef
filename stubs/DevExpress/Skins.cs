// Stand-in for DevExpress skins and look-and-feel (not served): it only records what was registered and chosen.
using System.Collections.Generic;
using System.Reflection;

namespace DevExpress.Skins
{
    public class SkinManager
    {
        public static readonly SkinManager Default = new SkinManager();
        public static bool FormSkinsEnabled { get; private set; }
        public readonly List<Assembly> RegisteredAssemblies = new List<Assembly>();

        public void RegisterAssembly(Assembly assembly) { RegisteredAssemblies.Add(assembly); }
        public static void EnableFormSkins() { FormSkinsEnabled = true; }
    }
}

namespace DevExpress.LookAndFeel
{
    public class UserLookAndFeel
    {
        public static readonly UserLookAndFeel Default = new UserLookAndFeel();
        public string SkinName { get; private set; }

        public void SetSkinStyle(string skinName) { SkinName = skinName; }
    }
}

namespace DevExpress.UserSkins
{
    public static class BonusSkins
    {
        public static bool Registered { get; private set; }
        public static void Register() { Registered = true; }
    }

    /// <summary>The custom skin is art, not code: a blank placeholder whose assembly gets registered.</summary>
    public class WFAukcjeSkinProject { }
}
