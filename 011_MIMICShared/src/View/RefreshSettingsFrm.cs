/*
 * A Windows Forms dialog for the current workbook's refresh schedule. On load it reads the saved
 * settings from the static WbRefreshList, or builds new defaults if none are found. On OK it
 * builds a fresh RefreshIntervalOrTime from the controls and rejects intervals under 15 minutes.
 * It then publishes the settings through the event aggregator passed to the constructor and
 * closes.
 */
using System;
using System.Windows.Forms;
using Microsoft.Practices.Composite.Events;
using Newtonsoft.Json;

namespace MIMICShared.View
{
    public partial class RefreshSettingsFrm : Form
    {
        private IEventAggregator _eventAggregator;

        public RefreshSettingsFrm(IEventAggregator aggregator)
        {
            _eventAggregator = aggregator;
            InitializeComponent();
        }

        void BtnOkClick(object sender, EventArgs e)
        {
            RefreshIntervalOrTime refreshInfo = new RefreshIntervalOrTime(Helper.CurrentWbName);
            refreshInfo.RefreshWhenOpen = cbRefreshWhenOpen.Checked;
            refreshInfo.RefreshAtCertainTime = cbRefreshAtTime.Checked;
            refreshInfo.RefreshTime = dtpRefreshTime.Value;
            refreshInfo.RefreshAtInterval = cbAtInterval.Checked;
            refreshInfo.StartTime = dtpStartTime.Value;
            refreshInfo.EndTime = dtpEndTime.Value;
            refreshInfo.IntervalInt = (int)refreshInterval.Value;
            // SelectedValue comes from the IntervalUnits list bound as the combo box's data source
            // at load.
            refreshInfo.IntervalUnit = (string)refreshIntervalUnit.SelectedValue;

            // An additional check to ensure no less than 15 minutes refresh.
            if (refreshInfo.IntervalUnit == "Minutes" && refreshInfo.IntervalInt < 15)
            {
                MessageBox.Show("Refresh interval must be no less than 15 minutes.", "Invalid Refresh Interval",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Returning here skips both Publish and Close, so the dialog stays open with the
                // entries intact. For example, 10 Minutes is stopped, but 10 Hours passes because
                // only the Minutes unit is checked.
                return;
            }
            // Subscribers to ScheduleRefresh receive the settings; this form does not write them
            // to WbRefreshList itself.
            _eventAggregator.GetEvent<ScheduleRefresh>().Publish(refreshInfo);
            Close();
        }

        void BtnCancelClick(object sender, EventArgs e)
        {
            Close();
        }

        void RefreshSettingsFrmLoad(object sender, EventArgs e)
        {
            RefreshIntervalOrTime refreshInterval = null;
            try
            {
                // TryGetValue leaves the variable null when the workbook has no entry. A thrown
                // exception is logged and handled the same way.
                RefreshIntervalOrTime.WbRefreshList.TryGetValue(Helper.CurrentWbName, out refreshInterval);
            }
            catch (Exception ex)
            {
                refreshInterval = null;
                Helper.LogError(string.Format("Failed to get refresh option {0}", ex.Message));
            }

            if (refreshInterval == null)
            {
                // Falls back to new defaults, so the controls below always have values to show.
                refreshInterval = new RefreshIntervalOrTime(Helper.CurrentWbName);
            }
            Helper.LogInfo("form_load: refresh upon open:" + refreshInterval.RefreshWhenOpen);
            Helper.LogInfo("form_load: refresh at certain time:" + refreshInterval.RefreshAtCertainTime);
            Helper.LogInfo("form_load: refresh at certain time:" + refreshInterval.RefreshTime.DateTime);
            Helper.LogInfo("form_load: refresh at certain interval:" + refreshInterval.RefreshAtInterval);
            Helper.LogInfo("form_load: refresh at certain interval - starttime:" + refreshInterval.StartTime.DateTime);
            Helper.LogInfo("form_load: refresh at certain interval - endtime:" + refreshInterval.EndTime.DateTime);
            Helper.LogInfo("form_load: refresh at certain interval int:" + refreshInterval.IntervalInt);
            Helper.LogInfo("form_load: refresh at certain interval unit:" + refreshInterval.IntervalUnit);

            cbRefreshWhenOpen.Checked = refreshInterval.RefreshWhenOpen;
            cbRefreshAtTime.Checked = refreshInterval.RefreshAtCertainTime;
            dtpRefreshTime.Value = refreshInterval.RefreshTime.DateTime;
            cbAtInterval.Checked = refreshInterval.RefreshAtInterval;
            // "this." is needed because the local variable shadows the NumericUpDown field. The
            // designer sets no Minimum or Maximum, so a saved value outside 0–100 makes this
            // assignment throw.
            this.refreshInterval.Value = refreshInterval.IntervalInt;
            // The data source is bound before SelectedIndex is set, so the index refers to the
            // bound list; FindIntervalIdx supplies it.
            refreshIntervalUnit.DataSource = RefreshIntervalOrTime.IntervalUnits;
            refreshIntervalUnit.SelectedIndex = refreshInterval.FindIntervalIdx();
            dtpStartTime.Value = refreshInterval.StartTime.DateTime;
            dtpEndTime.Value = refreshInterval.EndTime.DateTime;
        }
    }
}
