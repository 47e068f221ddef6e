/*
 * Runs two background refresh jobs: the template list every hour and update checks plus
 * expired-data cleanup every two hours. The constructor loads the template list once at once, on
 * the caller's thread; Start then begins both timers.
 */
using BelmeDex.Common;
using System;
using System.Timers;

namespace BelmeDex
{
    public class SystemTimer
    {
        private readonly System.Timers.Timer _sysCheckTemplateTimer = null;
        private readonly System.Timers.Timer _sysCheckVersionTimer = null;

        public SystemTimer()
        {
            // Intervals are milliseconds: 3600000 is one hour, 7200000 two hours.
            _sysCheckTemplateTimer = new System.Timers.Timer(3600000);
            _sysCheckTemplateTimer.Elapsed += _sysCheckTemplateTimer_Elapsed;

            _sysCheckVersionTimer = new System.Timers.Timer(7200000);
            _sysCheckVersionTimer.Elapsed += _sysCheckVersionTimer_Elapsed;

            PrintTemplateUtil.QueryTemplateList();
        }

        public void Start()
        {
            _sysCheckTemplateTimer.Start();
            _sysCheckVersionTimer.Start();
        }

        /// <summary>
        /// Elapsed runs on a thread-pool thread. The timer is stopped during the work and restarted
        /// in finally, so runs never overlap and each next interval counts from the end of the
        /// work, even after an exception.
        /// </summary>
        private void _sysCheckTemplateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                _sysCheckTemplateTimer.Stop();
                PrintTemplateUtil.QueryTemplateList();
            }
            catch (Exception ex)
            {
                LogHelper.LogInstance.Write(ex, LogMessageType.Error, "");
            }
            finally
            {
                _sysCheckTemplateTimer.Start();
            }
        }

        /// <summary>
        /// 版本号检测
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _sysCheckVersionTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                _sysCheckVersionTimer.Stop();
                // The cleanup still runs only if the update check returns without throwing.
                CSharePrimaryAbility.CheckSystemUpdate();
                CSharePrimaryAbility.DeleteExpireData();
            }
            catch (Exception ex)
            {
                LogHelper.LogInstance.Write(ex, LogMessageType.Error, "");
            }
            finally
            {
                _sysCheckVersionTimer.Start();
            }
        }
    }
}
