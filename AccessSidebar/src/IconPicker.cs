/*
 * A WPF control for assigning an icon to each sidebar menu row, with an optional live preview
 * sidebar. The constructor reserves custom icon numbers, builds preview items and selects the
 * first row. Changing the row, in the list or by clicking the preview, calls Choose without
 * staging. Picking an icon in the grid calls Choose with staging, which in embedded mode records
 * the change in Pending and raises Edited. Standalone use ends through Finished instead. The icon
 * grid is filled lazily, in batches of 120, from the current filter result, and the changingRow
 * flag keeps selections made by code from being staged.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AccessSidebar
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public partial class IconPicker : UserControl
    {
        /// <summary>
        /// Raised with true by Save, or with false by Cancel or by Escape outside embedded mode.
        /// </summary>
        public event Action<bool> Finished;

        public IconPicker(IEnumerable<IconPickerRow> rows) : this(rows, false) { }

        public IconPicker(IEnumerable<IconPickerRow> rows, bool embedded) : this(rows, embedded, new SidebarIcon[0], false) { }
        
        /// <summary>
        /// Maps a row key to its staged icon key. It is filled only in embedded mode and only while
        /// the choice differs from the row's own IconKey.
        /// </summary>
        private readonly Dictionary<string, string> pending = new Dictionary<string, string>();
        private readonly bool embedded;
        private string chosenKey = "";
        /// <summary>
        /// True while code sets Icons.SelectedItem, so IconChanged ignores the selection event this
        /// causes and nothing is staged.
        /// </summary>
        private bool changingRow;
        private readonly List<SidebarIcon> imports = new List<SidebarIcon>();
        private readonly List<SidebarItem> previewItems = new List<SidebarItem>();
        private readonly List<SidebarIcon> assets;
        private readonly ObservableCollection<SidebarIcon> visibleIcons = new ObservableCollection<SidebarIcon>();
        /// <summary>
        /// Full result of the current filter; visibleIcons holds the part of it loaded so far.
        /// </summary>
        private List<SidebarIcon> filteredIcons = new List<SidebarIcon>();
        private const int BatchSize = 120;
        /// <summary>
        /// Lowest number an imported icon may get; the NextCustomNumber setter never lowers it.
        /// </summary>
        private int nextCustomNumber = 10000;

        public double TileWidth { get { return embedded ? 84 : 104; } }
        public IReadOnlyDictionary<string, string> Pending { get { return pending; } }
        public string SelectedItemKey { get { return (Rows.SelectedItem as IconPickerRow)?.Key ?? ""; } }
        public IReadOnlyList<SidebarIcon> ImportedIcons { get { return imports; } }
        public IReadOnlyList<SidebarIcon> AvailableAssets { get { return assets; } }

        public IconPicker(IEnumerable<IconPickerRow> rows, bool embedded, IEnumerable<SidebarIcon> savedAssets, bool allowImport) : this(rows, embedded, savedAssets, allowImport, new SidebarPanel[0], "Dark", false, "WORKSPACE", "Navigation", "Access Workspace") { }

        public IconPicker(IEnumerable<IconPickerRow> rows, bool embedded, IEnumerable<SidebarIcon> savedAssets, bool allowImport, IEnumerable<SidebarPanel> panels, string theme, bool captionsBelow, string header1, string header2, string footer)
        {
            this.embedded = embedded;
            assets = savedAssets.ToList();
            InitializeComponent();
            List<IconPickerRow> data = rows.ToList();
            foreach (IconPickerRow r in data)
            {
                int reservedNumber;
                // Rows keeping keys "10004" and "10002" leave 10005, because the setter keeps the
                // maximum; int.MaxValue is not incremented, which avoids overflow.
                if (int.TryParse(r.IconKey, out reservedNumber) && reservedNumber >= 10000) NextCustomNumber = reservedNumber == int.MaxValue ? int.MaxValue : reservedNumber + 1;
            }

            foreach (IconPickerRow r in data)
                previewItems.Add(new SidebarItem(r.Key, r.Caption, r.IconKey, "Form", "preview") { PanelKey = r.PanelKey, IconArt = SidebarIcon.Resolve(r.IconKey, assets) });
            PreviewSidebar.SetTheme(theme);
            PreviewSidebar.CaptionsBelow = captionsBelow;
            PreviewSidebar.SetTexts(header1, header2, footer);
            PreviewSidebar.SetMenu(previewItems, panels.ToList());
            PreviewSidebar.NavigationRequested += PreviewItemClicked;
            ImportButton.Visibility = allowImport ? Visibility.Visible : Visibility.Collapsed;

            if (embedded)
            {
                Actions.Visibility = Visibility.Collapsed;
                Instructions.Text = "Click a menu item on the left. Your selected icon appears immediately in the preview; OK saves the changes.";
            }
            else
            {
                PreviewArea.Visibility = Visibility.Collapsed;
                PreviewColumn.Width = new GridLength(0);
                PreviewGap.Width = new GridLength(0);
                Rows.Visibility = Visibility.Visible;
            }
            Icons.ItemsSource = visibleIcons;
            // The grid is filled before the rows are bound so that the first row's icon can be
            // found among visibleIcons and selected.
            SourceFilter.SelectedIndex = 0;
            FilterChanged(null, null);
            Rows.ItemsSource = data;
            Rows.SelectedIndex = 0;
            PreviewKeyDown += (s, e) => { if (!embedded && e.Key == Key.Escape) { e.Handled = true; Finished?.Invoke(false); } };
        }

        private void RowChanged(object sender, SelectionChangedEventArgs e)
        {
            IconPickerRow row = Rows.SelectedItem as IconPickerRow;
            SelectedRowLabel.Text = row == null ? "" : row.Caption + "  [" + row.Key + "]";
            if (row != null) PreviewSidebar.SelectItem(row.Key);
            string staged;
            // A staged value takes precedence over the row's stored key. Passing false means that
            // just viewing a row never creates a pending entry; with no row, Choose gets null.
            Choose(row != null && pending.TryGetValue(row.Key, out staged) ? staged : row?.IconKey, false);
        }

        private void PreviewItemClicked(string key)
        {
            IconPickerRow row = Rows.Items.Cast<IconPickerRow>().FirstOrDefault(r => r.Key == key);
            // Selecting the row lets the normal row-change path update labels and the icon.
            if (row != null) Rows.SelectedItem = row;
        }

        private void IconChanged(object sender, SelectionChangedEventArgs e)
        {
            if (changingRow || Icons.SelectedItem == null) return;
            Choose(((SidebarIcon)Icons.SelectedItem).Key);
        }

        private void Choose(string key, bool stage = true)
        {
            SidebarIcon icon = SidebarIcon.Resolve(key, assets);
            // Stores the resolved key rather than the raw input, so Stage and UpdateSave compare
            // against a normalised value.
            chosenKey = icon.Key;
            IconPickerRow selected = Rows.SelectedItem as IconPickerRow;
            SidebarItem previewItem = selected == null ? null : previewItems.FirstOrDefault(i => i.Key == selected.Key);
            if (previewItem != null) previewItem.IconArt = icon;
            changingRow = true;
            // For custom icons, the instance held in assets is selected, since that list supplies
            // the grid items in the asset view.
            Icons.SelectedItem = icon.IsCustom ? assets.FirstOrDefault(a => a.Key == icon.Key) : icon;
            SelectedPreview.Icon = icon;
            SelectionLabel.Text = icon.DisplayLabel;
            MissingIconNotice.Text = icon.IsMissing
                ? "This Sidebar does not contain image #" + icon.Number + ". Choose another icon or import the matching custom library using VBA. Copying an existing Sidebar also copies its custom icons."
                : "";
            MissingIconNotice.Visibility = icon.IsMissing ? Visibility.Visible : Visibility.Collapsed;
            changingRow = false;
            UpdateSave();
            if (stage) Stage();
        }

        private void Stage()
        {
            IconPickerRow row = Rows.SelectedItem as IconPickerRow;
            if (!embedded || row == null) return;
            // The comparison is trimmed and case-insensitive. Choosing the row's original icon
            // again removes its entry, so Pending only lists real changes.
            if (string.Equals(row.IconKey?.Trim(), SelectedIconKey, StringComparison.OrdinalIgnoreCase)) pending.Remove(row.Key);
            else pending[row.Key] = SelectedIconKey;
            Edited?.Invoke();
        }

        public event Action Edited;
        public string SelectedIconKey { get { return chosenKey; } }

        private void FilterChanged(object sender, RoutedEventArgs e)
        {
            if (Icons == null || Search == null || SourceFilter == null || assets == null) return;
            // Index 1 shows only saved and imported assets; any other index shows None followed by
            // the built-in icons.
            IEnumerable<SidebarIcon> source = SourceFilter.SelectedIndex == 1
                ? assets.AsEnumerable()
                : new[] { SidebarIcon.None }.Concat(SidebarIcon.All);
            string query = Search.Text.Trim();
            // An empty query keeps every icon, because IndexOf of an empty string returns 0.
            filteredIcons = source.Where(i => (i.SearchText + " " + i.Key + " " + i.Number).IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            changingRow = true;
            visibleIcons.Clear();
            LoadNextBatch();
            // The chosen icon is reselected only if it landed in the first batch.
            Icons.SelectedItem = visibleIcons.FirstOrDefault(i => i.Key == chosenKey);
            changingRow = false;
            UpdateResultCount();
        }

        private void IconsScrolled(object sender, ScrollChangedEventArgs e)
        {
            // Loads more once the view is within 160 pixels of the bottom; events not coming from
            // a ScrollViewer are ignored.
            if (e.OriginalSource is ScrollViewer && e.VerticalOffset + e.ViewportHeight >= e.ExtentHeight - 160) LoadNextBatch();
        }

        private void LoadNextBatch()
        {
            // With 300 matches and 240 shown, target is 300, so the last batch adds only 60.
            int target = Math.Min(filteredIcons.Count, visibleIcons.Count + BatchSize);
            while (visibleIcons.Count < target) visibleIcons.Add(filteredIcons[visibleIcons.Count]);
            UpdateResultCount();
        }

        private void UpdateResultCount()
        {
            if (ResultCount == null) return;
            ResultCount.Text = visibleIcons.Count < filteredIcons.Count
                ? visibleIcons.Count + " of " + filteredIcons.Count + " icons loaded — scroll for more"
                : filteredIcons.Count + " icons";
        }

        public void ImportFile(string path)
        {
            SidebarIcon import = SidebarIcon.Import(path);
            import.Number = Math.Max(NextCustomNumber, assets.Count == 0 ? 10000 : checked(assets.Max(i => i.Number) + 1));
            NextCustomNumber = checked(import.Number + 1);
            assets.Add(import);
            imports.Add(import);
            // Switches to the asset view and clears the search so the new icon is visible before
            // it is chosen and staged.
            SourceFilter.SelectedIndex = 1;
            Search.Text = "";
            FilterChanged(null, null);
            Choose(import.Key);
            Edited?.Invoke();
        }

        /// <summary>
        /// The setter only ever raises the value, so imports never reuse a reserved number.
        /// </summary>
        public int NextCustomNumber { get { return nextCustomNumber; } set { nextCustomNumber = Math.Max(nextCustomNumber, value); } }

        private void ImportIcon(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog { Filter = "Icons (*.png;*.ico)|*.png;*.ico", Multiselect = false };
            if (!dialog.ShowDialog().GetValueOrDefault()) return;
            try { ImportFile(dialog.FileName); }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Import icon", MessageBoxButton.OK, MessageBoxImage.Warning); }
        }

        private void OpenOnlineCatalogue(object sender, RoutedEventArgs e)
        {
            try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://allsvgicons.com/pack/fluent/") { UseShellExecute = true }); }
            catch (Exception ex) { MessageBox.Show(ex.Message, "Open online icon catalog", MessageBoxButton.OK, MessageBoxImage.Warning); }
        }

        private void UpdateSave()
        {
            // Save is allowed only with a row selected and a chosen icon that does not resolve as
            // missing.
            if (SaveButton != null) SaveButton.IsEnabled = Rows.SelectedItem != null && !string.IsNullOrEmpty(chosenKey) && !SidebarIcon.Resolve(chosenKey, assets).IsMissing;
        }
        /// <summary>
        /// Rechecks IsEnabled, so a call while the button is disabled does not finish the dialog.
        /// </summary>
        private void Save(object sender, RoutedEventArgs e) { if (SaveButton.IsEnabled) Finished?.Invoke(true); }
        private void Cancel(object sender, RoutedEventArgs e) { Finished?.Invoke(false); }
    }
}
