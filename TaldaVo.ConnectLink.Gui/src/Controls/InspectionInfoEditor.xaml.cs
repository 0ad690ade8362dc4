/*
 * Lets a user edit a job's customer, inspector and location, with the option to undo those edits.
 * When the DataContext becomes a Job, copies of the three objects are saved. Apply keeps the
 * edits. Cancel copies the saved values back into the job. Both buttons then raise a bubbling
 * close-request routed event, so an ancestor element can close the editor.
 */
using System.Windows;
using System.Windows.Controls;
using TaldaVo.ConnectLink.Common.Jobs;

namespace TaldaVo.ConnectLink.Gui.Controls
{
public partial class InspectionInfoEditor
{
private Contact BackupCustomer;
private Contact BackupInspector;
private Address BackupLocation;

public static readonly RoutedEvent InspectionInfoEditor_CloseRequestEvent = EventManager.RegisterRoutedEvent(
"InspectionInfoEditor_CloseRequest",
RoutingStrategy.Bubble,
typeof(RoutedEventHandler),
typeof(InspectionInfoEditor));

public event RoutedEventHandler InspectionInfoEditor_CloseRequest
{
add => AddHandler(InspectionInfoEditor_CloseRequestEvent, value);
remove => RemoveHandler(InspectionInfoEditor_CloseRequestEvent, value);
}

protected RoutedEventArgs RaiseInspectionInfoEditor_CloseRequestEvent() =>
RaiseInspectionInfoEditor_CloseRequestEvent(this);

/// <summary>
/// Raises nothing and returns null when target is null; otherwise raises the event on target and
/// returns the args so the caller can read them after the handlers have run.
/// </summary>
internal static RoutedEventArgs RaiseInspectionInfoEditor_CloseRequestEvent(DependencyObject target)
{
if (target == null) return null;

var newEventArgs = new RoutedEventArgs(InspectionInfoEditor_CloseRequestEvent);
RoutedEventHelper.RaiseEvent(target, newEventArgs);
return newEventArgs;
}

public InspectionInfoEditor() { InitializeComponent(); }

private void UserControl_DataContextChanged(
object sender,
DependencyPropertyChangedEventArgs e)
{
// Each backup is a new object filled by CopyValuesFrom, so later edits to the job's own objects
// leave the backups unchanged; a non-Job DataContext keeps the earlier backups.
if (e.NewValue is Job job)
{
BackupCustomer = new Contact();
BackupCustomer.CopyValuesFrom(job.Customer);
BackupInspector = new Contact();
BackupInspector.CopyValuesFrom(job.Inspector);
BackupLocation = new Address();
BackupLocation.CopyValuesFrom(job.Location);
}
}

private void Button_ApplyClick(object sender, RoutedEventArgs e)
{
        RaiseInspectionInfoEditor_CloseRequestEvent();
    }

private void Button_CancelClick(object sender, RoutedEventArgs e)
{
// Restores values into the job's existing objects rather than replacing those objects.
if (DataContext is Job job)
{
job.Customer.CopyValuesFrom(BackupCustomer);
job.Inspector.CopyValuesFrom(BackupInspector);
job.Location.CopyValuesFrom(BackupLocation);
}
RaiseInspectionInfoEditor_CloseRequestEvent();
}
}
}
