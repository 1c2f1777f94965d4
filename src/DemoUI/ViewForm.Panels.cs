/*
 * Reads snapshot lists for the current disk from the API and shows them on the restore panel. It
 * also converts schedules between DS_SCHEDULE values and the day combo plus time picker, sets
 * which controls are enabled, loads localized texts and switches between the status, schedule and
 * restore panels. getSnapshotsInfo fills a DS_SNAPSHOTLIST whose unmanaged entries are copied out
 * one at a time with Marshal.PtrToStructure; updateRestoreView keeps the newest list in
 * m_snapshotList until the next refresh frees it. updateScheduleTime and resetSchedule both rely
 * on the dayCombo item order built by updateUIText. Times are compared as mktime results built
 * from GetLocalTime.
 */
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using DemoUI.DsApiStructure;

namespace DemoUI
{
    /// <summary>
    /// Summary description for ViewForm.
    /// </summary>
    public partial class ViewForm : System.Windows.Forms.Form
    {
        #region ProtectPage View API

        /// <summary>
        /// Sets latestSnapShot to the entry with the largest snapshotTime for the current disk,
        /// then releases the list. On an API error it returns early and latestSnapShot keeps
        /// whatever it held before.
        /// </summary>
        private void getLatestSnapshot()
        {
            // When checkService returns true, the buttons are disabled and statusTimer is stopped
            // before any API call, which ends the periodic refresh.
            if (checkService())
            {
                switchButtonEnable(false);
                statusTimer.Stop();
                return;
            }
            IntPtr listTraver = IntPtr.Zero;
            DS_SNAPSHOTLIST snapShotList = new DS_SNAPSHOTLIST();
            int ret = GlobalCaller.g_apiCaller.getSnapshotsInfo(DS_ENUM_SNAPSHOTSFILER.DS_SFILTER_DISK,
                m_currentConfig.diskKey, ref snapShotList);

            if (ret != 0)
            {
                string errMessage = "";
                GlobalCaller.g_apiCaller.formatErrMsg(ret, ref errMessage);
                return;
            }

            listTraver = snapShotList.list;

            // The array length comes from nCount. With zero entries the loop does not run and
            // latestSnapShot is left unchanged.
            DS_SNAPSHOT[] snapShots = new DS_SNAPSHOT[snapShotList.nCount];

            int latestTime = 0;

            for (int i = 0; i < snapShotList.nCount; i++)
            {
                snapShots[i] = (DS_SNAPSHOT)Marshal.PtrToStructure(listTraver, typeof(DS_SNAPSHOT));

                int snapShotTime = snapShots[i].snapshotKey.snapshotTime;

                // The comparison is >=, so among entries with equal times the later one in the
                // list wins. Because latestTime starts at 0, any non-negative time qualifies.
                if (snapShotTime >= latestTime)
                {
                    latestTime = snapShotTime;
                    latestSnapShot = snapShots[i];
                }

                // The entries are contiguous, so entry i starts at list + i *
                // Marshal.SizeOf(DS_SNAPSHOT). ToInt64 keeps the address arithmetic full width on
                // 64-bit processes.
                listTraver = new IntPtr(listTraver.ToInt64() + Marshal.SizeOf(snapShots[i]));
            }

            // Only the managed copies made by PtrToStructure are kept past this point.
            freeSnapshotList(snapShotList);
        }

        #endregion
        #region Design UI button switch
        /// <summary>
        /// Same state as switchButtonOffline, except that applyButton stays enabled.
        /// </summary>
        private void switchButtonMirrorOffline()
        {
            backUpNowMenu.Enabled = false;
            backupNowButton.Enabled = false;
            stopButton.Enabled = false;
            stopCurrentActivityMenu.Enabled = false;
            protectedButton.Enabled = true;
            protectDiskMenu.Enabled = true;
            restoreButton.Enabled = true;
            statusButton.Enabled = true;
            scheduleButton.Enabled = true;
            statusMenuItem.Enabled = true;
            scheduleMenuItem.Enabled = true;
            restoreMenuItem.Enabled = true;
            applyButton.Enabled = true;
            viewBackupButton.Enabled = false;
            closeViewButton.Enabled = false;
            restoreDiskButton.Enabled = false;
            repairConnectionMenu.Enabled = true;
            recoveryPasswordButton.Enabled = false;
        }

        /// <summary>
        /// Unlike the other offline switches, this one leaves viewBackupButton, closeViewButton,
        /// repairConnectionMenu and recoveryPasswordButton in their current state.
        /// </summary>
        private void switchButtonPrimaryOffline()
        {
            backupNowButton.Enabled = false;
            backUpNowMenu.Enabled = false;
            stopButton.Enabled = false;
            stopCurrentActivityMenu.Enabled = false;
            protectedButton.Enabled = true;
            protectDiskMenu.Enabled = true;
            restoreButton.Enabled = true;
            statusButton.Enabled = true;
            scheduleButton.Enabled = true;
            statusMenuItem.Enabled = true;
            scheduleMenuItem.Enabled = true;
            restoreMenuItem.Enabled = true;
            applyButton.Enabled = false;
            restoreDiskButton.Enabled = false;
        }

        /// <summary>
        /// Sets the window title to the product name and every menu, button, label and column
        /// caption from g_language keys. Calling it again after a language change replaces all
        /// captions in place.
        /// </summary>
        private void updateUIText()
        {
            this.Text = GlobalCaller.g_config.ProductName;

            aboutMenuItem.Text = aboutMenuItem.Text + GlobalCaller.g_config.ProductName;

            LanguageMenuItem.Text = GlobalCaller.g_language.getValue("LanguagesText");
            menuItem10.Text = GlobalCaller.g_language.getValue("AgentText");
            addLicenseMenuItem.Text = GlobalCaller.g_language.getValue("AddLicenseMenu");
            // The AboutBoxLabel text is used as a format string, and the product name fills its
            // {0} placeholder.
            aboutMenuItem.Text = string.Format(GlobalCaller.g_language.getValue("AboutBoxLabel"), GlobalCaller.g_config.ProductName);
            menuItem13.Text = GlobalCaller.g_language.getValue("HelpMainMenu");
            restoreMenuItem.Text = GlobalCaller.g_language.getValue("RestoreButton");
            scheduleMenuItem.Text = GlobalCaller.g_language.getValue("ScheduleButton");
            statusMenuItem.Text = GlobalCaller.g_language.getValue("StatusButton");
            menuItem9.Text = GlobalCaller.g_language.getValue("ViewMenu");
            exitMenuItem.Text = GlobalCaller.g_language.getValue("ExitButtonText");
            activationMenuItem.Text = GlobalCaller.g_language.getValue("OfflineMenu");
            menuItem4.Text = GlobalCaller.g_language.getValue("LicenseMenu");
            repairConnectionMenu.Text = GlobalCaller.g_language.getValue("ReconnectionMenu");
            remoteBootMenu.Text = GlobalCaller.g_language.getValue("PXEDlgTitle");
            takeXrayMenu.Text = GlobalCaller.g_language.getValue("XrayMenu");
            stopCurrentActivityMenu.Text = GlobalCaller.g_language.getValue("StopMenu");
            backUpNowMenu.Text = GlobalCaller.g_language.getValue("BackupMenu");
            stopAllBackupsMenu.Text = GlobalCaller.g_language.getValue("StopAllMenu");
            protectDiskMenu.Text = GlobalCaller.g_language.getValue("ProtectionMenu");
            menuItem1.Text = GlobalCaller.g_language.getValue("ActionMenu");

            restoreButton.Text = GlobalCaller.g_language.getValue("RestoreButton");
            scheduleButton.Text = GlobalCaller.g_language.getValue("ScheduleButton");
            protectDiskLabel.Text = GlobalCaller.g_language.getValue("ProtectionLabel");
            protectedButton.Text = GlobalCaller.g_language.getValue("ProtectionMenu");
            statusPanel.Text = GlobalCaller.g_language.getValue("StatusButton");
            label13.Text = GlobalCaller.g_language.getValue("ViewLabel13");
            label1.Text = GlobalCaller.g_language.getValue("ViewLabel1");
            stopButton.Text = GlobalCaller.g_language.getValue("StopMenu");
            backupNowButton.Text = GlobalCaller.g_language.getValue("BackupMenu");
            label7.Text = GlobalCaller.g_language.getValue("ViewLabel7");
            label6.Text = GlobalCaller.g_language.getValue("ViewLabel6");
            label5.Text = GlobalCaller.g_language.getValue("ViewLabel5");
            label4.Text = GlobalCaller.g_language.getValue("ViewLabel4");
            label3.Text = GlobalCaller.g_language.getValue("ViewLabel3");
            label2.Text = GlobalCaller.g_language.getValue("ServerLocation");
            restorePanel.Text = GlobalCaller.g_language.getValue("RestoreButton");
            recoveryPasswordButton.Text = GlobalCaller.g_language.getValue("ReCDButton");
            restoreDiskButton.Text = GlobalCaller.g_language.getValue("RestoreInfoTitle");
            viewBackupButton.Text = GlobalCaller.g_language.getValue("ViewBackUPTitle");
            backupDateColumn.Text = GlobalCaller.g_language.getValue("BackupListColumn1");
            viewColumn.Text = GlobalCaller.g_language.getValue("BackupListColumn2");
            // label12 and label2 share the ServerLocation key; label10 and label11 reuse
            // ViewLabel7 and ViewLabel6.
            label12.Text = GlobalCaller.g_language.getValue("ServerLocation");
            schedulePanel.Text = GlobalCaller.g_language.getValue("ScheduleButton");
            groupBox.Text = GlobalCaller.g_language.getValue("ProtectDlgGroupBox1");
            label9.Text = GlobalCaller.g_language.getValue("ProtectDlgLabel15");
            label8.Text = GlobalCaller.g_language.getValue("ProtectDlgLabel13");
            applyButton.Text = GlobalCaller.g_language.getValue("ApplyButton");
            label10.Text = GlobalCaller.g_language.getValue("ViewLabel7");
            label11.Text = GlobalCaller.g_language.getValue("ViewLabel6");
            statusButton.Text = GlobalCaller.g_language.getValue("StatusButton");
            helpMenu.Text = GlobalCaller.g_language.getValue("HelpMenu");
            closeViewButton.Text = GlobalCaller.g_language.getValue("SelectCloseBackupTitle");

            // The day list is rebuilt so that it holds only the entries in the new language. The
            // order sets the indices that resetSchedule and updateScheduleTime rely on: 0 Daily, 1
            // to 7 Monday to Sunday, 8 NoSchedule.
            if (dayCombo.Items.Count > 0)
            {
                dayCombo.Items.Clear();
            }

            this.dayCombo.Items.AddRange(new object[] {
                                                          GlobalCaller.g_language.getValue("Daily"),
                                                          GlobalCaller.g_language.getValue("Monday"),
                                                          GlobalCaller.g_language.getValue("Tuesday"),
                                                          GlobalCaller.g_language.getValue("Wednesday"),
                                                          GlobalCaller.g_language.getValue("Thursday"),
                                                          GlobalCaller.g_language.getValue("Friday"),
                                                          GlobalCaller.g_language.getValue("Saturday"),
                                                          GlobalCaller.g_language.getValue("Sunday"),
                                                          GlobalCaller.g_language.getValue("NoSchedule")});
        }

        /// <summary>
        /// Backup and stop actions and the restore page buttons are disabled, while panel
        /// navigation, protection and repair connection stay available.
        /// </summary>
        private void switchButtonOffline()
        {
            backupNowButton.Enabled = false;


            backUpNowMenu.Enabled = false;

            stopButton.Enabled = false;
            stopCurrentActivityMenu.Enabled = false;
            protectedButton.Enabled = true;
            protectDiskMenu.Enabled = true;
            restoreButton.Enabled = true;
            statusButton.Enabled = true;
            scheduleButton.Enabled = true;
            statusMenuItem.Enabled = true;
            scheduleMenuItem.Enabled = true;
            restoreMenuItem.Enabled = true;
            applyButton.Enabled = false;
            viewBackupButton.Enabled = false;
            closeViewButton.Enabled = false;
            restoreDiskButton.Enabled = false;
            repairConnectionMenu.Enabled = true;
            recoveryPasswordButton.Enabled = false;
        }

        #endregion

        #region schedule View API
        /// <summary>
        /// The schedule controls are refreshed from m_currentConfig.schedule.
        /// </summary>
        private void updateScheduleView(DS_MIRRORSTAT mirrorState)
        {


            updateScheduleTime(m_currentConfig.schedule);

        }

        #endregion

        #region restore View API
        /// <summary>
        /// Reloads backupsList from a fresh snapshot list for the current disk. The list is cleared
        /// without an API call when the mirror is reported as not found.
        /// </summary>
        private void updateRestoreView()
        {
            int ret;



            if (checkService())
            {
                switchButtonEnable(false);
                statusTimer.Stop();
                return;
            }

            // Both not-found errors mean there is no mirror to list backups from.
            if (m_currentState.err == DS_ENUM_MIRRORERR.DS_MERR_MIR_NOTFOUND || m_currentState.err == DS_ENUM_MIRRORERR.DS_MERR_PRI_MIR_NOTFOUND)
            {
                backupsList.Items.Clear();
                return;
            }

            DS_SNAPSHOTLIST snapShotList = new DS_SNAPSHOTLIST();

            ret = GlobalCaller.g_apiCaller.getSnapshotsInfo(DS_ENUM_SNAPSHOTSFILER.DS_SFILTER_DISK,
                m_currentConfig.diskKey, ref snapShotList);


            // On failure the list is cleared and the previous m_snapshotList stays in place, to be
            // freed when a later list replaces it.
            if (ret != 0)
            {
                backupsList.Items.Clear();
                return;
            }
            // This refreshes the list view, currentSnapShots, latestSnapShot and
            // m_selectedSnapShot from the new list.
            updateSnapShotList(snapShotList);

            // m_snapshotList owns the unmanaged memory of the previously shown list. It is freed
            // here only when it holds entries and is then replaced, so exactly one list is kept
            // alive between refreshes.
            if (m_snapshotList.nCount > 0)
            {


                freeSnapshotList(m_snapshotList);
            }
            m_snapshotList = snapShotList;
        }

        /// <summary>
        /// Enables or disables the four restore actions together and always empties backupsList,
        /// whichever value is passed.
        /// </summary>
        private void switchRestorePageButton(bool isEnable)
        {
            viewBackupButton.Enabled = isEnable;
            closeViewButton.Enabled = isEnable;
            restoreDiskButton.Enabled = isEnable;
            recoveryPasswordButton.Enabled = isEnable;
            backupsList.Items.Clear();
        }

        /// <summary>
        /// Formats a snapshot time as month/day/year followed by the hour and minute, in 12- or
        /// 24-hour form depending on isUSTimeFormat. For example, 13:05 becomes "1:05" plus the PM
        /// text, and 09:07 becomes "09:07".
        /// </summary>
        private string getSnapshotTimeString(int snapShotTime)
        {
            IntPtr dateTime;
            // localtime converts the time in seconds to a broken-down TM, which is copied into a
            // managed struct at once.
            dateTime = DsApiWrapper.localtime(ref snapShotTime);

            TM t = (TM)Marshal.PtrToStructure(dateTime, typeof(TM));

            // TM stores the year as an offset from 1900 and the month as 0 to 11, so both are
            // shifted here. The date parts are not zero-padded, for example "3/7/2024".
            int year = t.tm_year + 1900;
            int month = t.tm_mon + 1;
            int day = t.tm_mday;
            int hour = t.tm_hour;
            int min = t.tm_min;
            string isAMorPM = GlobalCaller.g_language.getValue("AM");

            string timeString = "";
            timeString += month;
            timeString += "/";
            timeString += day;
            timeString += "/";
            timeString += year;

            timeString += " ";

            if (isUSTimeFormat)
            {
                // 12-hour conversion: hours 13 to 23 drop by 12 and switch to PM, hour 12 stays 12
                // with PM, and hour 0 becomes 12 with the AM text.
                if (t.tm_hour >= 12)
                {
                    if (t.tm_hour > 12)
                    {
                        hour -= 12;
                    }
                    isAMorPM = GlobalCaller.g_language.getValue("PM");
                }
                if (t.tm_hour == 0)
                {
                    hour = 12;
                }
                timeString += hour;
                timeString += ":";
                if (min < 10)
                {
                    // Adding the int 0 to a string appends the character "0", which pads
                    // single-digit minutes, for example "12:05".
                    timeString += 0;
                }
                timeString += min;
                // The AM or PM text is appended directly after the minutes, with no separator
                // added here.
                timeString += isAMorPM;
            }
            else
            {
                // 24-hour form pads both hour and minute to two digits.
                if (hour < 10)
                {
                    timeString += 0;
                }
                timeString += hour;
                timeString += ":";
                if (min < 10)
                {
                    timeString += 0;
                }
                timeString += min;
            }

            return timeString;

        }

        /// <summary>
        /// Rebuilds backupsList with one row per snapshot: the formatted time and a Yes or No
        /// column that depends on whether timeview is non-null. Each row's Tag holds its own
        /// DS_SNAPSHOT copy.
        /// </summary>
        private void updateSnapShotList(DS_SNAPSHOTLIST snapShotList)
        {
            currentSnapShots = new DS_SNAPSHOT[snapShotList.nCount];
            backupsList.Items.Clear();
            IntPtr listTraver = snapShotList.list;

            DS_SNAPSHOT[] snapShots = new DS_SNAPSHOT[snapShotList.nCount];

            int latestTime = 0;

            for (int i = 0; i < snapShotList.nCount; i++)
            {
                snapShots[i] = (DS_SNAPSHOT)Marshal.PtrToStructure(listTraver, typeof(DS_SNAPSHOT));

                ListViewItem listViewItem;
                string[] itemStrings = new string[2];

                int snapShotTime = snapShots[i].snapshotKey.snapshotTime;


                itemStrings[0] = getSnapshotTimeString(snapShotTime);

                if (snapShots[i].timeview == IntPtr.Zero)
                {
                    itemStrings[1] = GlobalCaller.g_language.getValue("NoText");
                }
                else
                {
                    itemStrings[1] = GlobalCaller.g_language.getValue("YesText");
                }




                listViewItem = new ListViewItem(itemStrings);

                listViewItem.Tag = snapShots[i];

                backupsList.Items.Add(listViewItem);

                // The selection is matched again by snapshotTime, so m_selectedSnapShot refers to
                // the copy from the new list. A default (reset) selection has time 0 and matches
                // only a snapshot at time 0.
                if (m_selectedSnapShot.snapshotKey.snapshotTime == snapShotTime)
                {
                    m_selectedSnapShot = snapShots[i];
                }

                // The latest entry is tracked with the same >= rule as getLatestSnapshot.
                if (snapShotTime >= latestTime)
                {
                    latestTime = snapShotTime;
                    latestSnapShot = snapShots[i];
                }

                listTraver = new IntPtr(listTraver.ToInt64() + Marshal.SizeOf(snapShots[i]));
            }

            // This replaces the array allocated at the start of the method with the filled one.
            currentSnapShots = snapShots;
        }

        #endregion

        #region Functional method

        /// <summary>
        /// Shows a schedule in the controls. dateTime starts at today's midnight and is moved
        /// forward by the schedule's hour and minute, so only the picker's time of day matters.
        /// </summary>
        private void updateScheduleTime(DS_SCHEDULE schedule)
        {
            DateTime dateTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
                0, 0, 0, 0, System.Globalization.CultureInfo.CurrentCulture.Calendar);
            int index;
            if (schedule.type == DS_ENUM_SCHEDULETYPE.DS_SCHEDULE_EXACT_DAYS)
            {
                // periodDays == Int32.MaxValue marks "no schedule", the value resetSchedule writes
                // for index 8. The picker is disabled in that case.
                if (schedule.periodDays == Int32.MaxValue)
                {
                    // FindString searches the localized item texts. Since updateUIText built the
                    // list from the same keys, this finds index 8 (or 0 for Daily). If nothing
                    // matches it returns -1, which clears the selection.
                    index = dayCombo.FindString(GlobalCaller.g_language.getValue("NoSchedule"));
                    dayCombo.SelectedIndex = index;

                    if (isUSTimeFormat)
                    {
                        // "hh:mm tt" shows 12-hour time with an AM/PM designator; "HH:mm" shows
                        // 24-hour time.
                        timePicker.CustomFormat = "hh:mm tt";
                    }
                    else
                    {
                        timePicker.CustomFormat = "HH:mm";
                    }
                    timePicker.Enabled = false;
                    return;
                }

                // Any other EXACT_DAYS schedule is shown as Daily, at periodHours:periodMinutes.
                timePicker.Enabled = true;

                index = dayCombo.FindString(GlobalCaller.g_language.getValue("Daily"));
                dayCombo.SelectedIndex = index;

                dateTime = dateTime.AddHours(schedule.periodHours);
                dateTime = dateTime.AddMinutes(schedule.periodMinutes);

                if (isUSTimeFormat)
                {
                    timePicker.CustomFormat = "hh:mm tt";
                }
                else
                {
                    timePicker.CustomFormat = "HH:mm";
                }
                timePicker.Value = dateTime;
            }
            else
            {
                timePicker.Enabled = true;

                // For a weekly schedule, both the time of day and the weekday come from actionTime
                // converted to local time.
                IntPtr p = DsApiWrapper.localtime(ref schedule.actionTime);

                TM t = (TM)Marshal.PtrToStructure(p, typeof(TM));

                dateTime = dateTime.AddHours(t.tm_hour);
                dateTime = dateTime.AddMinutes(t.tm_min);

                if (isUSTimeFormat)
                {
                    timePicker.CustomFormat = "hh:mm tt";
                }
                else
                {
                    timePicker.CustomFormat = "HH:mm";
                }

                timePicker.Value = dateTime;

                // tm_wday counts from Sunday = 0, but the combo puts Sunday at index 7 after
                // Monday to Saturday at 1 to 6. Sunday is therefore moved to 7; for example, a
                // Wednesday actionTime gives tm_wday 3 and selects "Wednesday".
                if (t.tm_wday == 0)
                {
                    t.tm_wday = t.tm_wday + 7;
                }

                dayCombo.SelectedIndex = t.tm_wday;
            }
        }

        /// <summary>
        /// Writes the schedule chosen in dayCombo and timePicker into mirrorConfig, and may lower
        /// initSyncTime so the first sync is no later than the first scheduled slot. currSyncTime
        /// is today at the picker's time and currTime is now, both as mktime values.
        /// </summary>
        private void resetSchedule(ref DS_MIRRORCONFIG mirrorConfig)
        {
            int currTime = getCurrentTime();
            int currSyncTime = dsGetFirstDailySyncTime(timePicker.Value.Hour, timePicker.Value.Minute);

            if (dayCombo.SelectedIndex == 0)
            {
                mirrorConfig.schedule.type = DS_ENUM_SCHEDULETYPE.DS_SCHEDULE_EXACT_DAYS;
                mirrorConfig.schedule.periodDays = 1;
                mirrorConfig.schedule.periodHours = timePicker.Value.Hour;
                mirrorConfig.schedule.periodMinutes = timePicker.Value.Minute;
                // actionTime holds seconds since midnight for a daily schedule, for example 14:30
                // gives (14 * 60 + 30) * 60 = 52200.
                mirrorConfig.schedule.actionTime = (timePicker.Value.Hour * 60 + timePicker.Value.Minute) * 60;

                // If today's slot has already passed, the first run moves to tomorrow. For
                // example, with the picker at 14:30 at 15:00, today's 14:30 is earlier than now,
                // so 86400 seconds are added.
                if (currSyncTime < currTime)
                {
                    currSyncTime += 86400;
                }
                if (mirrorConfig.initSyncTime > currSyncTime)
                {
                    mirrorConfig.initSyncTime = currSyncTime;
                }
            }
            else if (dayCombo.SelectedIndex == 8)
            {
                // Int32.MaxValue in periodDays, actionTime and initSyncTime marks "no schedule";
                // updateScheduleTime checks periodDays for it.
                mirrorConfig.schedule.type = DS_ENUM_SCHEDULETYPE.DS_SCHEDULE_EXACT_DAYS;
                mirrorConfig.schedule.periodDays = Int32.MaxValue;
                mirrorConfig.schedule.periodHours = 0;
                mirrorConfig.schedule.periodMinutes = 0;
                mirrorConfig.schedule.actionTime = Int32.MaxValue;
                mirrorConfig.initSyncTime = Int32.MaxValue;
            }
            else
            {
                // Indices 1 to 7 select a weekly schedule: a period of 1440 * 7 = 10080 minutes,
                // one week, starting at actionTime.
                mirrorConfig.schedule.type = DS_ENUM_SCHEDULETYPE.DS_SCHEDULE_PERIOD;
                mirrorConfig.schedule.periodDays = 0;
                mirrorConfig.schedule.periodHours = 0;
                mirrorConfig.schedule.periodMinutes = 1440 * 7;

                // days is how far ahead the chosen weekday is, from 1 to 7. It is 7 when the
                // chosen day is today.
                int days = calculateDays(dayCombo.SelectedIndex);


                if (currSyncTime >= currTime)
                {

                    // When the chosen day is today and its slot is still ahead, the first run is
                    // today. For example, on a Wednesday before the slot, choosing Wednesday gives
                    // days 7, which becomes 0.
                    if (days == 7)
                    {
                        days = 0;
                    }
                    mirrorConfig.schedule.actionTime = currSyncTime + days * 24 * 3600;
                }
                else
                {
                    if (days == 0)
                    {
                        days = 7;
                    }
                    // Otherwise the first run is days ahead. For example, on a Wednesday, choosing
                    // Friday gives currSyncTime + 2 * 86400.
                    mirrorConfig.schedule.actionTime = currSyncTime + days * 24 * 3600;
                }
                if (mirrorConfig.initSyncTime > mirrorConfig.schedule.actionTime)
                {
                    mirrorConfig.initSyncTime = mirrorConfig.schedule.actionTime;
                }

            }
        }

        /// <summary>
        /// Returns the next sync time after now as a mktime value. For EXACT_DAYS it is today's or
        /// tomorrow's slot at periodHours:periodMinutes; for weekly schedules it steps from
        /// actionTime in whole periods.
        /// </summary>
        private int getNextSyncTime(ref DS_SCHEDULE schedule, int initTime)
        {
            int nextSyncTime = 0;
            int currSyncTime = dsGetFirstDailySyncTime(schedule.periodHours, schedule.periodMinutes);
            SYSTEMTIME systemTime = new SYSTEMTIME();
            int currTime = getCurrentTime();
            DsApiWrapper.GetLocalTime(ref systemTime);

            if (schedule.type == DS_ENUM_SCHEDULETYPE.DS_SCHEDULE_EXACT_DAYS)
            {
                // A slot exactly equal to now counts as passed, so the result moves to tomorrow.
                if (currTime < currSyncTime)
                {
                    nextSyncTime = currSyncTime;
                }
                else
                {
                    nextSyncTime = currSyncTime + 86400;
                }
            }
            else
            {
                // Before initTime, the first weekly slot is actionTime itself.
                if (currTime < initTime)
                {
                    nextSyncTime = schedule.actionTime;
                }
                else
                {
                    //need re-calculate
                    int howManytime = 0;
                    // howManytime counts whole periods elapsed since actionTime, using truncating
                    // integer division. The zero check avoids dividing by zero, and in that case
                    // the result is actionTime.
                    if (schedule.periodMinutes != 0)
                    {
                        howManytime = (currTime - schedule.actionTime) / (schedule.periodMinutes * 60);
                    }

                    // Adding one period moves the result past now. For example, with a one-week
                    // period of 604800 seconds and now = actionTime + 1000000, howManytime = 1 + 1
                    // = 2, giving actionTime + 1209600. If now is still before actionTime, the
                    // count stays 0 and actionTime is returned.
                    if (schedule.actionTime < currTime)
                    {
                        howManytime++;
                    }

                    nextSyncTime = schedule.actionTime + howManytime * schedule.periodMinutes * 60;
                }
            }

            return nextSyncTime;
        }


        /// <summary>
        /// Maps a combo index (1 to 7, Monday to Sunday) to the number of days until that weekday,
        /// from 1 to 7, using SYSTEMTIME's Sunday = 0 numbering. For example, Friday (5) on a
        /// Wednesday (3) gives 2, Monday (1) on a Sunday (0) gives 1, and the same day gives 0 + 7
        /// = 7.
        /// </summary>
        private int calculateDays(int dayOfWeek)
        {
            SYSTEMTIME systemTime = new SYSTEMTIME();
            DsApiWrapper.GetLocalTime(ref systemTime);
            int days = dayOfWeek - systemTime.wDayOfWeek;

            if (days <= 0)
            {
                days += 7;
            }
            return days;
        }

        /// <summary>
        /// Returns today's date at hours:minute:00 local time as a mktime value, so it can be
        /// compared directly with getCurrentTime.
        /// </summary>
        private int dsGetFirstDailySyncTime(int hours, int minute)
        {
            TM t = new TM();
            int ret = 0;
            SYSTEMTIME systemTime = new SYSTEMTIME();

            DsApiWrapper.GetLocalTime(ref systemTime);

            t.tm_year = systemTime.wYear - 1900;
            t.tm_mon = systemTime.wMonth - 1;
            t.tm_mday = systemTime.wDay;
            // mktime ignores tm_wday and recomputes it, so this field does not affect the result.
            t.tm_wday = systemTime.wDayOfWeek;
            t.tm_hour = hours;
            t.tm_min = minute;
            t.tm_sec = 0;
            // tm_isdst = -1 lets mktime decide whether daylight saving time applies on that date.
            t.tm_isdst = -1;

            // mktime returns -1 if the time cannot be represented.
            ret = DsApiWrapper.mktime(ref t);

            return ret;
        }

        /// <summary>
        /// Returns the current local time, seconds included, as a mktime value built the same way
        /// as dsGetFirstDailySyncTime. This keeps comparisons between the two consistent.
        /// </summary>
        private int getCurrentTime()
        {
            TM t = new TM();
            int ret = 0;
            SYSTEMTIME systemTime = new SYSTEMTIME();

            DsApiWrapper.GetLocalTime(ref systemTime);

            t.tm_year = systemTime.wYear - 1900;
            t.tm_mon = systemTime.wMonth - 1;
            t.tm_mday = systemTime.wDay;
            t.tm_wday = systemTime.wDayOfWeek;
            t.tm_hour = systemTime.wHour;
            t.tm_min = systemTime.wMinute;
            t.tm_sec = systemTime.wSecond;
            t.tm_isdst = -1;

            ret = DsApiWrapper.mktime(ref t);

            return ret;
        }

        #endregion

        #region Design Event Handler
        /// <summary>
        /// Shows the status panel and marks its button flat as the active one. The snapshot
        /// selection is reset on every click, even when the panel is already visible.
        /// </summary>
        private void statusButton_Click(object sender, System.EventArgs e)
        {
            if (statusPanel.Visible != true)
            {
                statusButton.FlatStyle = FlatStyle.Flat;
                scheduleButton.FlatStyle = FlatStyle.System;
                restoreButton.FlatStyle = FlatStyle.System;
                protectedDiskCombo.Focus();
                statusPanel.Visible = true;
                schedulePanel.Visible = false;
                restorePanel.Visible = false;
            }
            m_selectedSnapShot = new DS_SNAPSHOT();
        }

        private void scheduleButton_Click(object sender, System.EventArgs e)
        {
            if (schedulePanel.Visible != true)
            {
                statusButton.FlatStyle = FlatStyle.System;
                scheduleButton.FlatStyle = FlatStyle.Flat;
                restoreButton.FlatStyle = FlatStyle.System;
                protectedDiskCombo.Focus();
                statusPanel.Visible = false;
                schedulePanel.Visible = true;
                restorePanel.Visible = false;

                // The schedule controls are reloaded only when the panel becomes visible, so
                // clicking it again keeps unapplied edits.
                updateScheduleView(m_currentState);
            }

            m_selectedSnapShot = new DS_SNAPSHOT();
        }

        private void restoreButton_Click(object sender, System.EventArgs e)
        {
            // The wait cursor covers the API call in updateRestoreView.
            this.Cursor = Cursors.WaitCursor;
            if (restorePanel.Visible != true)
            {
                statusButton.FlatStyle = FlatStyle.System;
                scheduleButton.FlatStyle = FlatStyle.System;
                restoreButton.FlatStyle = FlatStyle.Flat;
                protectedDiskCombo.Focus();
                statusPanel.Visible = false;
                schedulePanel.Visible = false;
                // The restore actions are disabled before the list reloads, so they stay off until
                // a snapshot is chosen again.
                viewBackupButton.Enabled = false;
                closeViewButton.Enabled = false;
                restoreDiskButton.Enabled = false;
                restorePanel.Visible = true;

                updateRestoreView();
            }
            m_selectedSnapShot = new DS_SNAPSHOT();
            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Starts a snapshot for the current disk, resuming a stopped or suspended mirror first.
        /// The button is disabled straight away to block repeat clicks, and it is enabled again on
        /// each failure path except the first service check.
        /// </summary>
        private void backupNowButton_Click(object sender, System.EventArgs e)
        {
            int ret = 0;

            backupNowButton.Enabled = false;
            if (m_currentState.state == DS_ENUM_MIRRORSTATE.DS_MSTATE_STOPPED ||
                m_currentState.state == DS_ENUM_MIRRORSTATE.DS_MSTATE_SUSPENDED)
            {
                if (checkService())
                {
                    switchButtonEnable(false);
                    statusTimer.Stop();
                    return;
                }

                // If the resume fails, the formatted error is shown and no snapshot is attempted.
                ret = GlobalCaller.g_apiCaller.resumeMirror(m_currentConfig.diskKey);
                if (ret != 0)
                {
                    string errMessage = "";
                    GlobalCaller.g_apiCaller.formatErrMsg(ret, ref errMessage);
                    MessageBox.Show(this, errMessage,
                        GlobalCaller.g_language.getValue("Warning"),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    backupNowButton.Enabled = true;
                    return;
                }
            }
            if (checkService())
            {
                switchButtonEnable(false);
                statusTimer.Stop();
                backupNowButton.Enabled = true;
                return;
            }
            ret = GlobalCaller.g_apiCaller.takeSnapshot(m_currentConfig.diskKey);
            // The progress bar is shown and reset, and the totalDone baseline for
            // selectedDiskIndex is recorded before ret is checked. This happens even when
            // takeSnapshot fails.
            progressBar.Visible = true;

            progressBar.Value = 0;
            startTotalDone[selectedDiskIndex] = m_currentState.totalDone;
            if (ret != 0)
            {
                string errMessage = "";
                GlobalCaller.g_apiCaller.formatErrMsg(ret, ref errMessage);
                MessageBox.Show(this, errMessage,
                    GlobalCaller.g_language.getValue("Warning"),
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                backupNowButton.Enabled = true;
                return;
            }

            // This index check keeps a combo index beyond restoringFlags from throwing.
            if (protectedDiskCombo.SelectedIndex < restoringFlags.Length)
            {
                restoringFlags[protectedDiskCombo.SelectedIndex] = false;
            }
        }


        /// <summary>
        /// Empties the status labels and hides the progress bar, leaving the status panel blank
        /// until new state is shown.
        /// </summary>
        private void switchLabel()
        {
            lastBackupLabel.Text = "";
            nextBackupLabel.Text = "";
            lastBackLabel.Text = "";
            nextBackLabel.Text = "";
            progressBar.Visible = false;
            statusLabel.Text = "";
            activityLabel.Text = "";
            serverNameLabel.Text = "";
            sizeText.Text = "";
            StorageIDLabel.Text = "";
        }

        #endregion


    }
}
