/*
 * Shows a charge-section field as an elapsed time that counts up once a second. The constructor
 * starts a one-second timer at once. Each tick moves to the main thread, adds a second to
 * _duration and publishes it as Code in hh:mm:ss form. Setting StartTime rebases _duration on the
 * current time of day, and the next tick counts on from there. PauseTimer and StartTimer stop and
 * resume that same timer. GetSectionField copies Code, DisplayText and IsSelected into a
 * Timer-type SuperbillField.
 */
using ELLERA.Common.Models;
using System;
using System.Timers;
using Xamarin.Forms;

namespace ELLERA.Common.ViewModels
{
    public class ChargeSectionFieldTimerViewModel : ChargeSectionFieldBaseViewModel
    {
        string _text = null;
        string _code = null;
        Timer _timer = null;
        TimeSpan _startTime;
        private TimeSpan _duration = new TimeSpan(0, 0, 0);

        public ChargeSectionFieldTimerViewModel(bool isSettingMode) : base(ChargeSectionFieldType.Timer, isSettingMode)
        {
            _timer = new Timer(1000);
            _timer.Elapsed += (sender, e) =>
            {
                // The increment and the Code change notice both run on the main thread, so the
                // view is updated there. For example, 00:01:59 plus one tick becomes 00:02:00.
                Device.BeginInvokeOnMainThread(() =>
                {
                    _duration = _duration.Add(new TimeSpan(0, 0, 1));
                    Code = _duration.ToString(@"hh\:mm\:ss");
                });
            };
            _timer.Start();
        }

        public override string Code
        {
            get { return _code; }
            set
            {
                SetProperty(ref _code, value);
            }
        }
        public override string DisplayText
        {
            get { return _text; }
            set
            {
                SetProperty(ref _text, value);
            }
        }

        public TimeSpan StartTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value;
                // Only the time of day is used and the date is ignored. For example, a start of
                // 09:15:00 set at 09:20:30 gives 00:05:30. Code is not refreshed here, so the next
                // tick shows 00:05:31.
                TimeSpan timeNow = new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                _duration = timeNow.Subtract(_startTime);
            }
        }

        public override SuperbillField GetSectionField()
        {
            return new SuperbillField()
            {
                FieldType = SuperbillFieldType.Timer,
                Code = Code,
                DisplayText = DisplayText,
                Modifiers = null,
                Sequence = 0,
                Units = 0,
                IsSelected = IsSelected
            };
        }

        public void PauseTimer()
        {
            _timer.Stop();
        }

        public void StartTimer()
        {
            _timer.Start();
        }
    }
}
