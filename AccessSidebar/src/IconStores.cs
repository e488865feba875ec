using System.Collections.Generic;

namespace AccessSidebar
{
    /// <summary>The menu rows and their icon choices, read and saved.</summary>
    internal interface IIconStore
    {
        List<IconPickerRow> Read();
        void Save(IReadOnlyDictionary<string, string> changes);
    }

    /// <summary>The custom icons, read, and saved together with the icon choices that use them.</summary>
    internal interface IIconAssetStore
    {
        List<SidebarIcon> ReadAssets();
        void SaveIcons(IReadOnlyDictionary<string, string> changes, IEnumerable<SidebarIcon> imports);
    }

    /// <summary>The panels the preview groups the menu rows under.</summary>
    internal interface IIconPreviewStore
    {
        List<SidebarPanel> ReadPanels();
    }
}
