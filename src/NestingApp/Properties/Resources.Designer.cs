namespace NestingApp.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to the plug-in's localizable strings.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal Resources()
        {
        }

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("NestingApp.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        private static string Get(string name) => ResourceManager.GetString(name, Culture);

        internal static string add_sheets => Get("add_sheets");
        internal static string add_sheet => Get("add_sheet");
        internal static string add_details => Get("add_details");
        internal static string add_detail => Get("add_detail");
        internal static string unsup_ent => Get("unsup_ent");
        internal static string warn_layer_erase => Get("warn_layer_erase");
        internal static string warn_sheet_exist => Get("warn_sheet_exist");
        internal static string wrong_ent => Get("wrong_ent");
        internal static string few_points => Get("few_points");
        internal static string no_sheets => Get("no_sheets");
        internal static string no_parts => Get("no_parts");
    }
}
