/*
 * Turns a platform quality-check result into fixed display values: the text fields, plus a badge
 * label and colour chosen from the status. Any status other than Pass or Warning is shown as a red
 * "FAIL".
 */
using StudioMaster.Core.QualityControl;
using Avalonia.Media;

namespace StudioMaster.App.ViewModels;

public sealed class QcCheckViewModel {
    public QcCheckViewModel(QcCheckItem item) {
        Platform = item.Platform;
        Summary = item.Summary;
        Detail = item.Detail;
        BadgeText = item.Status switch {
            QcStatus.Pass => "OK",
            QcStatus.Warning => "WARN",
            _ => "FAIL"
        };
        // A new brush is made for each check, in the same colour as the status.
        BadgeBrush = new SolidColorBrush(item.Status switch {
            QcStatus.Pass => Color.Parse("#10B981"),
            QcStatus.Warning => Color.Parse("#F59E0B"),
            _ => Color.Parse("#F43F5E")
        });
    }

    public string Platform { get; }
    public string Summary { get; }
    public string Detail { get; }
    public string BadgeText { get; }
    public IBrush BadgeBrush { get; }
}
