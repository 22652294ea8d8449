/*
 * Shows the packets held by the PacketMonitorService singleton in a bound list, filtered by packet
 * type and search text, and shows the selected packet's payload as text, as a hex dump and as
 * metadata. On Loaded the list is rebuilt from the service's Packets and the page subscribes to
 * its capture and clear events; it unsubscribes on Unloaded. Event handlers post their work to the
 * page's dispatcher, so the list and controls change on the UI thread. Any change to a filter
 * rebuilds the list from the service through MatchesFilter. Export writes the service's whole
 * collection, not the filtered view, as indented JSON.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Text.Json;
using TorvoNex.App.Managers;
using TorvoNex.Core.Data;
using TorvoNex.Core.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace TorvoNex.App.Pages;

/// <summary>
/// UI page for monitoring, filtering, and inspecting captured WSS and HTTP packets.
/// </summary>
public sealed partial class PacketMonitorPage : Page
{
    /// <summary>
    /// Bound as the list's ItemsSource and holding the same entry objects as the service, so only
    /// the filtered subset is copied by reference here, never the entries themselves.
    /// </summary>
    private readonly ObservableCollection<PacketLogEntry> _displayPackets = [];
    /// <summary>
    /// Mirrors FilterComboBox.SelectedIndex: 0 all, 1 any WSS, 2 WSS sent, 3 WSS received, 4 HTTP;
    /// any other value, including -1 with no selection, falls through to all.
    /// </summary>
    private int _typeFilterIndex = 0;
    /// <summary>
    /// Kept raw and trimmed at match time; empty or whitespace-only text means no search filter.
    /// </summary>
    private string _searchFilter = string.Empty;

    public PacketMonitorPage()
    {
        InitializeComponent();

        // Disable capturing by default when monitor page is active to avoid general log stream spam
        PacketMonitorService.Instance.IsCapturing = false;

        PacketListView.ItemsSource = _displayPackets;
        Loaded += Page_Loaded;
        Unloaded += Page_Unloaded;

        UpdateLocalization();
        LocalizationManager.LanguageChanged += (s, e) => UpdateLocalization();
    }

    /// <summary>
    /// The list is rebuilt on each visit, so packets captured while away show, and the service's
    /// events are followed only while the page is shown.
    /// </summary>
    private void Page_Loaded(object sender, RoutedEventArgs e)
    {
        // Cleared first because the same page instance can be loaded again, and reloading without
        // it would duplicate every entry.
        _displayPackets.Clear();
        LoadExistingPackets();
        // Paired with the removals in Page_Unloaded so a hidden page does no list or status work
        // for incoming packets.
        PacketMonitorService.Instance.PacketCaptured += OnPacketCaptured;
        PacketMonitorService.Instance.Cleared += OnCleared;
        // The capture switch may have been changed in Settings meanwhile.
        UpdateLocalization();
    }

    private void Page_Unloaded(object sender, RoutedEventArgs e)
    {
        PacketMonitorService.Instance.PacketCaptured -= OnPacketCaptured;
        PacketMonitorService.Instance.Cleared -= OnCleared;
    }

    private void UpdateLocalization()
    {
        // Each text is looked up by key, with the second argument passed as the default text.
        PageTitleText.Text = LocalizationManager.GetString("Packet_Title", "Paket İzleyici");
        SearchBox.PlaceholderText = LocalizationManager.GetString("Packet_SearchPlaceholder", "Paketlerde ara...");

        FilterItemAll.Content = LocalizationManager.GetString("Packet_FilterAll", "Tüm Paketler");
        FilterItemWssOnly.Content = LocalizationManager.GetString("Packet_FilterWssOnly", "Yalnızca WSS");
        FilterItemWssSent.Content = LocalizationManager.GetString("Packet_FilterWssSent", "WSS Giden (Sent)");
        FilterItemWssReceived.Content = LocalizationManager.GetString("Packet_FilterWssReceived", "WSS Gelen (Received)");
        FilterItemHttpOnly.Content = LocalizationManager.GetString("Packet_FilterHttpOnly", "Yalnızca HTTP");

        AutoScrollCheckBox.Content = LocalizationManager.GetString("Packet_AutoScroll", "Otomatik kaydır");
        ClearBtnText.Text = LocalizationManager.GetString("Packet_Clear", "Temizle");
        ExportBtnText.Text = LocalizationManager.GetString("Packet_Export", "Dışa Aktar");

        // The button shows the action it would take: the pause text while capturing, the resume
        // text while paused, matching PauseResumeButton_Click.
        bool isCapturing = PacketMonitorService.Instance.IsCapturing;
        PauseResumeText.Text = isCapturing ? LocalizationManager.GetString("Packet_Pause", "Duraklat") : LocalizationManager.GetString("Packet_Resume", "Devam Et");
        PauseResumeIcon.Glyph = isCapturing ? "\uE103" : "\uE102";

        ColTimeText.Text = LocalizationManager.GetString("Packet_ColTime", "Zaman");
        ColTypeText.Text = LocalizationManager.GetString("Packet_ColType", "Tür");
        ColAccountText.Text = LocalizationManager.GetString("Packet_ColAccount", "Hesap");
        ColEndpointText.Text = LocalizationManager.GetString("Packet_ColEndpoint", "Uç Nokta / URL");
        ColSizeText.Text = LocalizationManager.GetString("Packet_ColSize", "Boyut");
        ColSummaryText.Text = LocalizationManager.GetString("Packet_ColSummary", "İçerik Özeti");

        TextPivotItem.Header = LocalizationManager.GetString("Packet_TabText", "Metin / İçerik");
        HexPivotItem.Header = LocalizationManager.GetString("Packet_TabHex", "Hex Görünüm");
        MetadataPivotItem.Header = LocalizationManager.GetString("Packet_TabMetadata", "Üst Veri (Metadata)");

        PayloadTextBox.PlaceholderText = LocalizationManager.GetString("Packet_PayloadPlaceholder", "Detayları görüntülemek için yukarıdan bir paket seçin...");
        HexDumpTextBox.PlaceholderText = LocalizationManager.GetString("Packet_HexPlaceholder", "İkili / içerik verisi yok...");

        // Re-rendered so the metadata labels of the current selection take the new language; with
        // no selection every value shows "-".
        ShowMetadata(PacketListView.SelectedItem as PacketLogEntry);

        UpdateStatus();
    }

    private void LoadExistingPackets()
    {
        var snapshot = PacketMonitorService.Instance.Packets;
        foreach (var p in snapshot)
        {
            if (MatchesFilter(p))
            {
                _displayPackets.Add(p);
            }
        }
        UpdateStatus();
    }

    private void OnPacketCaptured(object? sender, PacketLogEntry packet)
    {
        // Posted to the dispatcher so the collection and controls change on the page's UI thread,
        // whatever thread raises the event.
        DispatcherQueue.TryEnqueue(() =>
        {
            if (MatchesFilter(packet))
            {
                _displayPackets.Add(packet);

                // Keep display package list within limits
                if (_displayPackets.Count > PacketMonitorService.Instance.MaxPacketCount)
                {
                    // Drops the oldest shown entry: with MaxPacketCount 1000, adding a 1001st
                    // matching entry removes index 0 and the count returns to 1000.
                    _displayPackets.RemoveAt(0);
                }

                // Auto scroll to bottom if enabled
                if (AutoScrollCheckBox.IsChecked == true && _displayPackets.Count > 0)
                {
                    PacketListView.ScrollIntoView(_displayPackets[^1]);
                }
            }
            // Runs even when the packet is filtered out, since the service total in the status
            // line still changed.
            UpdateStatus();
        });
    }

    private void OnCleared(object? sender, EventArgs e)
    {
        DispatcherQueue.TryEnqueue(() =>
        {
            // The details boxes are emptied too, since the selected entry is no longer in the
            // list.
            _displayPackets.Clear();
            PayloadTextBox.Text = string.Empty;
            HexDumpTextBox.Text = string.Empty;
            ShowMetadata(null);
            UpdateStatus();
        });
    }

    /// <summary>
    /// The type test runs first; only entries that pass it are searched, case-insensitively, in
    /// Url, Payload and AccountName, and any one hit is enough. With index 2 and search "ping", a
    /// WssSent entry whose payload holds "PING" matches, while a WssReceived entry fails on type
    /// alone.
    /// </summary>
    private bool MatchesFilter(PacketLogEntry entry)
    {
        // 1. Type Filter
        bool typeMatch = _typeFilterIndex switch
        {
            1 => entry.Type == PacketType.WssSent || entry.Type == PacketType.WssReceived || entry.Type == PacketType.WssHandshake || entry.Type == PacketType.WssClosed,
            2 => entry.Type == PacketType.WssSent,
            3 => entry.Type == PacketType.WssReceived,
            4 => entry.Type == PacketType.HttpRequest || entry.Type == PacketType.HttpResponse,
            _ => true // 0 = All
        };

        if (!typeMatch) return false;

        // 2. Search Filter
        if (!string.IsNullOrWhiteSpace(_searchFilter))
        {
            // Trimmed so that " ping " finds the same entries as "ping".
            string searchTerm = _searchFilter.Trim();
            return entry.Url.Contains(searchTerm, StringComparison.OrdinalIgnoreCase) ||
                   entry.Payload.Contains(searchTerm, StringComparison.OrdinalIgnoreCase) ||
                   entry.AccountName.Contains(searchTerm, StringComparison.OrdinalIgnoreCase);
        }

        return true;
    }

    /// <summary>
    /// Rebuilds from the service's full collection, so entries earlier dropped from the view by the
    /// display cap come back if the service still holds them.
    /// </summary>
    private void ApplyFilter()
    {
        _displayPackets.Clear();
        var snapshot = PacketMonitorService.Instance.Packets;
        foreach (var p in snapshot)
        {
            if (MatchesFilter(p))
            {
                _displayPackets.Add(p);
            }
        }
        UpdateStatus();
    }

    private void UpdateStatus()
    {
        // Lets callers reach this before the named status element exists without failing.
        if (StatusTextBlock == null) return;

        int total = PacketMonitorService.Instance.Packets.Count;
        int displayed = _displayPackets.Count;

        // {0} is the shown count, {1} the service total and {2} the capture state; 12 shown of 340
        // while capturing gives "Gösterilen: 12 / 340 paket | Yakalama: Aktif" with the default
        // texts.
        StatusTextBlock.Text = string.Format(LocalizationManager.GetString("Packet_StatusFormat", "Gösterilen: {0} / {1} paket | Yakalama: {2}"),
            displayed,
            total,
            PacketMonitorService.Instance.IsCapturing ? LocalizationManager.GetString("Common_Active", "Aktif") : LocalizationManager.GetString("Packet_CapturePaused", "Duraklatıldı"));
    }

    private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Every keystroke rebuilds the whole list from the service.
        _searchFilter = SearchBox.Text;
        ApplyFilter();
    }

    private void FilterComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        _typeFilterIndex = FilterComboBox.SelectedIndex;
        ApplyFilter();
    }

    private void PauseResumeButton_Click(object sender, RoutedEventArgs e)
    {
        // The flag lives on the shared service, so pausing here stops capture for the whole app,
        // not just this view.
        bool isCapturing = !PacketMonitorService.Instance.IsCapturing;
        PacketMonitorService.Instance.IsCapturing = isCapturing;

        PauseResumeText.Text = isCapturing ? LocalizationManager.GetString("Packet_Pause", "Duraklat") : LocalizationManager.GetString("Packet_Resume", "Devam Et");
        PauseResumeIcon.Glyph = isCapturing ? "\uE103" : "\uE102";

        UpdateStatus();
    }

    private void ClearButton_Click(object sender, RoutedEventArgs e)
    {
        // The page does not empty its own list here; that happens in OnCleared when the service
        // raises Cleared.
        PacketMonitorService.Instance.Clear();
    }

    /// <summary>
    /// Any exception from the picker, the serializer or the write is caught and logged, so a failed
    /// export does not escape this async void handler.
    /// </summary>
    private async void ExportButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var picker = new Windows.Storage.Pickers.FileSavePicker
            {
                SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary
            };
            picker.FileTypeChoices.Add(LocalizationManager.GetString("Packet_ExportFileType", "JSON Dosyası"), [".json"]);
            // Local time to the second, so exports made at different seconds get distinct
            // suggested names.
            picker.SuggestedFileName = $"PacketLog_{DateTime.Now:yyyyMMdd_HHmmss}";

            var hwnd = WinRT.Interop.WindowNative.GetWindowHandle(App.m_mainWindow);
            // A desktop WinUI picker has to be tied to an owner window handle before it is shown;
            // the main window is used.
            WinRT.Interop.InitializeWithWindow.Initialize(picker, hwnd);

            var file = await picker.PickSaveFileAsync();
            // A null file means the user cancelled, and nothing is written.
            if (file != null)
            {
                var options = new JsonSerializerOptions { WriteIndented = true };
                // The full service collection is written regardless of the type or search filter.
                string json = JsonSerializer.Serialize(PacketMonitorService.Instance.Packets, options);
                await Windows.Storage.FileIO.WriteTextAsync(file, json);
            }
        }
        catch (Exception ex)
        {
            AppConsole.Error($"Paketler dışa aktarılamadı: {ex.Message}", "ERR ");
        }
    }

    private void PacketListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // The pattern skips a null selection, such as after the list is cleared, leaving the
        // details as they were.
        if (PacketListView.SelectedItem is PacketLogEntry entry)
        {
            DisplayPacketDetails(entry);
        }
    }

    private void DisplayPacketDetails(PacketLogEntry entry)
    {
        // Text payload
        PayloadTextBox.Text = entry.Payload;

        // Hex Dump
        byte[] bytes = Encoding.UTF8.GetBytes(entry.Payload ?? string.Empty);
        // The dump shows the UTF-8 encoding of the payload text, so a character like "ş" appears
        // as the two bytes C5 9F.
        HexDumpTextBox.Text = GenerateHexDump(bytes);
        ShowMetadata(entry);
    }

    /// <summary>Fills the metadata pivot from entry, or "-" throughout when it is null.</summary>
    private void ShowMetadata(PacketLogEntry? entry)
    {
        // Timestamps show milliseconds; a null entry gives "-" after every label.
        MetaIdText.Text = LocalizationManager.GetString("Packet_MetaId", "Paket ID") + ": " + (entry?.Id.ToString() ?? "-");
        MetaTimestampText.Text = LocalizationManager.GetString("Packet_MetaTimestamp", "Zaman Damgası") + ": " + (entry?.Timestamp.ToString("yyyy-MM-dd HH:mm:ss.fff") ?? "-");
        MetaTypeText.Text = LocalizationManager.GetString("Packet_ColType", "Tür") + ": " + (entry?.TypeDisplay ?? "-");
        MetaUrlText.Text = LocalizationManager.GetString("Packet_ColEndpoint", "Uç Nokta / URL") + ": " + (entry?.Url ?? "-");
        MetaSizeText.Text = LocalizationManager.GetString("Packet_ColSize", "Boyut") + ": " + (entry?.SizeDisplay ?? "-");
    }

    /// <summary>
    /// Writes 16 bytes per line: an 8-digit hex offset, two spaces, 16 two-digit hex values each
    /// followed by a space with one extra space after the eighth, then the printable text between
    /// bars. For 20 bytes there are two lines at offsets 00000000 and 00000010.
    /// </summary>
    private static string GenerateHexDump(byte[] bytes)
    {
        if (bytes == null || bytes.Length == 0) return string.Empty;

        var sb = new StringBuilder();
        int length = bytes.Length;

        for (int i = 0; i < length; i += 16)
        {
            // 1. Offset
            sb.AppendFormat("{0:X8}  ", i);

            // 2. Hex bytes
            for (int j = 0; j < 16; j++)
            {
                if (i + j < length)
                {
                    sb.AppendFormat("{0:X2} ", bytes[i + j]);
                }
                else
                {
                    // Missing bytes on the last line take three spaces each, the width of one hex
                    // value, so the text column still lines up.
                    sb.Append("   ");
                }

                // Add spacing in middle
                if (j == 7) sb.Append(" ");
            }

            // 3. ASCII Representation
            sb.Append(" |");
            // Unlike the hex column, this stops at the real bytes, so a short last line gets a
            // shorter text column.
            for (int j = 0; j < 16 && (i + j) < length; j++)
            {
                byte b = bytes[i + j];
                // Only printable ASCII from 32 to 126 is shown as is; control bytes and each byte
                // of a multi-byte UTF-8 character show as a dot.
                char c = (b >= 32 && b <= 126) ? (char)b : '.';
                sb.Append(c);
            }
            sb.AppendLine("|");
        }

        return sb.ToString();
    }
}
