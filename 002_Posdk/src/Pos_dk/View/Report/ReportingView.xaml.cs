/*
 * Sets up the reporting screen, loading its translated texts in the background and limiting its
 * tabs to the user's reporting rights.
 */
using Pos_dk.Enums;
using Pos_dk.Helper;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Controls;

namespace Pos_dk.View.Report;

public partial class ReportingView : UserControl
{
    private GlobalFunctions gf;
    private Dictionary<string, string> messageName;

    public ReportingView()
    {
        InitializeComponent();
        gf = new GlobalFunctions();
        // The async lambda returns at its first await, so messageName may still be null when the
        // constructor finishes.
        Thread thread = new Thread(() =>
        {
            this.Dispatcher.Invoke(new System.Action(async () =>
            {
                messageName = await Helper.Language.GetUserLanguage(this, "Rapportering", "");
            }));
        });
        thread.Start();
        gf.ApplyUserRightsToTabs(tabControl1, SupportedMenus.Reporting);
    }
}
