/*
 * Gives views their shared Session, localized text and a way to ask for playback. Text is Arabic
 * when the UI culture's language is Arabic and English otherwise. Playback requests go to whoever
 * handles PlayRequested.
 */
using System.Globalization;
using GalriTo.Core;

namespace GalriTo.ViewModels;

public sealed class ShellViewModel
{
    // English and Arabic, in the order of L10nKey.
    private static readonly (string En, string Ar)[] Texts =
    [
        ("Downloads", "التنزيلات"),
        ("No downloads yet", "لا توجد تنزيلات بعد"),
        ("Watch", "مشاهدة"),
        ("Pause", "إيقاف مؤقت"),
        ("Resume", "استئناف"),
        ("Cancel", "إلغاء"),
        ("Delete", "حذف"),
        ("Downloading", "جارٍ التنزيل"),
        ("Paused", "متوقف مؤقتًا"),
        ("Downloaded", "تم التنزيل"),
        ("Download failed", "فشل التنزيل"),
        ("Queued", "في الانتظار")
    ];

    public ShellViewModel(Session session) => Session = session;

    // The flag asks for the downloaded file instead of the stream.
    public event Action<Channel, bool>? PlayRequested;

    public Session Session { get; }

    /// <summary>
    /// Read once for each instance, so a later culture change doesn't switch the language.
    /// </summary>
    public bool IsArabic { get; } = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ar";

    /// <summary>
    /// The enum value is the row index, for example DownloadPaused is 8 and gives Paused or its
    /// Arabic text.
    /// </summary>
    public string T(L10nKey key) => IsArabic ? Texts[(int)key].Ar : Texts[(int)key].En;

    public void RequestPlay(Channel channel, bool offline) => PlayRequested?.Invoke(channel, offline);
}
