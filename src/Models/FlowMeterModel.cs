/*
 * Holds one row of flow meter readings as display strings and raises PropertyChanged on each
 * assignment, so bound views update. Every property stores its value through SetProperty, which
 * assigns the field and then notifies using the name passed in.
 */
using System.ComponentModel;

namespace FlowCheckMac_Net4.Models
{
    /// <summary>
    /// 流量计模型
    /// </summary>
    public class FlowMeterModel:INotifyPropertyChanged
    {
        private string _time;
        /// <summary>
        /// Each setter passes its name as a literal; a name that does not match the property
        /// exactly leaves bindings to that property without updates.
        /// </summary>
        public string Time
        {
            get { return _time; }
            set { SetProperty(ref _time, value, "Time"); }
        }

        private string _systemState;
        public string SystemState
        {
            get { return _systemState; }
            set { SetProperty(ref _systemState, value, "SystemState"); }
        }

        private string _currentWindow;
        public string CurrentWindow
        {
            get { return _currentWindow; }
            set { SetProperty(ref _currentWindow, value, "CurrentWindow"); }
        }

        private string _instantaneousDelivery;
        public string InstantaneousDelivery
        {
            get { return _instantaneousDelivery; }
            set { SetProperty(ref _instantaneousDelivery, value, "InstantaneousDelivery"); }
        }

        private string _instantaneousVelocity;
        public string InstantaneousVelocity
        {
            get { return _instantaneousVelocity; }
            set { SetProperty(ref _instantaneousVelocity, value, "InstantaneousVelocity"); }
        }

        private string _netCumulant;
        public string NetCumulant
        {
            get { return _netCumulant; }
            set { SetProperty(ref _netCumulant, value, "NetCumulant"); }
        }

        private string _positiveCumulant;
        public string PositiveCumulant
        {
            get { return _positiveCumulant; }
            set { SetProperty(ref _positiveCumulant, value, "PositiveCumulant"); }
        }

        private string _negativeCumulant;
        public string NegativeCumulant
        {
            get { return _negativeCumulant; }
            set { SetProperty(ref _negativeCumulant, value, "NegativeCumulant"); }
        }

        private string _signalQuality;
        public string SignalQuality
        {
            get { return _signalQuality; }
            set { SetProperty(ref _signalQuality, value, "SignalQuality"); }
        }

        private string _workClock;
        public string WorkClock
        {
            get { return _workClock; }
            set { SetProperty(ref _workClock, value, "WorkClock"); }
        }
        //当天累计
        private string _todayCumulant;
        /// <summary>
        /// Follows the same pattern as the other readings, for the day's running total.
        /// </summary>
        public string TodayCumulant
        {
            get { return _todayCumulant; }
            set { SetProperty(ref _todayCumulant, value, "TodayCumulant"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers, the null-conditional invoke does nothing.
        /// </summary>
        public void OnProperyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Notifies even when the new value equals the old one, so assigning the same reading again
        /// still raises PropertyChanged.
        /// </summary>
        public void SetProperty<T>(ref T storage, T value, string propertyName)
        {
            storage = value;
            OnProperyChanged(propertyName);
        }
    }
}
