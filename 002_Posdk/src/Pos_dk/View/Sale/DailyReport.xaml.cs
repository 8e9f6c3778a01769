/*
 * Hosts the daily report as two tabs, one for this PC and one for all PCs, and uses the current
 * user's rights for the DailyReport menu to decide which tabs show and which one is selected.
 */
using Pos_dk.Enums;
using Pos_dk.Helper;
using Pos_dk.Models;
using System.Linq;
using System.Windows.Controls;

namespace Pos_dk.View.Sale
{
    /// <summary>
    /// Interaction logic for DailyReport.xaml
    /// </summary>
    public partial class DailyReport : UserControl
    {
        GlobalFunctions gf;
        public DailyReport()
        {
            InitializeComponent();
            gf = new GlobalFunctions();

            gf.ApplyUserRightsToTabs(tabControl, SupportedMenus.DailyReport);
        }

        private void SelectTab()
        {
            var selectedTab = thisPcDailyReport;

            // The Tab2 right gives access to the all-PCs tab; without it, that tab is hidden.
            if (GlobalInfo.UserRights.FirstOrDefault(x => x.MenuName == SupportedMenus.DailyReport.ToString()).Tab2)
            {
                selectedTab = AllPcsDailyReport;
            }
            else
            {
                AllPcsDailyReport.Visibility = System.Windows.Visibility.Hidden;
            }

            // Tab1 is checked second so that it wins when both rights are granted, selecting the
            // this-PC tab. With neither right, both tabs are hidden and the this-PC tab stays
            // selected.
            if (GlobalInfo.UserRights.FirstOrDefault(x => x.MenuName == SupportedMenus.DailyReport.ToString()).Tab1)
            {
                selectedTab = thisPcDailyReport;
            }
            else
            {
                thisPcDailyReport.Visibility = System.Windows.Visibility.Hidden;
            }

            tabControl.SelectedValue = selectedTab;
        }
    }
}
